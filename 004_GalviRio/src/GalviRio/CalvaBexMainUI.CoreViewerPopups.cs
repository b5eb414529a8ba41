/*
 * Handles CoreViewer pipe messages that open or close per-host popups and notifications:
 * whiteboard, file transfer and chat error boxes, print screen windows, screenshot and
 * session-timeout notices, classic chat startup and token validation failures. Open windows are
 * tracked in two concurrent dictionaries. PrintScreenPopupDic is keyed by host description, and
 * RPCMsgBoxPopupDic is keyed by host description plus message box operation. Each show method
 * closes the current entry, builds the window on the WPF dispatcher, adds it to its dictionary and
 * hooks Closing to remove the entry again. ProcessClassicChat either brings a running chat
 * forward, starts a host-state handshake, or sends chat details and launches the chat executable.
 * CloseAllCoreViewerPipeMsgPopups tears all of this down for one host, with version checks
 * deciding whether the whiteboard is kept and whether the chat app is closed.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using GalviRio.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WebSocketSharp;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolves the host from the message and closes both its whiteboard error box and its chat
        /// error box. Exceptions are only logged, so a malformed message never reaches the pipe
        /// reader.
        /// </summary>
        private void ProcessCloseWhiteBoardErrorPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            try
            {
                // receivedCoreViewerMessageList[1] = HostMacID
                string hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                // Both popups are keyed by the host description, so nothing is closed when no
                // description can be resolved.
                if (string.IsNullOrEmpty(hostDesc) == false)
                {
                    CloseWhiteBoardErrorPopup(hostDesc);
                    CloseChatErrorPopup(hostDesc);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ex @ ProcessCloseWhiteBoardErrorPopupMessage [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Replaces any whiteboard popup and any earlier whiteboard error box for the host with a
        /// fresh non-modal error box. isPerfViewer picks whether the performance or the classic
        /// CoreViewer window becomes its owner.
        /// </summary>
        private void ShowWhiteBoardErrorPopup(string hostDesc, bool isPerfViewer)
        {
            try
            {
                // Closing first matters because PopulateDictonaryAndShowMessageBox does nothing
                // while an entry for the same host and operation still exists. A stale box left in
                // place would block the new one.
                CloseWhiteBoardPopup(hostDesc);
                CloseWhiteBoardErrorPopup(hostDesc);
                // The title is the whiteboard string and the body asks the user to unlock the
                // remote computer. Passing false for isShowDialog keeps the box non-modal.
                PopulateDictonaryAndShowMessageBox(hostDesc, RPCMessageBoxOperation.WhiteboardError, strings.String_Whiteboard, strings.String_UnlocktheremotecomputertoaccessWhiteboard, false, isPerfViewer);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes only the WhiteboardError entry for this host. Other message box types for the
        /// same host stay open.
        /// </summary>
        private void CloseWhiteBoardErrorPopup(string hostDesc)
        {
            try
            {
                CloseRPCMsgBoxPopupFromDictionary(hostDesc, RPCMessageBoxOperation.WhiteboardError);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseWhiteBoardErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows a short notification that a screenshot was saved, with the path taken from element
        /// 2. If that element is missing the notice still appears, ending with an empty path.
        /// </summary>
        private void ProcessScreenShotNotification(List<string> receivedCoreViewerMessageList)
        {
            // receivedCoreViewerMessageList[1] = MachineId
            // receivedCoreViewerMessageList[2] = Path the SS
            try
            {
                string hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                if (string.IsNullOrEmpty(hostDesc) == false)
                {
                    string filePath = string.Empty;
                    if (receivedCoreViewerMessageList.Count > 2)
                    {
                        filePath = receivedCoreViewerMessageList[2];
                    }
                    string content = strings.String_ScreenShotSavedSuccessfully + ": \n" + filePath;

                    // The notice is not centred and stays for a clarity duration of 5, a third of
                    // the 15 used by the session notices below.
                    CommonMethods.GetInstance.DisplayNotification(content, isCentered: false, clarityDuration: 5);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ex @ ProcessScreenShotNotification [" + ex.ToString() + "]");
            }
        }

        // PrintScreen Launch Prescreen
        private void ProcessPrintScreenPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            // Element 1 resolves the host, element 2 is the print screen type and element 3 is the
            // CoreViewer process id. Either optional value stays empty when the list is too short.
            string hostDesc;
            string printScreenType;
            string coreViewerProcessID;
            try
            {
                hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                if (string.IsNullOrEmpty(hostDesc) == false)
                {
                    coreViewerProcessID = string.Empty;
                    printScreenType = string.Empty;
                    if (receivedCoreViewerMessageList.Count > 2)
                    {
                        printScreenType = receivedCoreViewerMessageList[2];
                    }
                    if (receivedCoreViewerMessageList.Count > 3)
                    {
                        coreViewerProcessID = receivedCoreViewerMessageList[3];
                    }

                    // The popup work runs on its own thread, so the pipe-handling thread returns
                    // at once instead of waiting on the synchronous Dispatcher.Invoke inside
                    // ShowPrintScreenPopup. The apartment state has to be set before Start, or
                    // SetApartmentState throws.
                    Thread th = new Thread(() =>
                    {
                        ShowPrintScreenPopup(hostDesc, printScreenType, coreViewerProcessID);
                    });
                    th.SetApartmentState(ApartmentState.STA);
                    th.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ ProcessPrintScreenPopupMessage [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Closes any print screen window for the host, then creates a new one on the UI thread for
        /// a known host. If a process id was given, the window is owned by that CoreViewer's main
        /// window. It is registered in PrintScreenPopupDic until it closes, and closing it hands
        /// focus back to CoreViewer.
        /// </summary>
        private void ShowPrintScreenPopup(string hostDesc, string printScreenType, string coreViewerProcessID)
        {
            try
            {
                ClosePrintScreenPopup(hostDesc);
                // Close raises Closing synchronously, and that handler removes the entry, so this
                // check normally passes. If the old window did not close, the entry stays and no
                // second window is created for the host.
                if (PrintScreenPopupDic.ContainsKey(hostDesc) == false)
                {
                    // A host that cannot be resolved to a RemoteHostModel only gets a log line; no
                    // window is created.
                    RemoteHostModel hostItem = GetHosItemWithMachineName(hostDesc);
                    if (hostItem != null)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                PrintScreen printScreen = new PrintScreen(printScreenType, hostItem.MachineID, hostDesc);
                                IntPtr coreViewerHandle = IntPtr.Zero;
                                int processId = 0;
                                // A missing or non-numeric id leaves processId at 0. The window
                                // then has no owner and nothing is brought to the foreground when
                                // it closes.
                                int.TryParse(coreViewerProcessID, out processId);

                                if (processId != 0)
                                {
                                    // GetProcessById throws when no process has that id. The inner
                                    // catch then logs it before TryAdd runs, so no window is shown
                                    // and no entry is left behind.
                                    Process coreviewerProcess = Process.GetProcessById(processId);
                                    coreViewerHandle = coreviewerProcess.MainWindowHandle;
                                }

                                // The entry is added before Show, so a ClosePrintScreenPopup call
                                // that arrives while the window is showing can already find it.
                                PrintScreenPopupDic.TryAdd(hostDesc, printScreen);
                                printScreen.Closing += delegate (object sender, System.ComponentModel.CancelEventArgs e)
                                {
                                    try
                                    {
                                        // Removes the window's own entry and returns focus to the
                                        // CoreViewer window captured when the popup was built, so
                                        // the user lands back in the remote view.
                                        if (PrintScreenPopupDic.ContainsKey(hostDesc))
                                        {
                                            PrintScreen removeitem;
                                            PrintScreenPopupDic.TryRemove(hostDesc, out removeitem);

                                            if (coreViewerHandle != System.IntPtr.Zero)
                                            {
                                                SetForegroundWindow(coreViewerHandle);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("E @ ShowPrintScreenPopup Closing : " + ex.ToString());
                                    }
                                };

                                if (coreViewerHandle != IntPtr.Zero)
                                {
                                    // Assigning the native CoreViewer handle as owner through
                                    // WindowInteropHelper keeps the popup above that window and
                                    // lets CenterOwner centre on it. Without a handle the window
                                    // keeps its default placement.
                                    System.Windows.Interop.WindowInteropHelper interopHelper = new System.Windows.Interop.WindowInteropHelper(printScreen) { Owner = coreViewerHandle };
                                    printScreen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                }
                                printScreen.Show();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowPrintScreenPopup 1 : " + ex.ToString());
                            }
                        });
                    }
                    else
                    {
                        Log.WriteLogFile("CoreViewer Pipe Message : ShowPrintScreenPopup HostItem is NULL");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowPrintScreenPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the host's print screen window on the UI thread; its Closing handler then removes
        /// the dictionary entry. A host without an entry is a no-op.
        /// </summary>
        private void ClosePrintScreenPopup(string hostDesc)
        {
            try
            {
                if (PrintScreenPopupDic.ContainsKey(hostDesc))
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            PrintScreenPopupDic[hostDesc].Close();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ ClosePrintScreenPopup 1 : " + ex.ToString());
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ClosePrintScreenPopup : " + ex.ToString());
            }
        }

        // File Transfer Prescreen
        private void ShowFileTransferErrorPopup(string hostDesc, bool isPerfViewer, bool isAssignParentWindow = true)
        {
            try
            {
                // Same close-then-show order as the whiteboard error box. Here the title is the
                // host description itself, and isAssignParentWindow set to false shows the box
                // without a CoreViewer owner.
                CloseFileTransferErrorPopup(hostDesc);
                PopulateDictonaryAndShowMessageBox(hostDesc, RPCMessageBoxOperation.FileTransferError, hostDesc, strings.File_Transfer_Login_Message, false, isPerfViewer, isAssignParentWindow);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowFileTransferErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes only the FileTransferError entry for this host.
        /// </summary>
        private void CloseFileTransferErrorPopup(string hostDesc)
        {
            try
            {
                CloseRPCMsgBoxPopupFromDictionary(hostDesc, RPCMessageBoxOperation.FileTransferError);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseFileTransferErrorPopup : " + ex.ToString());
            }
        }

        // Classic Chat
        private void ProcessClassicChat(List<string> receivedCoreViewerMessageList)
        {
            // Element 1 resolves the host and element 2 tells a CoreViewer toolbar click apart
            // from other sources. Unattended hosts are looked up first; if none matches and the
            // host is in the attended active connection list, its attended model is used and the
            // request is marked as attended.
            try
            {
                // receivedCoreViewerMessageList[1] = HostMacID
                // receivedCoreViewerMessageList[2] = CV Button Click
                string hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);

                RemoteHostModel hostItem = GetHosItemWithMachineName(hostDesc);
                bool isAttended = false;

                if (hostItem == null)
                {
                    if (GetIfHostIsInAttendedActiveConnectionList(hostDesc))
                    {
                        isAttended = true;
                        hostItem = GetRemoteHostModelOfAttendedHostItem(hostDesc);
                    }
                }

                if (hostItem != null)
                {
                    // The chat machine id forms the global event name that shows whether a chat
                    // app for this host is already running. If one is running, that chat is
                    // signalled to come to the front rather than launching a second one.
                    string chatMachineId = GetChatMachineID(hostItem.MachineID);

                    if (IsPerformanceAppsRunning(PredefinedGlobalEvents.PrefixForGlobalEvents + chatMachineId))
                    {
                        Log.WriteLogFile("ProcessClassicChat - Chat already present so set event to Bring old Chat to front ");
                        SetBringToFrontChatEvent(hostItem.MachineID);
                        return;
                    }

                    bool isToolbarClickCall = false;
                    // Only the exact text "Toolbar" in element 2 counts as a toolbar click; a
                    // missing element or any other value takes the direct-launch path.
                    if (receivedCoreViewerMessageList.Count > 2 && receivedCoreViewerMessageList[2] == "Toolbar")
                    {
                        isToolbarClickCall = true;
                    }

                    // An unattended toolbar click does not launch chat here. It records a
                    // host-state request, sends the chat start message to the host and starts a
                    // connection timer.
                    if (isToolbarClickCall && isAttended == false)
                    {
                        Log.WriteLogFile("ProcessClassicChat : CoreViewer ToolBar Click");

                        string hostMachineID = hostItem.MachineID;
                        ResponseFromHostMessageTo chatType = ResponseFromHostMessageTo.Chat;

                        // A second click while a chat state request for the same machine is still
                        // in progress returns at once, so no duplicate message or timer is
                        // created.
                        if(IsPreviousHostStateMessageInProgress(hostMachineID, chatType))
                        {
                            return;
                        }

                        GetHostStateDetails requestDetails = new GetHostStateDetails()
                        {
                            HostMachineId = hostMachineID,
                            UserTopic = hostItem.UserName,
                            Resource_Scheduler_Id = hostItem.ResourceSchedulerUid,
                            Operation = chatType
                        };

                        AddDetailsToGetHostStateList(requestDetails);

                        SendChatStartMessageToRPCHost(hostItem.MachineID, hostItem.UserName, hostItem.HostOS, hostItem.iHostVersion);
                        // 5000 is passed as the timer duration for this chat state request.
                        StartConnectionTimer(chatType, hostMachineID, 5000);
                    }
                    else
                    {
                        // Attended hosts and clicks from the host toast skip the host-state
                        // handshake and go straight to sending chat details and launching chat.
                        string messageFrom = isToolbarClickCall ? "ToolBar" : "Host ToastPopUp";
                        Log.WriteLogFile($"ProcessClassicChat : { messageFrom } Chat Click | isAttended : { isAttended }");
                        SendChatMessageToHostAndLaunchChat(hostItem, isAttended);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessClassicChat : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a MESSAGE_TO envelope addressed to the host's machine id and user topic. Its
        /// details carry a state type chosen from the host OS and version, the operation "chat" and
        /// connection_type "1". Attended sends go to the session id found for the machine id; all
        /// others use the general broadcast.
        /// </summary>
        public void SendChatStartMessageToRPCHost(string hostMachineID, string hostUserTopic, int hostOS, int hostVersion, bool isAttended = false)
        {
            try
            {
                HostLoggInStateMessageTo msg = new HostLoggInStateMessageTo()
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = hostMachineID,
                    to_username = hostUserTopic
                };

                HostLoggInStateMessageToDetails msgDetails = new HostLoggInStateMessageToDetails()
                {
                    type = GetHostStateTypeToSendHost(hostOS, hostVersion),
                    operation = ResponseFromHostMessageTo.Chat.ToString().ToLower(),
                    connection_type = "1"
                };

                msg.message_details = msgDetails;
                string responseJson = JsonConvert.SerializeObject(msg);

                if(isAttended)
                {
                    string sessionId = GetSessionIDAttendedActiveConnectionListMachineID(hostMachineID);
                    SendAttendedBroadCastMessage(responseJson, sessionId);
                }
                else
                {
                    SendBroadCastMessage(responseJson);
                }
                Log.WriteLogFile("Chat MsgTo Sent " + responseJson);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendChatStartMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Gathers the chat machine id, the first proxy of the host, the performance viewer
        /// connection id and the host details. It first sends the ChatDetails to the host, then
        /// launches the local chat executable with a command built from the same values.
        /// </summary>
        private void SendChatMessageToHostAndLaunchChat(RemoteHostModel hostItem, bool isAttended = false)
        {
            try
            {
                string chatMachineId = GetChatMachineID(hostItem.MachineID);
                string bestProxyServer = GetBestProxyOfHost(hostItem.Proxy);
                string connectionId = GetPerformanceViewerConnectionId();
                string hostOS = hostItem.HostOS.ToString();
                string machineName = hostItem.HostName;
                string hostUserName = hostItem.UserName;
                string hostDomain = string.Empty;
                string clientMachineName = Environment.MachineName;

                // JSON Data Format preparation
                ChatDetails _chatDetails = new ChatDetails()
                {
                    best_proxy = bestProxyServer,
                    machine_id = chatMachineId,
                    connection_id = connectionId,
                    remote_machine_name = clientMachineName,
                    remote_os = ((int)ActualHostOS.Windows).ToString()
                };

                SendChatDataMessageToRPCHost(hostItem, _chatDetails, isAttended);

                // The same chat machine id, proxy and connection id go into the launch command, so
                // the launched app uses the values just sent to the host. hostDomain is passed as
                // an empty string.
                string eventCmdLaunch = GetPerformanceChatCmd(chatMachineId, bestProxyServer, connectionId, hostOS, machineName, hostUserName, hostDomain, isAttended);
                LaunchPerformanceChatExe(eventCmdLaunch);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendChatMessageToHostAndLaunchChat : " + ex.ToString());
            }
        }

        /// <summary>
        /// Takes the first entry of a comma-separated proxy list and drops everything from its last
        /// colon onward. For example "a.example:443,b.example:443" yields "a.example". Any other
        /// outcome falls through to the fixed fallback string.
        /// </summary>
        private string GetBestProxyOfHost(string hostProxyAddress)
        {
            try
            {
                string[] proxies = hostProxyAddress.Split(',');
                if (proxies.Length > 0)
                {
                    string bestProxy = proxies[0];
                    int lastColonIndex = bestProxy.LastIndexOf(":");
                    // Greater than zero rules out both a missing colon (-1) and a leading colon
                    // (0); either case falls through to the fallback.
                    if (lastColonIndex > 0)
                    {
                        return bestProxy.Substring(0, lastColonIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                // A null address makes Split throw; the exception is logged here and the fallback
                // is returned.
                Log.WriteLogFile("E @ GetBestProxyOfHost : " + ex.ToString());
            }

            return "proxy1.example";
        }

        /// <summary>
        /// Wraps the serialized ChatDetails in a MESSAGE_TO envelope for the host's machine id and
        /// user name. The details type is the enum name "Chat" as is, not lowercased as in
        /// SendChatStartMessageToRPCHost. The attended or broadcast choice works the same way as
        /// there.
        /// </summary>
        public void SendChatDataMessageToRPCHost(RemoteHostModel hostItem, ChatDetails chatDetails, bool isAttended = false)
        {
            try
            {
                // Send Login Request to host for chat
                ChatMessageTO msg = new ChatMessageTO()
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = hostItem.MachineID,
                    to_username = hostItem.UserName
                };

                ChatDataMessageToDetails msgDetails = new ChatDataMessageToDetails()
                {
                    type = ResponseFromHostMessageTo.Chat.ToString(),
                };

                string responseJson = JsonConvert.SerializeObject(chatDetails);
                // The inner JSON is carried base64-encoded as one string field, then serialized
                // again inside the outer message.
                msgDetails.chat_details = UnicodeConversionUtility.GetInstance.ConvertToBase64(responseJson);

                msg.message_details = msgDetails;
                string responseJson1 = JsonConvert.SerializeObject(msg);

                if (isAttended)
                {
                    string sessionId = GetSessionIDAttendedActiveConnectionListMachineID(hostItem.MachineID);
                    SendAttendedBroadCastMessage(responseJson1, sessionId);
                }
                else
                {
                    SendBroadCastMessage(responseJson1);
                }
                Log.WriteLogFile("Classic Launch Chat MsgTo Sent " + responseJson1);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendChatDataMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows a non-modal chat login message box titled with the host description. isPerfViewer
        /// is false, so the classic CoreViewer window is looked up as owner.
        /// </summary>
        private void ShowChatErrorPopup(string hostDesc)
        {
            try
            {
                CloseChatErrorPopup(hostDesc);
                PopulateDictonaryAndShowMessageBox(hostDesc, RPCMessageBoxOperation.ChatError, hostDesc, strings.Chat_Login_Message, false, false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowChatErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes only the ChatError entry for this host.
        /// </summary>
        private void CloseChatErrorPopup(string hostDesc)
        {
            try
            {
                CloseRPCMsgBoxPopupFromDictionary(hostDesc, RPCMessageBoxOperation.ChatError);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseChatErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Joins the configured General Settings ID, the host machine id and the suffix
        /// "_ClassicChat". For example, ID "77" and machine id "M1" give "77_M1_ClassicChat". The
        /// result names the chat's global event and identifies the app for CloseChatApp.
        /// </summary>
        private string GetChatMachineID(string MachineID)
        {
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            return ConfigurationIniFile.GetInstance.Read("ID", "General Settings") + "_" + MachineID + "_ClassicChat";
        }

        /// <summary>
        /// To check the provided host version and OS version will support the Chat notification message
        /// </summary>
        /// <param name="hostMachineOS"></param>
        /// <param name="hostVersionNumber"></param>
        /// <returns></returns>
        private bool VersionCheckForHostCodecChatSupport(int hostMachineOS, int hostVersionNumber)
        {
            // Each OS has its own minimum version; any other OS value returns false. For example,
            // Windows 7689 passes while Windows 7688 and Mac 144 do not.
            if (hostMachineOS == (int)ActualHostOS.Windows && hostVersionNumber >= 7689)
            {
                return true;
            }
            else if (hostMachineOS == (int)ActualHostOS.Android && hostVersionNumber >= 7737)
            {
                return true;
            }
            else if (hostMachineOS == (int)ActualHostOS.iPhone && hostVersionNumber >= 6107)
            {
                return true;
            }
            else if (hostMachineOS == (int)ActualHostOS.Mac && hostVersionNumber >= 145)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only Windows from 7682 and Android from 7737 pass; every other OS returns false whatever
        /// its version.
        /// </summary>
        private bool VersionCheckForNewWhiteBoardSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == (int)ActualHostOS.Windows && hostVersionNumber >= 7682)
            {
                return true;
            }
            else if (hostMachineOS == (int)ActualHostOS.Android && hostVersionNumber >= 7737)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only Windows from 7694 passes. CloseAllCoreViewerPipeMsgPopups uses this to decide
        /// whether to keep the whiteboard on reconnection.
        /// </summary>
        private bool VersionCheckForWBRetention(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == (int)ActualHostOS.Windows && hostVersionNumber >= 7694)
            {
                return true;
            }
            return false;
        }

        private void ProcessClassicSessionStartEndNotification(List<string> receivedCoreViewerMessageList)
        {
            // receivedCoreViewerMessageList[1] = HostMacID
            // receivedCoreViewerMessageList[2] = TimeOut
            // receivedCoreViewerMessageList[3] = SessionEnd ( if available )
            try
            {
                // Element 2 is the timeout text; it becomes an empty string when absent.
                string hostDesc = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
                string timeOut = receivedCoreViewerMessageList.Count > 2 ? receivedCoreViewerMessageList[2] : "";
                // Only an element 3 of exactly "END" selects the auto-disconnect notice. A missing
                // element or any other value shows the start notice.
                bool isNotificationFor30MinsBeforeSessionEnded = receivedCoreViewerMessageList.Count > 3 ? receivedCoreViewerMessageList[3] == "END" : false;

                if (isNotificationFor30MinsBeforeSessionEnded)
                {
                    DisplaySessionEndNotification(hostDesc, timeOut);
                }
                else
                {
                    DisplaySessionStartNotification(hostDesc, timeOut);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ ProcessClassicSessionStartEndNotification [" + ex.ToString() + "]");
            }
        }

        private void DisplaySessionStartNotification(string hostDesc, string timeOut)
        {
            // Singular units apply only when the text is exactly "1". For example, "30" gives the
            // plural word, so the message reads like "30 minutes".
            string units = timeOut == "1" ? strings.minute : strings.String_Minutes;
            string content = string.Format(strings.Remote_Session_Disconnect_Notice, hostDesc, timeOut, units);
            // The start notice stays for a clarity duration of 15 and is not centred.
            CommonMethods.GetInstance.DisplayNotification(content, isCentered: false, clarityDuration: 15);
        }

        private void DisplaySessionEndNotification(string hostDesc, string timeOut)
        {
            // Same unit rule as the start notice, formatted into the auto-disconnect text instead.
            string units = timeOut == "1" ? strings.minute : strings.String_Minutes;
            string content = string.Format(strings.Remote_Session_Auto_Disconnect, hostDesc, timeOut, units);
            CommonMethods.GetInstance.DisplayNotification(content, isCentered: false, clarityDuration: 15);
        }

        /// <summary>
        /// Keeps at most one message box per host and operation. If the key already exists nothing
        /// happens; otherwise a non-modal RPCMsgBox is built on the UI thread, optionally owned by
        /// the matching CoreViewer window, registered, and shown.
        /// </summary>
        private void PopulateDictonaryAndShowMessageBox(string hostDesc, RPCMessageBoxOperation type, string titleMsg, string displayMsg, bool isShowDialog, bool isPerfViewer, bool isAssignParentWindow = true)
        {
            try
            {
                // Tuple equality compares both parts by value, so a newly created tuple finds an
                // entry added under an earlier tuple with the same host and type.
                if (RPCMsgBoxPopupDic.ContainsKey(Tuple.Create(hostDesc, type)) == false)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            IntPtr coreViewerHandle = System.IntPtr.Zero;
                            // With isAssignParentWindow false the handle stays zero, so the box
                            // gets no owner.
                            if (isAssignParentWindow)
                            {
                                if (isPerfViewer)
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetPerformanceCoreViewerRunningHandle(hostDesc);
                                }
                                else
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(hostDesc);
                                }
                            }

                            // isShowDialog is handed to RPCMsgBox, but this method always opens
                            // the box with Show.
                            RPCMsgBox errorPopup = new RPCMsgBox(titleMsg, displayMsg, isShowDialog, type);

                            if (coreViewerHandle != System.IntPtr.Zero)
                            {
                                System.Windows.Interop.WindowInteropHelper interopHelper = new System.Windows.Interop.WindowInteropHelper(errorPopup)
                                {
                                    Owner = coreViewerHandle
                                };
                            }

                            errorPopup.Activate();
                            errorPopup.Focus();
                            errorPopup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            // Topmost is on only while Show runs and is switched off right after
                            // it. The box appears above other windows but can be covered once the
                            // user moves on.
                            errorPopup.Topmost = true;

                            // The entry is added before Show, so a close request for the same key
                            // can already reach this box.
                            RPCMsgBoxPopupDic.TryAdd(Tuple.Create(hostDesc, type), errorPopup);

                            errorPopup.Closing += delegate (object sender, System.ComponentModel.CancelEventArgs e)
                            {
                                try
                                {
                                    // Removing the entry on Closing keeps the dictionary in step
                                    // with open windows, so the next show for this host and type
                                    // is not blocked.
                                    if (RPCMsgBoxPopupDic.ContainsKey(Tuple.Create(hostDesc, type)))
                                    {
                                        RPCMsgBox removeitem;
                                        RPCMsgBoxPopupDic.TryRemove(Tuple.Create(hostDesc, type), out removeitem);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("E @ PopulateDictonaryAndShowMessageBox Closing : " + ex.ToString());
                                }
                            };

                            errorPopup.Show();
                            errorPopup.Topmost = false;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ PopulateDictonaryAndShowMessageBox 1 : " + ex.ToString());
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ PopulateDictonaryAndShowMessageBox : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the box for this host and operation on the UI thread; its Closing handler removes
        /// the entry. A missing key is a no-op.
        /// </summary>
        private void CloseRPCMsgBoxPopupFromDictionary(string hostDesc, RPCMessageBoxOperation type)
        {
            try
            {
                if (RPCMsgBoxPopupDic.ContainsKey(Tuple.Create(hostDesc, type)))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            RPCMsgBoxPopupDic[Tuple.Create(hostDesc, type)].Close();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseRPCMsgBoxPopupFromDictionary 1 : " + ex.ToString());
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseRPCMsgBoxPopupFromDictionary : " + ex.ToString());
            }
        }

        /// <summary>
        /// Cleans up everything tied to one host's viewer: the multi-monitor popup, whiteboard,
        /// error boxes, print screen window, attended session entry and, where supported, the chat
        /// app. The host's OS and version are read from a configuration section named by the base64
        /// form of the host description.
        /// </summary>
        private void CloseAllCoreViewerPipeMsgPopups(string hostDesc, bool Reconnection = false)
        {
            try
            {
                CloseMultipleMonitorPopUp(hostDesc);

                int hostMachineOS = (int)ActualHostOS.Windows;
                // The same base64 section name is built again further down to read HostMachineID.
                string encryptedHostDesc = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
                string HostOS = ConfigurationIniFile.GetInstance.Read("HostOS", encryptedHostDesc);
                // Dots are stripped from the stored version so it compares as one integer; for
                // example "7.6.94" becomes 7694. A missing or non-numeric value leaves the
                // version at 0 and the rest of the cleanup still runs.
                int hostVersionNumber = 0;
                int.TryParse(ConfigurationIniFile.GetInstance.Read("HostVersion", encryptedHostDesc)?.Replace(".", ""), out hostVersionNumber);

                int.TryParse(HostOS, out hostMachineOS);
                Log.WriteLogFile($"CloseAllCoreViewerPipeMsgPopups - Reconnection : {Reconnection} || HostOs : {hostMachineOS} || HostVersion : {hostVersionNumber}");

                // On reconnection to a host that supports whiteboard retention, the whiteboard is
                // handed to WBPopUpGoingForReconnection instead of being closed; in every other
                // case it is closed.
                if (Reconnection && VersionCheckForWBRetention(hostMachineOS, hostVersionNumber))
                {
                    WBPopUpGoingForReconnection(hostDesc);
                }
                else
                {
                    CloseWhiteBoardPopup(hostDesc);
                }

                CloseWhiteBoardErrorPopup(hostDesc);
                ClosePrintScreenPopup(hostDesc);

                CloseChatErrorPopup(hostDesc);

                if (AttendedSessionIDList != null)
                {
                    // Attended session entries whose SessionID equals the host description get
                    // their admin popups closed first, then all such entries are removed from the
                    // list.
                    AttendedSessionInfo attendedInfo = AttendedSessionIDList.FirstOrDefault(t => t.SessionID == hostDesc);
                    if (attendedInfo != null)
                    {
                        if (attendedInfo.SessionID.Contains(hostDesc))
                        {
                            CloseAdminPopupsWhenViewerClosed(hostDesc);
                        }

                        AttendedSessionIDList.RemoveAll(session => session.SessionID == hostDesc);
                    }
                }

                // Reconnection is passed to the lookup. If no unattended host matches, the
                // attended host model is tried next.
                RemoteHostModel hostItem = GetHosItemWithMachineName(hostDesc, Reconnection);
                if (hostItem == null)
                {
                    hostItem = GetRemoteHostModelOfAttendedHostItem(hostDesc);
                }

                // The chat app is closed only for hosts that support codec chat. A resolved host
                // uses its own OS, version and machine id; otherwise the OS, version and
                // HostMachineID stored in configuration are used.
                if (hostItem != null)
                {
                    if (VersionCheckForHostCodecChatSupport(hostItem.HostOS, hostItem.iHostVersion))
                    {
                        string hostMachineID = GetChatMachineID(hostItem.MachineID);
                        CloseChatApp(hostMachineID);
                    }
                }
                else if (VersionCheckForHostCodecChatSupport(hostMachineOS, hostVersionNumber))
                {
                    string encryptHostDescription = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
                    string HostMachineID = ConfigurationIniFile.GetInstance.Read("HostMachineID", encryptHostDescription);

                    string hostMachineID = GetChatMachineID(HostMachineID);
                    CloseChatApp(hostMachineID);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseAllCoreViewerPipeMsgPopups : " + ex.ToString());
            }
        }

        /// <summary>
        /// Attended sessions are passed to UpdateAttendedSessionStatus and go no further. For a
        /// description that matches a known unattended host, the application logs out; otherwise
        /// the message is logged and ignored. A non-empty shortcutEventName is then raised as a
        /// global event for the host's machine id.
        /// </summary>
        private void ProcessTokenValidationFailedMessage(List<string> receivedCoreViewerMessageList, string shortcutEventName = "")
        {
            // 1001 Device Seesion ID Validation Message 
            if (CheckForAttendedSessionStatus(receivedCoreViewerMessageList))
            {
                return;
            }

            string hostMachineID = GetHostDescriptionFromPipeMessage(receivedCoreViewerMessageList);
            RemoteHostModel hostItem = null;
            if (string.IsNullOrEmpty(hostMachineID) == false)
            {
                hostItem = GetHosItemWithMachineName(hostMachineID);
                if (hostItem != null)
                {
                    LogoutApplicationIncaseOfInvalidTokenValidation(false, "");
                }
                else
                {
                    Log.WriteLogFile("Received 2004 from coreviewer,ignoring this message, since it's attended host [" + hostMachineID + "]");
                }
            }

            // Shortcut
            try
            {
                if (!String.IsNullOrEmpty(shortcutEventName))
                {
                    Log.WriteLogFile("shortcut event set for " + shortcutEventName);
                    // The shortcut event needs the host's machine id, so it is only set when an
                    // unattended host was found above.
                    if (hostItem != null)
                    {
                        Log.WriteLogFile("shortcut event set name Global\\" + shortcutEventName + hostItem.MachineID);
                        ShortcutFeatureMethods.GetInstance.SetEvent("Global\\" + shortcutEventName, hostItem.MachineID);
                    }
                    else
                    {
                        Log.WriteLogFile("host list item null, not setting " + shortcutEventName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateClassicHostsUI Shortcut : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only after UpdateAttendedSessionStatus has run for an attended entry whose
        /// Macid matches element 1. Code "1001" goes straight to that lookup; other codes must end
        /// with the element "Attended". For example, ["2004", "M1", "Attended"] with M1 listed
        /// updates the status and returns true.
        /// </summary>
        private bool CheckForAttendedSessionStatus(List<string> receivedCoreViewerMessageList)
        {
            if (receivedCoreViewerMessageList.Count > 0)
            {
                if (receivedCoreViewerMessageList[0] == "1001")
                {
                    if (AttendedSessionIDList?.FirstOrDefault(t => t.Macid == receivedCoreViewerMessageList[1]) == null || !AttendedSessionIDList.FirstOrDefault(t => t.Macid == receivedCoreViewerMessageList[1]).Macid.Contains(receivedCoreViewerMessageList[1]))
                    {
                        return false;
                    }
                }
                else if (receivedCoreViewerMessageList[receivedCoreViewerMessageList.Count - 1] != "Attended")
                {
                    return false;
                }
            }

            if (AttendedSessionIDList != null)
            {
                // Reached by "1001" messages whose Macid was found, and by other codes that end in
                // "Attended". The Macid lookup decides the result.
                var attendedSessionID = AttendedSessionIDList.FirstOrDefault(t => t.Macid == receivedCoreViewerMessageList[1]);
                if (attendedSessionID != null && attendedSessionID.Macid.Contains(receivedCoreViewerMessageList[1]))
                {
                    UpdateAttendedSessionStatus(receivedCoreViewerMessageList);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns element 1 decoded from base64 through UnicodeConversionUtility, passing "0" as
        /// the second argument, or an empty string when the list has fewer than two elements.
        /// </summary>
        private string GetHostMachineNameFromCoreViewerMessage(List<string> receivedCoreViewerMessageList)
        {
            // receivedCoreViewerMessageList[1] = MachineName
            if (receivedCoreViewerMessageList.Count > 1)
            {
                string MachineName = receivedCoreViewerMessageList[1];
                return UnicodeConversionUtility.GetInstance.ConvertFromBase64(MachineName, "0");
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns element 1 unchanged, with no decoding, or an empty string when the list has
        /// fewer than two elements.
        /// </summary>
        private string GetHostMachineIDFromCoreViewerMessage(List<string> receivedCoreViewerMessageList)
        {
            // receivedCoreViewerMessageList[1] = MachineID
            if (receivedCoreViewerMessageList.Count > 1)
            {
                return receivedCoreViewerMessageList[1];
            }
            return string.Empty;
        }
    }
}
