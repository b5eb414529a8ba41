/*
 * Declares internal fields for the WPF window's named elements and, in ConnectNamedElements,
 * subscribes the window's handlers to their events. ConnectNamedElements first points MainScreen
 * at the window itself, then reads each element field and attaches one or more handlers, so every
 * field it touches must already hold its element when it runs, or that subscription throws a
 * NullReferenceException. Many handlers are shared: one hover pair serves most checkboxes, one key
 * handler serves both username boxes, and one click handler serves both reboot menu items.
 * Checked, Unchecked, TextChanged, SelectionChanged and ValueChanged also fire on changes made in
 * code, so values set after the wiring runs reach the handlers just as user input does.
 */
using System.ComponentModel;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using WebSocketSharp;
namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Named elements
        /// <summary>
        /// Holds the window itself. ConnectNamedElements assigns it from this before subscribing,
        /// so it stays null until that method has run, and every window-level event is attached
        /// through it.
        /// </summary>
        internal RemotePCSuit MainScreen;
        internal Grid MainWindow;
        internal Grid DockPanelGrid;
        /// <summary>
        /// A Border has no Click event, so the wiring treats a left mouse press on it as the click,
        /// and hover is tracked with MouseEnter and MouseLeave on both this border and the stack
        /// panel inside it.
        /// </summary>
        internal Border MeetingButton;
        internal StackPanel MeetingStackPanel;
        internal TextBlock InternetErrorMessage;
        internal TextBlock CertificateErrorMessage;
        internal TextBlock LocalProxyErrorMessage;
        internal Menu menu2;
        /// <summary>
        /// The wiring attaches minimiseToolStripMenuItem_Click to this item and
        /// maximizeToolStripMenuItem_Click to toolStripMenuItem4. The numbered names don't say
        /// which is which, so check the wiring before moving or swapping either one.
        /// </summary>
        internal MenuItem toolStripMenuItem3;
        internal System.Windows.Controls.Image MinimizeIcon;
        internal MenuItem toolStripMenuItem4;
        internal System.Windows.Controls.Image MaximizeIcon;
        internal MenuItem xToolStripMenuItem;
        internal System.Windows.Controls.Image CloseIcon;
        internal Menu menu1;
        internal MenuItem optionsToolStripMenuItem;
        internal System.Windows.Controls.Image SettingsIcon;
        internal MenuItem helpToolStripMenuItem;
        internal System.Windows.Controls.Image HelpIcon;
        internal Menu LogoutMenu;
        internal System.Windows.Controls.Image LogoutArrow;
        internal MenuItem sendFeedbackToolStripMenuItem1;
        internal MenuItem AboutRemotePC1;
        internal MenuItem logoutStripMenuItem;
        internal StackPanel UsernameDisplayStack;
        internal System.Windows.Controls.Image UserIcon;
        internal TextBlock UsernameForDisplayLabel;
        internal Grid UpperGrid;
        internal Grid AlwaysOnRPCGrid;
        internal Label LoginLabel;
        internal TextBlock LoginLabelContent;
        internal Label LoginAccountLabelSelect;
        internal Label LoggedInLabel;
        /// <summary>
        /// This panel gets only a MouseDown handler. Its hover pair,
        /// LoggedInListViewSelect_MouseEnter and _MouseLeave, is attached to SelectedListName
        /// instead, so hover styling follows that element and not the whole panel.
        /// </summary>
        internal StackPanel LoggedInListViewSelect;
        internal Grid DropDownImage;
        internal System.Windows.Controls.Image DropDownForHostList;
        internal MenuItem AllComputerList;
        internal MenuItem OnlineComputerList;
        internal MenuItem InsessionComputerList;
        internal MenuItem OfflineComputerList;
        internal Border BorderForSearch;
        internal System.Windows.Controls.Image Search;
        internal System.Windows.Controls.Image SearchCloseImage;
        internal System.Windows.Controls.Image AddGroupIcon;
        internal TextBlock TBLine;
        internal System.Windows.Controls.Image RefreshIcon;
        internal Label LoggedInLabelSelect;
        internal Grid OneTimeRPCGrid;
        internal Label InstantLabel;
        internal TextBlock InstantLabelContent;
        internal Label ProvideInstantAccessLabelSelect;
        internal Grid ConnectOneTimeRPCGrid;
        internal Label AccessInstantlabel;
        internal TextBlock AccessInstantLabelContent;
        internal Label AccessRemoteComputerLabelSelect;
        internal Canvas SessionPanel;
        internal TextBlock RandomAccesText;
        internal TextBlock InfoText;
        internal Button Help1;
        internal Grid StatusGrid;
        internal System.Windows.Controls.Image StatusMessageImage;
        internal TextBlock StatusMessageText;
        internal Grid ComputersLoadGrid;
        internal System.Windows.Controls.Image AutoLoginWait;
        internal Grid LoginGrid;
        internal TextBlock label4;
        /// <summary>
        /// Gets five handlers in the wiring. Its PreviewKeyDown handler is shared with ssousername,
        /// so anything that handler does to the focused box has to work out which box raised it
        /// from the sender.
        /// </summary>
        internal TextBox username;
        /// <summary>
        /// A PasswordBox has no TextChanged event, so edits are seen through PasswordChanged and
        /// key presses through KeyDown.
        /// </summary>
        internal PasswordBox password;
        internal CheckBox Remember_CheckBox;
        internal Button ForgotPasswordButton;
        internal TextBlock OldUserLoginText;
        internal Button SSOButton;
        internal Button LoginButton;
        internal TextBlock LoginErrorText;
        internal Grid SSOLoginGrid;
        internal TextBox ssousername;
        internal Border SSODropDown;
        internal System.Windows.Controls.Image UsernameDropdown;
        internal CheckBox SSORemember_CheckBox;
        internal StackPanel NonSSOButtonPanel;
        internal Button NonSSOButton;
        internal Button SSOLoginButton;
        internal StackPanel NonSSODisableButtonPanel;
        internal Button NonSSODisableButton;
        internal Button SSODisableLoginButton;
        internal TextBlock SSOLoginErrorText;
        internal StackPanel SSOConnectingPanel;
        internal System.Windows.Controls.Image SSOConnectingAnimation;
        internal Grid LoggedInGrid;
        internal Grid ListGrid;
        /// <summary>
        /// Hover and ContextMenuOpening are subscribed on the list view as a whole; the context
        /// menu items under it get their own Click handlers.
        /// </summary>
        internal ListView HostListView;
        internal MenuItem ContextMenuPersonalKey;
        internal MenuItem ContextMenuRename;
        internal MenuItem ContextMenuRemove;
        internal MenuItem ContextMenuRemoteReboot;
        internal MenuItem ContextMenuRemoteRebootSafe;
        internal Label EmptyList;
        internal System.Windows.Controls.Image SetupUAccessForNoHost;
        internal Grid GroupGrid;
        internal MenuItem ContextMenuRenameGroup;
        internal MenuItem ContextMenuDeleteGroup;
        internal Separator ContextMenuSeparatorGroup;
        internal MenuItem ContextMenuCreateGroup;
        internal System.Windows.Controls.Image SetupUAccessForNoHostGroup;
        internal Grid PasswordChangedGrid;
        internal Grid ProvideInstantAccessGrid;
        internal TextBlock ProvideInstantTitle;
        internal TextBlock ProvideInstantDisplayMessage;
        internal StackPanel InstantAccessIDStack;
        /// <summary>
        /// Differs from SessionIdBox only in letter case. C# names are case-sensitive, so these are
        /// two separate fields, and the wiring subscribes only SessionIdBox.
        /// </summary>
        internal TextBox sessionIDBox;
        internal StackPanel InstantKeyStack;
        internal TextBox sessionHostKeyBox;
        internal Button EndSessionBtn;
        internal Button RefreshInstantAccessBtn;
        internal System.Windows.Controls.Image GenrateSessionId;
        internal Grid AccessRemoteComputerGrid;
        internal TextBlock RandomAccesText_Copy;
        internal TextBlock InfoInstantConnectText;
        /// <summary>
        /// Gets focus, text, key and mouse handlers plus the shared NumberValidationTextBox filter
        /// on PreviewTextInput, the same filter HostKeyForInstant uses.
        /// </summary>
        internal TextBox SessionIdBox;
        /// <summary>
        /// A PasswordBox; its KeyDown runs SessionBtn_KeyDown even though that handler is named
        /// after the connect button.
        /// </summary>
        internal PasswordBox HostKeyForInstant;
        internal TextBlock Passwordtext;
        /// <summary>
        /// Both radio buttons share one hover pair, RadioRemoteControl_MouseEnter and _MouseLeave;
        /// neither has a Checked handler in the wiring.
        /// </summary>
        internal RadioButton RadioRemoteControl;
        internal RadioButton RadioFileTransfer;
        internal Button SessionBtn;
        internal TextBlock ViewerUnableToConnect;
        internal TextBlock ErrorText;
        internal StackPanel StartConnectStack;
        internal System.Windows.Controls.Image ProgessRing;
        internal Label ConnectingMsg;
        internal System.Windows.Controls.Image CancelInstantSessionBtn;
        internal Grid ConfigureRemoteAccess;
        internal System.Windows.Controls.Image BackFromConfigure;
        internal TextBlock HostNameDisplayText;
        internal TextBox hostHostDesc;
        internal TextBlock HostKeyDisplayText;
        /// <summary>
        /// Shares hostHostKey_PasswordChanged with hostHostKeyConfirm, so a change in either box
        /// runs the same handler.
        /// </summary>
        internal PasswordBox hostHostKey;
        internal TextBlock KeyDescription;
        internal TextBlock ConfirmKeyDisplayText;
        internal PasswordBox hostHostKeyConfirm;
        internal Button enableRemoteAccess;
        internal System.Windows.Controls.Image HelpForKey;
        internal TextBlock CRAErrorText2;
        internal Canvas ErrorCanvas;
        internal TextBlock CRAErrorText;
        internal Button UpgradeAccountBtn;
        internal Grid EnterPriseConfigureRemoteAccess;
        internal System.Windows.Controls.Image ConfigureBackButton;
        internal TextBox EnterPrisehostHostDesc;
        internal ComboBox GroupCombobox;
        internal Button EnableNow;
        internal Button EnableNowDisableButton;
        internal TextBlock EntConfigErrorMessage;
        internal Grid PreferenceGrid;
        internal System.Windows.Controls.Image BackFromPreference;
        internal CheckBox removeWPCheck;
        internal CheckBox aeroCheck;
        internal CheckBox checkBoxFont;
        internal CheckBox enableAutoUpdate;
        internal Label HibernateLine;
        internal CheckBox Hibernate;
        internal CheckBox ShowHidechkBox;
        internal CheckBox ShowNotifications;
        internal CheckBox ShowRemoteaccessNotificationschkBox;
        internal Border BlankHostScreenBorder;
        internal Button InstallDisplayDriver;
        internal Border PrintScreenBorder;
        internal Button InstallPrinterDriver;
        internal Border WLBorder;
        internal StackPanel WOLPanel;
        internal Button ConfigureForWOL;
        internal StackPanel DisplayQualityPanel;
        /// <summary>
        /// SelectionChanged fires when the user picks a quality and also when SelectedItem or
        /// SelectedIndex is set in code.
        /// </summary>
        internal ComboBox QualityComboBox;
        internal StackPanel InactivityPanel;
        /// <summary>
        /// Subscribed for ValueChanged, KeyUp and PreviewKeyDown, so the slider's value reaches
        /// handlers through both the value event and the raw key events.
        /// </summary>
        internal Slider InactivitySlider;
        internal TextBlock TimeLabel;
        internal CheckBox KeyCombination;
        internal CheckBox enableLanCombo;
        internal CheckBox SetCursor;
        internal CheckBox RemberHostKey;
        internal CheckBox HWAcclr;
        internal CheckBox ConnectViaRDP;
        internal Label AllowWindowsLoginLine;
        internal CheckBox AllowWindowsLoginCB;
        internal Grid FeedbackGrid;
        internal TextBlock FeedbackLabel;
        internal StackPanel FeebackSpanel;
        internal TextBlock fbUsername1;
        internal TextBox fbUsername;
        internal TextBlock fbContactNo1;
        internal TextBox fbContactNo;
        internal TextBlock fbMsg1;
        internal TextBox fbMsg;
        internal Button fbSend;
        internal Button fbClose;
        internal TextBlock ErrorLabel;
        internal Grid Trustedwindow_Grid;
        internal Label Trusted_Label;
        internal Button KnowMorwTrusted;
        internal Grid SignUpNowGrid;
        internal TextBlock NewToRPC;
        internal Button SignUpButton;
        internal Grid ConfigureNowGrid;
        internal Button SetupUAccess;
        internal TextBlock ComputerRemovedMessage;
        internal Grid FreeTrialGrid;
        internal TextBlock FreeTrailText1;
        internal TextBlock DaysText;
        internal Button Upgrade1;
        internal Button SetupUAccess1;
        internal TextBlock ComputerRemovedMessage1;
        internal Grid FreeTrialWithoutConfigureGrid;
        internal TextBlock FreeTrailText;
        internal TextBlock DaysText1;
        internal Button Upgrade2;
        internal Grid UpgradeGrid;
        internal TextBlock UpgradeMsg;
        internal Button Upgrade;
        /// <summary>
        /// Gets SelectionChanged plus a tunnelling PreviewMouseLeftButtonDown, which runs before
        /// the list box's own click selection logic.
        /// </summary>
        internal ListBox SessionIDIntellisense;
        internal ListBox UsernameIntellisense;
        internal Border GeneralMessageBorder;
        internal TextBlock GeneralMessage;
        #endregion

        #region Event wiring
        /// <summary>
        /// Attaches the window's handlers to its named elements. It only subscribes and never
        /// unsubscribes, so calling it a second time adds each handler again and every event then
        /// runs its handler twice. It has to run after the element fields hold their elements, and
        /// before the window raises Loaded, or MainScreen_Loaded is never called.
        /// </summary>
        private void ConnectNamedElements()
        {
            // Assigned first because every window-level subscription below goes through
            // MainScreen; moving this line down would make those lines dereference null.
            MainScreen = this;
            // Both MouseLeftButtonDown and MouseDown are attached to the window, so a left press
            // that reaches the window runs both handlers, while other buttons run only
            // MainScreen_MouseDown.
            MainScreen.MouseLeftButtonDown += MainScreen_MouseLeftButtonDown;
            MainScreen.SizeChanged += MainScreen_SizeChanged;
            MainScreen.LocationChanged += MainScreen_LocationChanged;
            // Loaded is raised once the window is laid out and about to render, which is later
            // than the constructor, so work that needs measured sizes belongs in this handler.
            MainScreen.Loaded += MainScreen_Loaded;
            // StateChanged fires when the window moves between minimized, maximized and normal,
            // including changes made by the minimize and maximize menu handlers.
            MainScreen.StateChanged += MainScreen_StateChanged;
            MainScreen.MouseDown += MainScreen_MouseDown;
            MainScreen.GotFocus += MainScreen_GotFocus;
            MainScreen.LostFocus += MainScreen_LostFocus;
            // Closing is raised before Closed and can be cancelled through its event args; Closed
            // runs only once the close is final, so any check that must be able to stop the close
            // belongs in MainScreen_Closing.
            MainScreen.Closed += MainScreen_Closed;
            MainScreen.Closing += MainScreen_Closing;
            // Activated fires every time the window becomes the active window, not only the first
            // time it is shown.
            MainScreen.Activated += MainScreen_Activated;

            // Left presses on the grid go to their own handler; if it marks the event handled, the
            // window's MouseLeftButtonDown handler does not see the press.
            DockPanelGrid.MouseLeftButtonDown += DockPanelGrid_MouseLeftButtonDown_1;

            MeetingButton.MouseLeftButtonDown += MeetingButton_MouseLeftButtonDown;
            MeetingButton.MouseEnter += MeetingButton_MouseEnter;
            MeetingButton.MouseLeave += MeetingButton_MouseLeave;

            MeetingStackPanel.MouseEnter += MeetingStackPanel_MouseEnter;
            MeetingStackPanel.MouseLeave += MeetingStackPanel_MouseLeave;

            menu2.MouseEnter += menu2_MouseEnter;
            menu2.MouseLeave += menu2_MouseLeave;

            // Each caption item gets Click plus hover handlers; the minimize and close items also
            // track keyboard focus with GotFocus and LostFocus, while the maximize item does not.
            toolStripMenuItem3.Click += minimiseToolStripMenuItem_Click;
            toolStripMenuItem3.MouseEnter += toolStripMenuItem3_MouseEnter;
            toolStripMenuItem3.MouseLeave += toolStripMenuItem3_MouseLeave;
            toolStripMenuItem3.GotFocus += toolStripMenuItem3_GotFocus;
            toolStripMenuItem3.LostFocus += toolStripMenuItem3_LostFocus;

            toolStripMenuItem4.Click += maximizeToolStripMenuItem_Click;
            toolStripMenuItem4.MouseEnter += toolStripMenuItem4_MouseEnter;
            toolStripMenuItem4.MouseLeave += toolStripMenuItem4_MouseLeave;

            xToolStripMenuItem.Click += xToolStripMenuItem_Click;
            xToolStripMenuItem.MouseEnter += xToolStripMenuItem_MouseEnter;
            xToolStripMenuItem.MouseLeave += xToolStripMenuItem_MouseLeave;
            xToolStripMenuItem.GotFocus += xToolStripMenuItem_GotFocus;
            xToolStripMenuItem.LostFocus += xToolStripMenuItem_LostFocus;

            optionsToolStripMenuItem.Click += settingsToolStripMenuItem_Click;
            optionsToolStripMenuItem.MouseEnter += optionsToolStripMenuItem_MouseEnter;
            optionsToolStripMenuItem.MouseLeave += optionsToolStripMenuItem_MouseLeave;

            helpToolStripMenuItem.MouseEnter += helpToolStripMenuItem_MouseEnter;
            helpToolStripMenuItem.MouseLeave += helpToolStripMenuItem_MouseLeave;
            // Clicking helpToolStripMenuItem runs aboutToolStripMenuItem_Click, and clicking
            // sendFeedbackToolStripMenuItem1 runs helpToolStripMenuItem_Click; the wiring, not the
            // handler names, decides which action each item triggers.
            helpToolStripMenuItem.Click += aboutToolStripMenuItem_Click;

            LogoutMenu.MouseEnter += LogoutMenu_MouseEnter;
            LogoutMenu.MouseLeave += LogoutMenu_MouseLeave;

            LogoutArrow.MouseEnter += LogoutArrow_MouseEnter;
            LogoutArrow.MouseLeave += LogoutArrow_MouseLeave;

            sendFeedbackToolStripMenuItem1.Click += helpToolStripMenuItem_Click;
            AboutRemotePC1.Click += AboutRemotePC_Click;
            logoutStripMenuItem.Click += logoutToolStripMenuItem_Click;

            UsernameDisplayStack.MouseEnter += UsernameDisplayStack_MouseEnter;

            LoginLabel.MouseDown += LoginLabel_MouseDown;
            LoginLabel.MouseEnter += LoginLabel_MouseEnter;
            LoginLabel.MouseLeave += LoginLabel_MouseLeave;

            LoginAccountLabelSelect.MouseEnter += LoginAccountLabelSelect_MouseEnter;
            LoginAccountLabelSelect.MouseLeave += LoginAccountLabelSelect_MouseLeave;

            LoggedInLabel.MouseDown += LoggedInLabel_MouseDown;
            LoggedInLabel.MouseEnter += LoggedInLabel_MouseEnter;
            LoggedInLabel.MouseLeave += LoggedInLabel_MouseLeave;

            LoggedInListViewSelect.MouseDown += LoggedInListViewSelect_MouseDown;

            // SelectedListName receives the hover handlers named after LoggedInListViewSelect.
            SelectedListName.MouseEnter += LoggedInListViewSelect_MouseEnter;
            SelectedListName.MouseLeave += LoggedInListViewSelect_MouseLeave;

            DropDownForHostList.MouseEnter += Image_MouseEnter;
            DropDownForHostList.MouseLeave += Image_MouseLeave;

            // Each of the four list filter items has its own Click handler.
            AllComputerList.Click += AllComputerList_Click;
            OnlineComputerList.Click += OnlineComputerList_Click;
            InsessionComputerList.Click += InsessionComputerList_Click;
            OfflineComputerList.Click += OfflineComputerList_Click;

            // Right and left presses on the search border go to separate handlers.
            BorderForSearch.MouseRightButtonDown += BorderForSearch_MouseRightButtonDown;
            BorderForSearch.MouseLeftButtonDown += BorderForSearch_MouseLeftButtonDown;

            // TextChanged fires on each keystroke and whenever Text is assigned in code, including
            // when it is cleared, so the handler runs for resets as well as typing.
            treeSearchBox.TextChanged += treeSearchBox_TextChanged;
            treeSearchBox.MouseEnter += Search_MouseEnter;
            treeSearchBox.MouseLeave += Search_MouseLeave;
            treeSearchBox.GotFocus += treeSearchBox_GotFocus;
            treeSearchBox.LostFocus += treeSearchBox_LostFocus;
            treeSearchBox.MouseRightButtonDown += treeSearchBox_MouseRightButtonDown;

            // The close image beside the search box reuses the CloseIcon_MouseEnter and
            // _MouseLeave hover handlers.
            SearchCloseImage.MouseDown += SearchCloseImage_MouseDown;
            SearchCloseImage.MouseEnter += CloseIcon_MouseEnter;
            SearchCloseImage.MouseLeave += CloseIcon_MouseLeave;

            AddGroupIcon.MouseEnter += AddGroupIcon_MouseEnter;
            AddGroupIcon.MouseLeave += AddGroupIcon_MouseLeave;
            // An Image has no Click event, so AddGroupButton_Click is attached as a mouse-button
            // handler; its second parameter must be MouseButtonEventArgs or one of its base types
            // for this line to compile.
            AddGroupIcon.MouseLeftButtonDown += AddGroupButton_Click;

            ExpandCollapseIcon.MouseEnter += ExpandCollapseIcon_MouseEnter;
            ExpandCollapseIcon.MouseLeave += ExpandCollapseIcon_MouseLeave;
            // ExpandCollapseIcon_Click is likewise a mouse handler on an image, bound to a left
            // press rather than to a button click.
            ExpandCollapseIcon.MouseLeftButtonDown += ExpandCollapseIcon_Click;

            RefreshIcon.MouseEnter += RefreshIcon_MouseEnter;
            RefreshIcon.MouseLeave += RefreshIcon_MouseLeave;
            // MouseDown fires for any mouse button, so a right or middle press on the refresh icon
            // runs RefreshIcon_MouseDown too.
            RefreshIcon.MouseDown += RefreshIcon_MouseDown;

            // The instant label and its inner text block each get hover handlers, so hover styling
            // can change as the pointer crosses from the label onto the text and back.
            InstantLabel.MouseDown += InstantLabel_MouseDown;
            InstantLabel.MouseEnter += InstantLabel_MouseEnter;
            InstantLabel.MouseLeave += InstantLabel_MouseLeave;

            InstantLabelContent.MouseEnter += InstantLabelContent_MouseEnter;
            InstantLabelContent.MouseLeave += InstantLabelContent_MouseLeave;

            AccessInstantlabel.MouseDown += AccessInstantlabel_MouseDown;
            AccessInstantlabel.MouseEnter += AccessInstantlabel_MouseEnter;
            AccessInstantlabel.MouseLeave += AccessInstantlabel_MouseLeave;

            AccessInstantLabelContent.MouseEnter += AccessInstantLabelContent_MouseEnter;
            AccessInstantLabelContent.MouseLeave += AccessInstantLabelContent_MouseLeave;

            // Help1_MouseDown is attached to Click, so it must accept RoutedEventArgs or a base
            // type, and it runs on a completed click, including one made from the keyboard.
            Help1.Click += Help1_MouseDown;

            username.TextChanged += username_TextChanged;
            username.PreviewKeyDown += username_PreviewKeyDown;
            username.GotFocus += username_GotFocus;
            username.LostFocus += username_LostFocus;
            username.MouseLeftButtonDown += username_MouseLeftButtonDown;

            password.KeyDown += password_KeyDown;
            password.PasswordChanged += password_PasswordChanged;

            // Remember_CheckBox and SSORemember_CheckBox share Rememberme_Checked and _Unchecked,
            // so both login forms run the same handlers; setting IsChecked in code raises them as
            // well.
            Remember_CheckBox.Checked += Rememberme_Checked;
            Remember_CheckBox.Unchecked += Rememberme_Unchecked;
            Remember_CheckBox.MouseEnter += removeWPCheck_MouseEnter;
            Remember_CheckBox.MouseLeave += removeWPCheck_MouseLeave;

            ForgotPasswordButton.Click += ForgotPasswordButton_Click;
            SSOButton.Click += SSOButton_Click;

            LoginButton.Click += LoginButton_Click;
            LoginButton.MouseEnter += LoginButton_MouseEnter;
            LoginButton.MouseLeave += LoginButton_MouseLeave;

            ssousername.TextChanged += ssousername_TextChanged;
            // The SSO username box reuses username_PreviewKeyDown; PreviewKeyDown tunnels, so the
            // handler sees each key before the TextBox edits its text.
            ssousername.PreviewKeyDown += username_PreviewKeyDown;
            ssousername.GotFocus += ssousername_GotFocus;
            ssousername.LostFocus += ssousername_LostFocus;
            ssousername.MouseLeftButtonDown += ssousername_MouseLeftButtonDown;

            // SSODropDown is a Border, so a left press stands in for a click; it uses the generic
            // Border_MouseEnter and _MouseLeave hover pair.
            SSODropDown.MouseLeftButtonDown += SSODropDown_MouseLeftButtonDown;
            SSODropDown.MouseEnter += Border_MouseEnter;
            SSODropDown.MouseLeave += Border_MouseLeave;

            SSORemember_CheckBox.Checked += Rememberme_Checked;
            SSORemember_CheckBox.Unchecked += Rememberme_Unchecked;
            SSORemember_CheckBox.MouseEnter += removeWPCheck_MouseEnter;
            SSORemember_CheckBox.MouseLeave += removeWPCheck_MouseLeave;

            NonSSOButton.Click += NonSSOButton_Click;

            // The SSO login button reuses the hover pair of LoginButton but has its own click
            // handler.
            SSOLoginButton.Click += SSOLoginButton_Click;
            SSOLoginButton.MouseEnter += LoginButton_MouseEnter;
            SSOLoginButton.MouseLeave += LoginButton_MouseLeave;

            HostListView.MouseEnter += Grid_MouseEnter;
            HostListView.MouseLeave += Grid_MouseLeave;
            // ContextMenuOpening is raised before the menu appears, which lets
            // SearchOnlineHostListView_ContextMenuOpening adjust the items, or stop the menu by
            // marking the event handled.
            HostListView.ContextMenuOpening += SearchOnlineHostListView_ContextMenuOpening;

            ContextMenuPersonalKey.Click += ContextMenuPersonalKey_Click;
            ContextMenuRename.Click += ContextMenuRename_Click;
            ContextMenuRemove.Click += ContextMenuRemove_Click;
            ContextMenuRemoteReboot.Click += ContextMenuRemoteReboot_Click;
            // Both reboot items run ContextMenuRemoteReboot_Click, which receives the clicked item
            // as its sender; that sender is the only thing telling the two apart.
            ContextMenuRemoteRebootSafe.Click += ContextMenuRemoteReboot_Click;

            // Handlers are added at the tree level with AddHandler, so one handler serves every
            // item. The preview key events tunnel, so the tree sees each key before the focused
            // item does.
            GroupHostListView.AddHandler(Keyboard.PreviewKeyDownEvent, new KeyEventHandler(GroupHostListView_PreviewKeyDown));
            GroupHostListView.AddHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(GroupHostListView_PreviewKeyUp));
            // Expanded and Collapsed bubble up from each TreeViewItem, so these handlers fire for
            // items at any depth, and the expanding item is the event's OriginalSource.
            GroupHostListView.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(GroupHostListView_Expanded));
            GroupHostListView.AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler(GroupHostListView_Collapsed));
            // PreviewDragOver tunnels down before DragOver bubbles up; Drop is raised only over
            // elements whose AllowDrop is true. AddHandler without handledEventsToo skips events
            // an inner element has already marked handled.
            GroupHostListView.AddHandler(DragDrop.PreviewDragOverEvent, new DragEventHandler(GroupHostListView_PreviewDragOver));
            GroupHostListView.AddHandler(DragDrop.DragOverEvent, new DragEventHandler(GroupHostListView_DragOver));
            GroupHostListView.AddHandler(DragDrop.DropEvent, new DragEventHandler(GroupHostListView_Drop));

            ContextMenuRenameGroup.Click += ContextMenuRenameGroup_Click;
            ContextMenuDeleteGroup.Click += ContextMenuDeleteGroup_Click;
            ContextMenuCreateGroup.Click += ContextMenuCreateGroup_Click;

            EndSessionBtn.Click += EndSessionBtn_Click;
            // IsVisibleChanged fires when the button is shown or hidden, including when a parent
            // element's Visibility changes, not only the button's own.
            EndSessionBtn.IsVisibleChanged += EndSessionBtn_IsVisibleChanged;
            EndSessionBtn.MouseEnter += EndSessionBtn_MouseEnter;
            EndSessionBtn.MouseLeave += EndSessionBtn_MouseLeave;

            // The refresh button's click runs instantAccessButton_Click.
            RefreshInstantAccessBtn.Click += instantAccessButton_Click;
            RefreshInstantAccessBtn.IsVisibleChanged += RefreshInstantAccessBtn_IsVisibleChanged;
            RefreshInstantAccessBtn.MouseEnter += RefreshInstantAccessBtn_MouseEnter;
            RefreshInstantAccessBtn.MouseLeave += RefreshInstantAccessBtn_MouseLeave;

            AccessRemoteComputerGrid.MouseLeftButtonDown += AccessRemoteComputerGrid_MouseLeftButtonDown;

            SessionIdBox.TextChanged += SessionIdBox_TextChanged;
            SessionIdBox.GotFocus += SessionIdBox_GotFocus;
            SessionIdBox.LostFocus += SessionIdBox_LostFocus;
            // SessionIdBox_KeyDown is attached to PreviewKeyDown, so despite its name it runs
            // before the TextBox handles the key and can act on keys the TextBox would otherwise
            // consume.
            SessionIdBox.PreviewKeyDown += SessionIdBox_KeyDown;
            SessionIdBox.PreviewMouseDown += SessionIdBox_PreviewMouseDown;
            // PreviewTextInput is raised before typed text is inserted, so NumberValidationTextBox
            // can reject a character by marking the event handled; the same filter is attached to
            // HostKeyForInstant.
            SessionIdBox.PreviewTextInput += NumberValidationTextBox;

            HostKeyForInstant.GotFocus += HostKeyForInstant_GotFocus;
            HostKeyForInstant.KeyDown += SessionBtn_KeyDown;
            HostKeyForInstant.PreviewTextInput += NumberValidationTextBox;

            RadioRemoteControl.MouseEnter += RadioRemoteControl_MouseEnter;
            RadioRemoteControl.MouseLeave += RadioRemoteControl_MouseLeave;
            RadioFileTransfer.MouseEnter += RadioRemoteControl_MouseEnter;
            RadioFileTransfer.MouseLeave += RadioRemoteControl_MouseLeave;

            // SessionBtn's click runs instantConnect_Click, while HostKeyForInstant's KeyDown runs
            // SessionBtn_KeyDown; these are two separate entry points that could both start the
            // connection.
            SessionBtn.Click += instantConnect_Click;
            SessionBtn.MouseEnter += SessionBtn_MouseEnter;
            SessionBtn.MouseLeave += SessionBtn_MouseLeave;

            // CancelInstantSessionBtn is an Image, so a left press serves as its click; it has a
            // MouseLeave handler but no MouseEnter handler.
            CancelInstantSessionBtn.MouseLeftButtonDown += CancelInstantSessionBtn_Click_1;
            CancelInstantSessionBtn.MouseLeave += CancelInstantSessionBtn_MouseLeave;

            // BackFromConfigure and ConfigureBackButton share the same hover pair and
            // BackFromConfigure_MouseDown, so both back images run the same code. MouseDown fires
            // for any mouse button.
            BackFromConfigure.MouseEnter += Image_MouseEnter_1;
            BackFromConfigure.MouseLeave += Image_MouseLeave_1;
            BackFromConfigure.MouseDown += BackFromConfigure_MouseDown;

            hostHostDesc.GotFocus += hostHostDesc_GotFocus;
            hostHostDesc.LostFocus += hostHostDesc_LostFocus;
            hostHostDesc.TextChanged += hostHostDesc_TextChanged;
            // PreviewKeyDown runs before the TextBox inserts the key, so the handler can block a
            // key by marking the event handled.
            hostHostDesc.PreviewKeyDown += hostHostDesc_PreviewKeyDown;

            hostHostKey.GotFocus += hostHostKey_GotFocus;
            hostHostKey.LostFocus += hostHostKey_LostFocus;
            hostHostKey.PasswordChanged += hostHostKey_PasswordChanged;

            hostHostKeyConfirm.GotFocus += hostHostKeyConfirm_GotFocus;
            hostHostKeyConfirm.LostFocus += hostHostKeyConfirm_LostFocus;
            // The confirm box gets KeyUp in addition to the PasswordChanged handler it shares with
            // hostHostKey, so a key press that changes the password runs both handlers.
            hostHostKeyConfirm.KeyUp += hostHostKeyConfirm_KeyUp;
            hostHostKeyConfirm.PasswordChanged += hostHostKey_PasswordChanged;

            enableRemoteAccess.Click += enableRemoteAccess_Click;
            enableRemoteAccess.MouseEnter += enableRemoteAccess_MouseEnter;
            enableRemoteAccess.MouseLeave += enableRemoteAccess_MouseLeave;

            HelpForKey.MouseDown += HelpForKey_MouseDown;

            UpgradeAccountBtn.Click += UpgradeAccountBtn_Click;
            UpgradeAccountBtn.MouseEnter += UpgradeAccountBtn_MouseEnter;
            UpgradeAccountBtn.MouseLeave += UpgradeAccountBtn_MouseLeave;

            ConfigureBackButton.MouseEnter += Image_MouseEnter_1;
            ConfigureBackButton.MouseLeave += Image_MouseLeave_1;
            ConfigureBackButton.MouseDown += BackFromConfigure_MouseDown;

            // The enterprise description box shares the focus handlers of hostHostDesc but has its
            // own TextChanged and PreviewKeyDown handlers.
            EnterPrisehostHostDesc.GotFocus += hostHostDesc_GotFocus;
            EnterPrisehostHostDesc.LostFocus += hostHostDesc_LostFocus;
            EnterPrisehostHostDesc.TextChanged += EnterPrisehostHostDesc_TextChanged;
            EnterPrisehostHostDesc.PreviewKeyDown += EnterPrisehostHostDesc_PreviewKeyDown;

            // SelectionChanged also fires when the selection is set in code or when the items are
            // replaced and the selection is cleared.
            GroupCombobox.SelectionChanged += GroupCombobox_SelectionChanged;

            // EnableNow runs EnableEntepriseRemoteAccess_Click and borrows enableRemoteAccess's
            // hover pair.
            EnableNow.Click += EnableEntepriseRemoteAccess_Click;
            EnableNow.MouseEnter += enableRemoteAccess_MouseEnter;
            EnableNow.MouseLeave += enableRemoteAccess_MouseLeave;

            BackFromPreference.MouseEnter += BackFromPreference_MouseEnter;
            BackFromPreference.MouseLeave += BackFromPreference_MouseLeave;
            BackFromPreference.MouseDown += BackFromPreference_MouseDown;

            // Each checkbox gets its own Checked and Unchecked pair; both fire when IsChecked is
            // assigned in code, so loading saved settings into these boxes after the wiring runs
            // will call the handlers.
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

            // ShowHidechkBox, ShowRemoteaccessNotificationschkBox, ConnectViaRDP and
            // AllowWindowsLoginCB have their own hover handlers instead of the shared
            // removeWPCheck pair.
            ShowHidechkBox.Checked += ShowHidechkBox_Checked;
            ShowHidechkBox.Unchecked += ShowHidechkBox_Unchecked;
            ShowHidechkBox.MouseEnter += ShowHidechkBox_MouseEnter;
            ShowHidechkBox.MouseLeave += ShowHidechkBox_MouseLeave;

            ShowNotifications.Checked += ShowNotifications_Checked;
            ShowNotifications.Unchecked += ShowNotifications_Unchecked;
            ShowNotifications.MouseEnter += removeWPCheck_MouseEnter;
            ShowNotifications.MouseLeave += removeWPCheck_MouseLeave;

            ShowRemoteaccessNotificationschkBox.Checked += ShowRemoteaccessNotificationschkBox_Checked;
            ShowRemoteaccessNotificationschkBox.Unchecked += ShowRemoteaccessNotificationschkBox_Unchecked;
            ShowRemoteaccessNotificationschkBox.MouseEnter += ShowRemoteaccessNotificationschkBox_MouseEnter;
            ShowRemoteaccessNotificationschkBox.MouseLeave += ShowRemoteaccessNotificationschkBox_MouseLeave;

            // The display driver, printer driver and wake-on-LAN buttons share the
            // ConfigureForWOL_MouseEnter and _MouseLeave hover pair but have separate Click
            // handlers.
            InstallDisplayDriver.MouseEnter += ConfigureForWOL_MouseEnter;
            InstallDisplayDriver.MouseLeave += ConfigureForWOL_MouseLeave;
            InstallDisplayDriver.Click += InstallDisplayDriver_click;

            InstallPrinterDriver.MouseEnter += ConfigureForWOL_MouseEnter;
            InstallPrinterDriver.MouseLeave += ConfigureForWOL_MouseLeave;
            InstallPrinterDriver.Click += InstallPrinterDriver_click;

            ConfigureForWOL.MouseEnter += ConfigureForWOL_MouseEnter;
            ConfigureForWOL.MouseLeave += ConfigureForWOL_MouseLeave;
            ConfigureForWOL.Click += ConfigureForWOL_Click;

            QualityComboBox.SelectionChanged += QualityComboBox_SelectionChanged;
            QualityComboBox.MouseEnter += QualityComboBox_MouseEnter;
            QualityComboBox.MouseLeave += QualityComboBox_MouseLeave;

            // ValueChanged fires on every change, including each step of a drag and values set in
            // code, while KeyUp and PreviewKeyDown see only keyboard use; a key that moves the
            // slider raises all three.
            InactivitySlider.KeyUp += InactivitySlider_KeyUp;
            InactivitySlider.PreviewKeyDown += InactivitySlider_PreviewKeyDown;
            InactivitySlider.ValueChanged += InactivitySlider_ValueChanged;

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

            // The checkbox field is AllowWindowsLoginCB, but its handlers are named
            // AllowWindowsLogin_.
            AllowWindowsLoginCB.Checked += AllowWindowsLogin_Checked;
            AllowWindowsLoginCB.Unchecked += AllowWindowsLogin_Unchecked;
            AllowWindowsLoginCB.MouseEnter += AllowWindowsLogin_MouseEnter;
            AllowWindowsLoginCB.MouseLeave += AllowWindowsLogin_MouseLeave;

            // fbUsername and fbMsg share fbUsername_TextChanged, so an edit in either box runs the
            // same handler.
            fbUsername.TextChanged += fbUsername_TextChanged;
            fbUsername.GotFocus += fbUsername_GotFocus;
            fbUsername.LostFocus += fbUsername_LostFocus;

            // fbContactNo filters typed characters on PreviewTextInput, before they reach the
            // text, and also has its own KeyDown handler.
            fbContactNo.PreviewTextInput += fbContactNo_PreviewTextInput;
            fbContactNo.GotFocus += fbContactNo_GotFocus;
            fbContactNo.LostFocus += fbContactNo_LostFocus;
            fbContactNo.KeyDown += fbContactNo_KeyDown;

            fbMsg.TextChanged += fbUsername_TextChanged;
            fbMsg.GotFocus += fbMsg_GotFocus;
            fbMsg.LostFocus += fbMsg_LostFocus;

            fbSend.Click += fbSend_Click;
            fbSend.MouseEnter += fbSend_MouseEnter;
            fbSend.MouseLeave += fbSend_MouseLeave;

            fbClose.Click += fbClose_Click_1;
            fbClose.MouseEnter += fbClose_MouseEnter;
            fbClose.MouseLeave += fbClose_MouseLeave;

            // The KnowMorwTrusted button runs KnowMore_Click.
            KnowMorwTrusted.Click += KnowMore_Click;

            // NewToRPC is a TextBlock, so a left press acts as its click, with hover handlers for
            // feedback.
            NewToRPC.MouseLeftButtonDown += NewToRPC_MouseLeftButtonDown;
            NewToRPC.MouseEnter += NewToRPC_MouseEnter;
            NewToRPC.MouseLeave += NewToRPC_MouseLeave;

            SignUpButton.Click += SignUpButton_Click;

            // SetupUAccess and SetupUAccess1 run the same ConfigureUnAttendedAccess_Click and
            // share one hover pair.
            SetupUAccess.Click += ConfigureUnAttendedAccess_Click;
            SetupUAccess.MouseEnter += SetupUAccess_MouseEnter;
            SetupUAccess.MouseLeave += SetupUAccess_MouseLeave;

            // Upgrade1, Upgrade2 and Upgrade all run Upgrade_Click and share one hover pair.
            Upgrade1.Click += Upgrade_Click;
            Upgrade1.MouseEnter += Upgrade_MouseEnter;
            Upgrade1.MouseLeave += Upgrade_MouseLeave;

            SetupUAccess1.Click += ConfigureUnAttendedAccess_Click;
            SetupUAccess1.MouseEnter += SetupUAccess_MouseEnter;
            SetupUAccess1.MouseLeave += SetupUAccess_MouseLeave;

            Upgrade2.Click += Upgrade_Click;
            Upgrade2.MouseEnter += Upgrade_MouseEnter;
            Upgrade2.MouseLeave += Upgrade_MouseLeave;

            Upgrade.Click += Upgrade_Click;
            Upgrade.MouseEnter += Upgrade_MouseEnter;
            Upgrade.MouseLeave += Upgrade_MouseLeave;

            // The preview press handler tunnels, so it runs before the click changes the
            // selection. Clicking the entry that is already selected does not raise
            // SelectionChanged, but the preview handler still runs.
            SessionIDIntellisense.SelectionChanged += SessionIDIntellisense_SelectionChanged;
            SessionIDIntellisense.MouseEnter += SessionIDIntellisense_MouseEnter;
            SessionIDIntellisense.MouseLeave += SessionIDIntellisense_MouseLeave;
            SessionIDIntellisense.PreviewMouseLeftButtonDown += SessionIDIntellisense_MouseLeftButtonDown;

            // The username suggestion list is wired the same way, with its own handlers: the
            // preview press runs before selection, and SelectionChanged fires only when the chosen
            // entry actually changes.
            UsernameIntellisense.SelectionChanged += UsernameIntellisense_SelectionChanged;
            UsernameIntellisense.MouseEnter += UsernameIntellisense_MouseEnter;
            UsernameIntellisense.MouseLeave += UsernameIntellisense_MouseLeave;
            UsernameIntellisense.PreviewMouseLeftButtonDown += UsernameIntellisense_PreviewMouseLeftButtonDown;
        }

        #endregion
        #region INotifyPropertyChanged Members
        #endregion
    }
}
