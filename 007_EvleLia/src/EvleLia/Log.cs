/*
 * Appends one timestamped line per call to a service log under the common application data folder,
 * in a subfolder named after the running assembly's folder. ProductInfo.SetupType picks the file
 * name, so it should be set before the first call. An existing log over 1 MiB is first cut down to
 * its last 512 KiB. Every exception is caught and dropped, so a failed write is lost without
 * notice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;

namespace EvleLia
{
    public class Log
    {
        /// <summary>
        /// Only forwards to WriteToFile, so both names end in the same write.
        /// </summary>
        public static void WriteLogFile(string logToBeWritten)
        {
            WriteToFile(logToBeWritten);
        }

        public static void WriteToFile(string Message)
        {
            string logPath = string.Empty;
            // Together with the next two lines, this cuts the assembly path at its last backslash
            // and keeps only the final folder segment, e.g. C:\Apps\Svc\svc.exe gives Svc.
            var Application_Drive = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
            var Application_Folder = Application_Drive.Substring(0, Application_Drive.LastIndexOf('\\') + 1).TrimEnd('\\');
            var Application_Folder_Name = Application_Folder.Substring(Application_Folder.LastIndexOf('\\') + 1);
            var UserDesktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string filepath = string.Empty;
            // Only Host chooses HostSL.txt. FullSuite and ViewerOnly, including the unassigned
            // default FullSuite, share ViewerServiceLog.txt.
            if (ProductInfo.SetupType == SetupTypeEnum.Host)
            {
                filepath = UserDesktop + "\\" + Application_Folder_Name + "\\" + "HostSL.txt";
            }
            else
            {
                filepath = UserDesktop + "\\" + Application_Folder_Name + "\\" + "ViewerServiceLog.txt";
            }
            try
            {
                StreamWriter str = null;

                try
                {
                    if (!File.Exists(filepath))
                    {
                        // This throws if the subfolder does not exist, and that exception is
                        // swallowed below.
                        str = new StreamWriter(filepath);
                    }
                    else
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                if (fs != null)
                                {
                                    int i = (1024 * 1024) / 2;
                                    // A 1,200,000-byte file is read from offset 675,712, and its
                                    // last 524,288 bytes become the whole file. A file of exactly
                                    // 1,048,576 bytes is not trimmed.
                                    if (fs.Length > (1024 * 1024))
                                    {
                                        // Create memory stream and copy half the size of log file from reverse
                                        using (MemoryStream mem = new MemoryStream(i))
                                        {
                                            fs.Seek(-i, SeekOrigin.End);

                                            byte[] bytes = new byte[i];
                                            fs.Read(bytes, 0, i);
                                            mem.Write(bytes, 0, i);
                                            mem.Position = 0;

                                            // The tail is buffered first because it overwrites the
                                            // start of the same file it was read from.
                                            fs.SetLength(i);
                                            fs.Position = 0;
                                            mem.CopyTo(fs);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }

                        // The file is opened here, after the trimming stream is disposed, so the
                        // append sees the shortened file.
                        str = File.AppendText(filepath);
                    }
                    //Write a line of text
                    str.WriteLine("Data Time: " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + Message);
                }
                catch (Exception)
                {
                }

                //Close the file
                if (str != null)
                {
                    str.Close();
                }
            }
            catch (Exception exc)
            {
            }
        }
    }
}
