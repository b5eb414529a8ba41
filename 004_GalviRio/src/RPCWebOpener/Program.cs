/*
 * Appends timestamped lines to the log file named by ProductInfo.LogFileName, and can widen that
 * file's access list. WriteErrorLog creates the file on first use. Otherwise it first trims a file
 * larger than 1 MiB to its last 512 KiB, then appends. Each line carries a 12-hour timestamp and
 * the current process id. Every exception is caught and dropped, so logging never throws to its
 * caller.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Input;
using System.Windows.Interop;
using WebSocketClient;
using WebSocketSharp;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using WebSocketState = System.Net.WebSockets.WebSocketState;
using Clipboard = System.Windows.Clipboard;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using System.Windows;
using System.Management;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using Timer = System.Timers.Timer;
using System.Web.Script.Serialization;
using RPCWebOpener;
using ZaldaRio.Properties;
using System.Windows.Markup;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Drawing.Imaging;

namespace RPCWebOpener
{
    public static class Log
    {
        /// <summary>
        /// Read once, when the class is first used, and written into every log line.
        /// </summary>
        static string ProccessID = Process.GetCurrentProcess().Id.ToString();
        public static void WriteErrorLog(string sExceptionName)
        {
            try
            {
                StreamWriter sw = null;

                try
                {
                    if (!File.Exists(ProductInfo.LogFileName))
                    {
                        sw = new StreamWriter(ProductInfo.LogFileName);
                    }
                    else
                    {
                        try
                        {
                            // ReadWrite sharing lets this open succeed while another handle to the
                            // log is open. Any failure in this block only skips the trim; the
                            // append below still runs.
                            using (FileStream fs = new FileStream(ProductInfo.LogFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                if ((fs != null) && (fs.Length > (1024 * 1024)))
                                {
                                    // This is a byte count, 512 KiB. For example, a 1.5 MiB file
                                    // has its last 524288 bytes copied to offset 0 and its length
                                    // cut to that, which drops the older entries.
                                    int lines = 512 * 1024;
                                    using (MemoryStream ms = new MemoryStream(lines))
                                    {
                                        fs.Seek(-lines, SeekOrigin.End);
                                        byte[] buffer = new byte[lines];
                                        int read = fs.Read(buffer, 0, lines);
                                        ms.Write(buffer, 0, read);
                                        fs.Seek(0, SeekOrigin.Begin);
                                        fs.Write(buffer, 0, read);
                                        fs.SetLength(read);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        sw = File.AppendText(ProductInfo.LogFileName);
                    }

                    
                    // The format gives month-day-year and 12-hour time with milliseconds and an
                    // AM/PM marker, followed by the process id in parentheses.
                    sw.WriteLine("Data Time: " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt")+ " ("+ProccessID+") --> " + sExceptionName);
                }
                catch (Exception)
                {
                }

                // sw stays null when creating or opening the writer threw, so only a writer that
                // was actually opened gets closed.
                if (sw != null)
                {
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds an Allow FullControl rule for the Everyone group to the log file's ACL. Returns
        /// true only when the file exists and the new ACL was written; a missing file or any
        /// exception gives false.
        /// </summary>
        public static bool GivePermissionToLogFile()
        {
            try
            {
                if (File.Exists(ProductInfo.LogFileName))
                {
                    // get file's current ACL
                    FileSecurity fs = File.GetAccessControl(ProductInfo.LogFileName);

                    // add new rule
                    fs.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));
                    File.SetAccessControl(ProductInfo.LogFileName, fs);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
