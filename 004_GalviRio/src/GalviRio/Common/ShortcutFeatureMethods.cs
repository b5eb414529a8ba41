/*
 * Creates and removes desktop shortcuts that start this program for one host, and signals named
 * system events that tell a waiting shortcut launch how its connection went. A shortcut's
 * arguments carry a pipe-separated line, and its file path is recorded in the ini so later calls
 * can check for it or delete it. Events are named by the event name followed by the machine ID, so
 * each host has its own event.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Desktop shortcuts to a host (remote access "RA" or file transfer "FT") and the global events
    /// that tell a waiting shortcut how its connection went (event name + machine ID). The path of
    /// each shortcut made is kept in the ini section "DesktopShortcuts" under "machineID_type".
    /// </summary>
    public class ShortcutFeatureMethods
    {
        static readonly ShortcutFeatureMethods instance = new ShortcutFeatureMethods();
        public static ShortcutFeatureMethods GetInstance => instance;

        const string ShortcutSection = "DesktopShortcuts";

        /// <summary>
        /// The event is manual-reset and named, so each call creates the event or opens the
        /// existing one with that name. Once set, it stays set for every waiter until something
        /// resets it.
        /// </summary>
        public EventWaitHandle GetGlobalEventHandle(string eventName)
        {
            return new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
        }

        public void SetEvent(string eventName, string machineId)
        {
            try
            {
                // Disposing only closes this handle. A waiter must already hold the event open for
                // the signal to reach it, because a named event with no open handles left goes
                // away.
                using (EventWaitHandle handle = GetGlobalEventHandle(eventName + machineId))
                {
                    handle.Set();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShortcutFeatureMethods.SetEvent " + eventName + " : " + ex.Message);
            }
        }

        public bool ChecklnkFileExisted(string machineId, string linkType)
        {
            // The key is "<machineID>_<type>", for example "M1_RA". A missing key or a deleted
            // .lnk file both give false.
            string path = ConfigurationIniFile.GetInstance.Read(machineId + "_" + linkType, ShortcutSection);
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public void DesktopShortcutOperation(ContextMenuMachineOperation operation, RemoteHostModel host)
        {
            try
            {
                // Only the two file transfer operations give "FT". Every other operation,
                // including any that is not a shortcut operation, is treated as "RA".
                bool isFT = operation == ContextMenuMachineOperation.CreateFileTransferShortcut || operation == ContextMenuMachineOperation.DeleteFileTransferShortcut;
                string linkType = isFT ? "FT" : "RA";
                string key = host.MachineID + "_" + linkType;

                if (operation == ContextMenuMachineOperation.DeleteRemoteAccessShortcut || operation == ContextMenuMachineOperation.DeleteFileTransferShortcut)
                {
                    string oldPath = ConfigurationIniFile.GetInstance.Read(key, ShortcutSection);
                    // When the key is missing, the path is empty and File.Exists returns false, so
                    // only the ini key is removed.
                    if (File.Exists(oldPath))
                        File.Delete(oldPath);
                    ConfigurationIniFile.GetInstance.DeleteKey(key, ShortcutSection);
                    return;
                }

                string name = host.HostName + (isFT ? " - File Transfer" : string.Empty);
                // For example, a host named "PC:1" gives the file name "PC_1.lnk".
                foreach (char c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                // Two hosts with the same cleaned name share one path, so the later shortcut
                // overwrites the earlier one.
                string lnkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name + ".lnk");

                // The shortcut line has the layout that ProcessPreLoginDesktopHostsShortcutClick reads:
                // machineID|description||proxyTopic|type|profile|resourceSchedulerID.
                string line = string.Join("|", host.MachineID, host.HostName, string.Empty, host.UserName, linkType,
                    System.Security.Principal.WindowsIdentity.GetCurrent().Name, host.ResourceSchedulerUid ?? string.Empty);

                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(lnkPath);
                shortcut.TargetPath = Assembly.GetExecutingAssembly().Location;
                // The quotes keep the whole line as one argument, even when the host name has
                // spaces.
                shortcut.Arguments = "\"" + line + "\"";
                shortcut.Description = host.HostName;
                shortcut.Save();
                // The path is recorded only after Save succeeds. An exception skips this step and
                // is only logged.
                ConfigurationIniFile.GetInstance.Write(key, lnkPath, ShortcutSection);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DesktopShortcutOperation : " + ex.ToString());
            }
        }
    }
}
