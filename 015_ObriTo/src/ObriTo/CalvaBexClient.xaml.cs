/*
 * Loads the Preferences screen from INI settings and writes the user's later changes back to the
 * same store. Preferences_Loaded reads each key and sets check boxes, the quality combo box and
 * the inactivity slider. It also shows or hides the driver, printer, Wake-on-LAN and login panels
 * by service type, Windows version, product name and user role. Before each programmatic change it
 * sets PreferenceLoading, so the guarded Checked/Unchecked handlers skip their write and then
 * clear the flag. Wake-on-LAN uses a separate ignoreUncheck flag, the feedback form validates
 * input before mailing, and CheckRPCServiceStatus turns a Windows service state into display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Web.Security;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Newtonsoft.Json;
using ObriTo.Common;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        #region "Preferences"

        private void Preferences_Loaded()
        {
            // Service type "2" or "3" together with ServiceStarted "1" marks a configured, running
            // host service. Only then are the sign-up and configure grids hidden and the
            // display-driver controls offered. The same visibilities are assigned again further
            // down after the OS check, and that later assignment is the one that stays.
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" ||  
                ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                if(IsWindows10())
                {
                    InstallDisplayDriver.Visibility = Visibility.Visible;
                    BlankHostScreenBorder.Visibility = Visibility.Visible;
                    // Install or uninstall label for the display driver: the button reads
                    // Uninstall only when InstallDisplayDriver is "1" and otherwise keeps the
                    // Content it already has.
                    BlankHostScreenBorder.Margin = new Thickness(150, 0, 150, 0);
                    if ( ini.Read("InstallDisplayDriver", "General Settings") == "1")
                        InstallDisplayDriver.Content = ObriTo.Properties.strings.String_Uninstall;
                }
                else
                {
                    InstallDisplayDriver.Visibility = Visibility.Hidden;
                    BlankHostScreenBorder.Visibility  = Visibility.Collapsed;
                }
            }
            else
            {
                BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                InstallDisplayDriver.Visibility = Visibility.Hidden;
            }

            // From here on, reads and writes go through a new IniFile over RPCSettings.ini; the
            // service checks above used whatever ini held on entry.
            ini = new IniFile("RPCSettings.ini");
            string strRemoteControl = string.Empty;
            // An empty or "1" EnableLan value checks the box, and "1" is written back so a missing
            // key becomes explicit. "0" unchecks it, and any other value leaves the box as it was.
            strRemoteControl = ini.Read("EnableLan", "Network Settings");
            if (strRemoteControl == "1" || strRemoteControl == string.Empty)
            {
                // Set before each programmatic IsChecked change so the matching Checked/Unchecked
                // handler skips its INI write. If the value is already the same, no event fires
                // and the flag stays set until a later handler or the reset at the end clears it.
                PreferenceLoading = true;
                enableLanCombo.IsChecked = true;
                ini.Write("EnableLan", "1", "Network Settings");
            }
            else if (strRemoteControl == "0")
            {
                PreferenceLoading = true;
                enableLanCombo.IsChecked = false;
            }

            string startWindows = ini.Read("StartRPCWithWindows", "General Settings");
            // Starting with Windows is on by default: null, empty or "1" checks the box, and
            // nothing is written back. PreferenceLoading is not set before these assignments.
            if (string.IsNullOrEmpty(startWindows) || startWindows == "1")
            {
                RemotePCWindowsStarup.IsChecked = true;
            }
            else if (startWindows == "0")
            {
                RemotePCWindowsStarup.IsChecked = false;
            }

            string strUserName = ini.Read("Username", "DesktopIconClick");
            // The recording path is stored in a section named after the desktop-icon username, so
            // each user keeps their own folder.
            string strRecordingFilesPath = ini.Read("RecFilePath", strUserName);
            if (strRecordingFilesPath != "")
            {
                SaveRecordingTextBox.Text = strRecordingFilesPath;
            }
            else
            {
                try
                {
                    // The default path is the user's Documents folder plus "\CalvaBex\", for
                    // example C:\Users\x\Documents\CalvaBex\. If the folder lookup throws, the
                    // default is C:\.
                    SaveRecordingTextBox.Text = (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\CalvaBex\\");
                }
                catch (Exception ex) { SaveRecordingTextBox.Text = @"C:\"; }
            }

            // This box and the Aero box below are only ever checked here, on "1"; any other value
            // leaves the control untouched rather than unchecking it.
            if (ini.Read("RemoveWallpaper", "General Settings") == "1")
            {
                PreferenceLoading = true;
                removeWPCheck.IsChecked = true;
            }
            
            if(ini.Read("DisableAero", "General Settings") == "1")
            {
                PreferenceLoading = true;
                aeroCheck.IsChecked = true;
            }

            // Remote-access notifications are offered only for the CalvaBex product. For other
            // products the check box and SRNB are collapsed and the setting is not read.
            if ("CalvaBex" == App.ProductName)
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
                SRNB.Visibility = Visibility.Collapsed;
            }

            // The stored value is looked up in INA_Slider_Dic to find the slider position. A
            // missing key leaves currentVal at 0, which falls back to 30; for example, a stored
            // "999" that is not in the dictionary gives 30.
            string noOfMinutes = ini.Read("Inactivity", "General Settings");
            if (noOfMinutes != "")
            {
                PreferenceLoading = true;
                int currentVal;
                INA_Slider_Dic.TryGetValue(noOfMinutes, out currentVal);
                if (currentVal == 0)
                    currentVal = 30;
                UpdateInactivitySlider(currentVal);
            }
            else
            {
                // No stored value: the slider is set to 30 and "1440" is saved as the Inactivity
                // value.
                PreferenceLoading = true;
                UpdateInactivitySlider(30);
                ini.Write("Inactivity", "1440", "General Settings");
            }

            if (ini.Read("FontSmothing", "General Settings") == "1")
            {
                PreferenceLoading = true;
                checkBoxFont.IsChecked = true;
            }

            string strRDPSetting = ini.Read("ConnectViaRDP", "General Settings");
            // Empty or "1" checks ConnectViaRDP, but unlike EnableLan the default is not written
            // back to the INI.
            if (strRDPSetting == "1" || strRDPSetting == "")
            {
                PreferenceLoading = true;
                ConnectViaRDP.IsChecked = true;
            }
            else if (strRDPSetting == "0")
            {
                PreferenceLoading = true;
                ConnectViaRDP.IsChecked = false;
            }

            // Hidden by default; only the service-type branch below can make it visible.
            this.AllowWindowsLoginVis = Visibility.Collapsed;

            if (ini.Read("ServiceType", "General Settings").Trim() == "2" ||
                ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                string strUserName2 = ini.Read("Username", "DesktopIconClick");
                // The plan description is read from the section named after the desktop-icon
                // username.
                string User_Plan_desc = ini.Read("plan_desc", strUserName2);

                RPCSuiteLog.WriteLogFile("User type for AWL: " + User_Plan_desc.Trim().ToString() + "," + strUserName2.ToString());
                
                // The comparison ignores case, so "Enterprise" and "ENTERPRISE" also hide the
                // option.
                if (User_Plan_desc.ToLower() == "enterprise")
                {//Collapes for enterprise user
                    AllowWindowsLoginVis = Visibility.Collapsed;
                }
                else//But allows for Pro/Business
                {
                    AllowWindowsLoginVis = Visibility.Visible;


                    // Here the section is "AWL" and the key is the username, the reverse of the
                    // per-user reads above.
                    if (ini.Read(strUserName2, "AWL") == "1")
                    {
                        PreferenceLoading = true;//when checkbox checkd event will forward to the allowWindowsLogin_Checked or Unchecked
                        AllowWindowsLoginCB.IsChecked = true;
                        // The JSON setting is turned on only for the CalvaBex product, but it is
                        // always turned off when AWL is not "1".
                        if("CalvaBex" == App.ProductName)
                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                    }
                    else
                    {
                        PreferenceLoading = true;
                        AllowWindowsLoginCB.IsChecked = false;
                        // Any AWL value other than "1", including empty, turns Windows
                        // authentication off in the JSON settings, whatever the product.
                        CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                        RPCSuiteLog.WriteLogFile("UpdateJsonSettingEnableWindowsAuthentication case 17: false");
                    }

                    
                }
            }
            else
            {
                this.AllowWindowsLoginVis = Visibility.Collapsed;
            }

            // Same condition as at the top of the method; this block sets the final visibility of
            // the display-driver and print-screen controls.
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" ||
                ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                {
                    IsWindows10andAbove();
                    #region blank
                    // On Windows 10 or later, the display-driver button is always visible and its
                    // label depends on InstallDisplayDriver: "1" gives Uninstall, anything else
                    // gives Install. BlankHostScreenLabel is collapsed in both cases.
                    if (App.IsWindows10orAbove)
                    {
                        this.BlankHostScreenBorder.Visibility = Visibility.Visible;
                        this.InstallDisplayDriver.Visibility = Visibility.Visible;
                        this.BlankHostScreenBorder.Margin = new Thickness(150, 0, 150, 0);
                        if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                        {
                            this.BlankHostScreenLabel.Visibility = Visibility.Collapsed;
                            this.InstallDisplayDriver.Visibility = Visibility.Visible;
                            this.InstallDisplayDriver.Content = ObriTo.Properties.strings.String_Uninstall;
                        }
                        else
                        {
                            this.BlankHostScreenLabel.Visibility = Visibility.Collapsed;
                            this.InstallDisplayDriver.Visibility = Visibility.Visible;
                            this.InstallDisplayDriver.Content = ObriTo.Properties.strings.String_Install;
                        }
                    }
                    else
                    {
                        this.BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                        this.InstallDisplayDriver.Visibility = Visibility.Collapsed;
                    }
                    #endregion

                    #region Print Screen

                    // The print-screen section needs Windows 7 or later. On older systems the
                    // border is collapsed but the button is only hidden, so it still takes up
                    // layout space.
                    if (!App.IsWindows7orAbove)
                    {
                        this.PrintScreenBorder.Visibility = Visibility.Collapsed;
                        this.InstallPrinterDriver.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        PrintScreenBorder.Visibility = Visibility.Visible;
                        InstallPrinterDriver.Visibility = Visibility.Visible;
                        if (BlankHostScreenBorder.Visibility == Visibility.Collapsed)
                            PrintScreenBorder.Margin = new Thickness(150, 5, 150, 0);
                        else
                            PrintScreenBorder.Margin = new Thickness(150, 5, 150, 0);
                        // IsPrinterInstalled "1" gives an Uninstall button and any other value
                        // gives Install; the label is collapsed either way.
                        if (ini.Read("IsPrinterInstalled", "General Settings") == "1")
                        {
                            PrintScreenLabel.Visibility = Visibility.Collapsed;
                            InstallPrinterDriver.Visibility = Visibility.Visible;
                            InstallPrinterDriver.Content = ObriTo.Properties.strings.String_Uninstall;
                        }
                        else
                        {
                            PrintScreenLabel.Visibility = Visibility.Collapsed;
                            InstallPrinterDriver.Visibility = Visibility.Visible;
                            InstallPrinterDriver.Content = ObriTo.Properties.strings.String_Install;
                        }
                    }

                    #endregion
                }
            }
            else
            {
                // Service not configured or not started. The driver and printer controls are
                // collapsed only when the OS flag is true; otherwise they keep the hidden state
                // set at the top of the method.
                IsWindows10andAbove();
                if (App.IsWindows10orAbove)
                {
                    this.BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    this.InstallDisplayDriver.Visibility = Visibility.Collapsed;
                }

                if (App.IsWindows7orAbove)
                {
                    this.PrintScreenBorder.Visibility = Visibility.Collapsed;
                    this.InstallPrinterDriver.Visibility = Visibility.Collapsed;
                }
            }

            if (App.IsWindows7orAbove)
            {
                // Hardware acceleration is on unless HostHW is exactly "0", so a missing key
                // checks the box. The setting is only shown on Windows 7 or later.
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

            string ReceiveSound = ini.Read("ReceiveSound", "General Settings");

            if (ini.Read("Notify", "General Settings") == "1")
            {
                PreferenceLoading = true;
                ShowNotifications.IsChecked = true;
            }

            // Key combinations default to on: any KeyC value other than "0", including empty,
            // checks the box.
            if (ini.Read("KeyC", "General Settings").Trim() != "0")
            {
                PreferenceLoading = true;
                KeyCombination.IsChecked = true;
            }

            string SelectedQuality = ini.Read("SelectedQuality", "General Settings");
            // "quality" selects index 1 and "speed" selects index 2. Anything else, including
            // "auto" or empty, selects index 0, which matches the strings
            // QualityComboBox_SelectionChanged writes.
            if (SelectedQuality.Trim() == "quality")
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 1;
            }
            else if (SelectedQuality.Trim() == "speed")
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 2;
            }
            else
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 0;
            }

            // Both Wake-on-LAN keys live in the user's own section. The button reads String170
            // only when both are blank after trimming; if either holds a value it reads Edit.
            if (string.IsNullOrEmpty(ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim()) &&
                string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
            {
                ConfigureForWOL.Content = ObriTo.Properties.strings.String170;
            }
            else
            {
                ConfigureForWOL.Content = ObriTo.Properties.strings.String_Edit;
            }
            // These role and product blocks run in order, so later ones override earlier ones. For
            // a non-CalvaBex App.IsUser, for example, WOLPanel ends collapsed, but HibernateLine
            // and Hibernate become visible again at the end.
            if(App.ProductName != "CalvaBex")
            {
                WOLPanel.Visibility = Visibility.Collapsed;
                HibernateLine.Visibility = Visibility.Collapsed;
                Hibernate.Visibility = Visibility.Collapsed;
                AllowWindowsLoginVis = Visibility.Collapsed;
            }

            if (App.IsSubUser || (App.IsSubAdmin))
            {
                WOLPanel.Visibility = Visibility.Collapsed;
                HibernateLine.Visibility = Visibility.Collapsed;
                Hibernate.Visibility = Visibility.Collapsed;
            }
            // Users and super admins see the hibernate option. They see WOLPanel only in CalvaBex;
            // this runs after the sub-user block, so a role that matches both ends visible.
            if (App.IsUser || (App.IsSuperAdmin))
            {
                if (App.ProductName != "CalvaBex")
                {
                    WOLPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    WOLPanel.Visibility = Visibility.Visible;
                }

                HibernateLine.Visibility = Visibility.Visible;
                Hibernate.Visibility = Visibility.Visible;
            }

            // Clears the flag in case no handler ran, for example when every assigned value
            // already matched the control. This lets the user's next click be saved.
            PreferenceLoading = false;
            UpdateUnlockSettingsUI();
            BackFromPreference.Focus();
        }

        /// <summary>
        /// This is the pattern used by the guarded handlers below. The update runs only for user
        /// changes, and PreferenceLoading is cleared either way, so one programmatic change
        /// suppresses exactly one save.
        /// </summary>
        internal void removeWPCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                // The same update runs for both Checked and Unchecked, so the new state is not
                // passed in as an argument.
                UpdateWallpaperRemoval();
            }
            
            PreferenceLoading = false;
        }
        /// <summary>
        /// Set when a Wake-on-LAN check is refused or its dialog is cancelled. It stops the next
        /// WakeOnLan_Unchecked from clearing the stored WOLMID, and that handler resets it.
        /// </summary>
        bool ignoreUncheck = false;
        internal void removeWPCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateWallpaperRemoval();
            }
            PreferenceLoading = false;
        }

        internal void aeroCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateDisableAero();
            }
            PreferenceLoading = false;
        }

        internal void aeroCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateDisableAero();
            }
            PreferenceLoading = false;
        }

        internal void checkBoxFont_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateFontSmoothing();
            }
            PreferenceLoading = false;
        }

        internal void checkBoxFont_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateFontSmoothing();
            }
            PreferenceLoading = false;
        }

        internal void enableLanCombo_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateLANEnable();
            }
            PreferenceLoading = false;
        }

        internal void enableLanCombo_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateLANEnable();
            }
            PreferenceLoading = false;
        }

        internal void HWAcclr_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateHWAcclr();
            }
            PreferenceLoading = false;
        }

        internal void HWAcclr_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateHWAcclr();
            }
            PreferenceLoading = false;
        }

        private void TB_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateToolBar();
            }
            PreferenceLoading = false;
        }

        private void TB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateToolBar();
            }
            PreferenceLoading = false;
        }

        private void SetCursor_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateSetCursor();
            }
            PreferenceLoading = false;

        }

        private void SetCursor_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateSetCursor();
            }
            PreferenceLoading = false;
        }

        private void RemberHostKey_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateRememberKey();
            }
            PreferenceLoading = false;
        }

        private void RemberHostKey_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateRememberKey();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Only clears the loading flag and saves nothing, so a text edit re-enables saving for the
        /// next check-box change.
        /// </summary>
        private void inactivityTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            PreferenceLoading = false;
        }

        internal void enableAutoUpdate_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateAutoUpdate();
            }
            PreferenceLoading = false;
        }

        internal void enableAutoUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateAutoUpdate();
            }
            PreferenceLoading = false;
        }

        /// <summary>
        /// Not guarded by PreferenceLoading, so programmatic changes to this box are also written
        /// to the INI.
        /// </summary>
        internal void Rememberme_Checked(object sender, RoutedEventArgs e)
        {
            ini.Write("RememberMe", "1", "General Settings");
        }

        internal void Rememberme_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.Write("RememberMe", "0", "General Settings");
        }

        public string FbUsernameText
        {
            get { return _fbUsernameText; }
            // Raises PropertyChanged on every set, even when the value is the same, so bound
            // controls refresh.
            set { _fbUsernameText = value; OnPropertyChanged("FbUsernameText"); }
        }

        public string FbContactNoText
        {
            get { return _fbContactNoText; }
            set { _fbContactNoText = value; OnPropertyChanged("FbContactNoText"); }
        }

        public string FbMsgText
        {
            get { return _fbMsgText; }
            set { _fbMsgText = value; OnPropertyChanged("FbMsgText"); }
        }

        public string SaveRecordingFilesPath
        {
            get { return _SaveRecordingFilesPath; }
            set { _SaveRecordingFilesPath = value; OnPropertyChanged("SaveRecordingFilesPath"); }
        }

        /// <summary>
        /// Maps index 0, 1 and 2 to "auto", "quality" and "speed". Any other index, such as -1 when
        /// nothing is selected, writes nothing.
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

        /// <summary>
        /// Saves the preferences first, then refreshes the computer list, so the list reflects the
        /// saved settings.
        /// </summary>
        internal void BackFromPreference_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PreferenceSaveClick();
            ComputerListRefresh();
        }

        internal void BackFromPreference_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand cursor is applied only when the window is not showing the wait cursor, so a
            // busy indicator is not replaced by hovering.
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            BackFromPreference.Source = new BitmapImage(new Uri("/Resources/back_btn_hover.png", UriKind.Relative));
            BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToLogin;
            // The tooltip defaults to back-to-login. After a desktop-icon login, List values "0"
            // to "3" choose the target list; any other value keeps the login tooltip.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("List", "General Settings") == "0")
                {
                    BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToAlwaysON;
                }
                else if (ini.Read("List", "General Settings") == "1")
                {
                    BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToOnlineComputers;
                }
                else if (ini.Read("List", "General Settings") == "2")
                {
                    BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToInSessionComputers;
                }
                else if (ini.Read("List", "General Settings") == "3")
                {
                    BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToOfflineComputers;
                }
            }
        }

        internal void BackFromPreference_MouseLeave(object sender, MouseEventArgs e)
        {
            // As on enter, the cursor is reset only if the window is not busy, and the normal back
            // image is restored.
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            BackFromPreference.Source = new BitmapImage(new Uri("/Resources/back_btn.png", UriKind.Relative));
        }

        internal void Hibernate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                // The Hibernate box stores the PreventSleep key, "0" when unchecked and "1" when
                // checked.
                ini.Write("PreventSleep", "0", "General Settings");
            }
            PreferenceLoading = false;
        }

        internal void Hibernate_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("PreventSleep", "1", "General Settings");
            }
            PreferenceLoading = false;
        }

        private void LockOnSessionEnd_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateLockOnSessionEnd();
            }
            PreferenceLoading = false;
        }

        private void LockOnSessionEnd_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateLockOnSessionEnd();
            }
            PreferenceLoading = false;
        }

        private void RemoteSound_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            { ini.Write("ReceiveSound", "1", "General Settings"); }
            PreferenceLoading = false;
        }

        private void RemoteSound_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("ReceiveSound", "0", "General Settings");
            }
            PreferenceLoading = false;
        }
        
        private void ShowNotifications_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("Notify", "1", "General Settings");
            }
            PreferenceLoading = false;
        }

        private void ShowNotifications_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("Notify", "0", "General Settings");
            }
            PreferenceLoading = false;
        }

        internal void KeyCombination_Checked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("KeyC", "1", "General Settings");
            }
            PreferenceLoading = false;
        }

        internal void KeyCombination_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("KeyC", "0", "General Settings");
            }
            PreferenceLoading = false;
        }

        private void WakeOnLan_Checked(object sender, RoutedEventArgs e)
        {
            // Wake-on-LAN can be set up only when the host service type is "2" or "3" and the
            // service has started. Otherwise the user sees an error and ignoreUncheck is set.
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" ||
                ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                {
                    WakeOnLAN wakeOnLAN = new WakeOnLAN();
                    if (wakeOnLAN != null)
                    {
                        wakeOnLAN.Margin = this.Margin;
                        // The parent is dimmed to 30% opacity while the modal dialog is open and
                        // restored to full opacity afterwards.
                        this.Opacity = 0.3;
                        // A cancelled or false dialog result sets ignoreUncheck, so unchecking the
                        // box afterwards keeps the stored WOLMID.
                        if (!wakeOnLAN.ShowDialog().Value)
                        {
                            ignoreUncheck = true;
                        }
                        this.Opacity = 1;
                    }

                    return;
                }
            }
            ignoreUncheck = true;
            CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ConfigureThisError, 1, "");
        }

        private void WakeOnLan_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clears the WOLMID key in the current user's section only for a real uncheck; the
            // flag is reset either way, so it covers exactly one event.
            if (!ignoreUncheck)
            {
                ini.Write("WOLMID", "", ini.Read("Username", "DesktopIconClick"));
            }
            ignoreUncheck = false;
        }

        /// <summary>
        /// Same service precondition as WakeOnLan_Checked. Here the dialog is owned by and centred
        /// on this window and is left out of the taskbar.
        /// </summary>
        internal void ConfigureForWOL_Click(object sender, RoutedEventArgs e)
        {
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" ||
                ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                {
                    WakeOnLAN wakeOnLAN = new WakeOnLAN();
                    if (wakeOnLAN != null)
                    {
                        wakeOnLAN.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        wakeOnLAN.Owner = this;
                        wakeOnLAN.Margin = this.Margin;
                        wakeOnLAN.ShowInTaskbar = false;
                        this.Opacity = 0.3;
                        // Unlike the check box handler, an accepted dialog sets ignoreUncheck.
                        if (wakeOnLAN.ShowDialog().Value)
                        {
                            ignoreUncheck = true;
                        }
                        this.Opacity = 1;
                        // The button label is recomputed after the dialog with the same rule used
                        // at load, so it switches between String170 and Edit to match what was
                        // saved.
                        if (string.IsNullOrEmpty(ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim()) &&
                            string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
                        {
                            ConfigureForWOL.Content = ObriTo.Properties.strings.String170;
                        }
                        else
                        {
                            ConfigureForWOL.Content = ObriTo.Properties.strings.String_Edit;
                        }
                    }
                    return;
                }
            }
            CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ConfigureLAN, 1, "");
        }

        internal void fbUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit to the email box clears the previous validation error.
            ErrorLabel.Text = "";
        }

        internal void fbUsername_LostFocus(object sender, RoutedEventArgs e)
        {
            fbUsername1.Visibility = Visibility.Hidden;
        }

        internal void fbContactNo_LostFocus(object sender, RoutedEventArgs e)
        {
            fbContactNo1.Visibility = Visibility.Hidden;
        }

        internal void fbMsg_LostFocus(object sender, RoutedEventArgs e)
        {
            fbMsg1.Visibility = Visibility.Hidden;
        }

        internal void fbUsername_GotFocus(object sender, RoutedEventArgs e)
        {
            // Tag acts as placeholder text: the focused box clears its own Tag and shows its
            // floating label, and other boxes that are still empty get their placeholders back.
            fbUsername.Tag = string.Empty;
            fbUsername1.Visibility = Visibility.Visible;
            if (fbContactNo.Text == "")
            {
                fbContactNo.Tag = ObriTo.Properties.strings.String_ContactNumber;
            }
            if (fbMsg.Text == "")
            {
                fbMsg.Tag = ObriTo.Properties.strings.String_Message;
            }
        }

        internal void fbContactNo_GotFocus(object sender, RoutedEventArgs e)
        {
            fbContactNo.Tag = string.Empty;
            fbContactNo1.Visibility = Visibility.Visible;
            if (fbUsername.Text == "")
            {
                fbUsername.Tag = ObriTo.Properties.strings.String_EmailAddress;
            }
            if (fbMsg.Text == "")
            {
                fbMsg.Tag = ObriTo.Properties.strings.String_Message;
            }
        }

        internal void fbMsg_GotFocus(object sender, RoutedEventArgs e)
        {
            fbMsg.Tag = string.Empty;
            if (fbContactNo.Text == "")
            {
                fbContactNo.Tag = ObriTo.Properties.strings.String_ContactNumber;
            }

            if (fbUsername.Text == "")
            {
                fbUsername.Tag = ObriTo.Properties.strings.String_EmailAddress;
            }
            fbMsg1.Visibility = Visibility.Visible;
        }

        public void fbSend_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure, which focuses the field and shows
            // an error: empty email, regex, empty message, then IsEmailAddress.
            if (string.IsNullOrEmpty(fbUsername.Text))
            {
                fbUsername.Focus();
                fbUsername.Tag = string.Empty;
                ErrorLabel.Text = ObriTo.Properties.strings.String_EnterEmailAddress;
                return;
            }
            else
            {
                Regex regex = new Regex(@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
                // The regex tests trimmed text while the empty check above tests raw text, so "
                // " passes the empty check and then fails here.
                if (!regex.IsMatch(fbUsername.Text.Trim()))
                {
                    fbUsername.Focus();
                    fbUsername.Tag = string.Empty;
                    ErrorLabel.Text = ObriTo.Properties.strings.String_EnterValidEmailAddress;
                    return;
                }
            }

            // A message made only of spaces counts as non-empty here, because the raw text is
            // checked.
            if (string.IsNullOrEmpty(fbMsg.Text))
            {
                ErrorLabel.Text = ObriTo.Properties.strings.String_MessageFieldCannotEmpty;
                fbMsg.Focus();
                fbMsg.Tag = string.Empty;
                return;
            }
            if (!IsEmailAddress(fbUsername.Text))
            {
                fbUsername.Focus(); fbUsername.Tag = string.Empty;
                ErrorLabel.Text = ObriTo.Properties.strings.String_IncorrectEmailAddress;
                return;
            }

            // The wait cursor is shown only while the feedback mail is being sent.
            Mouse.OverrideCursor = Cursors.Wait;
            SendFeedbackMail("", "", "", true, "");
            Mouse.OverrideCursor = Cursors.Arrow;

            // Refreshes the general view and the group host list after sending.
            GeneralRefreshForXaml(false);
            GroupHostListView.Items.Refresh();
        }

        /// <summary>
        /// Regular checks the RPCService service, and false checks RPCPerformanceService. The
        /// result is the state as text: Running, Stopped, Paused, Stopping or Starting. Any other
        /// state, such as ContinuePending or PausePending, becomes "Status Changing".
        /// </summary>
        private string CheckRPCServiceStatus(bool Regular = true)
        {
            const string _serviceName = "RPCService";
            string strRPCService = String.Empty;
            try
            {
                if (Regular)
                {
                    // Creating the controller does not query the service; reading Status does, and
                    // for a service that is not installed it throws InvalidOperationException,
                    // which ends up as "Not Configured".
                    ServiceController service = new ServiceController(_serviceName);
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Running:
                            strRPCService = "Running";
                            break;

                        case ServiceControllerStatus.Stopped:
                            strRPCService = "Stopped";
                            break;

                        case ServiceControllerStatus.Paused:
                            strRPCService = "Paused";
                            break;

                        case ServiceControllerStatus.StopPending:
                            strRPCService = "Stopping";
                            break;

                        case ServiceControllerStatus.StartPending:
                            strRPCService = "Starting";
                            break;

                        default:
                            strRPCService = "Status Changing";
                            break;
                    }
                }
                else
                {
                    try
                    {
                        ServiceController service = new ServiceController("RPCPerformanceService");
                        switch (service.Status)
                        {
                            case ServiceControllerStatus.Running:
                                strRPCService = "Running";
                                break;

                            case ServiceControllerStatus.Stopped:
                                strRPCService = "Stopped";
                                break;

                            case ServiceControllerStatus.Paused:
                                strRPCService = "Paused";
                                break;

                            case ServiceControllerStatus.StopPending:
                                strRPCService = "Stopping";
                                break;

                            case ServiceControllerStatus.StartPending:
                                strRPCService = "Starting";
                                break;

                            default:
                                strRPCService = "Status Changing";
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // In the RPCPerformanceService path a failure is only logged, so the
                        // method returns an empty string rather than "Not Configured".
                        RPCSuiteLog.WriteLogFile("Exception while fetching RPCPerformanceService status: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception fetching Service status: " + ex.Message);
                // Reached only from the RPCService path, whose exceptions are not caught inside
                // it.
                return "Not Configured";
            }
            return strRPCService;
        }
        #endregion
    }
}
