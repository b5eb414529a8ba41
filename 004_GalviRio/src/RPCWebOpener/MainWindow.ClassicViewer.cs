using Microsoft.Win32;
using Newtonsoft.Json;
using CalvaBexAppLauncher;
using ZaldaRio;
using ZaldaRio.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RPCWebOpener
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public  string ParseWebException(WebException ex)
        {
            string sStatus = string.Empty;
            try
            {
                string sErrMsg = string.Empty;
                string sDes = string.Empty;
                string dataToParse = string.Empty;
                Stream stream = null;
                StreamReader sr = null;

                var timedOutMessage = "The operation has timed out";
                var notFoundMessage = "The remote server returned an error: (404) Not Found.";


                if (ex.Message.ToString().Equals(timedOutMessage, StringComparison.OrdinalIgnoreCase))
                {
                    sErrMsg = timedOutMessage;
                }
                else if (ex.Message.ToString().Equals(notFoundMessage, StringComparison.OrdinalIgnoreCase))
                {
                    sErrMsg = notFoundMessage;
                }
                else if (ex.Response != null)
                {
                    if (String.IsNullOrWhiteSpace(ex.Response.ToString()))
                    {
                        return sStatus;
                    }
                    using (stream = ex.Response.GetResponseStream())
                    {
                        using (sr = new StreamReader(stream))
                        {
                            dataToParse = sr.ReadToEnd();
                            Log.WriteErrorLog("PWE [" + dataToParse+ "]");
                            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();

                            js.MaxJsonLength = Int32.MaxValue;

                            ICollection resultObjects = js.DeserializeObject(dataToParse) as ICollection;
            
                            object statusValue;
                            if (resultObjects != null && ((Dictionary<string, object>)resultObjects).TryGetValue("status", out statusValue) && statusValue != null)
                            {
                                sErrMsg = statusValue.ToString();
                                WebExceptionResponse webm = js.Deserialize<WebExceptionResponse>(dataToParse);
                                    sDes = webm.errors.FirstOrDefault()?.description;

                            }
                        }
                    }
                }
                else if (ex.Message != null)
                {
                    sErrMsg = ex.Message.ToString();
                }
                else
                {
                    sErrMsg = ex.ToString();
                }

                if (sErrMsg.ToLower() == "forbidden" && sDes.ToLower() == "ip blocked")
                {
                    sStatus = "ip blocked";
                    DisplayIPBlockedMessage();
                }

            }
            catch (Exception e)
            {
                Log.WriteErrorLog("Exception at ParseWebException " + e.ToString());
            }
            return sStatus;
        }

        private void DisplayIPBlockedMessage()
        {
            try
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    string sPublicIP = "";
                    IniFile ini = new IniFile("RPCSettings.ini");
                    if (string.IsNullOrEmpty(ini.Read("IP", RPC_INI_SEC_GEN)))
                    {
                        string szPublicIP = GetPublicIP();
                        if (!string.IsNullOrEmpty(szPublicIP))
                        {
                            ini.Write("IP", szPublicIP.Trim('\n'), RPC_INI_SEC_GEN);
                            sPublicIP = ini.Read("IP", RPC_INI_SEC_GEN);
                        }
                    }
                    else
                    {
                        sPublicIP = ini.Read("IP", RPC_INI_SEC_GEN);
                    }
                    Log.WriteErrorLog("PublicIP " + sPublicIP);

                    string strMessage1 = strings.String_AccessDeniedIP;
                    string strMessage2 = strings.String_ContactAdmin;
                    string dispMessage = strMessage1 + " " + sPublicIP.ToString() + " " + strMessage2;

                    Am.Hide();
                    var dlg = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                    dlg.txtMessage.Text = dispMessage;
                    dlg.txtMessage.Foreground = Brushes.Red;
                    dlg.txtMessage.FontWeight = FontWeights.SemiBold;
                    dlg.ShowDialog();
                }
            ));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception at DisplayIPBlockedMessage " + ex.ToString());
            }
        }

        public void LauchRPCCoreViewer(string cmdLine)
        {
            // the saved host login's password goes to the log masked
            Log.WriteErrorLog("CoreViewer Command Line : " + (string.IsNullOrEmpty(PKPassword) ? cmdLine : cmdLine.Replace(" " + PKUsername + " " + PKPassword, " " + PKUsername + " ***")));
            try
            {
                string CoreViewerPath = GetCoreViewerPath();


                if (!string.IsNullOrEmpty(CoreViewerPath))
                {

                    Log.WriteErrorLog("Launch CoreViewer : " + CoreViewerPath);

                    ProcessStartInfo psiView = new ProcessStartInfo(CoreViewerPath, cmdLine);
                    psiView.LoadUserProfile = true;
                    psiView.UseShellExecute = true;

                    if(cmdLine == "H265")
                    {
                        Process objProcess = Process.Start(psiView);
                        Log.WriteErrorLog("CoreViewer Launched for H265 Pid : " + objProcess.Id);
                    }
                    else
                    {
                        App.viewerProcess = Process.Start(psiView);
                        Log.WriteErrorLog("CoreViewer Launched Pid : " + App.viewerProcess.Id);
                        App.bLaunchedClassicCoreViewer = true;
                        int ClassicViewerPid = App.viewerProcess.Id;
                        App.viewerProcess.EnableRaisingEvents = true;
                        App.viewerProcess.Exited += new EventHandler(CoreViewerProcess_Exited);
                    }                    
                }
            }
            catch (Exception ex)
            {
                Am.Close();
                Environment.Exit(0);
                Log.WriteErrorLog("Exception while launching CoreViewer " + ex.ToString());
            }
        }

        //Event handler for Exited Event of classic Viewer
        private void CoreViewerProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                Log.WriteErrorLog("Classic CoreViewerProcess Exited.");
                //Wait is required to set the message value in INI from Viewer
                Thread.Sleep(5000);
                CloseLauncherOnViewerClose();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception CoreViewerProcess_Exited " + ex.ToString());
            }
        }

        private string GetCoreViewerPath()
        {
            string CoreViewerPath = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(App.RPCInstallationPath.TrimEnd('\\')))
                {
                    string sPf86 = string.Empty;

                    sPf86 = System.Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");

                    // if windows is 32bit	
                    if (string.IsNullOrEmpty(sPf86) || sPf86.Equals("%ProgramFiles(x86)%"))
                    {
                        App.RPCInstallationPath = System.Environment.ExpandEnvironmentVariables("%ProgramFiles%") + "\\" + ProductInfo.Name + " Viewer\\";
                    }
                    else
                    {
                        App.RPCInstallationPath = sPf86 + "\\" + ProductInfo.Name + " Viewer\\";

                        if (!Directory.Exists(App.RPCInstallationPath))
                        {
                            App.RPCInstallationPath = sPf86 + "\\" + ProductInfo.Name + "\\";
                        }
                    }

                    bool isLaunchLegacyApp = false;

                    if (IntPtr.Size == 4)
                    {
                        isLaunchLegacyApp = false;
                    }
                    else
                    {
                        isLaunchLegacyApp = true;
                    }
                    if(isLaunchLegacyApp)
                    {
                        if (IsUDPdllsExists())
                        {
                            CoreViewerPath = (App.RPCInstallationPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CoreViewer));
                        }
                        else
                        {
                            CoreViewerPath = (App.RPCInstallationPath + "legacy\\" + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CoreViewer));
                        }
                    }
                    else
                    {
                        CoreViewerPath = (App.RPCInstallationPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CoreViewer));
                    }
                }
                else
                {
                    bool isLaunchLegacyApp = false;

                    if (IntPtr.Size == 4)
                    {
                        isLaunchLegacyApp = false;
                    }
                    else
                    {
                        isLaunchLegacyApp = true;
                    }
                    if (isLaunchLegacyApp)
                    {
                        if (IsUDPdllsExists())
                        {
                            CoreViewerPath = (App.RPCInstallationPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CoreViewer));
                        }
                        else
                        {
                            CoreViewerPath = (App.RPCInstallationPath + "legacy\\" + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CoreViewer));
                        }
                    }
                    else
                    {
                        CoreViewerPath = (App.RPCInstallationPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CoreViewer));
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteErrorLog("Exception @GetCoreViewerPath" + e.ToString());
            }

            return CoreViewerPath;
        }

        public bool IsUDPdllsExists()
        {
            bool retVal = false;
            try
            {
                string avcodec = App.RPCInstallationPath + "\\avcodec-59.dll";
                string avfilter = App.RPCInstallationPath + "\\avfilter-8.dll";
                string avformat = App.RPCInstallationPath + "\\avformat-59.dll";
                bool bavcodec = false, bavfilter = false, bavformat = false;
                if (File.Exists(avcodec))
                {
                    bavformat = true;
                }
                if (File.Exists(avfilter))
                {
                    bavfilter = true;
                }
                if (File.Exists(avformat))
                {
                    bavcodec = true;
                }
                if (bavcodec && bavfilter && bavformat)
                {
                    retVal = true;
                }
            }
            catch (Exception) { }

            return retVal;
        }

        public void GetUserTypeJson()
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                
                string User_Info = "";

                string userurl = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetUserInfoUrl);
                string data = "token=" + HttpUtility.UrlEncode(App.ViewerToken) + "&proxy_topic=" + Base64Decode(App.username);
                data += SetupProductTypeMapping.GetInstance.AppendProductCode();

                if (ExecuteURL(userurl, ref User_Info, data))

                {
                    Log.WriteErrorLog("result : " + User_Info);

                    NewUserTypeJson userTypeResponse = null;
                    user_type_infoJson userTypeDetails = null;

                    if (!string.IsNullOrEmpty(User_Info))
                    {
                        try
                        {
                            userTypeResponse = JsonConvert.DeserializeObject<NewUserTypeJson>(User_Info);
                        }
                        catch (Exception) { }

                        if (userTypeResponse != null && userTypeResponse.message != null)
                        {
                           string _userType = string.Empty;

                            if(!string.IsNullOrEmpty(userTypeResponse.message.user_type_info))
                            {
                                try
                                {
                                    userTypeDetails = JsonConvert.DeserializeObject<user_type_infoJson>(userTypeResponse.message.user_type_info);
                                }
                                catch (Exception) { }

                                if (userTypeDetails != null)
                                {
                                    App.userTypeInfoPerf.plan_desc = userTypeDetails.plan_desc;
                                    App.userTypeInfoPerf.first_name = userTypeDetails.first_name;
                                    App.userTypeInfoPerf.topic = userTypeDetails.topic;
                                    App.userTypeInfoPerf.userType = userTypeDetails.userType;

                                    App.IsUser = false;
                                    _userType = userTypeDetails.userType.ToLower();
                                    if (userTypeDetails.userType.ToLower() == "user") {
                                        App.IsUser = true;
                                    }

                                    App.IsAllowDeny = "0";

                                    if (userTypeDetails.plan_desc.ToLower() == "enterprise")
                                    {
                                        App.IsAllowDeny = "1";
                                    }

                                    App.IsFirstName = userTypeDetails.first_name;
                                    ini.Write("FirstName", App.IsFirstName, "General Settings");
                                    App.IsTopic = userTypeDetails.topic;
                                }
                            }

                            if (userTypeResponse.message.userComputerSettings != null)
                            {
                                App.userComputerSettingsPerf.file_transfer = userTypeResponse.message.userComputerSettings.file_transfer;
                                App.userComputerSettingsPerf.remote_reboot = userTypeResponse.message.userComputerSettings.remote_reboot;
                                App.userComputerSettingsPerf.sys_auth = userTypeResponse.message.userComputerSettings.sys_auth;
                                App.userComputerSettingsPerf.remote_print = userTypeResponse.message.userComputerSettings.remote_print;
                                App.userComputerSettingsPerf.enable_concurrent_remote_sessions = userTypeResponse.message.userComputerSettings.concurrent_remote_sessions;
                                App.userComputerSettingsPerf.video_chat_presession = userTypeResponse.message.userComputerSettings.video_chat_presession;
                                App.userComputerSettingsPerf.session_recording = userTypeResponse.message.userComputerSettings.session_recording;
                                App.userComputerSettingsPerf.remote_sound = userTypeResponse.message.userComputerSettings.remote_sound;

                                int hostOSType = 0;
                                int.TryParse(App.HostOSType, out hostOSType);
                                if (userTypeDetails != null && userTypeDetails.plan_desc.ToLower() == "enterprise" && hostOSType != (int)HostOSList.OSIDApple)
                                    App.IsWinAuthSet = App.userComputerSettingsPerf.sys_auth;

                                if (userTypeResponse.message.userComputerSettings.remote_reboot == "1")
                                {
                                    ini.Write("RemoteReboot", "1", "WebLauncher");
                                }
                                else
                                {
                                    ini.Write("RemoteReboot", "0", "WebLauncher");
                                }

                                if (userTypeResponse.message.userComputerSettings.sys_auth == "1")
                                {
                                    App.hostfeatures.enableWindowsAuthentication = true;
                                    App.hostaccesscontrol.enableWindowsAuthentication = true;
                                }
                                
                                
                                ini.Write("BHS", "1", "WebLauncher");
                                ini.Write("BRI", "1", "WebLauncher");
                                

                                if(_userType == "sub user")
                                {
                                    if (!string.IsNullOrEmpty(userTypeResponse.message.userComputerSettings.file_transfer))
                                    {
                                        {
                                            if (userTypeResponse.message.userComputerSettings.file_transfer.ToString() == "1")
                                            {
                                                ini.Write("FTAllowed", "1", "WebLauncher");
                                                App.FTAllowed = true;
                                            }
                                            else
                                            {
                                                ini.Write("FTAllowed", "0", "WebLauncher");
                                                App.FTAllowed = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ini.Write("FTAllowed", "1", "WebLauncher");
                                        App.FTAllowed = true;
                                    }

                                    if (!string.IsNullOrEmpty(userTypeResponse.message.userComputerSettings.concurrent_remote_sessions))
                                    {
                                        ini.Write("concurrent_remote_sessions", userTypeResponse.message.userComputerSettings.concurrent_remote_sessions.ToString(), "WebLauncher");
                                    }


                                    if (!string.IsNullOrEmpty(userTypeResponse.message.userComputerSettings.remote_reboot))
                                    {
                                        ini.Write("RemoteReboot", userTypeResponse.message.userComputerSettings.remote_reboot.ToString(), "WebLauncher");
                                    }

                                    if (!string.IsNullOrEmpty(userTypeResponse.message.userComputerSettings.session_recording))
                                    {
                                        ini.Write("session_recording", userTypeResponse.message.userComputerSettings.session_recording.ToString(), "WebLauncher");
                                    }

                                    if (!string.IsNullOrEmpty(userTypeResponse.message.userComputerSettings.video_chat_presession))
                                    {
                                        ini.Write("video_chat_presession", userTypeResponse.message.userComputerSettings.video_chat_presession.ToString(), "WebLauncher");
                                    }

                                    if (!string.IsNullOrEmpty(userTypeResponse.message.userComputerSettings.remote_print))
                                    {
                                        ini.Write("remote_print", userTypeResponse.message.userComputerSettings.remote_print, "WebLauncher");
                                    }

                                    if (!string.IsNullOrEmpty(userTypeResponse.message.userComputerSettings.remote_sound))
                                    {
                                        ini.Write("ResumeSound", userTypeResponse.message.userComputerSettings.remote_sound.ToString(), "WebLauncher");
                                    }
                                }
                                else
                                {
                                    ini.Write("FTAllowed", "1", "WebLauncher");
                                    ini.Write("concurrent_remote_sessions", "1", "WebLauncher");
                                    ini.Write("RemoteReboot", "1", "WebLauncher");
                                    ini.Write("session_recording", "1", "WebLauncher");
                                    ini.Write("video_chat_presession", "1", "WebLauncher");
                                    ini.Write("remote_print", "1", "WebLauncher");
                                    ini.Write("ResumeSound", "1", "WebLauncher");
                                    App.FTAllowed = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Log.WriteErrorLog("Error getting user type: " + User_Info);
                }
            }
            catch (Exception e)
            {
                Log.WriteErrorLog("E @ GetUserType : " + e.ToString());
            }
        }

        private void PopulateUserTypeInINI(string userType, string fileTransfer)
        {
            try
            {

                IniFile ini = new IniFile("RPCSettings.ini");
                string sectionName = "";

                if (userType == "sub user")
                {
                    ini.Write("SubUser", "1", sectionName);
                    ini.Write("SuperAdmin", "0", sectionName);
                    ini.Write("User", "0", sectionName);
                    ini.Write("SubAdmin", "0", sectionName);
                    ini.Write("EntepriseUser", "1", "enterprise");
                }
                else if (userType == "user")
                {
                    ini.Write("User", "1", sectionName);
                    ini.Write("SubUser", "0", sectionName);
                    ini.Write("SuperAdmin", "0", sectionName);
                    ini.Write("SubAdmin", "0", sectionName);
                    ini.Write("GroupSubAdmin", "0", sectionName);
                    ini.Write("EntepriseUser", "0", "enterprise");
                }
                else if (userType == "admin sub user")
                {
                    ini.Write("SubAdmin", "1", sectionName);
                    ini.Write("SubUser", "0", sectionName);
                    ini.Write("User", "0", sectionName);
                    ini.Write("SuperAdmin", "0", sectionName);
                    ini.Write("EntepriseUser", "1", "enterprise");
                }
                else if (userType == "super admin")
                {
                    ini.Write("SuperAdmin", "1", sectionName);
                    ini.Write("SubUser", "0", sectionName);
                    ini.Write("User", "0", sectionName);
                    ini.Write("SubAdmin", "0", sectionName);
                    ini.Write("GroupSubAdmin", "0", sectionName);
                    ini.Write("EntepriseUser", "1", "enterprise");
                }

                string FTAllowed = "1";
                if (userType == "sub user" && !string.IsNullOrEmpty(fileTransfer))
                {
                    if (fileTransfer == "0")
                    {
                        FTAllowed = "0";
                    }
                }
                ini.Write("FTAllowed", FTAllowed, sectionName);

            }
            catch (Exception e)
            {
                Log.WriteErrorLog("E @ PopulateUserTypeInINI : " + e.ToString());
            }
            
        }

        public void WorkThreadFunction()
        {
            try
            {
                isClassicConnectionSuccess = false;

                IniFile ini = new IniFile("RPCSettings.ini");
                string[] ar = App.strCmdLine.Split(' ');

                string szHostDescriptionForEvent = string.Empty;
                szHostDescriptionForEvent = App.HostDescription;

                if (App.isHostDescUnicode)
                {
                    szHostDescriptionForEvent = Base64Encode(App.HostDescription);
                }

                EventWaitHandleSecurity security = new EventWaitHandleSecurity();
                string connectionType = TCP_CONNECTION;

                // for LAN Connections - Change connection type to GO_LAN                 
                if (!string.IsNullOrEmpty(App._HostPublicIP))
                {
                    string szHostPublicIP = string.Empty;
                    if (App._HostPublicIP.Contains(":"))
                    {
                        szHostPublicIP = App._HostPublicIP.Substring(0, App._HostPublicIP.IndexOf(':'));
                    }
                    else
                    {
                        szHostPublicIP = App._HostPublicIP;
                    }

                    string szUserPublicIP = string.Empty;
                    szUserPublicIP = ini.Read("IP", RPC_INI_SEC_GEN);

                    Log.WriteErrorLog("LAN Enhancement : Host Publp IP : " + szHostPublicIP + " Viewer IP : " + szUserPublicIP);
                    if (!string.IsNullOrEmpty(szUserPublicIP) && !string.IsNullOrEmpty(szHostPublicIP))
                    {
                        if (szUserPublicIP == szHostPublicIP)
                            connectionType = LAN_CONNECTION;
                        else
                            connectionType = TCP_CONNECTION;
                        connectionType += ":UNATTENDED";

                        Log.WriteErrorLog("LAN Enhancement : Public IP of Viewer : " + szUserPublicIP + ", Public IP of Host : " + szHostPublicIP + ", Connection going through : " + connectionType);
                    }

                    else
                    {
                        Log.WriteErrorLog("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                    }
                }
                else
                {
                    Log.WriteErrorLog("LAN Enhancement : Host Public IP is Empty.");
                }

                // for sheduler host => make tcp connection
                if (!string.IsNullOrEmpty(ResourceUid) && !string.IsNullOrEmpty(SchedulerUid))
                {
                    connectionType = TCP_CONNECTION;
                    connectionType += ":UNATTENDED";
                    Log.WriteErrorLog("LAN Enhancement : scheduler host making TCP connection as default");
                }
                
                // get user_type
                if (!App.bGetUserTypeCalled)
                {
                    ThreadStart objThreadStart = delegate { GetUserTypeJson(); };
                    App.GetUserTypeThread = new Thread(objThreadStart);
                    App.GetUserTypeThread.Start();
                }

                IniFile ini1 = new IniFile("RPCSettings.ini");

                // check http2 support
                if (connectionType.ToString().Contains(TCP_CONNECTION))
                {
                    Log.WriteErrorLog("DEBUG_LOG : Its TCP flow");
                    CheckH265SupportOrNot();

                    ThreadStart msgToStart = delegate { MessageTo(); };

                    App.MsgToThread = new Thread(msgToStart);
                    App.MsgToThread.Start();
                    App.MsgToThread.Join();
                }

                if (!App.bGetUserTypeCalled)
                {
                    App.GetUserTypeThread.Join();
                }

                if (!App.username.Equals(App.OwnerTopicId) && !string.IsNullOrEmpty(App.OwnerTopicId))
                {
                    if (!string.IsNullOrEmpty(App.FirstBestproxy))
                    {
                        if (App.FTAllowed)
                        {
                            ini1.Write("FTAllowed", "1", "WebLauncher");
                        }
                        else
                        {
                            ini1.Write("FTAllowed", "0", "WebLauncher");
                        }
                    }
                }
                else
                {
                    ini1.Write("FTAllowed", "1", "WebLauncher");
                    ini1.Write("RemoteReboot", "1", "WebLauncher");
                    ini1.Write("BRI", "1", "WebLauncher");
                    ini1.Write("BHS", "1", "WebLauncher");
                }
                PopulateFlag12Value();
                PopulateSchedulerHostDetails(this.ResourceSchedulerGroupItem);

                ini1.Write("Flag8", App.CmdLineArgs.flag8, Base64Decode(App.MachineId));

                bool isHostDescBase64 = false;
                var szHostDesc = ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref isHostDescBase64);
                ini1.Write("HostMachineID", Base64Decode(App.CmdLineArgs.macId), szHostDesc);

                var FTHostIPAddress = App.CmdLineArgs.hostIp;
                if (!string.IsNullOrEmpty(FTHostIPAddress))
                {
                    ini1.Write("FTHostIPAddress", Base64Decode(FTHostIPAddress), Base64Decode(App.MachineId));
                }

                App.strCmdLine = App.strCmdLine + " " + connectionType;

                // the saved host login goes to the CoreViewer, as the viewer hands it on
                string[] storedCred = VerifyStoredCred(App.HostDescription, App.IsHostKeySet, App.IsWinAuthSet);
                if (!string.IsNullOrEmpty(storedCred[1]) && !string.IsNullOrEmpty(storedCred[2]))
                {
                    PKUsername = EncryptCommandLinePara(storedCred[1]);
                    PKPassword = EncryptCommandLinePara(storedCred[2]);
                }

                if ((!string.IsNullOrEmpty(MainWindow.PKUsername) && !string.IsNullOrEmpty(MainWindow.PKPassword)))
                {
                    App.strCmdLine = App.strCmdLine + " " + MainWindow.PKUsername + " " + MainWindow.PKPassword;
                }

                try
                {
                    Log.WriteErrorLog(App.HostDescription.ToString());
                    string szoriginalHostDesc = string.Empty;
                    szoriginalHostDesc = App.HostDescription;
                    bool IsUnicode = false;
                    ZaldaRio.Utilities.ConvertToBase64(szoriginalHostDesc, ref IsUnicode);
                    byte[] newHostDesc = System.Text.Encoding.Unicode.GetBytes(szoriginalHostDesc);
                    string hostMachineId = Base64Decode(App.MachineId);
                    Log.WriteErrorLog("Going to Connect Machine MID [" + hostMachineId + "]");
                    IniFileForUnicode ini_path = new IniFileForUnicode("Path.INI");
                    IniFileForUnicode hostDescIni = new IniFileForUnicode("HostDesc.ini");

                    hostDescIni.WriteUnicode("HostDesc", System.Text.Encoding.Unicode.GetString(newHostDesc), hostMachineId);

                    Log.WriteErrorLog("After ini updation");
                }
                catch (Exception e)
                {
                    Log.WriteErrorLog("Exception in writing hostdesc in ini: " + e.ToString());
                }

                if (App.isHostDescUnicode)
                    App.strCmdLine += " HOSTDESC_UNICODE";
                App.strCmdLine += " LAUNCH_WEB";

                // Event1032 handling
                try
                {
                    Thread Event1032HandleThread = new Thread(Event1032Handle);
                    Event1032HandleThread.Start();
                    Log.WriteErrorLog("Started Event1032Handle");
                }
                catch (Exception e)
                {
                    Log.WriteErrorLog("Event10332Handle exception: " + e.ToString());
                }

                // Event1033 handling
                try
                {
                    Thread Event1033HandleThread = new Thread(Event1033Handle);
                    Event1033HandleThread.Start();
                    Log.WriteErrorLog("Started Event1033Handle");
                }
                catch (Exception e)
                {
                    Log.WriteErrorLog("Event1033Handle exception: " + e.ToString());
                }

                Log.WriteErrorLog("HostDesc: " + szHostDescriptionForEvent.ToString());
                ini.Write("Applauncher_ErrorMessage", "", szHostDescriptionForEvent);
                ini.Write("Applauncher_BlockConenctSeconds", "", szHostDescriptionForEvent);

                bool IsBase64 = false;
                string encPsd = string.Empty;
                string encHD = string.Empty;
                if (string.IsNullOrEmpty(App._Flag5))
                {
                    App._Flag5 = "0";
                }
                bool bIsUnicode = false;
                //check if UTF-16
                string szTemp = string.Empty;
                ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref bIsUnicode);
                if (bIsUnicode)
                {
                    ini.Write("HostOSDetails", App.HostOSVersionDetail, ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64));
                    IsBase64 = false;
                    IsBase64 = false;
                    ini.Write("HostOS", App.IsHostOSSet.ToString(), ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64));

                    IsBase64 = false;
                    encHD = ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64);
                    IsBase64 = false;
                    ini.Write("UnicodeHD", "1", Base64Decode(App.MachineId));

                    IsBase64 = false;
                    ini.Write("UnicodeHD", "1", ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64));
                    EncryptPasswords(encHD, ref encPsd);
                }
                else
                {
                    IsBase64 = false;
                    if (ZaldaRio.Utilities.IsSpecialCharacter(App.HostDescription, ref IsBase64))
                    {
                        IsBase64 = false;
                        ini.Write("HostOS", App.IsHostOSSet.ToString(), ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64));

                        ini.Write("UnicodeHD", "1", Base64Decode(App.MachineId));
                        IsBase64 = false;
                        ini.Write("UnicodeHD", "1", ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64));
                        IsBase64 = false;
                        ini.Write("UnicodeHD", "1", ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64));
                        IsBase64 = false;
                        ini.Write("HostOSDetails", App.HostOSVersionDetail, ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64));
                        IsBase64 = false;
                    }
                    else
                    {
                        ini.Write("HostOS", App.IsHostOSSet.ToString(), App.HostDescription);

                        ini.Write("HostOSDetails", App.HostOSVersionDetail, App.HostDescription);
                        ini.Write("UnicodeHD", "0", App.HostDescription);
                    }
                    encHD = App.HostDescription;
                    EncryptPasswords(App.HostDescription, ref encPsd);
                }

                ini.Write("HostMachineID", Base64Decode(App.MachineId), App.HostDescription);
                ini.Write("HostOS", App.IsHostOSSet.ToString(), Base64Decode(App.MachineId));
                ini.Write("UnicodeHD", "1", Base64Decode(App.MachineId));

                IsBase64 = false;
                ini.Write("UnicodeHD", "1", ZaldaRio.Utilities.ConvertToBase64(App.HostDescription, ref IsBase64));
                ini.Write("HostOSDetails", App.HostOSVersionDetail, Base64Decode(App.MachineId));

                try
                {
                    Log.WriteErrorLog("Loggedinemail: " + App.WebLoggedinUser.ToString());
                    Log.WriteErrorLog("OwnerTopicId: " + App.OwnerTopicId.ToString());
                    App.IsTopic.ToString();
                }
                catch (Exception e)
                {
                    Log.WriteErrorLog("Exception @ writing ini values: " + e.ToString());
                }

                try
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        if (App._Flag5 != null && App._Flag5 == "10")
                        {
                            Am.Hide();
                            RPCMessageBox objMsgBox = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                            objMsgBox.Width = 320;
                            objMsgBox.Height = 160;
                            objMsgBox.txtMessage.Width = 290;
                            objMsgBox.txtMessage.Text = strings.Strings_MaxConnReached;
                            objMsgBox.ShowDialog();
                            return;
                        }

                        string szPipe = "ApplauncherPipe_" + objHostDetails.macId;
                        ini.Write("Pipe", szPipe, objHostDetails.macId);

                        if (IsConnectToCoreViewerPipe)
                        {
                            //Start new thread to listen for coreviewer on appLauncher named pipe
                            Log.WriteErrorLog("Connecting and listening to coreviewer Pipe");
                            Thread listenCoreviewerThread = new Thread(() => ListenToCoreviewerPipe());
                            listenCoreviewerThread.SetApartmentState(ApartmentState.STA);
                            listenCoreviewerThread.Start();
                        }

                        LauchRPCCoreViewer(App.strCmdLine);
                    }
                ));
                }
                catch (Exception e)
                {
                    Log.WriteErrorLog("Exception @ launch/check coreviewer:" + e.ToString());
                }
 
                security.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule("Everyone", System.Security.AccessControl.EventWaitHandleRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                bool createdNew = true;
                string GlobalWaitForCloseEvent = PredefinedGlobalEvents.GetInstance.EVENT_WIATFOR_APPLAUNCHER_CLOSE + szHostDescriptionForEvent;

                EventWaitHandle waitForClose = new EventWaitHandle(false, EventResetMode.ManualReset, GlobalWaitForCloseEvent, out createdNew, security);

                Log.WriteErrorLog("WaitForAppLauncherClose Wait Event Created value " + createdNew.ToString());

                waitForClose.WaitOne(10 * 1000 * 18);

                Log.WriteErrorLog("Got event from CoreViewer WaitForAppLauncherClose closing " + szHostDescriptionForEvent);

                string strErrMsg = ini.Read("Applauncher_ErrorMessage", szHostDescriptionForEvent);

                Log.WriteErrorLog("Applauncher_ErrorMessage Value from INI : " + strErrMsg.ToString());



                if (ZaldaRio.Utilities.ContainsWithIgnoreCase(strErrMsg, "Success", StringComparison.OrdinalIgnoreCase) || (string.IsNullOrWhiteSpace(strErrMsg)))
                {
                   
                    isClassicConnectionSuccess = true;

                }

                if (!(string.IsNullOrEmpty(strErrMsg)))
                {
                    ParseMessageFromClassicViewer(strErrMsg, szHostDescriptionForEvent);
                }
                if (!(App.IsAuthenticationFail))
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        Am.Hide();
                    }));
                }

                if (!IsConnectToCoreViewerPipe) // No Deep Integration
                {
                    Log.WriteErrorLog("IsDeepIntegration = " + IsConnectToCoreViewerPipe.ToString() + " ,calling  Environment.Exit(0)");

                    Environment.Exit(0);
                    System.Windows.Application.Current.Shutdown();
                }

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("error wait for event " + ex.Message);
                Environment.Exit(0);
                System.Windows.Application.Current.Shutdown();
            }

        }

        private void CheckH265SupportOrNot()
        {
            try
            {
                LauchRPCCoreViewer("H265");
                EventWaitHandle waitForClose = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_H265_CHECK_COMPLETED);
                waitForClose.WaitOne(2000);
                Log.WriteErrorLog("Recevied event from coreviewer H265 CheckCompleted");
            }
            catch (Exception e)
            {
                Log.WriteErrorLog("E @ CheckH265SupportOrNot " + e.ToString());
            }
        }

        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {

            byte[] PwdBytes = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = Convert.ToBase64String(PwdBytes, Base64FormattingOptions.None);
        }

        public void DecryptPasswords(string encPwd, ref string decPwd)
        {

            byte[] msgBytes = Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(msgBytes);

        }
    }
}
