/*
 * A WPF settings page that reads its settings from a key/value configuration singleton and fills
 * its controls from them. It also decides which panels to show from the product setup type, the
 * host role, the Windows version and the user flags. It writes each user change back to that
 * configuration, and some changes also go to a JSON settings store, the main UI or a service. On
 * Loaded, a PreferenceUIOptions set of flags is built once and passed to the general, check box
 * and advanced loaders, and then the settings lock state is applied. Only after all of that does
 * IsPreferenceLoaded become true. Every change handler checks that flag, so the control values set
 * during loading are not written back. A five-second timer refreshes the computer sleep message.
 * Back and ReloadPreferenceUI stop that timer, and ReloadPreferenceUI clears the flag and reruns
 * the whole load.
 */
namespace GalviRio
{
    #region USING DIRECTIVES

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Text.RegularExpressions;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using Ookii.Dialogs.Wpf;

    /// <summary>
    /// Interaction logic for Preference.xaml
    /// </summary>
    public partial class Preference : UserControl, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Set to true by the first Dispose(bool) call, so any later call skips that method's
        /// guarded block.
        /// </summary>
        private bool disposedValue = false;
        /// <summary>
        /// The last slider index that slInactivity_ValueChanged accepted. The 86 and 100 cases
        /// compare against it to notice the slider landing on 100 twice in a row.
        /// </summary>
        private int LastSliderValue = 0;
        /// <summary>
        /// Set when the slider has just been pushed back from 100 to 94. The next time the slider
        /// arrives at 86, it is pushed to 94 once more and the flag is cleared.
        /// </summary>
        private bool BidirectionalSliderCursor = false;
        /// <summary>
        /// Gates every change handler. It stays false while the loaders set control values, because
        /// those assignments raise Checked, SelectionChanged and ValueChanged events that must not
        /// be written to the configuration.
        /// </summary>
        private bool IsPreferenceLoaded = false;
        /// <summary>
        /// Set when either Ctrl key goes down in the recording quota box. While it is true,
        /// RecordingQuotaTB_PreviewKeyDown lets through keys whose code is 44 or above, so that
        /// copy, cut and paste shortcuts work.
        /// </summary>
        private bool IsLeftCtrl;

        #endregion Constructors

        #region Dispose

        #region Protected

        /// <summary>
        /// Its only work is setting disposedValue on the first call. Both the finalizer and the
        /// public Dispose pass through here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // To detect redundant calls

