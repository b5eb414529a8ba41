/*
 * Builds the compact host window: the constructor loads the layout declared in markup, then
 * attaches handlers to the window and to its named controls. ConnectLayoutEvents is one flat list
 * of subscriptions, grouped by control, and does nothing else. Many handlers are shared by several
 * controls, so those handlers get events from more than one source and must act on the sender
 * rather than on a fixed field. No handler is detached here, so each subscription lasts as long as
 * the window instance.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Dynamic;
using System.Net.Sockets;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for HostCompactView.xaml
    /// </summary>
    public partial class HostCompactView : Window, INotifyPropertyChanged
    {

        #region Layout Elements
        // The layout elements are declared by HostCompactView.xaml; they are null until InitializeComponent has run.
        #endregion

        #region Constructor
        public HostCompactView()
        {
            // InitializeComponent parses the XAML and assigns each named element to its field. It
            // has to run before ConnectLayoutEvents, because every subscription below dereferences
            // one of those fields, and a still-null field would throw NullReferenceException out
            // of the constructor.
            InitializeComponent();
            // Called once per window instance. A second call would attach every handler again,
            // because += on an event appends instead of replacing, and each event would then run
            // its handler twice.
            ConnectLayoutEvents();
        }
        #endregion

        #region Layout Events
        /// <summary>
        /// Only subscribes; it reads and sets no control state. Initial values such as IsChecked
        /// come from the markup and are applied during InitializeComponent, before these handlers
        /// exist, so a checkbox checked in XAML does not run its Checked handler at startup.
        /// </summary>
        private void ConnectLayoutEvents()
        {
            // Window lifetime events: Closing is raised first and can still cancel the close
            // through its CancelEventArgs, Closed follows once the window is closing for good, and
            // Loaded is raised after the window has been laid out and is ready for input.
            Closing += Window_Closing;
            Closed += Window_Closed;
            // MouseLeftButtonDown bubbles, so the window's handler receives left clicks from
            // anywhere inside it unless a child control has already marked the event handled.
            MouseLeftButtonDown += Window_MouseLeftButtonDown;
            Loaded += Window_Loaded;

            HeaderImage.MouseEnter += Image_MouseEnter_3;
            HeaderImage.MouseLeave += Image_MouseLeave_3;
            HeaderImage.MouseDown += Image_MouseDown;

            // Only a right-button press on the error message is handled; left clicks on it raise
            // nothing here.
            InternetErrorMessage.MouseRightButtonDown += InternetErrorMessage_MouseRightButtonDown;

            LogoutMenu.MouseEnter += LogoutMenu_MouseEnter;
            LogoutMenu.MouseLeave += LogoutMenu_MouseLeave;

            LogoutArrow.MouseEnter += LogoutArrow_MouseEnter;
            LogoutArrow.MouseLeave += LogoutArrow_MouseLeave;

            SendErrorReportMenu.Click += SendErrorReportMenu_Click;
            AboutRemotePC1.Click += AboutRemotePC_Click;
            logoutStripMenuItem.Click += LogoutMenuItem_Click;

            // Only MouseEnter is subscribed for this stack, so leaving it runs no handler from
            // this list.
            UsernameDisplayStack.MouseEnter += UsernameDisplayStack_MouseEnter;

            username.TextChanged += username_TextChanged;
            // PreviewKeyDown tunnels and is raised before the TextBox processes the key, so its
            // handler sees each key, and can mark it handled, before any text changes.
            username.PreviewKeyDown += username_PreviewKeyDown;
            username.GotFocus += username_GotFocus;
            username.LostFocus += username_LostFocus;
            username.MouseLeftButtonDown += username_MouseLeftButtonDown;

            password.KeyDown += password_KeyDown;
            password.PasswordChanged += password_PasswordChanged;

            Remember_CheckBox.Checked += Rememberme_Checked;
            Remember_CheckBox.Unchecked += Rememberme_Unchecked;
            Remember_CheckBox.MouseEnter += removeWPCheck_MouseEnter;
            Remember_CheckBox.MouseLeave += removeWPCheck_MouseLeave;

            // PreviewMouseDown tunnels and fires on any mouse button as soon as it is pressed, not
            // on release as Click does, so this handler receives MouseButtonEventArgs despite its
            // name.
            ForgotPasswordButton.PreviewMouseDown += ForgotPasswordButton_Click;

            ForgotPasswordLabel.MouseEnter += ForgotPasswordButtonLocalized_MouseEnter;
            ForgotPasswordLabel.MouseLeave += ForgotPasswordButtonLocalized_MouseLeave;

            LoginButton.Click += LoginButton_Click;
            LoginButton.MouseEnter += LoginButton_MouseEnter;
            LoginButton.MouseLeave += LoginButton_MouseLeave;

            SSOButton.Click += SSOButton_Click;

            ssousername.TextChanged += ssousername_TextChanged;
            // The SSO box reuses the plain username's PreviewKeyDown handler, so a change to that
            // handler affects both boxes, and it cannot assume the sender is the username field.
            ssousername.PreviewKeyDown += username_PreviewKeyDown;
            ssousername.GotFocus += ssousername_GotFocus;
            ssousername.LostFocus += ssousername_LostFocus;
            ssousername.MouseLeftButtonDown += ssousername_MouseLeftButtonDown;

            // Both remember-me checkboxes share the same Checked and Unchecked handlers, so
            // toggling either one runs the same code.
            SSORemember_CheckBox.Checked += Rememberme_Checked;
            SSORemember_CheckBox.Unchecked += Rememberme_Unchecked;
            SSORemember_CheckBox.MouseEnter += removeWPCheck_MouseEnter;
            SSORemember_CheckBox.MouseLeave += removeWPCheck_MouseLeave;

            SSOLoginButton.Click += SSOLoginButton_Click;
            SSOLoginButton.MouseEnter += LoginButton_MouseEnter;
            SSOLoginButton.MouseLeave += LoginButton_MouseLeave;

            // Same press-time PreviewMouseDown wiring as the forgot-password button, so any mouse
            // button triggers it.
            NonSSOButton.PreviewMouseDown += NonSSOButton_Click;

            SSOLabel.MouseEnter += SSOLabel_MouseEnter;
            SSOLabel.MouseLeave += SSOLabel_MouseLeave;

            hostHostDesc.GotFocus += hostHostDesc_GotFocus;
            hostHostDesc.LostFocus += hostHostDesc_LostFocus;
            hostHostDesc.TextChanged += hostHostDesc_TextChanged;
            hostHostDesc.PreviewKeyDown += hostHostDesc_PreviewKeyDown;

            hostHostKey.GotFocus += hostHostKey_GotFocus;
            hostHostKey.LostFocus += hostHostKey_LostFocus;
            hostHostKey.PasswordChanged += hostHostKey_PasswordChanged;

            hostHostKeyConfirm.GotFocus += hostHostKeyConfirm_GotFocus;
            hostHostKeyConfirm.LostFocus += hostHostKeyConfirm_LostFocus;
            hostHostKeyConfirm.KeyUp += hostHostKeyConfirm_KeyUp;
            // The confirm box shares hostHostKey's PasswordChanged handler, so typing in either
            // key box runs the same code. KeyUp is wired only on the confirm box.
            hostHostKeyConfirm.PasswordChanged += hostHostKey_PasswordChanged;

            enableRemoteAccess.Click += enableRemoteAccess_Click;
            enableRemoteAccess.MouseEnter += enableRemoteAccess_MouseEnter;
            enableRemoteAccess.MouseLeave += enableRemoteAccess_MouseLeave;

            HelpForKey.MouseDown += HelpForKey_MouseDown;

            UpgradeAccountBtn.Click += UpgradeAccountBtn_Click;
            UpgradeAccountBtn.MouseEnter += UpgradeAccountBtn_MouseEnter;
            UpgradeAccountBtn.MouseLeave += UpgradeAccountBtn_MouseLeave;

            // Shares the focus handlers of hostHostDesc but has its own TextChanged and
            // PreviewKeyDown handlers, so focus behaviour changes for both boxes at once while
            // text handling stays separate.
            EnterPrisehostHostDesc.GotFocus += hostHostDesc_GotFocus;
            EnterPrisehostHostDesc.LostFocus += hostHostDesc_LostFocus;
            EnterPrisehostHostDesc.TextChanged += EnterPrisehostHostDesc_TextChanged;
            EnterPrisehostHostDesc.PreviewKeyDown += EnterPrisehostHostDesc_PreviewKeyDown;

            GroupCombobox.SelectionChanged += GroupCombobox_SelectionChanged;

            // EnableNow has its own click handler but reuses the hover handlers of
            // enableRemoteAccess, so both buttons change appearance the same way.
            EnableNow.Click += EnableEntepriseRemoteAccess_Click;
            EnableNow.MouseEnter += enableRemoteAccess_MouseEnter;
            EnableNow.MouseLeave += enableRemoteAccess_MouseLeave;

            fbUsername.TextChanged += fbUsername_TextChanged;
            fbUsername.GotFocus += fbUsername_GotFocus;
            fbUsername.LostFocus += fbUsername_LostFocus;

            // PreviewTextInput is raised before typed text is inserted, so its handler can set
            // Handled to block characters. Pasted text does not raise it.
            fbContactNo.PreviewTextInput += fbContactNo_PreviewTextInput;
            fbContactNo.GotFocus += fbContactNo_GotFocus;
            fbContactNo.LostFocus += fbContactNo_LostFocus;
            fbContactNo.KeyDown += fbContactNo_KeyDown;

            fbMsg.TextChanged += fbMsg_TextChanged;
            fbMsg.GotFocus += fbMsg_GotFocus;
            fbMsg.LostFocus += fbMsg_LostFocus;

            fbSend.Click += fbSend_Click;
            fbSend.MouseEnter += fbSend_MouseEnter;
            fbSend.MouseLeave += fbSend_MouseLeave;

            fbClose.Click += fbClose_Click;
            fbClose.MouseEnter += fbClose_MouseEnter;
            fbClose.MouseLeave += fbClose_MouseLeave;

            PowerSettingsButton.MouseEnter += PowerSettingsButton_MouseEnter;
            PowerSettingsButton.MouseLeave += PowerSettingsButton_MouseLeave;
            PowerSettingsButton.Click += PowerSettingsButton_Click;

            // PermissionRequest reacts both to being checked and to being cleared.
            PermissionRequest.Checked += PermissionRequest_Checked;
            PermissionRequest.Unchecked += PermissionRequest_Unchecked;
            PermissionRequest.MouseEnter += PermissionRequest_MouseEnter;
            PermissionRequest.MouseLeave += PermissionRequest_MouseLeave;

            // The three options below subscribe to Checked only, so clearing one of them runs no
            // handler here. Their code runs only when an option becomes checked.
            rejectautomatically.Checked += rejectautomatically_Checked;
            rejectautomatically.MouseEnter += rejectautomatically_MouseEnter;
            rejectautomatically.MouseLeave += rejectautomatically_MouseLeave;

            allowautomatically.Checked += allowautomatically_Checked;
            allowautomatically.MouseEnter += allowautomatically_MouseEnter;
            allowautomatically.MouseLeave += allowautomatically_MouseLeave;

            allowrequestexpires.Checked += allowrequestexpires_Checked;
            allowrequestexpires.MouseEnter += allowrequestexpires_MouseEnter;
            allowrequestexpires.MouseLeave += allowrequestexpires_MouseLeave;

            // The removeWPCheck hover pair is shared by the remember-me boxes and about a dozen
            // preference checkboxes, so any edit to those two handlers changes hover behaviour for
            // all of them.
            removeWPCheck.Checked += removeWPCheck_Checked;
            removeWPCheck.Unchecked += removeWPCheck_Unchecked;
            removeWPCheck.MouseEnter += removeWPCheck_MouseEnter;
            removeWPCheck.MouseLeave += removeWPCheck_MouseLeave;

            aeroCheck.Checked += aeroCheck_Checked;
            aeroCheck.Unchecked += aeroCheck_Unchecked;
            aeroCheck.MouseEnter += removeWPCheck_MouseEnter;
            aeroCheck.MouseLeave += removeWPCheck_MouseLeave;

            checkBoxFont.Checked += checkBoxFont_Checked;
            checkBoxFont.Unchecked += checkBoxFont_Unchecked;
            checkBoxFont.MouseEnter += removeWPCheck_MouseEnter;
            checkBoxFont.MouseLeave += removeWPCheck_MouseLeave;

            enableAutoUpdate.Checked += enableAutoUpdate_Checked;
            enableAutoUpdate.Unchecked += enableAutoUpdate_Unchecked;
            enableAutoUpdate.MouseEnter += removeWPCheck_MouseEnter;
            enableAutoUpdate.MouseLeave += removeWPCheck_MouseLeave;

            Hibernate.Checked += Hibernate_Checked;
            Hibernate.Unchecked += Hibernate_Unchecked;
            Hibernate.MouseEnter += removeWPCheck_MouseEnter;
            Hibernate.MouseLeave += removeWPCheck_MouseLeave;

            // Unlike most preference checkboxes, this one and the ones wired from ConnectViaRDP
            // onwards have their own hover handlers.
            ShowHidechkBox.Checked += ShowHidechkBox_Checked;
            ShowHidechkBox.Unchecked += ShowHidechkBox_Unchecked;
            ShowHidechkBox.MouseEnter += ShowHidechkBox_MouseEnter;
            ShowHidechkBox.MouseLeave += ShowHidechkBox_MouseLeave;

            ShowNotifications.Checked += ShowNotifications_Checked;
            ShowNotifications.Unchecked += ShowNotifications_Unchecked;
            ShowNotifications.MouseEnter += removeWPCheck_MouseEnter;
            ShowNotifications.MouseLeave += removeWPCheck_MouseLeave;

            KeyCombination.Checked += KeyCombination_Checked;
            KeyCombination.Unchecked += KeyCombination_Unchecked;
            KeyCombination.MouseEnter += removeWPCheck_MouseEnter;
            KeyCombination.MouseLeave += removeWPCheck_MouseLeave;

            enableLanCombo.Checked += enableLanCombo_Checked;
            enableLanCombo.Unchecked += enableLanCombo_Unchecked;
            enableLanCombo.MouseEnter += removeWPCheck_MouseEnter;
            enableLanCombo.MouseLeave += removeWPCheck_MouseLeave;

            SetCursor.Checked += SetCursor_Checked;
            SetCursor.Unchecked += SetCursor_Unchecked;
            SetCursor.MouseEnter += removeWPCheck_MouseEnter;
            SetCursor.MouseLeave += removeWPCheck_MouseLeave;

            RemberHostKey.Checked += RemberHostKey_Checked;
            RemberHostKey.Unchecked += RemberHostKey_Unchecked;
            RemberHostKey.MouseEnter += removeWPCheck_MouseEnter;
            RemberHostKey.MouseLeave += removeWPCheck_MouseLeave;

            HWAcclr.Checked += HWAcclr_Checked;
            HWAcclr.Unchecked += HWAcclr_Unchecked;
            HWAcclr.MouseEnter += removeWPCheck_MouseEnter;
            HWAcclr.MouseLeave += removeWPCheck_MouseLeave;

            ConnectViaRDP.Checked += ConnectViaRDP_Checked;
            ConnectViaRDP.Unchecked += ConnectViaRDP_Unchecked;
            ConnectViaRDP.MouseEnter += ConnectViaRDP_MouseEnter;
            ConnectViaRDP.MouseLeave += ConnectViaRDP_MouseLeave;

            AllowWindowsLoginCB.Checked += AllowWindowsLogin_Checked;
            AllowWindowsLoginCB.Unchecked += AllowWindowsLogin_Unchecked;
            AllowWindowsLoginCB.MouseEnter += AllowWindowsLogin_MouseEnter;
            AllowWindowsLoginCB.MouseLeave += AllowWindowsLogin_MouseLeave;

            ShowRemoteaccessNotificationschkBox.Checked += ShowRemoteaccessNotificationschkBox_Checked;
            ShowRemoteaccessNotificationschkBox.Unchecked += ShowRemoteaccessNotificationschkBox_Unchecked;
            ShowRemoteaccessNotificationschkBox.MouseEnter += ShowRemoteaccessNotificationschkBox_MouseEnter;
            ShowRemoteaccessNotificationschkBox.MouseLeave += ShowRemoteaccessNotificationschkBox_MouseLeave;

            RemotePCWindowsStarup.Checked += RemotePCWindowsStarup_Checked;
            RemotePCWindowsStarup.Unchecked += RemotePCWindowsStarup_Unchecked;
            RemotePCWindowsStarup.MouseEnter += RemotePCWindowsStarup_MouseEnter;
            RemotePCWindowsStarup.MouseLeave += RemotePCWindowsStarup_MouseLeave;

            ConfigureForWOL.MouseEnter += ConfigureForWOL_MouseEnter;
            ConfigureForWOL.MouseLeave += ConfigureForWOL_MouseLeave;
            ConfigureForWOL.Click += ConfigureForWOL_Click;

            // The two driver buttons reuse the ConfigureForWOL hover handlers but each has its own
            // click handler.
            InstallDisplayDriver.MouseEnter += ConfigureForWOL_MouseEnter;
            InstallDisplayDriver.MouseLeave += ConfigureForWOL_MouseLeave;
            InstallDisplayDriver.Click += InstallDisplayDriver_click;

            InstallPrinterDriver.MouseEnter += ConfigureForWOL_MouseEnter;
            InstallPrinterDriver.MouseLeave += ConfigureForWOL_MouseLeave;
            InstallPrinterDriver.Click += InstallPrinterDriver_click;

            // Only TextChanged is wired for the recording path box, so both typing and any
            // programmatic assignment of Text run this handler.
            SaveRecordingTextBox.TextChanged += SaveRecordingTextBox_TextChanged;

            SaveRecordingFilesBrowse.MouseEnter += SaveRecordingFilesBrowse_MouseEnter;
            SaveRecordingFilesBrowse.MouseLeave += SaveRecordingFilesBrowse_MouseLeave;
            SaveRecordingFilesBrowse.Click += SaveRecordingFilesBrowse_Click;

            BackFromPreference.MouseEnter += BackFromPreference_MouseEnter;
            BackFromPreference.MouseLeave += BackFromPreference_MouseLeave;
            BackFromPreference.MouseDown += BackFromPreference_MouseDown;

            TrustedCloseButton.Click += TrustedClose_Click;

            KnowMorwTrusted.Click += KnowMore_Click;

            NewToRPC.MouseLeftButtonDown += NewToRPC_MouseLeftButtonDown;
            NewToRPC.MouseEnter += NewToRPC_MouseEnter;
            NewToRPC.MouseLeave += NewToRPC_MouseLeave;

            // Same press-time PreviewMouseDown wiring as the other link-style buttons, so it fires
            // on any mouse button.
            SignUpButton.PreviewMouseDown += SignUpButton_Click;

            // The second forgot-password label shares the first label's hover handlers.
            ForgotPasswordLabel1.MouseEnter += ForgotPasswordButtonLocalized_MouseEnter;
            ForgotPasswordLabel1.MouseLeave += ForgotPasswordButtonLocalized_MouseLeave;

            // All three upgrade buttons share one click handler and one hover pair, so they behave
            // the same, and the handler must use the sender if it needs to know which button was
            // pressed.
            Upgrade1.Click += Upgrade_Click;
            Upgrade1.MouseEnter += Upgrade_MouseEnter;
            Upgrade1.MouseLeave += Upgrade_MouseLeave;

            Upgrade2.Click += Upgrade_Click;
            Upgrade2.MouseEnter += Upgrade_MouseEnter;
            Upgrade2.MouseLeave += Upgrade_MouseLeave;

            Upgrade.Click += Upgrade_Click;
            Upgrade.MouseEnter += Upgrade_MouseEnter;
            Upgrade.MouseLeave += Upgrade_MouseLeave;
        }
        #endregion
    }
}
