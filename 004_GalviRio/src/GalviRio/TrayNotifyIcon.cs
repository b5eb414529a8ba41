/*
 * Owns a Windows Forms tray icon for the WPF application, builds its context menu, and keeps the
 * icon image, tooltip and visible menu entries in step with the configuration, sign-in and session
 * state read from RemotePCMainUI and the INI configuration. The constructor creates the icon,
 * builds every menu item and separator in display order, then runs UpdateContextMenuItems, which
 * also refreshes the icon through UpdateTrayIcon. While the machine is in session, a background
 * thread cycles six icon frames until a shared volatile stop flag is set. Menu choices, mouse
 * clicks and exit are routed into RemotePCMainUI screens, enterprise policy checks and
 * confirmation dialogs, and each handler logs and swallows its own exceptions.
 */
using System;
using System.Drawing;
using System.Management;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfApplication = System.Windows.Application;

namespace GalviRio
{
    /// <summary>
    /// TrayNotifyIcon class is to customize the context menu displaying on Tray on commonness with other screens.
    /// </summary>
    public class TrayNotifyIcon : FrameworkElement
    {
        #region Objects

        /// <summary>
        /// The single tray icon. It is created once in InitializeNotifyIcon, and its Icon property
        /// is written both from the UI thread and from the animation thread.
        /// </summary>
        private System.Windows.Forms.NotifyIcon RPCTrayNotifyIcon;
        /// <summary>
        /// Built in CreateContextMenuItems and attached to the NotifyIcon, which opens it on right
        /// click.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip TrayIconContextMenu;
        /// <summary>
        /// Collects items in creation order. CreateMenuItem and CreateSeparatorMenuItem append to
        /// it, and CreateContextMenuItems copies it into the menu, so the order of those calls is
        /// the order users see.
        /// </summary>
        private System.Collections.Generic.List<System.Windows.Forms.ToolStripItem> TrayIconContextMenuToolStripItems;
        /// <summary>
        /// Background thread that runs AnimateInsessionTray. UpdateTrayIcon replaces it each time
        /// the in-session state is reached.
        /// </summary>
        private System.Threading.Thread InsessionAnimationThread;
        /// <summary>
        /// Stop signal for the animation loop. Because it is volatile, a write on one thread is
        /// seen by the loop on the other thread without locking. UpdateTrayIcon sets it to true,
        /// and AnimateInsessionTray clears it when a new animation starts.
        /// </summary>
        public volatile bool IsStopInsessionAnimation = false;
        /// <summary>
        /// Last status text chosen together with the icon. It is passed to SetTrayIconTooltip after
        /// each icon change.
        /// </summary>
        private string BaloonTipMessage = string.Empty;
        /// <summary>
        /// Selects the 22-pixel icon folder instead of the 16-pixel one in GetTrayIconBasePaths. It
        /// is set once, before the first icon is loaded.
        /// </summary>
        private bool IsWindows11OS = false;

        // Tray Icon Context Menu - Items
        private System.Windows.Forms.ToolStripMenuItem WebAccessMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EnableMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DisableMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PreferenceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ProxySettingsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ChatMenuItem;
        private System.Windows.Forms.ToolStripMenuItem WhiteboardMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EndSessionMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HelpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SendErrorReportMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ExitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem StatusWindowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ChangeComputerNameMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SetPersonalKeyMenuItem;

        // Tray Icon Context Menu - Separators
        private System.Windows.Forms.ToolStripSeparator DisableMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator EnbleMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator PreferenceMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator ProxySettingsMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator ChatWhiteboardEndSessionMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator HelpMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator SendErrorReportMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator AboutMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator ExitMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator StatusWindowMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator ChangeComputerNameMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator SetPersonalKeyMenuSeparator;

        // Abstract Tray Icon
        private System.Drawing.Icon[] InsessionIcons = new System.Drawing.Icon[6];

        // Tray Icon Context Menu, Item Icons
        private const int MenuItemWidth = 152;
        private const int MenuItemHeight = 22;
        /// <summary>
        /// Pixel edge of every menu image. It sets the menu's ImageScalingSize and the square
        /// canvas that FromImageSourceToBitmap renders onto, so changing it changes both together.
        /// </summary>
        private const int MenuIconSize = 20;
        /// <summary>
        /// Margin kept on each side of the drawn artwork inside that canvas. With 20 and 2, the
        /// artwork fits a 16-pixel box centred in 20 pixels.
        /// </summary>
        private const int MenuIconPadding = 2;

        #endregion Objects

        #region Constructor

        /// <summary>
        /// Constructor to TrayNotifyIcon Page
        /// </summary>
        public TrayNotifyIcon()
        {
            // Everything is built here, so the icon and its menu exist as soon as the object is
            // constructed. The icon stays off the tray until Show sets Visible.
            InitializeNotifyIcon();
        }

