/*
 * Turns status codes and messages arriving over a pipe into visible states of the connect panel,
 * and forwards outgoing messages to another process or to the instant broker. UpdateConnectingMsg
 * matches string status IDs, and for a few codes text inside the message, to decide which error
 * text, buttons, progress ring and session box states to show. It also closes the whiteboard
 * toolbar and error popups for the host in Pipe_HostDesc. GetPipeDataMessageTo either stores a
 * message through ini and signals a machine-wide named event, or sends it over webSockForInstant.
 * Start_STA_Thread runs a delegate on a new STA thread and blocks until it ends. Shared state
 * includes isInstanceActive, strInstantID, ErrorTimer, msgbx and
 * ViewerWhiteboardToolbarThreadDict.
 */
using CommonUtils;
using RemotePCMessaging;
using RemotePCMessaging.Models.Ids;
using RemotePCMessaging.Models.Log;
using RemotePCMessaging.Models.Pipe;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Linq;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region ConnectingMessages_Pipe
        /// <summary>
        /// Works in two passes: a first chain handles 1002, then 1033 or 1032, and a second,
        /// independent chain handles the other codes. A single call can therefore hit both chains.
        /// Status "1002" runs the block at the top and the 1002 block further down, and a message
        /// containing "1033" with status "1021" runs both the 1033 and the 1021 blocks. The method
        /// touches WPF controls directly, so it has to run on the window's dispatcher thread.
        /// Otherwise the first control access throws and only the outer catch's log line happens.
        /// </summary>
        private void UpdateConnectingMsg(string strStatusID, string strMsg, string HostDesc)
        {
            try
            {
                // Any earlier error is hidden before each update; only the codes that set
                // ErrorText.Text make it visible again.
                ErrorText.Visibility = System.Windows.Visibility.Collapsed;
                ErrorText.Visibility = System.Windows.Visibility.Collapsed;

                // A null strMsg throws here and the outer catch logs it. Replacing the text
                // happens before the "1033"/"1032"/"1002" substring checks, so a message such as
                // "Connecting 1033" loses its code and only strStatusID can still match.
                if (strMsg.Contains("Retrying") || strMsg.Contains("Connecting"))
                {
                    strMsg = ObriTo.Properties.strings.String_ConnectingInProgress;
                }

                ConnectingMsg.Content = strMsg;
                // Marks the instant session as active and stores HostDesc as its ID; the second
                // 1002 block below then resets the rest of the panel.
                if (strStatusID.Equals("1002"))
                {
                    isInstanceActive = true;
                    strInstantID = HostDesc;
                    SessionIdBox.IsEnabled = true;
                }
                if (strStatusID.Equals("1033") || strMsg.Contains("1033"))
                {
                    // wait for remote user to respond
                    if (ObriTo.Properties.strings.String_WaitRemoteUser.Length > 65)
                    {
                        ConnectingMsg.Content = ObriTo.Properties.strings.String_WaitRemoteUser.Substring(0, 56) + "...";
                        ConnectingMsg.ToolTip = ObriTo.Properties.strings.String_WaitRemoteUser;
                    }
                    else
                    {
                        ConnectingMsg.Content = ObriTo.Properties.strings.String_WaitRemoteUser;
                    }

                    ViewerUnableToConnect.Text = string.Empty;
                    ViewerUnableToConnect.Visibility = System.Windows.Visibility.Collapsed;
                    RPCSuiteLog.WriteLogFile("Waiting for the remote user to respond to the connection request [1033]");
                }
                else if (strStatusID.Equals("1032") || strMsg.Contains("1032"))
                {
                    try
                    {
                        // Same shortening as for 1033, but the cut-off is more than 63 characters;
                        // the shown part is still 56 characters plus "...".
                        if (ObriTo.Properties.strings.String_RemoteUserRefusedConn1.Length > 63)
                        {
                            ConnectingMsg.Content = ObriTo.Properties.strings.String_RemoteUserRefusedConn1.Substring(0, 56) + "...";
                            ConnectingMsg.ToolTip = ObriTo.Properties.strings.String_RemoteUserRefusedConn1;
                        }
                        else
                        {
                            ConnectingMsg.Content = ObriTo.Properties.strings.String_RemoteUserRefusedConn1;
                        }

                        ProgessRing1.Visibility = System.Windows.Visibility.Collapsed;
                        CancelInstantSessionBtn.Visibility = System.Windows.Visibility.Collapsed;
                        ViewerUnableToConnect.Text = string.Empty; ViewerUnableToConnect.Visibility = System.Windows.Visibility.Collapsed;
                        // ErrorTimer is replaced by a new timer on every 1032. Ten seconds later
                        // its Tick runs CollapeErrorMsg, which has been attached to this new
                        // instance only.
                        ErrorTimer = new System.Windows.Threading.DispatcherTimer();
                        ErrorTimer.Interval = TimeSpan.FromSeconds(10);
                        // Focus or visibility failures are swallowed so that the timer is still
                        // started and the refusal is still logged.
                        try
                        {
                            SessionIdBox.Text = string.Empty;
                            SessionIdBox.Focus();
                            System.Windows.Input.Keyboard.Focus(SessionIdBox);
                            SessionIdBox.IsEnabled = true;
                            instantConnectClose.Visibility = System.Windows.Visibility.Visible;
                        }
                        catch (Exception) { }
                        ErrorTimer.Tick += CollapeErrorMsg;
                        ErrorTimer.Start();

                        RPCSuiteLog.WriteLogFile("Partner is denied the connection [1032]");
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1032 error message showing [" + ex.ToString());
                    }
                }

                // Starts the second chain. These checks run whatever the 1033/1032 branch above
                // did.
                if (strStatusID.Equals("1002") || strMsg.Contains("1002"))
                {
                    SessionIdBox.IsEnabled = true;
                    this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    instantConnectClose.Visibility = System.Windows.Visibility.Visible;

                    // Clears the text that was assigned to ConnectingMsg earlier in this call, so
                    // a successful 1002 shows no connecting message.
                    this.ConnectingMsg.Content = "";
                    CancelInstantSessionBtn.Visibility = System.Windows.Visibility.Collapsed;
                    ProgessRing1.Visibility = System.Windows.Visibility.Collapsed;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                    SessionIDEditText = "";
                }
                else if (strStatusID.Equals("1011"))
                {
                    this.ErrorText.Visibility = System.Windows.Visibility.Collapsed;
                    this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    instantConnectClose.Visibility = System.Windows.Visibility.Visible;

                    CancelInstantSessionBtn.Visibility = System.Windows.Visibility.Collapsed;
                    ProgessRing1.Visibility = System.Windows.Visibility.Collapsed;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1021"))
                {
                    ErrorText.Text = ObriTo.Properties.strings.String_TooManyFailedAttemptsMessage;
                    this.ErrorText.Visibility = System.Windows.Visibility.Visible;
                    this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    instantConnectClose.Visibility = System.Windows.Visibility.Visible;
                    this.ConnectingMsg.Content = "";
                    CancelInstantSessionBtn.Visibility = System.Windows.Visibility.Collapsed;
                    ProgessRing1.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                    ViewerUnableToConnect.Text = string.Empty; ViewerUnableToConnect.Visibility = System.Windows.Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1030"))
                {
                    try
                    {
                        string blockTime = string.Empty;
                        if (!string.IsNullOrEmpty(strMsg))
                        {
                            int intBlockTime = 0;
                            try
                            {
                                // Convert.ToInt32 throws on text such as "abc" or "99999999999"
                                // (overflow), and the catch then shows the message unchanged. An
                                // empty message skips parsing and shows the generic
                                // too-many-failed-attempts text.
                                intBlockTime = Convert.ToInt32(strMsg);
                                blockTime = BlockTime(intBlockTime, "");
                            }
                            catch (Exception) { blockTime = strMsg; }
                            ErrorText.Text = blockTime;
                        }
                        else { ErrorText.Text = ObriTo.Properties.strings.String_TooManyFailedAttemptsMessage; }

                        SessionIdBox.IsEnabled = true;
                        ErrorText.Visibility = System.Windows.Visibility.Visible;
                        this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                        instantConnectClose.Visibility = System.Windows.Visibility.Visible;
                        DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                        StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                        ViewerUnableToConnect.Text = string.Empty; ViewerUnableToConnect.Visibility = System.Windows.Visibility.Collapsed;
                        this.ConnectingMsg.Content = "";
                        ProgessRing1.Visibility = System.Windows.Visibility.Collapsed;
                        CancelInstantSessionBtn.Visibility = System.Windows.Visibility.Collapsed;
                        SessionIDEditText = "";
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1030 GetPipeData : [" + ex.ToString() + "]");
                    }
                }
                else if (strStatusID.Equals("1031"))
                {
                    try
                    {
                        ErrorText.Text = ObriTo.Properties.strings.String_RemoteConnectionError;
                        this.ErrorText.Visibility = System.Windows.Visibility.Visible;
                        SessionIdBox.IsEnabled = true;
                        this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                        instantConnectClose.Visibility = System.Windows.Visibility.Visible;
                        SessionIDEditText = "";
                        ViewerUnableToConnect.Text = string.Empty; ViewerUnableToConnect.Visibility = System.Windows.Visibility.Collapsed;
                        StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                        DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                        this.ConnectingMsg.Content = "";
                        ProgessRing1.Visibility = System.Windows.Visibility.Collapsed;
                        CancelInstantSessionBtn.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1031 GetPipeData : [" + ex.ToString() + "]");
                    }
                }
                else if (strStatusID.Equals("1014"))
                {
                    ErrorText.Text = strMsg;
                    this.ErrorText.Visibility = System.Windows.Visibility.Visible;
                    SessionIdBox.IsEnabled = true;
                    this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    instantConnectClose.Visibility = System.Windows.Visibility.Visible;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1015"))
                {
                    ErrorText.Text = ObriTo.Properties.strings.String_EnterValidKey;
                    this.ErrorText.Visibility = System.Windows.Visibility.Visible;
                    SessionIdBox.IsEnabled = true;
                    this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    instantConnectClose.Visibility = System.Windows.Visibility.Visible;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1016") || strStatusID.Equals("1017"))
                {
                    ErrorText.Text = ObriTo.Properties.strings.String_UnableToConnectTry;
                    this.ErrorText.Visibility = System.Windows.Visibility.Visible;

                    SessionIdBox.IsEnabled = true;
                    this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    instantConnectClose.Visibility = System.Windows.Visibility.Visible;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                    // DisableConnect is collapsed only when the session box is empty; with text
                    // present, SessionBtn is set visible again and DisableConnect keeps whatever
                    // visibility it had.
                    if (!string.IsNullOrEmpty(SessionIdBox.Text))
                    {
                        this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else if (strStatusID.Equals("1018"))
                {
                    SessionIdBox.IsEnabled = true;
                    this.SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    instantConnectClose.Visibility = System.Windows.Visibility.Visible;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                    SessionIDEditText = "";
                    ErrorText.Text = string.Empty;
                    WhiteBoardToolbar WhtBdToolbar;
                    try
                    {
                        // Dispatcher.Invoke runs the lookup synchronously on the UI thread. The
                        // toolbar window is closed there, and the dictionary entry is removed
                        // before Close. An entry stored with a null value is neither removed nor
                        // closed.
                        Dispatcher.Invoke(new Action(() => {
                        if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhtBdToolbar))
                        {
                            if (WhtBdToolbar != null)
                            {
                                ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                WhtBdToolbar.Close();
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Did not find ViewerWhiteboardToolbar");
                        }
                    }));
                    }
                    catch (Exception)
                    {
                    }
                    // Runs after the toolbar is handled, so any whiteboard error popup for the
                    // same host is also dismissed.
                    CloseWhiteBoardErrorPopup(Pipe_HostDesc);
                }
                else if (strStatusID.Equals("2025"))
                {
                    // 2025 closes the host's whiteboard toolbar and then shows the whiteboard
                    // error popup on its own thread.
                    try
                    {
                        Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
                        {
                            WhiteBoardToolbar WhtBdToolbar;
                            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhtBdToolbar))
                            {
                                if (WhtBdToolbar != null)
                                {
                                    ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                    WhtBdToolbar.Close();
                                }
                            }
                        });
                        // The popup thread is started and not joined, so this method returns while
                        // the popup is still open. STA apartment state is needed because the
                        // thread creates WPF UI.
                        Thread ErrorInWhiteboard = new Thread(new ThreadStart(() =>
                        {
                            ShowWhiteBoardErrorPopup(Pipe_HostDesc);
                        }));
                        ErrorInWhiteboard.SetApartmentState(ApartmentState.STA);
                        ErrorInWhiteboard.Start();

                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Status 2025 : Exception - " + ex.ToString());
                    }
                }
                else if (strStatusID.Equals("2027"))
                {
                    // 2027 dismisses the whiteboard error popup and, on the UI thread, closes
                    // msgbx when one is held.
                    try
                    {
                        CloseWhiteBoardErrorPopup(Pipe_HostDesc);
                        Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
                        {
                            if (msgbx != null)
                            {
                                msgbx.Close();
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Status 2027 : Exception - " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at update conn msg: " + ex.Message);
            }

        }
        #endregion

        #region GetPipeDataMessageTo
        /// <summary>
        /// Routes an outgoing message by statusID. "10" goes to another process through ini plus a
        /// named event, and "11" goes to the instant broker socket. Any other ID sends nothing, but
        /// the final log line is still written.
        /// </summary>
        public void GetPipeDataMessageTo(string statusID, string CoreviewerPipeMessage)
        {
            if (statusID == "10")
            {
                // The first argument is whatever ini.Read returns for
                // "Username"/"DesktopIconClick", followed by the message and the fixed "MessageTo
                // Broadcast".
                ini.Write(ini.Read("Username", "DesktopIconClick"), CoreviewerPipeMessage, "MessageTo Broadcast");

                RPCSuiteLog.WriteLogFile("GetPipeDataMessageTo : [" + CoreviewerPipeMessage + "]");
                try
                {
                    // Opens or creates the manual-reset event "Global\RPCMessageToHost" in the
                    // global namespace, so processes in other sessions can open it by name. Once
                    // set, it stays signalled until some process resets it. Creation or access
                    // failures are logged.
                    EventWaitHandle RPCMessageToHost = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCMessageToHost");

                    RPCMessageToHost.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile(" E @ GetPipeDataMessageTo [" + ex.ToString() + "]");
                }
            }
            else if (statusID == "11")
            {
                // When webSockForInstant is null, the message is dropped without a log entry; a
                // disconnected socket is at least logged.
                if (webSockForInstant != null)
                {
                    if (webSockForInstant.isConnected)
                    {
                        webSockForInstant.SendData(CoreviewerPipeMessage);
                        RPCSuiteLog.WriteLogFile("Instant Message to : - " + CoreviewerPipeMessage);
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Instant broker connection is closed");
                    }
                }
            }
            // Logged on every path, including unknown status IDs and the "11" path, even when
            // nothing was actually signalled.
            RPCSuiteLog.WriteLogFile("MessageTo sent event set");

        }
        #endregion

        #region Start_STA_Thread
        /// <summary>
        /// Runs whichMethod on a fresh single-threaded-apartment thread, which WPF and COM UI code
        /// require. Join blocks the caller until the delegate returns, so a call from the UI thread
        /// freezes it for that long. Exceptions thrown inside whichMethod are not caught here.
        /// </summary>
        protected void Start_STA_Thread(ThreadStart whichMethod)
        {
            Thread newThread = new Thread(whichMethod);
            newThread.SetApartmentState(ApartmentState.STA);
            newThread.Start();
            newThread.Join();
        }
        #endregion

    }
}
