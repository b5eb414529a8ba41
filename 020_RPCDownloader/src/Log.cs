/*
 * Appends timestamped lines to text log files in the folder held by App.dataPath and swallows
 * every error, so logging never throws to its caller. The exception overload writes the source and
 * message to one file. The string overload writes to a different file and first trims that file
 * when it grows past 1 MiB, keeping only its last 512 KiB.
 */
using System;
using System.IO;

namespace RPCDownloader
{
    public static class Log
    {
        public static void WriteErrorLog(Exception ex)
        {
            StreamWriter objSw = null;
            String dataPath = App.dataPath;
            try
            {               
                objSw = new StreamWriter(dataPath + "\\" + "RPCDownloaderLogFile.txt", true);
                // Any failure here, including a null exception Source, is swallowed by the empty
                // catch below, and nothing is written.
                objSw.WriteLine("" + DateTime.Now.ToString() + ": " + ex.Source.ToString().Trim() + "; " + ex.Message.ToString().Trim());
                objSw.Flush();
                objSw.Close();
            }
            catch
            {
            }
        }
        public static void WriteErrorLog(string sExceptionName)
        {
            try
            {
                StreamWriter objSw = null;

                try
                {
                    // The folder and file name are joined directly, so dataPath must end with a
                    // separator for the file to land inside that folder.
                    if (File.Exists(App.dataPath + "RPCPrinterDownloader.txt") == false)
                    {
                        objSw = new StreamWriter(App.dataPath + "RPCPrinterDownloader.txt");
                    }
                    else
                    {
                        try
                        {

                            using (FileStream fs = new FileStream(App.dataPath + "RPCPrinterDownloader.txt",
                              FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                // Trimming starts above 1048576 bytes; for example, a file of 1.2
                                // MiB is cut down to its final 524288 bytes before the new line is
                                // appended.
                                if (fs != null && fs.Length > 1048576)
                                {
                                    int lenToKeep = 1024 * 512;
                                    using (MemoryStream ms = new MemoryStream(lenToKeep))
                                    {

                                        // Copies the last 512 KiB into memory, truncates the file
                                        // to that length and writes the tail back at the start,
                                        // which drops the older entries.
                                        fs.Seek(-lenToKeep, SeekOrigin.End);
                                        byte[] arr = new byte[lenToKeep];
                                        fs.Read(arr, 0, lenToKeep);
                                        ms.Write(arr, 0, lenToKeep);
                                        ms.Position = 0;

                                        fs.SetLength(lenToKeep);
                                        fs.Position = 0;
                                        ms.CopyTo(fs);

                                    }

                                }
                            }
                        }
                        catch (Exception exc) { }
                        // The file is opened for appending whether or not trimming succeeded,
                        // because errors in the trim are swallowed above.
                        objSw = File.AppendText(App.dataPath + "RPCPrinterDownloader.txt");
                    }

                    objSw.WriteLine("Data Time: " + DateTime.Now + " --> " + sExceptionName);
                }
                catch (Exception ex) { }
                // The writer is closed outside the inner try, so it is released even if WriteLine
                // throws.
                if (objSw != null)
                    objSw.Close();
            }
            catch (Exception exx) { }
        }
    }

}
