using System;
using System.IO;
using System.Reflection;

namespace GalviRio
{
    /// <summary>
    /// Appends time-stamped lines to the viewer's log (RPCSuite_&lt;user&gt;.log) and to its
    /// incremental-refresh log (RPCSuite_&lt;user&gt;_Inc.log), in the product's data folder, where
    /// the error report collects them. Past 1 MB a log keeps its last half.
    /// </summary>
    public class Log
    {
        static readonly object _lock = new object();

        /// <summary>Product data folder, ending in a separator; the start may point it elsewhere.</summary>
        public static string LogFolder = DefaultFolder();
        public static string LogFilePath => LogFolder + "RPCSuite_" + Environment.UserName + ".log";
        public static string IncLogFilePath => LogFolder + "RPCSuite_" + Environment.UserName + "_Inc.log";

        static string DefaultFolder()
        {
            string exeFolder = Path.GetFileName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), exeFolder) + Path.DirectorySeparatorChar;
        }

        public static void WriteLogFile(string logToBeWritten)
        {
            WriteToFile(LogFilePath, logToBeWritten);
        }

        public static void WriteIncLogFile(string logToBeWritten)
        {
            WriteToFile(IncLogFilePath, logToBeWritten);
        }

        static void WriteToFile(string filepath, string message)
        {
            // Logging problems never reach the caller.
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                    FileInfo info = new FileInfo(filepath);
                    if (info.Exists && info.Length > 1024 * 1024)
                    {
                        byte[] all = File.ReadAllBytes(filepath);
                        int keep = 1024 * 1024 / 2;
                        byte[] tail = new byte[keep];
                        Array.Copy(all, all.Length - keep, tail, 0, keep);
                        File.WriteAllBytes(filepath, tail);
                    }
                    File.AppendAllText(filepath, "Data Time: " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
