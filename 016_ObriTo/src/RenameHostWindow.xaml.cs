/*
 * A rename dialog for a computer entry: it shows the entry's current name, checks the new name as
 * the user types and again on OK, and then records the rename. For the local computer it asks the
 * server to update the host and rewrites service flags in RPCSettings.ini. For a remote computer
 * it builds a message payload instead. In both cases it writes the payload and the old and new
 * names to the ini file, signals the named event Global\RPCRenameHost, and closes with
 * DialogResult true.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RenameHostWindow.xaml
    /// </summary>
    public partial class RenameHostWindow : Window
    {
        #region User32dll_HideRestoreMaximize

        /// <summary>
        /// Win32 GetWindowLong/SetWindowLong, with the style index and the maximize/minimize style
        /// bits defined below, for reading and changing the native window style.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000; /* Maximize button */
        private const int WS_MINIMIZEBOX = 0x20000; /* Minimize button */

        #endregion

        public RenameHostWindow(GroupListDataModel _clickedContextmenu)
        {
            // ProcessRenderMode applies to the whole process, not just this window, and is set
            // before InitializeComponent builds the visuals.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent(); 
            // SourceInitialized fires once the native window handle exists, which is when the icon
            // helper can act on it.
            SourceInitialized += WindowIconHelper.RemoveIcon;
            ClickedContextMenu = _clickedContextmenu;
            // The original name is kept apart from NewHostname so the OldHostname entry written on
            // OK still holds the pre-edit value.
            _oldHostName = _clickedContextmenu.MachineName;
            this.EditHostComputerBox.Text = _oldHostName;
        }

        /// <summary>
        /// Same as the first constructor but also takes the full tree, which OK uses to reject a
        /// name another computer already has; with the first constructor completeList stays null
        /// and that check is skipped.
        /// </summary>
        public RenameHostWindow(GroupListDataModel _clickedContextmenu, List<GroupListDataModel> _completeList)
        {
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            
            SourceInitialized += WindowIconHelper.RemoveIcon;
            ClickedContextMenu = _clickedContextmenu;
            _oldHostName = _clickedContextmenu.MachineName;
            this.EditHostComputerBox.Text = _oldHostName;

            completeList = _completeList;
            // Focus goes to the name box so the user can edit at once.
            EditHostComputerBox.Focus();
        }

         #region Initialization

        #region Variables

        /// <summary>
        /// Top-level items of the tree; only children of group items are searched for duplicates.
        /// </summary>
        List<GroupListDataModel> completeList { get; set; }
        string _oldHostName = string.Empty;
        /// <summary>
        /// One handle to RPCSettings.ini serves all reads and writes in the OK path; Write is
        /// called as (key, value, section), matching Read(key, section).
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");

        private string _newHostname; 
      
        /// <summary>
        /// Used only when the clicked entry is the local computer.
        /// </summary>
        private ServerCommunicator newServerComm = new ServerCommunicator();
        /// <summary>
        /// Kept in sync with the text box by TextChanged, and the setter raises PropertyChanged for
        /// any subscriber.
        /// </summary>
        public string NewHostname
        {
            get { return _newHostname; }
            set
            {
                _newHostname = value;
                UpdatePropertyChanged("NewHostname");
            }
        }

        GroupListDataModel ClickedContextMenu;
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        private void UpdatePropertyChanged(string propertyName)
        {
            // Raising only when a handler is attached avoids a null invocation.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Enables OK only for 1 to 50 characters. For example, empty text disables OK and hides
        /// the message, while 51 characters disable OK and show the length message.
        /// </summary>
        private void EditHostComputerBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            NewHostname = EditHostComputerBox.Text.ToString();
            
            if ((EditHostComputerBox.Text.Length >= 1) && (EditHostComputerBox.Text.Length <= 50))
            {
                OKButton.IsEnabled = true;
                ResultDes.Visibility = Visibility.Hidden;
                OKButton.Style = (Style)this.Resources["AddButtonStyle"];
            }
            else
            {
                if (EditHostComputerBox.Text.Length > 50)
                {
                    ResultDes.Visibility = Visibility.Visible;
                    OKButton.Style = (Style)this.Resources["AddButtonDisableStyle"];//for disabling OK button after visbible
                    OKButton.IsEnabled = false;
                    ResultDes.Text = "Computer name should be between 1-50 characters";
                }
                else
                {
                    OKButton.Style = (Style)this.Resources["AddButtonDisableStyle"];
                    OKButton.IsEnabled = false;
                    ResultDes.Text = string.Empty;
                    ResultDes.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Preview input runs before the typed character is added, so at 50 characters the next
        /// keystroke shows the message; the input is not cancelled, and TextChanged then disables
        /// OK at 51.
        /// </summary>
        private void EditHostComputerBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (EditHostComputerBox.Text.Length >= 50)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = "Computer name should be between 1-50 characters";
            }
        }

        public bool isAlphaNumericSpaceOrUnderscore(string strToCheck)
        {
            // Accepts letters, digits, underscore, space, apostrophe and hyphen; + needs at least
            // one character, so "PC-01" matches while "PC.01" and "" do not.
            System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9_ '-]+$");
            return rg.IsMatch(strToCheck);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is replaced by the hand cursor on every return path below.
                Mouse.OverrideCursor = Cursors.Wait;
                NewHostname.Trim().ToLower();
                
                bool _isvalidName = true;
                if (completeList != null)
                {
                    // Scans only the children of group items and compares trimmed,
                    // case-insensitive names, so "Lab 1 " clashes with "lab 1".
                    completeList.ForEach(x =>
                    {
                        if (x != null && x.IsGroup)
                        {
                            x.Children.ToList().ForEach( y=>
                            {
                                if (y != null && y.IsGroup == false && y.MachineName.Trim().ToLower() == _newHostname.Trim().ToLower())
                                {
                                    _isvalidName = false;
                                }
                            });
                        }
                    });  
                }


                if (!_isvalidName)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                    ResultDes.Visibility = Visibility.Visible;
                    ResultDes.Text = "Computer name already exists";
                    e.Handled = true;
                    EditHostComputerBox.Focus();
                    return;

                }
                
            }
            catch (Exception) 
            {
                // Any exception during the duplicate scan is swallowed; the cursor is restored and
                // the checks below still run.
                Mouse.OverrideCursor = Cursors.Hand;
                
            }

            // Rejects a name equal to the current one after trimming and lowercasing, e.g. "
            // OFFICE" when the entry is "office".
            if (NewHostname.Trim().ToLower() == ClickedContextMenu.MachineName.Trim().ToLower())
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = "Computer already exists";
                EditHostComputerBox.Focus();
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
           
            else if (string.IsNullOrEmpty(NewHostname.Trim()))
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = "Computer name cannot be blank";
                EditHostComputerBox.Focus();
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
            
            else if (!isAlphaNumericSpaceOrUnderscore(NewHostname))
            {
                    ResultDes.Visibility = Visibility.Visible;
                    ResultDes.Text = "Computer Name Can Only Contain 'a-z', 'A-Z', '0-9',  _, ' and -. ";
                    EditHostComputerBox.Focus();
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
            
            else if ((NewHostname.Trim().Length < 1) || (NewHostname.Trim().Length > 50))
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = "Computer name should be between 1-50 characters";
                EditHostComputerBox.Focus();
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }

            string AuthResponse = string.Empty;
                          
                // A visible SelfComputer marks the entry as this machine, which is renamed through
                // the server; other entries get a message payload instead.
                if (ClickedContextMenu.SelfComputer == Visibility.Visible)
                {
                    string Auth_Token = string.Empty;
                    // The token is the HostAT key inside a section named after the user stored
                    // under DesktopIconClick.
                    Auth_Token = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                    int _updateHostResult = 0;
                    
                    // On failure _updateHostResult tells the cases apart: 2 shows "already exists"
                    // and any other value shows the generic error.
                    if (newServerComm.UpdateHostInfoScript(true, Auth_Token, NewHostname.Trim(), ref  _updateHostResult))
                    {
                        AuthResponse = "{\"message_type\":\"HOST_DETAILS_UPDATE\"," + "\"details\":{" +
                                                      "\"host_name\":\"" + NewHostname.Trim() + "\"}}";

                        // ServiceType/ServiceStarted are rewritten in two passes. Traced as
                        // type/started: 3/1 becomes 1/1, then 3/1; 2/1 becomes 0/0, then 2/1; 1/1
                        // skips the first pass, then becomes 3/1; any pair with started not "1"
                        // ends as 2/1.
                        if (ini.Read("ServiceType", "General Settings").Trim() == "3" && ini.Read("ServiceStarted", "General Settings") == "1")
                        {
                            ini.Write("ServiceType", "1", "General Settings");
                        }
                        else if (ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings") == "1")
                        {
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");
                            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 17");

                        }
                        // Both description keys under RegSettings receive the trimmed new name.
                        ini.Write("ScriptHostDesc", NewHostname.Trim(), "RegSettings");
                        ini.Write("Host Description", NewHostname.Trim(), "RegSettings");

                        if (ini.Read("ServiceStarted", "General Settings") == "1")
                        {
                            if (ini.Read("ServiceType", "General Settings").Trim() == "1")
                            {
                                ini.Write("ServiceType", "3", "General Settings");
                            }
                            else
                            {
                                ini.Write("ServiceType", "2", "General Settings");
                                ini.Write("ServiceStarted", "1", "General Settings");
                            }
                        }
                        else
                        {
                            ini.Write("ServiceType", "2", "General Settings");
                            ini.Write("ServiceStarted", "1", "General Settings");
                        }
                        
                    }
                    else
                    {
                        if (_updateHostResult == 2)
                        {
                            ResultDes.Visibility = Visibility.Visible;
                            ResultDes.Text = "Computer already exists";
                        }
                        else 
                        {
                            ResultDes.Visibility = Visibility.Visible;
                            ResultDes.Text = "Unable to Rename, please try later";
                        }
                        EditHostComputerBox.Focus();
                        Mouse.OverrideCursor = Cursors.Hand;
                        return;
                        
                    }
                }
                else
                {
                    // Dots are removed before parsing, e.g. "5.1.0" becomes 510.
                    string _newVer = ClickedContextMenu.HostVersion.Replace(".", "");
                    int _remoteHostVer = Convert.ToInt32(_newVer);

                    // A second handle on the same ini file; the viewer token is read from the AT
                    // section under the current username's key.
                    IniFile myIni = new IniFile("RPCSettings.ini");
                    string _user = myIni?.Read("Username", "DesktopIconClick");

                    string ptAT = myIni?.Read(_user, "AT");

                // The payload carries the target machine id, the user topic, the current name, the
                // trimmed new name and the viewer token, all joined by plain string concatenation.
                AuthResponse = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ClickedContextMenu.MachineID + "\"," +
                                                              "\"to_username\":\"" + ClickedContextMenu.UserTopic + "\"," +
                                                              "message_details: {\"type\":\"updatename\"," +
                                                       "\"hostdesc\":\"" + ClickedContextMenu.MachineName + "\"," +
                                                       "\"newname\":\"" + NewHostname.Trim() + "\"," +
                                                       "\"viewer_pt\":\"" + ptAT + "\"}}";

            }
            

            // The payload is stored under the username key in the "Rename Broadcast" section, and
            // the two names go into a section named after the username.
            ini.Write(ini.Read("Username", "DesktopIconClick"), AuthResponse, "Rename Broadcast");
            ini.Write("NewHostname", NewHostname, ini.Read("Username", "DesktopIconClick"));
            ini.Write("OldHostname", _oldHostName, ini.Read("Username", "DesktopIconClick"));

            // The named manual-reset event in the Global namespace is opened or created; it is set
            // only after the ini writes, so code waiting on it reads the values already stored,
            // and it stays signaled until reset.
            EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRenameHost");
            eventWaitHandle.Set();
            RPCSuiteLog.WriteLogFile("Rename event set");

            // Setting DialogResult to true reports success to the caller of ShowDialog.
            DialogResult = true;
            // The shared selection is cleared after a successful rename.
            RemotePCSuit.SelectedNodes.Clear();
            Mouse.OverrideCursor = Cursors.Hand;
            Close();
        }

        private void OKButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand cursor appears over OK only while OK is enabled and the window cursor is
            // not the wait cursor.
            if (this.Cursor != Cursors.Wait)
            {
                if (this.OKButton.IsEnabled == true)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
        }

        private void OKButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                if (this.OKButton.IsEnabled == true)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            } 
        }

        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel returns false, so the caller treats the dialog as dismissed.
            DialogResult = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove lets the window be dragged from anywhere on its surface; it throws when
                // the left button is no longer down, and that exception is logged.
                DragMove();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Renamehost Window Drag [" + ex.ToString() + "]");
            }
        }

        private void KeyCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            // The same cursor rule as the OK button, but without the enabled check.
            if (this.Cursor != Cursors.Wait)
            { 
                Mouse.OverrideCursor = Cursors.Hand; 
            }
        }

        private void KeyCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            { 
                Mouse.OverrideCursor = Cursors.Arrow; 
            }
        }

        #endregion

        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The close icon behaves like Cancel.
            this.DialogResult = false;
            this.Close();
        }

    }
}
