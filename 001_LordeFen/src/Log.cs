using System;
using System.IO;

namespace LordeFen
{
    /// <summary>
    /// Appends time-stamped lines to LordeFen.txt in the data folder that Path.INI names (dataPath
    /// ends with a separator), and starts the file again once it passes 1 MB.
    /// </summary>
    public static class Log
    {
        public static string dataPath = string.Empty;

        public static void WriteErrorLog(string sExceptionName)
        {
            try
            {
                string logFile = dataPath + "LordeFen.txt";
                if (File.Exists(logFile) && new FileInfo(logFile).Length > 1048576)
                    File.Delete(logFile);
                File.AppendAllText(logFile, DateTime.Now.ToString() + ": " + sExceptionName + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
