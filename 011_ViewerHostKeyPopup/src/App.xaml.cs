/*
 * Startup picks the product type from the executable's name, fixes the data folder path, parses
 * the command line into these static fields and opens MainWindow, which reads them. With no
 * arguments the process logs and shuts down without showing a window. The order matters: the
 * product type decides every later web address, and the fields must be filled before the window is
 * created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Reads the command line (see CommandLine) into the members MainWindow reads, sets the data path and opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// These are command names compared with cmdvalue. CommandLine.SetValue also uses the
        /// session logger names to choose which session-info field receives the second argument.
        /// </summary>
        public const string MACHINE_RESTART = "restart";
        public const string MACHINE_RESTART_SAFE_MODE = "restart_safemode";
        public const string SESSION_LOGGER = "session_logger";
        public const string END_SESSION_LOGGER = "end_session_logger";
        public const string HD_SESSION_LOGGER = "hd_session_logger";
        public const string HD_SESSIONEND_LOGGER = "hd_sessionend_logger";
        public const string OTA_SESSION_LOGGER = "ota_session_logger";
        public const string OTA_SESSIONEND_LOGGER = "ota_sessionend_logger";

        public static string cmdvalue = string.Empty;
        public static string HostDesc = string.Empty;
        public static string user = string.Empty;
        public static string hostMacID = string.Empty;
        public static string MacIdForPerformanceCodec = string.Empty;
        public static string log_proxy_topic = string.Empty;
        public static string strUnattendedSessionStartInfo = string.Empty;
        public static string strHelpdeskSessionStartInfo = string.Empty;
        public static string strAttendedSessionStartInfo = string.Empty;
        public static string strSessionEndInfo = string.Empty;
        public static string dataPath = string.Empty;
        public static string Version = string.Empty;
        /// <summary>
        /// Startup sets the other four flags from CommandLine but never assigns bWLAllowed, so here
        /// it keeps its default of false.
        /// </summary>
        public static bool bInstant, bAlwaysOn, bLaunchForWeb, bWriteInJson, bWLAllowed;

        /// <summary>
        /// Keys with control characters, non-ASCII characters or '|' come back as Base64 of their
        /// UTF-8 bytes. Any other key comes back unchanged.
        /// </summary>
        public static string ConvertToBase64ForPK(string HostKey)
        {
            return CryptLib.ConvertToBase64ForPK(HostKey);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The test ignores case, so "rd…" and "RD…" both match. Any other executable name
            // keeps the default product type. This must run before anything calls APIURLS.GetUrl
            // or ProductInfo.Name.
            if (Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).StartsWith("RD", StringComparison.OrdinalIgnoreCase))
            {
                ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
            }
            dataPath = IniFile.DataFolder;
            // Adds the trailing separator so later code can append a file name directly: "C:\Data"
            // becomes "C:\Data\". A value that already ends in '\' or '/' is left as it is.
            if (dataPath.Length > 0 && !dataPath.EndsWith("\\") && !dataPath.EndsWith("/"))
            {
                dataPath += Path.DirectorySeparatorChar;
            }
            // This log line still works because Log resolves the data folder on its own, not
            // through dataPath.
            if (e.Args.Length == 0)
            {
                Log.WriteLogFile("No args received so, closing exe");
                Shutdown();
                return;
            }

            // The first argument is the command. A bare second argument is either the host
            // description or, for a session logger command, its session JSON.
            CommandLine args = CommandLine.Parse(e.Args);
            cmdvalue = args.cmdvalue;
            HostDesc = args.HostDesc;
            user = args.user;
            hostMacID = args.hostMacID;
            MacIdForPerformanceCodec = args.MacIdForPerformanceCodec;
            log_proxy_topic = args.log_proxy_topic;
            strUnattendedSessionStartInfo = args.strUnattendedSessionStartInfo;
            strHelpdeskSessionStartInfo = args.strHelpdeskSessionStartInfo;
            strAttendedSessionStartInfo = args.strAttendedSessionStartInfo;
            strSessionEndInfo = args.strSessionEndInfo;
            bInstant = args.bInstant;
            bAlwaysOn = args.bAlwaysOn;
            bLaunchForWeb = args.bLaunchForWeb;
            bWriteInJson = args.bWriteInJson;
            Log.WriteLogFile("Launched with command [" + cmdvalue + "]");

            // The window is created only after every field above is set, because it reads them.
            new MainWindow().Show();
        }
    }
}
