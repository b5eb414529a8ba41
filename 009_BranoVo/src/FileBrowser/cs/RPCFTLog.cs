using System;
using System.IO;
using BranoVo;

namespace FileBrowser.cs
{
    /// <summary>
    /// The host's logs: App.FtHostLogPath (BranoVologfile.txt or the mode's name) and the string
    /// channel log App.FtHostWSLogFileName in the data path. Failures are swallowed.
    /// </summary>
    public static class RPCFTLog
    {
        private static readonly object logLock = new object();

        public static void WriteLogFile(string logToBeWritten)
        {
            Write(string.IsNullOrEmpty(App.FtHostLogPath) ? LogPath("BranoVologfile") : App.FtHostLogPath, logToBeWritten);
        }

        public static void WriteLogFileWSstring(string logToBeWritten)
        {
            Write(LogPath(string.IsNullOrEmpty(App.FtHostWSLogFileName) ? "BranoVoWSlogfile" : App.FtHostWSLogFileName), logToBeWritten);
        }

        private static string LogPath(string name)
        {
            string folder = string.IsNullOrEmpty(App.dataPath) ? AppDomain.CurrentDomain.BaseDirectory : App.dataPath;
            return Path.Combine(folder, name + ".txt");
        }

        private static void Write(string path, string logToBeWritten)
        {
            try
            {
                lock (logLock)
                {
                    File.AppendAllText(path, "Data Time: " + DateTime.Now + " --> " + logToBeWritten + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public static class RPCConstants
    {
        /// <summary>
        /// Extensions of files that are already compressed, each followed by "|"; they are sent
        /// without compression. The list is the one the viewer uses too.
        /// </summary>
        public const string EXCLUDE_EXTN = RPCViewerDnDUtility.CommonClasses.RPCConstants.EXCLUDE_EXTN;
    }
}
