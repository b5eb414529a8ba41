/*
 * Handles per-host actions in the main window: ending a remote session, finding and stopping the
 * viewer processes that belong to a machine ID, wake-on-LAN, video chat, tooltip suppression and
 * arrow-key movement in the scheduler tree. How a session ends depends on whether the active
 * connection record is a performance connection, and each path notifies a different receiver. A
 * viewer process is tied to a machine by reading its command line through WMI, removing the known
 * executable paths, splitting the rest into tokens and decrypting the second token to compare with
 * the machine ID. Wake-on-LAN reads a pipe-separated string from the host model, sends magic
 * packets on separate threads or relays the string to other hosts, and then shows a notification.
 * The scheduler navigation walks a two-level collection of groups and their children to find the
 * neighbouring row.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Threading;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Management;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.IO.Path;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Ends the session for one host. A missing or non-performance connection record leads to
        /// viewer teardown here, an end-session notice to the remote host and a closed message
        /// queued for the viewer pipe. Otherwise the performance viewer is told to cancel, and the
        /// handler for its pipe messages is called directly with a built message. Both paths then
        /// raise the shortcut close event. Every failure is logged and never reaches the caller.
        /// </summary>
        public void CancelHostSession(RemoteHostModel hostitem)
        {
            try
            {
                // A null record is handled like a normal connection, so a host with no active
                // record still gets the full viewer teardown.
                ActiveConnectionDetails connectionDetails = GetDeatilsFromActiveConnectionListWithMachineID(hostitem.MachineID);
                if (connectionDetails == null || connectionDetails.IsPerformanceConnection == false)
                {
                    RemoveCoreViewerDetails(hostitem.MachineID); //This has to be enqued first becz before receiving exit calls from Coreviewer, we have to remove the machine id from Coreviewer session list
                    TriggerCloseViewerKeyPopupEvent(hostitem.HostName);
                    // Kills at most one viewer, and only one whose command line carries this
                    // machine ID and is not an instant launch, so viewers for other hosts keep
                    // running.
                    KillCoreViewerIfRunning(hostitem.MachineID);
                    // The remote host is told after local cleanup has finished; the route, service
                    // or broadcast, depends on configuration.
                    SendEndSessionForHost(hostitem);
                    RemoveDisplayMsgDicForHost(hostitem);
                    UnicodeConversionUtility.GetInstance.ConvertToBase64(hostitem.HostName);
                    string msg = string.Empty;
                    // The queued message has three pipe-separated fields: the closed code, the
                    // machine ID and a reason text, e.g. code|M42|Connection Disconnected for
                    // machine M42.
                    msg = CoreViewerPipeMsg.CoreViewerClosed + "|" + hostitem.MachineID + "|" + "Connection Disconnected";
                    CoreViewerPipeMessageQue.GetInstance.EnqueMessage(msg);
                    Log.WriteLogFile("Cancel host session : 1018 enqued");
                }
                else
                {
                    RemoveDisplayMsgDicForHost(hostitem);
                    SendProtocolToPerformanceViewer(hostitem, RemotePCPerformanceCommand.CancelConnection);
                    // Built in the same code|machineID shape that messages from the performance
                    // viewer have, so the existing handler runs its usual cleanup for this host.
                    string msg = "1014" + "|" + hostitem.MachineID;
                    OnPipeMessageReceivedFromPerfViewer(msg);
                }

                try
                {
                    // Raised on both paths. If raising it throws, every process with the desktop
                    // shortcut executable name is killed, whichever machine it serves.
                    ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT, hostitem.MachineID);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile(" E @ CHS [" + ex.ToString() + "]");
                    Process[] desktopShortcutProcess = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut));
                    foreach (Process item in desktopShortcutProcess)
                    {
                        item.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CancelHostSession : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets a named manual-reset wait handle whose name comes from the host name, so another
        /// process waiting on that name can close its viewer key popup. A manual-reset handle stays
        /// signalled until someone resets it, so a waiter that opens the handle later still sees
        /// the signal.
        /// </summary>
        private void TriggerCloseViewerKeyPopupEvent(string machineName)
        {
            try
            {
                string eventName = PredefinedGlobalEvents.GetInstance.GET_EVENT_CANCEL_TO_VIEWERHOSTKEYPOPUP(machineName);
                EventWaitHandle closeTimerEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                closeTimerEvent.Set(); //if exists, it will set the event to the existing one, else will create new and set it.
                Log.WriteLogFile("TCVKPUP event set : " + eventName);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TriggerCloseViewerKeyPopupEvent : " + ex.ToString());
            }
        }

        /// <summary>
        /// Tries the current viewer executable name first and the legacy name only when the first
        /// found no match. Because of the || short-circuit and the early return in the kill loop,
        /// at most one process is killed per call.
        /// </summary>
        private bool KillCoreViewerIfRunning(string machineID)
        {
            return KillRunningCoreViewer(machineID, GetCoreViewerExeName()) ||
                    KillRunningCoreViewer(machineID, GetCoreViewerExeName(isLegacy: true));
        }

        /// <summary>
        /// Uses the same two-name order as the kill variant, but the legacy name is tried only when
        /// no current-name viewer got a close request. Under one name, every matching process is
        /// asked to close, not just the first.
        /// </summary>
        private bool CloseCoreViewerIfRunning(string machineID)
        {
            return CloseRunningCoreViewer(machineID, GetCoreViewerExeName()) ||
                    CloseRunningCoreViewer(machineID, GetCoreViewerExeName(isLegacy: true));
        }


        /// <summary>
        /// Scans processes with the given name and kills the first whose arguments match this
        /// machine, then returns true. An error on one process is logged and the scan goes on to
        /// the next one. Returns false when nothing matched or the process list could not be read.
        /// </summary>
        private bool KillRunningCoreViewer(string machineID, string processName)
        {
            try
            {
                foreach (Process currentprocess in Process.GetProcessesByName(processName))
                {
                    try
                    {
                        string[] args = GetCoreViewerCommandLineArgs(currentprocess, processName);

                        // A match needs more than three tokens, a second token that decrypts to
                        // the machine ID, and a last token other than LAUNCH_INSTANT. The count
                        // check also guards the index reads, because a failed read returns an
                        // empty array. E.g. tokens [a, enc, b, c] match when enc decrypts to
                        // machineID and c is not LAUNCH_INSTANT.
                        if (args.Count() > 3 && machineID == DecryptCommandLinePara(args[1].ToString()) && "LAUNCH_INSTANT" != args[args.Length - 1])  //refer: BtnLaunchViewerEXE_Click, AcceptConnectionWOInstantConnect
                        {
                            Log.WriteLogFile("Before going to kill coreveiwer processID [ " + currentprocess.Id.ToString() + "]");
                            currentprocess.Kill();
                            Log.WriteLogFile("Already running coreviewer killed for host connection [ " + machineID + "]");
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ KillRunningCoreViewer inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ KillRunningCoreViewer : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// The graceful variant. Each matching viewer is asked to close its main window and is
        /// force-killed if it is still running after the wait. The return value says whether a
        /// close request went to any match, not whether the process ended.
        /// </summary>
        private bool CloseRunningCoreViewer(string machineID, string processName)
        {
            bool isDisconnectRequestSent = false;
            try
            {
                foreach (Process currentprocess in Process.GetProcessesByName(processName))
                {
                    try
                    {
                        string[] args = GetCoreViewerCommandLineArgs(currentprocess, processName);

                        if (args.Count() > 3 && machineID == DecryptCommandLinePara(args[1].ToString()) && "LAUNCH_INSTANT" != args[args.Length - 1])  //refer: BtnLaunchViewerEXE_Click, AcceptConnectionWOInstantConnect
                        {
                            Log.WriteLogFile("Before going to kill coreveiwer processID [ " + currentprocess.Id.ToString() + "]");
                            currentprocess.CloseMainWindow();
                            isDisconnectRequestSent = true;
                            // WaitForExit takes milliseconds, so this blocks the calling thread
                            // for up to ten seconds for each matching process.
                            currentprocess.WaitForExit(10000);
                            if (currentprocess != null && !currentprocess.HasExited)
                            {
                                currentprocess.Kill();
                                Log.WriteLogFile("Already running coreviewer force killed for host connection [ " + machineID + "]");
                            }
                            else
                            {
                                Log.WriteLogFile("Already running coreviewer killed for host connection [ " + machineID + "]");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ KillRunningCoreViewer inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ KillRunningCoreViewer : " + ex.ToString());
            }
            return isDisconnectRequestSent;
        }

        /// <summary>
        /// Builds the end-session message and sends it through the service when the suite websocket
        /// is off and the machine is configured, and as a broadcast otherwise. An empty message
        /// skips sending. Exceptions from either send route are discarded by the inner catch
        /// without logging.
        /// </summary>
        private void SendEndSessionForHost(RemoteHostModel endSessionHostItem)
        {
            try
            {
                string endSessionMsg = GetBroadcastMsgForEndSession(endSessionHostItem);
                if (!String.IsNullOrEmpty(endSessionMsg))
                {
                    try
                    {
                        if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                        {
                            EventsToService.GetInstance.NotifyEndSessionToHostToService(endSessionMsg);
                        }
                        else
                        {
                            SendBroadCastMessage(endSessionMsg);
                            Log.WriteLogFile("EndSession Broadcast Done");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendEndSessionForHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Assembles the end-session message by string concatenation. Only the user name goes
        /// through JSON escaping; the machine ID, host name and local computer name are inserted as
        /// they are. Returns an empty string only if building it throws, and the sender then sends
        /// nothing.
        /// </summary>
        private string GetBroadcastMsgForEndSession(RemoteHostModel endSessionHostItem)
        {
            string message = String.Empty;
            try
            {
                message = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + endSessionHostItem.MachineID + "\",\"to_username\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(endSessionHostItem.UserName) + "\"," +
                            "message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"" + endSessionHostItem.HostName + "\",\"computerName\":\"" + Environment.MachineName + "\"}}";
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetBroadcastMsgForEndSession : " + ex.ToString());
            }
            return message;
        }



        /// <summary>
        /// Recovers the argument tokens of a running viewer. The install folder is the directory of
        /// this assembly, or the application data path for the Store build, and the zip launcher
        /// path replaces either when it applies. The viewer's full path in that folder and in its
        /// legacy subfolder are removed from the command line, quotes are dropped, and the rest is
        /// split on spaces. Returns an empty array when the command line is empty or anything
        /// throws.
        /// </summary>
        private string[] GetCoreViewerCommandLineArgs(Process process, string moduleName)
        {
            try
            {
                var exePath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                string localDirPath = String.Empty;
                if (!IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    // Keeps everything before the last backslash, e.g. C:\App\Main.exe gives
                    // C:\App.
                    localDirPath = exePath.Substring(0, exePath.LastIndexOf('\\') + 1).TrimEnd('\\');
                }
                else
                {
                    localDirPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath().TrimEnd('\\');
                }
                if (ProductInfo.IsZipLauncher)
                    localDirPath = WebLauncher.GetInstance.GetClassicZipPath().TrimEnd('\\');
                var highPerfCVPath = localDirPath + @"\" + moduleName + ".exe";
                var normalPerfCVPath = localDirPath + @"\legacy\" + moduleName + ".exe";

                var cmdLine = ExtractCommandLineFromWin32(process);
                Log.WriteLogFile("existing coreviewer cmdline " + cmdLine);
                if (!String.IsNullOrEmpty(cmdLine))
                {
                    // Removal is an exact, case-sensitive substring replace, so a path that
                    // differs from the computed one in case or folder stays in the text.
                    cmdLine = cmdLine.Replace(highPerfCVPath, "");
                    cmdLine = cmdLine.Replace(normalPerfCVPath, "");
                    // Quotes are dropped before splitting, so a quoted value that contains spaces
                    // becomes several tokens, and repeated spaces produce empty tokens.
                    cmdLine = cmdLine.Replace("\"", "").Trim();
                    return cmdLine.Split(' ');
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetCoreViewerCommandLineArgs : " + ex.ToString());
            }
            return new string[] { };
        }

        /// <summary>
        /// Queries the WMI Win32_Process class for the command line of one process ID. When no row
        /// matches, SingleOrDefault gives null and the null-conditional chain returns null instead
        /// of throwing. The empty string is returned only after an exception.
        /// </summary>
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (ManagementObjectSearcher commandLineSearcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                using (ManagementObjectCollection processes = commandLineSearcher.Get())
                {
                    return processes.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }
            return string.Empty;
        }





        /// <summary>
        /// Either guard ends the click early: the first when the network check fails, the second
        /// when the account needs an upgrade. The clicked row is made the only selection before the
        /// personal-key command is issued.
        /// </summary>
        private void GridHostPersonalKeyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow()) { return; }
                if (IsAccountNeedsToUpgrade()) { return; }
                SelectOnlySingleHostItem(sender);
                HostContextMenuOperationCommand(ContextMenuMachineOperation.SetPersonalKey);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GridHostPersonalKeyButton_Click : " + ex.ToString());
            }
        }

        private void VideoChatButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow()) { return; }
                if (IsAccountNeedsToUpgrade()) { return; }

                // The host comes from the sender's DataContext. When the sender is not a
                // FrameworkElement, the original source is tried, first as a FrameworkElement and
                // then as a FrameworkContentElement, which covers content elements such as a
                // Hyperlink.
                FrameworkElement clicked = sender as FrameworkElement;
                if (clicked != null)
                {
                    Log.WriteLogFile("Clicked baseObj not null");
                    RemoteHostModel clickeditem = clicked.DataContext as RemoteHostModel;
                    if (clickeditem != null)
                    {
                        if (clickeditem != null)
                        {
                            LaunchVideoChat(clickeditem);
                        }
                        else
                        {
                            Log.WriteLogFile("Clicked host item null, so not launching video chat");
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("Clicked baseObj is null, so trying to get clicked item in different way");
                    RemoteHostModel clickeditem = (e.OriginalSource as FrameworkElement)?.DataContext as RemoteHostModel;
                    if (clickeditem == null)
                    {
                        clickeditem = (e.OriginalSource as FrameworkContentElement)?.DataContext as RemoteHostModel;
                    }
                    if (clickeditem != null)
                    {
                        LaunchVideoChat(clickeditem);
                    }
                    else
                    {
                        Log.WriteLogFile("Clicked host item null, so not launching video chat - 1");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ VideoChatButton_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sends wake-on-LAN for one selected host. The first field of the host's WakeOnLan string
        /// picks the mode. With 1, this machine sends a magic packet itself when it is listed in
        /// the string, and otherwise messages every host that matches a listed value. With 2,
        /// packets go to the address data held in a four-field string. With any other prefix, only
        /// the service notification happens.
        /// </summary>
        private void GridHostWOLButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow()) { return; }
                if (IsAccountNeedsToUpgrade()) { return; }

                SelectOnlySingleHostItem(sender);

                // A multi-selection gives null and groups are skipped, so only a single host row
                // goes on.
                RemoteHostModel hostItemForWOL = GetSelectedItemsCount() > 1 ? null : GetFirstSelectedItem();

                if (hostItemForWOL != null && !hostItemForWOL.IsGroup)
                {
                    string hostMachineID = hostItemForWOL.MachineID;
                    // The service is notified before the string is parsed, whatever its mode. A
                    // null WakeOnLan then throws at the split and is logged by the outer catch.
                    EventsToService.GetInstance.NotifyWOLToHostUpdateToService(hostMachineID);
                    string wolstring = hostItemForWOL.WakeOnLan;

                    string[] hostWOLArray = wolstring.Split('|');


                    if (wolstring.StartsWith("1|"))
                    {
                        // Sends locally only when this machine is configured and its own
                        // description or ID appears at index 2 or later of the string.
                        if (IsMachineConfigured() && CheckIfCurrentHostPresent(wolstring))
                        {
                            Thread wolTestThread = new Thread(
                                new ThreadStart(() =>
                                {
                                    try
                                    {
                                        // The packet settings here are fixed values, unlike the
                                        // public path, which takes them from the string.
                                        CBroadCastData broadCastData = new CBroadCastData(9, false, "0");
                                        // The "1|" prefix guarantees this index exists: "1|" alone
                                        // splits into ["1", ""], so the value may be empty but the
                                        // read does not throw.
                                        string localMacID = hostWOLArray[1];
                                        Log.WriteLogFile("WOL Click - First Mediator MacID [" + localMacID + "]");
                                        CWolClient wolClient = new CWolClient(localMacID);
                                        wolClient.BroadcastMagicPacket(ref broadCastData);
                                        Log.WriteLogFile("WOL Click - First Mediator - After BroadcastMagicPacket");
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("Unable to use WOL(Local): exception: " + ex.ToString());
                                    }
                                })
                            );
                            wolTestThread.Start();

                            // With more than three fields, e.g. 1|mac|hostA|hostB, the whole
                            // string is also passed to the service inside a broadcast message,
                            // using the service method named for end-session notices.
                            if (hostWOLArray.Length > 3)
                            {
                                string broadcastMsg = String.Empty;
                                broadcastMsg = "{\"message_type\":\"MESSAGE_BROADCAST\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                                broadcastMsg = broadcastMsg.Replace("{0}", wolstring);
                                Log.WriteLogFile("WOL Click - broadcastMsg [" + broadcastMsg + "]");
                                EventsToService.GetInstance.NotifyEndSessionToHostToService(broadcastMsg);
                            }


                        }
                        else
                        {
                            Dictionary<string, string> hostUserDic = new Dictionary<string, string>();
                            List<string> privateMsgs = new List<string>();
                            // Each field after the mode is matched against the complete host list
                            // by machine ID, Flag4 or WakeOnLan containing it. An empty field
                            // matches every host, because every string contains the empty string.
                            // The dictionary keeps the first user name found per machine ID, so
                            // each host gets one message.
                            for (int i = 1; i < hostWOLArray.Count(); i++)
                            {
                                string wolvalue = hostWOLArray[i];
                                List<RemoteHostModel> duplicateHosts = CompleteHostList?.Where(x => x.MachineID == wolvalue || x.Flag4.Contains(wolvalue) || x.WakeOnLan.Contains(wolvalue) || x.MachineID.Contains(wolvalue)).ToList() ?? new List<RemoteHostModel>();

                                foreach (var duplicateHost in duplicateHosts)
                                {
                                    if (!hostUserDic.ContainsKey(duplicateHost.MachineID))
                                    {
                                        hostUserDic.Add(duplicateHost.MachineID, duplicateHost.UserName);
                                    }
                                }
                            }
                            foreach (string machineId in hostUserDic.Keys)
                            {
                                // Only the user name is escaped; the WOL string goes into the
                                // message unchanged.
                                string broadcastMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + machineId + "\",\"to_username\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(hostUserDic[machineId]) + "\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"" + wolstring + "\"}}";
                                privateMsgs.Add(broadcastMsg);
                            }
                            // Sent as one batch through the list overload, and nothing is sent
                            // when no host matched.
                            if (privateMsgs.Count > 0)
                                SendBroadCastMessage(privateMsgs);

                        }
                        // Shown for mode 1 whichever branch ran, even when no packet or message
                        // went out.
                        string wolMsg = GalviRio.Properties.strings.String_InitiatedWOLFor + " " + hostItemForWOL.HostName + GalviRio.Properties.strings.String_SomeTime;
                        CommonMethods.GetInstance.DisplayNotification(wolMsg, true, 5);
                    }
                    else if (wolstring.StartsWith("2|"))   ////WOL IP changes
                    {
                        Log.WriteLogFile("WOL Click - Public IP [" + wolstring + "]");
                        // Needs exactly four fields, e.g. 2|m1,m2|x|7. Field 1 is a
                        // comma-separated MAC list, and field 2 and field 3 set up the broadcast
                        // data, with field 3 parsed as an integer. Any other count does nothing
                        // and shows no notification.
                        string[] savedWolParametrs = wolstring.Split('|');

                        if (savedWolParametrs.Length == 4)
                        {
                            try
                            {
                                Thread wolOnPublicTestThread = new Thread(
                                    new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            // One CBroadCastData is passed by ref for every MAC in
                                            // the loop, so any change BroadcastMagicPacket makes
                                            // to it carries over to the next MAC. A non-numeric
                                            // field 3 throws here and is logged on this thread.
                                            CBroadCastData wolData = new CBroadCastData(Convert.ToInt32(savedWolParametrs[3]), true, savedWolParametrs[2]);

                                            string[] macIds = savedWolParametrs[1].Split(',');
                                            for (int i = 0; i < macIds.Length; i++)
                                            {
                                                CWolClient wol = new CWolClient(macIds[i]);
                                                wol.BroadcastMagicPacket(ref wolData);
                                                Log.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket - macID -" + macIds[i]);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                        }
                                    })
                                );
                                wolOnPublicTestThread.Start();

                                // A second, independent thread sends once more, passing field 1
                                // whole, comma list included, to the CWolClient constructor.
                                Thread wolOnPublicTestThreadOld = new Thread(
                                    new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            CBroadCastData wolData = new CBroadCastData(Convert.ToInt32(savedWolParametrs[3]), true, savedWolParametrs[2]);
                                            CWolClient wol = new CWolClient(savedWolParametrs[1]);
                                            wol.BroadcastMagicPacket(ref wolData);
                                            Log.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket");
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                        }
                                    })
                                );
                                wolOnPublicTestThreadOld.Start();




                                // Reached as soon as both threads have started, without waiting
                                // for the packets to be sent.
                                string wolMsg = GalviRio.Properties.strings.String_InitiatedWOLFor + " " + hostItemForWOL.HostName + GalviRio.Properties.strings.String_SomeTime;
                                CommonMethods.GetInstance.DisplayNotification(wolMsg, true, 5);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Unable to use WOL: exception: " + ex.ToString());
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GridHostWOLButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Looks for this machine's host description or ID, read from the settings files, at index
        /// 2 or later of a pipe-separated WOL string, skipping the mode and MAC fields. Only the
        /// stored values are trimmed, and the comparison is exact and case-sensitive. E.g.
        /// 1|mac|PC-A|ID9 matches when the stored description is PC-A.
        /// </summary>
        bool CheckIfCurrentHostPresent(string listOfHostDesc)
        {
            string hostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();
            string hostMachineId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
            bool isCurrentHostPresent = false;
            string[] Arr = listOfHostDesc.Split('|');
            for (int i = 2; i < Arr.Length; i++)
            {
                if (Arr[i] == hostDesc || Arr[i] == hostMachineId)
                {
                    isCurrentHostPresent = true;
                    break;
                }
            }

            return isCurrentHostPresent;
        }

        /// <summary>
        /// Hands the host to the video chat API call. The log line is written only when that call
        /// returns without throwing.
        /// </summary>
        private void LaunchVideoChat(RemoteHostModel hostItem, ResponseFromHostMessageTo operationType = ResponseFromHostMessageTo.Default)
        {
            try
            {
                CallVideoChatAPI(hostItem);
                Log.WriteLogFile("Clicked host item not null, so launching video chat");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ LaunchVideoChat [" + ex.ToString() + "]");
            }
        }


        public string GetOrginalGroupNameFromRA(RemoteHostModel raHostItem)
        {
            // Matches on machine ID, and also on user name when ObjUt.User is set. Returns the
            // entry's current group name, or an empty string when there is no match or the list is
            // null.
            var orginalItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == raHostItem.MachineID && (!ObjUt.User || x.UserName == raHostItem.UserName));
            if (orginalItem != null)
                return orginalItem.CurrentGroupName;
            return "";
        }

        public string GetOrginalGroupInfoFromRA(RemoteHostModel raHostItem)
        {
            // Uses the same lookup but returns group info, with "-1" when there is no entry or the
            // list is null.
            var orginalItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == raHostItem.MachineID && (!ObjUt.User || x.UserName == raHostItem.UserName));
            if (orginalItem != null)
                return orginalItem.GroupInfo;
            return "-1";
        }

        #region UI XAML changes
        /// <summary>
        /// Cancels the tooltip unless the text is wider than the block, that is, unless the name is
        /// cut off. The text is measured with the block's own font, culture and size, and both
        /// widths are rounded to two decimals. E.g. 120.456 rounds to 120.46 against an ActualWidth
        /// of 100, so the tooltip shows.
        /// </summary>
        private void MachineNameTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                // A sender that is not a FrameworkElement throws here and the exception is logged;
                // e.Handled stays false, so the tooltip still opens.
                RemoteHostModel remHost = (sender as FrameworkElement).DataContext as RemoteHostModel;

                if (remHost != null)
                {
                    TextBlock tblock = sender as TextBlock;
                    Typeface typeface = new Typeface(tblock.FontFamily, tblock.FontStyle, tblock.FontWeight, tblock.FontStretch);
                    FormattedText text = new FormattedText(tblock.Text, System.Threading.Thread.CurrentThread.CurrentCulture, tblock.FlowDirection, typeface, tblock.FontSize, tblock.Foreground);
                    double length = Math.Round(text.Width, 2);
                    double width = Math.Round(tblock.ActualWidth, 2);

                    bool canShow = false;
                    if (remHost.ShowSelfComputer == Visibility.Visible)
                        canShow = length > width;
                    else
                        canShow = (length > width);

                    if (!canShow)
                        e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MachineNameTextBlock_ToolTipOpening : " + ex.ToString());
            }

        }

        /// <summary>
        /// Only rows whose count text contains the in-group phrase, compared case-insensitively,
        /// can show a tooltip, and only when the group name plus the count text measures wider than
        /// the block. Every other row has its tooltip cancelled.
        /// </summary>
        private void GroupHostCount_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                RemoteHostModel remHost = (sender as FrameworkElement).DataContext as RemoteHostModel;

                if (remHost != null)
                {
                    bool canShow = false;
                    if (remHost.HostListCount.ContainsWithIgnoreCase(GalviRio.Properties.strings.String_ComputerInGroup, StringComparison.OrdinalIgnoreCase))
                    {

                        string displayValue = remHost.GroupName + remHost.HostListCount;

                        TextBlock tblock = sender as TextBlock;
                        Typeface typeface = new Typeface(tblock.FontFamily, tblock.FontStyle, tblock.FontWeight, tblock.FontStretch);
                        FormattedText text = new FormattedText(displayValue, System.Threading.Thread.CurrentThread.CurrentCulture, tblock.FlowDirection, typeface, tblock.FontSize, tblock.Foreground);
                        var width = Math.Round(text.Width, 2);
                        double length = Math.Round(tblock.ActualWidth, 2);

                        // The content is set before the width decision, so it is current even on
                        // an opening that gets cancelled.
                        tblock.ToolTip = displayValue;

                        canShow = (width > length);
                    }

                    if (!canShow)
                        e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupHostCount_ToolTipOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Uses the same overflow test as the machine name, but rounds to whole units: text of
        /// 100.4 against a block of 100.0 rounds to 100 both times, so the tooltip is cancelled.
        /// </summary>
        private void SchedulerNameTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                RemoteHostModel remHost = (sender as FrameworkElement).DataContext as RemoteHostModel;

                if (remHost != null)
                {
                    TextBlock tblock = sender as TextBlock;
                    Typeface typeface = new Typeface(tblock.FontFamily, tblock.FontStyle, tblock.FontWeight, tblock.FontStretch);
                    FormattedText text = new FormattedText(tblock.Text, System.Threading.Thread.CurrentThread.CurrentCulture, tblock.FlowDirection, typeface, tblock.FontSize, tblock.Foreground);
                    double length = Math.Round(text.Width, 0);
                    double width = Math.Round(tblock.ActualWidth, 0);

                    if (!(length > width))
                        e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MachineNameTextBlock_ToolTipOpening : " + ex.ToString());
            }

        }
        #endregion

        #region Grid TreeView Groups "Buttons" - Expand Collapse
        public void PopuplateButtonsSchedulerGroupGridRow(RemoteHostModel heldItem)
        {

        }

        public void CollapseButtonsSchedulerGroupGridRow(RemoteHostModel heldItem)
        {

        }
        #endregion

        #region Host Scheduler

        /// <summary>
        /// Setting the width raises change notification so that bindings on the scheduler tree grid
        /// pick up the new value.
        /// </summary>
        public double HostSchedulerTreeViewGridWidth
        {
            get { return _hostSchedulerTreeViewGridWidth; }
            set { _hostSchedulerTreeViewGridWidth = value; OnPropertyChanged("HostSchedulerTreeViewGridWidth"); }
        }

        public double HostSchedulerTreeViewMachineNamGridWidth
        {
            get { return _hostSchedulerTreeViewMachineNameGridWidth; }
            // The name passed to OnPropertyChanged must match the property name exactly, spelling
            // included, or bindings will not refresh.
            set { _hostSchedulerTreeViewMachineNameGridWidth = value; OnPropertyChanged("HostSchedulerTreeViewMachineNamGridWidth"); }
        }

        /// <summary>
        /// Drives arrow-key movement in the scheduler tree from the last selected item. Ctrl+A is
        /// swallowed so that select-all never happens. Every key, arrow or not, ends up marked
        /// handled, so the tree view's own key handling does not run.
        /// </summary>
        private void RemoteHostListSchedulerTreeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Reads the live keyboard state instead of e.Key, so this matches whenever A is
                // held together with Ctrl, whatever key raised the event.
                if (Keyboard.IsKeyDown(Key.A))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        e.Handled = true;
                        return;
                    }
                }

                RemoteHostModel nextItemToSelect = null;

                if (e.Key == Key.Down)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        RemoteHostModel currentSelectedItem = GetLastSelectedItem();
                        nextItemToSelect = GetNextSchedulerTreeViewItem(currentSelectedItem);
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        RemoteHostModel currentSelectedItem = GetLastSelectedItem();
                        nextItemToSelect = GetPreviousSchedulerTreeViewItem(currentSelectedItem);
                    }
                }
                else if (e.Key == Key.Right)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        RemoteHostModel currentSelectedItem = GetLastSelectedItem();
                        nextItemToSelect = GetNextSchedulerRightTreeViewItem(currentSelectedItem);
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        RemoteHostModel currentSelectedItem = GetLastSelectedItem();
                        nextItemToSelect = GetPreviousSchedulerLeftTreeViewItem(currentSelectedItem);
                    }
                }

                // The neighbour is selected first and then focused. A null neighbour, as at either
                // end of the list, leaves the selection and focus unchanged.
                if (nextItemToSelect != null)
                {
                    GridSelectTreeViewHostItem(nextItemToSelect, true);
                    FocusSchedulerTreeViewItem(nextItemToSelect);
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListSchedulerTreeView_PreviewKeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Finds the row below in a two-level list. An expanded group with children moves to its
        /// first child; any other group moves to the next top-level entry. A child moves to its
        /// next sibling, or, when it is the last child, to the entry after its parent group. The
        /// parent is the first top-level entry with the same ResourceSchedulerUid. Returns null at
        /// the end, when the parent is not found, or on an error.
        /// </summary>
        private RemoteHostModel GetNextSchedulerTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel nextItemToBeSelected = null;
            try
            {
                if (currentSelectedItem != null)
                {
                    if (currentSelectedItem.IsGroup)
                    {
                        if (currentSelectedItem.IsGroupExpanded)
                        {
                            if (currentSelectedItem.Children.Count > 0)
                            {
                                nextItemToBeSelected = currentSelectedItem.Children.FirstOrDefault();
                            }
                            else
                            {
                                // SkipWhile followed by Skip(1) gives the entry after the current
                                // one by reference, e.g. G3 from G2 in [G1, G2, G3], and null from
                                // G3.
                                nextItemToBeSelected = RemoteHostObsColDataScheduler.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                        else
                        {
                            nextItemToBeSelected = RemoteHostObsColDataScheduler.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                        }
                    }
                    else
                    {
                        RemoteHostModel currentHostSelectedGroupItem = RemoteHostObsColDataScheduler.FirstOrDefault(x => x.ResourceSchedulerUid == currentSelectedItem.ResourceSchedulerUid);
                        if (currentHostSelectedGroupItem != null)
                        {
                            int currentHostIndexInGroup = currentHostSelectedGroupItem.Children.IndexOf(currentSelectedItem);
                            // E.g. with three children and the current one at index 2, 3 - 1 == 2,
                            // so the move goes to the next group. If the child is missing from the
                            // list, IndexOf gives -1, and the sibling search below returns null.
                            if (currentHostSelectedGroupItem.Children.Count - 1 == currentHostIndexInGroup)
                            {
                                nextItemToBeSelected = RemoteHostObsColDataScheduler.SkipWhile(x => x != currentHostSelectedGroupItem).Skip(1).FirstOrDefault();
                            }
                            else
                            {
                                nextItemToBeSelected = currentHostSelectedGroupItem.Children.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetNextSchedulerTreeViewItem : " + ex.ToString());
            }
            return nextItemToBeSelected;
        }
        #endregion
    }
}
