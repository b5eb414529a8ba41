/*
 * Starts the web launcher for a remote-desktop viewer. It works out the installed product from its
 * own folder name, sets up data paths and logging, and then does one of two things. With a single
 * maintenance argument it registers or removes the custom URL protocol, or records whether the
 * product's display adapter is present, and exits. Otherwise it gathers connection details for one
 * host, either by posting a token taken from the executable's name to a host-info endpoint or by
 * parsing a link passed as the first argument. Both parse paths fill many static fields shared
 * across the program, write per-host INI entries and build strCmdLine, a space-separated argument
 * string. Helpers cover registry lookups for the install path, a named event and mutex that keep
 * one launcher per host description, Base64 conversion, MAC address selection and a mouse-move
 * sweep of the notification area.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.Web;
using System.Diagnostics;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Globalization;
using System.Security.Policy;

namespace RPCWebOpener
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Built by PrepareCmdArgs or PrepareCmdArgsWithJson as fourteen space-separated fields. It
        /// stays empty when the status is not 200 or when parsing throws before the final
        /// concatenation.
        /// </summary>
        public static string strCmdLine = string.Empty;
        public static Thread WebSockthread = null;
        /// <summary>
        /// Set at startup to the common application data folder plus the product folder name and a
        /// trailing backslash. IsRpcApplicationInstalled replaces it with the registry AppDataPath
        /// value when it finds an InstallPath value.
        /// </summary>
        public static string ProgramDataPath = string.Empty;
        public static string XMLDataPath = string.Empty;
        public static string ApiResult = string.Empty;
        /// <summary>
        /// Install folder from the registry InstallPath value, with a backslash appended so file
        /// names can be concatenated onto it directly.
        /// </summary>
        public static string RPCInstallationPath = string.Empty;
        public static Thread GetUserTypeThread = null;
        public static Process viewerProcess = null;
        /// <summary>
        /// Viewer access token copied from the launch data; it is also the last field of
        /// strCmdLine.
        /// </summary>
        public static string ViewerToken = string.Empty;
        /// <summary>
        /// Taken from the macId field of the launch data; nothing in this class computes it
        /// locally.
        /// </summary>
        public static string MachineId = string.Empty;
        /// <summary>
        /// Launch token read from the executable's friendly name. When it is non-empty, startup
        /// fetches host details from the web API and does not parse the command-line link.
        /// </summary>
        public static string RandomID = string.Empty;
        public static WebSocketClient.RPCWebSocketClient WebSocketClient = null;
        public static string HostDescription = string.Empty;
        public static string HostOSType = string.Empty;
        /// <summary>
        /// FirstBestproxy through Fifthbestproxy hold, in order, the text before the first colon of
        /// the first five entries of the decoded proxy list. Entries past the fifth are dropped,
        /// and fields with no matching entry keep their previous value.
        /// </summary>
        public static string FirstBestproxy = string.Empty;
        public static bool FTAllowed = true;
        public static string username = string.Empty;
        public static string ProxyTopic = string.Empty;
        public static string OwnerTopicId = string.Empty;
        public static string BrokerServer = string.Empty;
        public static string Secondbestproxy = string.Empty;
        public static string Thirdbestproxy = string.Empty;
        public static string Fourthbestproxy = string.Empty;
        public static string Fifthbestproxy = string.Empty;
        /// <summary>
        /// Kept as strings rather than booleans. The JSON path sets IsHostKeySet and IsWinAuthSet
        /// to "0" when they arrive empty. IsHostOSSet equal to "1" selects the first two
        /// host-description branches in both parse methods.
        /// </summary>
        public static string IsHostKeySet = "";
        public static string IsWinAuthSet = "";
        public static string IsHostOSSet = "";
        public static string IsAllowDeny = "";
        public static bool IsAuthenticationFail = false;
        public static Thread MsgToThread = null;
        public static bool IsUser = false;
        public static bool _result = false;
        public static string HostVersion = string.Empty;
        public static string NewPassKey = "";
        public static string NewAuthUser = "";
        public static string NewAuthPass = "";
        /// <summary>
        /// Base64-decoded from the launch data. PrepareCmdArgs resets it to empty when its fixed
        /// fields fail to parse.
        /// </summary>
        public static string _HostPublicIP = string.Empty;
        /// <summary>
        /// _ConnectionTimeStamp and _InactivityTimeOut are copied verbatim as strings; nothing here
        /// parses them as times or numbers.
        /// </summary>
        public static string _ConnectionTimeStamp = string.Empty;
        public static string _InactivityTimeOut = string.Empty;
        public static string hostPersonalKey = string.Empty;
        public static string hostOSUser = string.Empty;
        public static string hostOSPass = string.Empty;
        public static string AppLauncherProtocol = "REMOTEDESKTOP7691";
        public static string IsFirstName = string.Empty;
        public static string IsTopic = string.Empty;
        public static string ResValue = string.Empty;
        public static bool IsLogEnable = false;
        /// <summary>
        /// Must be assigned before the host description is decoded, because that branch reads it.
        /// In PrepareCmdArgs, a value that is neither empty nor "0" marks the description as
        /// Unicode.
        /// </summary>
        public static string _Flag5 = string.Empty;
        public static string _Flag9 = string.Empty;
        public static string WebLoggedinUser = string.Empty;
        /// <summary>
        /// Set to true by the flag5 branch or when ConvertToBase64 reports Unicode;
        /// IsSpecialCharacter may also set it through its ref parameter.
        /// </summary>
        public static bool isHostDescUnicode = false;
        public static string usernameTopicID = string.Empty;
        public static string HostOSVersionDetail = string.Empty;
        public static string ToPassHostDesc = string.Empty;
        /// <summary>
        /// Two-letter prefix of the UI culture name, so "en-US" becomes "en".
        /// </summary>
        public static string strCultureInfo = string.Empty;

        //Performance Viewer Parameter
        public static CommadLineArgs CmdLineArgs = null;
        public static userTypeInfo userTypeInfoPerf = new userTypeInfo();
        public static userComputerSettings userComputerSettingsPerf = new userComputerSettings();
        public static Features hostfeatures = new Features();
        public static Accesscontrolsettings hostaccesscontrol = new Accesscontrolsettings();
        public static string PerformanceViewerZipPath = "";

        public static bool IsPerformancePipeConnectionSuccess = false;
        public static bool bLaunchPerformanceViewer  = false;
        public static bool bGetUserTypeCalled = false;
        public static bool bLaunchedClassicCoreViewer = false;


        /// <summary>
        /// Sequential layout matches the Win32 RECT field order so GetClientRect can fill it. A
        /// client rectangle starts at 0,0, so right and bottom are the width and height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Finds a top-level window by class and/or title; a null argument matches any value, and
        /// IntPtr.Zero comes back when nothing matches.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Searches the children of hwndParent that follow hwndChildAfter; passing IntPtr.Zero for
        /// hwndChildAfter starts at the first child.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Synchronous: it returns only after the target window procedure has handled the message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        /// <summary>
        /// Walks the taskbar window tree Shell_TrayWnd, then TrayNotifyWnd, then SysPager, then the
        /// toolbar titled Notification Area. If no toolbar with that title is found, it uses the
        /// User Promoted Notification Area toolbar and also sweeps the separate overflow window's
        /// toolbar.
        /// </summary>
        public static void RefreshTrayArea()
        {
            IntPtr systemTrayContainerHandle = App.FindWindow("Shell_TrayWnd", null);
            IntPtr systemTrayHandle = App.FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "TrayNotifyWnd", null);
            IntPtr sysPagerHandle = App.FindWindowEx(systemTrayHandle, IntPtr.Zero, "SysPager", null);
            IntPtr notificationAreaHandle = App.FindWindowEx(sysPagerHandle, IntPtr.Zero, "ToolbarWindow32", "Notification Area");
            if (notificationAreaHandle == IntPtr.Zero)
            {
                notificationAreaHandle = App.FindWindowEx(sysPagerHandle, IntPtr.Zero, "ToolbarWindow32", "User Promoted Notification Area");
                IntPtr notifyIconOverflowWindowHandle = App.FindWindow("NotifyIconOverflowWindow", null);
                IntPtr overflowNotificationAreaHandle = App.FindWindowEx(notifyIconOverflowWindowHandle, IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area");
                // The overflow toolbar is swept here; the promoted toolbar found just above is
                // swept by the call that follows.
                RefreshTrayArea(overflowNotificationAreaHandle);
            }
            RefreshTrayArea(notificationAreaHandle);
        }

        /// <summary>
        /// Moves a virtual mouse over the whole client area in 5-pixel steps by sending
        /// WM_MOUSEMOVE (0x0200) to each point. When the pointer passes over a tray icon whose
        /// owning process has exited, Explorer removes that icon, so this sweep clears leftover
        /// icons. A 400x40 toolbar gets 80 x 8 = 640 messages.
        /// </summary>
        private static void RefreshTrayArea(IntPtr windowHandle)
        {
            const uint wmMousemove = 0x0200;
            RECT rect;
            GetClientRect(windowHandle, out rect);
            // lParam packs y into the high word and x into the low word: x=10, y=20 gives (20 <<
            // 16) + 10 = 1310730.
            for (var x = 0; x < rect.right; x += 5)
                for (var y = 0; y < rect.bottom; y += 5)
                    SendMessage(windowHandle, wmMousemove, 0, (y << 16) + x);
        }

        /// <summary>
        /// Passing a null class name matches a window of any class with this exact title; the
        /// result is IntPtr.Zero when none exists.
        /// </summary>
        public IntPtr GetHandleWindow(string title)
        {
            return FindWindow(null, title);
        }

        /// <summary>
        /// Held in a static field so the named mutex created in CreateMutex stays referenced, and
        /// its name stays taken, for the life of the process.
        /// </summary>
        public static Mutex mutex;
        /// <summary>
        /// Each stage has its own try block so a failure in one is logged without skipping the
        /// others. PopulateProductInfo has to run first because ProductInfo.SetupType, which
        /// GetFolderFileName is given below, is only set there.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Tray cleanup is best effort; any failure is swallowed so startup goes on.
            try
            {
                RefreshTrayArea();
            }
            catch (Exception ex)
            {

            }

            try
            {
                // Drops cached regional data so culture properties re-read the current user
                // settings. The thread UI culture is then reassigned from the refreshed
                // CurrentUICulture.
                CultureInfo.CurrentCulture.ClearCachedData();
                CultureInfo.CurrentUICulture.ClearCachedData();
                Thread.CurrentThread.CurrentUICulture.ClearCachedData();
                Thread.CurrentThread.CurrentCulture.ClearCachedData();
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in clearing cache data for globalization: " + ex.ToString());
            }
            try
            {
                //initialize product settings - RPC/RD/RPCV/RDV
                PopulateProductInfo();
                //initialize other config like folder name, service name
                SetupProductTypeMapping.GetInstance.Initializemappings();
                // With CommonApplicationData C:\ProgramData and a product folder name F, this
                // gives C:\ProgramData\F\. IsRpcApplicationInstalled may later overwrite it with
                // the registry value.
                ProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\"
                                + SetupProductTypeMapping.GetInstance.GetFolderFileName(ProductInfo.SetupType) + "\\";
                ObriTo.App.dataPath = ProgramDataPath; // the data folder of 015's PerformanceV2 (its ObriTo.IniFile)
                // When granting permission reports failure, it is tried exactly once more; the
                // second result is not checked.
                bool isLogFilePermissionGranted = Log.GivePermissionToLogFile();
                Log.WriteErrorLog("isLogFilePermissionGranted: " + isLogFilePermissionGranted.ToString());
                if (!isLogFilePermissionGranted)
                    Log.GivePermissionToLogFile();
                // IniFile.Write is called as (key, value, section) throughout this class.
                // EventPrefix is loaded here so ProductInfo carries it before any other step runs.
                IniFile iniObj = new IniFile("RPCSettings.ini");
                ProductInfo.EVENTPREFIX = iniObj.Read("EventPrefix", "General Settings");

                // Maintenance modes apply only with exactly one argument. A protocol link also
                // arrives as a single argument, but it matches none of "1" to "4" and falls
                // through to normal processing.
                if (e.Args.Length == 1)
                {
                    // Mode 4 records whether the product's virtual display adapter is present and
                    // then exits.
                    if (e.Args[0] == "4")
                    {
                        try
                        {
                            RefreshTrayArea();
                        }
                        catch (Exception ex)
                        {

                        }

                        try
                        {
                            // Queries every video controller through WMI and compares its Name
                            // exactly with the product name plus " Graphics Adapter". A null Name
                            // throws inside Equals, which ends the loop in the empty catch.
                            ManagementObjectSearcher videoSearcher = new ManagementObjectSearcher("select * from Win32_VideoController");
                            foreach (ManagementObject obj in videoSearcher.Get())
                            {

                                if (obj["Name"].Equals(ProductInfo.Name + " Graphics Adapter"))
                                {
                                    // The boolean result is discarded; the call is made for its
                                    // side effect of refreshing RPCInstallationPath and
                                    // ProgramDataPath.
                                    IsRpcApplicationInstalled();
                                    iniObj.Write("InstallDisplayDriver", "1", "General Settings");
                                }

                            }
                        }
                        catch (Exception ex)
                        {

                        }

                        // ExitApplication terminates the process, so none of the code below runs
                        // in mode 4.
                        ExitApplication(e.Args[0]);
                    }

                    // Modes 1 and 3 both register the URL protocol and set SuiteFirstTimeLaunch to
                    // 1.
                    if (e.Args[0] == "1" || e.Args[0] == "3")
                    {
                        IsRpcApplicationInstalled();
                        CreateCustomProtocol();
                        iniObj.Write("SuiteFirstTimeLaunch", "1", "General Settings");

                        //to remove kill switch registry and re-populate during normal startup
                        if (e.Args[0] == "3")
                        {
                            Log.WriteErrorLog("^^^3 ");
                            // Mode 3 opens a fresh INI object and overwrites the
                            // SuiteFirstTimeLaunch value just written with 0. It also sets
                            // LaunchFromWeb and repeats the display adapter check without
                            // refreshing the install paths.
                            iniObj = new IniFile("RPCSettings.ini");
                            iniObj.Write("SuiteFirstTimeLaunch", "0", "General Settings");
                            iniObj.Write("LaunchFromWeb", "1", "General Settings");
                            try
                            {
                                ManagementObjectSearcher videoSearcher = new ManagementObjectSearcher("select * from Win32_VideoController");
                                Log.WriteErrorLog("search for  graphics adapter  ");
                                foreach (ManagementObject obj in videoSearcher.Get())
                                {

                                    if (obj["Name"].Equals(ProductInfo.Name + " Graphics Adapter"))
                                    {
                                        Log.WriteErrorLog("^^^3 found graphics adapter  ");
                                        iniObj.Write("InstallDisplayDriver", "1", "General Settings");
                                    }

                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        // Both modes 1 and 3 end the process here.
                        ExitApplication(e.Args[0]);
                    }
                    // Mode 2 removes the protocol registrations and exits.
                    if (e.Args[0] == "2")
                    {
                        RemoveCustomProtocol();
                        ExitApplication(e.Args[0]);
                    }
                }
                try
                {
                    // Substring throws when the culture name is shorter than two characters; the
                    // invariant culture's name is "". In that case strCultureInfo keeps the full
                    // name, the INI write is skipped and the exception is logged.
                    strCultureInfo = Thread.CurrentThread.CurrentUICulture.ToString();
                    strCultureInfo = strCultureInfo.Substring(0, 2);
                    iniObj.Write("CultureInfo", Thread.CurrentThread.CurrentUICulture.ToString(), "General Settings");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in fetching current culture: " + ex.ToString());
                }

                //randomid contain the url launch value who send by website.
                RandomID = string.Empty;
                // For the default application domain, the friendly name is the executable's file
                // name; GetRandomID extracts the launch token from it.
                string exename = AppDomain.CurrentDomain.FriendlyName;
                Log.WriteErrorLog("Exename [" + exename + "]");
                RandomID = LaunchLink.GetRandomID(exename);
                if (!string.IsNullOrEmpty(RandomID))
                {
                    string sResult = "";
                    string postData = "";

                    string apiURL = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetHostInfoUrl);
                    // The form body carries fixed client and identifier values and the token, then
                    // whatever AppendProductCode adds.
                    postData = "client=win&identifier=APP_IDENTIFIER_PLACEHOLDER&token=" + RandomID;
                    postData = postData + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    // The boolean returned by ExecuteURL is ignored; success is judged by sResult
                    // being non-empty. A request that throws leaves sResult as "". A non-200
                    // response that doesn't throw yields "NO INTERNET", which has no colon, so
                    // PrepareCmdArgs makes no changes.
                    ExecuteURL(apiURL, ref sResult, postData);
                    if (sResult != "")
                    {
                        // The response is a comma-separated list of key:value fields;
                        // PrepareCmdArgs reads them by position.
                        string[] strARRMachineDetails = sResult.Split(',');
                        PrepareCmdArgs(strARRMachineDetails);
                    }
                }
                else
                {
                    Log.WriteErrorLog("Empty Random ID");
                }
                int lenofarg = e.Args.Length;
                // The link is parsed only when no token was found and an argument exists. The else
                // branch logs "Commandline Arguments zero" also when a token was found, even if
                // arguments were present.
                if (string.IsNullOrEmpty(RandomID) && lenofarg > 0)
                {
                    Log.WriteErrorLog("Commandline from Opener  [" + e.Args[0] + "]");

                    try
                    {
                        // If ParseLink throws, CmdLineArgs keeps its prior value (null at startup)
                        // and PrepareCmdArgsWithJson is not called.
                        CmdLineArgs = LaunchLink.ParseLink(e.Args[0]);
                        PrepareCmdArgsWithJson();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ parsing [" + ex.ToString() + "]");
                    }
                }
                else
                {
                    Log.WriteErrorLog("Commandline Arguments zero");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("App startup exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Looks for the main product key first and then the " Viewer" key, and returns true once
        /// an InstallPath value is found. A key without InstallPath counts as not installed. On
        /// success it also sets RPCInstallationPath and ProgramDataPath. Exceptions are logged and
        /// the current result is returned.
        /// </summary>
        public static bool IsRpcApplicationInstalled()
        {
            Log.WriteErrorLog("IsRpcApplicationInstalled method called");
            bool isApplicationInstalled = false;
            try
            {
                bool is64BitProcess = false;
                // A 4-byte pointer means a 32-bit process; otherwise the process is 64-bit.
                if (IntPtr.Size == 4)
                {
                    is64BitProcess = false;
                }
                else
                {
                    is64BitProcess = true;
                }
                if (is64BitProcess)
                {
                    // A 64-bit process reading HKLM\SOFTWARE sees the 64-bit view, so values
                    // written by a 32-bit installer are read through WOW6432Node explicitly.
                    string product_registry_key = "SOFTWARE\\WOW6432Node\\" + ProductInfo.Name;
                    string product_viewer_registry_key = "SOFTWARE\\\\Wow6432Node\\\\" + ProductInfo.Name + " Viewer";

                    using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(product_registry_key))
                    {
                        if (regkey != null)
                        {
                            object oInstallpath = regkey.GetValue("InstallPath");
                            object oAppDataPath = regkey.GetValue("AppDataPath");

                            if (oInstallpath != null)
                            {
                                // The trailing backslash lets callers append file names directly;
                                // AppDataPath is copied as stored.
                                RPCInstallationPath = oInstallpath.ToString() + "\\";
                                ProgramDataPath = oAppDataPath.ToString();
                            }

                            if (oInstallpath != null)
                            {
                                Log.WriteErrorLog("Application is installed path [" + RPCInstallationPath + "]");
                                isApplicationInstalled = true;
                            }
                            else
                            {
                                isApplicationInstalled = false;
                            }
                        }
                    }

                    //check wow6432 node for viewer before concluding false
                    if (!isApplicationInstalled)
                    {
                        //have to change this reg path if you want to support both full suite/viewer only in same system
                        using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(product_viewer_registry_key))
                        {
                            if (regkey != null)
                            {
                                object oInstallpath = regkey.GetValue("InstallPath");
                                object oAppDataPath = regkey.GetValue("AppDataPath");

                                if (oInstallpath != null)
                                {
                                    RPCInstallationPath = oInstallpath.ToString() + "\\";
                                    ProgramDataPath = oAppDataPath.ToString();
                                }

                                if (oInstallpath != null)
                                {
                                    Log.WriteErrorLog("WOW6432Node Application is installed path [" + RPCInstallationPath + "]");
                                    isApplicationInstalled = true;
                                }
                                else
                                {
                                    isApplicationInstalled = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    //reading from 32 bit system
                    string product_registry_key = "SOFTWARE\\\\" + ProductInfo.Name;
                    string product_viewer_registry_key = "SOFTWARE\\\\" + ProductInfo.Name + " Viewer";

                    using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(product_registry_key))
                    {
                        if (regkey != null)
                        {
                            object oInstallpath = regkey.GetValue("InstallPath");
                            object oAppDataPath = regkey.GetValue("AppDataPath");

                            if (oInstallpath != null)
                            {
                                RPCInstallationPath = oInstallpath.ToString() + "\\";
                                ProgramDataPath = oAppDataPath.ToString();
                            }

                            if (oInstallpath != null)
                            {
                                Log.WriteErrorLog("WOW6432Node Application is installed path [" + RPCInstallationPath + "]");
                                isApplicationInstalled = true;
                            }
                            else
                            {
                                isApplicationInstalled = false;
                            }
                        }
                    }

                    if (!isApplicationInstalled)
                    {
                        using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(product_viewer_registry_key))
                        {
                            if (regkey != null)
                            {
                                object oInstallpath = regkey.GetValue("InstallPath");
                                object oAppDataPath = regkey.GetValue("AppDataPath");

                                if (oInstallpath != null)
                                {
                                    RPCInstallationPath = oInstallpath.ToString() + "\\";
                                    ProgramDataPath = oAppDataPath.ToString();
                                }

                                if (oInstallpath != null)
                                {
                                    Log.WriteErrorLog("WOW6432Node Application is installed path [" + RPCInstallationPath + "]");
                                    isApplicationInstalled = true;
                                }
                                else
                                {
                                    isApplicationInstalled = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in IsRpcApplication  [" + ex.ToString() + "]");
            }

            return isApplicationInstalled;
        }

        /// <summary>
        /// Registers a URL scheme under HKEY_CLASSES_ROOT: a default description, an empty "URL
        /// Protocol" value that marks the key as a URL handler, a DefaultIcon, and
        /// Shell\Open\command. The command runs the launcher with the clicked URL as its one quoted
        /// argument, which reaches Application_Startup as e.Args[0]. ModifyRegistry.Write is called
        /// as (value name, data, root, subkey).
        /// </summary>
        private void CreateCustomProtocol()
        {
            //e.g for remotepc  remotePc or remotePc7623
            //for remote desktop - RemoteDesktop7654
            try
            {
                Log.WriteErrorLog("CreateCustomProtocol start");
                string applauncherProtocol = SetupProductTypeMapping.GetInstance.GetApplicationProtocol(ProtocolEnum.ApplauncherProtocol);
                Microsoft.Win32.RegistryKey RegisteryKey = Microsoft.Win32.Registry.ClassesRoot;

                if (ProductInfo.ProductType == ProductTypeEnum.RemotePC)
                {
                    //to make it backward compatible with bydefault 7623
                    ModifyRegistry regMod = new ModifyRegistry();
                    // For RemotePC the description takes the form "URL:" + prefix + " Protocol",
                    // so the prefix RPC gives "URL:RPC Protocol"; the other products use the
                    // product name.
                    regMod.Write("", "URL:" + ProductInfo.ProductPrefix + " Protocol", RegisteryKey, applauncherProtocol);
                }
                else
                {
                    ModifyRegistry regMod = new ModifyRegistry();
                    regMod.Write("", ProductInfo.Name, RegisteryKey, applauncherProtocol);
                }

                //set an empty value for URL Protocol and create for all since they can be upgraded form and to any versions
                ModifyRegistry urlProtocolReg = new ModifyRegistry();
                // The empty-named "URL Protocol" value must exist for the shell to treat the
                // scheme as launchable from links, so it is written for every product.
                urlProtocolReg.Write("URL Protocol", "", RegisteryKey, applauncherProtocol);

                //find the assembly of launcher.exe to identify which product it is
                string x64ProgramFilePath = string.Empty;
                string x86ProgramFilePath = string.Empty;
                string exePath = string.Empty;
                string applicationExePath = string.Empty;
                bool isSuccessGetPath = false;

                // ExpandEnvironmentVariables returns an undefined variable unchanged. On 32-bit
                // Windows, with no ProgramFiles(x86), the literal text comes back and the x86
                // branch is chosen.
                x64ProgramFilePath = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
                if (string.IsNullOrEmpty(x64ProgramFilePath) || x64ProgramFilePath.Equals("%ProgramFiles(x86)%"))
                {
                    //for x86
                    x86ProgramFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    // On 32-bit Windows the launcher is looked for under the ordinary Program
                    // Files folder, in the product's folder.
                    exePath = x86ProgramFilePath + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(ProductInfo.SetupType) + "\\";
                    if (Directory.Exists(exePath))
                    {
                        exePath = x86ProgramFilePath + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(ProductInfo.SetupType) + "\\";
                        applicationExePath = exePath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Launcher);
                        if (Directory.Exists(exePath))
                        {
                            applicationExePath = exePath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Launcher);
                            if (!File.Exists(applicationExePath))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {
                                isSuccessGetPath = true;
                            }
                        }
                    }

                    exePath = x86ProgramFilePath + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(ProductInfo.SetupType) + "\\";
                    if (!isSuccessGetPath)
                    {
                        if (Directory.Exists(exePath))
                        {
                            applicationExePath = exePath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Launcher);
                            if (!File.Exists(applicationExePath))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {
                                isSuccessGetPath = true;
                            }
                        }
                    }
                }
                else
                {
                    // for x64        
                    exePath = x64ProgramFilePath + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(ProductInfo.SetupType) + "\\";
                    if (Directory.Exists(exePath))
                    {
                        exePath = x64ProgramFilePath + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(ProductInfo.SetupType) + "\\";
                        applicationExePath = exePath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Launcher);
                        if (Directory.Exists(exePath))
                        {
                            applicationExePath = exePath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Launcher);
                            if (!File.Exists(applicationExePath))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {
                                isSuccessGetPath = true;
                            }
                        }
                    }

                    exePath = x64ProgramFilePath + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(ProductInfo.SetupType) + "\\";
                    if (!isSuccessGetPath)
                    {
                        if (Directory.Exists(exePath))
                        {
                            applicationExePath = exePath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Launcher);
                            if (!File.Exists(applicationExePath))
                            {
                                Log.WriteErrorLog("Unable to find application path");
                            }
                            else
                            {
                                isSuccessGetPath = true;
                            }
                        }
                    }
                }

                // These keys are written whatever the value of isSuccessGetPath. When the product
                // folder is missing, applicationExePath is still empty at this point.
                ModifyRegistry registryObj = new ModifyRegistry();
                registryObj.Write("", applicationExePath, RegisteryKey, applauncherProtocol + "\\DefaultIcon");
                if (ProductInfo.ProductType == ProductTypeEnum.RemotePC)
                    registryObj.Write("", "", RegisteryKey, applauncherProtocol + "\\Shell");
                else
                    registryObj.Write("", ProductInfo.Name, RegisteryKey, applauncherProtocol + "\\Shell");

                registryObj.Write("", "", RegisteryKey, applauncherProtocol + "\\Shell\\Open");
                // The quotes keep paths with spaces intact: C:\P F\Launcher.exe becomes "C:\P
                // F\Launcher.exe" "%1", and the shell puts the full URL in place of %1.
                registryObj.Write("", "\"" + applicationExePath + "\" \"%1\"", RegisteryKey, applauncherProtocol + "\\Shell\\Open\\command");

                Log.WriteErrorLog("CreateCustomProtocol End");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in CreateCustomProtocol " + ex.ToString());
            }
        }

        /// <summary>
        /// Deletes the current protocol key tree and, for RemotePC, a fixed list of further
        /// protocol names. DeleteSubKeyTree throws when a key doesn't exist, so each deletion has
        /// its own try and one missing key doesn't block the rest.
        /// </summary>
        private void RemoveCustomProtocol()
        {
            Microsoft.Win32.RegistryKey classesRoot = Microsoft.Win32.Registry.ClassesRoot;
            //will remove all protocol values - supporting different versions through same registry
            try
            {
                string applauncherProtocol = SetupProductTypeMapping.GetInstance.GetApplicationProtocol(ProtocolEnum.ApplauncherProtocol);
                try
                {
                    classesRoot.DeleteSubKeyTree(applauncherProtocol);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception in RemoveProtocol " + applauncherProtocol + " " + ex.ToString());
                }
                if (ProductInfo.ProductType == ProductTypeEnum.RemotePC)
                {
                    try
                    {
                        classesRoot.DeleteSubKeyTree("RemotePC");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in RemoveProtocol REMOTEPC " + ex.ToString());
                    }
                    try
                    {
                        classesRoot.DeleteSubKeyTree("RemotePC7623");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in RemoveProtocol 7623 " + ex.ToString());
                    }
                    try
                    {
                        classesRoot.DeleteSubKeyTree("RemotePC7625");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in RemoveProtocol RemotePC7625 " + ex.ToString());
                    }
                    try
                    {
                        classesRoot.DeleteSubKeyTree("RemotePC7626");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in RemoveProtocol RemotePC7626 " + ex.ToString());
                    }
                    try
                    {
                        classesRoot.DeleteSubKeyTree("RemotePC7652");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in RemoveProtocol RemotePC7652 " + ex.ToString());
                    }
                    try
                    {
                        classesRoot.DeleteSubKeyTree("RemotePC7653");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in RemoveProtocol RemotePC7653 " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in RemoveProtocol " + ex.ToString());
            }
        }

        #region CHECK_MIDDLE

        /// <summary>
        /// The argument is only logged. Environment.Exit(0) terminates the process with exit code
        /// 0, so callers never continue past this call.
        /// </summary>
        private void ExitApplication(string argReceived)
        {
            try
            {
                Log.WriteErrorLog("Application Environment.Exit Called from arg received = " + argReceived);
                Environment.Exit(0);
                App.Current.Shutdown(0);
            }            
            catch (Exception ex)
            {
            }
            finally
            {
                App.Current.Shutdown(0);
            }
        }
        #endregion

        //Product information like name/alias/build
        #region Current Product Settings
        /*
         * RemotePC - RPC
         * RemotePC Viewer - RPCV
         * RemoteDesktop - RD
         * RemoteDesktop Viewer - RDV
         */
        public string PopulateProductInfo()
        {
            //using current executable folder instead of exe name to find product information
            //current exe name can be changed and doesn't give the product information
            //application folder doesn't change for any product
            string assemblyFolderName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            // Maps the name of the folder holding the executing assembly, lower-cased, onto
            // prefix, setup type and product type. For example, ...\RemotePC Viewer\x.exe gives
            // "remotepc viewer", which maps to RPCV, ViewerOnly and RemotePC. An unknown or null
            // folder name falls to the RemotePC full-suite default.
            switch (assemblyFolderName?.ToLowerInvariant())
            {
                case "remotepc":
                    ProductInfo.ProductPrefix = "RPC";
                    ProductInfo.SetupType = SetupTypeEnum.FullSuite;
                    ProductInfo.ProductType = ProductTypeEnum.RemotePC;
                    return "RemotePC";
                case "remotepc viewer":
                    ProductInfo.ProductPrefix = "RPCV";
                    ProductInfo.SetupType = SetupTypeEnum.ViewerOnly;
                    ProductInfo.ProductType = ProductTypeEnum.RemotePC;
                    return "RemotePC Viewer";
                case "remotedesktop client":
                    ProductInfo.ProductPrefix = "RD";
                    ProductInfo.SetupType = SetupTypeEnum.FullSuite;
                    ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
                    return "RemoteDesktop";
                case "remotedesktop viewer":
                    ProductInfo.ProductPrefix = "RDV";
                    ProductInfo.SetupType = SetupTypeEnum.ViewerOnly;
                    ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
                    return "RemoteDesktop Viewer";                
                default:
                    ProductInfo.ProductPrefix = "RPC";
                    ProductInfo.SetupType = SetupTypeEnum.FullSuite;
                    ProductInfo.ProductType = ProductTypeEnum.RemotePC;
                    return "RemotePC";
            }
        }
        #endregion
        /// <summary>
        /// UTF-8 bytes to Base64, so "1" becomes "MQ==". A null input throws from GetBytes, and
        /// nothing here catches it.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Never throws: invalid or null input is logged and "" is returned. Callers then see an
        /// empty string, so a failed decode of the host version later fails in Convert.ToInt32.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            string returnVal = string.Empty;
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                returnVal = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception while decoding [" + ex.ToString() + "]");

            }
            return returnVal;
        }

        /// <summary>
        /// Fills the shared fields from the parsed link object when its status is "200", writes
        /// per-host INI entries to RPCSettings.ini and builds strCmdLine. Unlike PrepareCmdArgs,
        /// this path does not call CreateMutex. Any exception ends the method through the outer
        /// catch, leaving strCmdLine unbuilt.
        /// </summary>
        private void PrepareCmdArgsWithJson()
        {
            try
            {
                if (CmdLineArgs != null)
                {
                    if (CmdLineArgs.status == "200")
                    {
                        IniFile iFile = new IniFile("RPCSettings.ini");
                        // This local shadows the static App.username field; the static receives
                        // the value further down, before the owner suffix is added.
                        string username = CmdLineArgs.username;
                        // ProxyTopic is the Base64 encoding of the owner topic id, not a decoded
                        // value. A null ownerTopicId throws in Base64Encode and ends the method.
                        ProxyTopic = Base64Encode(CmdLineArgs.ownerTopicId);
                        _HostPublicIP = Base64Decode(CmdLineArgs.host_publicip);
                        _ConnectionTimeStamp = CmdLineArgs.connectmsg_timestamp;
                        _InactivityTimeOut = CmdLineArgs.sessionIdleTimeout;
                        _Flag5 = CmdLineArgs.flag5;
                        _Flag9 = CmdLineArgs.flag9;
                        WebLoggedinUser = CmdLineArgs.webLoginUser;

                        // Proxies come from this JSON field alone; an empty field leaves the five
                        // proxy fields unchanged.
                        PopulateBestProxy(CmdLineArgs.proxy);

                        IsHostKeySet = CmdLineArgs.show_key_prompt;
                        IsWinAuthSet = CmdLineArgs.sys_auth;
                        IsHostOSSet = CmdLineArgs.host_os;
                        HostVersion = Base64Decode(CmdLineArgs.hostVersion);
                        // Empty prompt and authentication flags default to "0" so later string
                        // comparisons see a definite value.
                        if (string.IsNullOrEmpty(IsHostKeySet))
                            IsHostKeySet = "0";
                        if (string.IsNullOrEmpty(IsWinAuthSet))
                            IsWinAuthSet = "0";
                        if (!string.IsNullOrEmpty(CmdLineArgs.hostOSVersion))
                        {
                            HostOSVersionDetail = Base64Decode(CmdLineArgs.hostOSVersion);
                        }
                        // Dots are stripped and the rest is read as one integer, so a decoded
                        // version 7.6.49 becomes 7649. An empty or non-numeric version throws
                        // FormatException here.
                        int intVersion = Convert.ToInt32(HostVersion.Replace(".", ""));
                        //We need to check if this is a topic start with the unit 5 and version 7649. From this version windows XP support removed.
                        HostDescription = CmdLineArgs.hostDesc;
                        ToPassHostDesc = string.Empty;
                        // All three branches URL-decode the description, turning "My+PC%21" into
                        // "My PC!". Only the last branch, for host OS values other than "1",
                        // checks for special characters, which may set isHostDescUnicode.
                        if (IsHostOSSet == "1" && intVersion >= 7649)
                        {
                            if (string.IsNullOrEmpty(_Flag5) || _Flag5 == "0")
                            {
                                HostDescription = HttpUtility.UrlDecode(CmdLineArgs.hostDesc);
                            }
                            else
                            {
                                HostDescription = HttpUtility.UrlDecode(CmdLineArgs.hostDesc);
                            }
                        }
                        else if (IsHostOSSet == "1" && intVersion < 7649)
                        {
                            HostDescription = HttpUtility.UrlDecode(CmdLineArgs.hostDesc);

                        }
                        else
                        {
                            HostDescription = HttpUtility.UrlDecode(CmdLineArgs.hostDesc);
                            if (!string.IsNullOrEmpty(HostDescription))
                                ZaldaRio.Utilities.IsSpecialCharacter(HostDescription, ref isHostDescUnicode);
                        }
                        Log.WriteErrorLog("HostDesc: " + HostDescription.ToString());

                        // An empty host IP is replaced with the Base64 of a fixed address so that
                        // position in strCmdLine is never blank. A null value is not equal to ""
                        // and passes through.
                        if (CmdLineArgs.hostIp == "")
                        {
                            byte[] bytesTopublicIPihost = System.Text.Encoding.UTF8.GetBytes("1.1.1.1");
                            CmdLineArgs.hostIp = System.Convert.ToBase64String(bytesTopublicIPihost, Base64FormattingOptions.None);
                        }

                        // Fixed bytes, Base64-encoded into the third field of strCmdLine.
                        byte[] PassKeyBytes = System.Text.Encoding.UTF8.GetBytes("0000");
                        ViewerToken = CmdLineArgs.viewerAccessToken;

                        MachineId = CmdLineArgs.macId;
                        App.username = username;
                        iFile.Write("userTopicID", username, "WebLauncher");
                        OwnerTopicId = CmdLineArgs.ownerTopicId;
                        BrokerServer = CmdLineArgs.brokerServer;
                        HostOSType = CmdLineArgs.host_os;
                        // These entries go in an INI section named after the host description, so
                        // each host keeps its own HostOS and TokenOwner. TokenOwner stores the
                        // username after Base64 decoding.
                        iFile.Write("HostOS", IsHostOSSet.ToString(), HostDescription);
                        iFile.Write("TokenOwner", Base64Decode(username), HostDescription);

                        // When the user is not the owner, the owner id is appended after a pipe:
                        // "abc" and "xyz" become "abc|xyz". Only strCmdLine sees this combined
                        // form.
                        if (!username.Equals(CmdLineArgs.ownerTopicId))
                        {
                            username = username + "|" + CmdLineArgs.ownerTopicId; ;
                        }
                        Log.WriteErrorLog("Username @: " + username);

                        bool isUnicode = false;
                        string preResult = string.Empty;
                        // preResult is Base64 either way. For Unicode text it is ConvertToBase64's
                        // output, and the UnicodeHD entry goes in a section named by that Base64.
                        // Otherwise EncryptPasswords Base64-encodes the UTF-8 bytes, and UnicodeHD
                        // goes in the plain-description section.
                        string hostDescToBase64 = ZaldaRio.Utilities.ConvertToBase64(HostDescription, ref isUnicode);

                        if (isUnicode == true)
                        {
                            isHostDescUnicode = true;
                            preResult = hostDescToBase64;
                            iFile.Write("UnicodeHD", "1", hostDescToBase64);
                        }
                        else
                        {
                            EncryptPasswords(HostDescription, ref preResult);
                            iFile.Write("UnicodeHD", "0", HostDescription);
                        }

                        try
                        {
                            // Field order: user, machine id, pass key, description, new-user flag,
                            // proxy flag, broker server, host IP, description again, sound flag,
                            // host version (still Base64), host OS version, Base64 of "1", viewer
                            // token.
                            strCmdLine = username + " " + CmdLineArgs.macId + " " + System.Convert.ToBase64String(PassKeyBytes, Base64FormattingOptions.None) + " " + preResult +
                         " " + CmdLineArgs.isNewUser + " " + CmdLineArgs.isProxyEnabeld + " " + CmdLineArgs.brokerServer + " " + CmdLineArgs.hostIp +
                         " " + preResult + " " + CmdLineArgs.isSoundEnabled +
                          " " + CmdLineArgs.hostVersion + " " + CmdLineArgs.hostOSVersion + " " + Base64Encode("1") + " " + CmdLineArgs.viewerAccessToken;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("command line prepare " + ex.Message);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("No proper commanline arguments");
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteErrorLog("Prepare commandline args: " + ex.ToString());
            }
        }

        /// <summary>
        /// Decodes the Base64 list, splits it on commas and keeps the part before the first colon
        /// of each entry. For example, "a:443,b:80" sets FirstBestproxy to "a" and Secondbestproxy
        /// to "b". Invalid Base64 decodes to "", which splits to one empty entry, so FirstBestproxy
        /// becomes "".
        /// </summary>
        private void PopulateBestProxy(string bestproxy)
        {
            try
            {
                if (!string.IsNullOrEmpty(bestproxy))
                {
                    string[] strARRBestProxy = Base64Decode(bestproxy).Split(',');
                    for (int idx = 1; idx <= strARRBestProxy.Length; idx++)
                    {
                        string[] strProxy = strARRBestProxy[idx - 1].Split(new Char[] { ':' });
                        switch (idx)
                        {
                            case 1: FirstBestproxy = strProxy[0];
                                break;
                            case 2: Secondbestproxy = strProxy[0];
                                break;
                            case 3: Thirdbestproxy = strProxy[0];
                                break;
                            case 4: Fourthbestproxy = strProxy[0];
                                break;
                            case 5: Fifthbestproxy = strProxy[0];
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ PopulateBestProxy : " + ex.ToString());
            }
        }

        /// <summary>
        /// Parses the comma-separated web response. Field 0 holds the status, fields 1 to 16 sit at
        /// fixed positions, and later fields are matched by key name. For each field only the text
        /// between the first and second colon is kept, so "key:host:8080" yields "host". The named
        /// extras are read before the host description is decoded because that branch reads _Flag5.
        /// </summary>
        private void PrepareCmdArgs(string[] CmdLineArray)
        {
            try
            {
                // The first field must contain a colon followed by "200", as in x:200; anything
                // else leaves every field unchanged.
                string[] str = CmdLineArray[0].Split(new Char[] { ':' });
                string[] userTopic = null;
                string[] ownerTopic = null;
                string[] macId = null;
                string[] hostDesc = null;
                string[] isNewUser = null;
                string[] isProxyEnabled = null;
                string[] brokerServer = null;
                string[] hostIp = null;
                string[] isSoundEnabled = null;
                string[] hostVersion = null;
                string[] hostOSVersion = null;
                string[] viewerToken = null;
                string[] bestProxy = null;
                string[] showKeyPrompt = null;
                string[] sysAuth = null;
                string[] hostOS = null;
                string[] extraParam = null;
                if (str.Length > 1)
                {
                    //Array Index - 1 => Status
                    if (str[1] == "200")
                    {
                        try
                        {
                            // Each positional field is split on ':' and read later at index 1. A
                            // response with fewer than 17 fields throws IndexOutOfRangeException
                            // here and lands in the catch below.
                            userTopic = CmdLineArray[1].Split(new Char[] { ':' });
                            ownerTopic = CmdLineArray[2].Split(new Char[] { ':' });
                            macId = CmdLineArray[3].Split(new Char[] { ':' });
                            hostDesc = CmdLineArray[4].Split(new Char[] { ':' });
                            isNewUser = CmdLineArray[5].Split(new Char[] { ':' });
                            isProxyEnabled = CmdLineArray[6].Split(new Char[] { ':' });
                            brokerServer = CmdLineArray[7].Split(new Char[] { ':' });
                            hostIp = CmdLineArray[8].Split(new Char[] { ':' });
                            isSoundEnabled = CmdLineArray[9].Split(new Char[] { ':' });
                            hostVersion = CmdLineArray[10].Split(new Char[] { ':' });
                            hostOSVersion = CmdLineArray[11].Split(new Char[] { ':' });
                            viewerToken = CmdLineArray[12].Split(new Char[] { ':' });
                            bestProxy = CmdLineArray[13].Split(new Char[] { ':' });
                            hostOS = CmdLineArray[14].Split(new Char[] { ':' });
                            showKeyPrompt = CmdLineArray[15].Split(new Char[] { ':' });
                            sysAuth = CmdLineArray[16].Split(new Char[] { ':' });
                            // The loop visits indices 16 to Length-1, starting with the sysAuth
                            // field parsed above. A 20-field response gives lenOfArray 4 and
                            // visits 16, 17, 18 and 19.
                            int lenOfArray = CmdLineArray.Length - 16;
                            for (int idx = 1; idx <= lenOfArray; idx++)
                            {
                                extraParam = CmdLineArray[idx + 15].Split(new Char[] { ':' });
                                // A field without a colon throws on extraParam[1]. It is logged
                                // and the loop continues with the next field.
                                try
                                {
                                    if (extraParam[0] == "host_publicip")
                                    {
                                        _HostPublicIP = Base64Decode(extraParam[1]);
                                    }
                                    if (extraParam[0] == "connectmsg_timestamp")
                                    {
                                        _ConnectionTimeStamp = extraParam[1];
                                    }
                                    if (extraParam[0] == "sessionIdleTimeout")
                                    {
                                        _InactivityTimeOut = extraParam[1];
                                    }
                                    if (extraParam[0] == "flag5")
                                    {
                                        _Flag5 = extraParam[1];
                                    }
                                    if (extraParam[0] == "flag9")
                                    {
                                        _Flag9 = extraParam[1];
                                    }
                                    if (extraParam[0] == "webLoginUser")
                                    {
                                        WebLoggedinUser = extraParam[1];
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Log.WriteErrorLog("Exception @ prepare command line: " + ex.ToString());
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // A short response ends the method with _HostPublicIP cleared and
                            // strCmdLine untouched.
                            Log.WriteErrorLog("Parsing Exception." + ex.ToString());
                            _HostPublicIP = string.Empty;
                            return;
                        }
                        try
                        {
                            // A proxy field without a colon throws on bestProxy[1], and the catch
                            // at the end of this block logs it, so no later field is set.
                            if (!string.IsNullOrEmpty(bestProxy[1]))
                            {
                                string[] strARRBestProxy = Base64Decode(bestProxy[1]).Split(',');
                                for (int idx = 1; idx <= strARRBestProxy.Length; idx++)
                                {
                                    string[] strProxy = strARRBestProxy[idx - 1].Split(new Char[] { ':' });
                                    switch (idx)
                                    {
                                        case 1: FirstBestproxy = strProxy[0];
                                            break;
                                        case 2: Secondbestproxy = strProxy[0];
                                            break;
                                        case 3: Thirdbestproxy = strProxy[0];
                                            break;
                                        case 4: Fourthbestproxy = strProxy[0];
                                            break;
                                        case 5: Fifthbestproxy = strProxy[0];
                                            break;
                                    }
                                }
                            }

                            IsHostKeySet = showKeyPrompt[1];
                            IsWinAuthSet = sysAuth[1];
                            IsHostOSSet = hostOS[1];
                            HostVersion = Base64Decode(hostVersion[1]);
                            if (!string.IsNullOrEmpty(hostOSVersion[1]))
                            {
                                HostOSVersionDetail = Base64Decode(hostOSVersion[1]);
                            }
                            int intVersion = Convert.ToInt32(HostVersion.Replace(".", ""));
                            //We need to check if this is a topic start with the unit 5 and version 7649. From this version windows XP support removed.
                            HostDescription = hostDesc[1];
                            ToPassHostDesc = string.Empty;
                            // Unlike the JSON path, a set flag5 on newer hosts marks the
                            // description as Unicode directly.
                            if (IsHostOSSet == "1" && intVersion >= 7649)
                            {
                                if (string.IsNullOrEmpty(_Flag5) || _Flag5 == "0")
                                {
                                    HostDescription = HttpUtility.UrlDecode(hostDesc[1]);
                                }
                                else
                                {
                                    HostDescription = HttpUtility.UrlDecode(hostDesc[1]);
                                    isHostDescUnicode = true;
                                }
                            }
                            else if (IsHostOSSet == "1" && intVersion < 7649)
                            {
                                HostDescription = HttpUtility.UrlDecode(hostDesc[1]);

                            }
                            else
                            {
                                HostDescription = HttpUtility.UrlDecode(hostDesc[1]);
                                if (!string.IsNullOrEmpty(HostDescription))
                                    ZaldaRio.Utilities.IsSpecialCharacter(HostDescription, ref isHostDescUnicode);
                            }
                            Log.WriteErrorLog("HostDesc: " + HostDescription.ToString());

                            if (hostIp[1] == "")
                            {
                                byte[] bytesTopublicIPihost = System.Text.Encoding.UTF8.GetBytes("1.1.1.1");
                                hostIp[1] = System.Convert.ToBase64String(bytesTopublicIPihost, Base64FormattingOptions.None);
                            }

                            byte[] PassKeyBytes = System.Text.Encoding.UTF8.GetBytes("0000");
                            // This path writes its per-host entries to Path.INI, while the JSON
                            // path uses RPCSettings.ini.
                            IniFile iFile = new IniFile("Path.INI");
                            ViewerToken = viewerToken[1];
                            MachineId = macId[1];
                            username = userTopic[1];
                            OwnerTopicId = ownerTopic[1];
                            BrokerServer = brokerServer[1];
                            HostOSType = hostOS[1];
                            iFile.Write("HostOS", IsHostOSSet.ToString(), HostDescription);
                            iFile.Write("TokenOwner", Base64Decode(userTopic[1]), HostDescription);

                            // Same suffix rule as the JSON path: "abc" with owner "xyz" becomes
                            // "abc|xyz" in strCmdLine.
                            if (!userTopic[1].Equals(ownerTopic[1]))
                            {
                                HostOSType = hostOS[1];
                                iFile.Write("HostOS", IsHostOSSet.ToString(), HostDescription);
                                iFile.Write("TokenOwner", Base64Decode(userTopic[1]), HostDescription);
                                userTopic[1] = userTopic[1] + "|" + ownerTopic[1];
                            }
                            // Runs after HostDescription is final because the event and mutex
                            // names include it, and it may terminate the process.
                            CreateMutex();

                            bool isUnicode = false;
                            string preResult = string.Empty;
                            string hostDescToBase64 = ZaldaRio.Utilities.ConvertToBase64(HostDescription, ref isUnicode);
                            if (isUnicode)
                            {
                                isHostDescUnicode = true;
                                preResult = hostDescToBase64;
                                iFile.Write("UnicodeHD", "1", hostDescToBase64);
                            }
                            else
                            {
                                EncryptPasswords(HostDescription, ref preResult);
                                iFile.Write("UnicodeHD", "0", hostDescToBase64);
                            }

                            // Same fourteen-field layout as the JSON path; hostVersion[1] is the
                            // raw Base64 field, not the decoded HostVersion.
                            strCmdLine = userTopic[1] + " " + macId[1] + " " + System.Convert.ToBase64String(PassKeyBytes, Base64FormattingOptions.None) + " " + preResult + " " + isNewUser[1]
                           + " " + isProxyEnabled[1] + " " + brokerServer[1] + " " + hostIp[1] + " " + preResult + " " + isSoundEnabled[1]
                            + " " + hostVersion[1] + " " + hostOSVersion[1] + " " + Base64Encode("1") + " " + viewerToken[1];
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("command line prepare " + ex.Message);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("No proper commanline arguments");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Prepare commandline args: " + ex.ToString());
            }
        }

        /// <summary>
        /// Keeps one launcher per host description. The first named event lets a second launch
        /// signal the one already running. The named mutex ends any launch whose mutex name is
        /// already held. Failures in either step are logged or swallowed, and startup continues.
        /// </summary>
        private void CreateMutex()
        {
            try
            {
                bool eventCreatedNew;
                // The event name is a predefined prefix plus HostDescription. createdNew is false
                // only when another process already holds an event with this name.
                EventWaitHandle _eventWait = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_HOSTKEY_POPUP_BRINGFRONT + HostDescription, out eventCreatedNew);
                // The existing event is set; as a manual-reset event it stays signaled until
                // reset. This process then exits. A newly created event is closed straight away,
                // so holding it is left to the other process.
                if (eventCreatedNew == false)
                {
                    _eventWait.Set();
                    Log.WriteErrorLog("Application Environment.Exit Called from CreateMutex");
                    Environment.Exit(0);
                    App.Current.Shutdown(0);
                }
                else
                    _eventWait.Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Host keypopup bring front " + ex.Message);
            }
            try
            {
                bool createdNew;
                // Created initially owned with the name ProductInfo.Name + "WebLauncherMutex" +
                // HostDescription. For host "Office", a second launcher finds the name taken, gets
                // createdNew false and exits.
                mutex = new Mutex(true, ProductInfo.Name + "WebLauncherMutex" + HostDescription, out createdNew);
                if (createdNew == false)
                {
                    Log.WriteErrorLog("Application Environment.Exit Called from CreateMutex ,was failed");
                    Environment.Exit(0);
                    App.Current.Shutdown(0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only Base64-encodes the UTF-8 bytes, so "PC" becomes "UEM=". The result goes back
        /// through the ref parameter.
        /// </summary>
        public static void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] vPasswordBytes = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = System.Convert.ToBase64String(vPasswordBytes, Base64FormattingOptions.None);
        }

        /// <summary>
        /// Posts form data and returns true only when the response was read. On an exception,
        /// result keeps the caller's value. A response that is not 200 but does not throw sets
        /// result to "NO INTERNET".
        /// </summary>
        internal bool ExecuteURL(string url, ref string result, string postData)
        {
            bool status = true;
            try
            {
                // This setting is process-wide and applies to every later request made through
                // ServicePointManager.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // 12000 ms, that is 12 seconds, applies to getting the request stream and the
                // response.
                req.Timeout = 12000;
                req.Method = "POST";
                // ASCII encoding turns each non-ASCII character into '?', so the body length
                // always equals the character count.
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(postData);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = bytes.Length;
                System.IO.Stream os = req.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);
                os.Close();
                // GetResponse throws WebException for 4xx and 5xx statuses, so those go to the
                // catch. The else branch only sees other statuses, such as 204.
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                if (resp != null && resp.StatusCode == HttpStatusCode.OK)
                {
                    var stream = new System.IO.StreamReader(resp.GetResponseStream());
                    result = stream.ReadToEnd();
                    resp.Close();
                    stream.Close();
                }
                else
                {
                    result = "NO INTERNET";
                    status = false;
                    Log.WriteErrorLog("Not able to download -- No internet");
                }
            }
            catch (Exception ex)
            {
                status = false;
                Log.WriteErrorLog("Exeption in ExecuteURL: " + ex.Message);
            }
            return status;
        }

        /// <summary>
        /// to Get Mac Address
        /// </summary>
        /// <returns>The use Mac Address</returns>
        public static string GetMACAddress(string PrevMACID)
        {
            // Returns a stored ID first. Otherwise it prefers a physical adapter whose address
            // equals PrevMACID, and then falls back to the first address seen. PrevMACID must not
            // be null, because Trim on it is outside any try block. Addresses come without
            // separators, and "" is returned when nothing is found.
            string sMac = string.Empty;
            IniFile iFile = new IniFile("RPCSettings.ini");
            // A whitespace-only stored ID trims to "" and counts as missing.
            sMac = iFile.Read("ID", "General Settings");
            sMac = sMac.Trim();
            if (!string.IsNullOrEmpty(sMac))
                return sMac;
            //if the earlier mac is not empty , priortize mac with that match
            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string MacBeforeBlank = string.Empty;
                try
                {
                    // WMI rows are limited to adapters with both a MAC address and a PNP device
                    // id. Only ids containing "PCI\" are kept.
                    ManagementObjectSearcher MBMACAddress = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject objMac in MBMACAddress.Get())
                    {
                        //VPN Miniport pnp doesn't contain PCI
                        if (objMac["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {

                            sMac = (objMac["MACAddress"]).ToString();
                            // Colons are removed so the value compares with PrevMACID:
                            // "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E".
                            sMac = sMac.Replace(":", string.Empty);
                            // On a match the loop stops with sMac still set. Otherwise the first
                            // PCI address is remembered and sMac is cleared, so after the loop
                            // sMac is non-empty only on a match.
                            if (PrevMACID == sMac)
                            {
                                MacBeforeBlank = sMac;
                                break;
                            }
                            if (string.IsNullOrEmpty(MacBeforeBlank.Trim()))
                                MacBeforeBlank = sMac;
                            sMac = string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                // The interface list is used only when WMI gave no match, including when the query
                // threw. GetPhysicalAddress().ToString() already has no separators.
                if (string.IsNullOrEmpty(sMac.Trim()))
                {
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (sMac != string.Empty)
                            break;
                        IPInterfaceProperties adapterProperties = nic.GetIPProperties();
                        sMac = nic.GetPhysicalAddress().ToString();
                        if (PrevMACID == sMac)
                        {
                            MacBeforeBlank = sMac;
                            break;
                        }
                        // Only the first non-empty address is remembered. An interface with an
                        // empty address, such as loopback, leaves the fallback unset.
                        if (string.IsNullOrEmpty(MacBeforeBlank.Trim()))
                            MacBeforeBlank = sMac;
                        sMac = string.Empty;
                    }
                }
                // The chosen value is either the match or the first address seen; when both are
                // empty, the empty sMac is returned.
                if (!string.IsNullOrEmpty(MacBeforeBlank.Trim()))
                    sMac = MacBeforeBlank;
            }
            else
            {
                try
                {
                    // With no previous ID, the first PCI adapter's address is taken as is.
                    ManagementObjectSearcher MBMACAddress = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject objMac in MBMACAddress.Get())
                    {
                        //VPN Miniport pnp doesn't contain PCI
                        if (objMac["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            sMac = (objMac["MACAddress"]).ToString();
                            sMac = sMac.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                if (string.IsNullOrEmpty(sMac.Trim()))
                {
                    // Takes the first interface with a non-empty address. An empty address from
                    // the first interface lets the loop go on, the second interface's address is
                    // stored, and the check at the top of the next pass breaks out.
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (sMac != string.Empty)
                            break;
                        IPInterfaceProperties adapterProperties = nic.GetIPProperties();
                        sMac = nic.GetPhysicalAddress().ToString();
                    }
                }
            }
            return sMac;
        }        
    }
}
