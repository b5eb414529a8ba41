/*
 * Appends timestamped lines to ViewerHostKeyPopup.txt in the data folder. A lock serializes
 * writers, and every failure is swallowed so logging never throws into callers.
 */
using System;
using System.IO;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Appends the popup's log lines to ViewerHostKeyPopup.txt in the data folder (IniFile.DataFolder).
    /// </summary>
    public static class Log
    {
        static readonly object _lock = new object();
        static string logFile;

        public static void WriteLogFile(string message)
        {
            try
            {
                lock (_lock)
                {
                    if (logFile == null)
                    {
                        // The path is resolved once, on the first write, and then cached. Later
                        // changes to Path.INI are not seen.
                        logFile = Path.Combine(IniFile.DataFolder, "ViewerHostKeyPopup.txt");
                    }
                    if (logFile.Length > 0)
                    {
                        File.AppendAllText(logFile, DateTime.Now + " --> " + message + Environment.NewLine);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