                disposedValue = true;
            }
        }

        #endregion Protected

        #region Destructor

        /// <summary>
        /// The finalizer path calls Dispose(false). It is skipped when the public Dispose has
        /// already run, because that method suppresses finalization.
        /// </summary>
        ~Preference()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        #endregion Destructor

        #region Public

        /// <summary>
        /// Runs Dispose(true), then tells the garbage collector not to run the finalizer for this
        /// object.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Public

        #endregion Dispose

        #region Preference

        /// <summary>
        /// Each entry links a slider position, the timeout in minutes as stored under "Inactivity",
        /// and the label to show. "1440" is paired with Off and is sent to the JSON settings as 0.
        /// The load path looks entries up by TimeoutValue and the change path by SliderIndex. For
        /// example, a stored "120" puts the slider at 54 with the two-hour label. Positions step by
        /// 8 from 30 to 94, then by 6 to 100.
        /// </summary>
        private List<InactivitySetting> InactivitySettingsList = new List<InactivitySetting>() {
            new InactivitySetting(30, "1440", Properties.strings.String_Off),
            new InactivitySetting(38, "30", Properties.strings.String_30Minutes),
            new InactivitySetting(46, "60", Properties.strings.String_1Hour),
            new InactivitySetting(54, "120", Properties.strings.String_2Hour),
            new InactivitySetting(62, "180", Properties.strings.String_3Hour),
            new InactivitySetting(70, "240", Properties.strings.String_4Hour),
            new InactivitySetting(78, "300", Properties.strings.String_5Hour),
            new InactivitySetting(86, "360", Properties.strings.String_6Hour),
            new InactivitySetting(94, "420", Properties.strings.String_7Hour),
            new InactivitySetting(100, "480", Properties.strings.String_8Hour)
        };

        /// <summary>
        /// A System.Timers.Timer whose Elapsed event fires every 5000 ms on a pool thread, which is
        /// why its handler marshals to the dispatcher. It is set to null on Back or Reload and
        /// created again by LoadGeneralPreference.
        /// </summary>
        private Timer objComputerSleepTimeTimer = new Timer(5000);

        /// <summary>
        /// The constructor builds the XAML tree. Any exception is logged and not rethrown, so the
        /// caller still gets an instance even when InitializeComponent fails partway.
        /// </summary>
        public Preference()
        {
            try
            {
                Log.WriteLogFile("Preference : Start");
                // ProcessRenderMode is process-wide. Setting it here switches every WPF window in
                // the application to software rendering, not only this control.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

                InitializeComponent();
                Log.WriteLogFile("Preference : End");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Preference : " + ex.ToString());
            }
        }

        /// <summary>
        /// On Loaded of Preference
        /// </summary>
        private void PreferenceMainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs from the Loaded event and also from ReloadPreferenceUI with null arguments,
            // which it never reads. The three loaders need the same options object, so it is
            // computed once and passed to each.
            try
            {
                Log.WriteLogFile("Preference : Loading");
                // The flags depend on the product setup, the host role, the OS and the user type.
                // Every show or hide decision below follows from them.
                PreferenceUIOptions preferenceUIOptions = GetPreferenceUIOptionsVisibility();
                LoadGeneralPreference(preferenceUIOptions);
                LoadGeneralPreferenceCheckBoxes(preferenceUIOptions);
                LoadAdvancedPreference(preferenceUIOptions);

                // for settings lock purpose
                if (preferenceUIOptions.UnlockSettings)
                {
                    // UnlockSettings is true only for a configured machine whose per-user
                    // LockSettingsAdminOnly value is "1". In that case the unlock panel is shown.
                    Log.WriteLogFile("Preference is locked for this host");
                    brdUnlockSettings.Visibility = Visibility.Visible;

                    // If the user has already unlocked this session, the panel stays visible but
                    // disabled and the policy items keep their enabled state. Otherwise the
                    // policy-bound items are disabled until the user unlocks.
                    if (RemotePCMainUI.GetInstance.IsUserUnlockedSettings)
                    {
                        brdUnlockSettings.IsEnabled = false;
                        Log.WriteLogFile("Preference is unlocked by user for this session");
                    }
                    else
                    {
                        brdUnlockSettings.IsEnabled = true;
                        UpdateUnlockedSettingsPolicyItems(false);
                    }
                }
                else
                {
                    brdUnlockSettings.Visibility = Visibility.Collapsed;
                }

                // Set only after every loader has finished. From here on, check box, combo box,
                // slider and radio changes are written to the configuration. If an exception is
                // thrown earlier, the flag stays false and all those handlers do nothing.
                IsPreferenceLoaded = true;
                // Host installs have no back navigation from this page, so the back button is
                // hidden.
                if (RemotePCMainUI.GetInstance.IsAnyHost())
                {
                    btnBack.Visibility = Visibility.Collapsed;
                }
                Log.WriteLogFile("Preference : Loaded");

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Preference PreferenceMainGrid_Loaded : " + ex.ToString());
            }
        }

        /// <summary>
        /// Turns the items covered by the admin lock on or off. ReloadPreferenceUI passes true
        /// before reloading, so a lock that no longer applies is cleared. The Loaded handler passes
        /// false while the lock is in force.
        /// </summary>
        private void UpdateUnlockedSettingsPolicyItems(bool isEnable)
        {
            brdWakeOnLAN.IsEnabled = isEnable;
            chkShowWhoIsAccessing.IsEnabled = isEnable;
            chkConnectViaRDP.IsEnabled = isEnable;
            // The per-user section name comes from the Username key of the DesktopIconClick
            // section. The same lookup is repeated throughout the class to address per-user
            // values.
            var LastLoginDomainUser = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
            var stringRemoveWallpaper = ConfigurationIniFile.GetInstance.Read(Strings.RemoveWallpaperOnConnect, LastLoginDomainUser);
            // When an admin value for RemoveWallpaperOnConnect exists,
            // LoadGeneralPreferenceCheckBoxes has already disabled the wallpaper box. Leaving it
            // alone here keeps it disabled even when the lock is lifted.
            if (string.IsNullOrEmpty(stringRemoveWallpaper))
            {
                chkRemoveWP.IsEnabled = isEnable;
            }
        }

        /// <summary>
        /// Builds the visibility flags. Only full-suite or host installs get any role-dependent
        /// flag. Hardware acceleration and start-with-Windows are set for every install.
        /// </summary>
        private PreferenceUIOptions GetPreferenceUIOptionsVisibility()
        {
            PreferenceUIOptions preferenceUIOptions = new PreferenceUIOptions();
            if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsAnyHost())
            {
                // Only a configured machine gets wallpaper, active-session, who-is-accessing and
                // Wake-on-LAN options. Windows login needs ObjUt.User, blank screen needs a server
                // OS, and remote print needs Windows 7 or later.
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    preferenceUIOptions.RemoveWallPaper = true;
                    preferenceUIOptions.ConnectViaActiveSession = true;
                    if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        preferenceUIOptions.AllowWindowsLogin = true;
                    }
                    if (WindowsOperatingSystemHelper.IsWindowsServer())
                    {
                        preferenceUIOptions.BlankHostScreen = true;
                    }

                    if (RemotePCMainUI.GetInstance.IsWindows7orAbove)
                    {
                        preferenceUIOptions.RemotePrint = true;
                    }

                    preferenceUIOptions.ShowWhoIsAccessing = true;
                    preferenceUIOptions.WakeOnLan = true;

                    // The admin lock only applies when ObjUt.User is false, and only when the
                    // per-user LockSettingsAdminOnly value is exactly "1".
                    if (!RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        var LastLoginDomainUser = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                        var stringLockSettings = ConfigurationIniFile.GetInstance.Read(Strings.LockSettingsAdminOnly, LastLoginDomainUser);
                        if (stringLockSettings == "1")
                        {
                            preferenceUIOptions.UnlockSettings = true;
                        }
                    }
                }

                // Power options are offered to ObjUt.User or SuperAdmin. The virtual display
                // option needs all of the following: setup type Both or RegularHost, the Full
                // product, Windows 10 or later, a 64-bit non-ARM system, and a machine that is not
                // yet configured.
                if (RemotePCMainUI.GetInstance.ObjUt.User || RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                {
                    preferenceUIOptions.SystemPowerOptions = true;
                    if (ProductInfo.SetupType == SetupTypeEnum.Both || ProductInfo.SetupType == SetupTypeEnum.RegularHost)
                    {
                        if (ProductInfo.ProductType == ProductTypeEnum.Full && RemotePCMainUI.GetInstance.IsWindows10orAbove && Environment.Is64BitOperatingSystem && !SystemArch.IsArmSystem() && !RemotePCMainUI.GetInstance.IsMachineConfigured())
                        {
                            var objini = ConfigurationIniFile.GetInstance.Read("DriverInstallState", "Virtual Monitor");
                            preferenceUIOptions.VirtualDisplay = true;
                        }
                    }
                }
            }

            // Hardware acceleration follows the Windows version alone, but
            // LoadGeneralPreferenceCheckBoxes hides that check box regardless.
            preferenceUIOptions.UseHardwareAcceleration = RemotePCMainUI.GetInstance.IsWindows7orAbove;
            // The store app UI never offers start-with-Windows.
            preferenceUIOptions.StartWithWindows = !IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI();

            return preferenceUIOptions;
        }

        /// <summary>
        /// Loads the quality combo box, the Wake-on-LAN panel, the inactivity slider and the sleep
        /// message. The sleep message also starts the refresh timer.
        /// </summary>
        private void LoadGeneralPreference(PreferenceUIOptions preferenceUIOptions)
        {
            var LastLoginDomainUser = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
            //Quality
            var stringAdminSettings = ConfigurationIniFile.GetInstance.Read(Strings.SessionQualityEnabled, LastLoginDomainUser);
            // When an admin has enabled SessionQualityEnabled ("1"), the combo box is locked to
            // the admin's session_quality_mode index. Otherwise the user's own SelectedQuality
            // text decides the index.
            if (stringAdminSettings == "1")
            {
                var stringAdminQuality = ConfigurationIniFile.GetInstance.Read("session_quality_mode", LastLoginDomainUser);
                int systemQuality = 0;
                if (!string.IsNullOrEmpty(stringAdminQuality))
                {
                    // TryParse writes 0 when parsing fails. A missing value or text such as "abc"
                    // therefore selects index 0.
                    int.TryParse(stringAdminQuality, out systemQuality);
                }
                cmbQuality.SelectedIndex = systemQuality;
                cmbQuality.IsEnabled = false;
            }
            else
            {
                // The user's choice maps "quality" to 1, "speed" to 2, and anything else to 0.
                cmbQuality.SelectedIndex = GetQualityComboBoxSelectedIndex();
                cmbQuality.IsEnabled = true;
            }
            //Wake On LAN
            if (preferenceUIOptions.WakeOnLan)
            {
                brdWakeOnLAN.Visibility = Visibility.Visible;
                // Only shown when the option applies. The button label tells whether a Wake-on-LAN
                // value is already stored.
                PopulateWakeOnLAN();
            }
            else
            {
                brdWakeOnLAN.Visibility = Visibility.Collapsed;
            }

            // Runs for every role. Hosts later hide the inactivity panel in
            // LoadGeneralPreferenceCheckBoxes.
            PopulateInactivitySliderContent(); //Inactivity Slider

            if (preferenceUIOptions.SystemPowerOptions)
            {
                brdSleepSettings.Visibility = Visibility.Visible;
                // The message is filled at once, so the correct text shows before the first
                // five-second tick.
                txtSleepTimerPref.Text = CommonMethods.GetInstance.GetComputerSleepTimeMsg();
                // The timer is null after Back or Reload has dropped it, so a fresh one is built
                // for this load.
                if (objComputerSleepTimeTimer == null)
                {
                    objComputerSleepTimeTimer = new Timer(5000);
                }
                // From here, Elapsed refreshes the sleep message every five seconds until
                // BackFromPrefernce or ReloadPreferenceUI stops the timer.
                objComputerSleepTimeTimer.Elapsed += ComputerSleepTimeTimer_Elapsed;
                objComputerSleepTimeTimer.Start();
            }
            else
            {
                brdSleepSettings.Visibility = Visibility.Collapsed;
            }
        }

        private void LoadGeneralPreferenceCheckBoxes(PreferenceUIOptions preferenceUIOptions)
        {
            // Per-user section, used for the admin-controlled wallpaper, Windows login and
            // connection request values.
            var LastLoginDomainUser = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
            if (preferenceUIOptions.RemoveWallPaper)
            {
                chkRemoveWP.Visibility = Visibility.Visible;
                // A non-empty admin RemoveWallpaperOnConnect value overrides the user and locks
                // the box. Without one, the user's RemoveWallpaper setting applies, unchecked by
                // default.
                var stringRemoveWallpaper = ConfigurationIniFile.GetInstance.Read(Strings.RemoveWallpaperOnConnect, LastLoginDomainUser);
                if (!string.IsNullOrEmpty(stringRemoveWallpaper))
                {
                    IsPreferenceOptionChecked(chkRemoveWP, Strings.RemoveWallpaperOnConnect, LastLoginDomainUser, false);
                    chkRemoveWP.IsEnabled = false;
                }
                else
                {
                    chkRemoveWP.IsEnabled = true;
                    IsPreferenceOptionChecked(chkRemoveWP, Strings.RemoveWallpaper, IniSections.General_Settings, false);
                }
            }
            else
            {
                chkRemoveWP.Visibility = Visibility.Collapsed;
            }
            // These options are always hidden on this page, though
            // UpdatePreferenceUICheckBoxOperation can still write their keys.
            chkDisableAero.Visibility = Visibility.Collapsed;
            chkDisableFont.Visibility = Visibility.Collapsed;
            // Desktop notifications default to unchecked when the Notify key is missing.
            IsPreferenceOptionChecked(chkShowDesktopNotifications, Strings.Notify, IniSections.General_Settings, false);

            if (preferenceUIOptions.ShowWhoIsAccessing)
            {
                chkShowWhoIsAccessing.Visibility = Visibility.Visible;
                IsPreferenceOptionChecked(chkShowWhoIsAccessing, Strings.ShowRPCNotifications, IniSections.General_Settings, false);
            }
            else
            {
                chkShowWhoIsAccessing.Visibility = Visibility.Collapsed;
            }

            chkSendKeyCombinations.Visibility = Visibility.Collapsed;
            // LAN defaults to checked when the key is missing, and this key lives in
            // NetworkSettings rather than General_Settings.
            IsPreferenceOptionChecked(chkEnableLan, Strings.EnableLan, IniSections.NetworkSettings, true);

            chkEnableH265.Visibility = Visibility.Collapsed;
            chkSyncRemoteCursor.Visibility = Visibility.Collapsed;
            chkEnableCoreviewerClassicMenu.Visibility = Visibility.Collapsed;
            chkUseHardwareAcceleration.Visibility = Visibility.Collapsed;

            if (preferenceUIOptions.ConnectViaActiveSession)
            {
                chkConnectViaRDP.Visibility = Visibility.Visible;
                // Connect via RDP defaults to checked when the key is missing.
                IsPreferenceOptionChecked(chkConnectViaRDP, Strings.ConnectViaRDP, IniSections.General_Settings, true);
            }
            else
            {
                chkConnectViaRDP.Visibility = Visibility.Collapsed;
            }

            if (preferenceUIOptions.AllowWindowsLogin)
            {
                chkAllowWindowsLogin.Visibility = Visibility.Visible;
                // AllowWinAuth is read from the per-user section, and the save path in
                // UpdatePreferenceUICheckBoxOperation writes it there too.
                IsPreferenceOptionChecked(chkAllowWindowsLogin, Strings.AllowWinAuth, LastLoginDomainUser, false);
            }
            else
            {
                chkAllowWindowsLogin.Visibility = Visibility.Collapsed;
            }

            if (preferenceUIOptions.StartWithWindows)
            {
                // Start with Windows defaults to checked when the key is missing.
                IsPreferenceOptionChecked(chkRemotePCWindowsStarup, Strings.StartRPCWithWindows, IniSections.General_Settings, true);
            }
            else
            {
                chkRemotePCWindowsStarup.Visibility = Visibility.Collapsed;
            }

            // && binds tighter than ||, so this reads as (Both and not ObjUt.User) or (ViewerOnly
            // and store app UI). For example, a Both setup with ObjUt.User true skips this branch
            // and shows the box in the else-if branch.
            if (ProductInfo.SetupType == SetupTypeEnum.Both && !RemotePCMainUI.GetInstance.ObjUt.User || (ProductInfo.SetupType == SetupTypeEnum.ViewerOnly && IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI()))
            {
                chkMinimizeTray.Visibility = Visibility.Collapsed;
            }
            else if (ProductInfo.SetupType == SetupTypeEnum.Both || SetupTypeEnum.ViewerOnly == ProductInfo.SetupType)
            {
                var stringMinimizeTray = ConfigurationIniFile.GetInstance.Read(Strings.MinimizeTray, IniSections.General_Settings);
                // The stored key means the opposite of the box: MinimizeTray "1" shows it
                // unchecked, and a missing key shows it checked. The MinimizedSystemTray save case
                // inverts the same way.
                chkMinimizeTray.IsChecked = stringMinimizeTray != "1";
                chkMinimizeTray.Visibility = Visibility.Visible;
            }

            var stringDisableP2P = ConfigurationIniFile.GetInstance.Read(Strings.DisableP2P, IniSections.General_Settings);
            // Also inverted: DisableP2P "1" unchecks UDP, and a missing key leaves UDP checked.
            chkEnableUdp.IsChecked = stringDisableP2P != "1";

            // Compact view defaults to checked when the key is missing.
            IsPreferenceOptionChecked(chkRemotePCCompactView, Strings.CompactView, IniSections.General_Settings, true);

            // Hosts hide the viewer-side options. Only a configured host then shows the connection
            // request permission panel.
            if (RemotePCMainUI.GetInstance.IsAnyHost())
            {
                //Disable for hosts
                brdDisplayQuality.Visibility = Visibility.Collapsed;
                brdInActivity.Visibility = Visibility.Collapsed;
                chkEnableUdp.Visibility = Visibility.Collapsed;
                chkEnableLan.Visibility = Visibility.Collapsed;
                chkRemotePCWindowsStarup.Visibility = Visibility.Collapsed;
                chkMinimizeTray.Visibility = Visibility.Collapsed;
                chkShowDesktopNotifications.Visibility = Visibility.Collapsed;
                brdWakeOnLAN.Margin = new Thickness(12, 0, 8, 0);
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    spConnectionPermission.Visibility = Visibility.Visible;
                    // For non-User accounts, any non-empty admin ConReqPermissionStatus locks the
                    // permission check box and all three radios. Their states then come from the
                    // admin keys.
                    bool bIsConnectionRequestPermissionEnabled = false;
                    var stringConReqEnabled = string.Empty;
                    if (!RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        stringConReqEnabled = ConfigurationIniFile.GetInstance.Read(Strings.ConReqPermissionStatus, LastLoginDomainUser);
                        bIsConnectionRequestPermissionEnabled = !string.IsNullOrEmpty(stringConReqEnabled);
                    }

                    this.chkConnectionRequestPermission.IsEnabled = !bIsConnectionRequestPermissionEnabled;
                    this.rdbConnectionRequestAutoReject.IsEnabled = !bIsConnectionRequestPermissionEnabled;
                    this.rdbConnectionRequestAutoConnect.IsEnabled = !bIsConnectionRequestPermissionEnabled;
                    this.rdbRequestExpriesAutoConnect.IsEnabled = !bIsConnectionRequestPermissionEnabled;
                    if (bIsConnectionRequestPermissionEnabled)
                    {
                        var stringActionEnabled = ConfigurationIniFile.GetInstance.Read(Strings.ConReqPermission, LastLoginDomainUser);
                        // Status "1" checks the box, and ConReqPermission "1", "2" or "3" picks
                        // the radio. The radio Checked handlers fire but return early, because
                        // IsPreferenceLoaded is still false.
                        this.chkConnectionRequestPermission.IsChecked = stringConReqEnabled == "1";
                        this.rdbConnectionRequestAutoReject.IsChecked = stringActionEnabled == "1";
                        this.rdbConnectionRequestAutoConnect.IsChecked = stringActionEnabled == "2";
                        this.rdbRequestExpriesAutoConnect.IsChecked = stringActionEnabled == "3";
                    }
                    else //set GUI as per INI file
                    {
                        // Without admin values, HostAllowDeny from UserAccess decides the box,
                        // unchecked by default. The call below writes HostAllowDeny back as "1" or
                        // "0", so loading itself writes this key.
                        IsPreferenceOptionChecked(this.chkConnectionRequestPermission, Strings.HostAllowDeny, IniSections.UserAccess, false);
                        // IsPreferenceOptionChecked has just assigned a definite value, which the
                        // cast from bool? depends on.
                        this.UpdateConnectionRequestPermissionValues((bool)this.chkConnectionRequestPermission.IsChecked);
                    }
                }
                else
                {
                    spConnectionPermission.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Load Advanced Preference
        /// </summary>
        /// <param name="preferenceUIOptions"></param>
        private void LoadAdvancedPreference(PreferenceUIOptions preferenceUIOptions)
        {
            //for Remote Print
            if (preferenceUIOptions.RemotePrint)
            {
                // The button label depends on whether IsPrinterInstalled is "1".
                brdRemotePrinter.Visibility = Visibility.Visible;
                this.GetDriverStatus(this.txtRemotePrinterButton, Strings.IsPrinterInstalled, IniSections.General_Settings);
            }
            else
            {
                brdRemotePrinter.Visibility = Visibility.Collapsed;
            }

            // The dark theme toggle is disabled while the system theme is followed, since the
            // system then decides the theme.
            var stringDarkTheme = ConfigurationIniFile.GetInstance.Read(Strings.DarkTheme, IniSections.General_Settings);
            tglDarkTheme.IsChecked = stringDarkTheme == "1";

            var stringEnableSystemTheme = ConfigurationIniFile.GetInstance.Read(Strings.EnableSystemTheme, IniSections.General_Settings);
            chkSystemDefaultTheme.IsChecked = stringEnableSystemTheme == "1";
            // IsChecked was just set from a bool comparison, so the cast cannot meet null.
            tglDarkTheme.IsEnabled = !(bool)chkSystemDefaultTheme.IsChecked;

            // Hosts have no recording or saved credential options.
            if (RemotePCMainUI.GetInstance.IsAnyHost())
            {
                //Disable for hosts
                brdSaveRecording.Visibility = Visibility.Collapsed;
                brdClearCredentials.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Recording settings are per user. The folder is read through the Unicode reader,
                // so paths with non-ASCII characters survive.
                var stringUserName = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                var recFilePath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(Strings.RecFilePath, stringUserName);
                bool recordingAutomatically = ConfigurationIniFile.GetInstance.Read(Strings.RecordingAutomatically, stringUserName) == "1" ? true : false;
                string recordingLimit = ConfigurationIniFile.GetInstance.Read(IniSections.RecordingLimit, stringUserName);

                // With no stored folder, the default is the Documents folder plus the product name
                // and a trailing backslash. It is then persisted under the plain key, under a key
                // made from the Windows user name, section name and key, and in the JSON settings,
                // so the first open of the page writes these values.
                if (string.IsNullOrEmpty(recFilePath))
                {
                    try
                    {
                        recFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name + "\\";
                    }
                    catch (Exception)
                    {
                        // Used only if resolving the Documents folder throws.
                        recFilePath = "C:\\";
                    }
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Strings.RecFilePath, recFilePath, stringUserName);
                    //Update current user filepath to User specific filepath; the reason to keep like this, User specific users get updated when they login
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(System.Environment.UserName + "_" + stringUserName + "_" + Strings.RecFilePath, recFilePath, stringUserName);
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(recFilePath);
                }

                // The folder is shown without its trailing backslash but stored with one. For
                // example, a stored "D:\Rec\" is shown as "D:\Rec".
                txtSaveRecording.Text = recFilePath.TrimEnd('\\');
                var stringAutoSessionRecordingEnabled = ConfigurationIniFile.GetInstance.Read(Strings.AutostartSessionRecording, stringUserName);
                chkEnableAutoSessionRecording.IsEnabled = true;
                // A non-empty admin AutostartSessionRecording value overrides the user's
                // RecordingAutomatically choice and locks the box. "1" turns it on, and any other
                // text turns it off.
                if (!string.IsNullOrEmpty(stringAutoSessionRecordingEnabled))
                {
                    chkEnableAutoSessionRecording.IsEnabled = false;
                    recordingAutomatically = stringAutoSessionRecordingEnabled == "1" ? true : false;
                }
                chkEnableAutoSessionRecording.IsChecked = recordingAutomatically;
                // A missing limit is shown as "0".
                if (string.IsNullOrEmpty(recordingLimit))
                {
                    recordingLimit = "0";
                }
                txtRecordingQuotaTB.Text = recordingLimit;
                // The quota can only be edited while automatic recording is on. The
                // EnableAutoRecording save case keeps this in step.
                txtRecordingQuotaTB.IsEnabled = recordingAutomatically;
                var stringDarkThemeSetting = ConfigurationIniFile.GetInstance.Read(Strings.DarkTheme, IniSections.General_Settings);
                tglDarkTheme.IsChecked = stringDarkThemeSetting == "1";

                var stringSystemThemeEnabled = ConfigurationIniFile.GetInstance.Read(Strings.EnableSystemTheme, IniSections.General_Settings);
                chkSystemDefaultTheme.IsChecked = stringSystemThemeEnabled == "1";
                tglDarkTheme.IsEnabled = !(bool)chkSystemDefaultTheme.IsChecked;
            }

            // VirtualDisplay is set in GetPreferenceUIOptionsVisibility only where the virtual display applies.
            if (preferenceUIOptions.VirtualDisplay)
            {
                // The virtual display panel is shown only when the flag from
                // GetPreferenceUIOptionsVisibility is set.
                brdVirtualDisplay.Visibility = Visibility.Visible;
            }
            else
            {
                brdVirtualDisplay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Is Remote PC Driver Installed In System or not
        /// </summary>
        /// <returns></returns>
        private bool IsRemotepCPrinterDriverInstalled()
        {
            // Asks WMI for the installed printer drivers. It returns true when any driver with a
            // non-empty name yields text containing "RemotePC", using a case-sensitive match. A
            // failed WMI query leaves the result false.
            bool isDriverInstalled = false;
            try
            {
                // The using block releases the searcher's WMI resources when the query ends.
                using (var printerDriverSearcher = new ManagementObjectSearcher("SELECT Name, DriverVersion, ProviderName FROM Win32_PrinterDriver"))
                {
                    isDriverInstalled = (from driver in (printerDriverSearcher.Get().Cast<ManagementObject>())
                                                            select new { Name = driver["Name"]?.ToString() }
                                                            into driver
                                                            where !string.IsNullOrEmpty(driver.Name)
                                                            select driver).Where(driver => driver.ToString().Contains("RemotePC")).Any();
                }
            }
            catch (Exception) { }
            return isDriverInstalled;
        }

        /// <summary>
        /// Enable or Disable ReMotePC Global check boxes
        /// </summary>
        /// <param name="checkBoxItem"></param>
        /// <param name="key"></param>
        /// <param name="section"></param>
        private void IsPreferenceOptionChecked(CheckBox checkBoxItem, string key, string section, bool defaultValue)
        {
            // Applies one tri-state rule to every boolean option. "1" checks the box, a missing or
            // empty value applies defaultValue, and anything else, such as "0" or "true", unchecks
            // it. On an exception the box keeps its previous state.
            try
            {
                string stringOptionValue = ConfigurationIniFile.GetInstance.Read(key, section);
                if (stringOptionValue == "1")
                {
                    checkBoxItem.IsChecked = true;
                }
                else if (string.IsNullOrEmpty(stringOptionValue))
                {
                    checkBoxItem.IsChecked = defaultValue;
                }
                else
                {
                    checkBoxItem.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ IsPreferenceOptionChecked : " + ex.ToString());
            }
        }

        private void GetDriverStatus(TextBlock driverTextBlock, string key, string section)
        {
            // The label offers the opposite action: "1" means the driver is installed, so the
            // label offers Uninstall. Any other value, including a missing one, offers Install.
            try
            {
                if (ConfigurationIniFile.GetInstance.Read(key, section) == "1")
                {
                    driverTextBlock.Text = Properties.strings.String_Uninstall;
                }
                else
                {
                    driverTextBlock.Text = Properties.strings.String_Install;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ GetDriverStatus : " + ex.ToString());
            }
        }

        /// <summary>
        /// Get Quality SelectedIndex
        /// </summary>
        /// <returns></returns>
        private int GetQualityComboBoxSelectedIndex()
        {
            // Reverses what cmbQuality_SelectionChanged writes. The text is trimmed and compared
            // case-sensitively, so "quality" gives 1, "speed" gives 2, and "auto", "Speed", an
            // empty value or a failure all give 0.
            int QualityComboBoxSelectedIndex = 0;
            try
            {
                string currentQuality = ConfigurationIniFile.GetInstance.Read(Strings.SelectedQuality, IniSections.General_Settings);
                if (!string.IsNullOrEmpty(currentQuality))
                {
                    if (currentQuality.Trim() == "quality")
                    {
                        QualityComboBoxSelectedIndex = 1;
                    }
                    else if (currentQuality.Trim() == "speed")
                    {
                        QualityComboBoxSelectedIndex = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ GetQualityComboBoxSelectedIndex : " + ex.ToString());
            }
            return QualityComboBoxSelectedIndex;
        }

        /// <summary>
        /// Populate Inactivity Slider Content
        /// </summary>
        private void PopulateInactivitySliderContent()
        {
            try
            {
                // Matches the stored minutes against the table. A value with no entry, such as
                // "45" or a missing key, resets to Off: the slider goes to 30, "1440" is written
                // and the JSON timeout is set to 0. The slider change this causes is ignored,
                // because IsPreferenceLoaded is false during loading.
                string inAcitivityValue = ConfigurationIniFile.GetInstance.Read("Inactivity", IniSections.General_Settings);
                var selectedSetting = InactivitySettingsList.Where(x => x.TimeoutValue == inAcitivityValue).FirstOrDefault();
                if (selectedSetting == null)
                {
                    this.slInactivity.Value = 30;
                    this.txtTime.Text = Properties.strings.String_Off;
                    ConfigurationIniFile.GetInstance.Write("Inactivity", "1440", IniSections.General_Settings);
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingInactiveTimeOut(0);
                }
                else
                {
                    this.slInactivity.Value = selectedSetting.SliderIndex;
                    this.txtTime.Text = selectedSetting.DisplayText;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ PopulateInactivitySliderContent : " + ex.ToString());
            }
        }

        /// <summary>
        /// Populate Wake On LAN
        /// </summary>
        private void PopulateWakeOnLAN()
        {
            // The button reads the String170 resource when neither the WOLMID nor the WOL per-user
            // value exists, and Edit when either one is present.
            var Username = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
            string wolMidValue = ConfigurationIniFile.GetInstance.Read(Strings.WOLMID, Username);
            string wolValue = ConfigurationIniFile.GetInstance.Read("WOL", Username);
            if (string.IsNullOrEmpty(wolMidValue) && string.IsNullOrEmpty(wolValue))
            {
                btnWakeOnLan.Content = Properties.strings.String170;
            }
            else
            {
                btnWakeOnLan.Content = Properties.strings.String_Edit;
            }
        }

        /// <summary>
        /// Update Checked Status of Preference UI items
        /// </summary>
        /// <param name="preferenceType"></param>
        /// <param name="isChecked"></param>
        private void UpdatePreferenceUICheckBoxOperation(PreferenceUIOperation preferenceType, bool isChecked)
        {
            // Maps the check box Tag to a configuration key and writes "1" or "0". Sections differ
            // per option, and a few cases also update the main UI, a service or the JSON settings.
            try
            {
                Log.WriteLogFile("Preference type : " + preferenceType.ToString() + ", bChecked : " + isChecked.ToString());
                var stringChecked = isChecked ? "1" : "0";
                switch (preferenceType)
                {
                    case PreferenceUIOperation.RemoveWallPaper:
                        ConfigurationIniFile.GetInstance.Write(Strings.RemoveWallpaper, stringChecked, IniSections.General_Settings);
                        break;
                    case PreferenceUIOperation.DisableAeroTheme:
                        ConfigurationIniFile.GetInstance.Write(Strings.DisableAero, stringChecked, IniSections.General_Settings);
                        break;
                    case PreferenceUIOperation.DisableFontSmothing:
                        ConfigurationIniFile.GetInstance.Write(Strings.FontSmothing, stringChecked, IniSections.General_Settings);
                        break;
                    case PreferenceUIOperation.MinimizedSystemTray:
                        // Inverted so that checking "minimize to tray" stores MinimizeTray "0".
                        // LoadGeneralPreferenceCheckBoxes reads it back the same way.
                        stringChecked = isChecked ? "0" : "1";
                        ConfigurationIniFile.GetInstance.Write(Strings.MinimizeTray, stringChecked, IniSections.General_Settings);
                        // Runs after the write, once the new MinimizeTray value is stored.
                        RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                        break;
                    case PreferenceUIOperation.ShowDesktopNotification:
                        ConfigurationIniFile.GetInstance.Write(Strings.Notify, stringChecked, IniSections.General_Settings);
                        break;
                    case PreferenceUIOperation.ShowWhoIsAccessing:
                        ConfigurationIniFile.GetInstance.Write(Strings.ShowRPCNotifications, stringChecked, IniSections.General_Settings);
                        // Runs the popup change on the UI thread. When Application.Current is
                        // null, the write still happens but the popup is not updated.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            RemotePCMainUI.GetInstance.ShowOrHideHostToastPopup(stringChecked);
                        });
                        break;
                    case PreferenceUIOperation.SendKeyCombinations:
                        ConfigurationIniFile.GetInstance.Write(Strings.KeyC, stringChecked, IniSections.General_Settings);
                        break;
                    case PreferenceUIOperation.EnableLAN:
                        ConfigurationIniFile.GetInstance.Write(Strings.EnableLan, stringChecked, IniSections.NetworkSettings);
                        break;
                    case PreferenceUIOperation.EnableUDP:
                        // Checking UDP stores DisableP2P "0", and unchecking stores "1".
                        stringChecked = isChecked ? "0" : "1";
                        ConfigurationIniFile.GetInstance.Write(Strings.DisableP2P, stringChecked, IniSections.General_Settings);
                        break;
                    case PreferenceUIOperation.EnableH265:
                        // Both the key and the section name for this option come from Strings
                        // constants.
                        ConfigurationIniFile.GetInstance.Write(Strings.profile, stringChecked, Strings.encoder);
                        break;
                    case PreferenceUIOperation.SyncRemoteCursor:
                        ConfigurationIniFile.GetInstance.Write(Strings.CursorIcon, stringChecked, "Advanced Settings");
                        break;
                    case PreferenceUIOperation.EnableClassicMenu:
                        // Switch sections share one scope, so this variable is also the one that
                        // the AllowWindowsLogin case assigns. Moving the declaration would break
                        // that later case.
                        var LastLoginDomainUser = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                        ConfigurationIniFile.GetInstance.Write(Strings.CoreviewerClassicMenu, stringChecked, LastLoginDomainUser);
                        break;
                    case PreferenceUIOperation.UseHardwareAcceleration:
                        ConfigurationIniFile.GetInstance.Write(Strings.ViewerHW, stringChecked, "Advanced Settings");
                        ConfigurationIniFile.GetInstance.Write(Strings.HostHW, stringChecked, "Advanced Settings");
                        break;
                    case PreferenceUIOperation.ConnectToRDP:
                        ConfigurationIniFile.GetInstance.Write(Strings.ConnectViaRDP, stringChecked, IniSections.General_Settings);
                        break;
                    case PreferenceUIOperation.AllowWindowsLogin:
                        // The per-user section is read again, because this case runs on its own.
                        // The service is told about the change after the write.
                        LastLoginDomainUser = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                        ConfigurationIniFile.GetInstance.Write(Strings.AllowWinAuth, stringChecked, LastLoginDomainUser);
                        EventsToService.GetInstance.NotifyWindowsLoginChangeToService();
                        break;
                    case PreferenceUIOperation.StartRPCWithWindows:
                        UpdateStartRPCWithWindowsCheck(stringChecked);
                        break;
                    case PreferenceUIOperation.EnableAutoRecording:
                        var UserName = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                        // Besides the per-user flag, the quota box enablement and the JSON
                        // settings follow the same value.
                        ConfigurationIniFile.GetInstance.Write(Strings.RecordingAutomatically, stringChecked, UserName);
                        txtRecordingQuotaTB.IsEnabled = isChecked;
                        PerformanceViewerJson.GetInstance.UpdateJsonSettingEnableAutoRecording(isChecked);
                        break;
                    case PreferenceUIOperation.EnableSystemTheme:
                        ConfigurationIniFile.GetInstance.Write(Strings.EnableSystemTheme, stringChecked, IniSections.General_Settings);
                        // Turning the system theme on applies it, sets the main UI's system theme
                        // trigger and locks the manual toggle. Turning it off removes the trigger,
                        // unlocks the toggle and reapplies whatever the toggle currently shows.
                        if(isChecked)
                        {
                            RemotePCMainUI.GetInstance.EnableSystemTheme();
                            RemotePCMainUI.GetInstance.SetSystemThemeTrigger();
                            tglDarkTheme.IsEnabled = false;
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.RemoveSystemThemeTrigger();
                            tglDarkTheme.IsEnabled = true;
                            // tglDarkTheme_Click reads neither argument, so nulls are acceptable.
                            // It writes DarkTheme and switches the theme to match the toggle.
                            tglDarkTheme_Click(null, null);
                        }
                        break;
                    case PreferenceUIOperation.CompactView:
                        ConfigurationIniFile.GetInstance.Write(Strings.CompactView, stringChecked, IniSections.General_Settings);
                        if(isChecked)
                        {
                            RemotePCMainUI.GetInstance.SetCompactView();
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.SetSuiteView();
                        }
                        break;
                    case PreferenceUIOperation.ConnectionRequestPermission:
                        // Writes HostAllowDeny and resets the radios from HostAllowDenyAction.
                        UpdateConnectionRequestPermissionValues(isChecked);
                        break;

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdatePreferenceUICheckBoxOperation : " + ex.ToString());
            }
        }

        /// <summary>
        /// Update RemotePC windows startup Check status
        /// </summary>
        /// <param name="value"></param>
        private void UpdateStartRPCWithWindowsCheck(string value)
        {
            // The setting is written first. Only "1" creates the startup shortcut; any other value
            // deletes the startup link files.
            try
            {
                ConfigurationIniFile.GetInstance.Write(Strings.StartRPCWithWindows, value, IniSections.General_Settings);
                if (value == "1")
                {
                    CommonMethods.GetInstance.CreateStartupFolderShortcut();
                }
                else
                {
                    CommonMethods.GetInstance.DeleteFullStartupLnkFiles();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdateStartRPCWithWindowsCheck : " + ex.ToString());
            }
        }

        private void ShowWakeOnLanWindow()
        {
            try
            {
                // The dialog gets the main window as owner only when that window exists and is
                // visible.
                WakeOnLan wolobj = new WakeOnLan();
                var currentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                if (currentWindow != null && currentWindow.IsVisible)
                {
                    wolobj.Owner = currentWindow;
                }
                wolobj.ShowDialogExtention();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ ShowWakeOnLanWindow : " + ex.ToString());
            }
        }

        /// <summary>
        /// Number Validation Text Box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Marks typed text as handled whenever it contains a non-digit. For example, "7"
                // passes, while "a", "-" or a space is blocked.
                Regex regex = new Regex("[^0-9]+");
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Preference NumberValidationTextBox : " + ex.ToString());
            }
        }

        #endregion Preference

        #region Events

        /// <summary>
        /// Update Connection Requist Permission
        /// </summary>
        /// <param name="isChecked"></param>
        private void UpdateConnectionRequestPermissionValues(bool isChecked)
        {
            try
            {
                // Writes HostAllowDeny and enables the three action radios only when permission is
                // on. Afterwards exactly one radio is checked from HostAllowDenyAction.
                if (isChecked)
                {
                    ConfigurationIniFile.GetInstance.Write(Strings.HostAllowDeny, "1", IniSections.UserAccess);
                    this.rdbConnectionRequestAutoReject.IsEnabled = true;
                    this.rdbConnectionRequestAutoConnect.IsEnabled = true;
                    this.rdbRequestExpriesAutoConnect.IsEnabled = true;
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write(Strings.HostAllowDeny, "0", IniSections.UserAccess);
                    this.rdbConnectionRequestAutoReject.IsEnabled = false;
                    this.rdbConnectionRequestAutoConnect.IsEnabled = false;
                    this.rdbRequestExpriesAutoConnect.IsEnabled = false;
                }

                // Checking a radio raises its Checked handler. After loading, that handler writes
                // the same action back and unchecks the other two.
                string stringConReqValue = ConfigurationIniFile.GetInstance.Read(Strings.HostAllowDenyAction, IniSections.UserAccess);
                switch (stringConReqValue)
                {
                    case "1":
                        this.rdbConnectionRequestAutoReject.IsChecked = true;
                        break;
                    case "2":
                        this.rdbConnectionRequestAutoConnect.IsChecked = true;
                        break;
                    case "3":
                        this.rdbRequestExpriesAutoConnect.IsChecked = true;
                        break;
                    default:
                        // A missing or unknown action falls back to auto reject. Once loaded, the
                        // radio's handler then stores "1".
                        this.rdbConnectionRequestAutoReject.IsChecked = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdateConnectionRequestPermissionValues : " + ex.ToString());
            }
        }

        /// <summary>
        /// Change Computer Sleep Timer Timer Elapsed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComputerSleepTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a pool thread, so the text is set through the dispatcher. When
            // Application.Current is null, the tick does nothing.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                txtSleepTimerPref.Text = CommonMethods.GetInstance.GetComputerSleepTimeMsg();
            });
        }

        /// <summary>
        /// Back button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPreferenceBack_Click(object sender, RoutedEventArgs e)
        {
            BackFromPrefernce();
        }

        public void BackFromPrefernce()
        {
            try
            {
                // Public so that code outside the page can leave it. The timer is stopped and
                // dropped so it does not keep ticking while the page is away. The Loaded handler
                // builds a new one.
                Log.WriteLogFile("Preference : Back");
                if (objComputerSleepTimeTimer != null)
                {
                    objComputerSleepTimeTimer.Stop();
                }
                objComputerSleepTimeTimer = null;

                // An unconfigured regular host goes to the always-on configuration page. A
                // configured regular host gets no navigation here. Every other install closes the
                // page with NoUserControl.
                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    if (!RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON);
                        RemotePCMainUI.GetInstance.RotateSettingIcon(-1);
                    }
                }
                else
                {
                    RemotePCMainUI.GetInstance.RotateSettingIcon(-1);
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl);
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ btnPreferenceBack_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// CheckBox Checked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreferenceUICheckBoxOperation_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked both go through one method, with the new state passed as a
            // bool.
            PreferenceUICheckBoxOperation_Click(sender, true);
        }

        /// <summary>
        /// CheckBox Unchecked Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreferenceUICheckBoxOperation_Unchecked(object sender, RoutedEventArgs e)
        {
            PreferenceUICheckBoxOperation_Click(sender, false);
        }

        /// <summary>
        /// CheckBox Operations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="isChecked"></param>
        private void PreferenceUICheckBoxOperation_Click(object sender, bool isChecked)
        {
            // Writes nothing until loading has finished. Each check box's Tag must hold a boxed
            // PreferenceUIOperation. A Tag of another type, or a null one, makes the unboxing
            // throw, and the exception is only logged.
            try
            {
                //if preference loaded with all controls
                if (this.IsPreferenceLoaded)
                {
                    if (sender is CheckBox checkBoxItem)
                    {
                        PreferenceUIOperation preferenceType = (PreferenceUIOperation)checkBoxItem.Tag;
                        this.UpdatePreferenceUICheckBoxOperation(preferenceType, isChecked);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ PreferenceUICheckBoxOperation_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Quality Combo box events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores changes made while loading. Index 0, 1 and 2 are stored as "auto", "quality"
            // and "speed". Any other index, including -1 for no selection, writes nothing.
            if (IsPreferenceLoaded)
            {
                try
                {
                    if (cmbQuality.SelectedIndex == 0)
                    {
                        ConfigurationIniFile.GetInstance.Write(Strings.SelectedQuality, "auto", IniSections.General_Settings);
                    }
                    else if (cmbQuality.SelectedIndex == 1)
                    {
                        ConfigurationIniFile.GetInstance.Write(Strings.SelectedQuality, "quality", IniSections.General_Settings);
                    }
                    else if (cmbQuality.SelectedIndex == 2)
                    {
                        ConfigurationIniFile.GetInstance.Write(Strings.SelectedQuality, "speed", IniSections.General_Settings);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Preference : E @ QualityComboBox_SelectionChanged : " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// For Blank Host Screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBlankHostScreen_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On click on Remote Printer 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemotePrinter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Printer click");

                // The button stays disabled until UpdatePrinterDriverUI re-enables it. That is the
                // only place in this class that does so.
                btnRemotePrinter.IsEnabled = false;
                string oprationInProgress = string.Empty;
                bool isOprationInProgress = false;
                // An installed driver ("1") leads to an uninstall request with the flag false.
                // Anything else leads to an install request with the flag true. The service
                // receives this flag.
                if (ConfigurationIniFile.GetInstance.Read(Strings.IsPrinterInstalled, IniSections.General_Settings) == "1")
                {
                    oprationInProgress = Properties.strings.String_UninstallPrinterDriver;
                }
                else
                {
                    oprationInProgress = Properties.strings.String_InstallPrinterDriverInProgress;
                    isOprationInProgress = true;
                }

                this.txtRemotePrinterButton.Text = oprationInProgress;
                // The label shows the in-progress text until UpdatePrinterDriverUI reads
                // IsPrinterInstalled again.
                EventsToService.GetInstance.NotifyPrinterInstallUninstallToService(isOprationInProgress);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ RemotePrinterButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Click on Clear credentials
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearCredentials_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Clear Credentials click");
                // Nothing is cleared unless the confirmation dialog returns true.
                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.Strings_ClearCredentials, Properties.strings.Strings_ClearSavedLoginCredMessage, RPCMessageBoxOperation.ClearCredentialsOfAllHosts))
                {
                    Log.WriteLogFile("Preference : Clear Credentials click - YES");

                    // Saved credentials in the XML store and in the performance JSON are cleared
                    // only when they exist. The command-line credentials and the app launcher JSON
                    // credentials are cleared on every confirmed run.
                    if (RemotePCMainUI.GetInstance.IsAnyCredentialExistsInXML())
                    {
                        RemotePCMainUI.GetInstance.RemoveAllSavedCredentials();

                        var userName = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                        Log.WriteLogFile("Preference : Clearing credentials for username: " + userName.ToString());
                    }

                    if (RemotePCMainUI.GetInstance.IsCredentialsExistsInPerformanceJson(string.Empty))
                    {
                        RemotePCMainUI.GetInstance.ClearPerformanceViewerJsonCredentials();
                        Log.WriteLogFile("Preference : Session Settings ClearCredentials_Click -> Clear");
                    }

                    RemotePCMainUI.GetInstance.RemoveUserCredentialsForCmd();
                    RemotePCMainUI.GetInstance.ClearPerformanceViewerAppLauncherJsonCredentials();
                }
                else
                {
                    Log.WriteLogFile("Preference : Clear Credentials click - NO");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ ClearCredentials_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// On click on power settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPowerSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Power Settings click");
                // Opens the Windows power options panel. Process.Start may return null, which a
                // using statement accepts. Only the process handle is disposed, and the panel is
                // not waited for.
                using (var proc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("powercfg.cpl")))
                {
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ btnPowerSettings_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// For Inactivity Slider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void slInactivity_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Left is caught in the preview phase, before the slider moves. The value-changed
                // handler runs once more at the current position, which is how a second arrival at
                // 100 is detected. Its event argument is never read, so null is passed.
                if (IsPreferenceLoaded && e.Key == Key.Left)
                {
                    slInactivity_ValueChanged(sender, null);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ InactivitySlider_PreviewKeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Inactivity Slider Value Change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void slInactivity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Ignores value changes made while loading.
                if (IsPreferenceLoaded)
                {
                    // this code can come in between, when you move slider from preference loaded to end, and then click 
                    if (txtTime == null)
                    {
                        return;
                    }
                    bool processValue = true;
                    // The double value is truncated to an int. A position not in the table, such
                    // as 33, falls back to the Off setting and is logged.
                    int sliderIndex = (int)slInactivity.Value;
                    var selectedSetting = InactivitySettingsList.Where(x => x.SliderIndex == sliderIndex).FirstOrDefault();
                    if (selectedSetting == null)
                    {
                        selectedSetting = new InactivitySetting(30, "1440", Properties.strings.String_Off);
                        Log.WriteLogFile("InactivitySlider_ValueChanged inactivityMapValue is null : " + sliderIndex.ToString());
                    }

                    // Handles the ends of the scale. The first arrival at 100 is accepted and
                    // remembered. A second pass at 100, for example from the Left-key rerun, sets
                    // the flag and moves the slider to 94. That assignment re-enters this handler,
                    // which saves 94 through the default case, while the outer call saves nothing.
                    switch (sliderIndex)
                    {
                        case 86: //To Fix the '8 hours' cursor glitch
                            // Without the flag, 86 is an ordinary step and is remembered. With the
                            // flag set, reaching 86 right after the bounce from 100 is redirected
                            // to 94 again, and the flag is cleared.
                            if (!BidirectionalSliderCursor)
                            {
                                this.LastSliderValue = 86;
                            }
                            else
                            {
                                slInactivity.Value = 94; //change cursor to right/left from 8 hour value
                                processValue = false;
                            }
                            BidirectionalSliderCursor = false;
                            break;
                        case 100: //To Fix the '8 hours' cursor glitch
                            if (this.LastSliderValue == 100)
                            {
                                this.BidirectionalSliderCursor = true;
                                slInactivity.Value = 94; //change cursor to right/left from 8 hour value
                                processValue = false;
                            }
                            else
                            {
                                this.LastSliderValue = 100;
                            }
                            break;
                        default:
                            this.LastSliderValue = sliderIndex;
                            break;
                    }

                    // this condition will not pass in above cases, so "Inactivity" will not get updated
                    if (processValue)
                    {
                        // Saves in three places: the label, "Inactivity" in minutes, and the JSON
                        // timeout. For example, slider 54 stores "120" and sends 120, while slider
                        // 30 stores "1440" and sends 0.
                        this.txtTime.Text = selectedSetting.DisplayText;
                        ConfigurationIniFile.GetInstance.Write("Inactivity", selectedSetting.TimeoutValue, IniSections.General_Settings);
                        int inactiveTimeout = 0;
                        if (selectedSetting.TimeoutValue != "1440")
                        {
                            int.TryParse(selectedSetting.TimeoutValue, out inactiveTimeout);
                        }
                        PerformanceViewerJson.GetInstance.UpdateJsonSettingInactiveTimeOut(inactiveTimeout);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ InactivitySlider_ValueChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// On click on Save Recording
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveRecording_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Save Recording click");
                // The default Documents/product folder is created first, so the dialog can start
                // inside it even before anything has been recorded.
                var UserName = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                string defaultUserDocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);
                string selectedPath = string.Empty;
                if (!Directory.Exists(defaultUserDocumentsPath))
                {
                    Directory.CreateDirectory(defaultUserDocumentsPath);
                }

                // ShowDialog returns bool?, and GetValueOrDefault treats null like Cancel, leaving
                // selectedPath empty.
                var vistafb = new VistaFolderBrowserDialog();
                vistafb.Description = Properties.strings.String_SelectTargetLocation;
                vistafb.ShowNewFolderButton = true;
                vistafb.UseDescriptionForTitle = true;
                vistafb.SelectedPath = defaultUserDocumentsPath;
                var result = vistafb.ShowDialog();
                if (result.GetValueOrDefault())
                {
                    selectedPath = vistafb.SelectedPath;
                    if (Directory.Exists(selectedPath))
                    {
                        Log.WriteLogFile("Preference : User Selected path is [" + selectedPath + "]");
                    }
                    else
                    {
                        Log.WriteLogFile("Preference : Selected path is not existed, so going with existing path");
                    }
                }

                // A chosen folder gets a trailing backslash, so "D:\Rec" is stored as "D:\Rec\".
                // On cancel, the stored folder is kept, or the default one when nothing is stored.
                // The three stores below are written in either case.
                string recFilePath = string.Empty;
                if (!string.IsNullOrEmpty(selectedPath))
                {
                    recFilePath = selectedPath + "\\";
                }
                else
                {
                    recFilePath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(Strings.RecFilePath, UserName);
                    if (string.IsNullOrEmpty(recFilePath))
                    {
                        try
                        {
                            recFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name + "\\";
                        }
                        catch (Exception)
                        {
                            recFilePath = "C:\\";
                        }
                    }
                }

                txtSaveRecording.Text = recFilePath.TrimEnd('\\');
                // The same two keys and the JSON setting as the defaulting step in
                // LoadAdvancedPreference, so both places stay in step.
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Strings.RecFilePath, recFilePath, UserName);
                //Update current user filepath to User specific filepath; the reason to keep like this, User specific users get updated when they login
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(System.Environment.UserName + "_" + UserName + "_" + Strings.RecFilePath, recFilePath, UserName);
                PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(recFilePath);
                Log.WriteLogFile("Preference : Save Recording path : " + recFilePath);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ SaveRecordingButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Wake On Lan button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWakeOnLan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Wake On Lan click");
                // Wake-on-LAN can only be edited on a configured machine, and the button label is
                // refreshed after the dialog call. An unconfigured machine gets the ConfigureLAN
                // message box instead.
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    ShowWakeOnLanWindow();
                    PopulateWakeOnLAN();
                }
                else
                {
                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), Properties.strings.String_ConfigureLAN, RPCMessageBoxOperation.WOLSelectMediator);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ WakeOnLanButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Update Recording Limit 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordingQuotaTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string recordingLimit = string.Empty;
                try
                {
                    // Trims whitespace and leading zeros. For example, "0050" becomes "50" and
                    // "000" becomes empty, which is saved as "0" further down.
                    recordingLimit = txtRecordingQuotaTB.Text.Trim().TrimStart('0');  // Trims leading zeros from somestring
                }
                catch (Exception)
                {
                    Log.WriteLogFile("Preference : E @ removing leading zeros");
                }

                // Whitespace-only text returns before anything is saved.
                if (string.IsNullOrEmpty(txtRecordingQuotaTB.Text.Trim()) && txtRecordingQuotaTB.Text.Length > 0)
                {
                    return;
                }

                // Text with any character other than digits, an apostrophe or a hyphen returns
                // without saving. Setting e.Handled here does not undo the typed text.
                if (IsTextpresentt(txtRecordingQuotaTB.Text))
                {
                    e.Handled = true;
                    return;
                }

                // Text Convert.ToInt32 cannot parse, such as "-" or a number beyond the int range,
                // throws into the outer catch, so nothing is saved. Values above 40000 are
                // clamped: "45000" is replaced by "40000", which raises this handler again, and
                // the caret moves to the end.
                if (!string.IsNullOrEmpty(txtRecordingQuotaTB.Text.ToString()) && Convert.ToInt32(txtRecordingQuotaTB.Text.ToString()) > 40000)
                {
                    txtRecordingQuotaTB.Text = "40000";
                    txtRecordingQuotaTB.Focus();
                    txtRecordingQuotaTB.SelectionStart = txtRecordingQuotaTB.Text.Length;
                    recordingLimit = "40000";
                }

                if (string.IsNullOrEmpty(recordingLimit))
                {
                    recordingLimit = "0";
                }

                // The limit is stored per user and mirrored to the JSON settings as a string.
                var UserName = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                ConfigurationIniFile.GetInstance.Write(IniSections.RecordingLimit, recordingLimit, UserName);
                PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingSizeLmit(recordingLimit);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ RecordingQuotaTB_TextChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Is Input text is number or not
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool IsTextpresentt(string text)
        {
            // Returns true when the text contains a character other than a digit, an apostrophe or
            // a hyphen. For example, "12a" gives true, while "12-" and an empty string give false.
            Regex regex = new Regex("[^0-9'-]+"); //regex that matches disallowed text
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Recording Limit quota text box Pasting event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordingQuotaTB_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                // Pasted text is accepted only as a string made of digits alone. "12 " with a
                // trailing space is refused, and any non-text data is refused. An empty string
                // contains no disallowed character, so it is let through.
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    String pasteText = (String)e.DataObject.GetData(typeof(String));
                    Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
                    if (regex.IsMatch(pasteText))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Preference RecordingQuotaTB_Pasting : " + ex.ToString());
            }
        }

        /// <summary>
        /// Recording quota text box Preview key down event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordingQuotaTB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // CTRL+V condition
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    IsLeftCtrl = true;
                }
                // Let through: key codes 34 to 43 and 74 to 83, Back, Delete, Left and Right.
                // While the Ctrl flag is set, any key with code 44 or above also passes. Every
                // other key is marked handled and blocked.
                if (((int)e.Key >= 34 && (int)e.Key <= 43) || ((int)e.Key >= 74 && (int)e.Key <= 83) || e.Key == Key.Back || e.Key == Key.Delete)// back/delete key pressed
                {
                    e.Handled = false;
                }
                else if (IsLeftCtrl && (int)e.Key >= 44)//Copy ,cut & Pasting code
                {
                    e.Handled = false;
                }
                else if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Preference RecordingQuotaTB_PreviewKeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Dark theme toggle configuration and UI change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tglDarkTheme_Click(object sender, RoutedEventArgs e)
        {
            // The toggle state alone decides the result. It writes DarkTheme "1" or "0" and
            // switches the main UI between the Dark and Light themes. The system theme branch of
            // UpdatePreferenceUICheckBoxOperation also calls it with null arguments.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                if (tglDarkTheme.IsChecked.GetValueOrDefault())
                {
                    ConfigurationIniFile.GetInstance.Write(Strings.DarkTheme, "1", IniSections.General_Settings);
                    RemotePCMainUI.GetInstance.SwitchTheme("Dark", false);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write(Strings.DarkTheme, "0", IniSections.General_Settings);
                    RemotePCMainUI.GetInstance.SwitchTheme("Light", false);
                }
            });
        }

        /// <summary>
        /// If this option is checked, then three operations can be select only
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbConnectionRequestAutoReject_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored while loading. Unchecking the other radios raises only their Unchecked
            // events, so no Checked handler runs again, and action "1" is stored.
            if (!this.IsPreferenceLoaded)
            {
                return;
            }
            this.rdbConnectionRequestAutoConnect.IsChecked = false;
            this.rdbRequestExpriesAutoConnect.IsChecked = false;
            ConfigurationIniFile.GetInstance.Write(Strings.HostAllowDenyAction, "1", IniSections.UserAccess);
        }

        /// <summary>
        /// If this option is checked, then three operations can be select only
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbConnectionRequestAutoConnect_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored while loading. The other two radios are cleared and action "2" is stored.
            if (!this.IsPreferenceLoaded)
            {
                return;
            }
            this.rdbConnectionRequestAutoReject.IsChecked = false;
            this.rdbRequestExpriesAutoConnect.IsChecked = false;
            ConfigurationIniFile.GetInstance.Write(Strings.HostAllowDenyAction, "2", IniSections.UserAccess);
        }

        /// <summary>
        /// If this option is checked, then three operations can be select only
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbRequestExpriesAutoConnect_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored while loading. The other two radios are cleared and action "3" is stored.
            if (!this.IsPreferenceLoaded)
            {
                return;
            }
            this.rdbConnectionRequestAutoReject.IsChecked = false;
            this.rdbConnectionRequestAutoConnect.IsChecked = false;
            ConfigurationIniFile.GetInstance.Write(Strings.HostAllowDenyAction, "3", IniSections.UserAccess);
        }

        /// <summary>
        /// The dialog is held in RemotePCMainUI.VirtualDisplayObj while ShowDialogExtention runs.
        /// The field is reset to null once that call returns.
        /// </summary>
        private void VirtualMonitorConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Virtual Display Configure click");

                RemotePCMainUI.GetInstance.VirtualDisplayObj = new VirtualDisplay();
                RemotePCMainUI.GetInstance.VirtualDisplayObj.Owner = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                RemotePCMainUI.GetInstance.VirtualDisplayObj.ShowDialogExtention();
                RemotePCMainUI.GetInstance.VirtualDisplayObj = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ VirtualMonitorConfigureButton_Click : " + ex.ToString());
            }
        }

        #endregion Events


        #region Public

        public void UpdateBlankHostScreenUI()
        {
        }

        /// <summary>
        /// Called once the printer install or uninstall outcome is known. It reads
        /// IsPrinterInstalled again for the label and re-enables the button that
        /// btnRemotePrinter_Click disabled.
        /// </summary>
        public void UpdatePrinterDriverUI()
        {
            try
            {
                this.GetDriverStatus(this.txtRemotePrinterButton, Strings.IsPrinterInstalled, IniSections.General_Settings);
                btnRemotePrinter.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdateBlankHostScreenUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reload Preference UI
        /// </summary>
        public void ReloadPreferenceUI()
        {
            try
            {
                // Clearing the flag first makes the control updates during reload load-only. The
                // timer is dropped so that LoadGeneralPreference builds a new one.
                Log.WriteLogFile("Preference : ReloadPreferenceUI");
                IsPreferenceLoaded = false;
                try
                {
                    if (objComputerSleepTimeTimer != null)
                    {
                        objComputerSleepTimeTimer.Stop();
                        objComputerSleepTimeTimer = null;
                    }
                }
                catch (Exception)
                {
                }

                // Policy items are re-enabled before the reload. The Loaded handler then disables
                // them again only if the lock still applies.
                UpdateUnlockedSettingsPolicyItems(true);
                PreferenceMainGrid_Loaded(null, null);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ ReloadPreferenceUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only opens the unlock dialog. Nothing on this page changes here.
        /// </summary>
        private void btnUnlockSettings_Click(object sender, RoutedEventArgs e)
        {
            EnterPrisePolicySettings.GetInstance.ShowUnlockSettingsDialogWindow();
        }

        #endregion Public
    }

    #endregion USING DIRECTIVES
}
