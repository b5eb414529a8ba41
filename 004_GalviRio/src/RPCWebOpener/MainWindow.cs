using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalvaBexAppLauncher;  
using ZaldaRio;
using PerformanceCodec;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Windows.Threading;
using WebSocketSharp;
using ZaldaRio.Properties;
namespace RPCWebOpener
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        #region General
        CoreViewerPipeServer CoreViewerPipeServer;
        Process ChatProcess;
        string appPath;


        RPCMessageBox msgboxFTDisable = null;
        //Product type 
        public const int Windows = 1;
        public const int Mac = 2;
        public const int Linux = 6;
        public const int Android = 4;
        public const int IOS = 5;
        public const int Web = 7;
        public const string PERFORMANCE_DEEPINTEGRATION_WIN_PERFVEIWERVERSION = "1.0.282.0";

        public const string START_HOST = "startHost";
        public const string START_VIEWER = "startViewer";
        public static readonly Version DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT = new Version(7, 6, 89);
        #endregion
        #region V5 chat whiteboard
        public Process CodecProcess;
        DispatcherTimer ErrorMsgUpdateTimer;
        public HostKeyPopUp hp;
        private int WaitTime;
        private CalvaBexAppLauncher.RPCMessageBox msgboxFileTransferError;
        private RPCMessageBox msgboxChatError;

        private RPCMessageBox msgboxWhiteBoardError;
        public System.Timers.Timer CodecEngineResponseWaitTimer;
        public bool IsDeepIntPerfConnectionSuccess;
        public List<CodeEngineConnectionDetails> PerformanceViewerSessionDetailsList;
        private uint PerformanceHardWareStatus;
        #endregion V5 chat whiteboard

       AuthenticationCredentials hostAuthenticationCredentials;

        public nint applicationHandle { get; set; }



        #region WebLauncher WebSocket

        WebSocketClient.RPCWebSocketClient objRPCWebSocketClientCodec;
        //For LoadBalancer
        public const string RPC_INI_BROKER1 = "broker1.example";
        int ViewerSideWebscoketDisconnectRetryCount;
        ResourceSchedulerGroup ResourceSchedulerGroupItem;
        //WebSocketSharp/proxy library related
        public int m_proxyPort;
        #endregion WebLauncher WebSocket

        #region Magic Numbers
        public const string LAN_CONNECTION = "GO_LAN";
        public const string TCP_CONNECTION = "GO_TCP";
        public const string UDP_CONNECTION = "GO_UDP";
        public const string RPC_INI_SEC_GEN = "General Settings";

        #endregion Magic Numbers

        #region WebLauncher WebSocket
        WebSocketClient.RPCWebSocketClient objRPCWebSocketClient;

        HostDetailsMessage objHostDetails;

        DispatcherTimer dispatcherTimer1032;
        DispatcherTimer dispatcherTimer1033;
        public bool isClassicConnectionSuccess;

        #region native

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("ws2_32.dll", EntryPoint = "htonl")]
        private static extern int htonl(int hostLong);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32", SetLastError = true)]
        static extern uint GetTimeZoneInformation(out TIME_ZONE_INFORMATION lpTimeZoneInformation);


        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        #endregion native

        #endregion WebLauncher WebSocket

        #region PipeLine communication to CoreViewer
        
        private void ListenToCoreviewerPipe()
        {
            try
            {
                Log.WriteErrorLog("ListenToCoreviewerPipe Started.");
                // The pipe server and its reader thread are created only once. Later calls just
                // log, so a second reader never competes for the same queue.
                if ((CoreViewerPipeServer == null))
                {
                    string pipename = "ApplauncherPipe_" + objHostDetails.macId;
                    IniFile iniFileToWriteSettings = new IniFile("RPCSettings.ini");
                    // Writes the pipe name to the settings file under the host's machine id. This
                    // has to happen before the server starts so the viewer can find the name to
                    // connect to.
                    iniFileToWriteSettings.Write("Pipe", pipename, objHostDetails.macId);
                    CoreViewerPipeServer = new CoreViewerPipeServer();
                    CoreViewerPipeServer.PipeName = ("\\\\.\\pipe\\RPC" + pipename);
                    CoreViewerPipeServer.Start();
                    Log.WriteErrorLog("CreateCoreviewerPipe created [" + pipename + "]");
                    Thread CoreViewerPipeMessageReaderThread = new Thread(() =>
                    {
                        ReadCoreViewerPipeMessages();
                    });
                    // The reader runs on its own STA thread because handlers open WPF windows and
                    // marshal to the dispatcher from it.
                    CoreViewerPipeMessageReaderThread.SetApartmentState(ApartmentState.STA);
                    CoreViewerPipeMessageReaderThread.Start();
                }
                else
                {
                    Log.WriteErrorLog("CreateCoreviewerPipe already created");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CreateCoreviewerPipe : " + ex.ToString());
            }
        }

        private void ReadCoreViewerPipeMessages()
        {
            Log.WriteErrorLog("CoreViewer Pipe Message : ReadCoreViewerPipeMessages Started");

            // This loop never ends: a message type that fails to parse is skipped, and any other
            // exception is logged, so one bad message does not stop the reader thread.
            while (true)
            {
                try
                {
                    string receivedCoreViewerMessage;
                    List<string> receivedCoreViewerMessageList;
                    string receivedCoreViewerMessageType;


                    try
                    {
                        // Blocks until the queue signals that a message is ready. If the wait
                        // throws, the thread sleeps before dequeuing anyway, so the next
                        // DequeMessage call is not guarded by the semaphore.
                        CoreViewerPipeMessageQue.GetInstance.CoreviewerMsgSemaphore.WaitOne();
                    }
                    catch (System.Exception ss)
                    {
                        Log.WriteErrorLog("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages WaitOne : " + ss.ToString());
                        Thread.Sleep(1500);
                    }

                    receivedCoreViewerMessage = CoreViewerPipeMessageQue.GetInstance.DequeMessage();

                    Log.WriteErrorLog("Pipe Message from CoreViewer : " + receivedCoreViewerMessage);

                    // Pipe messages are pipe-separated. Field 0 is the message type, and the
                    // handlers read their parameters from index 2 onward.
                    receivedCoreViewerMessageList = receivedCoreViewerMessage.Split('|').ToList();
                    receivedCoreViewerMessageType = receivedCoreViewerMessageList.ElementAtOrDefault(0) ?? string.Empty;

                    CoreViewerPipeMsg statusType;

                    // The type field has to match a CoreViewerPipeMsg name, because Enum.TryParse
                    // is case-sensitive here. Any other value skips this message only.
                    if (!Enum.TryParse<CoreViewerPipeMsg>(receivedCoreViewerMessageType, out statusType))
                    {
                        Log.WriteErrorLog("CoreViewer Pipe Message : Invalid protocol received: " + receivedCoreViewerMessageType);
                        continue;
                    }

                    ProcessStatusMessageFromCoreViewer(statusType, receivedCoreViewerMessageList);

                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages : " + ex.ToString());
                }
            }
        }

        private void ProcessStatusMessageFromCoreViewer(CoreViewerPipeMsg statusType, List<string> receivedCoreViewerMessageList)
        {
            try
            {
                switch (statusType)
                {
                    case CoreViewerPipeMsg.LaunchClassicChat:
                        Log.WriteErrorLog("LaunchClassicChat Started.");
                        SendChatMessageToHostAndLaunchChat();
                        break;
                    case CoreViewerPipeMsg.ShowWhiteBoardPopup:
                        Log.WriteErrorLog("Classic Whiteboard Launch started");
                        ShowWhiteBoardPopup();
                        break;
                    case CoreViewerPipeMsg.ShowScreenShotNotification:
                        Log.WriteErrorLog("Classic ShowScreenShotNotification started.");
                        ProcessScreenShotNotification(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.CoreViewerClosed:
                        CloseLauncherOnViewerClose();
                        Log.WriteErrorLog("Classic CoreViewerClosed.");
                        break;
                    case CoreViewerPipeMsg.ShowWhiteBoardErrorPopup:
                        ShowErrorPopupForWhiteBoard("Unlock the remote computer to access Whiteboard.", false);
                        Log.WriteErrorLog("Classic ShowWhiteBoardErrorPopup ");
                        break;
                    case CoreViewerPipeMsg.CloseWhiteBoardErrorPopup:
                        CloseErrorPopupForWhiteBoard();
                        CloseErrorPopupForChat();
                        break;
                    case CoreViewerPipeMsg.CancellConnection:
                        CloseLauncherOnViewerClose();
                        break;
                    case CoreViewerPipeMsg.ConnectionFailureError:
                        // Popups are created on the application dispatcher. Invoke blocks the pipe
                        // reader until the modal box is closed, so later messages wait in the
                        // queue.
                        Application.Current.Dispatcher.Invoke((System.Action)(() =>
                        {
                            RPCMessageBox message = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                            message.txtMessage.Text = ZaldaRio.Properties.strings.String_UnableToConnect;
                            message.ShowDialog();
                        }));
                        break;
                    case CoreViewerPipeMsg.ShowSessionStartEndNotification:
                        Log.WriteErrorLog("Received 2029 to show session time left notification");
                        ProcessClassicSessionStartEndNotification(receivedCoreViewerMessageList);
                        break;
                    case CoreViewerPipeMsg.LinuxHeadLess:
                        Log.WriteErrorLog("Received Linux headLess message from coreviewer");
                        Application.Current.Dispatcher.Invoke((System.Action)(() =>
                        {
                            Am.Hide();
                            RPCMessageBox message = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                            message.txtMessage.Text = ZaldaRio.Properties.strings.String_MonitorlessNotSupported;
                            message.ShowDialog();
                        }));
                        break;
                    case CoreViewerPipeMsg.ShowPrintScreenPopup:
                        ProcessPrintScreenPopupMessage(receivedCoreViewerMessageList);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages : " + ex.ToString());
            }
        }

        private void ProcessWhiteBoardErrorPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            if (!string.IsNullOrEmpty(objHostDetails.hostDesc))
            {

                ShowErrorPopup("Unlock the remote computer to access Whiteboard.", false);

            }
            else
            {
                Log.WriteErrorLog("ProcessWhiteBoardErrorPopupMessage : Username is null ");
            }

        }

        private void ProcessPrintScreenPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            string coreViewerProcessID = string.Empty;
            string printScreenType = string.Empty;
            // The print-screen type and the viewer process id are optional fields at index 2 and
            // 3. When either is missing it stays empty.
            if (receivedCoreViewerMessageList.Count > 2)
            {
                printScreenType = receivedCoreViewerMessageList[2];
            }

            if (receivedCoreViewerMessageList.Count > 3)
            {
                coreViewerProcessID = receivedCoreViewerMessageList[3];
            }
            // Shown from a separate STA thread so the pipe reader does not block while the popup
            // opens.
            Thread printScreenPopupThread = new Thread(() =>
            {
                ShowPrintScreenPopup(objHostDetails.hostDesc, printScreenType, coreViewerProcessID);
            });
            printScreenPopupThread.SetApartmentState(ApartmentState.STA);
            printScreenPopupThread.Start();
        }
        private void ShowPrintScreenPopup(string hostDesc, string printScreenType, string coreViewerProcessID)
        {
            try
            {
                // Only one print-screen popup is kept per host description. An existing one is
                // closed before a new one is made.
                ClosePrintScreenPopup(hostDesc);

                if (!PrintScreenPopupDic.ContainsKey(hostDesc))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                    {
                        try
                        {
                            PrintScreen printScreenPopup = new PrintScreen(printScreenType, objHostDetails.macId, hostDesc);

                            IntPtr coreViewerHandle = IntPtr.Zero;
                            int coreViewerID = 0;
                            // If the process id is missing or not a number, coreViewerID stays 0.
                            // The popup is then shown unowned and not centred on the viewer.
                            Int32.TryParse(coreViewerProcessID, out coreViewerID);

                            if (coreViewerID != 0)
                            {
                                Process process = Process.GetProcessById(coreViewerID);
                                coreViewerHandle = process.MainWindowHandle;
                            }



                            // Registered before Show so the Closing handler and later
                            // ClosePrintScreenPopup calls can find the popup under the same key.
                            PrintScreenPopupDic.TryAdd(hostDesc, printScreenPopup);
                            printScreenPopup.Closing += delegate (object sender, System.ComponentModel.CancelEventArgs e)
                            {
                                try
                                {

                                    if (PrintScreenPopupDic.ContainsKey(hostDesc))
                                    {
                                        PrintScreen removedPopup;
                                        PrintScreenPopupDic.TryRemove(hostDesc, out removedPopup);
                                        // When the popup closes, focus goes back to the viewer
                                        // window it was attached to.
                                        if (coreViewerHandle != IntPtr.Zero)
                                        {
                                            SetForegroundWindow(coreViewerHandle);
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Log.WriteErrorLog("E @ ShowPrintScreenPopup Closing : " + ex.ToString());
                                }
                            };


                            if (coreViewerHandle != IntPtr.Zero)
                            {
                                //Set owner/parent
                                var windowInteropHelper = new WindowInteropHelper(printScreenPopup);
                                // Setting the native viewer window as owner keeps the popup above
                                // it. This also lets CenterOwner position it, even though the
                                // owner is not a WPF window.
                                windowInteropHelper.Owner = coreViewerHandle;

                                //Set Position
                                printScreenPopup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            }

                            printScreenPopup.Show();
                        }
                        catch (Exception ex1)
                        {
                            Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowPrintScreenPopup 1 : " + ex1.ToString());
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowPrintScreenPopup : " + ex.ToString());
            }
        }

        private void ClosePrintScreenPopup(string hostDesc)
        {
            try
            {
                if (PrintScreenPopupDic.ContainsKey(hostDesc))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                    {
                        try
                        {
                            PrintScreenPopupDic[hostDesc].Close();

                        }
                        catch (Exception ex1)
                        {
                            Log.WriteErrorLog("CoreViewer Pipe Message : E @ ClosePrintScreenPopup 1 : " + ex1.ToString());
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ClosePrintScreenPopup : " + ex.ToString());
            }

        }

        private void ProcessClassicSessionStartEndNotification(List<string> receivedCoreViewerMessageList)
        {
            // The remaining minutes are in field 2. Field 3 equal to "END" chooses the
            // auto-disconnect text; anything else, including a missing field, chooses the start
            // notice.
            string timeOut = (receivedCoreViewerMessageList.Count > 2) ? receivedCoreViewerMessageList[2] : "";

            if ((receivedCoreViewerMessageList.Count > 3) && (receivedCoreViewerMessageList[3] == "END"))
            {
                DisplaySessionEndNotification(App.HostDescription, timeOut);
            }
            else
            {
                DisplaySessionStartNotification(App.HostDescription, timeOut);
            }

        }
        private void DisplaySessionStartNotification(string hostDesc, string timeOut)
        {
            // Uses the singular unit only when the text is exactly "1". For example, "1" gives
            // minute and "10" gives minutes.
            string minuteString = (timeOut == "1") ? ZaldaRio.Properties.strings.minute : ZaldaRio.Properties.strings.String_Minutes;
            string toolTipText = string.Format(ZaldaRio.Properties.strings.Remote_Session_Disconnect_Notice, hostDesc, timeOut, minuteString);
             ZaldaRio.CommonMethods.GetInstance.DisplayNotification(toolTipText, 15);
        }
        private void DisplaySessionEndNotification(string hostDesc, string timeOut)
        {
            string minuteString = (timeOut == "1") ? ZaldaRio.Properties.strings.minute : ZaldaRio.Properties.strings.String_Minutes;
            string toolTipText = string.Format(ZaldaRio.Properties.strings.Remote_Session_Auto_Disconnect, hostDesc, timeOut, minuteString);
             ZaldaRio.CommonMethods.GetInstance.DisplayNotification(toolTipText, 15);
        }

        #endregion

        #region Chat

        public void SendChatStartMessageToRPCHost()
        {
            try
            {
                HostLoggInStateMessageTo hostLoggInStateMessageTo = new HostLoggInStateMessageTo();
                hostLoggInStateMessageTo.message_type = "MESSAGE_TO";

                hostLoggInStateMessageTo.to_machine_id = objHostDetails.macId;
                hostLoggInStateMessageTo.to_username = objHostDetails.username;

                int hostOSType;
                Int32.TryParse(App.CmdLineArgs.host_os, out hostOSType);

                Version hostVersion;
                // The version is compared part by part with constants such as
                // DEEPINTEGRATION_WINDOWS_VERSIONSUPPORT, so "7.7.1" is newer than "7.6.89". A
                // version that fails to parse gives null.
                Version.TryParse(objHostDetails.hostVersion, out hostVersion);

                HostLoggInStateMessageToDetails hostLoggInStateMessageToDetails = new HostLoggInStateMessageToDetails();
                hostLoggInStateMessageToDetails.type = GetHostStateTypeToSendHost(hostOSType, hostVersion);
                hostLoggInStateMessageToDetails.operation = "chat";

                hostLoggInStateMessageToDetails.connection_type = "1";

                hostLoggInStateMessageTo.message_details = hostLoggInStateMessageToDetails;

                string serializedMsg = JsonConvert.SerializeObject(hostLoggInStateMessageTo);
                BroadCastMessageToWebSocketClient(serializedMsg, false);

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendChatStartMessageToRPCHost : " + ex.ToString());
            }
        }

        private string GetBestProxyOfHost(string hostProxyAddress)
        {
            try
            {
                // Only the first entry in the comma-separated proxy list is used, with the text
                // after its last colon removed. For example, "a.host:443,b.host:80" gives
                // "a.host". If there is no colon past the first character, the fallback host is
                // returned.
                string[] hostProxyList = hostProxyAddress.Split(',');
                if (hostProxyList.Length > 0)
                {
                    string aProxy = hostProxyList[0];
                    int colonIndex = aProxy.LastIndexOf(":");
                    if (colonIndex > 0)
                    {
                        return aProxy.Substring(0, colonIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetBestProxyOfHost : " + ex.ToString());
            }
            return "proxy.example";
        }

        private static string MaskChatArgsForLog(string chatArgs)
        {
            if (string.IsNullOrEmpty(chatArgs))
            {
                return chatArgs;
            }
            // Replaces the token and aesKey values with *** before logging. Each value ends at the
            // next & or quote, so the other parameters still show up in the log.
            return System.Text.RegularExpressions.Regex.Replace(chatArgs, "(token|aesKey)=[^&\"]*", "$1=***");
        }

        /// <summary>
        /// Wraps the whole text in double quotes so it arrives as a single argument under the usual
        /// Windows command-line rules. Backslashes only get doubled when they come right before a
        /// quote character. Example: a\"b becomes "a\\\"b" (three backslashes then the quote),
        /// while a\b stays "a\b".
        /// </summary>
        private static string QuoteCommandLineArgument(string argument)
        {
            System.Text.StringBuilder quoted = new System.Text.StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in argument ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A run of n backslashes followed by a quote turns into 2n+1 backslashes, so the
                // quote stays a literal character. A run followed by any other character is copied
                // as it is.
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(c);
            }
            // Backslashes left over at the end are doubled so they cannot escape the closing quote
            // that comes next. Example: ab\ becomes "ab\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }


        private void SendChatMessageToHostAndLaunchChat()
        {
            try
            {
                string remoteMachineName = objHostDetails.hostDesc;
                string proxyHostName = GetBestProxyOfHost(objHostDetails.proxy);
                string proxyTopic = GetProxyTopic();
                string chatToken = objHostDetails.viewerAccessToken;
                string proxyAddr = objHostDetails.proxy;
                string userName = objHostDetails.username;
                // The chat machine id combines the local MAC-based id, the host's machine id and a
                // _Chat suffix, which keeps it separate from the viewer's own id.
                string machineId = GetMACAddress(string.Empty) + "_" + objHostDetails.macId + "_Chat";
                string connectionId = GetPerformanceViewerConnectionId();
                string remoteOs = objHostDetails.host_os.ToString(); //("1" = windows, "6" = linux, "2" = mac)


                ChatDetails chatDetails = new ChatDetails();
                chatDetails.best_proxy = proxyHostName;
                chatDetails.machine_id = machineId;
                chatDetails.connection_id = connectionId;
                // Sent from the host's point of view, so the remote machine is this local computer
                // and the OS is always Windows.
                chatDetails.remote_machine_name = Environment.MachineName;
                chatDetails.remote_os = Windows.ToString();
                // The chat details go to the host before the chat client starts, so the host
                // already knows the connection id when the client connects.
                SendChatDataMessageToRPCHost(chatDetails);

                Log.WriteErrorLog("chatDetails = " + chatDetails?.ToString());

                string chatArgs = "action=connect_to_host_machine"
                    + "&serverEndpoint=wss://" + proxyHostName + "/proxy/connect"
                    + "&username=" + proxyTopic
                    + "&machine_id=" + machineId
                    + "&aesKey=" + proxyTopic
                    + "&token=" + chatToken
                    + "&connection_id=" + connectionId
                    + "&socketCount=1"
                    + "&token_owner=" + userName;
                if (!string.IsNullOrEmpty(remoteMachineName))
                {
                    chatArgs = chatArgs + "&remote_machine_name=\"" + remoteMachineName + "\"";
                }
                if (!string.IsNullOrEmpty(remoteOs))
                {
                    chatArgs = chatArgs + "&remote_os=" + remoteOs;
                }
                chatArgs = chatArgs + "&eventPrefix=" + ProductInfo.EVENTPREFIX;

                // Quoting comes after every parameter is added. remote_machine_name may hold
                // spaces and its own quotes, and without this the chat process would get the
                // command line split into several arguments.
                chatArgs = QuoteCommandLineArgument(chatArgs);

                // Always log the masked text here. The unmasked arguments carry the viewer access
                // token.
                Log.WriteErrorLog("CMD for chat " + MaskChatArgsForLog(chatArgs));
                Log.WriteErrorLog("appPath: " + appPath);
                string chatPath = Path.Combine(GetPerformanceRpcAppDir(), @"Tools", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Chat));
                Log.WriteErrorLog("CodecPath: " + chatPath);
                ProcessStartInfo procinfo = new ProcessStartInfo(chatPath, chatArgs);
                ChatProcess = Process.Start(procinfo);

                Log.WriteErrorLog("CoreViewer Pipe Message : Codec Chat Launched with cmd : " + MaskChatArgsForLog(chatArgs));
                Log.WriteErrorLog("CoreViewer Pipe Message : Codec Chat Launched with pid : " + ChatProcess.Id.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendChatMessageToHostAndLaunchChat : " + ex.ToString());
            }
        }

        public void SendChatDataMessageToRPCHost(ChatDetails chatDetails)
        {

            try
            {
                ChatMessageTO chatMessageTO = new ChatMessageTO();
                chatMessageTO.message_type = "MESSAGE_TO";
                chatMessageTO.to_machine_id = objHostDetails.macId;
                chatMessageTO.to_username = GetProxyTopic();

                ChatDataMessageToDetails chatDataMessageToDetails = new ChatDataMessageToDetails();
                chatDataMessageToDetails.type = "Chat";

                string chatDetailsJson = JsonConvert.SerializeObject(chatDetails);
                // The chat details JSON is Base64-encoded before being put inside the outer JSON
                // message.
                chatDataMessageToDetails.chat_details = ConvertToBase64(chatDetailsJson);

                chatMessageTO.message_details = chatDataMessageToDetails;

                string serializedMsg = JsonConvert.SerializeObject(chatMessageTO);
                BroadCastMessageToWebSocketClient(serializedMsg, false);

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ SendChatDataMessageToRPCHost : " + ex.ToString());
            }
        }

        private void ShowChatErrorPopup(string hostDesc)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    RPCMessageBox message = new RPCMessageBox(this, true, MessageBoxOperationType.None);
                    message.txtMessage.Text = "Ensure that a user is logged in on the remote computer to initiate chat.";
                    message.ShowDialog();
                }));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CoreViewer Pipe Message : E @ ShowChatErrorPopup : " + ex.ToString());
            }

        }


        #region Third party chat
        private void ParsePerformanceHostStartChatDetails(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            PerformanceStartChatClientMsgDetails performanceStartChatClientMsgDetails = JsonConvert.DeserializeObject<PerformanceStartChatClientMsgDetails>(json);
            if (performanceStartChatClientMsgDetails != null)
            {
                string cmdLine = GetPerformanceChatClientCommandLineArgs(phDetailsJsonObj, performanceStartChatClientMsgDetails);

                //launch exe
                LaunchPerformanceChatExe(cmdLine);
            }
        }

        private void LaunchPerformanceChatExe(string cmdLine)
        {
            if (!string.IsNullOrEmpty(cmdLine))
            {
                string chatPath = Path.Combine(GetPerformanceRpcAppDir(), @"Tools", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.Chat));

                if (File.Exists(chatPath))
                {
                    // Quotes the executable path so folders with spaces still work.
                    chatPath = "\"" + chatPath + "\"";

                    ProcessStartInfo procinfo = new ProcessStartInfo(chatPath, cmdLine);
                    ChatProcess = Process.Start(procinfo);

                    Log.WriteErrorLog("CoreViewer Pipe Message : Codec Chat Launched with cmd : " + MaskChatArgsForLog(cmdLine));
                    Log.WriteErrorLog("CoreViewer Pipe Message : Codec Chat Launched with pid : " + ChatProcess.Id.ToString());
                }
                else
                {
                    Log.WriteErrorLog("Performance Viewer Chat exe doesn't exists : " + chatPath);
                }
            }

        }

        public string GetPerformanceChatClientCommandLineArgs(PerformanceHostWebsocketJson phDetailsJsonObj, PerformanceStartChatClientMsgDetails perfChatMsgDetailsObj)
        {
            string remoteMachineId = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            string localMachineId = GetMACAddress(string.Empty);
            // Example: a host id of PH_123 and a local id of ABC give PH_123_PV_ABC_Chat.
            string machineId = "PH_" + remoteMachineId + "_PV_" + localMachineId + "_Chat";
            string serverUrl = perfChatMsgDetailsObj.serverUrl;
            string connectionId = perfChatMsgDetailsObj.connectionId;

            string remoteMachineName = objHostDetails.hostDesc;
            string fromUserName = phDetailsJsonObj.from_username;
            string hostVersion = perfChatMsgDetailsObj.hostVersion;
            string hostDesc = objHostDetails.hostDesc;

            string proxyTopic = GetProxyTopic();
            string chatToken = objHostDetails.viewerAccessToken;
            string proxyAddr = objHostDetails.proxy;
            string userName = objHostDetails.username;

            var remoteOs = ConvertHostOSToremoteOS(objHostDetails.host_os.ToString());

            string chatCmdLine = "action=connect_to_host_machine"
                + "&serverEndpoint=wss://" + serverUrl + "/proxy/connect"
                + "&username=" + proxyTopic
                + "&machine_id=" + machineId
                + "&aesKey=" + proxyTopic
                + "&token=" + chatToken
                + "&connection_id=" + connectionId
                + "&socketCount=1"
                + "&token_owner=" + userName
                + "&remote_machine_name=" + hostDesc
                + "&remote_os=" + remoteOs
                + "&eventPrefix=" + ProductInfo.EVENTPREFIX;

            chatCmdLine = QuoteCommandLineArgument(chatCmdLine);

            Log.WriteErrorLog("CMD for chat " + MaskChatArgsForLog(chatCmdLine));

            return chatCmdLine;
        }
        private string MachineIDFromPerformanceHost(string machineID)
        {
            // PH_17516973312 -> 17516973312
            if (!string.IsNullOrWhiteSpace(machineID) && machineID.Length > 3 && machineID.Substring(0, 3) == "PH_")
            {
                machineID = machineID.Substring(3);
            }

            return machineID;
        }
        #endregion

        #endregion


        public nint GetHandleWindow(string title)
        {
            return FindWindow(null, title);
        }

        #region PERFORMANCE VEWIER CHANGES 


        private void CreatePerformanceViewerSettingsJsonFile()
        {

            try
            {
                // Both the assembly folder and the path end with a backslash, so the settings and
                // executable names can be appended straight on.
                App.PerformanceViewerZipPath = ((Assembly.GetExecutingAssembly().Location).Substring(0,
                    ((Assembly.GetExecutingAssembly().Location).LastIndexOf("\\") + 1))) + "CalvaBexPerformance\\";

                Log.WriteErrorLog("Perfpath : " + App.PerformanceViewerZipPath);
                // There is one settings file per connection, named after the decoded machine id,
                // under the shared ProgramData folder.
                string settingsJsonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\CalvaBex Performance Viewer\\settings_" + Base64Decode(App.MachineId) + ".json";
                Log.WriteErrorLog("settingsjsonpath : " + settingsJsonPath);
                PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings(settingsJsonPath);
            }
            catch (Exception ex)
            {
                {
                    Log.WriteErrorLog("Exception @ CreatePerformanceViewerSettingsJsonFile [" + ex.ToString() + "]");
                }
            }
        }

        private void LaunchPerformanceViewer()
        {

            try
            {
                string perfPath = App.PerformanceViewerZipPath + "CalvaBexPerformanceWebLauncher.exe";
                string cmdLn = "appMode=viewer launchMode=start connectionId=" + Base64Decode(App.MachineId) + " appType=weblauncher";
                Log.WriteErrorLog("Lauch Performace Viewer from [" + perfPath + "]and CMD [" + cmdLn + "]");
                Process Codecprocess = Process.Start(new ProcessStartInfo(perfPath, cmdLn));
                Log.WriteErrorLog("RPC : Performance Viewer Launched with pid : " + Codecprocess.Id.ToString());
            }
            catch (Exception ex)
            {

                {
                    Log.WriteErrorLog("Exception @ LaunchPerformanceViewer [" + ex.ToString() + "]");
                }
            }
        }

        private void InitializePerformanceViewer()
        {
            try
            {
                appPath = ((Assembly.GetExecutingAssembly().Location).Substring(0, ((Assembly.GetExecutingAssembly().Location).LastIndexOf("\\") + 1)));
                App.bLaunchPerformanceViewer = true;
                GetUserTypeJson();
                App.bGetUserTypeCalled = true;

                // Only applies when the owner topic is set and differs from the logged-in user. In
                // that case file transfer follows FTAllowed, and the other features are not
                // changed.
                if (!App.username.Equals(App.OwnerTopicId) && !string.IsNullOrEmpty(App.OwnerTopicId))
                {
                    //Encapsulate as User type is other.
                    if (App.FTAllowed)
                    {
                        App.userComputerSettingsPerf.file_transfer = "1";
                        App.hostfeatures.enableFileTransfer = true;
                    }
                    else
                    {
                        App.userComputerSettingsPerf.file_transfer = "0";
                        App.hostfeatures.enableFileTransfer = false;
                    }
                }
                else
                {
                    App.userComputerSettingsPerf.file_transfer = "1";
                    App.userComputerSettingsPerf.remote_reboot = "1";
                    App.userComputerSettingsPerf.block_remote_input = "1";
                    App.userComputerSettingsPerf.blank_host_screen = "1";

                    App.hostfeatures.enableFileTransfer = true;
                    App.hostfeatures.enableRestart = true;
                    App.hostfeatures.enableBlockInput = true;
                    App.hostfeatures.enableBHS = true;
                }
                PopulatePerformanceViewerJson();

                // Connects on a separate STA thread so this caller is not blocked.
                Thread PVThread = new Thread(() =>
                   {
                       ConnectToPerformanceHost();
                   });
                PVThread.SetApartmentState(ApartmentState.STA);
                PVThread.Start();
            }
            catch (Exception ex)
            {

                {
                    Log.WriteErrorLog("Exception @ InitializePerformanceViewer [" + ex.ToString() + "]");
                }
            }
        }

        private void PopulatePerformanceViewerJson()
        {
            try
            {
                // These flags are strings, so only exactly "1" turns the feature on. A missing or
                // other value leaves the current settings as they are.
                if (App.IsWinAuthSet == "1")
                {
                    App.hostfeatures.enableWindowsAuthentication = true;
                    App.hostaccesscontrol.enableWindowsAuthentication = true;
                    App.userComputerSettingsPerf.sys_auth = "1";
                }

                if (App.IsHostKeySet == "1")
                {
                    App.hostaccesscontrol.enablePersonalKeyAuthentication = true;
                }

                PerformanceCodecJson.Instance.UpdateJsonSettingCommandLineParameters(App.CmdLineArgs.webLoginUser, Base64Decode(App.CmdLineArgs.brokerServer), App.Base64Decode(App.CmdLineArgs.username), App.GetMACAddress(string.Empty), App.CmdLineArgs.viewerAccessToken, App.CmdLineArgs.sessionIdleTimeout);
                PerformanceCodecJson.Instance.UpdateJsonSettinguserTypeInfo(App.userTypeInfoPerf, App.userComputerSettingsPerf);
                PerformanceCodecJson.Instance.UpdateJsonSettingAccessControlAndFaeture(App.hostfeatures, App.hostaccesscontrol);
            }
            catch (Exception ex)
            {

                {
                    Log.WriteErrorLog("Exception @ PopulatePerformanceViewerJson [" + ex.ToString() + "]");
                }
            }
        }

        private void SyncJsonAndXmlCredentials()
        {
            try
            {
                // JSON has priority. XML is copied into JSON only when the JSON holds no session
                // settings for this machine.
                if (!SyncJsonToXmlCredentials())
                { SyncXmlToJsonCredentials(); }
            }
            catch (Exception ex)
            {

                {
                    Log.WriteErrorLog("Exception @ SyncJsonAndXmlCredentials [" + ex.ToString() + "]");
                }
            }
        }

        private bool SyncJsonToXmlCredentials()
        {
            bool bIsSessionSettingsExists = false;
            try
            {
                //if credentials present in json not present in XML
                SessionSettings objSessionSettings = PerformanceCodecJson.Instance.GetJsonSettingAuthentication(Base64Decode(App.MachineId));
                if (objSessionSettings != null)
                {
  
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    bool isPKEmpty = false;

                    // Username and password are stored only if at least one of them is present.
                    // Both are decrypted before being written to XML.
                    if (!string.IsNullOrEmpty(objSessionSettings.authentication.userName) || !string.IsNullOrEmpty(objSessionSettings.authentication.password))
                    {
                        string username = PerformanceCodecJson.Instance.AESDecrypted(objSessionSettings.authentication.userName);
                        string pwd = PerformanceCodecJson.Instance.AESDecrypted(objSessionSettings.authentication.password); 
                        ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionXML(App.HostDescription, null, username, pwd);
                    }
                    // The V2 personal key comes before the older personal key. The older key is
                    // used only when V2 decrypts to nothing.
                    var pkv2 = PerformanceV2.Instance.decryptV2(objSessionSettings.authentication.personalKeyV2);
                    if (!string.IsNullOrEmpty(pkv2))
                    {
                        ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionXML(App.HostDescription, pkv2, null, null);
                    }
                    else if (!string.IsNullOrEmpty(objSessionSettings.authentication.personalKey))
                    {
                        string pk = PerformanceCodecJson.Instance.AESDecrypted(objSessionSettings.authentication.personalKey);
                        // Sets isPKEmpty when the older key turns out empty. In that case neither
                        // the key nor the remember-me value is written.
                        ZaldaRio.Utilities.ConvertToBase64ForPK(pk, ref isPKEmpty);
                        if (!isPKEmpty)
                        {
                            ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionXML(App.HostDescription, pk, null, null);
                        }
                    }

                    // The remember-me flag goes into both the XML and the ini file, so the two
                    // stores agree.
                    if (!isPKEmpty)
                    {
                        if (objSessionSettings.authentication.remember)
                        {
                            ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionRMXML(App.HostDescription, "1");
                            iniFile.Write("RMValue", "1", App.HostDescription);
                        }
                        else
                        {
                            ZaldaRio.ReadWriteHostDetails.AddToHostDescriptionRMXML(App.HostDescription, "0");
                            iniFile.Write("RMValue", "0", App.HostDescription);
                        }
                    }
                    // True whenever JSON settings exist, even if nothing was copied. That is
                    // enough to skip the reverse sync.
                    bIsSessionSettingsExists = true;
                }
            }
            catch (Exception ex)
            {

                {
                    Log.WriteErrorLog("Exception @ SyncJsonToXmlCredentials [" + ex.ToString() + "]");
                }
            }

            return bIsSessionSettingsExists;
        }


        private  void SyncXmlToJsonCredentials()
        {
            try
            {
                bool RemeberMeChecked = false;
                //Firstly for RM
                if (IsRMValueExistsinXML(ref RemeberMeChecked))
                {
                    SessionSettings objSessionSettings = new SessionSettings();
                    authentication objAuthentication = new authentication();

                    objSessionSettings.authentication = objAuthentication;
                    objSessionSettings.machineID = Base64Decode(App.MachineId);
                    objSessionSettings.authentication.remember = RemeberMeChecked;

                    string pk = string.Empty;
                    string username = string.Empty;
                    string password = string.Empty;


                    if (IsCredentialsExistsinXML(ref pk, ref username, ref password))
                    {
                        objSessionSettings.authentication.personalKey = pk;
                        objSessionSettings.authentication.userName = username;
                        objSessionSettings.authentication.password = password;

                    }
                    //Now write back to Json with session ID as HD
                    PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(objSessionSettings);
                }
            }
            catch (Exception ex)
            {

                {
                    Log.WriteErrorLog("Exception @ SyncXmlToJsonCredentials [" + ex.ToString() + "]");
                }
            }
        }
        private void RemoveCredentialFromJson()
        {
            //Remove RM and PK and credentail enytry
            PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(Base64Decode(App.MachineId));
        }

        #endregion PERFORMANCE VEWIER CHANGES
    }
}
