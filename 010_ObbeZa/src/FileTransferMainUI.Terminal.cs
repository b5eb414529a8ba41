/*
 * Runs the command-line viewer side of a remote session: it keeps a persisted retry counter that
 * imposes growing lockouts after failed command-viewer authentication, collects admin credentials,
 * and drives the terminal display. A receive loop reads a one-byte message type from the shared
 * socket, and for output and resize acknowledgements it then reads a 4-byte length and a payload.
 * Output is either forwarded as base64 to an xterm.js page hosted in WebView2 or decoded and
 * queued for a legacy console writer thread. Keystrokes, pastes and resize requests from the page
 * go through a queue and semaphore to a background send thread that writes the same
 * type/length/payload framing, so the UI thread does not wait on the socket. The modern terminal
 * is tried first; if WebView2 fails to start or the host fails the version check, the legacy
 * console takes over, and the flags bLegacyTerminalSelected and bIsModernTerminalActive keep the
 * two from both showing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Printing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using Point = System.Windows.Point;
using WF = System.Windows.Forms;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Brushes = System.Windows.Media.Brushes;



namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    /// 

    // 5.2.0.0 - New Req: Drag and Drop.
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Records one more failed attempt in RPCSettings.ini and returns the new count; every
        /// third attempt also writes a lockout that IsCmdBlockTimeExpired later reads back.
        /// </summary>
        private int SetRetryCountForCmd()
        {
            // The counter is keyed by App.hostMacID, so each host keeps its own attempt history in
            // the CmdUtility_Settings section.
            IniFile iniFile = new IniFile("RPCSettings.ini");
            string strTemp = iniFile.Read(App.hostMacID + "RetryCount", "CmdUtility_Settings");
            int iRetryCount;
            // A missing or non-numeric stored value restarts counting from zero rather than
            // failing.
            if (string.IsNullOrEmpty(strTemp) || !int.TryParse(strTemp, out iRetryCount)) iRetryCount = 0;
            // With Windows authentication the file-transfer counter (stored in a section named by
            // the MAC ID) is merged in, so failures from either path add up toward the same
            // lockout.
            if (iniFile.Read(App.hostMacID + "IsWinAuth", "CmdUtility_Settings").ToLower() == "true")
            {
                string FtstrCnt = iniFile.Read("FTRetryCount", App.hostMacID);
                int iFTRetryCount;
                if (string.IsNullOrEmpty(FtstrCnt) || !int.TryParse(FtstrCnt, out iFTRetryCount)) iFTRetryCount = 0;
                iRetryCount = Math.Max(iRetryCount, iFTRetryCount);
            }
            // The increment happens after the merge, so a stored 2 and an FT count of 4 yield 5.
            iRetryCount++;
            RPCFTLog.WriteLogFile(string.Format("Retry count = {0}", iRetryCount));
            // Lockouts start at counts 3, 6, 9 and so on; other counts only save the new number.
            if (iRetryCount % 3 == 0 && iRetryCount > 0)
            {
                // Doubles the lockout with every third failure: count 3 gives 2^1*60 = 120
                // seconds, 6 gives 2^2*60 = 240, and 9 gives 480.
                int iTimeOut = (int)Math.Pow(2, (iRetryCount / 3)) * 60;
                iniFile.Write(App.hostMacID + "RetryCount", iRetryCount.ToString(), "CmdUtility_Settings");
                iniFile.Write(App.hostMacID + "BlockTime", iTimeOut.ToString(), "CmdUtility_Settings");
                // StartTime is written as local time in the compact yyyyMMddHHmmss format;
                // IsCmdBlockTimeExpired parses this same format to find the end of the block.
                iniFile.Write(App.hostMacID + "StartTime", DateTime.Now.ToString("yyyyMMddHHmmss"), "CmdUtility_Settings");
                RPCFTLog.WriteLogFile(string.Format("Retry count = {0} Time = {1}", iRetryCount, DateTime.Now.ToString("yyyyMMddHHmmss")));
            }
            else
            {
                iniFile.Write(App.hostMacID + "RetryCount", iRetryCount.ToString(), "CmdUtility_Settings");
            }
            return iRetryCount;
        }

        /// <summary>
        /// Builds the "too many attempts" text from the time left in the current lockout, rounded
        /// into minutes where possible.
        /// </summary>
        public string GetRetryMessageCMD()
        {
            int iTimeRemaining = 0;
            // Only the remaining-seconds output matters here; if the block has expired or nothing
            // is stored, iTimeRemaining stays 0 and the seconds branch reports 0.
            IsCmdBlockTimeExpired(ref iTimeRemaining);
            string message;
            if (iTimeRemaining >= 120)
            {
                // Integer division truncates, so 150 seconds left shows as 2 minutes.
                int minutes = iTimeRemaining / 60;
                message = string.Format("{0} {1} {2}.", Properties.strings.Text_TooManyAttempts_FT, minutes, Properties.strings.Text_Minutes);
            }
            else if (iTimeRemaining >= 60)
            {
                // Between 60 and 119 seconds the singular minute text is used with no number.
                message = Properties.strings.Text_TooManyAttempts_FT + " " + Properties.strings.Text_Minute + ".";
            }
            else
            {
                message = string.Format("{0} {1} {2}.", Properties.strings.Text_TooManyAttempts_FT, iTimeRemaining, Properties.strings.String_Seconds);
            }
            return message;
        }

        /// <summary>
        /// Returns true when no lockout applies, and otherwise false with iTimeRemaining set to the
        /// whole seconds still to wait.
        /// </summary>
        private bool IsCmdBlockTimeExpired(ref int iTimeRemaining)
        {
            const string FMT = "yyyyMMddHHmmss";
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string iBlockTimeRemaining = iniFile.Read(App.hostMacID + "BlockTime", "CmdUtility_Settings");
                string strStartTime = iniFile.Read(App.hostMacID + "StartTime", "CmdUtility_Settings");
                iTimeRemaining = 0;
                // An empty or zero BlockTime, or no StartTime, counts as no lockout.
                if (string.IsNullOrEmpty(iBlockTimeRemaining) || iBlockTimeRemaining == "0" || string.IsNullOrEmpty(strStartTime))
                {
                    return true;
                }
                int BlockTime;
                if (!int.TryParse(iBlockTimeRemaining, out BlockTime) || BlockTime <= 0)
                {
                    return true;
                }

                DateTime startTime;
                // The stored start is parsed as UTC, and the end of the block is that start plus
                // BlockTime seconds.
                if (!DateTime.TryParseExact(strStartTime, FMT, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out startTime))
                {
                    return true;
                }

                DateTime endTime = startTime.AddSeconds(BlockTime);
                if (DateTime.Now >= endTime)
                {
                    return true;
                }
                else
                {
                    // Ceiling keeps a fraction of a second left from being shown as 0; for
                    // example, 59.2 seconds remaining becomes 60.
                    iTimeRemaining = (int)Math.Ceiling((endTime - DateTime.Now).TotalSeconds);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any read or parse error is treated as an expired block, so an error here never
                // locks the user out.
                RPCFTLog.WriteLogFile("CoreViewer Pipe Message : E @ IsBlockExpired : " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// The one-second pause comes before reconnection starts; the reconnect is tagged
        /// "Authentication" so the new attempt asks for admin credentials again.
        /// </summary>
        public void InitiateReconnectionAuthFailure()
        {
            Thread.Sleep(1000);
            InitiateReconnection("Authentication", 0, "Retry with new admin credentials");
        }

        /// <summary>
        /// Runs on a worker thread until webSock becomes null. It starts the console writer thread,
        /// then reads one message type byte at a time and handles each message while holding
        /// App.objLock.
        /// </summary>
        private void ReceiveDataFromWebSocketHostForCommandLineViewer()
        {
            RPCFTLog.WriteLogFile("WEBSOCK: Receive Data: Start");
            try
            {
                // Only one writer thread should consume responseQue, so any earlier writer is
                // stopped before a new one starts.
                if (WriteOutputThread != null && WriteOutputThread.IsAlive) WriteOutputThread.Abort();
                bRunWriteOutputThread = true;
                WriteOutputThread = new Thread(new ThreadStart(WriteOutputToConsole));
                if (WriteOutputThread != null)
                {
                    WriteOutputThread.Start();
                }
                // A fresh queue per receive session drops any output left over from an earlier
                // connection.
                responseQue = new ConcurrentQueue<string>();
                while (webSock != null)
                {
                    if (webSock.isConnected)
                    {
                        RPCFTLog.WriteLogFile("WEBSOCK: Ready to Receive Data");
                        byte[] bMsgType = new byte[1];
                        // Blocks until the host sends the next message type byte; every case below
                        // reads the rest of its own message from the same stream.
                        SocketCommunication.GetInstance.Receive(ref bMsgType, 1, -1, 0);
                        RPCFTLog.WriteLogFile("message type from server : " + bMsgType[0]);
                        lock (App.objLock)
                        {
                            switch (bMsgType[0])
                            {
                                case 113: // JALVERA_CMD_OUTPUT : host sending output to view.
                                    {
                                        byte[] bCmdOutputlen = new byte[4];
                                        SocketCommunication.GetInstance.Receive(ref bCmdOutputlen, 4, 0, 0);
                                        // The length prefix is read in machine byte order with
                                        // BitConverter, matching how TerminalSendThreadLoop writes
                                        // lengths.
                                        int responseLenCmdViewer = BitConverter.ToInt32(bCmdOutputlen, 0);
                                        RPCFTLog.WriteLogFile("ResponseLen output = " + responseLenCmdViewer.ToString());
                                        // A negative length cannot size a buffer, so the message
                                        // is logged and skipped.
                                        if (responseLenCmdViewer < 0)
                                        {
                                            RPCFTLog.WriteLogFile("Implausible output length " + responseLenCmdViewer + ", ignoring");
                                            break;
                                        }
                                        byte[] bCmdOutput = new byte[responseLenCmdViewer];
                                        SocketCommunication.GetInstance.Receive(ref bCmdOutput, responseLenCmdViewer, 0, 0);

                                        if (bIsModernTerminalActive)
                                        {
                                            // Base64 contains only letters, digits, '+', '/' and
                                            // '=', so the payload can sit inside the single-quoted
                                            // JavaScript string below without escaping, and raw
                                            // bytes reach xterm.js unchanged for it to decode.
                                            string base64Payload = Convert.ToBase64String(bCmdOutput);
                                            // Modern terminal path: forward raw bytes to xterm.js.
                                            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                                            {
                                                // The check is repeated inside the UI callback
                                                // because the terminal may have switched to legacy
                                                // mode or been torn down between queuing and
                                                // running.
                                                if (bIsModernTerminalActive && TerminalWebView != null && TerminalWebView.IsInitialized)
                                                {
                                                    try
                                                    {
                                                        TerminalWebView.CoreWebView2?.ExecuteScriptAsync($"writeToTerminal('{base64Payload}');");
                                                    }
                                                    catch (ObjectDisposedException) { /* Window closing — safe to ignore */ }
                                                }
                                            }));
                                        }
                                        else
                                        {
                                            // The legacy console gets decoded UTF-8 text instead
                                            // of raw bytes.
                                            string strOutput = Encoding.UTF8.GetString(bCmdOutput, 0, responseLenCmdViewer);
                                            // Text is queued only while the writer thread runs;
                                            // the semaphore is released once per queued string so
                                            // each wake-up of the writer has one item to take.
                                            if (WriteOutputThread != null && WriteOutputThread.IsAlive)
                                            {
                                                responseQue.Enqueue(strOutput);
                                                semaphore.Release(1);
                                            }
                                        }
                                    }
                                    break;
                                // Resize acknowledgement: a 4-byte length followed by the decimal
                                // sequence number that SendTerminalResize put in its request.
                                case 117: // JALVERA_CMD_RESIZE_ACK : host confirms it reflowed to the requested grid.
                                    {
                                        byte[] bAckLen = new byte[4];
                                        SocketCommunication.GetInstance.Receive(ref bAckLen, 4, 0, 0);
                                        if (bAckLen == null || bAckLen.Length < 4)
                                        {
                                            RPCFTLog.WriteLogFile("Short resize ack length frame, ignoring");
                                            break;
                                        }
                                        int ackLen = BitConverter.ToInt32(bAckLen, 0);
                                        // Allows only 1 to 64 bytes, which is plenty for a decimal
                                        // integer and stops a corrupt length from causing a large
                                        // read.
                                        if (ackLen <= 0 || ackLen > 64)
                                        {
                                            RPCFTLog.WriteLogFile("Implausible resize ack length " + ackLen + ", ignoring");
                                            break;
                                        }
                                        byte[] bAckSeq = new byte[ackLen];
                                        SocketCommunication.GetInstance.Receive(ref bAckSeq, ackLen, 0, 0);
                                        if (bAckSeq == null || bAckSeq.Length == 0)
                                        {
                                            RPCFTLog.WriteLogFile("Empty resize ack payload, ignoring");
                                            break;
                                        }
                                        // Trim allows whitespace around the number; a parsed
                                        // sequence is passed to the page through
                                        // ApplyTerminalResizeAck.
                                        if (int.TryParse(Encoding.UTF8.GetString(bAckSeq, 0, bAckSeq.Length).Trim(), out int ackSeq))
                                        {
                                            RPCFTLog.WriteLogFile("Terminal resize acknowledged by host (seq " + ackSeq + ")");
                                            ApplyTerminalResizeAck(ackSeq);
                                        }
                                        else
                                        {
                                            RPCFTLog.WriteLogFile("Malformed resize ack from host, ignoring");
                                        }
                                    }
                                    break;
                                case 114: // JALVERA_CMD_SESSION_ENDED : cmd exit command is executed, session ended
                                    // bCmdForExit marks this as an intended end, so the
                                    // SocketException handler will not start a reconnection;
                                    // setting webSock to null also ends the receive loop after
                                    // this message.
                                    bCmdForExit = true;
                                    webSock.CloseConnection();
                                    webSock = null;
                                    Thread.Sleep(100);
                                    UpdateCMDUIOnConnectionLost(Properties.strings.Text_SessionEnded);
                                    UpdateSessionEndTime(false);
                                    // Only a session-ended message shuts down the whole
                                    // application, and Invoke waits until the shutdown call has
                                    // run on the UI thread.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        Application.Current.Shutdown();
                                    });
                                    break;
                                // The disconnect, access-denied and data-completed messages below
                                // close and clean up the same way as session end but leave the
                                // application running.
                                case 115: // JALVERA_CMD_SCREEN_DISCONNECTED : CMD viewer close confirm call so cleanup to be done
                                    bCmdForExit = true;
                                    webSock.CloseConnection();
                                    webSock = null;
                                    Thread.Sleep(1000);
                                    UpdateCMDUIOnConnectionLost(Properties.strings.Text_SessionEnded);
                                    UpdateSessionEndTime(false);
                                    break;
                                case 47: // ScreenAccessDenied = '/',
                                    bCmdForExit = true;
                                    webSock.CloseConnection();
                                    webSock = null;
                                    Thread.Sleep(1000);
                                    UpdateCMDUIOnConnectionLost(Properties.strings.Text_SessionEnded);
                                    UpdateSessionEndTime(false);
                                    break;
                                case 44: // JALVERA_CMD_DATA_COMPLETED
                                    bCmdForExit = true;
                                    webSock.CloseConnection();
                                    webSock = null;
                                    Thread.Sleep(1000);
                                    UpdateCMDUIOnConnectionLost(Properties.strings.Text_SessionEnded);
                                    UpdateSessionEndTime(false);
                                    break;

                                case 171: // JALVERA_ACK_RPCBIN_CONNECTED

                                    // This type carries no payload; it only sets the shared
                                    // App.bDummyThreadResponse flag.
                                    App.bDummyThreadResponse = true;
                                    break;

                                case 105: // JALVERA_CMD_PROMPT : host sending output to view.
                                    {

                                        // The prompt is built locally from the host description
                                        // and goes into the console queue like ordinary output.
                                        string promptStr = "\r\n" + App.hostdesc + " $ ";

                                        if (WriteOutputThread != null && WriteOutputThread.IsAlive)
                                        {
                                            responseQue.Enqueue(promptStr);
                                            semaphore.Release(1);
                                        }
                                    }
                                    break;

                                case 106: // JALVERA_CMD_MACFDACMDPERMISSIONFAILED : MAC FDA Permission validation failed.
                                    {

                                        // The message box is shown on the UI thread, and this
                                        // receive thread waits until the Invoke returns.
                                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                                        {
                                            CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_MacFDAPremissionFailed, 1, Properties.strings.CalvaBexHeader);
                                        }));

                                    }
                                    break;
                                default:
                                    RPCFTLog.WriteLogFile("Unknown message type from server : " + bMsgType[0]);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (System.Net.Sockets.SocketException sockEx)
            {
                RPCFTLog.WriteLogFile("E @ ReceiveDataFromWebSocketHostForCommandLineViewer: " + sockEx.ToString());
                // A socket failure after an intended exit is only logged; any other failure
                // updates the UI and starts a reconnection carrying the exception text.
                if (!bCmdForExit)
                {
                    UpdateCMDUIOnDisconnection();
                    InitiateReconnection("ReceiveDataFromWebSocketHostForCommandLineViewer", 0, sockEx.ToString());
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged only, and the receive loop ends without
                // reconnecting.
                RPCFTLog.WriteLogFile(string.Format("WEBSOCK: Error receiving data: {0}", ex));
            }
        }


        /// <summary>
        /// Fills App.hostOSUser, App.hostOSPass and App.EnteredUserName from saved sources or from
        /// the admin-credential dialog; exit comes back true only when the user cancels the dialog.
        /// </summary>
        public void EnterAdminCreds(string HostDesc, string error, ref bool exit)
        {
            IniFile iniFile = new IniFile("RPCSettings.ini");
            exit = false;
            bool bFoundWinAccount = false;
            string winUser = string.Empty;
            string winPass = string.Empty;
            string KeyPass = string.Empty;
            string EnteredUserName = string.Empty;
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                // For the remote desktop product, host entries are looked up by MAC ID instead of
                // the description passed in.
                HostDesc = App.hostMacID;
            }
            bool bAlways = false;
            AdminCredAuthentication credDialog = new AdminCredAuthentication();  //Showing the User interface to get User and Admin Credentials..
            Dictionary<string, string> dict_value;
            // A "1" stored for this host checks the save-credentials box, and any other stored
            // value unchecks it; a host with no entry defaults to checked.
            ReadHostDescRMXML(out dict_value);
            string valueStr = string.Empty;
            if (dict_value.Count > 0)
            {
                dict_value.TryGetValue(HostDesc, out valueStr);
                if (!string.IsNullOrEmpty(valueStr))
                {
                    if (valueStr == "1")
                    {
                        credDialog.SaveCredentials_CheckBox.IsChecked = true;
                    }
                    else
                    {
                        credDialog.SaveCredentials_CheckBox.IsChecked = false;
                    }
                }
                else
                {
                    credDialog.SaveCredentials_CheckBox.IsChecked = true;
                }
            }

            // 8.10.5.46(FT) : Host Description given in RemoteAndFileTransferAdmin.xml  should be the highest priority
            bFoundWinAccount = ReadCmdHostDescFromXml(out winUser, out winPass, out KeyPass, out EnteredUserName);
            if (bFoundWinAccount)
            {
                if (!string.IsNullOrEmpty(KeyPass))
                    App.hostOSUser = KeyPass + "\\" + winUser;
                else
                    App.hostOSUser = winUser;
                App.hostOSPass = winPass;
                App.EnteredUserName = EnteredUserName;
            }
            string ReadHostDescCmdViewer = iniFile.Read(App.hostdesc + "ReadXML", "CmdUtility_Settings");
            RPCFTLog.WriteLogFile("Read admin creds from HostDesc = " + ReadHostDescCmdViewer);
            // The second XML source is consulted only when the first found nothing and the
            // per-host ReadXML flag in the ini file is "1".
            if (!bFoundWinAccount && ReadHostDescCmdViewer == "1")
            {
                bFoundWinAccount = ReadHostDescriptionsXML(HostDesc);
            }

            // Saved credentials are used without prompting only on a first attempt; once an error
            // is passed in, the dialog is shown so the user can correct them.
            if (bFoundWinAccount && string.IsNullOrEmpty(error))
            {
                return;
            }

            // A stored WinReme value overrides the checkbox state taken from the XML above;
            // Convert.ToBoolean accepts only "True" or "False" (any case) and throws for other
            // text.
            string strAlways = iniFile.Read(App.hostMacID + "WinReme", "CmdUtility_Settings");
            if (!string.IsNullOrEmpty(strAlways))
            {
                bAlways = Convert.ToBoolean(strAlways);
                credDialog.SaveCredentials_CheckBox.IsChecked = bAlways;
            }
            else
            {
                credDialog.SaveCredentials_CheckBox.IsChecked = true;
            }

            if (this == null)
            {
                credDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // Both branches dim this window and block its input while the dialog is open; a
                // minimized owner cannot be centered on, so the dialog is centered on the screen
                // instead.
                if (this.WindowState == WindowState.Minimized)
                {
                    credDialog.Owner = this as Window;
                    credDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.Opacity = 0.7;
                    this.IsHitTestVisible = false;
                }
                else
                {
                    credDialog.Owner = this as Window;
                    credDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.7;
                    this.IsHitTestVisible = false;
                }
            }

            credDialog.ShowInTaskbar = false;
            // On a retry the fields are cleared and the error text is shown in red in the dialog
            // header.
            if (!string.IsNullOrEmpty(error))
            {
                credDialog.WAUsernameTB.Text = "";
                credDialog.WAPasswordTB.Password = "";
                credDialog.WAHeader.Text = error;
                credDialog.WAHeader.Foreground = new SolidColorBrush(Colors.Red);
                credDialog.bError = true; // 8.10.5.36: new admin user credentials (password) validation
            }
            if (credDialog.ShowDialog() == true)
            {
                App.hostOSUser = credDialog.NewWinUser;
                App.hostOSPass = credDialog.NewWinPass;
                App.EnteredUserName = credDialog.strEnteredUserName; // 7.1.37.0: Friendly name credentials
                bAlways = credDialog.bAlways;
                this.Opacity = 1;
                // The remember choice is saved per MAC ID and preselects the checkbox next time.
                iniFile.Write(App.hostMacID + "WinReme", bAlways.ToString(), "CmdUtility_Settings");
            }
            else
            {
                exit = true;
            }
            // Opacity and hit testing are restored on both the OK and cancel paths.
            if (this != null)
            {
                this.Opacity = 1;
                this.IsHitTestVisible = true;
            }
        }

        // v8.9.7: Start the background thread that sends queued terminal input, so sends never happen on the WebView2 UI thread.
        private void EnsureTerminalSendThreadStarted()
        {
            // Does nothing while a send thread is running, so every enqueue can call it safely.
            if (_terminalSendThread != null && _terminalSendThread.IsAlive) return;
            _runTerminalSendThread = true;
            // A background thread does not keep the process alive when the windows close.
            _terminalSendThread = new Thread(TerminalSendThreadLoop) { IsBackground = true };
            _terminalSendThread.Start();
        }

        /// <summary>
        /// Each semaphore wake-up drains the whole queue, so a later wake-up can find it empty and
        /// simply waits again.
        /// </summary>
        private void TerminalSendThreadLoop()
        {
            while (_runTerminalSendThread)
            {
                try
                {
                    _terminalSendSignal.Wait();
                    while (_terminalSendQueue.TryDequeue(out TerminalSendItem it))
                    {
                        // Writes each item as one type byte, a 4-byte length in machine byte
                        // order, and the payload, the same layout the receive loop reads.
                        SocketCommunication.GetInstance.Send(new byte[] { it.MsgType }, 1, 0);
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(it.Payload.Length), 4, 0);
                        SocketCommunication.GetInstance.Send(it.Payload, it.Payload.Length, 0);
                        if (it.MsgType == 116)
                            RPCFTLog.WriteLogFile("Sent " + 116 + " (JALVERA_CMD_RESIZE) to host, payload : " + Encoding.UTF8.GetString(it.Payload) + ", host OS type : " + RPC_FT_H_OSTYPE + ", hostOsType : " + App.hostOsType);
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged and the loop continues; items still queued after a
                    // failed send are sent on the next signal.
                    RPCFTLog.WriteLogFile("E @ TerminalSendThreadLoop : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Called from the UI thread; the socket send happens on the send thread.
        /// </summary>
        private void EnqueueTerminalSend(byte msgType, byte[] payload)
        {
            EnsureTerminalSendThreadStarted();
            // The item is queued before the semaphore is released, so the woken thread finds it.
            _terminalSendQueue.Enqueue(new TerminalSendItem { MsgType = msgType, Payload = payload });
            _terminalSendSignal.Release();
        }


        /// <summary>
        /// Raises PropertyChanged for bindings that use this window as their DataContext;
        /// exceptions thrown by subscribers are logged rather than passed back to the caller.
        /// </summary>
        protected virtual void OnPropertyChanged(string strPropertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
                }
                RPCFTLog.WriteLogFile("Property changed called " + strPropertyName);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ OnPropertyChanged " + ex.ToString());
            }
        }

        private void UpdateCommandlineUIEventsOnStart()
        {
            // Builds the command-line UI only when the viewer runs in command-line mode.
            if (App.ViewerModule == ModuleType.CommandLine)
            {
                InitializeComponent();
                // Set the window source of binding to itself-needed for overloaded dependency properties.
                this.DataContext = this;
                // Subscribe to the ContextMenu opening event. 
                // Here you can check if your textbox object has any text to determine if the Copy option is enabled.
                InputCommandTextBox.ContextMenuOpening += new ContextMenuEventHandler(ContextMenu_Opening);
                
                // The connecting message goes into the console text, which
                // InitializeModernTerminal later copies into xterm.js as early history.
                LogSystemMessage("[" + DateTime.Now.ToString("HH:mm") + "]: " + Properties.strings.Text_Establishing + "\r\n");
                // Subscribe to visibility changes to push connecting state to terminal
                CmdConnectingGrid.IsVisibleChanged += (s, e) => PushConnectingState();
                // This async void call returns at its first await, so the terminal finishes
                // loading later, in NavigationCompleted.
                InitializeModernTerminal();
            }
        }

        /// <summary>
        /// Sets up WebView2 with its own profile folder and loads the terminal page; the
        /// NavigationCompleted handler then decides between the modern and legacy terminals. Any
        /// failure here falls back to the legacy console.
        /// </summary>
        public async void InitializeModernTerminal()
        {
            try
            {
                // Ensure WebView2 environment initializes correctly
                string userDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObbeZa_WebView2");
                // A fixed folder under LocalApplicationData holds the WebView2 user data for this
                // viewer.
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
                await TerminalWebView.EnsureCoreWebView2Async(env);

                // Setting a dark default background avoids a white flash before the page paints.
                TerminalWebView.DefaultBackgroundColor = System.Drawing.Color.FromArgb(12, 12, 12);
                TerminalWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                TerminalWebView.NavigationCompleted += (sender, args) =>
                {
                    // If Main already took the legacy path, don't bring the terminal back. This handler must check BEFORE touching any WebView2 API.
                    if (bLegacyTerminalSelected)
                    {
                        RPCFTLog.WriteLogFile("Viewer: legacy terminal already active, keeping modern terminal hidden.");
                        bIsModernTerminalActive = false;
                        TerminalWebView.Visibility = System.Windows.Visibility.Collapsed;
                        TerminalStyleCMDGrid.Visibility = System.Windows.Visibility.Collapsed;
                        return;
                    }

                    // Version gate: a synced host that doesn't support the modern terminal goes to the legacy terminal.
                    if (App.m_iFTHostVersion > 0 && !VersionCheckForModernTerminal())
                    {
                        RPCFTLog.WriteLogFile("Viewer: host is legacy, activating legacy terminal from NavigationCompleted. hostOsType=" + App.hostOsType + ", hostVersion(m_iFTHostVersion)=" + App.m_iFTHostVersion + ", viewerOSVersion(ftViewerOSVersion)=" + App.ftViewerOSVersion + ", ftViewerVersion=" + 23);
                        InitializeLegacyTerminal();
                        return;
                    }

                    // Read console text from UI thread (DependencyObject access).
                    string earlyHistory = string.Empty;
                    this.Dispatcher.Invoke(() =>
                    {
                        earlyHistory = richTextBoxConsole.Text;
                    });

                    if (!string.IsNullOrEmpty(earlyHistory))
                    {
                        // Line endings are first collapsed to LF and then expanded to CRLF, so
                        // "a\nb\r\nc" becomes "a\r\nb\r\nc"; a terminal needs the CR to return to
                        // column 0. The ANSI codes show the history in bright white and then reset
                        // the color.
                        earlyHistory = "\x1b[97m" + earlyHistory.Replace("\r\n", "\n").Replace("\n", "\r\n") + "\x1b[0m";
                        string base64History = Convert.ToBase64String(Encoding.UTF8.GetBytes(earlyHistory));
                        TerminalWebView.CoreWebView2.ExecuteScriptAsync($"writeToTerminal('{base64History}');");
                    }

                    // THEN switch visibility
                    bIsModernTerminalActive = true;
                    CMDGrid.Visibility = System.Windows.Visibility.Collapsed;
                    TerminalStyleCMDGrid.Visibility = System.Windows.Visibility.Visible;
                    TerminalWebView.Visibility = System.Windows.Visibility.Visible;
                    TerminalWebView.Focus();

                    // Push initial connecting state to terminal overlay
                    PushConnectingState();
                    // The resize mode is pushed only when connected and the host version is known,
                    // because it depends on the version check.
                    if (bConnected && App.m_iFTHostVersion > 0)
                        PushTerminalResizeMode();
                };
                // Removing the handler before adding it keeps a repeated initialization from
                // subscribing twice.
                TerminalWebView.CoreWebView2.WebMessageReceived -= TerminalWebView_WebMessageReceived;
                TerminalWebView.CoreWebView2.WebMessageReceived += TerminalWebView_WebMessageReceived;
                TerminalWebView.CoreWebView2.NavigateToString(TerminalHtmlTemplate.GetHtml());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Failed to load WebView2: " + ex.Message);
                InitializeLegacyTerminal();
            }
        }

        /// <summary>
        /// Switches to the legacy console on the UI thread. The bLegacyTerminalSelected flag makes
        /// any later NavigationCompleted keep the modern terminal hidden.
        /// </summary>
        public void InitializeLegacyTerminal()
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    RPCFTLog.WriteLogFile("Viewer: Host is legacy. Falling back to old UI.");
                    bIsModernTerminalActive = false;
                    bLegacyTerminalSelected = true;
                    // 1. Restore old window chrome colors.
                    this.SetResourceReference(Control.BackgroundProperty, "FTGridBackground");
                    // Remove the forced dark override from this viewer's own resources
                    // so the command UI uses the ThemeListener-selected dictionary.
                    var viewerDarkOverride = CommandLineGrid.Resources.MergedDictionaries
                        .FirstOrDefault(d => d.Source != null &&
                                             d.Source.OriginalString.Contains("CommandLineForcedDark.xaml"));
                    if (viewerDarkOverride != null)
                    {
                        CommandLineGrid.Resources.MergedDictionaries.Remove(viewerDarkOverride);
                    }

                    // Legacy fallback hides WebView2, so keep CommandLineGrid background on the active theme.
                    ThemeListener.GetInstance.ApplyThemeFromIni();

                    // 2. Hide terminal, show legacy console.
                    this.TerminalStyleCMDGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.TerminalWebView.Visibility = System.Windows.Visibility.Collapsed;
                    this.CMDGrid.Visibility = System.Windows.Visibility.Visible;
                    this.btnSave.Visibility = this.btnSession.Visibility = System.Windows.Visibility.Visible;

                    // 3. Restore legacy connecting panel resources.
                    this.CmdConnectingGrid.SetResourceReference(Panel.BackgroundProperty, "CmdConnectingGridBG");
                    this.CmdConnectingText.SetResourceReference(TextBlock.ForegroundProperty, "ProgressFG");

                    // Restore old title bar height for legacy fallback.
                    CommandLineTitleRow.Height = new GridLength(50);
                    TitlePanel.Height = 50;

                    // Legacy host/logo visible
                    FileTransferLogo.Visibility = System.Windows.Visibility.Visible;
                    HostName.Visibility = System.Windows.Visibility.Visible;

                    // Restore old window title on legacy fallback.
                    this.Title = "Command Viewer";

                    // 4. Enable output capture for the legacy console.
                    this.InitializeUpdateTimer();
                    // The background worker is created and wired only once, even if the fallback
                    // runs more than once.
                    if (retainLinesWorker == null)
                    {
                        retainLinesWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                        retainLinesWorker.DoWork += new DoWorkEventHandler(RetainLinesWorker_DoWork);
                        retainLinesWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RetainLinesWorker_RunWorkerCompleted);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ FallbackToLegacyTerminal: " + ex.Message);
                }
            });
        }

        // Forwards keystrokes and pastes from xterm.js to the host as 101 messages.
        private void TerminalWebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                string keyChar = null;
                try { keyChar = e.TryGetWebMessageAsString(); }
                catch { keyChar = null; }

                if (keyChar == null)
                {
                    HandleTerminalControlMessage(e.WebMessageAsJson);
                    return;
                }

                if (string.IsNullOrEmpty(keyChar)) return;

                // The page sends this marker for a paste, and the clipboard text is sent in its
                // place; nothing is sent if the clipboard has no text.
                if (keyChar == "__JALVERA_PASTE__")
                {
                    if (System.Windows.Clipboard.ContainsText())
                    {
                        keyChar = System.Windows.Clipboard.GetText();
                    }
                    else return;
                }

                byte[] data = System.Text.Encoding.UTF8.GetBytes(keyChar);
                // Queue the send instead of calling SocketCommunication.Send() on
                // the WebView2 UI thread, where a blocking send would freeze the UI.
                EnqueueTerminalSend(101, data);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error sending xterm.js keystroke: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles JSON of the form {"t":"resize","cols":..,"rows":..,"seq":..}; other types are
        /// ignored, and a missing or non-numeric field throws and is only logged.
        /// </summary>
        private void HandleTerminalControlMessage(string json)
        {
            try
            {
                if (string.IsNullOrEmpty(json)) return;

                JObject msg = JObject.Parse(json);
                string type = (string)msg["t"];

                if (type == "resize")
                {
                    // Resize from xterm.js - cols/rows are the terminal
                    // dimensions measured by JS. Send to host so it can resize its terminal.
                    int cols = (int)msg["cols"];
                    int rows = (int)msg["rows"];
                    int seq = (int)msg["seq"];
                    SendTerminalResize(cols, rows, seq);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ HandleTerminalControlMessage : " + ex.Message);
            }
        }

        /// <summary>True when the host supports terminal resize.</summary>
        private bool IsDynamicTerminalResizeSupported => VersionCheckForModernTerminal();

        /// <summary>True when the host replies to JALVERA_CMD_RESIZE with JALVERA_CMD_RESIZE_ACK.</summary>
        private bool IsResizeAckExpectedFromHost => App.hostOsType == "1";

        /// <summary>
        /// Asks the host to reflow its terminal to the size measured by xterm.js, or tells the page
        /// to stay in fixed-grid mode when the host cannot resize.
        /// </summary>
        private void SendTerminalResize(int cols, int rows, int seq)
        {
            if (!IsDynamicTerminalResizeSupported)
            {
                // Host still legacy -> stay in static grid/font mode.
                RPCFTLog.WriteLogFile("Terminal resize ignored: host v" + App.m_iFTHostVersion + " osType " + App.hostOsType + " cannot resize WinPTY");
                // Re-sending the mode makes the page stop asking for resizes and scale its font
                // instead.
                PushTerminalResizeMode();
                return;
            }
            // Payload = "cols,rows,seq" — host reflows its terminal, acknowledges with 117.
            byte[] payload = Encoding.UTF8.GetBytes(cols + "," + rows + "," + seq);
            EnqueueTerminalSend(116, payload);
            RPCFTLog.WriteLogFile($"Terminal resize requested: {cols}x{rows} (seq {seq})");

            // Hosts that don't reply with RESIZE_ACK are acknowledged locally.
            if (!IsResizeAckExpectedFromHost)
            {
                RPCFTLog.WriteLogFile($"Terminal resize self-acknowledged for host OS type {RPC_FT_H_OSTYPE} (seq {seq})");
                ApplyTerminalResizeAck(seq);
            }
        }

        /// <summary>
        /// Can be called from the receive thread; Invoke runs the page call on the UI thread and
        /// waits, and script errors are swallowed.
        /// </summary>
        internal void ApplyTerminalResizeAck(int seq)
        {
            if (!bIsModernTerminalActive || TerminalWebView == null) return;
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    TerminalWebView.CoreWebView2?.ExecuteScriptAsync($"onResizeAck({seq});");
                }
                catch { }
            });
        }

        /// <summary>Tell xterm.js whether the host accepts resize (true = honor cols/rows; false = static grid + font scaling).</summary>
        internal void PushTerminalResizeMode()
        {
            // The support check is evaluated before Invoke, so only a plain bool is passed into
            // the UI callback.
            if (!bIsModernTerminalActive || TerminalWebView == null) return;
            bool dynamicResize = IsDynamicTerminalResizeSupported;
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    TerminalWebView.CoreWebView2?.ExecuteScriptAsync($"setResizeMode({(dynamicResize ? "true" : "false")});");
                    RPCFTLog.WriteLogFile("Terminal resize mode pushed: " + (dynamicResize ? "dynamic grid" : "fixed grid + font scaling"));
                }
                catch { }
            });
        }

        /// <summary>Pushes the connecting overlay state to xterm.js.</summary>
        private void PushConnectingState()
        {
            if (TerminalWebView?.CoreWebView2 == null) return;
            bool isConnecting = CmdConnectingGrid.Visibility == System.Windows.Visibility.Visible;
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    TerminalWebView.CoreWebView2?.ExecuteScriptAsync(
                        $"setConnectingState({(isConnecting ? "true" : "false")});");
                }
                catch { }
            });
        }

        // v8.9.7: Compute the DPI scale factor for the console visual
        private double GetDpiFactor()
        {
            // M11 of TransformToDevice is the horizontal device-pixel scale, for example 1.5 at
            // 144 DPI; 1.0 is returned while the console is not attached to a presentation source.
            var source = System.Windows.PresentationSource.FromVisual(richTextBoxConsole);
            return source?.CompositionTarget != null
                ? source.CompositionTarget.TransformToDevice.M11
                : 1.0;
        }

        // This method measures character width using FormattedText to find how many characters fit on one line, then sets that as the log buffer's maximum line width.
        private void UpdateWrapLength()
        {
            var typeface = new Typeface(
                richTextBoxConsole.FontFamily,
                richTextBoxConsole.FontStyle,
                richTextBoxConsole.FontWeight,
                FontStretches.Normal);

            var formattedText = new FormattedText(
                "A", //"A" is a typical character for monospace font - consider monospace for all cases.
                Thread.CurrentThread.CurrentCulture,
                richTextBoxConsole.FlowDirection,
                typeface,
                richTextBoxConsole.FontSize,
                richTextBoxConsole.Foreground);

            double charWidth = formattedText.WidthIncludingTrailingWhitespace;
            if (charWidth > 0)
            {
                // For an ActualWidth of 745 and a character width of 8, (745 - 25) / 8 gives 90
                // characters per line.
                int newWrapLen = (int)((richTextBoxConsole.ActualWidth - 25) / charWidth); //considering 25 as required width for scroll bar.
                // A console narrower than the 25-unit margin gives 0 or less, and the buffer's
                // previous width is kept.
                if (newWrapLen > 0)
                {
                    logBuffer.SetMaxWidth(newWrapLen);
                }
            }
        }

        private void RunOnUIDispatcher(Action action)
        {
            // On the UI thread the action runs inline; from another thread Invoke waits for it, at
            // Background priority, so it runs after input and rendering work.
            if (this.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this.Dispatcher.Invoke(action, DispatcherPriority.Background);
            }

        }

        private void RetainLinesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Errors thrown in RetainLinesWorker_DoWork reach this handler through e.Error and are
            // logged here.
            if (e.Error != null)
            {
                RPCFTLog.WriteLogFile("E @ RetainLinesWorker_RunWorkerCompleted " + e.Error?.ToString());
            }
            else if (e.Result is string)
            {
                RunOnUIDispatcher(() =>
                {
                    lock (lockObj)
                    {
                    }
                });
            }
        }


        /// <summary>
        /// Builds the full console text from logBuffer: the complete lines, a newline, then the
        /// unfinished last line.
        /// </summary>
        private void RetainLinesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }
            try
            {
                // bIsSynced is set inside the lock, so only the first run after the flag is
                // cleared produces a result; later runs leave e.Result null and the completion
                // handler skips them.
                if (!bIsSynced)
                {
                    lock (lockObj)
                    {
                        bIsSynced = true;
                        string strFinalLog = logBuffer.GetAllLines() + '\n' + logBuffer.GetPartialLine();
                        e.Result = strFinalLog;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RetainLast500Lines " + ex.ToString());
            }
        }
    }
}
