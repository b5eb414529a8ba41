using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ObbeZa.FolderWatcher
{
    public delegate void DriveActionHandler(string driveName, string eventType, DriveType type, string triggeredFrom);

    /// <summary>
    /// Watches this computer's drives and reports each one that appears ("Added") or disappears
    /// ("Removed"), so transfers on a removed drive can be stopped.
    /// </summary>
    public class DriveMonitorService : IDisposable
    {
        private readonly Timer timer;
        private Dictionary<string, DriveType> known;

        public event DriveActionHandler DriveAction;

        public DriveMonitorService()
        {
            known = CurrentDrives();
            timer = new Timer(_ => Check(), null, 2000, 2000);
        }

        private static Dictionary<string, DriveType> CurrentDrives()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady).ToDictionary(d => d.Name, d => d.DriveType);
        }

        private void Check()
        {
            try
            {
                Dictionary<string, DriveType> now = CurrentDrives();
                foreach (var drive in now.Where(d => !known.ContainsKey(d.Key)))
                    DriveAction?.Invoke(drive.Key, "Added", drive.Value, "Local");
                foreach (var drive in known.Where(d => !now.ContainsKey(d.Key)))
                    DriveAction?.Invoke(drive.Key, "Removed", drive.Value, "Local");
                known = now;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DriveMonitorService : " + ex.Message);
            }
        }

        public void Dispose() => timer.Dispose();
    }
}
