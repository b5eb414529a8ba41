using System;
using System.IO;

namespace RPCDownloader
{
    /// <summary>
    /// Writes the downloader's log, dataPath + "RPCDownloaderLogFile.txt", which the error reports
    /// of the viewer and the suite read back. App sets dataPath from Path.INI.
    /// </summary>
    public static class Log
    {
        public static string dataPath = string.Empty;
        private const string LogFileName = "RPCDownloaderLogFile.txt";

        /// <summary>
        /// Appends one line and never throws. Past 1 MiB the file is first cut to its last 512 KiB.
        /// </summary>
        public static void WriteErrorLog(string sExceptionName)
        {
            try
            {
                string path = dataPath + LogFileName;
                if (File.Exists(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        if (fs.Length > 1048576)
                        {
                            byte[] tail = new byte[1024 * 512];
                            fs.Seek(-tail.Length, SeekOrigin.End);
                            fs.Read(tail, 0, tail.Length);
                            fs.SetLength(tail.Length);
                            fs.Position = 0;
                            fs.Write(tail, 0, tail.Length);
                        }
                    }
                }
                using (StreamWriter objSw = File.AppendText(path))
                {
                    objSw.WriteLine("Data Time: " + DateTime.Now + " --> " + sExceptionName);
                }
            }
            catch (Exception) { }
        }
    }
}
