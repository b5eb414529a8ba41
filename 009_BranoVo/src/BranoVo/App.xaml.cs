/*
 * Starts a file-transfer host process and holds its process-wide state as static fields on the WPF
 * application class. OnStartup picks log file names and a product label from the executable name,
 * then reads settings INI files and fills the connection fields by decoding the command-line
 * arguments, or for zero or one argument a command line stored in the settings file. The path with
 * eight or more arguments also ends any running copy that has the same viewer and host identity,
 * installs exception logging, and takes a global named mutex so only one such host runs. Other
 * code reads the static fields and dictionaries, which are keyed by connection index, and calls
 * the zip cleanup and end-time helpers on disconnect.
 */
namespace BranoVo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using System.Management;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    using FileBrowser.cs;

    public partial class App : Application
    {
        /// <summary>
        /// Product-type and suite-mask values for the OSVERSIONINFOEX fields; GetOSName tests
        /// wProductType against the literal 3, which equals VER_NT_SERVER.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        private const int VER_SUITE_SMALLBUSINESS = 1;
        private const int VER_SUITE_ENTERPRISE = 2;
        private const int VER_SUITE_TERMINAL = 16;
        private const int VER_SUITE_DATACENTER = 128;
        private const int VER_SUITE_SINGLEUSERTS = 256;
        private const int VER_SUITE_PERSONAL = 512;
        private const int VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Sequential layout so the fields marshal in the order GetVersionEx fills them; the order
        /// and sizes must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must hold the marshalled size of the struct before the call, which GetOSName sets
            /// with Marshal.SizeOf.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// A fixed 128-character inline buffer in the struct rather than a pointer, so the
            /// marshalled size includes it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// Compared with 3 in GetOSName to tell the server editions from the workstation
            /// editions that share a version number.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Fills the struct passed by reference; the bool result is not checked by GetOSName, which
        /// then reads only wProductType.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Count of command-line arguments; OnStartup uses it to pick which argument layout to
        /// decode.
        /// </summary>
        public static int NoOfArguements = 0;
        public static string IP = string.Empty;
        /// <summary>
        /// Transfer port after decoding; OnStartup adds 33 to it unless it is zero or the
        /// connection type is 3.
        /// </summary>
        public static int port = 0;
        public static bool IsServer = false;
        /// <summary>
        /// Connection mode decoded from the fourth argument or token; OnStartup maps unknown values
        /// to a default and logs each known value by name.
        /// </summary>
        public static int connType = 0;
        public static string username = string.Empty;
        public static string hostdesc = string.Empty;
        public static String connFromMacIdOrHostdesc = string.Empty;
        /// <summary>
        /// Host key after AesHostKeyDecrypt; empty when decryption fails.
        /// </summary>
        public static string hostkey = string.Empty;
        /// <summary>
        /// Filled only with the raw ninth argument when there are more than nine arguments.
        /// </summary>
        public static string unicode = String.Empty;

        public static string althostkey = string.Empty;
        /// <summary>
        /// Raw tenth argument; part of both the mutex name and the duplicate-process identity.
        /// </summary>
        public static string viewerMacId = string.Empty;
        /// <summary>
        /// Proxy topic and token are read from the settings INI, from a section chosen by the
        /// service type.
        /// </summary>
        public static string proxyTopic = string.Empty;
        public static string token = string.Empty;
        /// <summary>
        /// Relay host from the arguments; OnStartup assigns a fixed host when none is given on the
        /// eight-or-more path.
        /// </summary>
        public static string bestProxy = String.Empty;

        /// <summary>
        /// Folder read from Path.INI; the host log file lives in it.
        /// </summary>
        public static string dataPath = string.Empty;
        /// <summary>
        /// Cleared only when the second flag argument is 2 and the mode is 1 or 2.
        /// </summary>
        public static bool CheckForInsufficientSpace = true;
        public static bool isDragAndDrop = false;
        public static string DragAndDropPaths = string.Empty;
       
        public static string HostMacID = string.Empty;
        public static string ValueshownOnUI = string.Empty;
        public static string hostOSUser = string.Empty;
        public static string hostOSPass = string.Empty;
        public static string ViewerIndex = string.Empty;
        /// <summary>
        /// Per-connection flags keyed by connection index; every dictionary here is static and
        /// shared by all threads of the process.
        /// </summary>
        public static Dictionary<int, bool> V2HPartialTransferFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VPartialTransferFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> abortFTDic = new Dictionary<int, bool>();
        /// <summary>
        /// Read through GetstopFT; DeleteZipFileIfExists raises the entry for 100 ms before
        /// deleting a zip.
        /// </summary>
        public static Dictionary<int, bool> stopFTDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HStopFTDic = new Dictionary<int, bool>();

        public static bool ISViewerMAC = false;
        public static bool IsPrintingCompleted = false;
        /// <summary>
        /// Set from the debugftlog key; OnStartup writes the extra OS log lines only when it is
        /// true.
        /// </summary>
        public static bool TestingLogEnable = false;
        public static bool CreateMultipleLogEnable = false;

        public static bool bCopyPaste = false;

        public static bool bFipsAlgorithm = false;

        /// <summary>
        /// Label chosen from the executable name in OnStartup; it also picks the mutex name prefix.
        /// </summary>
        public static string Productname = String.Empty;

        public static int m_iFTViewerVersion = 0;
        public static bool m_iFTisSuiteLaunch = false;

        public static Dictionary<int, bool> IsUdpConnectionDic = new Dictionary<int, bool>();

        /// <summary>
        /// The launch arguments joined with single spaces, as written to the log.
        /// </summary>
        public static string FtLaunchCmd = String.Empty;

        //fileaccess
        public static bool bIsFileAccess = false;
        public static int fileaccessprotocol = 0;
        public static int fileaccessviewerostype = 0;
        /// <summary>
        /// Despite the name, OnStartup stores the current process id here for every launch on the
        /// eight-or-more path.
        /// </summary>
        public static int fileaccessprocessid = 0;

        public static Dictionary<int, bool> bAbortSearchDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> bAbortListingDic = new Dictionary<int, bool>();
        public static Dictionary<int, string> currenttransferzipfileDic = new Dictionary<int, string>();
        /// <summary>
        /// Zip objects per connection; DisposeCreateZipFolderObj disposes and removes them.
        /// </summary>
        public static Dictionary<int, CreateZipFile> CreateZipFileObjDic = new Dictionary<int, CreateZipFile>();

        //for api post 
        public static string ViewerSessionId = string.Empty;
        /// <summary>
        /// Guards CallEndTimeFileAccessAPI so the end-time request is posted at most once per
        /// process.
        /// </summary>
        public static bool bCalledEndTimeAPI = false;

        //Log file path
        public static string FtHostLogPath = string.Empty;
        public static string FtHostLogFileName = string.Empty;
        public static string FtHostWSLogFileName = string.Empty;

        /// <summary>
        /// Text decoded from Base64 settings values as ASCII near the end of OnStartup.
        /// </summary>
        public static string LanDataIV = string.Empty;
        public static string LanDatayek = string.Empty;
        //add to jump commands new flow
        public static ModuleType HostModule = ModuleType.FileTransfer;

        /// <summary>
        /// Returns true only when the index has an entry and that entry is true; an absent index
        /// counts as not stopped.
        /// </summary>
        public static bool GetstopFT(int index)
        {
            if (stopFTDic.ContainsKey(index))
            {
                if (stopFTDic[index])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the running Windows version to a display name, using Environment.OSVersion for
        /// platform and version numbers and GetVersionEx only for the product type. Versions not
        /// listed, such as NT 6.4 or a platform other than the two handled, give "UNKNOWN".
        /// </summary>
        public static string GetOSName()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;

            // GetVersionEx needs the struct size in its first field; the try below logs nothing,
            // so on failure wProductType stays 0 and the workstation names are chosen.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {
            }
            string osName = "UNKNOWN";

            switch (os.Platform)
            {
                case PlatformID.Win32Windows:

                    // On the Win32Windows platform the minor version alone tells the release
                    // apart: 0, 10 and 90.
                    switch (os.Version.Minor)
                    {
                        case 0:
                            osName = "Windows 95";
                            break;

                        case 10:
                            if (os.Version.Revision.ToString() == "2222A")
                                osName = "Windows 98 Second Edition";
                            else
                                osName = "Windows 98";
                            break;

                        case 90:
                            osName = "Windows Me";
                            break;
                    }
                    break;

                case PlatformID.Win32NT:
                    switch (os.Version.Major)
                    {

                        case 3:
                            osName = "Windows NT 3.51";
                            break;

                        case 4:
                            osName = "Windows NT 4.0";
                            break;

                        // Major 5 covers three releases; minor 2 is shared by a server and a
                        // workstation edition, so wProductType decides.
                        case 5:
                            switch (os.Version.Minor)
                            {
                                case 0:
                                    osName = "Windows 2000";
                                    break;

                                case 1:
                                    osName = "Windows XP";
                                    break;

                                case 2:

                                    try
                                    {
                                        // A wProductType of 3 means a server build; for example
                                        // 5.2 with type 3 gives the server name, and type 1 gives
                                        // the workstation name.
                                        if (osVersionInfo.wProductType == 3)
                                            osName = "Windows Server 2003";
                                        else
                                            osName = "Windows XP";
                                    }
                                    catch (Exception ex)
                                    {
                                        osName = "Windows XP";
                                    }
                                    break;
                            }
                            break;

                        // Major 6 minors 0 to 3 each pair a workstation name with a server name,
                        // again told apart by wProductType.
                        case 6:
                            switch (os.Version.Minor)
                            {

                                case 0:

                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            osName = "Windows Server 2008";
                                        else
                                            osName = "Windows Vista";
                                    }
                                    catch (Exception ex)
                                    {
                                        osName = "Windows Vista";
                                    }

                                    break;

                                case 1:

                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            osName = "Windows Server 2008 R2";
                                        else
                                            osName = "Windows 7";
                                    }
                                    catch (Exception ex)
                                    {
                                        osName = "Windows 7";
                                    }
                                    break;

                                case 2:

                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            osName = "Windows Server 2012";
                                        else
                                            osName = "Windows 8";
                                    }
                                    catch (Exception ex)
                                    {
                                        osName = "Windows 8";
                                    }
                                    break;

                                case 3:

                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                            osName = "Windows Server 2012 R2";
                                        else
                                            osName = "Windows 8.1";
                                    }
                                    catch (Exception ex)
                                    {
                                        osName = "Windows 8.1";
                                    }
                                    break;
                            }
                            break;

                        // Every build with major version 10 gets one name, with no server check.
                        case 10:
                            osName = "Windows 10";
                            break;
                    }
                    break;
            }
            return osName;
        }

        //Login Info decryption AES256
        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            Encoding ascii = Encoding.ASCII;
            Encoding unicode = Encoding.Unicode;

            // Encode Unicode string to an array of bytes
            byte[] unicodeBytes = unicode.GetBytes(encryptedHostkey);

            // Conversion from one character set to another
            // Perform the conversion from one encoding to the other
            byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);

            // Convert the new byte arrays into a char array and then into a string.
            // If all Unicode characters are 0-127 then we would not need all this special conversion code.
            
            char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];

            ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);
            encryptedHostkey = new string(asciiChars);

            string decrStringToString = string.Empty;
            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    //bytes of encrypted text
                    byte[] encryptedtext = Convert.FromBase64String(encryptedHostkey);

                    // placeholder: the real 32-byte key goes here
                    byte[] keyForAESDecryption = new byte[32];

                    // placeholder: the real 16-byte IV goes here
                    byte[] iVForAESDecryption = new byte[16];

                    byte[] arrayHavingOriginalVal;
                    // Default AES settings apply here: CBC mode with PKCS7 padding, so a wrong key
                    // or corrupt data usually fails on padding and lands in the catch.
                    using (var aes = new AesCryptoServiceProvider())
                    {
                        ICryptoTransform decryptor = aes.CreateDecryptor(keyForAESDecryption, iVForAESDecryption);
                        using (var memStream = new System.IO.MemoryStream(encryptedtext))
                        using (var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                        {
                            // The plaintext is never longer than the ciphertext, so a buffer of
                            // the ciphertext length is enough; unused tail bytes stay 0 and are
                            // trimmed later.
                            byte[] originalTextByteArray = new byte[encryptedtext.Length];
                            // One Read call fills the buffer; its return count is not used, which
                            // is why the trailing zeros are trimmed by TrimEnd below.
                            cryptoStream.Read(originalTextByteArray, 0, originalTextByteArray.Length);
                            arrayHavingOriginalVal = originalTextByteArray.ToArray();
                        }
                    }
                    // Bytes are read as ASCII and the zero padding from the oversized buffer is
                    // cut off, so 24 plaintext bytes in a 32-byte buffer yield 24 characters.
                    decrStringToString = System.Text.Encoding.ASCII.GetString(arrayHavingOriginalVal, 0, arrayHavingOriginalVal.Length).TrimEnd('\0');
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }
            return decrStringToString;
        }

        /// <summary>
        /// Despite its name this only Base64-decodes encPwd and reads the bytes as UTF-8 into
        /// decPwd; for example "MQ==" gives "1". Invalid Base64 throws FormatException to the
        /// caller, and a null input throws too.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] b = System.Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// Logs an exception raised on the UI dispatcher and marks it handled, so the application
        /// keeps running instead of closing.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                RPCFTLog.WriteLogFile("Application_DispatcherUnhandledException [" + e.Exception.ToString() + "]");
                e.Handled = true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Application_DispatcherUnhandledException [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Subscribes logging handlers for exceptions from the app domain, from unobserved tasks
        /// and from the dispatcher. OnStartup runs it on a separate STA thread; a failure while
        /// subscribing is logged.
        /// </summary>
        private void SetupUnhandledExceptionHandling()
        {
            try
            {
                // The exception object is cast with as, so a thrown non-Exception object arrives
                // as null.
                AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                 ShowUnhandledException(args.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException", false);
                TaskScheduler.UnobservedTaskException += (sender, args) =>
                ShowUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException", false);
                Dispatcher.UnhandledException += (sender, args) =>
                {
                    // With a debugger attached the dispatcher exception is left unhandled so the
                    // debugger can break on it; otherwise it is marked handled and logged.
                    if (!Debugger.IsAttached)
                    {
                        args.Handled = true;
                        ShowUnhandledException(args.Exception, "Dispatcher.UnhandledException", true);
                    }
                };

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("SetupUnhandledExceptionHandling  [" + ex.ToString() + "]");


            }
        }

        /// <summary>
        /// Writes only the exception text to the host log; the type label and prompt flag do not
        /// change what it does.
        /// </summary>
        private void ShowUnhandledException(Exception e, string unhandledExceptionType, bool promptUserForShutdown)
        {
            RPCFTLog.WriteLogFile("Application Unhandled exception  [" + e.ToString() + "]");
        }


        /// <summary>
        /// Reads settings and decodes the launch arguments into the static fields, picking one of
        /// three layouts by argument count: zero or one argument reads a stored command line on
        /// Windows XP, exactly four gives IP, port, role and mode, and eight or more give the full
        /// set. Only the eight-or-more path goes on to choose the proxy settings and module, end
        /// duplicate hosts, install exception logging and take the single-instance mutex.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Log File Creation

            Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            String curModule = Process.GetCurrentProcess().MainModule.FileName;
            // This is the text after the last backslash of the full path, for example
            // "branovo.exe".
            String CurModulename = curModule.Substring(curModule.LastIndexOf('\\') + 1);

            // Log names come from the executable name and the fourth argument, so they must be
            // chosen before the first log write.
            FtHostLogFileName = GetLogFileName(CurModulename, e.Args);
            FtHostWSLogFileName = GetWSLogFileName(CurModulename, e.Args);

            // The executable name, compared in lower case, sets the product label; the file-access
            // executable also turns on bIsFileAccess. Any other name leaves Productname empty.
            if (CurModulename.ToLower() == "rpchelpdeskfthost.exe")
            {
                Productname = "Helpdesk";
            }
            else if (CurModulename.ToLower() == "branovo.exe")
            {
                Productname = "RPC";
            }
            else if (CurModulename.ToLower() == "rpcotafthost.exe")
            {
                Productname = "RPCOTA";
            }
            else if (CurModulename.ToLower() == "rpcfileaccesshost.exe")
            {
                Productname = "RPC";
                bIsFileAccess = true;
            }

            NoOfArguements = e.Args.Length;


            IniFile ObjIni = new IniFile("Path.INI");
            dataPath = ObjIni.Read("path", "Path");
            // Adds the path separator only when dataPath lacks one, so a folder given as "C:\Data"
            // or "C:\Data\" gives the same log path.
            if (dataPath.EndsWith(@"\"))
                FtHostLogPath =  dataPath + FtHostLogFileName + ".txt";
            else
                FtHostLogPath =  dataPath + @"\" + FtHostLogFileName + ".txt";

            // ObjIni is reused for the settings file from here on, including the XPCmdline and
            // proxy lookups below.
            ObjIni = new IniFile("RPCSettings.ini");
            if (ObjIni.Read("debugftlog", "General Settings") == "1") TestingLogEnable = true;

            if (ObjIni.Read("createdebugftlog", "General Settings") == "1") CreateMultipleLogEnable = true;


            RPCFTLog.WriteLogFile("NOA : " + NoOfArguements.ToString());
            string NoOfArg = "Host Command Line Para : ";
            try
            {
                // Joins every argument with a single space; the first argument is taken as-is so
                // there is no leading space.
                for (int iCount = 0; iCount < NoOfArguements; iCount++)
                {
                    if (string.IsNullOrEmpty(FtLaunchCmd))
                        FtLaunchCmd = e.Args[iCount].ToString();
                    else
                        FtLaunchCmd = FtLaunchCmd + " " + e.Args[iCount].ToString();
                }
                NoOfArg = NoOfArg + FtLaunchCmd;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ Commdpara : " + ex.ToString());
            }

            RPCFTLog.WriteLogFile(NoOfArg);

            // With zero or one argument the connection data is taken from a stored command line,
            // and only when the OS name is exactly "Windows XP".
            if (NoOfArguements == 0 || NoOfArguements == 1)
            {
                if (TestingLogEnable) RPCFTLog.WriteLogFile("OS: " + GetOSName().Trim());

                if (GetOSName().Trim() == "Windows XP")
                {
                    if (TestingLogEnable) RPCFTLog.WriteLogFile("XP");
                    // The stored command line is read and at once overwritten with a space, so it
                    // is used for one launch only.
                    String xpCmdline = ObjIni.Read("Cmd", "XPCmdline");
                    ObjIni.Write("Cmd", " ", "XPCmdline");
                    string[] strarray = xpCmdline.Split(' ');
                    // Token 0 is skipped; tokens 1 to 8 hold IP, port, role, mode, user name, host
                    // id, description and host key, and token 9 is an optional relay host.
                    if (strarray.Length >= 9)
                    {
         //Decrypt IP               
                            DecryptPasswords(strarray[1].ToString(), ref IP);
         //FT Port                  
                            String temp = string.Empty;
                            DecryptPasswords(strarray[2].ToString(), ref temp);
                            // int.Parse throws on a decoded port that is not a number, and nothing
                            // here catches it.
                            port = int.Parse(temp);
         //Conn Type:::Server/Client (1 / 0)
                            String Conn = string.Empty;
                            DecryptPasswords(strarray[3].ToString(), ref Conn);
                            if (int.Parse(Conn) == 1)
                            {
                                IsServer = true;
                            }
                            else
                            {
                                IsServer = false;
                            }
         //Viewer Connection Type                        
                            String Viewerconn = string.Empty;
                            DecryptPasswords(strarray[4].ToString(), ref Viewerconn);
                            // Modes 1, 2, 3 and 5 are kept and any other value becomes 0.
                            if (int.Parse(Viewerconn) == 1)
                            {
                                connType = 1;
                            }
                            else if (int.Parse(Viewerconn) == 2)
                            {
                                connType = 2;
                            }
                            else if (int.Parse(Viewerconn) == 3)
                            {
                                connType = 3;
                            }
                            else if (int.Parse(Viewerconn) == 5)
                            {
                                connType = 5;
                            }
                            else
                            {
                                connType = 0;
                            }

                            // The port is moved up by 33 unless it is zero or the mode is 3; for
                            // example port 5000 with mode 1 becomes 5033.
                            if (port != 0 && connType != 3)
                            {
                                port = port + 33;
                            }

         //UserName            
                            DecryptPasswords(strarray[5].ToString(), ref username);
         //HostMac ID            
                            DecryptPasswords(strarray[6].ToString(), ref HostMacID);
         //HostDescription            
                            DecryptPasswords(strarray[7].ToString(), ref hostdesc);
         //HostKey 
                            hostkey = AesHostKeyDecrypt(strarray[8].ToString());

         //bestProxy            
                            if (strarray.Length > 9)
                            {
                                DecryptPasswords(strarray[9].ToString(), ref bestProxy);
                            }
                            // Service type 2 reads the proxy topic and token from the section
                            // named by RegSettings Username, 1 reads them from "RegSettings
                            // Instant", and 3 decides by the user name.
                            String Servicetype = ObjIni.Read("ServiceType", "General Settings");
                            if (Servicetype.Trim() == "2")
                            {
                                proxyTopic = ObjIni.Read("HostPT", ObjIni.Read("Username", "RegSettings"));
                                token = ObjIni.Read("HostAT", ObjIni.Read("Username", "RegSettings"));
                            }
                            else if (Servicetype.Trim() == "1")
                            {
                                proxyTopic = ObjIni.Read("HostPT", "RegSettings Instant");
                                token = ObjIni.Read("HostAT", "RegSettings Instant");
                            }
                            else if (Servicetype.Trim() == "3")
                            {
                                try
                                {
                                    // Only the parse matters: a numeric user name such as "12345"
                                    // picks the instant section, and anything else throws and
                                    // falls to the registered-user section.
                                    Int64 unum = Convert.ToInt64(username);
                                    proxyTopic = ObjIni.Read("HostPT", "RegSettings Instant");
                                    token = ObjIni.Read("HostAT", "RegSettings Instant");
                                }
                                catch (Exception ex)
                                {
                                    proxyTopic = ObjIni.Read("HostPT", ObjIni.Read("Username", "RegSettings"));
                                    token = ObjIni.Read("HostAT", ObjIni.Read("Username", "RegSettings"));
                                }
                            }
                            if (proxyTopic == string.Empty)
                            {
                                RPCFTLog.WriteLogFile("Proxy topic not found");
                            }
                        }
                }
            }
            // Four arguments carry IP, port, role and mode, each Base64-encoded, with no identity
            // or host key.
            if (NoOfArguements == 4)
            {
                    // Decrypt IP

                DecryptPasswords(e.Args[0].ToString(), ref IP);

                    //Decrypt Port              

                string temp1 = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref temp1);
                port = int.Parse(temp1);


                    //IsServer 

                string temp2 = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref temp2);


                // A decoded role of 1 makes this a server; every other number makes it a client,
                // and a non-number throws.
                if (int.Parse(temp2) == 1)
                {
                    IsServer = true;

                }
                else
                {
                    IsServer = false;

                }

                //Mode  
                         
                            string temp4 = string.Empty;
                            DecryptPasswords(e.Args[3].ToString(), ref temp4);
                            // Modes 0 to 3 are kept and any other value becomes 9; the later
                            // mapping of 9 to 3 and the module choice live only in the
                            // eight-or-more branch.
                            if (int.Parse(temp4) == 1)
                            {
                                connType = 1;
                            }
                            else if (int.Parse(temp4) == 2)
                            {
                                connType = 2;
                            }
                            else if (int.Parse(temp4) == 3)
                            {
                                connType = 3;
                            }
                            else if (int.Parse(temp4) == 0)
                            {
                                connType = 0;
                            }
                            else
                            {
                                connType = 9;
                            }


                    if (port != 0 && connType != 3)
                    {
                        port = port + 33;
                    }
             }             
            else if (NoOfArguements >= 8)
            {

                    //Decrypt IP

                               string temp4 = string.Empty;
                DecryptPasswords(e.Args[0].ToString(), ref IP);
                //Decrypt Port              

                string temp3 = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref temp3);
                port = int.Parse(temp3);


                string temp1 = string.Empty;
                //IsServer 
                DecryptPasswords(e.Args[2].ToString(), ref temp1);

                //direct mode or proxymode
                DecryptPasswords(e.Args[3].ToString(), ref temp4);

                // The flag argument selects server (1), drag and drop (3, 4) or copy and paste (5
                // to 8); other values make this a client.
                if (int.Parse(temp1) == 1)
                {
                    IsServer = true;
                }
                else if (int.Parse(temp1) == 2)
                {
                    // Role 2 with mode 1 or 2 only turns off the insufficient-space check and
                    // leaves IsServer at its current value; with other modes it makes this a
                    // client.
                    if (int.Parse(temp4) == 1 || int.Parse(temp4) == 2)
                    {
                        CheckForInsufficientSpace = false;
                    }
                    else
                    {
                        IsServer = false;
                    }
                }
                else if (int.Parse(temp1) == 3)
                {
                    isDragAndDrop = true;
                    RPCFTLog.WriteLogFile("Drag and drop windows");

                }
                else if (int.Parse(temp1) == 4)
                {
                    isDragAndDrop = true;
                    RPCFTLog.WriteLogFile("Drag and drop mac");

                }
                else if (int.Parse(temp1) == 5)
                {
                    bCopyPaste = true;
                    RPCFTLog.WriteLogFile("Copy and Paste Mac");
                }
                else if (int.Parse(temp1) == 6)
                {
                    bCopyPaste = true;
                    RPCFTLog.WriteLogFile("Copy and Paste Windows");
                }
                else if (int.Parse(temp1) == 7)
                {
                    bCopyPaste = true;
                    RPCFTLog.WriteLogFile("Copy and Paste Mac");
                }
                else if (int.Parse(temp1) == 8)
                {
                    bCopyPaste = true;
                    RPCFTLog.WriteLogFile("Copy and Paste Windows");
                }
                else
                {
                    IsServer = false;

                }



                //Mode  

                string temp2 = string.Empty;
                // The same fourth argument is decoded again for the mode mapping.
                DecryptPasswords(e.Args[3].ToString(), ref temp2);

                            if (int.Parse(temp2) == 1)
                            {
                                connType = 1;
                            }
                            else if (int.Parse(temp2) == 2)
                            {
                                connType = 2;
                            }
                            else if (int.Parse(temp2) == 3)
                            {
                                connType = 3;
                            }
                            else if (int.Parse(temp2) == 4)
                            {
                                connType = 4;
                            }
                            else if (int.Parse(temp2) == 0)
                            {
                                // Mode 0 is mapped to 4, the same as mode 4; unknown numbers
                                // become 0.
                                connType = 4;
                            }
                            else if (int.Parse(temp2) == 5)
                            {
                                connType = 5;
                            }
                            else if (int.Parse(temp2) == 9)
                            {
                               connType = 9;
                            }
                            else if (int.Parse(temp2) == 10)
                            {
                                connType = 10;
                            }
                            else
                            {
                                connType = 0;
                            }


                    // Modes 9 and 10 are not 3 at this point, so they still get the 33 offset
                    // before the mapping below; for example mode 9 with port 6000 gives 6033 and
                    // then connType 3.
                    if (port != 0 && connType != 3)
                    {
                        port = port + 33;
                    }
                    //inncrypteduser  
                    DecryptPasswords(e.Args[4].ToString(), ref username);
                    //hostmacid  
                    DecryptPasswords(e.Args[5].ToString(), ref HostMacID);
                    //hostdescription  
                    DecryptPasswords(e.Args[6].ToString(), ref hostdesc);
                    //hostkey
                    hostkey = AesHostKeyDecrypt(e.Args[7].ToString());

            // With more than nine arguments the ninth and tenth are taken raw and the eleventh, if
            // present, is the relay host; with exactly nine, the ninth is the relay host.
            if (NoOfArguements > 8)
            {
                //unicode
                if (NoOfArguements > 9)
                {
                    unicode = e.Args[8].ToString();
                    RPCFTLog.WriteLogFile("Unicode: " + unicode);
                    viewerMacId = e.Args[9].ToString();

                    if (NoOfArguements >= 11)
                    {
                        DecryptPasswords(e.Args[10].ToString(), ref bestProxy);
                    }
                }
                else
                {
                    DecryptPasswords(e.Args[8].ToString(), ref bestProxy);
                }
            }
            RPCFTLog.WriteLogFile("best Proxy: " + bestProxy);

                            if (string.IsNullOrEmpty(bestProxy))
                            {

                                // With no relay host given, a fixed host name is used.
                                bestProxy = "relay-west.example";
                            }

                            // Same service-type rule as in the stored-command-line path, with log
                            // lines that record which branch was chosen.
                            String Servicetype = ObjIni.Read("ServiceType", "General Settings");
                            if (Servicetype.Trim() == "2")
                            {
                                proxyTopic = ObjIni.Read("HostPT", ObjIni.Read("Username", "RegSettings"));
                                token = ObjIni.Read("HostAT", ObjIni.Read("Username", "RegSettings"));
                            }
                            else if (Servicetype.Trim() == "1")
                            {
                                proxyTopic = ObjIni.Read("HostPT", "RegSettings Instant");
                                token = ObjIni.Read("HostAT", "RegSettings Instant");
                            }
                            else if (Servicetype.Trim() == "3")
                            {
                                try
                                {
                                    Int64 unum = Convert.ToInt64(username);
                                    proxyTopic = ObjIni.Read("HostPT", "RegSettings Instant");
                                    token = ObjIni.Read("HostAT", "RegSettings Instant");
                                    RPCFTLog.WriteLogFile("FT host launching for Instant [" + username + "]");

                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("FT host launching for unattended" +ex.ToString());
                                    proxyTopic = ObjIni.Read("HostPT", ObjIni.Read("Username", "RegSettings"));
                                    token = ObjIni.Read("HostAT", ObjIni.Read("Username", "RegSettings"));
                                   
                                }
                            }
                            if (proxyTopic == string.Empty)
                            {
                                RPCFTLog.WriteLogFile("Proxy topic not found");
                            }

                            // Logs the mode by name and switches the module; modes 9 and 10 are
                            // changed to the LAN and TCP values 3 and 4 after choosing the
                            // command-line module.
                            RPCFTLog.WriteLogFile("conn type : " + connType.ToString());
                            if (connType == 1)
                            {

                                RPCFTLog.WriteLogFile("Viewer LAN");
                            }
                            else if (connType == 2)
                            {
                                RPCFTLog.WriteLogFile("Viewer TCP");
                            }
                            else if (connType == 3)
                            {
                                RPCFTLog.WriteLogFile("Suite LAN");
                            }
                            else if (connType == 4)
                            {
                                RPCFTLog.WriteLogFile("Suite TCP");
                            }
                            else if (connType == 5)
                            {
                                RPCFTLog.WriteLogFile("Printer TCP");
                                HostModule = ModuleType.Printer;
                            }
                            else if (connType == 9)
                            {
                                RPCFTLog.WriteLogFile("CMD LAN");
                                connType = 3;
                                HostModule = ModuleType.CommandLine;
                            }
                            else if (connType == 10)
                            {
                                RPCFTLog.WriteLogFile("CMD TCP");
                                connType = 4;
                                HostModule = ModuleType.CommandLine;
                            }

                            if (bIsFileAccess)
                            {
                                RPCFTLog.WriteLogFile("File Access TCP");
                            }
                            // Both values are Base64-decoded from the settings file and read as
                            // ASCII; an invalid Base64 value throws out of OnStartup here.
                            byte[] plainbase64IV = Convert.FromBase64String(ObjIni.Read("LanDataIV", "General Settings"));
                            LanDataIV = System.Text.Encoding.ASCII.GetString(plainbase64IV);
                            byte[] plainbase64yek = Convert.FromBase64String(ObjIni.Read("LANDataYek", "General Settings"));
                            LanDatayek = System.Text.Encoding.ASCII.GetString(plainbase64yek);
               
                    // Ends any other process with the same name that was launched for the same
                    // viewer and host, so the new launch replaces it.
                    try
                    {
                        Process currentProc = Process.GetCurrentProcess();
                        fileaccessprocessid = currentProc.Id;
                        RPCFTLog.WriteLogFile("fthost processid : " + fileaccessprocessid.ToString());

                        // An empty identity, as in printer mode or when an id argument is absent,
                        // never matches, so such launches end no other process.
                        String curfilename1 = GetUniqueID(e.Args);
                        foreach (var process in Process.GetProcessesByName(currentProc.ProcessName))
                        {
                            if (currentProc.Id != process.Id)
                            {

                                // The other process's arguments are rebuilt from its command line
                                // and decoded the same way as this launch's.
                                String[] arg = GetCommandLineArgs(process, CurModulename, curModule);
                                String exstfilename1 = GetUniqueID(arg);
                                if (!string.IsNullOrEmpty(curfilename1) && !string.IsNullOrEmpty(exstfilename1) && curfilename1 == exstfilename1)
                                {
                                    RPCFTLog.WriteLogFile("Close Existing Process");
                                    process.Kill();
                                    RPCFTLog.WriteLogFile("Close Existing Process Wait for Exit");
                                    // Waits up to 2000 ms for the killed process to exit; if it
                                    // takes longer the loop goes on anyway.
                                    process.WaitForExit(2000);
                                    RPCFTLog.WriteLogFile("Closed Existing Process");

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here, such as invalid Base64 in another process's arguments,
                        // stops the search but not startup.
                        RPCFTLog.WriteLogFile("E @ Closing Existing Process : " + ex.ToString());
                    }

                    // The handlers are subscribed on a separate STA thread; the events are
                    // process-wide, so they catch exceptions from every thread.
                    Thread newWindowThread = new Thread(new ThreadStart(this.SetupUnhandledExceptionHandling));
                    newWindowThread.SetApartmentState(ApartmentState.STA);
                    newWindowThread.Start();
            
                    {
                        string mutextName = string.Empty;
                        // The mutex name joins a prefix chosen by module and product with the
                        // viewer id and host id, and adds "_FA" for the file-access host; the
                        // Global prefix makes it visible across all sessions.
                        if (HostModule == ModuleType.FileTransfer)
                        {
                            if (Productname == "Helpdesk")
                            {
                                mutextName = @"Global\RPCHDFTHOST" + viewerMacId + "_" + HostMacID;
                            }
                            else if (Productname == "RPC")
                            {
                                mutextName = @"Global\BRANOVO" + viewerMacId + "_" + HostMacID;
                            }
                            else if (Productname == "RPCOTA")
                            {
                                mutextName = @"Global\RPCOTAFTHOST" + viewerMacId + "_" + HostMacID;
                            }

                        }
                        else if (HostModule == ModuleType.Printer)
                        {
                            if (Productname == "Helpdesk")
                            {
                                mutextName = @"Global\PRINTRPCHDFTHOST" + viewerMacId + "_" + HostMacID;
                            }
                            else if (Productname == "RPC")
                            {
                                mutextName = @"Global\PRINTBRANOVO" + viewerMacId + "_" + HostMacID;
                            }
                            else if (Productname == "RPCOTA")
                            {
                                mutextName = @"Global\PRINTRPCOTAFTHOST" + viewerMacId + "_" + HostMacID;
                            }
                        }
                        else if (HostModule == ModuleType.CommandLine)
                        {
                            if (Productname == "Helpdesk")
                            {
                                mutextName = @"Global\RPCHDFTCMDHOST" + viewerMacId + "_" + HostMacID;
                            }
                            else if (Productname == "RPC")
                            {
                                mutextName = @"Global\RPCFTCMDHOST" + viewerMacId + "_" + HostMacID;
                            }
                            else if (Productname == "RPCOTA")
                            {
                                mutextName = @"Global\RPCOTAFTCMDHOST" + viewerMacId + "_" + HostMacID;
                            }

                        }
                      //  fileaccess suffix for mutex
                        if (bIsFileAccess)
                        {
                            mutextName = mutextName + "_FA";
                        }
                        RPCFTLog.WriteLogFile("Mutex Name: " + mutextName);
                        bool issingleProcess;
                        // The mutex is requested with initial ownership; issingleProcess is false
                        // when a process already holds a mutex of this name.
                        var mutex = new System.Threading.Mutex(true, mutextName, out issingleProcess);
                        RPCFTLog.WriteLogFile("Mutext isrunning: " + issingleProcess.ToString());
                        // A second host for the same identity shuts down at once.
                        if (!issingleProcess)
                            Shutdown();

                        // The handler keeps a reference to the mutex so it stays alive for the
                        // whole run, and closes it when the application exits.
                        System.Windows.Application.Current.Exit += delegate (object sender2, ExitEventArgs args)
                        {
                            mutex.Close();
                        };
                    }

                }   
        }

        /// <summary>
        /// Picks the host log file name: a default, replaced for the file-access executable, then
        /// replaced again when the decoded fourth argument is "5" (printer) or "9" or "10" (command
        /// line). A decoding failure keeps whatever name was set before it.
        /// </summary>
        private string GetLogFileName(string Filename, string[] cmdArgs)
        {
            string result = "BranoVologfile";
            try
            {
                if (!string.IsNullOrEmpty(Filename))
                {
                    Filename = Filename.ToLower();
                    if (Filename == "rpcfileaccesshost.exe")
                    {
                        result = "RPCFTFAHostlogfile";
                    }
                    string commReq = string.Empty;
                    if (cmdArgs.Length > 3)
                    {
                        DecryptPasswords(cmdArgs[3].ToString(), ref commReq);
                    }
                    if (commReq == "5")
                    {
                        result = "RPCFTPrinterHostlogfile";
                    }
                    else if (commReq == "9" || commReq == "10")
                    {
                        result = "RPCCMDHostlogfile";
                    }
                }
            }
            catch (Exception)
            {
                
            }
            return result;
        }

        /// <summary>
        /// Same rules as GetLogFileName for the WS log; in printer and command-line modes both
        /// methods return the same name.
        /// </summary>
        private string GetWSLogFileName(string Filename, string[] cmdArgs)
        {
            string result = "BranoVoWSlogfile";
            try
            {
                if (!string.IsNullOrEmpty(Filename))
                {
                    Filename = Filename.ToLower();
                    if (Filename == "rpcfileaccesshost.exe")
                    {
                        result = "RPCFTFAHostWSlogfile";
                    }
                    string commReq = string.Empty;
                    if (cmdArgs.Length > 3)
                    {
                        DecryptPasswords(cmdArgs[3].ToString(), ref commReq);
                    }
                    if (commReq == "5")
                    {
                        result = "RPCFTPrinterHostlogfile";
                    }
                    
                    else if (commReq == "9" || commReq == "10")
                    {
                        result = "RPCCMDHostlogfile";
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        //For checking existing process
        private string GetUniqueID(string[] cmdArgs)
        {
            string result = string.Empty;
            string macid = string.Empty;
            string viewManid = string.Empty;
            string commRequiredMode = string.Empty;
            if (cmdArgs.Length > 3)
            {
                DecryptPasswords(cmdArgs[3].ToString(), ref commRequiredMode);
            }
            // In printer mode (5) no ids are read, so a printer launch gets an empty identity.
            if (commRequiredMode != "5")
            {
                if (cmdArgs.Length > 9)
                {
                    viewManid = cmdArgs[9].ToString();
                }
                if (cmdArgs.Length > 5)
                {
                    DecryptPasswords(cmdArgs[5].ToString(), ref macid);
                }
            }

            if (!string.IsNullOrEmpty(viewManid) && !string.IsNullOrEmpty(macid))
            {
                result = viewManid + "_" + macid;
            }

            // The suffixes are appended only when both ids are present. Otherwise the result stays
            // empty.
            if (bIsFileAccess && !string.IsNullOrEmpty(result))
            {
                // The check reads this process's own bIsFileAccess flag, even when the arguments
                // belong to another process.
                result = result + "_FA";
            }
            if ((commRequiredMode == "9" || commRequiredMode == "10") && !string.IsNullOrEmpty(result))
            {
                result = result + "_CMD";
            }
            RPCFTLog.WriteLogFile("result : " + result);
            return result;
        }
        //For checking existing process 
        private string[] GetCommandLineArgs(Process process, string Filename, string strMadulename)
        {
            try
            {
                return ExtractCommandLineFromWin32(process)
                  .Replace(strMadulename, "").Replace(Filename, "")
                  .Replace("\"", "")
                  .Trim()
                  .Split(' ');
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetCommandLineArgs : " + ex.ToString());
            }

            return new string[0];
        }

        //For checking existing process 
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (var search = new ManagementObjectSearcher(@"SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                using (var moc = search.Get())
                    return moc.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// For the file-access host only, deletes the zip file recorded for a connection and then
        /// disposes its zip object. The stop flag for the connection is raised for 100 ms first, so
        /// anything polling GetstopFT during that time sees a stop. The zip object is disposed even
        /// when no file is recorded or the file is gone; any exception is logged.
        /// </summary>
        public static void DeleteZipFileIfExists(int con)
        {
            try
            {
                if (bIsFileAccess)
                {
                    string filename = string.Empty;
                    if (currenttransferzipfileDic.ContainsKey(con))
                    {
                        filename = currenttransferzipfileDic[con];
                    }
                    if (!string.IsNullOrEmpty(filename) && System.IO.File.Exists(filename))
                    {
                        try
                        {
                            // The entry is removed before the file is deleted, so a delete failure
                            // does not leave the path recorded.
                            currenttransferzipfileDic.Remove(con);
                        }
                        catch (Exception)
                        {
                        }
                        FileBrowser.cs.RPCFTLog.WriteLogFile("DeleteZipFileIfExists : " + filename);
                        App.stopFTDic[con] = true;
                        System.Threading.Thread.Sleep(100);
                        // The flag is reset to false, so a later transfer on the same index is not
                        // treated as stopped.
                        App.stopFTDic[con] = false;
                        System.IO.File.Delete(filename);
                        filename = string.Empty;
                    }
                    DisposeCreateZipFolderObj(con);
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DeleteZipFileIfExists : " + ex.ToString());
            }
        }

        /// <summary>
        /// Disposes a connection's zip object, sets its entry to null and then removes it; an entry
        /// that is already null is left in the dictionary.
        /// </summary>
        public static void DisposeCreateZipFolderObj(int con)
        {
            try
            {
                if (CreateZipFileObjDic.ContainsKey(con))
                {
                    if (CreateZipFileObjDic[con]!=null)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("DisposeCreateZipFolderObj");
                        CreateZipFileObjDic[con].Dispose();
                        CreateZipFileObjDic[con] = null;
                        try
                        {
                            CreateZipFileObjDic.Remove(con);
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DisposeFileAccessSyncObj : " + ex.ToString());
            }
        }
        //Calling End Time API while disconnecting
        public static void CallEndTimeFileAccessAPI()
        {
            try
            {
                if (bIsFileAccess && !string.IsNullOrEmpty(ViewerSessionId) && !bCalledEndTimeAPI)
                {
                    bCalledEndTimeAPI = true;
                    const string EndtimeURL = "https://web.example/api/v3/updateEndTime";
                    string endTimeAPIPostData = GetSessionEndTimePostData();
                    // The response, status code and location from the post are not examined.
                    WEBAPICALL webAPI = new WEBAPICALL(12000);
                    string response = string.Empty;
                    string Mediatype = "application/x-www-form-urlencoded";
                    string responsecode = string.Empty;
                    string location = string.Empty;
                    webAPI.ExecutePostURL(EndtimeURL, endTimeAPIPostData, Mediatype, ref response, ref responsecode, ref location);
                }
                else if (bCalledEndTimeAPI)
                {
                    System.Threading.Thread.Sleep(5000);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CallEndTimeFileAccessAPI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the form-encoded body for the end-time request. The token comes from the section
        /// named by RegSettings Username, and the token owner from the AT section under a user name
        /// taken from DesktopIconClick, or from RPCEnterprise when EntepriseUser is "1". Latency
        /// and end_time are sent empty.
        /// </summary>
        private static string GetSessionEndTimePostData()
        {
            IniFile iniObj = new IniFile("RPCSettings.ini");
            string token = iniObj.Read("HostAT", iniObj.Read("Username", "RegSettings"));
            string uname = iniObj.Read("UserName", "DesktopIconClick");
            if (iniObj.Read("EntepriseUser", "General Settings") == "1")
                uname = iniObj.Read("UserName", "RPCEnterprise");

            string tokenowner = iniObj.Read(uname, "AT");
            string param = string.Empty;
            param = System.Web.HttpUtility.UrlEncode("log_session_id") + "=" + System.Web.HttpUtility.UrlEncode(App.ViewerSessionId) + "&" +
     System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(token) + "&" +
     System.Web.HttpUtility.UrlEncode("token_owner") + "=" + System.Web.HttpUtility.UrlEncode(tokenowner) + "&" +
     System.Web.HttpUtility.UrlEncode("host_machine_id") + "=" + System.Web.HttpUtility.UrlEncode(App.HostMacID) + "&" +
     System.Web.HttpUtility.UrlEncode("latency") + "=" + System.Web.HttpUtility.UrlEncode("") + "&" +
     System.Web.HttpUtility.UrlEncode("end_time") + "=" + System.Web.HttpUtility.UrlEncode("");

            return param;
        }

    }

}
