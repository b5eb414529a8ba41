/*
 * Wraps a Windows Forms tray icon and its context menu. Each menu item raises one of the public
 * events, and the main window subscribes to those events. Both public constructors go through the
 * private one, which builds the menu with the upgrade and session items hidden, and then set the
 * status icon. The main window later calls the Show/Hide methods to toggle groups of items and
 * UpdateNotifyIcon to change the tooltip and icon.
 */
using System;
using System.Drawing;
using System.Windows;
using Forms = System.Windows.Forms;

namespace ObriTo
{
    /// <summary>
    /// The suite's tray icon: its status (offline, online, in session, logged out) and the menu
    /// whose items raise the events that the main window handles.
    /// </summary>
    public class NotifyIcon
    {
        /// <summary>
        /// The order matters: the values 0 to 3 are the indexes UpdateNotifyIcon uses.
        /// </summary>
        public enum NotifyIconType { Offline, Online, InSession, NotLoggedIn }

        public enum IconType { eServiceRunningGenericOption, eServiceRunningOpenAccessOption, eServiceStoppedLoggedIn, eServiceStoppedNotLoggedIn }

        /// <summary>
        /// Any of these may have no subscriber. Every raise uses ?.Invoke, so an unhandled click
        /// does nothing.
        /// </summary>
        public event EventHandler openEvent, enableDisableRPCEvent, PreferenceRPCEvent, SendErrorRPCEvent, closeEvent, UpdateEvent,
            OpenHostUIEvent, OpenStatusUIEvent, RenameEvent, SetPersonalKeyEvent, ChatEvent, WhiteboardEvent, EndSessionEvent;

        private readonly Forms.NotifyIcon trayIcon = new Forms.NotifyIcon();
        private readonly Forms.ToolStripMenuItem openItem, preferenceItem, enableDisableItem, addComputersItem, renameItem, personalKeyItem,
            hostUIItem, statusItem, chatItem, whiteboardItem, endSessionItem, upgradeItem, sendErrorItem, exitItem;
        private readonly Forms.ToolStripSeparator separator = new Forms.ToolStripSeparator(), sessionSeparator = new Forms.ToolStripSeparator();
        private readonly RemotePCSuit mainWindow;

        public NotifyIcon(NotifyIconType type, RemotePCSuit rpcSuit, string tooltip) : this(rpcSuit, tooltip)
        {
            // The cast gives the status index directly, for example InSession becomes 2.
            UpdateNotifyIcon((int)type);
        }

        public NotifyIcon(IconType type, RemotePCSuit rpcSuit, string tooltip) : this(rpcSuit, tooltip)
        {
            // Maps the service states to statuses: eServiceStoppedNotLoggedIn gives 3,
            // eServiceStoppedLoggedIn gives 0, eServiceRunningOpenAccessOption gives 2, and
            // eServiceRunningGenericOption gives 1.
            UpdateNotifyIcon(type == IconType.eServiceStoppedNotLoggedIn ? (int)NotifyIconType.NotLoggedIn : type == IconType.eServiceStoppedLoggedIn ? (int)NotifyIconType.Offline
                : type == IconType.eServiceRunningOpenAccessOption ? (int)NotifyIconType.InSession : (int)NotifyIconType.Online);
            if (type == IconType.eServiceRunningGenericOption)
            {
                HideInsessionMenuItems();
            }
        }

        private NotifyIcon(RemotePCSuit rpcSuit, string tooltip)
        {
            mainWindow = rpcSuit;
            Forms.ContextMenuStrip menu = new Forms.ContextMenuStrip();
            // Items appear in the order they are added here, with the session group between
            // sessionSeparator and the upgrade item.
            openItem = Add(menu, "Open " + App.ProductName, () => openEvent);
            preferenceItem = Add(menu, "Preferences", () => PreferenceRPCEvent);
            enableDisableItem = Add(menu, "Enable / Disable remote access", () => enableDisableRPCEvent);
            // It raises the same event as the open item.
            addComputersItem = Add(menu, "Add computers", () => openEvent);
            renameItem = Add(menu, "Rename this computer", () => RenameEvent);
            personalKeyItem = Add(menu, "Set personal key", () => SetPersonalKeyEvent);
            hostUIItem = Add(menu, "Host settings", () => OpenHostUIEvent);
            statusItem = Add(menu, "Status", () => OpenStatusUIEvent);
            menu.Items.Add(sessionSeparator);
            chatItem = Add(menu, "Chat", () => ChatEvent);
            whiteboardItem = Add(menu, "Whiteboard", () => WhiteboardEvent);
            endSessionItem = Add(menu, "End session", () => EndSessionEvent);
            upgradeItem = Add(menu, "Upgrade", () => UpdateEvent);
            sendErrorItem = Add(menu, "Send error report", () => SendErrorRPCEvent);
            menu.Items.Add(separator);
            exitItem = Add(menu, "Exit", () => closeEvent);
            upgradeItem.Visible = false;
            // The session group starts hidden until ShowInsessionMenuItems is called.
            sessionSeparator.Visible = chatItem.Visible = whiteboardItem.Visible = endSessionItem.Visible = false;
            trayIcon.ContextMenuStrip = menu;
            trayIcon.Icon = SystemIcons.Application;
            // An empty tooltip falls back to the product name. UpdateNotifyIcon replaces it when
            // the status is set.
            trayIcon.Text = string.IsNullOrEmpty(tooltip) ? App.ProductName : tooltip;
            trayIcon.DoubleClick += (s, e) => openEvent?.Invoke(this, EventArgs.Empty);
            // Shown once created; the hide-tray policy hides it again.
            trayIcon.Visible = true;
        }

