using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace RPCPerformanceDownloader
{
    /// <summary>
    /// This class will be implemented to log the required information in the RPP logs
    /// </summary>
    public class LogWriter
    {
        public enum LOG_LEVEL
        {
            DEBUG,
            INFO,
            WARNING,
            ERROR
        }

        static string appDataPath;
        static string logFile;
        static int maxFileSize;
        static LOG_LEVEL LogLevel;

        /// <summary>
        /// This function will be called before calling any member method inorder to
        /// know the path of the log
        /// </summary>
        static LogWriter()
        {
            appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RemotePC Performance Host";
            logFile = Assembly.GetEntryAssembly().GetName().Name + ".log";
            maxFileSize = 1024 * 1024 * 2; // 2mb
            LogLevel = LOG_LEVEL.INFO;
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Debug"))
            {
                SetLogLevel(LOG_LEVEL.DEBUG);
                maxFileSize = 1024 * 1024 * 10; // 10mb
            }
        }

        public static void SetLogLevel(LOG_LEVEL level)
        {
            LogLevel = level;
        }

        /// <summary>
        /// This method will be called to log info type messages in RPP logs
        /// </summary>
        /// <param name="logMessage">message to be logged in the RPP logs.</param>
        public static void Info(string logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.INFO);
        }

        /// <summary>
        /// This method will be called to log debug type messages in RPP logs
        /// </summary>
        /// <param name="logMessage">message to be logged in the RPP logs.</param>
        public static void Debug(string logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.DEBUG);
        }

        /// <summary>
        /// This method will be called to log warning type messages in RPP logs
        /// </summary>
        /// <param name="logMessage">message to be logged in the RPP logs.</param>
        public static void Warning(string logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.WARNING);
        }

        /// <summary>
        /// This method will be called to log error type messages in RPP logs
        /// </summary>
        /// <param name="logMessage">message to be logged in the RPP logs.</param>
        public static void Error(string logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.ERROR);
        }

        /// <summary>
        /// This function will be called by the other functions to properly formate the messageto be logged
        /// </summary>
        /// <param name="logMessage">message to be logged in the RPP logs.</param>
        /// <param name="level">Log Level i.e, either Debug,Info,Warning,Error</param>
        private static void WriteLog(string logMessage, LOG_LEVEL level)
        {
            // Filter the log by LOG_LEVEL
            if (LogLevel <= level)
            {
                logMessage = levelToString(level) + ": " + logMessage;
                LogWrite(logMessage);
            }
        }

        /// <summary>
        ///  This function will be called by the WriteLog function to be write into the log file.
        /// </summary>
        /// <param name="logMessage">message to be logged in the RPP logs.</param>
        private static void LogWrite(string logMessage)
        {
            try
            {
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }

                // Check if Logs directory exists in programdata if not then create it
                string strLogPath = appDataPath + "\\Logs";
                if (!Directory.Exists(strLogPath))
                {
                    Directory.CreateDirectory(strLogPath);
                }

                string strLogFile = strLogPath + "\\" + logFile;
                FileInfo objFInfo = new FileInfo(strLogFile);
                if (objFInfo.Exists && objFInfo.Length >= maxFileSize)
                {
                    objFInfo.Delete();
                }
                using (StreamWriter txtWriter = File.AppendText(strLogFile))
                {
                    Log(logMessage, txtWriter);
                }
            }
            catch
            {
                // Ignore erros while logging 
            }
        }

        /// <summary>
        ///  This function contains switch case for the log_level enum and returns the string of the mentioned level.
        /// </summary>
        /// <param name="level">Log Level</param>
        /// <returns>log level in string</returns>
        private static string levelToString(LOG_LEVEL level)
        {
            switch (level)
            {
                case LOG_LEVEL.DEBUG:
                    return "DEBUG";
                case LOG_LEVEL.INFO:
                    return "INFOR";
                case LOG_LEVEL.WARNING:
                    return "WARNG";
                case LOG_LEVEL.ERROR:
                    return "ERROR";
                default:
                    return "";
            }
        }
        /// <summary>
        ///  This function will write the message into the Text Writer with formated Date time.
        /// </summary>
        /// <param name="logMessage"> message to be logged in the RPP logs.</param>
        /// <param name="txtWriter">Object of the text writer</param>
        private static void Log(string logMessage, TextWriter txtWriter)
        {
            try
            {
                txtWriter.WriteLine("{0} -> {1}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff", DateTimeFormatInfo.InvariantInfo), logMessage);
            }
            catch
            {
                // Ignore erros while logging 
            }
        }

        /// <summary>
        /// This function will be called from other classes if the directory path of the log is needed.
        /// </summary>
        /// <returns>returns the path of the logs directory</returns>
        public static string GetLogFolderPath()
        {
            return appDataPath + "\\Logs";
        }
    }
}