        /// <summary>
        /// This method will initialize the NotifyIcon with Context menu items and events.
        /// </summary>
        private void InitializeNotifyIcon()
        {
            try
            {
                // Guard so a repeated call does not create a second tray icon or register the
                // mouse handlers twice.
                if (RPCTrayNotifyIcon == null)
                {
                    // The OS is looked up once here. The full name is tested for a Windows 11
                    // substring to choose the icon size.
                    OSInfo info = CommonMethods.GetInstance.GetWindowsOSInfo();
                    // This must be set before CreateContextMenuItems and UpdateContextMenuItems
                    // run, because UpdateTrayIcon picks the icon folder from it through
                    // GetTrayIconBasePaths.
                    IsWindows11OS = (info.fullName.Contains("Windows 11"));

                    RPCTrayNotifyIcon = new System.Windows.Forms.NotifyIcon();
                    // Only MouseDown and MouseDoubleClick are wired. OnMouseDown tells left and
                    // right presses apart.
                    RPCTrayNotifyIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
                    // Double clicks go to their own handler, which ignores host products.
                    RPCTrayNotifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(OnDoubleClick);

                    // Create Tray Context Menu Items
                    CreateContextMenuItems();

                    // Update Tray Context Menu Items
                    UpdateContextMenuItems();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in the OS lookup, is only logged. The constructor
                // still returns, possibly with a partly built icon.
                Log.WriteLogFile("E @ InitializeNotifyIcon : " + ex.ToString());
            }
        }

        #endregion Constructor

        #region To Create Context Menu Items on System Tray

        /// <summary>
        /// To create tray icon context menu items.
        /// </summary>
        public void CreateContextMenuItems()
        {
            try
            {
                // A fresh list is created on every call. It must exist before the first
                // CreateMenuItem call, which appends to it.
                TrayIconContextMenuToolStripItems = new System.Collections.Generic.List<System.Windows.Forms.ToolStripItem>();
                //Item 1  - Web Access
                WebAccessMenuItem = CreateMenuItem("OpenWebAccessMenuItem", "web_access_icon",
                    string.Format(Properties.strings.String_RPCWebAccess, ProductInfo.Name),
                    WebAccessMenuItem_Click);

                // Separators
                DisableMenuSeparator = CreateSeparatorMenuItem();

                //Item 2 -  Disable remote pc
                DisableMenuItem = CreateMenuItem("OpenDisableMenuItem", "disable_remotePC_icon",
                    string.Format(Properties.strings.String_DisableRPC, ProductInfo.Name),
                    DisableMenuItem_Click);

                // Separators
                EnbleMenuSeparator = CreateSeparatorMenuItem();

                //Item 3 - Enable remote pc
                EnableMenuItem = CreateMenuItem("OpenEnableMenuItem", "enable_remotePC_icon",
                   string.Format(Properties.strings.String_EnableRPC, ProductInfo.Name),
                    EnbleMenuItem_Click);

                // Separators
                PreferenceMenuSeparator = CreateSeparatorMenuItem();

                //Item 4 - Preference
                PreferenceMenuItem = CreateMenuItem("OpenPreferenceMenuItem", "preferences_icon",
                    Properties.strings.String_Preferences,
                    PreferenceMenuItem_Click);

                //Item 5 -  Proxy settings
                ProxySettingsMenuSeparator = CreateSeparatorMenuItem();
                // Proxy settings is never hidden by this class. Its separator and item stay
                // visible in every state.
                ProxySettingsMenuItem = CreateMenuItem("OpenProxySettingsMenuItem", "proxy_settings_icon",
                    Properties.strings.String_Proxy_settings,
                    ProxySettingsMenuItem_Click);

                StatusWindowMenuSeparator = CreateSeparatorMenuItem();
                // The image keys here end in DrawingImage while most others do not. Each key is
                // looked up exactly as written in the application resources by
                // FromImageSourceToBitmap, and a missing key leaves the item without an image.
                StatusWindowMenuItem = CreateMenuItem("OpenStatusWindowMenuItem", "open_status_window_iconDrawingImage",
                    Properties.strings.String_StatusWindow,
                    StatusWindowMenuItem_Click);

                // This separator and the two below are hidden during creation and are never shown
                // again by this class.
                ChangeComputerNameMenuSeparator = CreateSeparatorMenuItem();
                ChangeComputerNameMenuItem = CreateMenuItem("OpenChangeComputerNameMenuItem", "Change_Computer_Name_iconDrawingImage",
                    Properties.strings.String_ChangeComputerName,
                    ChangeComputerNameMenuItem_Click);

                SetPersonalKeyMenuSeparator = CreateSeparatorMenuItem();
                SetPersonalKeyMenuItem = CreateMenuItem("OpenSetPersonalKeyMenuItem", "setpersonalkey_iconDrawingImage",
                    Properties.strings.String_SetPersonalKey,
                    SetPersonalKeyMenuItem_Click);

                // One separator heads the chat, whiteboard and end-session group.
                // UpdateContextMenuItems shows or hides all four together.
                ChatWhiteboardEndSessionMenuSeparator = CreateSeparatorMenuItem();
                ChatMenuItem = CreateMenuItem("OpenChatMenuItem", "chat_icon",
                    Properties.strings.String_Chat,
                    ChatMenuItem_Click);

                // Chat, whiteboard and end session are added with no separators between them, so
                // they form one block.
                WhiteboardMenuItem = CreateMenuItem("OpeneWhiteboardMenuItem", "tray_whiteboard_icon",
                    Properties.strings.String_Whiteboard,
                    WhiteboardMenuItem_Click);

                EndSessionMenuItem = CreateMenuItem("OpenEndSessionMenuItem", "tray_end_session_icon",
                    Properties.strings.String_EndSession,
                    EndSessionMenuItem_Click);

                //Item 8 -  Help
                HelpMenuSeparator = CreateSeparatorMenuItem();
                HelpMenuItem = CreateMenuItem("OpenHelpMenuItem", "remotePC_Help_icon",
                    string.Format(Properties.strings.String_RPCHelp, ProductInfo.Name),
                    HelpMenuItem_Click);

                //Item 9 -  Send Error Report
                SendErrorReportMenuSeparator = CreateSeparatorMenuItem();
                SendErrorReportMenuItem = CreateMenuItem("OpenSendErrorReportMenuItem", "error_report_icon",
                    Properties.strings.String_SendErrorReport,
                    SendErrorReportMenuItem_Click);

                //Item 10 - About
                AboutMenuSeparator = CreateSeparatorMenuItem();
                // The About image name comes from SetupProductTypeMapping rather than from a fixed
                // key.
                AboutMenuItem = CreateMenuItem("OpenAboutMenuItem", SetupProductTypeMapping.GetInstance.GetIconName(IconNameEnum.TrayAbout),
                    string.Format(Properties.strings.String_AboutRPC, ProductInfo.Name),
                    AboutMenuItem_Click);

                //Item 11 - Exit
                ExitMenuSeparator = CreateSeparatorMenuItem();
                // Exit is created last, so it sits at the bottom of the menu. It is always
                // visible.
                ExitMenuItem = CreateMenuItem("OpenExitMenuItem", "exit_icon",
                    Properties.strings.String_Exit,
                    ExitMenuItem_Click);

                // Notify Icon Context Menu Creation
                TrayIconContextMenu = new System.Windows.Forms.ContextMenuStrip();
                TrayIconContextMenu.Name = "OpenTrayIconContextMenu";
                TrayIconContextMenu.Size = new System.Drawing.Size(53, 70);
                // Lets the menu draw the 20-pixel bitmaps from FromImageSourceToBitmap at their
                // own size instead of rescaling them.
                TrayIconContextMenu.ImageScalingSize = new System.Drawing.Size(MenuIconSize, MenuIconSize);

                TrayIconContextMenu.Items.Clear();
                // Items land in exactly the order they were created above, so reordering the
                // Create calls reorders the menu.
                TrayIconContextMenu.Items.AddRange(TrayIconContextMenuToolStripItems.ToArray());

                // Every state-dependent entry starts hidden, and UpdateContextMenuItems then shows
                // what the current state allows. Web access, proxy settings, help, error report,
                // about and exit are not hidden here.
                DisableMenuSeparator.Visible = false;
                DisableMenuItem.Visible = false;
                EnbleMenuSeparator.Visible = false;
                EnableMenuItem.Visible = false;
                PreferenceMenuSeparator.Visible = false;
                PreferenceMenuItem.Visible = false;
                StatusWindowMenuSeparator.Visible = false;
                StatusWindowMenuItem.Visible = false;
                ChangeComputerNameMenuSeparator.Visible = false;
                ChangeComputerNameMenuItem.Visible = false;
                SetPersonalKeyMenuSeparator.Visible = false;
                SetPersonalKeyMenuItem.Visible = false;
                ChatWhiteboardEndSessionMenuSeparator.Visible = false;
                ChatMenuItem.Visible = false;
                WhiteboardMenuItem.Visible = false;
                EndSessionMenuItem.Visible = false;

                TrayIconContextMenu.ResumeLayout(false);
                // Attaching the strip lets the NotifyIcon open it on right click with no further
                // code.
                RPCTrayNotifyIcon.ContextMenuStrip = TrayIconContextMenu;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - CreateContextMenuItems : " + ex.ToString());
            }
        }

        /// <summary>
        /// Updating Context Menu items display and text as per host version,user login and sending error reports..
        /// </summary>
        public void UpdateContextMenuItems()
        {
            try
            {
                // The icon and tooltip are refreshed on every menu update, so callers do not need
                // to call UpdateTrayIcon separately.
                UpdateTrayIcon();

                // Each flag starts false, so any entry whose condition is not met ends up hidden
                // when the flags are applied at the end.
                bool isShowDisable = false;
                bool isShowEnable = false;
                bool isShowPreference = false;
                bool isShowChatWhiteboarEndSession = false;

                // The Login entry under DesktopIconClick must read exactly "true". Any other
                // value, including an empty read, counts as signed out and leaves the first four
                // flags false.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    // Disable, Enable and the session group are decided only for the full suite or
                    // a host product. Preference below does not depend on this check.
                    if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsAnyHost())
                    {
                        if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                        {
                            isShowDisable = true;

                            // Chat, whiteboard and end session appear only when the
                            // ShowRPCNotifications entry does not read "1" and this machine is in
                            // a session.
                            if (ConfigurationIniFile.GetInstance.Read("ShowRPCNotifications", "General Settings") != "1"
                                && RemotePCMainUI.GetInstance.IsSelfMachineInSession())
                            {
                                isShowChatWhiteboarEndSession = true;
                            }
                        }
                        else if (RemotePCMainUI.GetInstance.ObjUt.User || RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                        {
                            // An unconfigured machine offers Enable instead of Disable, and only
                            // to the User or SuperAdmin roles.
                            isShowEnable = true;
                        }
                    }

                    // Preference shows in every signed-in state. The second block below can take
                    // it back for sub roles.
                    isShowPreference = true;
                }

                bool isShowStatusWindow = false;
                bool isShowChangeComputerName = false;
                bool isShowSetPersonalKey = false;
                // This second pass can overwrite flags set by the first. Example: a signed-in,
                // configured regular host that is not in session ends with Disable, status window,
                // change computer name and set personal key shown. Once a session is live, change
                // computer name is hidden again.
                if (RemotePCMainUI.GetInstance.IsRegularHost() && ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    // Configured and unconfigured regular hosts take separate paths. An
                    // unconfigured host gets Enable or loses Preference depending on its role.
                    if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        isShowStatusWindow = true;
                        isShowChangeComputerName = true;
                        isShowDisable = true;
                        isShowSetPersonalKey = true;

                        if (RemotePCMainUI.GetInstance.IsSelfMachineInSession())
                        {
                            isShowChangeComputerName = false;
                        }

                        // The personal key entry gets one of three captions. It reads "change"
                        // when the account is not new and has the User role, "edit" when
                        // IsDefaultkey reads "0", and "set" otherwise. The caption is updated even
                        // while the item is hidden.
                        if (!RemotePCMainUI.GetInstance.IsNewUser()
                            && RemotePCMainUI.GetInstance.ObjUt.User)
                        {
                            SetPersonalKeyMenuItem.Text = Properties.strings.String_ChangePK;
                        }
                        else if (ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings") == "0")
                        {
                            SetPersonalKeyMenuItem.Text = Properties.strings.String_EditKey;
                        }
                        else
                        {
                            SetPersonalKeyMenuItem.Text = Properties.strings.String_SetPersonalKey;
                        }
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.User || RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                    {
                        isShowEnable = true;
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.SubAdmin || RemotePCMainUI.GetInstance.ObjUt.SubUser)
                    {
                        // Sub admins and sub users on an unconfigured regular host lose the
                        // Preference entry that the first block may have granted.
                        isShowPreference = false;
                    }
                }

                // All flags are applied in one place, so each call fully restates visibility.
                // Status window, change computer name and set personal key have no separators set
                // here, so those separators keep the hidden state from CreateContextMenuItems.
                DisableMenuSeparator.Visible = isShowDisable;
                DisableMenuItem.Visible = isShowDisable;
                EnbleMenuSeparator.Visible = isShowEnable;
                EnableMenuItem.Visible = isShowEnable;
                PreferenceMenuSeparator.Visible = isShowPreference;
                PreferenceMenuItem.Visible = isShowPreference;
                ChatWhiteboardEndSessionMenuSeparator.Visible = isShowChatWhiteboarEndSession;
                ChatMenuItem.Visible = isShowChatWhiteboarEndSession;
                WhiteboardMenuItem.Visible = isShowChatWhiteboarEndSession;
                EndSessionMenuItem.Visible = isShowChatWhiteboarEndSession;
                StatusWindowMenuItem.Visible = isShowStatusWindow;
                ChangeComputerNameMenuItem.Visible = isShowChangeComputerName;
                SetPersonalKeyMenuItem.Visible = isShowSetPersonalKey;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - UpdateContextMenuItems : " + ex.ToString());
            }
        }

        /// <summary>
        /// This method is to update the context menu items if remembr me is untick.
        /// </summary>
        public void UpdateContextMenuItemsRememberMeUntick()
        {
            try
            {
                // Only Enable and Preference, with their separators, are hidden here. Every other
                // entry keeps whatever UpdateContextMenuItems last set.
                EnbleMenuSeparator.Visible = false;
                EnableMenuItem.Visible = false;
                PreferenceMenuSeparator.Visible = false;
                PreferenceMenuItem.Visible = false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - UpdateContextMenuItemsRememberMeUntick : " + ex.ToString());
            }
        }

        /// <summary>
        /// To update Tray icon as per the configuration status.
        /// </summary>
        private void UpdateTrayIcon()
        {
            try
            {
                // The value 0 means not configured, 1 configured and 2 in session, matching the
                // comments below. Non-host products stay at 0 and take the viewer branch further
                // down.
                int SystemTrayIcon = 0;

                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsAnyHost())
                {
                    if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        if (RemotePCMainUI.GetInstance.IsSelfMachineInSession())
                        {
                            SystemTrayIcon = 2; //InSession
                        }
                        else
                        {
                            SystemTrayIcon = 1; //Configured
                        }
                    }
                }
                string iconSourceBasePath, iconName;
                // Example: on Windows 11 with a tray prefix P, iconName is "22P" and the base path
                // is "/Resources/TrayIcons/Icons/22P/". The configured icon then resolves to
                // "/Resources/TrayIcons/Icons/22P/configure22P.ico".
                GetTrayIconBasePaths(out iconSourceBasePath, out iconName);

                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsAnyHost())
                {
                    // The stop flag is set first so a running animation ends before a static icon
                    // is assigned. Otherwise the loop would overwrite that icon on its next frame.
                    StopAnimateInsessionTray();

                    if (SystemTrayIcon == 1)
                    {
                        // The configured tooltip combines the enabled text with the stored
                        // Username on a second line.
                        RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "configure" + iconName + ".ico");
                        BaloonTipMessage = Properties.strings.String_RPCEnabled + Environment.NewLine + ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    }
                    else if (SystemTrayIcon == 2)
                    {
                        try
                        {
                            // The previous animation thread is aborted if it is still alive, so
                            // only the new loop writes the icon after this point. Any exception
                            // from the abort is ignored.
                            if (InsessionAnimationThread != null && InsessionAnimationThread.IsAlive)
                            {
                                InsessionAnimationThread.Abort();
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // The new thread clears the stop flag itself, undoing the true value set
                        // just above, and then loads its frames and loops.
                        InsessionAnimationThread = new System.Threading.Thread(AnimateInsessionTray);
                        InsessionAnimationThread.Start();
                        // The tooltip gives the in-session text followed by the stored Username.
                        BaloonTipMessage = Properties.strings.String_RPCInSession + Environment.NewLine + ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    }
                    else if (SystemTrayIcon == 0)
                    {
                        // Unconfigured hosts show the online icon when signed in and the offline
                        // icon otherwise. Each icon has its own tooltip.
                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "online" + iconName + ".ico");
                            BaloonTipMessage = Properties.strings.String_RPCNotConfigured;
                        }
                        else
                        {
                            RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "offline" + iconName + ".ico");
                            BaloonTipMessage = string.Format(Properties.strings.String_SignInRPC, ProductInfo.Name);
                        }
                    }
                }
                else
                {
                    // Non-host products use the viewer_online_ or viewer_offline_ icons. The extra
                    // underscore makes the file name, for example, viewer_online_16P.ico.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {
                        RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "viewer_online_" + iconName + ".ico");
                        BaloonTipMessage = string.Format(Properties.strings.LOGIN_BUTTON_TITLERPCViewer, ProductInfo.Name);
                    }
                    else
                    {
                        RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "viewer_offline_" + iconName + ".ico");
                        BaloonTipMessage = string.Format(Properties.strings.String_SigninRPCViewer, ProductInfo.Name);
                    }
                }

                // Called after every branch so the tooltip always matches the icon chosen above.
                SetTrayIconTooltip(BaloonTipMessage);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - UpdateTrayIcon : " + ex.ToString());
            }
        }

        /// <summary>
        /// Both values come from the OS flag and the product's tray prefix. Every icon path in this
        /// class is built from these two values.
        /// </summary>
        private void GetTrayIconBasePaths(out string iconSourceBasePath, out string iconName) {
            string osPrefix = SetupProductTypeMapping.GetInstance.GetIconName(IconNameEnum.Tray);
            iconName = IsWindows11OS ? "22" : "16"; //OS is Win 11 or less
            iconName = iconName + osPrefix;
            // The folder name and the file suffix share iconName, so icon files are expected in a
            // folder named after that same suffix.
            iconSourceBasePath = "/Resources/TrayIcons/Icons/" + iconName + "/";
        }

        private void SetTrayIconTooltip(string notifyIconText) {
            try {
                // Tooltips longer than 62 characters are cut to 59 UTF-8 bytes plus "...", which
                // keeps the text within the short length the WinForms NotifyIcon accepts. Example:
                // a 70-character ASCII message becomes 59 characters plus three dots, 62 in all. A
                // message of exactly 62 characters passes unchanged.
                string tooltip =
                    (notifyIconText.Length > 62)
                    ? (TrimUnicodeStringToByteLength(notifyIconText, 59) + "...")
                    : notifyIconText;

                // Log before dispatching, outside of the lambda
                Log.WriteLogFile("Tray tooltip [" + tooltip + "]");

                // Text is set through the WPF dispatcher at Background priority. Callers on the
                // animation thread or any other thread therefore never set it directly, and the
                // update waits behind pending UI work.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    try {
                        RPCTrayNotifyIcon.Text = tooltip;
                    }
                    catch (Exception ex) {
                        Log.WriteLogFile("E @ SetTrayIconTooltip inner : " + ex.ToString());
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception) {
                // Dispatcher not available
            }
        }

        private string TrimUnicodeStringToByteLength(string input, int maxBytes) {
            // Works on UTF-8 byte counts, not on characters. Example: 25 characters of three bytes
            // each make 75 bytes, and the loop drops characters until 19 remain at 57 bytes, the
            // first count not above 59.
            if (System.Text.Encoding.UTF8.GetBytes(input).Length > maxBytes) {
                int chars = input.Length;
                // Trims one character at a time from the end. At worst it stops at zero
                // characters, since an empty prefix has zero bytes.
                while (System.Text.Encoding.UTF8.GetByteCount(input.Substring(0, chars)) > maxBytes) {
                    chars--;
                }
                return input.Substring(0, chars);
            }

            // Input that is already within the limit is returned unchanged.
            return input;
        }

        /// <summary>
        /// Forces the not-configured icon and tooltip, the same result as state 0 in
        /// UpdateTrayIcon, without checking configuration or session state.
        /// </summary>
        public void ResetTrayIconForServiceForceEvent()
        {
            try
            {
                string iconSourceBasePath, iconName;
                GetTrayIconBasePaths(out iconSourceBasePath, out iconName);
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "online" + iconName + ".ico");
                    BaloonTipMessage = Properties.strings.String_RPCNotConfigured;
                }
                else
                {
                    RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "offline" + iconName + ".ico");
                    BaloonTipMessage = string.Format(Properties.strings.String_SignInRPC, ProductInfo.Name);
                }
                SetTrayIconTooltip(BaloonTipMessage);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ResetTrayIconForServiceForceEvent [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Animation thread for Host InSession Status --> System Tray Icon animation
        /// </summary>
        private void AnimateInsessionTray()
        {
            try
            {
                // Cleared here because UpdateTrayIcon set it just before starting this thread.
                // Left true, the loop below would exit at once.
                IsStopInsessionAnimation = false;

                string iconSourceBasePath, iconName;
                GetTrayIconBasePaths(out iconSourceBasePath, out iconName);
                // The frame array is replaced on every start, so the frames match the current icon
                // folder and prefix.
                InsessionIcons = new Icon[6];
                for (var iconIterator = 0; iconIterator < InsessionIcons.Length; iconIterator++) {
                    // Frames are numbered 1 to 6 with a leading zero, for example the base path
                    // plus "insession16P_01.ico" through "_06.ico". All six load before the loop
                    // starts, so a missing file ends the thread here and is logged.
                    InsessionIcons[iconIterator] = FromImageSource(string.Format("{0}insession{1}_0{2}.ico", iconSourceBasePath, iconName, iconIterator + 1));
                }

                StartAnimationInsessionTray();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TI - AIT : " + ex.ToString());
            }
        }

        private void StartAnimationInsessionTray()
        {
            int index = 0;

            // Each frame shows for 165 ms, so one pass over the six frames takes about 990 ms. The
            // flag is checked once per frame, so stopping can lag by up to one sleep.
            while (!IsStopInsessionAnimation)
            {
                // This assignment runs on the animation thread, not the UI thread.
                RPCTrayNotifyIcon.Icon = InsessionIcons[index];
                System.Threading.Thread.Sleep(165);
                index++;

                // Wraps back to the first frame after the last, so the animation repeats until
                // stopped.
                if (index == InsessionIcons.Length)
                {
                    index = 0;
                }
            }
        }

        /// <summary>
        /// Method to stop animation thread in system tray.
        /// </summary>
        private void StopAnimateInsessionTray()
        {
            try
            {
                // Only sets the flag. It does not wait for the thread to finish its current sleep.
                IsStopInsessionAnimation = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - StopAnimateInsessionTray : " + ex.ToString());
            }
        }

        public System.Windows.Forms.ToolStripMenuItem CreateMenuItem(string name, string imageName, string text, EventHandler onClick)
        {
            try
            {
                // Image comes from the three-argument overload of FromImageSourceToBitmap, which
                // renders the named WPF resource at MenuIconSize. A missing resource leaves Image
                // null and the item shows text only.
                var menuItem = new System.Windows.Forms.ToolStripMenuItem
                {
                    Name = name,
                    Image = FromImageSourceToBitmap(imageName, MenuIconSize, MenuIconSize),
                    Text = text
                };

                // The handler is attached before the item is listed, so it is in place before the
                // menu can be shown.
                menuItem.Click += onClick;

                // Appending here is what places the item in the menu.
                // TrayIconContextMenuToolStripItems must already exist when this runs.
                TrayIconContextMenuToolStripItems.Add(menuItem);
                return menuItem;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - CreateMenuItem (" + name + ") : " + ex.ToString());
                // On failure nothing is added to the list and the caller receives null.
                return null;
            }
        }

        public System.Windows.Forms.ToolStripSeparator CreateSeparatorMenuItem()
        {
            var separatorMenuItem = new System.Windows.Forms.ToolStripSeparator();
            // Separators are listed the same way as items, so they take their place in the
            // creation order.
            TrayIconContextMenuToolStripItems.Add(separatorMenuItem);
            return separatorMenuItem;
        }

        #endregion To Create Context Menu Items on System Tray

        #region To handle Tray Icon context menu item events

        /// <summary>
        /// To handle WebAccess menu
        /// </summary>
        public void WebAccessMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Each menu handler logs its choice first, so the log shows which entry was
                // clicked even if the handler later returns early.
                Log.WriteLogFile("TrayNotifyIcon - WebAccess");

                // Check if need to upgrade the account
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    // No browser opens when the account needs an upgrade.
                    return;
                }

                // Opens the web login address through the shell. The using disposes the returned
                // Process object, and a null return is allowed because using skips Dispose on
                // null.
                using (System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage)))
                {
                    Log.WriteLogFile("Launch Web Access Url from Tray");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - WebAccessMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle Enable menu
        /// </summary>
        public void EnbleMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Enable");

                // Check if need to upgrade the account
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                // The INI update runs before any screen change.
                RemotePCMainUI.GetInstance.UpdateEnableNotNowValueInINI();

                // Switches the main window to the configure screen only when it is not already
                // showing, then brings the main window up either way.
                if(RemotePCMainUI.GetInstance.IsDifferenetCurrentUserControl(UserControlTypes.ConfigureAlwaysON))
                {
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                }
                OpenMainUIFromTray();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - EnbleMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle Disable menu
        /// </summary>
        public void DisableMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The network check comes before the upgrade check here, which is the reverse of
                // the Preference handler.
                Log.WriteLogFile("TrayNotifyIcon - Disable");

                // Check if need to open internet error popup
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                // Check if need to upgrade the account
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                // Non-regular hosts bring up the main window before the policy check and the
                // confirmation. Regular hosts see the confirmation without it.
                if (!RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    OpenMainUIFromTray();
                }

                // An enterprise policy lock can stop the disable here. Returning at this point
                // skips the reset of unlock settings below.
                if (!EnterPrisePolicySettings.GetInstance.CheckForUnlockSetting("Disable from tray"))
                {
                    return;
                }

                // op can be:
                // 1. Host disable with confirmation message
                // 2. Exit confirmation message
                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), Properties.strings.String_AreYouSure, RPCMessageBoxOperation.DisableNow))
                {
                    // On confirmation, a regular host returns to the configure screen and its
                    // status window is closed. Other products switch to no user control.
                    if (RemotePCMainUI.GetInstance.IsRegularHost())
                    {
                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                        HostConfigurationStatusWindow.GetInstance.Close();
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
                    }
                }

                // Runs whether or not the user confirmed, clearing the unlock granted above.
                EnterPrisePolicySettings.GetInstance.ResetUnlockSettings("Tray Disable", false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - DisableMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle Preference menu
        /// </summary>
        public void PreferenceMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Preference");

                // Check if need to upgrade the account
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                // Check if need to open internet error popup
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                // The preference screen is loaded only if it is not already the current control.
                // The main window opens afterwards either way.
                if (RemotePCMainUI.GetInstance.IsDifferenetCurrentUserControl(UserControlTypes.Preference))
                {
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.Preference, null, true);
                }
                OpenMainUIFromTray();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - PreferenceMenuItem_Click : " + ex.ToString());
            }
        }

        public void ProxySettingsMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // objProxySetting doubles as an open-window marker: while it is non-null, a second
                // click does nothing. It is reset to null after ShowDialogExtention returns, so a
                // later click opens a fresh window.
                if (RemotePCMainUI.GetInstance.objProxySetting == null)
                {
                    RemotePCMainUI.GetInstance.objProxySetting = new ProxySetting();
                    Log.WriteLogFile("TrayNotifyIcon - ProxySettings");

                    var parent = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                    // The window is owned by the current main window when that window is visible,
                    // and centred on screen otherwise.
                    if (parent != null && parent.IsVisible)
                    {
                        RemotePCMainUI.GetInstance.objProxySetting.Owner = parent;
                        RemotePCMainUI.GetInstance.Activate();
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.objProxySetting.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    RemotePCMainUI.GetInstance.objProxySetting.ShowDialogExtention();
                    RemotePCMainUI.GetInstance.objProxySetting = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - ProxySettingsMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle Chat menu
        /// </summary>
        public void ChatMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Chat");
                // Chat launching is left entirely to RemotePCMainUI.
                RemotePCMainUI.GetInstance.LaunchHostChat();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - ChatMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle Whiteboard menu
        /// </summary>
        public void WhiteboardMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - WhiteBoard");
                // Three cases. With no popup, one is created, filled and shown. A popup whose tray
                // whiteboard is already open is focused. An existing popup without it is filled
                // and shown again.
                if (RemotePCMainUI.GetInstance.HostToastPopUPObj == null)
                {
                    RemotePCMainUI.GetInstance.HostToastPopUPObj = new ToastPopUP();
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.PopulateWhiteBoard();
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.Show();
                }
                else if (RemotePCMainUI.GetInstance.HostToastPopUPObj.bIsTrayWBOpened)
                {
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.Focus();
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.BringIntoView();
                }
                else
                {
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.PopulateWhiteBoard();
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.Show();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - WhiteboardMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle End session menu
        /// </summary>
        public void EndSessionMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - End Session");
                // Ends every connected session through RemotePCMainUI, with no confirmation from
                // this handler.
                RemotePCMainUI.GetInstance.CloseAllConnectedSessionHosts();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - EndSessionMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle Help menu
        /// </summary>
        public void HelpMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Help");
                // Unlike web access, the Process returned here is not disposed and no upgrade
                // check is made.
                System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.HelpSupportPage));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - HelpMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle SendErrorReport menu
        /// </summary>
        public void SendErrorReportMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Error Report");
                // Order matters: any sign-out runs before the error report screen is chosen, and
                // the window opens last so it shows that screen.
                CheckForLogoutRememberMeUntick();
                UpdateCurrentUserControlType();
                OpenMainUIFromTray();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - SendErrorReportMenuItem_Click : " + ex.ToString());
            }
        }

        private void CheckForLogoutRememberMeUntick()
        {
            // Host products never sign out from the tray.
            if (RemotePCMainUI.GetInstance.IsAnyHost())
            {
                return;
            }

            // Acts only while the main window is hidden. It signs out when signed in without
            // RememberMe set to "1", and also when not signed in. Signed in with RememberMe "1"
            // keeps the session.
            if (RemotePCMainUI.GetInstance.Visibility != Visibility.Visible)
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings") != "1")
                    {
                        RemotePCMainUI.GetInstance.LogoutRememberMeUntick();
                    }
                }
                else
                {
                    RemotePCMainUI.GetInstance.LogoutRememberMeUntick();
                }
            }
        }

        private void UpdateCurrentUserControlType()
        {
            try
            {
                // The current control is read before any switch, so the check below sees what the
                // user was looking at.
                var currentUserControl = RemotePCMainUI.GetInstance.GetCurrentVisibleUserControl();
                object previousUC = null;
                // When the report screen is already showing, nothing changes.
                if (currentUserControl != UserControlTypes.SendErrorReport)
                {
                    // Only in signed-out states, this remembers which sign-in step is on screen so
                    // the report screen can later return to it. Any other content leaves
                    // previousUC null.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true" && RemotePCMainUI.GetInstance.LoadDynamicUserControl != null && RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content != null)
                    {
                        var userlogin = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content as UserLogin;
                        if (userlogin != null)
                        {
                            previousUC = userlogin;
                        }
                        else if (RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content is SingleSignON singleSignOn)
                        {
                            previousUC = singleSignOn;
                        }
                        else if (RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content is TwoStepVerification twoStepVerification)
                        {
                            previousUC = twoStepVerification;
                        }
                        else if (RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content is TwoStepVerificationViaGoogle twoStepVerificationViaGoogle)
                        {
                            previousUC = twoStepVerificationViaGoogle;
                        }
                        else if (RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content is VerifyYourAccount verifyYourAccount)
                        {
                            previousUC = verifyYourAccount;
                        }
                    }
                    // The switch happens after capture, because DisplayUserControl replaces the
                    // content that the checks above inspect.
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.SendErrorReport, null, true);
                    // The captured screen is handed to the new report control only when one was
                    // captured and the new content is a SendErrorReport.
                    if (previousUC != null)
                    {
                        if (RemotePCMainUI.GetInstance.LoadDynamicUserControl?.Content != null)
                        {
                            if (RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content is SendErrorReport sendErrorReport)
                            {
                                sendErrorReport?.UpdatePreviousUserControl(previousUC);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - UpdateCurrentUserControlType : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle About menu
        /// </summary>
        public void AboutMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - About");
                // The About dialog is shown by CommonMethods with no state checks.
                CommonMethods.GetInstance.ShowAboutRemotePCDialogWindow();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - AboutMenuItem_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle Exit menu
        /// </summary>
        public void ExitMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Exit");

                // Configured machines whose user lacks the User role face two policy gates. A
                // disable_remote_pc_shutdown value of "1", read from the section named after the
                // stored Username, blocks exit with a policy message. Otherwise an unlock check
                // may still cancel.
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    if (!RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        if (ConfigurationIniFile.GetInstance.Read("disable_remote_pc_shutdown", username) == "1")
                        {
                            Log.WriteLogFile("Exit from tray is disabled for this host");
                            EnterPrisePolicySettings.GetInstance.ShowPolicyErrorMessage();
                            return;
                        }
                        else if (!EnterPrisePolicySettings.GetInstance.CheckForUnlockSetting("Exit from tray"))
                        {
                            return;
                        }
                    }
                }

                // Sign-out is settled before the main window opens and before the exit question.
                CheckForLogoutRememberMeUntick();

                // Non-host products show the main window behind the exit dialog. Hosts skip it.
                if (!RemotePCMainUI.GetInstance.IsAnyHost())
                {
                    OpenMainUIFromTray();
                }

                // CloseApplication ends the process through Environment.Exit when the user
                // confirms, so the reset below runs only when the user declines or an error is
                // logged.
                CloseApplication();

                EnterPrisePolicySettings.GetInstance.ResetUnlockSettings("Tray Exit", false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - ExitMenuItem_Click : " + ex.ToString());
            }
        }

        #endregion To handle Tray Icon context menu item events

        /// <summary>
        /// To close the application.
        /// </summary>
        private void CloseApplication()
        {
            try
            {
                //op can be:
                // 1. Host disable with confirmation message
                // 2. Exit confirmation message
                string exitQuestion = string.Empty;
                bool IsDisable = false;

                // Example: signed in, full suite or any host, and configured gives IsDisable true
                // and a question that depends on whether a session is live. Any other combination
                // asks the plain exit question.
                bool desktopLogin = (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true");
                bool isFullSuite = RemotePCMainUI.GetInstance.IsFullSuite();
                bool configured = RemotePCMainUI.GetInstance.IsMachineConfigured();

                if (desktopLogin &&
                    (isFullSuite || RemotePCMainUI.GetInstance.IsAnyHost()) && configured)
                {
                    IsDisable = true;

                    if (RemotePCMainUI.GetInstance.IsSelfMachineInSession())
                    {
                        exitQuestion = Properties.strings.String_DoYouError3;
                    }
                    else
                    {
                        exitQuestion = Properties.strings.String_DoYouError1;
                    }
                }
                else
                {
                    exitQuestion = Properties.strings.String_ExitQuestion;
                }

                // The dialog result alone decides whether anything is torn down. It is logged
                // either way.
                bool bExit = CommonMethods.GetInstance.ShowMessageBoxDialogWindow(ProductInfo.Name, exitQuestion, RPCMessageBoxOperation.TrayExit);
                Log.WriteLogFile(" TrayNotifyIcon - CloseApplication Status : " + bExit);
                if (bExit)
                {
                    // Shared desktop work is torn down before the host is disabled and the process
                    // exits.
                    CloseShareMyDesktopWindow();

                    if (IsDisable)
                    {
                        // Host disabling happens only in the configured, signed-in case that set
                        // IsDisable.
                        RemotePCMainUI.GetInstance.DisableHost(DeactivateHostSystem.ExitFromTray);

                        if (RemotePCMainUI.GetInstance.IsRegularHost())
                        {
                            // Regular hosts record AutoConfigure as "1" in General Settings before
                            // exiting.
                            ConfigurationIniFile.GetInstance.Write("AutoConfigure", "1", "General Settings");
                        }

                        // Both branches exit with code 0. The process ends here and control does
                        // not return to the caller.
                        Environment.Exit(0);
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - CloseApplication : " + ex.ToString());
            }
        }

        private void CloseShareMyDesktopWindow()
        {
            try
            {
                if (RemotePCMainUI.GetInstance.shareMyDesktopWindow != null)
                {
                    try
                    {
                        // Opens or creates the named manual-reset event and sets it. Any waiter on
                        // that name is released and stays released until the event is reset.
                        System.Threading.EventWaitHandle sMyDesktopCloseEvent = new System.Threading.EventWaitHandle(false,
                                            System.Threading.EventResetMode.ManualReset,
                                            PredefinedGlobalEvents.GetInstance.EVENT_DEACTIVATE_SHAREMYDESKTOP
                                            );
                        sMyDesktopCloseEvent.Set();
                        // Deactivation and stopping the monitor run after the event is signalled.
                        RemotePCMainUI.GetInstance.shareMyDesktopWindow.DeactivateSharedLink(true);
                        RemotePCMainUI.GetInstance.shareMyDesktopWindow.StopOTAServiceMonitor();
                    }
                    catch (Exception deactivateE)
                    {
                        Log.WriteLogFile("Exception while closing share my desktop window during exit from application [" + deactivateE.ToString() + "]");
                    }

                    // Close and clearing the field still run if deactivation threw, because the
                    // inner catch only logs.
                    RemotePCMainUI.GetInstance.shareMyDesktopWindow.Close();
                    RemotePCMainUI.GetInstance.shareMyDesktopWindow = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CloseShareMyDesktopWindow [" + ex.ToString() + "]");
            }
        }

        #region To handle Tray Icon events

        /// <summary>
        /// To handle right click of notify icon, open the context menu.
        /// </summary>
        private void OnMouseRighClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs on right button press. The NotifyIcon opens its menu on release, so this
                // refresh lands before the menu is shown.
                RemotePCMainUI.GetInstance.UpdateSystemTrayOptionsAndStatus();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - OnMouseRighClick : " + ex.ToString());
            }
        }

        private void OnMouseDown(object sender, EventArgs e)
        {
            try
            {
                // Left presses act as single clicks and right presses refresh the menu. Other
                // buttons and non-mouse arguments are ignored, and all errors are swallowed.
                var mouseEvent = e as System.Windows.Forms.MouseEventArgs;
                if (mouseEvent != null) {
                    if (mouseEvent.Button == System.Windows.Forms.MouseButtons.Left) {
                        OnMouseClick(null, null);
                    }
                    else if (mouseEvent.Button == System.Windows.Forms.MouseButtons.Right) {
                        OnMouseRighClick(null, null);
                    }
                }
            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Static, so one lock serialises left-click handling across all instances.
        /// </summary>
        private static readonly object _lockOnMouseClickObject = new object();
        private void OnMouseClick(object sender, EventArgs e)
        {
            try
            {
                lock(_lockOnMouseClickObject)
                {
                    Log.WriteLogFile("TrayNotifyIcon - Left Click");
                    // A pending sign-out is applied before deciding which window to open.
                    CheckForLogoutRememberMeUntick();

                    // A configured, signed-in regular host opens its status window. Everything
                    // else opens the main window.
                    if (RemotePCMainUI.GetInstance.IsRegularHost())
                    {
                        if (RemotePCMainUI.GetInstance.IsMachineConfigured() && ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            RemotePCMainUI.GetInstance.ShowHostConfigurationStatusWindow(true);
                        }
                        else
                        {
                            OpenMainUIFromTray();
                        }
                    }
                    else
                    {
                        OpenMainUIFromTray();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - OnMouseClick : " + ex.ToString());
            }
        }

        /// <summary>
        /// To handle Double click of notify icon, launch main window.
        /// </summary>
        private void OnDoubleClick(object sender, EventArgs e)
        {
            try
            {
                // Double clicks are ignored for host products.
                if (RemotePCMainUI.GetInstance.IsAnyHost())
                {
                    return;
                }

                Log.WriteLogFile("TrayNotifyIcon - Double Click");

                CheckForLogoutRememberMeUntick();

                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    // Unlike the single click, this path does not require the signed-in flag
                    // before showing the status window.
                    if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        RemotePCMainUI.GetInstance.ShowHostConfigurationStatusWindow(true);
                    }
                    else
                    {
                        OpenMainUIFromTray();
                    }
                }
                else
                {
                    OpenMainUIFromTray();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - OnDoubleClick : " + ex.ToString());
            }
        }

        /// <summary>
        /// To Open Main UI of RemotePC.
        /// </summary>
        private void OpenMainUIFromTray()
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - OpenMainUIFromTray");
                // Every path that brings up the main window goes through here, passing true.
                RemotePCMainUI.GetInstance.OpenMainUI(true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - OpenMainUIFromTray : " + ex.ToString());
            }
        }

        #endregion To handle Tray Icon events

        #region Public methods

        /// <summary>
        /// /// To show tray icon.
        /// </summary>
        public void Show()
        {
            try
            {
                // Visible defaults to false on a new NotifyIcon, so the icon appears only after
                // this call.
                RPCTrayNotifyIcon.Visible = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - Show : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// /// To hide tray icon.
        /// </summary>
        public void Hide()
        {
            try
            {
                RPCTrayNotifyIcon.Visible = false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - Hide : " + ex.ToString());
            }
        }

        #endregion Public methods

        #region Supportive methods

        private System.Drawing.Bitmap FromImageSourceToBitmap(string imageSource) {
            try {
                // Reads a packed resource by relative URI and decodes it with GDI+. A missing
                // resource logs a line and returns null.
                var resourceInfo = WpfApplication.GetResourceStream(new Uri(imageSource, UriKind.Relative));
                if (resourceInfo == null || resourceInfo.Stream == null) {
                    Log.WriteLogFile("Resource not found: " + imageSource);
                    return null;
                }

                using (var stream = resourceInfo.Stream) {
                    return new Bitmap(stream);
                }
            }
            catch (Exception ex) {
                Log.WriteLogFile("Error in FromImageSourceToBitmap: " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// The three-argument calls in this class bind to this overload, while a call with only a
        /// string binds to the one above.
        /// </summary>
        private System.Drawing.Bitmap FromImageSourceToBitmap(string resourceKey, int width = 16, int height = 16)
        {
            try
            {
                // Lookup resource
                var resource = System.Windows.Application.Current.TryFindResource(resourceKey) as System.Windows.Media.ImageSource;
                // Resources that are missing, or that are not an ImageSource, both return null
                // here, and the menu item shows no image.
                if (resource == null) {
                    Log.WriteLogFile("Resource not found: " + resourceKey);
                    return null;
                }

                // With MenuIconSize 20 and padding 2, the drawing box is 16 pixels.
                var defaultSize = MenuIconSize - (2 * MenuIconPadding);
                double sourceWidth = resource.Width;
                double sourceHeight = resource.Height;

                // Zero, negative or NaN sizes fall back to 16, so the scale below is always
                // finite.
                if (sourceWidth <= 0 || double.IsNaN(sourceWidth)) sourceWidth = defaultSize;
                if (sourceHeight <= 0 || double.IsNaN(sourceHeight)) sourceHeight = defaultSize;

                // Uniform fit that keeps the aspect ratio. Example: a 32 by 24 source gives scale
                // min(0.5, 0.667) = 0.5, drawn 16 by 12 at offset (2, 4) inside the 20-pixel
                // canvas.
                double scale = Math.Min(defaultSize / sourceWidth, defaultSize / sourceHeight);
                double scaledWidth = sourceWidth * scale;
                double scaledHeight = sourceHeight * scale;

                double offsetX = (MenuIconSize - scaledWidth) / 2;
                double offsetY = (MenuIconSize - scaledHeight) / 2;

                var drawingVisual = new DrawingVisual();
                using (var drawingContext = drawingVisual.RenderOpen()) {
                    drawingContext.DrawImage(resource, new Rect(offsetX, offsetY, scaledWidth, scaledHeight));
                }

                // At 96 DPI one unit is one pixel, so the 20 by 20 canvas maps to a 20 by 20
                // bitmap. Pbgra32 keeps transparency.
                var renderTargetBitmap = new RenderTargetBitmap(
                    MenuIconSize, MenuIconSize,
                    96, 96,
                    PixelFormats.Pbgra32);

                renderTargetBitmap.Render(drawingVisual);

                // WPF bitmaps cannot be handed to WinForms directly, so the render makes a round
                // trip through PNG in memory.
                var pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                using (var outStream = new MemoryStream()) {
                    pngEncoder.Save(outStream);
                    // The stream is rewound so the Bitmap constructor reads the PNG from its first
                    // byte.
                    outStream.Seek(0, SeekOrigin.Begin);
                    using (var streamBitmap = new Bitmap(outStream)) {
                        // Copying into a new Bitmap detaches the result from the memory stream,
                        // which GDI+ needs to stay open for a stream-backed Bitmap. The copy
                        // survives disposal of both.
                        return new Bitmap(streamBitmap);
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteLogFile("Error in FromImageSourceToBitmap: " + ex.ToString());
                return null;
            }
        }

        private System.Drawing.Icon FromImageSource(string imageSource)
        {
            // There is no null check here, so a missing resource ends in an exception that each
            // caller's try block logs.
            return new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri(imageSource, UriKind.Relative)).Stream);
        }

        /// <summary>
        /// To check if Surface Pro
        /// </summary>
        /// <returns></returns>
        public bool IsSurfacePro()
        {
            try
            {
                // Queries WMI Win32_ComputerSystem and returns true at the first instance whose
                // manufacturer and model both contain the tested substrings, ignoring case. Null
                // properties count as empty strings.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        string manufacturer = obj["Manufacturer"]?.ToString() ?? string.Empty;
                        string model = obj["Model"]?.ToString() ?? string.Empty;
                        if (manufacturer.IndexOf("Microsoft", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            model.IndexOf("Surface Pro", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            Log.WriteLogFile("Device is SurfacePro, Hiding TrayContextMenu Icons");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - IsSurfacePro : [" + ex.ToString() + "]");
            }
            // Errors and no match both give false.
            return false;
        }

        #endregion Supportive methods

        public void StatusWindowMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Passes false, whereas the click handlers pass true.
                RemotePCMainUI.GetInstance.ShowHostConfigurationStatusWindow(false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - StatusWindowMenuItem_Click : [" + ex.ToString() + "]");
            }
        }

        public void ChangeComputerNameMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Check if need to open internet error popup
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                // Builds a model of this machine from INI values for the rename window. HostName
                // is read through the Unicode reader.
                RemoteHostModel connectedHostInfo = new RemoteHostModel(false);
                connectedHostInfo.HostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                connectedHostInfo.Version = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                connectedHostInfo.HostOS = 1;
                connectedHostInfo.ShowSelfComputer = Visibility.Visible;
                RemotePCMainUI.GetInstance.ShowRenameWindow(connectedHostInfo);
                // After the rename window returns, a visible status window is refreshed with the
                // description read again from the INI file.
                if (HostConfigurationStatusWindow.GetInstance.IsVisible == true)
                {
                    HostConfigurationStatusWindow.GetInstance.txtHostDescription.Text = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                }

                // Unlock settings are reset after a rename, but not when the network check returns
                // early.
                EnterPrisePolicySettings.GetInstance.ResetUnlockSettings("Tray Change Computer Name", false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - StatusWindowMenuItem_Click : [" + ex.ToString() + "]");
            }
        }

        public void SetPersonalKeyMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Check if need to open internet error popup
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                RemoteHostModel connectedHostInfo = new RemoteHostModel(false);
                connectedHostInfo.HostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                connectedHostInfo.Version = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                connectedHostInfo.HostOS = 1;
                connectedHostInfo.ShowSelfComputer = Visibility.Visible;
                string IsDefaultkey = ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings");
                // Flag1 inverts IsDefaultkey: "0" gives "1", and any other value, including an
                // empty read, gives "0".
                connectedHostInfo.Flag1 = (IsDefaultkey == "0") ? "1" : "0";
                RemotePCMainUI.GetInstance.ShowSetPersonalKeyWindow(connectedHostInfo);

                // As with rename, the unlock reset is skipped when the network check returns
                // early.
                EnterPrisePolicySettings.GetInstance.ResetUnlockSettings("Tray Set/Edit Personal Key", false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - SetPersonalKeyMenuItem_Click : [" + ex.ToString() + "]");
            }
        }
    }
}
