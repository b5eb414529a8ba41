/*
 * Decides how the viewer launches file transfer and performance sessions for a remote host, and
 * keeps a broker websocket open for the performance path. For file transfer it picks LAN mode when
 * the host's public IP matches the viewer's stored IP and the host's local IP answers a ping. It
 * then builds an encrypted, space-separated argument line, and
 * KillRunningFileTransferForPerformance relies on that token order when it matches running FT
 * viewer processes by machine ID. For performance sessions, ConnectToPerformanceHost runs the
 * codec engine as a check, gathers credentials through verifyHost when the host needs them, and
 * broadcasts to the host. If the 30 second codec timer is not stopped or reset in time, the
 * classic opener starts instead. CreateWebSocket and RecieveDataFromWebScoket share
 * objRPCWebSocketClientCodec: the receive loop nulls it on close or error, and the creator
 * reconnects with longer delays while a performance core viewer is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Net.NetworkInformation;
using System.Management;
using System.Management.Instrumentation;
using System.Runtime.InteropServices;
using System.Net.Security;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Threading;
using System.Security;
using Microsoft.Win32;
using WebSocketSharp;
using System.Timers;

namespace RPCWebOpener
{
    public partial class MainWindow : Window
    {
        #region Instance Class

        #region FT Lan Connection

        /// <summary>
        /// Returns true only when every check passes: OS code "1" or "2", disable_ftlan not "1", a
        /// non-empty host public IP, a viewer IP that matches it after trimming, a non-empty host
        /// local IP, and a successful ping to that local IP. Any failure, including an exception,
        /// gives false, and the caller then uses the non-LAN launch.
        /// </summary>
        private bool IsFTConnectionTypeLAN(string hostPublicIP, string hostLocalIP, string machineOS)
        {
            try
            {
                IniFile rpcIni = new IniFile("RPCSettings.ini");
                // Only the exact string "1" disables LAN mode; a missing key or any other value
                // leaves it enabled.
                string iniIsFtLanDisabled = rpcIni.Read("disable_ftlan", RPCWebOpener.MainWindow.RPC_INI_SEC_GEN);

                // Any other OS code skips every check and falls through to false without logging.
                if (machineOS == "1" || machineOS == "2")
                {
                    if (iniIsFtLanDisabled != "1")
                    {
                        Log.WriteErrorLog("File Transfer : HostPublicIP : " + hostPublicIP + ", HostLocalIP : " + hostLocalIP);
                        if (!string.IsNullOrEmpty(hostPublicIP))
                        {
                            string hostTrimmedPublicIP = string.Empty;

                            // The viewer's public IP comes from the "IP" key in the general
                            // section, so LAN detection depends on that key being present; an
                            // empty value means no LAN.
                            string viewerPublicIp = rpcIni.Read("IP", RPCWebOpener.MainWindow.RPC_INI_SEC_GEN);
                            Log.WriteErrorLog("File Transfer : ViewerPublic : " + viewerPublicIp);

                            if (hostPublicIP.Contains(':'))
                            {
                                hostTrimmedPublicIP = hostPublicIP.Substring(0, hostPublicIP.IndexOf(':'));
                            }
                            else hostTrimmedPublicIP = hostPublicIP;

                            Log.WriteErrorLog("File Transfer : HostPublicIP after trim : " + hostTrimmedPublicIP);
                            if (!string.IsNullOrEmpty(viewerPublicIp) && !string.IsNullOrEmpty(hostTrimmedPublicIP))
                            {
                                // The ping runs last, so its 50 ms cost is paid only when the
                                // public IPs already match and a local IP exists. A mismatch here
                                // logs nothing and returns false.
                                if (viewerPublicIp.Trim() == hostTrimmedPublicIP.Trim() && !string.IsNullOrEmpty(hostLocalIP) && PingFTHostLanIP(hostLocalIP))
                                {
                                    Log.WriteErrorLog("File Transfer : Launch FT Lan Connection");
                                    return true;

                                }
                            }
                            else
                            {
                                Log.WriteErrorLog("File Transfer : IsFTConnectionTypeLAN : Public IP of Viewer is Empty");
                            }
                        }
                        else
                        {
                            Log.WriteErrorLog("File Transfer : IsFTConnectionTypeLAN : Public IP of Host is Empty");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ IsFTConnectionTypeLAN : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends one ICMP echo with a 50 ms timeout and returns true only for IPStatus.Success.
        /// Timeouts, unreachable replies and exceptions such as an unresolvable name all give
        /// false.
        /// </summary>
        public bool PingFTHostLanIP(String nameOrAddress)
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    // The 50 ms limit is short, so only hosts that answer quickly, as on a local
                    // network, pass.
                    PingReply reply = pingSender.Send(nameOrAddress, 50);

                    // Verify the response
                    if (reply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("File Transfer : E @ PingHostLanIP : " + ex.ToString());
            }
            return false;
        }

        #endregion

        #region "File Transfer Command Line Creation & Verification Functions"
        /// <summary>
        /// Builds the FT viewer argument line. Each value is encrypted on its own and the tokens
        /// are joined with single spaces in this order: host IP, "0", LAN flag, mode code, user
        /// topic, machine ID, description, host key, version, broker IP, a second encrypted
        /// description, the access token as given, then the optional Windows user and password.
        /// KillRunningFileTransferForPerformance reads token 5 as the machine ID, so the first six
        /// positions must not be reordered.
        /// </summary>
        private string GetFTCommandLineParameters(bool isCommandLineViewer, bool isPerformanceViewerFT, string hostMachineID,
           string hostDesc, string machineOS, string hostVersion, int iHostVersion, string hostUserTopic, string hostKey,
           string hostWinUserName, string hostWinPassword, string hostPublicIp, string hostIPAddress, string accessToken, string brokerIP, bool isLanConnection)
        {
            string encryptedCommandLineParameters = string.Empty;
            List<string> arrFileTranfserCommandLineParam = new List<string>();

            // Credentials gathered by verifyHost take precedence over the hostKey argument; if the
            // entered key is empty, the "0000" default below applies.
            if (hostAuthenticationCredentials != null)
            {
                hostKey = hostAuthenticationCredentials.HostPersonalKeyEntered;
            }
            if (string.IsNullOrEmpty(hostKey))
            {
                hostKey = "0000";
            }
            ConvertToBase64(hostDesc);
            // The key is encrypted with the host's OS and numeric version before the command-line
            // viewer override below can replace it.
            string enrHostKey = GetEncrHostKey(machineOS, iHostVersion, hostKey);
            EncryptCommandLinePara(hostDesc);
            string encHostDescInBase64 = EncryptCommandLinePara(hostDesc);

            arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara(hostIPAddress));
            arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara("0"));
            // For a command-line viewer the host key slot carries an encrypted "0" instead of the
            // real key, whichever branch follows.
            if (isCommandLineViewer)
                enrHostKey = EncryptCommandLinePara("0");

            // Tokens 2 and 3 are the LAN flag and a mode code. LAN with a performance viewer gives
            // "1","11" and plain LAN gives "1","3". Otherwise a command-line viewer gives
            // "0","10", a performance viewer "0","12", and anything else "0","4". In LAN mode the
            // command-line flag does not change the code.
            if (isLanConnection)
            {
                arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara("1"));
                if (isPerformanceViewerFT)
                {
                    //Launch FT LAN mode for performance viewer
                    arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara("11"));
                }
                else
                {
                    //Launch FT LAN mode
                    arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara("3"));
                }
            }
            else
            {
                arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara("0"));
                if (isCommandLineViewer)
                    arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara("10"));
                else if (isPerformanceViewerFT)
                    arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara("12"));
                else
                    arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara("4"));
            }
            arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara(hostUserTopic));

            arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara(hostMachineID));
            arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara(hostDesc));
            arrFileTranfserCommandLineParam.Add(enrHostKey);
            arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara(hostVersion));

            arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara(brokerIP));
            arrFileTranfserCommandLineParam.Add(encHostDescInBase64);
            // The access token is added without encryption; a space inside it would split into
            // extra tokens after position 11.
            arrFileTranfserCommandLineParam.Add(accessToken);

            // The user name goes through GetDomainName before encryption and is added only when
            // non-empty.
            if (!String.IsNullOrEmpty(hostWinUserName))
            {
                hostWinUserName = GetDomainName(hostWinUserName);

                arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara(hostWinUserName));
            }
            // The password is added only when non-empty; if the user name was empty, the password
            // takes position 12 instead of 13.
            if (!String.IsNullOrEmpty(hostWinPassword))
            {
                arrFileTranfserCommandLineParam.Add(EncryptCommandLinePara(hostWinPassword));
            }

            // Index 0 always exists because the host IP is added unconditionally, so the join
            // never reads from an empty list.
            encryptedCommandLineParameters = arrFileTranfserCommandLineParam[0];
            for (int commandIndex = 1; commandIndex < arrFileTranfserCommandLineParam.Count; commandIndex++)
            {
                encryptedCommandLineParameters += " " + arrFileTranfserCommandLineParam[commandIndex];
            }

            return encryptedCommandLineParameters;
        }

        /// <summary>
        /// Finds running FT viewer processes by executable name, reads each one's argument tokens,
        /// and kills the first whose decoded token 5 equals machineID. After the kill it clears the
        /// FtPid entry for that machine ID in RPCSettings.ini and returns true. False means no
        /// process matched or the process lookup itself failed.
        /// </summary>
        private bool KillRunningFileTransferForPerformance(string machineID)
        {
            try
            {
                // GetProcessesByName expects the name without extension, hence
                // GetFileNameWithoutExtension on the mapped FT viewer file name.
                foreach (Process fileTransferProcess in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FTViewer))))
                    try
                    {
                        // Token positions follow GetFTCommandLineParameters, with the executable
                        // path already removed.
                        string[] fileTransferCommandLineArgs = GetFileTransferCommandLineArgs(fileTransferProcess);
                        IniFile rpcIni = new IniFile("RPCSettings.ini");
                        // A process with fewer than six tokens cannot carry a machine ID at index
                        // 5, so it is skipped.
                        if (fileTransferCommandLineArgs.Count() > 5)
                        {
                            string checkMachineID = "";
                            ConvertFromBase64(fileTransferCommandLineArgs[3], "0");
                            checkMachineID = ConvertFromBase64(fileTransferCommandLineArgs[5], "0");
                            Log.WriteErrorLog("Checking if condition");
                            // The comparison is exact and case-sensitive against the decoded
                            // value.
                            if (machineID == checkMachineID)
                            {
                                Log.WriteErrorLog("Killing FTViewer");
                                // Kill only requests termination and does not wait for the process
                                // to exit before the ini is updated.
                                fileTransferProcess.Kill();
                                // Writes an empty FtPid with the matched machine ID as the section
                                // argument, following the key-then-section order used by Read.
                                rpcIni.Write("FtPid", "", checkMachineID);
                                Log.WriteErrorLog("File Transfer Closed");
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ KillRunningFileTransferForPerformance inner : " + ex.ToString());
                    }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ KillRunningFileTransferForPerformance : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Queries WMI's Win32_Process for the full command line of the process with this ID. It
        /// returns null when no row or no CommandLine value comes back, and string.Empty when the
        /// query throws, for example for a process that has already exited.
        /// </summary>
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                using (var objects = searcher.Get())
                    return objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }
            return string.Empty;
        }
        /// <summary>
        /// Turns a running FT viewer's command line into tokens. It removes the executable path,
        /// built from this assembly's directory plus the FT viewer file name, strips quotes, trims,
        /// and splits on single spaces. If the viewer ran from another directory, its path stays as
        /// token 0 and shifts every index by one, and consecutive spaces produce empty tokens. An
        /// empty or null command line, or an error, gives an empty array.
        /// </summary>
        private string[] GetFileTransferCommandLineArgs(Process process)
        {
            try
            {
                string cmdline = ExtractCommandLineFromWin32(process);
                Log.WriteErrorLog("existing FT cmdline " + cmdline);
                //remove the file transfer exe path from the command line
                if (!(string.IsNullOrEmpty(cmdline)))
                {
                    string RPCWebOpenerPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                    // Keeps everything up to and including the last backslash, so
                    // "C:\App\Opener.exe" yields "C:\App\".
                    string FTAppPath = RPCWebOpenerPath.Substring(0, (RPCWebOpenerPath.LastIndexOf('\\') + 1));
                    Log.WriteErrorLog(FTAppPath);
                    string FTexe = FTAppPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FTViewer);
                    // Replace is case-sensitive, so a path that differs only in letter case is not
                    // removed.
                    cmdline = cmdline.Replace(FTexe, "");
                    cmdline = cmdline.Replace("\"", "").Trim();
                    // Tokens are expected to contain no spaces, which holds for the encrypted
                    // values built by GetFTCommandLineParameters.
                    return cmdline.Split(' ');
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetCoreViewerCommandLineArgs : " + ex.ToString());
            }
            return new string[] { };
        }
        #endregion


        #region CodecEngine



        /// <summary>
        /// Deep integration needs host OS "1" and a version at or above the threshold. The version
        /// is compared part by part, so "7.7.1" is above "7.6.89". An unparsable version gives
        /// false.
        /// </summary>
        public bool CheckForConnectToCoreViewerPipe()
        {
            Version hostVersion;
            // host_os is tested first, so the version is parsed only for OS "1"; TryParse also
            // rejects a null version string.
            if (App.CmdLineArgs.host_os == "1" && Version.TryParse(objHostDetails.hostVersion, out hostVersion) && hostVersion >= DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT)
            {
                Log.WriteErrorLog("IsDeepIntegration = true");
                return true;
            }
            else
            {
                Log.WriteErrorLog("IsDeepIntegration = false");
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the codec engine executable exists in the performance RpcApp
        /// folder and running it gives exit code "50". A missing file, any other exit code, the
        /// empty result from a timeout or failed start, or an exception all give false, and
        /// ConnectToPerformanceHost then falls back to the classic opener.
        /// </summary>
        private bool IsCodecFileExists()
        {
            try
            {
                // The folder path is built by string concatenation, so it is never empty.
                string RPCAppDirPath = GetPerformanceRpcAppDir();
                Log.WriteErrorLog("CodecEngine File Path: " + RPCAppDirPath);
                if (!string.IsNullOrEmpty(RPCAppDirPath))
                {
                    //Check if CodecEngine File exists in CodecEngine
                    string CodecEngineFilePath = Path.Combine(RPCAppDirPath, SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine));
                    if (File.Exists(CodecEngineFilePath))
                    {

                        var codecSupportingFileResponseReceived = CheckCodecSupportFilesExists(CodecEngineFilePath);
                        // The comparison uses the string form of the exit code, so the empty
                        // string returned on timeout or start failure counts as failure.
                        if (!string.Equals(codecSupportingFileResponseReceived, "50"))
                        {
                            Log.WriteErrorLog("On checking supporting file the codec exit code obtained is not equal to 50");
                            return false;
                        }
                        else
                        {
                            Log.WriteErrorLog("CodecEngine File Path exits and output returned: " + codecSupportingFileResponseReceived);
                            return true;
                        }

                    }
                    else
                    {
                        Log.WriteErrorLog("CodecEngine doesn't exist - IsCodecFilesExist [" + CodecEngineFilePath + "]");
                    }
                }
                else
                {
                    Log.WriteErrorLog("CodecEngine directory doesn't exist - IsCodecFilesExist [" + RPCAppDirPath + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception occurred at IsCodecFileExists" + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Starts the codec engine with no arguments, waits up to five seconds, and returns its
        /// exit code as text. An empty string means it could not start or did not exit in time:
        /// ExitCode throws for a process that is still running, and that exception is caught here.
        /// </summary>
        private string CheckCodecSupportFilesExists(string codecFilePath)
        {
            Log.WriteErrorLog("CheckCodecSupportFilesExists");
            string exitCodeReceived = string.Empty;
            using (Process p = new Process())
            {
                try
                {
                    p.StartInfo.FileName = codecFilePath;
                    p.StartInfo.RedirectStandardError = true;
                    // UseShellExecute must be false to redirect stderr; the redirected stream is
                    // never read here.
                    p.StartInfo.UseShellExecute = false;

                    // The inner call returns the mode that was in effect before it, and the outer
                    // call ORs the flags onto that mode. This suppresses Windows error boxes for
                    // crashes, critical errors and files that cannot be opened. Child processes
                    // inherit the error mode, so the codec engine also runs without such dialogs.
                    // The mode is not restored afterwards and stays set for this process.
                    NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(ErrorModes.SYSTEM_DEFAULT) | ErrorModes.SEM_NOGPFAULTERRORBOX | ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOOPENFILEERRORBOX);

                    p.Start();
                    // The boolean result of WaitForExit is ignored; a timeout is detected when the
                    // ExitCode read on the next line throws.
                    p.WaitForExit(5000);
                    exitCodeReceived = p.ExitCode.ToString();
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception occurred on CodecEngine launching: " + ex.ToString());
                }
            }
            return exitCodeReceived;
        }

        /// <summary>
        /// No separator is inserted after appPath, so appPath must end with a backslash for this to
        /// name a folder beneath it.
        /// </summary>
        private string GetPerformanceRpcAppDir()
        {
            return appPath + "RemotePCPerformance" + "\\" + "RpcApp";
        }

        /// <summary>
        /// Reads the file version of the codec engine in the same RpcApp folder. When the file has
        /// no version resource, or reading fails (for example because the file is missing), the
        /// PERFORMANCE_DEEPINTEGRATION_WIN_PERFVEIWERVERSION constant is returned instead.
        /// </summary>
        public string GetCodecEngineAssemblyVersion()
        {
            try
            {
                // Path.Combine adds separators between its parts, but appPath and
                // "RemotePCPerformance" are joined directly, as in GetPerformanceRpcAppDir.
                return FileVersionInfo.GetVersionInfo(Path.Combine(this.appPath + "RemotePCPerformance", "RpcApp", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine))).FileVersion
                   ?? PERFORMANCE_DEEPINTEGRATION_WIN_PERFVEIWERVERSION;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetCodecEngineAssemblyVersion : " + ex.ToString());
            }
            return PERFORMANCE_DEEPINTEGRATION_WIN_PERFVEIWERVERSION;
        }

        #endregion CodecEngine

        #region PerformanceAndWebSocket

        /// <summary>
        /// Opens the codec websocket to the broker and then blocks in RecieveDataFromWebScoket
        /// until the socket disconnects. It reconnects as long as CheckPerfConnectedORNotExists
        /// reports a performance core viewer for App.HostDescription. Because it sleeps and loops,
        /// it holds the calling thread for the whole session. broadCastMsg, when given, is sent
        /// after every successful connection.
        /// </summary>
        public void CreateWebSocket(string broadCastMsg = "", bool exitIfCreationFailed = false)
        {
            try
            {
                bool exitWhenWebscoketCreationFailed = exitIfCreationFailed;
                string hostUsername = objHostDetails.username;
                string viewerAccessToken = App.CmdLineArgs.viewerAccessToken;
                string brokerServer = objHostDetails.brokerServer;
                // The machine ID sent to the broker is the MAC address and the decoded
                // App.MachineId joined by "_", and the URL adds "_cd" after it.
                string machineID = GetMACAddress(string.Empty) + "_" + Base64Decode(App.MachineId);
                string strURL = String.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_cd", brokerServer, hostUsername, viewerAccessToken, machineID);
                string strRecievedBuffer = string.Empty;
                string strAttemptCount = string.Empty;
                string strMessage = string.Empty;
                // The logged URL has the token replaced by "****", so the access token stays out
                // of the log.
                Log.WriteErrorLog("StrUrl = " + String.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_cd", brokerServer, hostUsername, "****", machineID));
                // Any previous client is dropped before the loop; only a connected one is closed
                // first.
                if (objRPCWebSocketClientCodec != null)
                {
                    if (objRPCWebSocketClientCodec.isConnected == true)
                    {
                        objRPCWebSocketClientCodec.CloseConnection();
                        objRPCWebSocketClientCodec = null;
                    }
                    else
                        objRPCWebSocketClientCodec = null;
                }
                // Counts consecutive failed creations and is reset only after a successful
                // connection. After one give-up, a later cycle that still cannot connect pushes
                // the count past 60 on its first failure. It then skips the one-second retries and
                // goes straight to the core viewer check.
                int WSCreateAttempts = 0;
                while (true)
                {
                    // A new client is built on each pass, and success is judged only by its
                    // isConnected flag right after construction.
                    objRPCWebSocketClientCodec = new WebSocketClient.RPCWebSocketClient(strURL, strRecievedBuffer, strAttemptCount, strMessage);
                    if (objRPCWebSocketClientCodec != null)
                    {
                        if (!objRPCWebSocketClientCodec.isConnected)
                        {
                            WSCreateAttempts++;
                            // Up to 59 failures are retried one second apart, roughly a minute in
                            // total; the 60th stops retrying.
                            if (WSCreateAttempts < 60)
                            {
                                Log.WriteErrorLog("Websocket creation failed : " + WSCreateAttempts);
                                System.Threading.Thread.Sleep(1000);
                                continue;
                            }
                            else
                            {
                                Log.WriteErrorLog("Websocket creation failed");
                                // The failure box can appear only on the first cycle, because the
                                // flag is cleared before any reconnect. When it appears, the codec
                                // response timer is stopped first, so the classic fallback does
                                // not also fire.
                                if (exitWhenWebscoketCreationFailed == true)
                                {
                                    try
                                    {
                                        if (CodecEngineResponseWaitTimer != null)
                                        {
                                            CodecEngineResponseWaitTimer?.Stop();
                                            CodecEngineResponseWaitTimer = null;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // Invoke is synchronous, so this loop waits until the message
                                    // box is closed.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        var rpcMessageBox = new CalvaBexAppLauncher.RPCMessageBox(this, true, MessageBoxOperationType.None);
                                        rpcMessageBox.txtMessage.Text = ZaldaRio.Properties.strings.String_UnableToConnect;
                                        rpcMessageBox.ShowDialog();
                                    });
                                }
                            }
                        }
                    }
                    // After a failed creation the client is not connected, so the receive step is
                    // skipped and control goes to the core viewer check.
                    if (objRPCWebSocketClientCodec != null)
                    {
                        if (objRPCWebSocketClientCodec.isConnected)
                        {
                            // A successful connection resets both counters, so the backoff below
                            // starts over.
                            ViewerSideWebscoketDisconnectRetryCount = 0;
                            WSCreateAttempts = 0;
                            Log.WriteErrorLog("RPCWebSocketClient Created.");
                            if (!string.IsNullOrEmpty(broadCastMsg))
                            {
                                objRPCWebSocketClientCodec.SendData(broadCastMsg);
                                Log.WriteErrorLog("BroadCastMsg sent successfully =" + broadCastMsg);
                            }
                            // Blocks until the receive loop ends; that loop sets
                            // objRPCWebSocketClientCodec to null on close or error.
                            RecieveDataFromWebScoket();
                        }
                    }
                    Log.WriteErrorLog("WebScoket disconnected,exited from RecieveDataFromWebScoket funtion.");
                    // This is the only exit from the loop: when no performance core viewer for
                    // this host is found, no reconnect is attempted.
                    bool IsPerfCoreViewerRunning = CheckPerfConnectedORNotExists(App.HostDescription);
                    if (!IsPerfCoreViewerRunning)
                    {
                        break;
                    }
                    else
                    {
                        // The delay grows with the retry count: counts 0 and 1 use whatever
                        // ViewerSideRetrySleep already holds, counts 2 to 5 use 5 s, and count 6
                        // onward uses 60 s. The sleep value itself is never reset here, so after a
                        // long outage the first retries of a later disconnect keep the 60 s delay.
                        if (this.ViewerSideWebscoketDisconnectRetryCount == 2)
                            this.ViewerSideRetrySleep = 5000;
                        if (this.ViewerSideWebscoketDisconnectRetryCount == 6)
                            this.ViewerSideRetrySleep = 60000;//sleep for 60 seconds(1 Minute)
                        Log.WriteErrorLog("Perf coreviewer running,try to connect webscoket again.ViewerSideRetryCount = " + Convert.ToString(ViewerSideWebscoketDisconnectRetryCount));
                        System.Threading.Thread.Sleep(ViewerSideRetrySleep);
                        // Clearing the flag means a reconnect that uses up its attempts never
                        // shows the message box again.
                        exitWhenWebscoketCreationFailed = false;
                        ViewerSideWebscoketDisconnectRetryCount++;
                    }
                }
                Log.WriteErrorLog("Perf Coreviewer not running ,not try to connect webscoket again.");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and any exception ends reconnection for
                // good.
                Log.WriteErrorLog("E@CreateWebSocket:" + ex.Message);
            }
        }
        /// <summary>
        /// Entry point of the performance path. If the codec check passes, it starts the hardware
        /// monitor, runs PopulateFlag12Value, and records the host machine ID in the ini. It then
        /// either collects credentials through verifyHost or broadcasts to the host directly.
        /// verifyHost ends with the same BroadCastMessageToPerformanceHost(null, "0") call, so both
        /// paths reach it. If the codec check fails, the classic opener is initialised with false.
        /// </summary>
        private void ConnectToPerformanceHost()
        {
            try
            {
                if (IsCodecFileExists())
                {
                    LaunchHardWareMonitorUtility();
                    PopulateFlag12Value();

                    try
                    {
                        // Set host machine_id in RPCSettings.ini
                        IniFile objRpcIni = new IniFile("RPCSettings.ini");
                        bool isValueChanged = false;
                        string base64HostDescription = ZaldaRio. Utilities.ConvertToBase64(App.HostDescription, ref isValueChanged);
                        // The key "HostMachineID" gets the decoded MAC ID, with the Base64 host
                        // description as the section argument, so each host description has its
                        // own entry. A failure here is logged and does not stop the connection.
                        objRpcIni.Write("HostMachineID", Base64Decode(App.CmdLineArgs.macId), base64HostDescription);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ ConnectToPerformanceHost writing ini  values : " + ex.ToString());
                    }

                    Log.WriteErrorLog("App.IsHostKeySet " + App.IsHostKeySet + " App.IsWinAuthSet " + App.IsWinAuthSet);
                    // The credentials object is created before verifyHost because verifyHost
                    // writes into hostAuthenticationCredentials without a null check.
                    // GetFTCommandLineParameters also prefers it over its own key argument.
                    if (App.IsHostKeySet.Equals("1") || App.IsWinAuthSet.Equals("1"))
                    {
                        hostAuthenticationCredentials = new AuthenticationCredentials();
                        this.verifyHost();
                    }
                    else
                    {
                        // With no authentication required, the host is contacted at once with no
                        // credentials gathered.
                        BroadCastMessageToPerformanceHost(null, "0");
                    }

                }
                else
                {
                    Log.WriteErrorLog("Codec application or supporting files are missing in the RpcAPP folder path");
                    InitializeRPCOpener(false);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; a failure above this point triggers no fallback
                // launch.
                Log.WriteErrorLog("E@ConnectToPerformanceHost" + ex.Message);
            }
        }


        /// <summary>
        /// Replaces any codec response timer with a new 30 second one. If it is not stopped or
        /// restarted through ResetTimer before it elapses, CodecResponseTimerElapsed abandons the
        /// performance attempt and starts the classic opener.
        /// </summary>
        public void CreateCodecEngineWaitResponseTimer()
        {
            try
            {
                // Errors while stopping the old timer are ignored, so a new timer is still
                // created.
                if (CodecEngineResponseWaitTimer != null)
                {
                    CodecEngineResponseWaitTimer?.Stop();
                    CodecEngineResponseWaitTimer = null;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by
                // default, so the handler stops the timer itself and sends UI work through the
                // Dispatcher.
                CodecEngineResponseWaitTimer = new System.Timers.Timer();
                CodecEngineResponseWaitTimer.Interval = 30000;//Milli-Secs i.e 30 secs
                CodecEngineResponseWaitTimer.Elapsed += new System.Timers.ElapsedEventHandler(CodecResponseTimerElapsed);
                CodecEngineResponseWaitTimer.Start();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@CreateCodecEngineWaitResponseTimer: " + ex.ToString());
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the 30 second countdown from zero; without a timer, the
        /// null checks skip both calls.
        /// </summary>
        private void ResetTimer()
        {
            Log.WriteErrorLog("Resetting timer");
            CodecEngineResponseWaitTimer?.Stop();
            CodecEngineResponseWaitTimer?.Start();

        }

        /// <summary>
        /// Runs on a timer thread when the codec engine has not answered in time. It stops the
        /// codec pipe connection and removes it from the list, discards the timer, and then runs
        /// InitializeRPCOpener(true) synchronously on the UI thread.
        /// </summary>
        private void CodecResponseTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Log.WriteErrorLog("CodecResponse TimerElapsed  30sec timeout. Launching classic");
                StopCodecEnginePipeConnectionAndRemoveFromList(true);
                // The timer is stopped before the Dispatcher call, so it cannot fire again while
                // the UI work runs.
                CodecEngineResponseWaitTimer?.Stop();
                CodecEngineResponseWaitTimer = null;
                this.Dispatcher.Invoke(() =>
                {
                    InitializeRPCOpener(true);
                });
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@CodecResponseTimerElapsed: " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads messages from objRPCWebSocketClientCodec in a blocking loop while it is connected.
        /// Three cases close the client, set the shared field to null, and return to
        /// CreateWebSocket, which decides whether to reconnect: a "ConnectionClosed" result, any
        /// message containing a quoted "error" in any letter case, and an invalid-token
        /// description. All other messages are dispatched by their JSON type.
        /// </summary>
        private void RecieveDataFromWebScoket()
        {
            Log.WriteErrorLog("RecieveDataFromWebScoket Start");
            try
            {
                Log.WriteErrorLog("RecieveData From WebScoket Called.");
                while (objRPCWebSocketClientCodec != null && objRPCWebSocketClientCodec.isConnected == true)
                {
                    // A null result would make ToLower below throw; the outer catch logs that and
                    // the loop ends.
                    string strRecievedData = objRPCWebSocketClientCodec.RecieveDataAsString();

                    // An exact match against the text the client returns when the connection
                    // closes.
                    if (strRecievedData == "ConnectionClosed")
                    {
                        Log.WriteErrorLog("$$$$$ restart websocket connection closed");
                        try
                        {
                            try
                            {
                                if (objRPCWebSocketClientCodec != null)
                                {
                                    objRPCWebSocketClientCodec.CloseConnection();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        finally
                        {
                            // Nulling in finally clears the field even if closing throws, so the
                            // next CreateWebSocket cycle builds a fresh client.
                            objRPCWebSocketClientCodec = null;
                        }
                        return;
                    }
                    else
                    {
                        // The check is case-insensitive over the whole message, so any quoted
                        // "error" token, whether key or value, ends the session. Because it runs
                        // first, an error message that also carries an invalid-token description
                        // is handled here.
                        if (strRecievedData.ToLower().Contains("\"error\""))
                        {
                            Log.WriteErrorLog("$$$$$ restart websocket - error");

                            try
                            {
                                if (objRPCWebSocketClientCodec != null)
                                {
                                    objRPCWebSocketClientCodec.CloseConnection();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                objRPCWebSocketClientCodec = null;
                            }
                            return;
                        }
                        else
                        {
                            // These two descriptions are matched case-sensitively on the raw text,
                            // with no spaces around the colon.
                            if (strRecievedData.Contains("\"desc\":\"invalid token\"") || strRecievedData.Contains("\"desc\":\"invalid value passed for token\""))
                            {
                                Log.WriteErrorLog(strRecievedData);
                                
                                try
                                {
                                    if (objRPCWebSocketClientCodec != null)
                                    {
                                        objRPCWebSocketClientCodec.CloseConnection();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                finally
                                {
                                    objRPCWebSocketClientCodec = null;
                                }
                                Log.WriteErrorLog("$$$$$ restart websocket invalid token / invalid value passed for token");
                                return;
                            }

                            ZaldaRio.WebsocketJson recievedDataJsonRecieved = null;
                            try
                            {
                                // Text that does not parse as WebsocketJson leaves the object null
                                // and goes to MessageRecievedFromWebSocket unchanged.
                                recievedDataJsonRecieved = JsonConvert.DeserializeObject<ZaldaRio.WebsocketJson>(strRecievedData);
                            }
                            catch (Exception)
                            {
                            }
                            if (recievedDataJsonRecieved != null)
                            {
                                if (!String.IsNullOrEmpty(recievedDataJsonRecieved.type))
                                {
                                    // Types are matched in lowercase, so "HostLogin_State" and
                                    // "hostlogin_state" take the same branch.
                                    switch (recievedDataJsonRecieved.type.ToLower())
                                    {
                                        case "get_logged_in_state":
                                        case "hostlogin_state":
                                            string hostLoggedStateData = strRecievedData;
                                            // Logged-in state checks run on a new thread, so this
                                            // loop keeps reading. That thread is STA, which WPF
                                            // requires for any window created on it.
                                            Thread thread = new Thread(() =>
                                            {
                                                CheckLoggedInStateToPerformanceHost(hostLoggedStateData);
                                            });
                                            thread.SetApartmentState(ApartmentState.STA);
                                            thread.Start();
                                            break;
                                        case "update_user_computer_settings":
                                            // Settings are stored first and pushed afterwards, so
                                            // the push reads the updated values.
                                            UpdateUserComputerSettings(strRecievedData);
                                            HandleUserComputerSettingChangeForPerformance();
                                            break;
                                        default:
                                            // Every other type, and messages with an empty type,
                                            // go to MessageRecievedFromWebSocket as raw text.
                                            MessageRecievedFromWebSocket(strRecievedData);
                                            break;
                                    }
                                }
                                else
                                {
                                    MessageRecievedFromWebSocket(strRecievedData);
                                }
                            }
                            else
                            {
                                MessageRecievedFromWebSocket(strRecievedData);
                            }
                        }
                    }
                }//while
                Log.WriteErrorLog("WebSocket RecieveData While loop broke , WebSocketClient DisConnected");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ RecieveDataFromWebScoket : " + ex.ToString());
            }
            Log.WriteErrorLog("RecieveDataFromWebScoket End");
        }

        /// <summary>
        /// Copies remote_print, remote_reboot, session_recording, sys_auth and file_transfer from
        /// the JSON into App.userComputerSettingsPerf. hide_tray is not copied, so its previous
        /// value stays in effect. A parse failure is logged and leaves the stored settings
        /// unchanged.
        /// </summary>
        private void UpdateUserComputerSettings(string receviedData)
        {
            try
            {
                ZaldaRio.UserComputerSettingsJson recievedDataJsonRecieved = JsonConvert.DeserializeObject<ZaldaRio.UserComputerSettingsJson>(receviedData);

                App.userComputerSettingsPerf.remote_print = recievedDataJsonRecieved.remote_print;
                App.userComputerSettingsPerf.remote_reboot = recievedDataJsonRecieved.remote_reboot;
                App.userComputerSettingsPerf.session_recording = recievedDataJsonRecieved.session_recording;
                App.userComputerSettingsPerf.sys_auth = recievedDataJsonRecieved.sys_auth;
                App.userComputerSettingsPerf.file_transfer = recievedDataJsonRecieved.file_transfer;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@ UpdateUserComputerSettings : " + ex.ToString());
            }
        }

        /// <summary>
        /// Turns the stored settings into "0"/"1" flags and sends them to the codec engine over the
        /// pipe and to the host over the websocket. There is no try/catch here, so an exception
        /// reaches RecieveDataFromWebScoket, whose catch ends the receive loop.
        /// </summary>
        private void HandleUserComputerSettingChangeForPerformance()
        {
            //sendSettings
            string enableRemotePrint = App.userComputerSettingsPerf.remote_print == "0" ? "0" : "1";
            // Reboot, like print and recording, defaults to enabled: only the exact value "0"
            // turns it off, so a null remote_reboot gives "1". Hide tray and system auth default
            // to off, because only "1" turns them on, so a null hide_tray gives "0".
            string enableRemoteReboot = App.userComputerSettingsPerf.remote_reboot == "0" ? "0" : "1";
            string enableSessionRecording = App.userComputerSettingsPerf.session_recording == "0" ? "0" : "1";
            string enableHideTray = (App.userComputerSettingsPerf.hide_tray == "1" ?"1":"0");
            string enableSysAuth = App.userComputerSettingsPerf.sys_auth == "1" ? "1" : "0";
            // File transfer is on unless the value is exactly "0", so a null value counts as
            // enabled.
            bool isFtEnable = (App.userComputerSettingsPerf.file_transfer == "0") ? false : true;


            // Only the session for the current host's macId is updated; with no matching session,
            // or a null list, nothing is sent to either side.
            var codeEngineSessionConnectionDetails = PerformanceViewerSessionDetailsList?.FirstOrDefault(x => x.MachineID == objHostDetails.macId);
            if (codeEngineSessionConnectionDetails != null)
            {
                // The file transfer value comes from GetEnableFileTransferModeValue, which
                // combines the session's policy ID and EnableFT with the web setting, so it can
                // differ from the plain on/off flag.
                int enableFileTransferMode = GetEnableFileTransferModeValue(codeEngineSessionConnectionDetails.PolicyUniqueId, codeEngineSessionConnectionDetails.EnableFT, isFtEnable);
                // With a mode value of 1 and default flags, the string is
                // "fTransfer:1,hTray:0,rPrint:1,rReboot:1,sAuth:0,sRecording:1".
                string strUserWebSettingChange = $"fTransfer:{enableFileTransferMode},hTray:{enableHideTray},rPrint:{enableRemotePrint},rReboot:{enableRemoteReboot},sAuth:{enableSysAuth},sRecording:{enableSessionRecording}";

                this.SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands.UserWebSettingChange, strUserWebSettingChange, GetMACAddress(string.Empty), objHostDetails.username);

                #region sendToPerformanceHost

                //Sending settings change to host
                PerformanceHostMessageDetails objPerformanceHostMessageDetails = new PerformanceHostMessageDetails();
                // The host message carries only the remote print flag, for example
                // "userWebSettingChange?enableRemotePrint=1"; the other settings go only to the
                // codec engine.
                objPerformanceHostMessageDetails.msg = "userWebSettingChange?enableRemotePrint=" + enableRemotePrint;
                objPerformanceHostMessageDetails.viewer_username = objHostDetails.webLoginUser;
                objPerformanceHostMessageDetails.viewer_topicid = objHostDetails.username;

                PerformanceHostMsgTo objPerformanceHostMsgTo = new PerformanceHostMsgTo();
                objPerformanceHostMsgTo.message_type = "MESSAGE_TO";
                objPerformanceHostMsgTo.message_details = objPerformanceHostMessageDetails;
                // The envelope is addressed by the host machine ID derived from macId and by the
                // proxy topic, then serialized with Json.NET as a MESSAGE_TO message.
                objPerformanceHostMsgTo.to_machine_id = MachineIDToPerformanceHost(objHostDetails.macId);
                objPerformanceHostMsgTo.to_username = GetProxyTopic();

                string sendPerformanceHostMsgTo_String = JsonConvert.SerializeObject(objPerformanceHostMsgTo);

                BroadCastMessageToWebSocketClient(sendPerformanceHostMsgTo_String, false);
                Log.WriteErrorLog("Performance Viewer User Computer Setting MsgTo Sent");

                #endregion sendToPerformanceHost
            }
        }

        #endregion PerformanceAndWebSocket

        /// <summary>
        /// Collects host credentials when the host requires a personal key, a Windows login, or
        /// both, and then broadcasts to the performance host. errorMsg is a code from an earlier
        /// failed attempt: known codes become display text and unknown ones are shown as given. On
        /// a first attempt, saved credentials are read and the popup opens only when nothing
        /// relevant is saved. After an error the popup always opens.
        /// </summary>
        public void verifyHost(string errorMsg = "", int waitTimeValue = 0,
           string authenticationType = "")
        {
            try
            {
                if (string.Equals(App.IsHostKeySet, "1") || string.Equals(App.IsWinAuthSet, "1"))
                {
                    // Am is hidden on the UI thread through the Dispatcher before any popup is
                    // shown.
                    this.Dispatcher.Invoke(() =>
                    {
                        Am.Hide();
                    });

                    bool isWaitTimer = false;
                    if (errorMsg == "EnterValidPersonalKey")
                    {
                        errorMsg = "Enter valid personal key.";
                    }
                    else if (errorMsg == "EnterValidWindowsCredentials")
                    {
                        errorMsg = "Enter valid Windows credentials.";
                    }
                    else if (errorMsg == "LockedAuthentication")
                    {
                        // The lock and too-many-attempts codes store a prefix and waitTimeValue in
                        // WaitTimeErrorMsg and WaitTime. GetBlockTimeErrorMessage builds the text
                        // from these, and ErrorMsgTimer_Tick later counts WaitTime down.
                        errorMsg = "Locked authentication for ";
                        isWaitTimer = true;
                        WaitTimeErrorMsg = errorMsg;
                        WaitTime = waitTimeValue;
                        errorMsg = GetBlockTimeErrorMessage();
                    }
                    else if (errorMsg == "TooManyFailedAttempts")
                    {
                        errorMsg = "Too many failed attempts. Try after ";
                        isWaitTimer = true;
                        WaitTimeErrorMsg = errorMsg;
                        WaitTime = waitTimeValue;
                        errorMsg = GetBlockTimeErrorMessage();
                    }
                    else if (errorMsg == "HostLoggedInDiffUser")
                    {
                        errorMsg = "The host logged into a different user account.";
                    }
                    else if (errorMsg == "IUOPassword")
                    {
                        errorMsg = "Invalid username or password";
                    }
                    else if (errorMsg == "InvalidPersonalKey")
                    {
                        errorMsg = "Invalid personal key";
                    }

                    // When an error is being reported, stored credentials are not read and the
                    // array keeps four nulls, so the saved values below count as empty.
                    string[] arrReadStoredCred = new string[4];
                    string savedHostKey = string.Empty;
                    string savedWinUser = string.Empty;
                    string savedWinPass = string.Empty;

                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        // VerifyStoredCred must return at least four elements, since slots 0 to 3
                        // are read below.
                        arrReadStoredCred = VerifyStoredCred(App.HostDescription, App.IsHostKeySet, App.IsWinAuthSet);
                    }

                    savedHostKey = arrReadStoredCred[0];
                    savedWinUser = arrReadStoredCred[1];
                    savedWinPass = arrReadStoredCred[2];

                    string strCurrentHostAuthState = string.Empty;

                    // State "2" is used when both flags are "1". This branch needs all three saved
                    // values to be empty, so on a first attempt a partly saved set skips the popup
                    // and the saved values are used as they are.
                    if (string.Equals(App.IsHostKeySet, "1") &&
                        string.Equals(App.IsWinAuthSet, "1") &&
                        String.IsNullOrEmpty(savedWinUser) &&
                        String.IsNullOrEmpty(savedWinPass) &&
                        String.IsNullOrEmpty(savedHostKey))
                    {
                        strCurrentHostAuthState = "2";
                        hp = new ZaldaRio.HostKeyPopUp(App.HostDescription, errorMsg, strCurrentHostAuthState, App.IsHostOSSet, authenticationType);
                        if (isWaitTimer)
                        {
                            Log.WriteErrorLog("isWaitTimer :" + isWaitTimer.ToString());
                            // The countdown starts before ShowDialog, because ShowDialog blocks
                            // until the popup closes.
                            InitializeErrorMsgTimer(true);
                        }
                        hp.ShowDialog();
                        // A cancelled popup leaves the array as it was, so the saved values or
                        // nulls are still applied below.
                        if (hp.DialogResult == true)
                        {
                            arrReadStoredCred[0] = hp.NewHostKey;
                            arrReadStoredCred[1] = hp.NewWinUser;
                            arrReadStoredCred[2] = hp.NewWinPass;
                            // Slot 3 records the popup's remember choice as "true" or "false".
                            if (hp.isKeySet == true)
                                arrReadStoredCred[3] = "true";
                            else
                                arrReadStoredCred[3] = "false";
                        }
                    }
                    else if (string.Equals(App.IsHostKeySet, "1") &&
                        String.IsNullOrEmpty(savedHostKey) &&
                        string.Equals(App.IsWinAuthSet, "0")
                    )
                    {
                        // Key-only hosts use state "1" when no key is saved.
                        strCurrentHostAuthState = "1";
                        hp = new ZaldaRio.HostKeyPopUp(App.HostDescription, errorMsg, strCurrentHostAuthState, App.IsHostOSSet, authenticationType);
                        if (isWaitTimer)
                        {
                            Log.WriteErrorLog("isWaitTimer :" + isWaitTimer.ToString());
                            InitializeErrorMsgTimer(true);
                        }
                        hp.ShowDialog();
                        if (hp.DialogResult == true)
                        {
                            arrReadStoredCred[0] = hp.NewHostKey;
                            arrReadStoredCred[1] = hp.NewWinUser;
                            arrReadStoredCred[2] = hp.NewWinPass;
                            if (hp.isKeySet == true)
                                arrReadStoredCred[3] = "true";
                            else
                                arrReadStoredCred[3] = "false";
                        }

                    }
                    else if (String.Equals(App.IsWinAuthSet, "1") &&
                        String.IsNullOrEmpty(savedWinUser) &&
                        String.IsNullOrEmpty(savedWinPass) &&
                        String.Equals(App.IsHostKeySet, "0")
                    )
                    {
                        // Windows-only hosts use state "0" when neither a Windows user nor a
                        // password is saved.
                        strCurrentHostAuthState = "0";
                        hp = new ZaldaRio.HostKeyPopUp(App.HostDescription, errorMsg, strCurrentHostAuthState, App.IsHostOSSet, authenticationType);
                        if (isWaitTimer)
                        {
                            Log.WriteErrorLog("isWaitTimer :" + isWaitTimer.ToString());
                            InitializeErrorMsgTimer(true);
                        }
                        hp.ShowDialog();
                        if (hp.DialogResult == true)
                        {
                            arrReadStoredCred[0] = hp.NewHostKey;
                            arrReadStoredCred[1] = hp.NewWinUser;
                            arrReadStoredCred[2] = hp.NewWinPass;
                            if (hp.isKeySet == true)
                                arrReadStoredCred[3] = "true";
                            else
                                arrReadStoredCred[3] = "false";
                        }
                    }
                    else if (!String.IsNullOrEmpty(errorMsg))
                    {
                        // After a failed attempt, the state comes from the flags alone: both "1"
                        // gives "2", key only gives "1", and anything else gives "0".
                        if (string.Equals(App.IsHostKeySet, "1") && string.Equals(App.IsWinAuthSet, "1"))
                        {
                            strCurrentHostAuthState = "2";
                        }
                        else if (string.Equals(App.IsHostKeySet, "1"))
                        {
                            strCurrentHostAuthState = "1";
                        }
                        else
                        {
                            strCurrentHostAuthState = "0";
                        }

                        hp = new ZaldaRio.HostKeyPopUp(App.HostDescription, errorMsg, strCurrentHostAuthState, App.IsHostOSSet, authenticationType);
                        if (isWaitTimer)
                        {
                            Log.WriteErrorLog("isWaitTimer :" + isWaitTimer.ToString());
                            InitializeErrorMsgTimer(true);
                        }
                        hp.ShowDialog();
                        if (hp.DialogResult == true)
                        {
                            arrReadStoredCred[0] = hp.NewHostKey;
                            arrReadStoredCred[1] = hp.NewWinUser;
                            arrReadStoredCred[2] = hp.NewWinPass;
                            if (hp.isKeySet == true)
                                arrReadStoredCred[3] = "true";
                            else
                                arrReadStoredCred[3] = "false";
                        }
                    }
                    // Anything other than "true", including the null left when no popup was
                    // confirmed, turns remembering off.
                    if (arrReadStoredCred[3] == "true")
                        hostAuthenticationCredentials.IsHostAuthenticationRemembered = true;
                    else
                        hostAuthenticationCredentials.IsHostAuthenticationRemembered = false;
                    // hostAuthenticationCredentials must already exist, and
                    // ConnectToPerformanceHost creates it. A null object makes these writes throw,
                    // which is logged and skips the broadcast.
                    hostAuthenticationCredentials.HostProfilePasswordEntered = arrReadStoredCred[2];
                    hostAuthenticationCredentials.HostPersonalKeyEntered = arrReadStoredCred[0];
                    hostAuthenticationCredentials.HostProfileUsernameEntered = arrReadStoredCred[1];
                    // The broadcast happens whether the popup was confirmed, cancelled or never
                    // shown.
                    BroadCastMessageToPerformanceHost(null, "0");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E@verifyHost: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Runs on each tick of the error message timer and lowers WaitTime by one. On reaching 0
        /// it stops the timer, clears the message, and re-enables the OK button in blue. Before
        /// that, each tick rebuilds the countdown text and keeps OK disabled and grey. For WaitTime
        /// 3, ticks one and two show the message and tick three re-enables OK.
        /// </summary>
        private void ErrorMsgTimer_Tick(object sender, EventArgs e)
        {
            WaitTime = WaitTime - 1;
            if (WaitTime == 0)
            {
                InitializeErrorMsgTimer(false);
                // The popup is checked for null, so the countdown can still end without one.
                if (hp != null)
                {
                    hp.Error.Text = string.Empty;
                    hp.HostAuthenticationButtonOK.IsEnabled = true;
                    hp.HostAuthenticationButtonOK.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#0071BC"));
                }
            }
            else
            {
                // The text is rebuilt from the decremented WaitTime, so the displayed remaining
                // time drops by one each tick.
                string strErrorMsg = GetBlockTimeErrorMessage();
                if (hp != null)
                {
                    hp.Error.Text = strErrorMsg;
                    hp.HostAuthenticationButtonOK.IsEnabled = false;
                    hp.HostAuthenticationButtonOK.Background = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                }
            }
        }
        #endregion
    }


}
