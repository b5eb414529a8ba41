/*
 * Appends one timestamped line to a log file under App.dataPath. Before appending to an existing
 * file, it trims the file once it passes 1 MB, keeping only its last 512 KB. Every exception is
 * swallowed, so logging never throws to its callers.
 */
using System;
using System.IO;
using System.Windows;

namespace ObriTo
{
    public class RPCSuiteLog
    {
        public static void WriteLogFile(string logToBeWritten)
        {
            try
            {
                StreamWriter sw = null;
                
                try
                {
                    // A missing log is created by the StreamWriter; an existing one goes through
                    // the size check and is then opened for append.
                    if (!File.Exists(App.dataPath + "RPCSuite.log"))
                    {
                        sw = new StreamWriter(App.dataPath + "RPCSuite.log");
                    }
                    else
                    {
                        try
                        {
                            using (FileStream diskfilestream = new FileStream(App.dataPath + "RPCSuite.log", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                // Trim example: for a 1.5 MB file, the final 524288 bytes are
                                // copied into memory, the file is cut to 524288 bytes, and those
                                // bytes are written back from offset 0, so the newest entries
                                // survive.
                                if (diskfilestream != null && diskfilestream.Length > 1048576) // if greater than 1 MB
                                {
                                    const int chunk_size = 524288; // 512 KB
                                    using (MemoryStream memorystream = new MemoryStream(chunk_size))
                                    {
                                        diskfilestream.Seek(-chunk_size, SeekOrigin.End);
                                        byte[] chunk = new byte[chunk_size];
                                        diskfilestream.Read(chunk, 0, chunk_size);
                                        memorystream.Write(chunk, 0, chunk_size);
                                        memorystream.Position = 0;

                                        // The tail is buffered before SetLength because truncating
                                        // first would discard the very bytes being kept.
                                        diskfilestream.SetLength(chunk_size);
                                        diskfilestream.Position = 0;
                                        memorystream.CopyTo(diskfilestream);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // Any failure while trimming is ignored, and appending goes ahead
                        // regardless.
                        sw = File.AppendText(App.dataPath + "RPCSuite.log");
                    }
                    sw.WriteLine("Data Time: " + DateTime.Now + " --> " + logToBeWritten);
                }
                catch (Exception)
                {
                }
                // sw stays null if creating or opening the file failed. Closing it is what flushes
                // the written line to disk.
                if (sw != null)
                {
                    sw.Close();
                }
            }
            catch (Exception)
            {
                //do nothing..
            }
        }
    }

}
