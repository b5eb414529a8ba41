using System;
using System.IO;

namespace ChatAppWpf
{
    /// <summary>
    /// Appends the chat's log lines to ChatAppWpf.log in the user's local application data folder.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        public static void WriteLogFile(string message)
        {
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ChatAppWpf.log"),
                        DateTime.Now + " --> " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
