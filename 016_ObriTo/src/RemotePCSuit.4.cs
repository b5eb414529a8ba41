using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using WebSocketSharp;
using WebSocketSharp.Net;
using System.ServiceProcess;

namespace ObriTo
{
    public partial class RemotePCSuit : Window , System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Shows the rename dialog modally and returns the chosen name on "success", the literal
        /// "failed" on "failed", and an empty string for any other outcome. The dialog's raw
        /// message is always copied into result, so callers can tell a cancel from a failure.
        /// </summary>
        public string ChangeComputerName(Window parent, string lastComputerName,string error,ref string result)
        {
            string Result = string.Empty;
            // The dialog is kept in a field, so every call replaces the previous instance.
            RenameComputer = new HostDescForAutoEnable(lastComputerName, error);

            RenameComputer.ShowInTaskbar = false;
            // With an owner, the dialog stays off the taskbar and follows its owner. Without a
            // parent it gets its own taskbar entry, so the user can still find it behind other
            // windows.
            if (parent == null)
            {
                RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                RenameComputer.ShowInTaskbar = true;
            }
            else
            {

                // An owner that is minimized cannot centre a child, so the dialog is centred on
                // the screen but still owned.
                if (parent.WindowState == WindowState.Minimized)
                {
                    RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    RenameComputer.Owner = parent;
                    // The owner is dimmed while the modal dialog is open and set back to full
                    // opacity after ShowDialog returns.
                    parent.Opacity = 0.3;
                }
                else
                {
                    RenameComputer.Owner = parent;
                    RenameComputer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    parent.Opacity = 0.3;
                }
            }
           

            // This call blocks until the dialog closes, so message and computerName are read only
            // after the user has finished.
            RenameComputer.ShowDialog();
            result = RenameComputer.message;
            if (result == "success")
            {
                Result = RenameComputer.computerName;
            }
            else if (result == "failed")
            {
                Result = "failed";
            }
                        // Opacity is restored on every exit path, because nothing between the
                        // dimming and this line returns early.
                        if (parent != null)
                parent.Opacity = 1;

            return Result;
        }
        /// <summary>
        /// Signals the same named event as StartRemotePCService, but without writing the
        /// ServiceStarted flag.
        /// </summary>
        public void SetEventForDisable()
        { 
         
            // The "Global\" prefix puts the event in the session-wide namespace, so the background
            // service in another session can open the same object. If the event already exists,
            // CreateEvent returns a handle to it and ignores the initial-state arguments. The
            // event is manual-reset, so it stays signalled until someone resets it.
            _Handle = CreateEvent(_Attributes, true, false, "Global\\RemotePCStartEvent1");
            if (_Handle != IntPtr.Zero)
            {
                SetEvent(_Handle);
            }

            // A zero timeout only polls the state and never blocks the UI thread.
            WaitForSingleObject(_Handle, 0);

            // Closing this handle does not clear the signal. The event lives on while the service
            // still holds a handle to it.
            CloseHandle(_Handle);
        }

        /// <summary>
        /// The flag is written before the event is signalled, so anything that reads the settings
        /// file on the signal already sees ServiceStarted=1.
        /// </summary>
        public void StartRemotePCService()
        {
            ini.Write("ServiceStarted", "1", "General Settings");

            _Handle = CreateEvent(_Attributes, true, false, "Global\\RemotePCStartEvent1");
            if (_Handle != IntPtr.Zero)
            {
                SetEvent(_Handle);

            }

            WaitForSingleObject(_Handle, 0);

            CloseHandle(_Handle);
        }




        /// <summary>
        /// The hand cursor is skipped while the window shows the wait cursor, so hovering does not
        /// hide a busy state.
        /// </summary>
        private void Image_MouseEnter_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            BackFromConfigure.Source = new BitmapImage(new Uri("/Resources/back_btn_hover.png", UriKind.Relative));

