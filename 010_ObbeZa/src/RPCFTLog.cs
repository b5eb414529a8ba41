using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ObbeZa
{
    /// <summary>
    /// The viewer's log: one line per call, with a time stamp, in App.FtViewerLogFileName + ".txt"
    /// under the data path of Path.INI (the temp folder when none is set).
    /// </summary>
    public static class RPCFTLog
    {
        static readonly object logLock = new object();

        public static void WriteLogFile(string message)
        {
            Write(message);
        }

        /// <summary>The same log, for the lines that the web-socket and UDP channels write.</summary>
        public static void WriteLogFileWSstring(string message)
        {
            Write("WS " + message);
        }

        static void Write(string message)
        {
            try
            {
                string path = LogFilePath();
                lock (logLock)
                {
                    File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + System.Threading.Thread.CurrentThread.ManagedThreadId + "] " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static string LogFilePath()
        {
            string folder = string.IsNullOrEmpty(App.dataPath) ? Path.GetTempPath() : Path.Combine(App.dataPath, ProductInfo.Name);
            Directory.CreateDirectory(folder);
            string name = string.IsNullOrEmpty(App.FtViewerLogFileName) ? ProductInfo.PrefixForGlobalEvents + "FTlogfile" : App.FtViewerLogFileName;
            return Path.Combine(folder, name + ".txt");
        }
    }
}
