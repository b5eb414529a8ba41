using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DialogResult = System.Windows.Forms.DialogResult;
using DragDrop = System.Windows.DragDrop;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TextBox = System.Windows.Controls.TextBox;
using ObriTo.Common;
using Point = System.Drawing.Point;
using System.IO.Compression;
using System.Reflection;
using ObriTo.Properties;
using System.Windows.Markup;
using System.Web;
using static ObriTo.Common.CommonUtilityFunctions;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Maps a status ID and message from the viewer to the connection panel state. Branches
        /// match on the ID, and some also match on digits inside the message, so a message holding
        /// "1033", "1032" or "1002" drives the UI even under another ID. Any exception is logged
        /// and swallowed, so the panel can be left half updated.
        /// </summary>
        private void UpdateConnectingMsg(string strStatusID, string strMsg, string HostDesc)
        {
            try
            {
                ErrorText.Visibility = System.Windows.Visibility.Collapsed;
                ErrorText.Visibility = System.Windows.Visibility.Collapsed;
                // Retry and connecting texts are replaced by one localized progress string. This
                // runs before the status checks below, so a later branch can still overwrite the
                // content.
                if (strMsg.Contains("Retrying") || strMsg.Contains("Connecting"))
                {
                    strMsg = Properties.strings.String_ConnectingInProgress;
                }
                ConnectingMsg.Content = strMsg;
                // For 1002, the HostDesc argument is kept as the instant session ID, and the
                // instance is marked active. The visual reset for 1002 happens further down.
                if (strStatusID.Equals("1002"))
                {
                    isInstanceActive = true;
                    strInstantID = HostDesc;
                    SessionIdBox.IsEnabled = true;
                }
                // The status chain is split in two. This first chain sets only the wait or refusal
                // text. The second chain starting at the 1002 check still runs afterwards for
                // every ID.
                if (strStatusID.Equals("1033") || strMsg.Contains("1033"))//CAN be used for connecting start message
                {
                    // A translation longer than 65 characters is cut to its first 56 plus "...",
                    // and the full text goes to the tooltip. For example, a 70-character string
                    // shows 56 characters and an ellipsis.
                    if (Properties.strings.String_WaitRemoteUser.Length > 65)
                    {
                        ConnectingMsg.Content = Properties.strings.String_WaitRemoteUser.Substring(0, 56) + "...";
                        ConnectingMsg.ToolTip = Properties.strings.String_WaitRemoteUser;
                    }
                    else
                    {
                        ConnectingMsg.Content = Properties.strings.String_WaitRemoteUser;
                    }
                    ViewerUnableToConnect.Text = string.Empty;
                    ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                    RPCSuiteLog.WriteLogFile("Waiting for the remote user to respond to the connection request [1033]");
                }
                else if (strStatusID.Equals("1032") || strMsg.Contains("1032"))
                {
                    try
                    {
                        // The threshold here is 63, not the 65 used above, but the cut is still at
                        // 56 characters.
                        if (Properties.strings.String_RemoteUserRefusedConn.Length > 63)
                        {
                            ConnectingMsg.Content = Properties.strings.String_RemoteUserRefusedConn.Substring(0, 56) + "...";
                            ConnectingMsg.ToolTip = Properties.strings.String_RemoteUserRefusedConn;
                        }
                        else
                        {
                            ConnectingMsg.Content = Properties.strings.String_RemoteUserRefusedConn;
                        }
                        ProgessRing1.Visibility = System.Windows.Visibility.Collapsed;
                        ProgessRing.Visibility = System.Windows.Visibility.Collapsed;
                        CancelInstantSessionBtn.Visibility = Visibility.Collapsed;
                        ViewerUnableToConnect.Text = string.Empty;
                        ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                        // A fresh timer is created on each 1032, and the CollapeErrorMsg handler
                        // runs after 10 seconds. Any earlier timer held in ErrorTimer is not
                        // stopped here.
                        ErrorTimer = new DispatcherTimer();
                        ErrorTimer.Interval = TimeSpan.FromSeconds(10);
                        ErrorTimer.Tick += CollapeErrorMsg;
                        ErrorTimer.Start();
                        SessionIdBox.IsEnabled = true;
                        RPCSuiteLog.WriteLogFile("Partner is denied the connection [1032]");
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1032 error message showing [" + ex.ToString());
                    }

                }

                // This test also matches when the message merely contains "1002", not just the ID.
                // It clears the entry fields and restores the session button.
                if (strStatusID.Equals("1002") || strMsg.Contains("1002"))//Connected
                {
                    ConnectingMsg.Content = string.Empty;
                    SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                    SessionIDEditText = "";
                    HostKeyForInstant.Password = "";
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                }
                else if (strStatusID.Equals("1011"))
                {
                    ErrorText.Visibility = System.Windows.Visibility.Collapsed;
                    SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1021"))
                {
                    ErrorText.Text = Properties.strings.String_TooManyFailedAttemptsMessage;
                    ErrorText.Visibility = System.Windows.Visibility.Visible;
                    SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                    ViewerUnableToConnect.Text = string.Empty;
                    ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                    DisableConnect.Visibility = Visibility.Collapsed;
                    ConnectingMsg.Content = string.Empty;
                }
                else if (strStatusID.Equals("1030"))//if too many failed attempts then this id comes from websocket
                {
                    try
                    {
                        string SpecificmsgToShow = string.Empty;
                        if (!string.IsNullOrEmpty(strMsg))
                        {
                            int tmFind = 0;
                            try
                            {
                                tmFind = Convert.ToInt32(strMsg);
                                SpecificmsgToShow = BlockTime(tmFind, "");
                            }
                            catch (Exception)
                            {
                                SpecificmsgToShow = strMsg;
                            }


                            ErrorText.Text = SpecificmsgToShow;
                        }
                        else
                        {
                            ErrorText.Text = Properties.strings.String_TooManyFailedAttemptsMessage;
                        }
                        SessionIdBox.IsEnabled = true;
                        ErrorText.Visibility = System.Windows.Visibility.Visible;
                        SessionBtn.Visibility = System.Windows.Visibility.Visible;
                        DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                        StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                        ViewerUnableToConnect.Text = string.Empty;
                        ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                        ConnectingMsg.Content = string.Empty;
                        // The host description is saved only when HostDesc is non-empty and the
                        // RememberKey setting is "1". The XML write runs on a new thread, so the
                        // UI does not wait for the file access.
                        if (!string.IsNullOrEmpty(HostDesc))
                        {
                            if (ini.Read("RememberKey", "Advanced Settings") == "1")
                            {
                                new Thread(() =>
                                {
                                    Common.CommonUtilityFunctions.AddToHostDescriptionXML(HostDesc, string.Empty, string.Empty, string.Empty);
                                }).Start();
                            }
                        }

                        SessionBtn.Visibility = System.Windows.Visibility.Visible;
                        StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                        DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                        SessionIDEditText = "";
                        HostKeyForInstant.Password = "";
                        SessionIDIntellisense.Visibility = Visibility.Collapsed;
                        SessionIdBox.IsEnabled = true;

                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1030 GetPipeData : [" + ex.ToString() + "]");
                    }


                }
                else if (strStatusID.Equals("1031"))//Unable to connect
                {
                    try
                    {
                        ErrorText.Text = Properties.strings.String_RemoteConnectionError;
                        ErrorText.Visibility = System.Windows.Visibility.Visible;
                        DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                        SessionBtn.Visibility = System.Windows.Visibility.Visible;
                        StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                        SessionIDEditText = "";
                        HostKeyForInstant.Password = "";
                        SessionIDIntellisense.Visibility = Visibility.Collapsed;
                        SessionIdBox.IsEnabled = true;
                        ViewerUnableToConnect.Text = string.Empty;
                        ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                        ConnectingMsg.Content = string.Empty;

                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ 1031 GetPipeData : [" + ex.ToString() + "]");
                    }
                }
                else if (strStatusID.Equals("1014"))
                {
                    // For 1014, the raw message is shown as the error text. The entry fields are
                    // not cleared in this case.
                    ErrorText.Text = strMsg;
                    ErrorText.Visibility = System.Windows.Visibility.Visible;
                    SessionIdBox.IsEnabled = true;
                    SessionBtn.Visibility = System.Windows.Visibility.Visible; ;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;

                }
                else if (strStatusID.Equals("1015"))
                {
                    ErrorText.Text = Properties.strings.String_EnterValidKey;
                    ErrorText.Visibility = System.Windows.Visibility.Visible;
                    SessionIdBox.IsEnabled = true;
                    SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1016") || strStatusID.Equals("1017"))
                {
                    ErrorText.Text = Properties.strings.String_UnableToConnectTry;
                    ErrorText.Visibility = System.Windows.Visibility.Visible;
                    SessionIdBox.IsEnabled = true;
                    SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                    SessionIDEditText = "";
                    HostKeyForInstant.Password = "";
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (strStatusID.Equals("1018"))
                {
                    SessionBtn.Visibility = System.Windows.Visibility.Visible;
                    DisableConnect.Visibility = System.Windows.Visibility.Collapsed;
                    StartConnectStack.Visibility = System.Windows.Visibility.Collapsed;
                    SessionIDEditText = "";
                    HostKeyForInstant.Password = "";
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    SessionIdBox.IsEnabled = true;
                    try
                    {
                        // The toolbar dictionary is only touched inside a Dispatcher call, which
                        // keeps its access on the window's UI thread.
                        this.Dispatcher.Invoke(() =>
                        {
                            WhiteBoardToolbar whiteBoardToolbar;
                            // The entry is removed only when the stored toolbar is non-null. A
                            // null entry stays in the dictionary and is not logged as missing.
                            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out whiteBoardToolbar))
                            {
                                if (whiteBoardToolbar != null)
                                {
                                    ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                    whiteBoardToolbar.Close();
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Did not find ViewerWhiteboardToolbar");
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ closing ViewerWhiteboardToolbar [" + ex.ToString() + "]");
                    }

                }
                else if (strStatusID.Equals("2025"))
                {
                    try
                    {
                        string dispMsg = Properties.strings.String_UnlocktheremotecomputertoaccessWhiteboard;
                        // The whiteboard toolbar is closed, if present, before the unlock notice
                        // is shown. The message box is kept in msgbx so that a later 2027 can
                        // close it.
                        this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)(() =>
                        {
                            WhiteBoardToolbar whiteBoardToolbar;
                            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out whiteBoardToolbar))
                            {
                                if (whiteBoardToolbar != null)
                                {
                                    ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                    whiteBoardToolbar.Close();
                                }
                            }
                            msgbx = new RPCMessageBox(dispMsg, 1, "Whiteboard", "");
                            msgbx.Height = 220;
                            msgbx.Activate();
                            msgbx.Focus();
                            msgbx.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            msgbx.Topmost = true;
                            // The cursor override is reset to the arrow so the notice can be used
                            // even if a wait cursor was left set.
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            msgbx.Show();
                        }));
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Status 2025 : Exception - " + ex.ToString());
                    }

                }
                else if (strStatusID.Equals("2027"))
                {
                    try
                    {
                        // 2027 closes the most recent whiteboard notice, if one was shown. The log
                        // text for this branch says 2026.
                        this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)(() =>
                        {
                            if (msgbx != null)
                                msgbx.Close();
                        }));
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Status 2026 : Exception - " + ex.ToString());
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at update conn msg: " + Ex.Message);
            }
        }

        /// <summary>
        /// Sends a chat message to the host. For status "10", the message goes through a settings
        /// file plus a named event. For status "11", it goes over the instant-session socket. Any
        /// other status does nothing except write the final log line.
        /// </summary>
        public void GetPipeDataMessageTo(string statusID, string CoreviewerPipeMessage)
        {
            if (statusID == "10")
            {
                // The message is stored under a key equal to the Username value from the
                // DesktopIconClick section. It must be written before the event is set, so that
                // the process waiting on the event reads the new value.
                ini.Write(ini.Read("Username", "DesktopIconClick"), CoreviewerPipeMessage, "MessageTo Broadcast");
                RPCSuiteLog.WriteLogFile("GetPipeDataMessageTo : [" + CoreviewerPipeMessage + "]");
                // The event is a named manual-reset event with the Global\ prefix, so it can be
                // opened by processes in other sessions. Once set, it stays signaled until some
                // code resets it, and no reset happens here. A new handle is created on every call
                // and is never disposed in this method.
                EventWaitHandle SendingDataEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCMessageToHost");
                SendingDataEvent.Set();
            }
            else if (statusID == "11")
            {

                // When there is no socket, the message is dropped without any log entry. When the
                // socket exists but is closed, the drop is logged.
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
            // This line is logged on every path, including when nothing was sent.
            RPCSuiteLog.WriteLogFile("MessageTo sent event set");
        }

        /// <summary>
        /// Runs the delegate on a new single-threaded apartment thread and blocks the caller until
        /// that thread finishes. STA is needed for COM and clipboard or dialog APIs that reject MTA
        /// threads. Calling this from the UI thread freezes the window for the whole run.
        /// </summary>
        protected void Start_STA_Thread(ThreadStart whichMethod)
        {
            Thread thread1 = new Thread(whichMethod);
            thread1.SetApartmentState(ApartmentState.STA);
            thread1.Start();
            thread1.Join();
        }
    }
}
