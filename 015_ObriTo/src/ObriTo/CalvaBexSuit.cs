/*
 * Applies one connection status report for a remote host to that host's row in the host list the
 * user has chosen to view, by setting the row's UI-bound properties. The caller passes a status
 * code, the host description, a message and a colour. An ini setting selects the list: OnlineList
 * for "1", or the online entries of CompleteHostList for "0". All row edits run synchronously on
 * the window dispatcher. Each update also refreshes the OnlineHoststryingConnection dictionary and
 * the updatingConnectionStatus flag, and mirrors the row onto its entry under the recently
 * accessed group. Some codes also close auto-login popups or whiteboard toolbars, or queue
 * background work.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using ObriTo;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Only the first row whose MachineName equals the trimmed hostDesc is updated. statusID
        /// picks one branch of a long if/else chain. Every code first gets a shared in-progress
        /// treatment and a shared row reset. A second chain then applies the final look for
        /// terminal codes such as 1002, 1015, 1030, 1031, 1021, 1017, 1011, 1014, 1016 and 1018.
        /// Codes with no branch in that chain keep the in-progress look and leave the host in
        /// OnlineHoststryingConnection. Nothing is returned; all results are property changes on
        /// shared objects.
        /// </summary>
        void UpdateOnlineList(string statusID, string hostDescTemp, string msg, string color)
        {

            // The "0" default is overwritten by the ini read below. If that read returns anything
            // other than "0" or "1", neither list region runs, and only the recent-group lookup
            // and the 1007 popup handling take effect.
            string listViewType = "0";
            string hostDesc = hostDescTemp;
            // The read runs through a synchronous Dispatcher.Invoke, so listViewType holds the
            // stored value before the branch below tests it.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate ()
            {
                listViewType = ini.Read("List", "General Settings");
            }));

            // Both stay null when the recently accessed group or a matching child is missing, and
            // the CopyProperties call at the end of each match is then skipped.
            GroupListDataModel RecentSessionHost = null;
            GroupListDataModel recentGroup = null;

            try
            {
                // The group is found by comparing group_name with the localized RECENTLY_ACCESSED
                // resource string, so it tracks the current UI language.
                recentGroup = Ent_ObsColGrpHostListData.FirstOrDefault(x => x.group_name == Properties.strings.RECENTLY_ACCESSED);
                if (recentGroup != null)
                {
                    // Children is snapshotted with ToList before the search. Any exception in this
                    // block is swallowed, so a failed lookup leaves RecentSessionHost null and
                    // lets the rest of the method run.
                    RecentSessionHost = recentGroup.Children.ToList().FirstOrDefault(x => x.MachineName == hostDesc);
                }
            }
            catch (Exception)
            {
            }

            // Code 1007 is handled before and apart from the list update, whichever list type is
            // active. The row update below still runs for it as a generic in-progress code.
            if (statusID == "1007")
            {
                //close all the specific winauto login popup
                try
                {
                    WinAutoLoginPopup ctrlWinAutoLoginUC = null;
                    // TryGetValue leaves ctrlWinAutoLoginUC null when hostDesc has no popup, which
                    // leads to the "Did not find" log instead of a close.
                    WinAutoLoginDic.TryGetValue(hostDesc, out ctrlWinAutoLoginUC);
                    if (ctrlWinAutoLoginUC != null)
                    {
                        //Closing AutoLogin Popup window
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            ctrlWinAutoLoginUC.Close();
                            if (WinAutoLoginDic.ContainsKey(hostDesc))
                            {
                                WinAutoLoginDic.Remove(hostDesc);
                            }
                            RPCSuiteLog.WriteLogFile("received 1007 - WinAutoLogin Window Closed");
                        });
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Did not find WinAutoLogin Window");
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while closing WinAutoLoginPopup [" + ex.ToString() + "]");
                }

            }


            #region ListType = 1
            // List type "1" searches OnlineList. Every match is treated as online, with no
            // MachineStatus filter as in the type "0" branch.
            if (listViewType == "1")
            {
                // With an empty list, no row is updated, and updatingConnectionStatus and
                // OnlineHoststryingConnection stay untouched.
                if (OnlineList.Count != 0)
                {
                    // All row changes happen inside this one synchronous dispatcher call, so the
                    // count check after it sees the final dictionary state.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                    {
                        foreach (var host in OnlineList)
                        {
                            // Only the incoming name is trimmed for this match. Dictionary and
                            // popup keys below use hostDesc as passed, spaces included. Equals is
                            // case-sensitive.
                            if (host.MachineName.Equals(hostDesc.Trim()))
                            {
                                // The ordinary state indicator is hidden while the row shows
                                // connection progress or a result.
                                host.ShowState = Visibility.Collapsed;

                                // Example: with no host pending, the count is 0, so the flag turns
                                // on before this host is added. With one pending entry it also
                                // turns on. With two or more it is assumed to be on already.
                                if (OnlineHoststryingConnection.Count <= 1)
                                {
                                    updatingConnectionStatus = true;
                                }

                                // Removing any old entry first lets Add store the latest message
                                // for this host without colliding with an existing key.
                                if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                {
                                    OnlineHoststryingConnection.Remove(hostDesc);
                                }

                                OnlineHoststryingConnection.Add(hostDesc, msg);
                                RPCSuiteLog.WriteLogFile("General Message updation for (Index = 1) " + hostDesc + ": " + statusID + ". msg:" + msg);
                                // Every code outside this set is shown as in-progress: msg becomes
                                // the status text, with animation on and the key error cleared.
                                // 1031 is not in this set, so it passes through here first and
                                // gets its final look in the second chain below.
                                if (statusID != "1015" && statusID != "1021" && statusID != "1030" && statusID != "1033" && statusID != "1032")
                                {
                                    host.ConnectionStatus = msg;
                                    host.ShowConnectionStatus = Visibility.Visible;
                                    host.ShowAnimation = Visibility.Visible;
                                    host.ErrorHostKey = string.Empty;
                                    host.ShowErrorHostKey = Visibility.Collapsed;
                                }
                                else if (statusID == "1033")
                                {
                                    // The wait text is shortened only when it has more than 65
                                    // characters. For example, a 70-character string becomes its
                                    // first 56 characters plus "..." (59 in total), and the
                                    // tooltip keeps the full text. Strings of 57 to 65 characters
                                    // are kept whole.
                                    if (Properties.strings.String_WaitRemoteUser.Length > 65)
                                    {
                                        host.ConnectionStatus = Properties.strings.String_WaitRemoteUser.Substring(0, 56) + "...";
                                        host.ConnectionStatusTP = Properties.strings.String_WaitRemoteUser;
                                    }
                                    else
                                    {
                                        host.ConnectionStatus = Properties.strings.String_WaitRemoteUser;
                                    }

                                    host.ShowConnectionStatus = Visibility.Visible;
                                    host.ShowAnimation = Visibility.Visible;
                                    // For machine names longer than 15 characters, this shorter
                                    // text replaces whatever was set just above, and the tooltip
                                    // carries the full wait message.
                                    if (host.MachineName.Length > 15)
                                    {
                                        host.ConnectionStatus = Properties.strings.String_WaitingForRemote;
                                        host.ConnectionStatusTP = Properties.strings.String_WaitRemoteUser;
                                    }
                                    RPCSuiteLog.WriteLogFile("Recevied statusID [" + statusID + "] and Message [" + msg + "]");

                                    // The same log line is written twice in a row for 1033.
                                    RPCSuiteLog.WriteLogFile("Recevied statusID [" + statusID + "] and Message [" + msg + "]");
                                }
                                else
                                {
                                    // 1032 shows the refusal text with the animation off. The text
                                    // is cut to 56 characters plus "..." only above 63 characters.
                                    if (statusID == "1032")
                                    {
                                        if (Properties.strings.String_RemoteUserRefusedConn.Length > 63)
                                        {
                                            host.ConnectionStatus = Properties.strings.String_RemoteUserRefusedConn.Substring(0, 56) + "...";
                                        }
                                        else
                                        {
                                            host.ConnectionStatus = Properties.strings.String_RemoteUserRefusedConn;
                                        }
                                        host.ShowConnectionStatus = Visibility.Visible;
                                        host.ShowAnimation = Visibility.Collapsed;

                                        // A machine name over 15 characters gets the refusal text
                                        // cut to its first 23 characters plus "...", with the full
                                        // text in the tooltip.
                                        if (host.MachineName.Length > 15)
                                        {
                                            host.ConnectionStatus = (Properties.strings.String_RemoteUserRefusedConn.Substring(0, 23) + "...");
                                            host.ConnectionStatusTP = Properties.strings.String_RemoteUserRefusedConn;
                                        }



                                        RPCSuiteLog.WriteLogFile("Recevied statusID [" + statusID + "] and Message [" + msg + "]");


                                        try
                                        {
                                            // DisplayConnectionStatusThread runs on a new thread
                                            // so that this dispatcher callback doesn't wait for
                                            // it. Only the machine name is captured.
                                            Thread tStatus = new Thread(() =>
                                            {
                                                DisplayConnectionStatusThread(host.MachineName);
                                            });
                                            tStatus.Start();
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception @ ErrorMessageThread [" + ex.ToString() + "]");
                                        }

                                    }
                                    else
                                    {

                                        // This branch handles 1015, 1021 and 1030. The message
                                        // becomes the status text unless it equals
                                        // String_UnableConnect, which is blanked instead. 1015 and
                                        // 1030 are then blanked regardless, so only 1021 can keep
                                        // msg here. For all three the status and animation are
                                        // hidden.
                                        if (msg != Properties.strings.String_UnableConnect)
                                        {
                                            host.ConnectionStatus = msg;
                                        }
                                        else
                                        {
                                            host.ConnectionStatus = string.Empty;
                                        }

                                        if (statusID == "1015" || statusID == "1030")
                                        {
                                            host.ConnectionStatus = string.Empty;
                                        }
                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowAnimation = Visibility.Collapsed;
                                    }
                                }
                                // This reset applies to every code and overrides parts of the
                                // branch above: height back to 32, key error cleared, input and
                                // action buttons hidden. The animation is switched back on, and
                                // the terminal branches below switch it off again.
                                host.GridHeight = 32.0;
                                host.ErrorHostKey = string.Empty;
                                host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                host.GridBgColour = "#ECF6F6";
                                host.ShowTextBox = Visibility.Collapsed;
                                host.ShowConnectButton = Visibility.Collapsed;
                                host.ShowFTButton = Visibility.Collapsed;
                                // Hidden, unlike Collapsed, keeps the file-transfer button's
                                // layout space for rows whose MachineOS is 6.
                                if (host.MachineOS == 6)
                                {
                                    host.ShowFTButton = Visibility.Hidden;
                                }

                                host.ShowKeyButton = Visibility.Collapsed;
                                host.ShowAnimation = Visibility.Visible;
                                host.CloseViewerButtonEnable = true;


                                // The colour argument is compared with the Red and Blue members.
                                // Either one tints the background and status text. Any other value
                                // leaves the neutral background set above.
                                if (color == Red)
                                {
                                    host.GridBgColour = "#FEF4F4";
                                    host.ConnectionStatusColor = Red;
                                }
                                else if (color == Blue)
                                {
                                    host.GridBgColour = "#D2E6D8";
                                    host.ConnectionStatusColor = Blue;
                                }

                                // Success is recognised by the literal "Authenticated", by code
                                // 1002, or by a message that contains "1002". The host leaves the
                                // pending dictionary and the row loses its status text, animation
                                // and key button.
                                if (msg == "Authenticated" || statusID == "1002" || msg.Contains("1002"))
                                {
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }

                                    host.ConnectionStatus = "";
                                    host.ShowAnimation = Visibility.Collapsed;
                                    host.ShowKeyButton = Visibility.Collapsed;
                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                }
                                else if (statusID == "1015")
                                {
                                    // 1015 turns the row into a key-entry state: pending entry
                                    // removed, red-tinted background, text box shown, and the key
                                    // and its error replaced with the String_EnterValidKey prompt.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/uparrow.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FEF4F4";

                                    host.GridHeight = 32.0;

                                    host.ErrorHostKey = string.Empty;
                                    host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                    host.ShowTextBox = Visibility.Visible;
                                    // The key button is only collapsed here, never shown. A row
                                    // that allows password changes keeps whatever visibility the
                                    // shared reset gave it.
                                    if (host.AllowPasswordChange != "1")
                                    {
                                        host.ShowKeyButton = Visibility.Collapsed;
                                    }
                                    host.ShowAnimation = Visibility.Collapsed;
                                    host.ErrorHostKey = ObriTo.Properties.strings.String_EnterValidKey;
                                    host.HostKey = "";
                                    host.ShowErrorHostKey = Visibility.Visible;

                                    // When RememberKey is "1", AddToHostDescriptionXML is called
                                    // for this host with three empty values on a separate thread,
                                    // so the dispatcher callback doesn't wait for the file work.
                                    if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                    {
                                        new Thread(() => { CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", ""); }).Start();
                                    }
                                    RPCSuiteLog.WriteLogFile("received Enter a valid key for " + hostDesc);
                                }
                                else if (statusID == "1030")
                                {
                                    // 1030 treats msg as a block duration when it is numeric. The
                                    // row turns white and 48 high, credentials are cleared, and a
                                    // dialog is shown through ShowErrorMessage.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FFFFFF";

                                    host.GridHeight = 48.0;

                                    host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                    host.ShowTextBox = Visibility.Collapsed;
                                    host.ConnectionStatus = "";
                                    if (host.AllowPasswordChange != "1")
                                    {
                                        host.ShowKeyButton = Visibility.Collapsed;

                                    }
                                    host.ShowAnimation = Visibility.Collapsed;


                                    // Example: msg "300" parses to 300, is formatted by BlockTime
                                    // and sets bShowConnectionBlockMsg to true. msg "blocked"
                                    // makes Convert.ToInt32 throw FormatException, so the raw text
                                    // is shown and the flag stays false.
                                    int refreshblocktime = 0;
                                    string BlockTimeStr = string.Empty;
                                    bool bShowConnectionBlockMsg = false;
                                    try
                                    {
                                        refreshblocktime = Convert.ToInt32(msg);
                                        BlockTimeStr = BlockTime(refreshblocktime, "");
                                        bShowConnectionBlockMsg = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        BlockTimeStr = msg;
                                        RPCSuiteLog.WriteLogFile("Exception @ UpdateOnlineList [" + ex.ToString() + "]");
                                    }

                                    host.ErrorHostKey = BlockTimeStr;
                                    host.HostKey = "";
                                    host.ShowErrorHostKey = Visibility.Visible;
                                    // The row is marked online again with the String_Online label,
                                    // and its key and OS credential fields are emptied so that
                                    // stale values aren't reused.
                                    host.StateColour = "#35ac19";
                                    host.DisplayState = ObriTo.Properties.strings.String_Online;
                                    host.HostKey = "";
                                    host.HostOSUser = string.Empty;
                                    host.HostOSPass = string.Empty;
                                    // App.showErrorMessage is set on the shared App type before
                                    // the dialog call below.
                                    App.showErrorMessage = true;

                                    // ShowErrorMessage receives the row, whether the text is a
                                    // formatted block time, and the text itself. It runs through a
                                    // synchronous Dispatcher.Invoke.
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        ShowErrorMessage(host, bShowConnectionBlockMsg, BlockTimeStr);
                                    }));

                                    // The same clearing call as for RememberKey, but it is
                                    // controlled here by the SaveWinCred setting.
                                    if (ini.Read("SaveWinCred", "Advanced Settings") == "1")
                                    {
                                        new Thread(() =>
                                        {
                                            CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
                                        }).Start();
                                    }
                                    RPCSuiteLog.WriteLogFile("received Enter a valid username or pssword for " + hostDesc);
                                }
                                else if (statusID == "1031")
                                {
                                    // 1031 shows a remote-connection error with a fixed message,
                                    // and always passes true as the block flag to
                                    // ShowErrorMessage.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FFFFFF";

                                    // 58 is the tallest row height used in this method; the other
                                    // terminal codes use 32 or 48.
                                    host.GridHeight = 58.0;

                                    host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                    host.ShowTextBox = Visibility.Collapsed;
                                    host.ConnectionStatus = "";
                                    host.ShowKeyButton = Visibility.Collapsed;
                                    host.ShowAnimation = Visibility.Collapsed;

                                    bool bShowConnectionBlockMsg = true;
                                    // In a maximized window the full error text fits in a 450-wide
                                    // validation area. Otherwise a shorter text is shown, with the
                                    // full text in the tooltip.
                                    if (WindowState == WindowState.Maximized)
                                    {
                                        host.HostKeyValidationWidth = 450d;
                                        host.ErrorHostKey = Properties.strings.String_RemoteConnectionError;
                                    }
                                    else
                                    {
                                        host.ErrorHostKey = Properties.strings.String_RemoteConneToComp;
                                        host.ErrorHostKeyTP = Properties.strings.String_RemoteConnectionError;
                                    }
                                    host.HostKey = "";
                                    host.ShowErrorHostKey = Visibility.Visible;
                                    host.StateColour = "#35ac19";
                                    host.DisplayState = ObriTo.Properties.strings.String_Online;
                                    host.HostKey = "";
                                    host.HostOSUser = string.Empty;
                                    host.HostOSPass = string.Empty;
                                    App.showErrorMessage = true;

                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        ShowErrorMessage(host, bShowConnectionBlockMsg, Properties.strings.String_RemoteConnectionError);
                                    }));
                                    RPCSuiteLog.WriteLogFile("blocked ip /email address");

                                }
                                else if (statusID == "1021")
                                {
                                    // 1021 shows the too-many-failed-attempts message inline and
                                    // can clear the stored host data under RememberKey. It opens
                                    // no dialog.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FFFFFF";

                                    host.GridHeight = 48.0;

                                    host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                    host.ShowTextBox = Visibility.Collapsed;
                                    if (host.AllowPasswordChange != "1")
                                    {
                                        host.ShowKeyButton = Visibility.Collapsed;
                                    }

                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                    host.ConnectionStatus = "";
                                    host.ShowAnimation = Visibility.Collapsed;
                                    host.HostKey = "";
                                    host.ErrorHostKey = Properties.strings.String_TooManyFailedAttemptsMessage;
                                    host.ShowErrorHostKey = Visibility.Visible;
                                    if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                    {
                                        new Thread(() =>
                                        {
                                            CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
                                        }).Start();
                                    }

                                }
                                else if (statusID == "1017")
                                {
                                    // 1017 uses a fixed English "Connection failure" text instead
                                    // of a resource string, so it is not localized.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FFFFFF";

                                    host.GridHeight = 48.0;

                                    host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                    host.ShowTextBox = Visibility.Collapsed;
                                    if (host.AllowPasswordChange != "1")
                                    {
                                        host.ShowKeyButton = Visibility.Collapsed;
                                    }

                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                    host.ConnectionStatus = "";
                                    host.ShowAnimation = Visibility.Collapsed;
                                    host.HostKey = "";
                                    host.ErrorHostKey = "Connection failure";
                                    host.ShowErrorHostKey = Visibility.Visible;
                                }
                                else if (statusID == "1011")
                                {
                                    // Because 1011 is outside the excluded set near the top of the
                                    // loop, ConnectionStatus already holds msg here. The
                                    // cancelling test below therefore checks whether msg is that
                                    // exact English text.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/uparrow.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FEF4F4";

                                    host.GridHeight = 32.0;

                                    host.ErrorHostKey = string.Empty;
                                    host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                    host.ShowConnectionStatus = Visibility.Visible;
                                    host.ShowTextBox = Visibility.Collapsed;
                                    host.ShowConnectButton = Visibility.Collapsed;
                                    host.ShowFTButton = Visibility.Collapsed;
                                    host.ShowKeyButton = Visibility.Collapsed;
                                    host.ShowAnimation = Visibility.Collapsed;

                                    // A cancelled attempt clears the status. If the row is
                                    // selected, it restores the context-menu arrow and connect
                                    // button, the file-transfer button (except when MachineOS is
                                    // 6) and the key button (only for the enterprise plan).
                                    if (host.ConnectionStatus == "Cancelling connection...")
                                    {
                                        host.ConnectionStatus = string.Empty;
                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowAnimation = Visibility.Collapsed;
                                        if (host.IsItemSelected)
                                        {
                                            host.ContextMenuArrowButton = Visibility.Visible;
                                            host.ShowConnectButton = Visibility.Visible;
                                            if (host.MachineOS != 6)
                                            {
                                                host.ShowFTButton = Visibility.Visible;
                                            }
                                            // The key button is shown only when both hold: the
                                            // host allows password changes and GetUserPlanTye
                                            // returns "enterprise".
                                            if (host.AllowPasswordChange == "1" && GetUserPlanTye() == "enterprise")
                                            {
                                                host.ShowKeyButton = Visibility.Visible;
                                            }
                                            else
                                            {
                                                host.ShowKeyButton = Visibility.Collapsed;
                                            }
                                        }
                                    }
                                }
                                else if (statusID == "1014")
                                {
                                    // 1014 shows String_UnableConnect as the key error under a
                                    // visible text box, in a 48-high red-tinted row.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/uparrow.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FEF4F4";

                                    host.GridHeight = 48.0;
                                    host.ErrorHostKey = string.Empty;
                                    host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                    host.ShowTextBox = Visibility.Visible;
                                    if (host.AllowPasswordChange != "1")
                                    {
                                        host.ShowKeyButton = Visibility.Collapsed;
                                    }

                                    host.ShowAnimation = Visibility.Collapsed;
                                    host.ShowErrorHostKey = Visibility.Visible;
                                    host.ErrorHostKey = Properties.strings.String_UnableConnect;
                                }
                                else if (statusID == "1016")
                                {
                                    // 1016 is like 1014, but the row is 32 high, the status text
                                    // is blanked, and the error is String_UnableToConnectTry.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/uparrow.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FEF4F4";

                                    host.GridHeight = 32.0;

                                    host.ErrorHostKey = string.Empty;
                                    host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                    host.ConnectionStatus = "";
                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                    host.ShowTextBox = Visibility.Visible;
                                    if (host.AllowPasswordChange != "1")
                                    {
                                        host.ShowKeyButton = Visibility.Collapsed;
                                    }

                                    host.ShowAnimation = Visibility.Collapsed;
                                    host.ErrorHostKey = Properties.strings.String_UnableToConnectTry;
                                    host.ShowErrorHostKey = Visibility.Visible;
                                }
                                else if (statusID == "1018")
                                {
                                    // 1018 returns the row to a plain white 32-high state with no
                                    // status or error text, and closes a whiteboard toolbar.
                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }
                                    host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                    host.ShowArrowIcon = Visibility.Collapsed;
                                    host.GridBgColour = "#FFFFFF";

                                    host.GridHeight = 32.0;

                                    host.ErrorHostKey = string.Empty;
                                    host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                    host.ShowTextBox = Visibility.Collapsed;
                                    if (host.AllowPasswordChange != "1")
                                    {
                                        host.ShowKeyButton = Visibility.Collapsed;
                                    }

                                    host.ShowConnectionStatus = Visibility.Collapsed;
                                    host.ShowErrorHostKey = Visibility.Collapsed;
                                    host.ConnectionStatus = "";
                                    host.ShowAnimation = Visibility.Collapsed;
                                    host.ErrorHostKey = "";
                                    host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);

                                    try
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            // The toolbar is looked up by the Pipe_HostDesc field
                                            // rather than hostDesc, so the one closed is whichever
                                            // that field names when this runs. It is removed from
                                            // the dictionary before Close is called.
                                            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhiteBoardToolbar childViewerWindow))
                                            {
                                                if (childViewerWindow != null)
                                                {
                                                    ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                                    childViewerWindow.Close();
                                                }
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile(" ViewerWhiteboardToolbar not found");
                                            }
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception @ UpdateOnlineList [" + ex.ToString() + "]");
                                    }
                                }


                                // This runs after every branch, so the recently accessed entry
                                // gets the row's final values. host is the first argument and the
                                // recent entry the second.
                                if (RecentSessionHost != null && host != null)
                                {
                                    CopyExtention.CopyProperties(host, RecentSessionHost);
                                }

                                // Stops at the first matching row. Duplicate machine names further
                                // down the list are never updated.
                                break;
                            }

                        }
                    }));


                    // Once no host is pending, for example after a terminal code removed the last
                    // one, the connection-status flag is turned off. It stays on while any host is
                    // still pending.
                    if (OnlineHoststryingConnection.Count == 0)
                    {
                        updatingConnectionStatus = false;
                    }
                }
                else
                {
                    // When the list is empty the calling thread blocks for five seconds, and the
                    // update is dropped and logged rather than retried.
                    Thread.Sleep(5000);
                    RPCSuiteLog.WriteLogFile("*** ONLINE List IS ZERO : " + hostDesc);
                }
            }
            #endregion
            #region ListType = 0
            else if (listViewType == "0")
            {
                // List type "0" searches CompleteHostList, which may also contain rows that are
                // not online.
                if (CompleteHostList.Count != 0)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                    {
                        foreach (var host in CompleteHostList)
                        {
                            // Only rows whose MachineStatus is 1 are considered. Other rows are
                            // skipped without any change, even when their name matches.
                            if (host.MachineStatus == 1)
                            {
                                if (host.MachineName.Equals(hostDesc.Trim()))
                                {
                                    host.ShowState = Visibility.Collapsed;

                                    // Same flag rule as in list type 1: it turns on when at most
                                    // one host was pending before this one is added.
                                    if (OnlineHoststryingConnection.Count <= 1)
                                    {
                                        updatingConnectionStatus = true;
                                    }

                                    if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                    {
                                        OnlineHoststryingConnection.Remove(hostDesc);
                                    }

                                    OnlineHoststryingConnection.Add(hostDesc, msg);
                                    RPCSuiteLog.WriteLogFile("General Message updation for (index=0) " + hostDesc + ": " + statusID + ". msg:" + msg);
                                    // Unlike list type 1, 1031 is in this excluded set. It does
                                    // not get the in-progress look and goes through the blanking
                                    // branch below instead.
                                    if (statusID != "1015" && statusID != "1021" && statusID != "1030" && statusID != "1031" && statusID != "1032" && statusID != "1033")
                                    {
                                        host.ConnectionStatus = msg;
                                        host.ShowConnectionStatus = Visibility.Visible;
                                        host.ShowAnimation = Visibility.Visible;
                                        host.ErrorHostKey = string.Empty;
                                        host.ShowErrorHostKey = Visibility.Collapsed;
                                    }
                                    else if (statusID == "1033")
                                    {
                                        // Same 65/56 truncation rule as in list type 1, but no
                                        // tooltip is set in the short-name case here.
                                        if (Properties.strings.String_WaitRemoteUser.Length > 65)
                                        {
                                            host.ConnectionStatus = Properties.strings.String_WaitRemoteUser.Substring(0, 56) + "...";
                                        }
                                        else
                                        {
                                            host.ConnectionStatus = Properties.strings.String_WaitRemoteUser;
                                        }
                                        host.ShowConnectionStatus = Visibility.Visible;
                                        host.ShowAnimation = Visibility.Visible;
                                        if (host.MachineName.Length > 15)
                                        {
                                            host.ConnectionStatus = Properties.strings.String_WaitingForRemote;
                                            host.ConnectionStatusTP = Properties.strings.String_WaitRemoteUser;
                                        }
                                        RPCSuiteLog.WriteLogFile("Recevied statusID [" + statusID + "] and Message [" + msg + "]");

                                    }
                                    else
                                    {

                                        // Same 63/56 and 23-character truncation and background
                                        // status thread as in list type 1.
                                        if (statusID == "1032")
                                        {
                                            if (Properties.strings.String_RemoteUserRefusedConn.Length > 63)
                                            {
                                                host.ConnectionStatus = Properties.strings.String_RemoteUserRefusedConn.Substring(0, 56) + "...";
                                            }
                                            else
                                            {
                                                host.ConnectionStatus = Properties.strings.String_RemoteUserRefusedConn;
                                            }
                                            host.ShowConnectionStatus = Visibility.Visible;
                                            host.ShowAnimation = Visibility.Collapsed;
                                            if (host.MachineName.Length > 15)
                                            {
                                                host.ConnectionStatus = (Properties.strings.String_RemoteUserRefusedConn.Substring(0, 23) + "...");
                                                host.ConnectionStatusTP = Properties.strings.String_RemoteUserRefusedConn;
                                            }



                                            RPCSuiteLog.WriteLogFile("Recevied statusID [" + statusID + "] and Message [" + msg + "]");


                                            try
                                            {
                                                Thread tStatus = new Thread(() =>
                                                {
                                                    DisplayConnectionStatusThread(host.MachineName);
                                                });
                                                tStatus.Start();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ ErrorMessageThread [" + ex.ToString() + "]");
                                            }

                                        }
                                        else
                                        {

                                            // Handles 1015, 1021, 1030 and 1031. 1015, 1030 and
                                            // 1031 are blanked by the test just below, so only
                                            // 1021 can keep a non-empty msg.
                                            if (msg != Properties.strings.String_UnableConnect)
                                            {
                                                host.ConnectionStatus = msg;
                                            }
                                            else
                                            {
                                                host.ConnectionStatus = string.Empty;
                                            }

                                            if (statusID == "1015" || statusID == "1030" || statusID == "1031" || statusID == "1020")
                                            {
                                                host.ConnectionStatus = string.Empty;
                                            }
                                            host.ShowConnectionStatus = Visibility.Collapsed;
                                            host.ShowAnimation = Visibility.Collapsed;
                                        }
                                    }
                                    // Shared reset for every code, as in list type 1. Here the
                                    // file-transfer button is collapsed regardless of MachineOS.
                                    host.GridHeight = 32.0;
                                    host.ErrorHostKey = string.Empty;
                                    host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                    host.GridBgColour = "#ECF6F6";
                                    host.ShowTextBox = Visibility.Collapsed;
                                    host.ShowConnectButton = Visibility.Collapsed;
                                    host.ShowFTButton = Visibility.Collapsed;
                                    host.ShowKeyButton = Visibility.Collapsed;
                                    // In this list, 1032 keeps the animation collapsed after the
                                    // reset, so the refusal text shows without a spinner. All
                                    // other codes get it switched back on.
                                    if (statusID != "1032")
                                    { host.ShowAnimation = Visibility.Visible; }

                                    host.CloseViewerButtonEnable = true;
                                    if (color == Red)
                                    {
                                        host.GridBgColour = "#FEF4F4";
                                        host.ConnectionStatusColor = Red;
                                    }
                                    else if (color == Blue)
                                    {
                                        host.GridBgColour = "#D2E6D8";
                                        host.ConnectionStatusColor = Blue;
                                    }

                                    // Same success test as in list type 1; here the arrow icon is
                                    // also hidden.
                                    if (msg == "Authenticated" || statusID == "1002" || msg.Contains("1002"))
                                    {
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }

                                        host.ConnectionStatus = string.Empty;
                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowAnimation = Visibility.Collapsed;
                                        host.ShowArrowIcon = Visibility.Collapsed;

                                    }
                                    else if (statusID == "1015")
                                    {
                                        // 1015 in this list uses a 48-high row with a -38 top
                                        // margin, where list type 1 uses 32 and -30.
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/uparrow.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FEF4F4";

                                        host.GridHeight = 48.0;

                                        host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowTextBox = Visibility.Visible;
                                        if (host.AllowPasswordChange != "1")
                                        {
                                            host.ShowKeyButton = Visibility.Collapsed;
                                        }

                                        host.ShowAnimation = Visibility.Collapsed;
                                        host.ErrorHostKey = Properties.strings.String_EnterValidKey;
                                        host.HostKey = "";
                                        host.ShowErrorHostKey = Visibility.Visible;

                                        if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                        {
                                            new Thread(() =>
                                            {
                                                CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
                                            }).Start();
                                        }
                                        RPCSuiteLog.WriteLogFile("received Enter a valid key for " + hostDesc);
                                    }
                                    else if (statusID == "1030")
                                    {
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FFFFFF";

                                        host.GridHeight = 48.0;

                                        host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowTextBox = Visibility.Collapsed;
                                        if (host.AllowPasswordChange != "1")
                                        {
                                            host.ShowKeyButton = Visibility.Collapsed;
                                        }

                                        host.ShowAnimation = Visibility.Collapsed;

                                        // Same block-time parsing as in list type 1: a numeric msg
                                        // is formatted by BlockTime and sets the flag, and any
                                        // other text is shown as-is.
                                        int refreshblocktime = 0;
                                        string BlockTimeStr = string.Empty;
                                        bool bShowConnectionBlockMsg = false;
                                        try
                                        {
                                            refreshblocktime = Convert.ToInt32(msg);
                                            BlockTimeStr = BlockTime(refreshblocktime, "");
                                            bShowConnectionBlockMsg = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            BlockTimeStr = msg;
                                            RPCSuiteLog.WriteLogFile("Exception @ UpdateOnlineList [" + ex.ToString() + "]");
                                        }

                                        host.ErrorHostKey = BlockTimeStr;
                                        host.HostKey = "";
                                        host.ShowErrorHostKey = Visibility.Visible;
                                        host.StateColour = "#35ac19";
                                        host.DisplayState = ObriTo.Properties.strings.String_Online;
                                        host.HostKey = string.Empty;
                                        host.HostOSUser = string.Empty;
                                        host.HostOSPass = string.Empty;
                                        App.showErrorMessage = true;

                                        this.Dispatcher.Invoke((Action)(() =>
                                        {
                                            ShowErrorMessage(host, bShowConnectionBlockMsg, BlockTimeStr);
                                        }));

                                        if (ini.Read("SaveWinCred", "Advanced Settings") == "1")
                                        {
                                            new Thread(() =>
                                            {
                                                CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
                                            }).Start();
                                        }
                                        RPCSuiteLog.WriteLogFile("received Enter a valid username or pssword for " + hostDesc);
                                    }
                                    else if (statusID == "1031")
                                    {
                                        // In this list, 1031 shows the error inline and marks the
                                        // row online. It keeps the key button's current
                                        // visibility, leaves the OS credentials as they are, and
                                        // calls no ShowErrorMessage.
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FFFFFF";

                                        host.GridHeight = 48.0;

                                        host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowTextBox = Visibility.Collapsed;
                                        host.ShowAnimation = Visibility.Collapsed;
                                        // The same maximized and normal window split for the error
                                        // text and tooltip as in list type 1.
                                        if (WindowState == WindowState.Maximized)
                                        {
                                            host.HostKeyValidationWidth = 450d;
                                            host.ErrorHostKey = Properties.strings.String_RemoteConnectionError;
                                        }
                                        else
                                        {
                                            host.ErrorHostKey = Properties.strings.String_RemoteConneToComp;
                                            host.ErrorHostKeyTP = Properties.strings.String_RemoteConnectionError;
                                        }
                                        host.HostKey = "";
                                        host.ShowErrorHostKey = Visibility.Visible;
                                        host.StateColour = "#35ac19";
                                        host.DisplayState = ObriTo.Properties.strings.String_Online;
                                    }
                                    else if (statusID == "1011")
                                    {
                                        // 1011 here assigns some properties twice. The later
                                        // values win, so the row ends white with the dropdown
                                        // arrow, 32 high, and with status and error text hidden.
                                        // Unlike list type 1, it does no cancel check and no
                                        // button restore.
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/uparrow.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FEF4F4";

                                        host.GridHeight = 32.0;

                                        host.ErrorHostKey = string.Empty;
                                        host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                        host.ShowConnectionStatus = Visibility.Visible;
                                        host.ShowTextBox = Visibility.Collapsed;
                                        host.ShowConnectButton = Visibility.Collapsed;
                                        host.ShowFTButton = Visibility.Collapsed;
                                        host.ShowKeyButton = Visibility.Collapsed;
                                        host.ShowAnimation = Visibility.Collapsed;

                                        host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FFFFFF";

                                        host.GridHeight = 32.0;

                                        host.ErrorHostKey = string.Empty;
                                        host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                        host.ShowTextBox = Visibility.Collapsed;
                                        if (host.AllowPasswordChange != "1")
                                        {
                                            host.ShowKeyButton = Visibility.Collapsed;
                                        }

                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowErrorHostKey = Visibility.Collapsed;
                                        host.ConnectionStatus = "";
                                    }
                                    else if (statusID == "1014")
                                    {
                                        // 1014 behaves as in list type 1: key entry is reopened
                                        // under String_UnableConnect in a 48-high red-tinted row.
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/uparrow.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FEF4F4";

                                        host.GridHeight = 48.0;

                                        host.ErrorHostKey = string.Empty;
                                        host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowTextBox = Visibility.Visible;
                                        if (host.AllowPasswordChange != "1")
                                        {
                                            host.ShowKeyButton = Visibility.Collapsed;
                                        }

                                        host.ShowAnimation = Visibility.Collapsed;
                                        host.ShowErrorHostKey = Visibility.Visible;
                                        host.ErrorHostKey = Properties.strings.String_UnableConnect;
                                    }
                                    else if (statusID == "1016")
                                    {
                                        // 1016 behaves as in list type 1, showing
                                        // String_UnableToConnectTry with the text box visible.
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/uparrow.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FEF4F4";

                                        host.GridHeight = 32.0;

                                        host.ErrorHostKey = string.Empty;
                                        host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                        host.ConnectionStatus = "";
                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowTextBox = Visibility.Visible;
                                        if (host.AllowPasswordChange != "1")
                                        {
                                            host.ShowKeyButton = Visibility.Collapsed;
                                        }

                                        host.ShowAnimation = Visibility.Collapsed;
                                        host.ErrorHostKey = Properties.strings.String_UnableToConnectTry;
                                        host.ShowErrorHostKey = Visibility.Visible;
                                    }
                                    else if (statusID == "1021")
                                    {
                                        // 1021 also marks the row online here. It then shows the
                                        // too-many-failed-attempts text and can clear stored host
                                        // data under RememberKey.
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FFFFFF";

                                        host.GridHeight = 48.0;

                                        host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                        host.ShowTextBox = Visibility.Collapsed;
                                        if (host.AllowPasswordChange != "1")
                                        {
                                            host.ShowKeyButton = Visibility.Collapsed;
                                        }

                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ConnectionStatus = "";
                                        host.ShowAnimation = Visibility.Collapsed;
                                        host.StateColour = "#35ac19";
                                        host.DisplayState = ObriTo.Properties.strings.String_Online;
                                        host.HostKey = "";
                                        host.ErrorHostKey = Properties.strings.String_TooManyFailedAttemptsMessage;
                                        host.ShowErrorHostKey = Visibility.Visible;

                                        if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                        {
                                            new Thread(() =>
                                            {
                                                CommonUtilityFunctions.AddToHostDescriptionXML(hostDesc, "", "", "");
                                            }).Start();
                                        }
                                    }
                                    else if (statusID == "1017")
                                    {
                                        // 1017 here also marks the row online, and it closes any
                                        // auto-login popup for the host in the same way as the
                                        // 1007 handling at the start of the method.
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FFFFFF";

                                        host.GridHeight = 48.0;

                                        host.ErrorHostKey = string.Empty;
                                        host.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
                                        host.ShowTextBox = Visibility.Collapsed;
                                        if (host.AllowPasswordChange != "1")
                                        {
                                            host.ShowKeyButton = Visibility.Collapsed;
                                        }

                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ConnectionStatus = "";
                                        host.ShowAnimation = Visibility.Collapsed;
                                        host.StateColour = "#35ac19";
                                        host.DisplayState = ObriTo.Properties.strings.String_Online;
                                        host.HostKey = "";
                                        host.ErrorHostKey = "Connection failure";
                                        host.ShowErrorHostKey = Visibility.Visible;

                                        try
                                        {
                                            // The popup is looked up by the untrimmed hostDesc. A
                                            // name with extra spaces matches the row but finds no
                                            // popup, and only the "Did not find" line is logged.
                                            WinAutoLoginPopup ctrlWinAutoLoginUC = null;
                                            WinAutoLoginDic.TryGetValue(hostDesc, out ctrlWinAutoLoginUC);
                                            if (ctrlWinAutoLoginUC != null)
                                            {
                                                //Closing AutoLogin Popup window
                                                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                                                {
                                                    ctrlWinAutoLoginUC.Close();
                                                    if (WinAutoLoginDic.ContainsKey(hostDesc))
                                                    {
                                                        WinAutoLoginDic.Remove(hostDesc);
                                                    }
                                                    RPCSuiteLog.WriteLogFile("WinAutoLogin Window Closed");
                                                });
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("Did not find WinAutoLogin Window");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception while closing WinAutoLoginPopup [" + ex.ToString() + "]");
                                        }
                                    }
                                    else if (statusID == "1018")
                                    {
                                        // 1018 here also marks the row online before it clears the
                                        // row and closes the whiteboard toolbar named by
                                        // Pipe_HostDesc.
                                        if (OnlineHoststryingConnection.ContainsKey(hostDesc))
                                        {
                                            OnlineHoststryingConnection.Remove(hostDesc);
                                        }
                                        host.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                        host.ShowArrowIcon = Visibility.Collapsed;
                                        host.GridBgColour = "#FFFFFF";

                                        host.GridHeight = 32.0;

                                        host.ErrorHostKey = string.Empty;
                                        host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                        host.ShowTextBox = Visibility.Collapsed;
                                        if (host.AllowPasswordChange != "1")
                                        {
                                            host.ShowKeyButton = Visibility.Collapsed;
                                        }

                                        host.ShowConnectionStatus = Visibility.Collapsed;
                                        host.ShowErrorHostKey = Visibility.Collapsed;
                                        host.ConnectionStatus = "";
                                        host.ShowAnimation = Visibility.Collapsed;
                                        host.ErrorHostKey = "";
                                        host.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
                                        host.StateColour = "#35ac19";
                                        host.DisplayState = ObriTo.Properties.strings.String_Online;
                                        try
                                        {
                                            Dispatcher.Invoke(() =>
                                            {

                                                // As in list type 1, the toolbar entry is removed
                                                // from the dictionary before the window is closed.
                                                if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhiteBoardToolbar childViewerWindow))
                                                {
                                                    if (childViewerWindow != null)
                                                    {
                                                        ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                                        childViewerWindow.Close();
                                                    }
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile(" ViewerWhiteboardToolbar not found");
                                                }
                                            });
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception @ UpdateOnlineList [" + ex.ToString() + "]");
                                        }



                                    }
                                    // Runs after every branch, so the recently accessed entry gets
                                    // the final row values, as in list type 1.
                                    if (RecentSessionHost != null && host != null)
                                    {
                                        CopyExtention.CopyProperties(host, RecentSessionHost);
                                    }
                                    // Runs after the copy, so a blank status hides the spinner on
                                    // this row. The recently accessed entry keeps the value that
                                    // was copied.
                                    if (string.IsNullOrEmpty(host.ConnectionStatus)) host.ShowAnimation = Visibility.Collapsed;
                                    // Stops at the first online row with a matching name.
                                    break;
                                }
                                // Also runs for every online row checked before the match. Any
                                // such row with an empty status loses a leftover animation.
                                if (string.IsNullOrEmpty(host.ConnectionStatus)) host.ShowAnimation = Visibility.Collapsed;
                            }
                        }
                    }));

                    // As in list type 1, the flag is turned off only when no host is left pending
                    // after the update.
                    if (OnlineHoststryingConnection.Count == 0)
                    {
                        updatingConnectionStatus = false;
                    }
                }
                else { Thread.Sleep(5000); RPCSuiteLog.WriteLogFile("*** ONLINE List IS ZERO : " + hostDesc); }


            }


        }
        #endregion
    }
}
