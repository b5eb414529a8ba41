/*
 * Signals the background service through named system-wide events, some of which carry a message
 * written to the shared settings ini first. Every public method ends in Notify. The WOL-update and
 * group methods first write their own ini entry and then call Notify with no section. Writing the
 * ini before setting the event means the data is already in place when the event is set.
 */
using System;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Tells the background service about a change: the message, if any, is written to the ini
    /// under the signed-in user in the section the service reads, then the named global event
    /// that the service waits on is set.
    /// </summary>
    public class EventsToService
    {
        static readonly EventsToService instance = new EventsToService();
        public static EventsToService GetInstance => instance;

        PredefinedGlobalEvents Events => PredefinedGlobalEvents.GetInstance;

        public void NotifyRenameHostUpdateToService(string message) => Notify(Events.EVENT_RENAME_HOST_TO_SERVICE, "Rename Broadcast", message);

        public void NotifyConnectMessageTotoService(string message) => Notify(Events.EVENT_MESSAGETO_HOST_TO_SERVICE, "MessageTo Broadcast", message);

        public void NotifyEndSessionToHostToService(string message) => Notify(Events.EVENT_END_INSESSION_TO_SERVICE, "End Session Broadcast", message);

        public void NotifyVideoChatBroadCastToHostToService(string message) => Notify(Events.EVENT_VIDEO_CHAT_TO_SERVICE, "VideoChat Broadcast", message);

        public void NotifyCloseConnectedViewerSessionToService(string viewerIDs) => Notify(Events.EVENT_CLOSE_CONNECTION_TO_SERVICE, "CloseConnection Broadcast", viewerIDs);

        public void NotifyWOLToHostUpdateToService(string hostMachineID) => Notify(Events.EVENT_WOL_VIA_SUITE_TO_SERVICE, "WOL Broadcast", hostMachineID);

        public void NotifyWOLUpdateToService(string wolMachineID)
        {
            // The machine ID goes under the WOLMID key of General_Settings, not under the user's
            // name as Notify writes it.
            ConfigurationIniFile.GetInstance.Write(Strings.WOLMID, wolMachineID, IniSections.General_Settings);
            Notify(Events.EVENT_WOL_UPDATE_TO_SERVICE, null, null);
        }

        public void NotifySetGroupUpdateEventToService(string groupId, string userName)
        {
            // Here the section is the given user name and the key is group_info, the reverse of
            // the layout that Notify writes.
            ConfigurationIniFile.GetInstance.Write("group_info", groupId, userName);
            Notify(Events.EVENT_GROUP_INFO_UPDATE_TO_SERVICE, null, null);
        }

        public void NotifyPrinterInstallUninstallToService(bool install) => Notify(install ? Events.EVENT_PRINTER_INSTALL_TO_SERVICE : Events.EVENT_PRINTER_UNINSTALL_TO_SERVICE, null, null);

        public void NotifyServiceRestartToService() => Notify(Events.EVENT_FORCE_RESTART_TO_SERVICE, null, null);

        public void NotifyPersonalKeyChangeToService() => Notify(Events.EVENT_CHANGE_SELF_PK_TO_SERVICE, null, null);

        public void NotifyWindowsLoginChangeToService() => Notify(Events.EVENT_ALLOW_WIN_AUTH_TO_SERVICE, null, null);

        public void NotifyOpenChatToService() => Notify(Events.EVENT_CHAT_OPEN_TO_SERVICE, null, null);

        void Notify(string eventName, string section, string message)
        {
            try
            {
                if (section != null)
                {
                    // The key is the signed-in user name read from the ini. A null message is
                    // stored as an empty value, so Write keeps the key instead of deleting it.
                    string userName = ConfigurationIniFile.GetInstance.Read(IniSections.Username, IniSections.DesktopIconClick);
                    ConfigurationIniFile.GetInstance.Write(userName, message ?? string.Empty, section);
                }
                // TryOpenExisting never creates the event. When the event does not exist, the set
                // is skipped and logged, though any message was already written to the ini.
                if (EventWaitHandle.TryOpenExisting(eventName, out EventWaitHandle handle))
                {
                    // Disposing closes only this process's handle after the event is set.
                    using (handle)
                        handle.Set();
                }
                else
                {
                    Log.WriteLogFile("Service event not found [" + eventName + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ Notify " + eventName + " [" + ex.ToString() + "]");
            }
        }
    }
}
