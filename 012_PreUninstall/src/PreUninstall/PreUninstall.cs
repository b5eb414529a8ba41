/*
 * Appends timestamped lines to the log file named by the shared static LogPath, which callers set
 * before logging. WriteLogFile creates the file if it is absent. When the file is over 1 MiB, it
 * first cuts the file down to its last 512 KiB and then appends. Every exception is swallowed, so
 * logging never throws to the caller and a failed write leaves no trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace PreUninstall
{
    public class PreUninstall
    {
        /// <summary>
        /// Shared by every caller in the process. If it is still empty, WriteLogFile fails inside
        /// its try blocks and writes nothing.
        /// </summary>
        public static string LogPath = string.Empty;
        public static void WriteLogFile(string logToBeWritten)
        {
            try
            {
                StreamWriter log = null;
                try
                {
                    if (!File.Exists(PreUninstall.LogPath))
                    {
                        log = new StreamWriter(PreUninstall.LogPath);
                    }
                    else
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(PreUninstall.LogPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                // Example: a 1,200,000-byte file seeks to byte 675,712, reads the
                                // last 524,288 bytes, truncates the file to 524,288 bytes and
                                // writes that tail back at position 0. The newest half MiB is
                                // kept, older lines are dropped, and the first kept line may start
                                // mid-line.
                                if (fs != null && fs.Length > 1048576)
                                {
                                    Int32 size = 524288;

                                    using (MemoryStream mem = new MemoryStream(size))
                                    {
                                        fs.Seek(-size, SeekOrigin.End);

                                        byte[] tempData = new byte[size];
                                        fs.Read(tempData, 0, size);
                                        mem.Write(tempData, 0, size);
                                        mem.Position = 0;

                                        fs.SetLength(size);
                                        fs.Position = 0;

                                        mem.CopyTo(fs);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Opened only after the trimming stream has been disposed, and appends
                        // after whatever the trim left.
                        log = File.AppendText(PreUninstall.LogPath);
                    }

                    log.WriteLine("Data Time: " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + logToBeWritten); log.Flush();
                }
                catch (Exception)
                {
                }
                if (log != null) log.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Older variant: it skips writing when LogPath is empty, never trims the file, and uses
        /// the culture's default DateTime format.
        /// </summary>
        public static void WriteLogFile_old(string sExceptionName)
        {
            StreamWriter log = null;
            try
            {
                if (!(string.IsNullOrEmpty(LogPath)))
                {
                    if (!File.Exists(LogPath))
                        log = new StreamWriter(LogPath);
                    else
                        log = File.AppendText(LogPath);
                    log.WriteLine("Data Time: " + DateTime.Now.ToString() + " --> " + sExceptionName); log.Flush();
                }
            }
            catch (Exception)
            {
            }
            if (log != null) log.Close();

        }
    }
}