            // The "List" value selects which computer list the back button returns to: 0
            // Always-ON, 1 Online, 2 In Session, 3 Offline. Any other value leaves the previous
            // tooltip in place.
            if (ini.Read("List", "General Settings") == "0")
            {
                ConfigureBackButton.ToolTip = "Back to Always-ON Remote Access";
                BackFromConfigure.ToolTip = "Back to Always-ON Remote Access";
            }
            else if (ini.Read("List", "General Settings") == "1")
            {
                ConfigureBackButton.ToolTip = "Back to Online Computers";
                BackFromConfigure.ToolTip = "Back to Online Computers";
            }
            else if (ini.Read("List", "General Settings") == "2")
            {
                ConfigureBackButton.ToolTip = "Back to In Session Computers";
                BackFromConfigure.ToolTip = "Back to In Session Computers";
            }
            else if (ini.Read("List", "General Settings") =="3")
            {
                ConfigureBackButton.ToolTip = "Back to Offline Computers";
                BackFromConfigure.ToolTip = "Back to Offline Computers";
            }
            
        }

        private void Image_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            BackFromConfigure.Source = new BitmapImage(new Uri("/Resources/back_btn.png", UriKind.Relative));
        }

        private void BackFromConfigure_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GeneralRefreshForXaml();
            ComputerListRefresh();
        }
        /// <summary>
        /// IsTextNumeric returns true when the text contains a non-digit. Marking that input as
        /// handled drops it, so only the digits 0-9 reach the box.
        /// </summary>
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextNumeric(e.Text);
        }

        /// <summary>
        /// Matches any character outside 0-9. An empty string gives false.
        /// </summary>
        private static bool IsTextNumeric(string str)
        {
            Regex reg = new Regex("[^0-9]");
            return reg.IsMatch(str);
        }
        /// <summary>
        /// An empty value or one below 1 is stored as "30". Non-numeric text throws
        /// FormatException, and then nothing is written.
        /// </summary>
        private void UpdateInactivityTimeout(string inactivityTime)
        {
            try
            {
                if (inactivityTime == "" || (int.Parse(inactivityTime) < 1)) inactivityTime = "30";
                ini.Write("Inactivity", inactivityTime, "General Settings");
            }
            catch (FormatException)
            {
            }


        }
        private void UpdateWallpaperRemoval()
        {
            if (removeWPCheck.IsChecked == true)
            {
                ini.Write("RemoveWallpaper", "1", "General Settings");
            }
            else
            {
                ini.Write("RemoveWallpaper", "0", "General Settings");
            }
        }
        private void UpdateDisableAero()
        {
            if (aeroCheck.IsChecked == true)
            {
                ini.Write("DisableAero", "1", "General Settings");
            }
            else
            {
                ini.Write("DisableAero", "0", "General Settings");
            }

        }
        private void UpdateFontSmoothing()
        {
            if (checkBoxFont.IsChecked == true)
            {
                ini.Write("FontSmothing", "1", "General Settings");
            }
            else
            {
                ini.Write("FontSmothing", "0", "General Settings");
            }

        }

        /// <summary>
        /// When IsChecked is null, neither branch runs and the stored value stays as it was.
        /// </summary>
        private void UpdateLANEnable()
        {
            if (enableLanCombo.IsChecked == true)
            {
                ini.Write("EnableLan", "1", "Network Settings");
                RPCSuiteLog.WriteLogFile("^^^Enable Lan checked");
            }
            else if (enableLanCombo.IsChecked == false)
            {
                ini.Write("EnableLan", "0", "Network Settings");
                RPCSuiteLog.WriteLogFile("^^^Enable Lan Unchecked");
            }
        }


        /// <summary>
        /// Unchecking also blanks every cached host key in the loaded group list, so keys are not
        /// kept in memory after the user opts out.
        /// </summary>
        private void UpdateRememberKey()
        {
            if (RemberHostKey.IsChecked == true)
            {
                ini.Write("RememberKey", "1", "Advanced Settings");
            }
            else if (RemberHostKey.IsChecked == false)
            {
                ini.Write("RememberKey", "0", "Advanced Settings");
                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                    {
                        x.Children.ToList().Where(y => y.HostKey != string.Empty).ToList().ForEach(z =>
                            {
                                if (z.HostKey != string.Empty)
                                    z.HostKey = string.Empty;
                            });
                    });
            }
        }


        private void UpdateSetCursor()
        {
            if (SetCursor.IsChecked == true)
            {
                ini.Write("CursorIcon", "1", "Advanced Settings");
            }
            else if (SetCursor.IsChecked == false)
            {
                ini.Write("CursorIcon", "0", "Advanced Settings");
            }
        }

        /// <summary>
        /// Both the viewer and host flags follow the one checkbox. Below Windows 7 nothing is
        /// written.
        /// </summary>
        private void UpdateHWAcclr()
        {
            if (App.IsWindows7orAbove)
            {
                if (HWAcclr.IsChecked == true)
                {
                    ini.Write("ViewerHW", "1", "Advanced Settings");
                    ini.Write("HostHW", "1", "Advanced Settings");
                }
                else
                {
                    ini.Write("ViewerHW", "0", "Advanced Settings");
                    ini.Write("HostHW", "0", "Advanced Settings");
                }
            }
        }
        private void UpdateToolBar()
        {
        }

        private void UpdateRDPFlag()
        {
            if (ConnectViaRDP.IsChecked == true)
            {
                ini.Write("ConnectViaRDP", "1", "General Settings");
            }
            else
            {
                ini.Write("ConnectViaRDP", "0", "General Settings");
            }
        }

        /// <summary>
        /// Writes "1" whatever the checkbox state is.
        /// </summary>
        private void UpdateAutoUpdate()
        {

            ini.Write("AutoUpdate", "1", "Advanced Settings");
        }

        private void UpdateLockOnSessionEnd()
        {
          
        }


        /// <summary>
        /// Runs when leaving preferences. It rewrites the four checkbox-backed values from the
        /// current UI state and always resets CheckUDP to "0".
        /// </summary>
        private void PreferenceSaveClick()
        {
            UpdateWallpaperRemoval();
            UpdateDisableAero();
            UpdateFontSmoothing();
            UpdateLANEnable();
            ini.Write("CheckUDP", "0", "Advanced Settings");
        }
        
        /// <summary>
        /// Fills the preferences UI from the settings file and lays out the optional panels. Every
        /// programmatic change to a checkbox or combo is preceded by PreferenceLoading = true, so
        /// its Checked, Unchecked or SelectionChanged handler skips writing back to the file. The
        /// handler then clears the flag, and the final line clears it in case no handler fired.
        /// </summary>
        private void Preferences_Loaded()
        {
            // ServiceType 2 or 3, together with ServiceStarted=1, is the only case in which the
            // driver and blank-screen options are offered. The later block at ServiceType
            // recomputes the same layout with other margins, and the later values win.
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;

                    SignUpNowGrid.Visibility = Visibility.Collapsed;
                    if (this.IsWindows10())
                    {
                        InstallDisplayDriver.Visibility = Visibility.Visible;
                        BlankHostScreenBorder.Visibility = Visibility.Visible;
                        BlankHostScreenBorder.Margin = new Thickness(20, 160, 20, 0);
                        WLBorder.Margin = new Thickness(20, 290, 20, 0);
                        if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                            InstallDisplayDriver.Content = "Uninstall...";
                    }
                    else
                    {  
                        InstallDisplayDriver.Visibility = Visibility.Hidden;
                        BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                        WLBorder.Margin = new Thickness(20, 160, 20, 0);
                    }  
                }
                else
                {
                    BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = Visibility.Hidden;
                    WLBorder.Margin = new Thickness(20, 160, 20, 0);
                }
            }
            else
            {
                BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                InstallDisplayDriver.Visibility = Visibility.Hidden;
                WLBorder.Margin = new Thickness(20, 160, 20, 0);
            }
            // Reads above this line use the existing ini instance. From here on a fresh instance
            // over RPCSettings.ini is used.
            ini = new IniFile("RPCSettings.ini");

            string Var1 = string.Empty;
            Var1 = ini.Read("EnableLan", "Network Settings");

            // A missing EnableLan value counts as enabled and is written back as "1", so the file
            // holds an explicit value afterwards.
            if (Var1 == "1" || Var1 == string.Empty)
            {
                PreferenceLoading = true;

                enableLanCombo.IsChecked = true;
                ini.Write("EnableLan", "1", "Network Settings");
            }
            else if (Var1 == "0")
            {
                PreferenceLoading = true;

                enableLanCombo.IsChecked = false;
            }
            string Var2 = ini.Read("MinimizeTray", "General Settings");
            // For RemotePC, any value other than "1" means the box is checked and is normalised to
            // "0". For other products a missing value defaults to "1" (unchecked), so the default
            // is the opposite.
            if (App.ProductName == "RemotePC")
            {
                if (Var2 == "1")
                {
                    ShowHidechkBox.IsChecked = false;
                }
                else
                {
                    ShowHidechkBox.IsChecked = true;
                    ini.Write("MinimizeTray", "0", "General Settings");
                }
            }
            else if (Var2 == "1" || string.IsNullOrEmpty(Var2))
            {
                ShowHidechkBox.IsChecked = false;
                ini.Write("MinimizeTray", "1", "General Settings");
            }
            else
            {
                ShowHidechkBox.IsChecked = true;
                ini.Write("MinimizeTray", "0", "General Settings");
            }
            if (ini.Read("RemoveWallpaper", "General Settings") == "1")
            {
                PreferenceLoading = true;

                removeWPCheck.IsChecked = true;
            }
            if (ini.Read("DisableAero", "General Settings") == "1")
            {
                PreferenceLoading = true;

                aeroCheck.IsChecked = true;
            }

            // The remote-access notifications option exists only for RemotePC. Other products hide
            // it and leave its stored value untouched.
            if (App.ProductName == "RemotePC")
            {
                if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                {
                    PreferenceLoading = true;

                    ShowRemoteaccessNotificationschkBox.IsChecked = true;
                }
                else
                {
                    PreferenceLoading = true;

                    ShowRemoteaccessNotificationschkBox.IsChecked = false;
                }
            }
            else
            {
                ShowRemoteaccessNotificationschkBox.Visibility = Visibility.Collapsed;
            }
            string test = ini.Read("Inactivity", "General Settings");
            if (test != "")
            {
                PreferenceLoading = true;
                int temp;
                // The stored text is a key into INA_Slider_Dic. An unknown key leaves temp at 0,
                // which is then treated as the 30 default.
                INA_Slider_Dic.TryGetValue(test, out temp);
                if (temp == 0)
                    temp = 30;
                UpdateInactivitySlider(temp);
            }
            else
            {
                PreferenceLoading = true;
                UpdateInactivitySlider(30);

                ini.Write("Inactivity", "1440", "General Settings");
            }
            if (ini.Read("FontSmothing", "General Settings") == "1")
            {
                PreferenceLoading = true;

                checkBoxFont.IsChecked = true;
            }
            string Var = ini.Read("ConnectViaRDP", "General Settings");
            // A missing value counts as "connect via RDP" but is not written back. Any value other
            // than "", "0" or "1" leaves the checkbox as it is.
            if (Var == "1" || Var == "")
            {
                PreferenceLoading = true;

                ConnectViaRDP.IsChecked = true;

            }
            else if (Var == "0")
            {
                PreferenceLoading = true;

                ConnectViaRDP.IsChecked = false;
            }

            AllowWindowsLoginVis = Visibility.Collapsed;
            // The Allow Windows Login option is shown only for service types 2 and 3 and
            // non-enterprise plans. The plan is read from the section named after the user who
            // last logged in, and the per-user choice from the "AWL" section keyed by that
            // username.
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                string currentUser = ini.Read("Username", "DesktopIconClick");
                string planType = ini.Read("plan_desc", currentUser);
                RPCSuiteLog.WriteLogFile("User type for AWL: " + planType.Trim().ToString() + "," + currentUser.ToString());
                //If User plan is Enterprise then Do not display AWL
                if (planType == "enterprise")
                {
                    AllowWindowsLoginVis = Visibility.Collapsed;
                }
                else
                {
                    AllowWindowsLoginVis = Visibility.Visible;
                    if (ini.Read(currentUser, "AWL") == "1")
                    {
                        PreferenceLoading = true;

                        AllowWindowsLoginCB.IsChecked = true;
                    }
                    else
                    {
                        PreferenceLoading = true;

                        AllowWindowsLoginCB.IsChecked = false;
                    }
                }
            }
            else
                AllowWindowsLoginVis = Visibility.Collapsed;

            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {

                    // Refreshes App.IsWindows10orAbove before it is read.
                    IsWindows10andAbove();
                    if (App.IsWindows10orAbove)
                    {
                        BlankHostScreenBorder.Visibility = Visibility.Visible;
                        InstallDisplayDriver.Visibility = Visibility.Visible;
                        // Layout stacks from the top: with the blank-screen row at 100, the
                        // printer row goes to 230 and the WL row to 330. Without it, they go to
                        // 130 and 280.
                        BlankHostScreenBorder.Margin = new Thickness(20, 100, 20, 0);
                        if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                            InstallDisplayDriver.Content = "Uninstall...";
                        else
                            InstallDisplayDriver.Content = "Install...";
                    }
                    else
                    {

                        BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                        InstallDisplayDriver.Visibility = Visibility.Collapsed;

                        WLBorder.Margin = new Thickness(20, 280, 20, 0);

                    }

                    if (App.IsWindows7orAbove)
                    {
                        PrintScreenBorder.Visibility = Visibility.Visible;
                        InstallPrinterDriver.Visibility = Visibility.Visible;
                        // The printer row position depends on whether the blank-screen row above
                        // it was shown, so this check must run after the Windows 10 branch.
                        if (BlankHostScreenBorder.Visibility == Visibility.Collapsed)
                        {
                            PrintScreenBorder.Margin = new Thickness(20, 130, 20, 0);
                            WLBorder.Margin = new Thickness(20, 280, 20, 0);
                        }
                        else
                        {
                            PrintScreenBorder.Margin = new Thickness(20, 230, 20, 0);

                            WLBorder.Margin = new Thickness(20, 330, 20, 0);
                        }

                        if (ini.Read("IsPrinterInstalled", "General Settings") == "1")
                            InstallPrinterDriver.Content = "Uninstall...";
                        else
                            InstallPrinterDriver.Content = "Install...";
                    }
                    else
                    {
                        PrintScreenBorder.Visibility = Visibility.Collapsed;
                        InstallPrinterDriver.Visibility = Visibility.Hidden;
                        WLBorder.Margin = new Thickness(20, 220, 20, 0);

                    }


                }//Service Running Check
                else
                {
                    IsWindows10andAbove();
                    if (App.IsWindows10orAbove)
                    {
                        BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                        InstallDisplayDriver.Visibility = Visibility.Collapsed;
                        WLBorder.Margin = new Thickness(20, 220, 20, 0);

                    }
                    if (App.IsWindows7orAbove)
                    {
                        PrintScreenBorder.Visibility = Visibility.Collapsed;
                        InstallPrinterDriver.Visibility = Visibility.Collapsed;
                        WLBorder.Margin = new Thickness(20, 220, 20, 0);

                    }

                }
            }//Service Enable Check
            else
            {
                IsWindows10andAbove();
                if (App.IsWindows10orAbove)
                {
                    BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = Visibility.Collapsed;
                    WLBorder.Margin = new Thickness(20, 220, 20, 0);

                }
                if (App.IsWindows7orAbove)
                {
                    PrintScreenBorder.Visibility = Visibility.Collapsed;
                    InstallPrinterDriver.Visibility = Visibility.Collapsed;
                    WLBorder.Margin = new Thickness(20, 220, 20, 0);

                }
            }// Service Enable Check
            // Only an explicit "0" turns hardware acceleration off. A missing value shows it as
            // on.
            if (App.IsWindows7orAbove)
            {
                if (ini.Read("HostHW", "Advanced Settings") == "0")
                {
                    PreferenceLoading = true;
                    HWAcclr.IsChecked = false;
                }

                else
                {
                    PreferenceLoading = true;
                    HWAcclr.IsChecked = true;

                }
            }

            if (ini.Read("RememberKey", "Advanced Settings") == "1")
            {
                PreferenceLoading = true;

                RemberHostKey.IsChecked = true;
            }

            if (ini.Read("PreventSleep", "General Settings") == "1")
            {
                PreferenceLoading = true;

                Hibernate.IsChecked = true;
            }

            string Var4 = ini.Read("ReceiveSound", "General Settings");

            if (ini.Read("Notify", "General Settings") == "1")
            {
                PreferenceLoading = true;

                ShowNotifications.IsChecked = true;
            }
            // Any value except "0", including a missing one, checks the key-combination box.
            if (ini.Read("KeyC", "General Settings").Trim() != "0")
            {
                PreferenceLoading = true;

                KeyCombination.IsChecked = true;
            }
            // Index mapping must match QualityComboBox_SelectionChanged: 0 auto, 1 quality, 2
            // speed. Unknown or missing values fall back to 0.
            string strSelectedQuality = ini.Read("SelectedQuality", "General Settings");
            if (strSelectedQuality.Trim() == "quality")
            {
                PreferenceLoading = true;

                QualityComboBox.SelectedIndex = 1;
            }
            else if (strSelectedQuality.Trim() == "speed")
            {
                PreferenceLoading = true;

                QualityComboBox.SelectedIndex = 2;
            }
            else
            {
                PreferenceLoading = true;

                QualityComboBox.SelectedIndex = 0;
            }

            // Both WOL keys live in the section named after the current user. The button says
            // "Configure" only when both are blank.
            if (string.IsNullOrEmpty(ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim())
                && string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
            {
                ConfigureForWOL.Content = "Configure"; 
            }
            else
            {
                ConfigureForWOL.Content = "Edit"; 
            }
            // The visibility rules apply in order: product, then sub-user or sub-admin, then user
            // or super-admin. A later block overrides an earlier one, so a user or super-admin on
            // RemotePC ends with WOL and hibernate visible.
            if (App.ProductName != "RemotePC")
            {
                WOLPanel.Visibility = Visibility.Collapsed;
                DisplayQualityPanel.Margin = new Thickness(25, 0, 0, 0);
                InactivityPanel.Margin = new Thickness(220, 0, 0, 0);
                HibernateLine.Visibility = Visibility.Collapsed;
                Hibernate.Visibility = Visibility.Collapsed;
                AllowWindowsLoginVis = Visibility.Collapsed;
            }
            if (App.IsSubUser || App.IsSubAdmin)
            {
                WOLPanel.Visibility = Visibility.Collapsed;
                DisplayQualityPanel.Margin = new Thickness(25, 0, 0, 0);
                InactivityPanel.Margin = new Thickness(220, 0, 0, 0);
                HibernateLine.Visibility = Visibility.Collapsed;
                Hibernate.Visibility = Visibility.Collapsed;
               
            }

            if (App.IsUser || App.IsSuperAdmin)
            {
                if (App.ProductName != "RemotePC")
                {
                    WOLPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    WOLPanel.Visibility = Visibility.Visible;
                }
                HibernateLine.Visibility = Visibility.Visible;
                Hibernate.Visibility = Visibility.Visible;

                DisplayQualityPanel.Margin = new Thickness(20, 0, 0, 0);
                InactivityPanel.Margin = new Thickness(30, 0, 0, 0);
               
            }

            // Clears the flag in case the last programmatic change did not alter the value,
            // because then no handler ran to clear it.
            PreferenceLoading = false;
            BackFromPreference.Focus();
        }

        /// <summary>
        /// Every paired Checked and Unchecked handler below follows the same rule. It writes only
        /// when the change came from the user, then clears PreferenceLoading so the next change is
        /// saved.
        /// </summary>
        private void removeWPCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateWallpaperRemoval();
            PreferenceLoading = false;
        }

        private void removeWPCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateWallpaperRemoval();
            PreferenceLoading = false;
        }

        private void aeroCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateDisableAero();
            PreferenceLoading = false;
        }

        private void aeroCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateDisableAero();
            PreferenceLoading = false;
        }

        private void checkBoxFont_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateFontSmoothing();
            PreferenceLoading = false;
        }

        private void checkBoxFont_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateFontSmoothing();
            PreferenceLoading = false;
        }

        private void enableLanCombo_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateLANEnable();
            PreferenceLoading = false;
        }

        private void enableLanCombo_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateLANEnable();
            PreferenceLoading = false;
        }

        private void HWAcclr_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateHWAcclr();
            PreferenceLoading = false;
        }

        private void HWAcclr_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateHWAcclr();
            PreferenceLoading = false;
        }

        private void TB_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateToolBar();
            PreferenceLoading = false;
        }

        private void TB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateToolBar();
            PreferenceLoading = false;
        }

        private void SetCursor_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateSetCursor();
            PreferenceLoading = false;
        }

        private void SetCursor_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateSetCursor();
            PreferenceLoading = false;
        }

        private void RemberHostKey_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateRememberKey();
            PreferenceLoading = false;
        }

        private void RemberHostKey_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateRememberKey();
            PreferenceLoading = false;
        }

        /// <summary>
        /// Typing in the box only clears the loading flag. The timeout itself is not written here.
        /// </summary>
        private void inactivityTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            PreferenceLoading = false;


        }
        private void enableAutoUpdate_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateAutoUpdate();
            }
            PreferenceLoading = false;
        }

        private void enableAutoUpdate_Unchecked(object sender, RoutedEventArgs e)
        {

            if (!PreferenceLoading)
                UpdateAutoUpdate();
            PreferenceLoading = false;
        }

        /// <summary>
        /// Written unconditionally, including during load, because this handler ignores
        /// PreferenceLoading.
        /// </summary>
        private void Rememberme_Checked(object sender, RoutedEventArgs e)
        {
            ini.Write("RememberMe", "1", "General Settings");
        }

        private void Rememberme_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.Write("RememberMe", "0", "General Settings");
        }

        /// <summary>
        /// Writes nothing for SelectedIndex -1 or above 2.
        /// </summary>
        private void QualityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                if (QualityComboBox.SelectedIndex == 0)
                {
                    ini.Write("SelectedQuality", "auto", "General Settings");
                }
                else if (QualityComboBox.SelectedIndex == 1)
                {
                    ini.Write("SelectedQuality", "quality", "General Settings");
                }
                else if (QualityComboBox.SelectedIndex == 2)
                {
                    ini.Write("SelectedQuality", "speed", "General Settings");
                }
            }
            PreferenceLoading = false;
        }

        private void BackFromPreference_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PreferenceSaveClick();
            ComputerListRefresh();
        }

        private void BackFromPreference_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {

                Mouse.OverrideCursor = Cursors.Hand;
            }
            BackFromPreference.Source = new BitmapImage(new Uri("/Resources/back_btn_hover.png", UriKind.Relative));
            // Defaults to the login screen. It is replaced by the list name only when
            // DesktopIconClick Login is "true" and List is 0 to 3.
            BackFromPreference.ToolTip = "Back to Login Screen";
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("List", "General Settings") == "0")
                {
                    BackFromPreference.ToolTip = "Back to Always-ON Remote Access";
                }
                else if (ini.Read("List", "General Settings") == "1")
                {
                    BackFromPreference.ToolTip = "Back to Online Computers";
                }
                else if (ini.Read("List", "General Settings") == "2")
                {
                    BackFromPreference.ToolTip = "Back to In Session Computers";
                }
                else if (ini.Read("List", "General Settings") == "3")
                {
                    BackFromPreference.ToolTip = "Back to Offline Computers";
                }
            }

        }

        private void BackFromPreference_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            BackFromPreference.Source = new BitmapImage(new Uri("/Resources/back_btn.png", UriKind.Relative));
        }

        /// <summary>
        /// "Hibernate" is stored as PreventSleep: checked means sleep is prevented.
        /// </summary>
        private void Hibernate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("PreventSleep", "0", "General Settings");
            PreferenceLoading = false;


        }

        private void Hibernate_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("PreventSleep", "1", "General Settings");
            PreferenceLoading = false;


        }

        private void LockOnSessionEnd_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateLockOnSessionEnd();
            PreferenceLoading = false;
        }

        private void LockOnSessionEnd_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateLockOnSessionEnd();
            PreferenceLoading = false;
        }



        private void RemoteSound_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("ReceiveSound", "1", "General Settings");
            PreferenceLoading = false;
        }

        private void RemoteSound_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("ReceiveSound", "0", "General Settings");
            PreferenceLoading = false;
        }

        private void ShowNotifications_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("Notify", "1", "General Settings");
            PreferenceLoading = false;
        }

        private void ShowNotifications_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("Notify", "0", "General Settings");
            PreferenceLoading = false;
        }

        private void KeyCombination_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("KeyC", "1", "General Settings");
            PreferenceLoading = false;
        }

        private void KeyCombination_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("KeyC", "0", "General Settings");
            PreferenceLoading = false;
        }

    }
}