        /// <summary>
        /// The event is passed as a getter and read at click time, so handlers subscribed after
        /// construction are still raised. Passing the event's value here would capture null.
        /// </summary>
        private Forms.ToolStripMenuItem Add(Forms.ContextMenuStrip menu, string text, Func<EventHandler> handler)
        {
            Forms.ToolStripMenuItem item = new Forms.ToolStripMenuItem(text);
            item.Click += (s, e) => handler()?.Invoke(this, EventArgs.Empty);
            menu.Items.Add(item);
            return item;
        }

        public Visibility Visibility
        {
            get { return trayIcon.Visible ? Visibility.Visible : Visibility.Collapsed; }
            // Anything but Visible, including Hidden, hides the icon.
            set { trayIcon.Visible = value == Visibility.Visible; }
        }

        /// <summary>
        /// 0 offline (service not started), 1 online (connected), 2 in session, 3 logged out;
        /// shown in the tooltip.
        /// </summary>
        public void UpdateNotifyIcon(int status)
        {
            string[] states = { "Offline", "Online", "In session", "Not logged in" };
            // The status is clamped into range, so 7 shows "Not logged in" and -1 shows "Offline".
            string text = App.ProductName + " - " + states[Math.Max(0, Math.Min(status, states.Length - 1))];
            // Cut to 63 characters, the tooltip length Forms.NotifyIcon accepts.
            trayIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
            // Status 2 shows the shield and 1 the application icon. Every other value, including
            // out-of-range ones, shows the warning icon.
            trayIcon.Icon = status == 2 ? SystemIcons.Shield : status == 1 ? SystemIcons.Application : SystemIcons.Warning;
        }

        public void ShowNotifyIcon() { trayIcon.Visible = true; }
        public void HideNotifyIcon() { trayIcon.Visible = false; }

        /// <summary>
        /// Tooltip and icon first, then the session items and "Add computers" are hidden. The host
        /// items keep their current visibility.
        /// </summary>
        public void UpdateOnLogout()
        {
            UpdateNotifyIcon((int)NotifyIconType.NotLoggedIn);
            HideInsessionMenuItems();
            HideAddComputers();
        }

        public void ShowOpenCalvaBexButton() { openItem.Visible = true; }
        public void ShowPreferenceMenuItem() { preferenceItem.Visible = true; }
        public void HidePreferenceMenuItem() { preferenceItem.Visible = false; }
        public void ShowAddComputers() { addComputersItem.Visible = true; }
        public void HideAddComputers() { addComputersItem.Visible = false; }
        public void ShowUpgradeMenu() { upgradeItem.Visible = true; }
        public void HideUpgradeMenu() { upgradeItem.Visible = false; }
        /// <summary>
        /// Only the separator before Exit is affected.
        /// </summary>
        public void HideSeparator() { separator.Visible = false; }

        /// <summary>
        /// The items that act on this computer as a host, and those on the session in progress
        /// (shown when its toast is not).
        /// </summary>
        public void ShowInsessionMenuItems()
        {
            // The host group: enable/disable, rename, personal key, host settings and status.
            enableDisableItem.Visible = renameItem.Visible = personalKeyItem.Visible = hostUIItem.Visible = statusItem.Visible = true;
            sessionSeparator.Visible = chatItem.Visible = whiteboardItem.Visible = endSessionItem.Visible = true;
        }

        /// <summary>
        /// A Linux host has no personal key or rename from the tray.
        /// </summary>
        public void ShowInsessionMenuItemsForLinux()
        {
            ShowInsessionMenuItems();
            // Runs after the full show, so these two end up hidden while the rest stay visible.
            renameItem.Visible = personalKeyItem.Visible = false;
        }

        public void HideInsessionMenuItems()
        {
            // Hides only the session group and its separator. The host items shown with it stay
            // visible.
            sessionSeparator.Visible = chatItem.Visible = whiteboardItem.Visible = endSessionItem.Visible = false;
        }
    }
}
