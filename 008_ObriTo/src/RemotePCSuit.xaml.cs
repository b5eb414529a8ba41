/*
 * Manages the helper processes and background loops around the suite window. It finds viewer and
 * file-transfer windows and brings them to the front, stops shortcut and integrated
 * performance-viewer processes by reading their command lines, and serves a named pipe that turns
 * a received machine ID into a shortcut launch on the UI thread. Endless loops poll network state
 * every second and service CPU usage every hour, and CodecConnection launches the performance
 * viewer and retries until its pipe reports success. Loops run on background threads and touch WPF
 * objects only through the dispatcher. CloseShortcutServerConnection and CloseCodecConnection stop
 * those threads at shutdown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.XPath;
using Microsoft.Win32;
using ObriTo.Common;

namespace ObriTo
{
    public partial class RemotePCSuit
    {
        #region "Kill ShortcutModule On Minimise"

        /// <summary>
        /// Kills each shortcut process whose command line begins with the given machine ID, so
        /// minimising a host closes only that host's shortcut window.
        /// </summary>
        private void KillShortcutModule(string machineId)
        {
            // One try wraps the whole scan, so an exception on any process ends the scan for the
            // rest and is only logged.
            try
            {
                // GetProcessesByName matches the executable name without its extension, so any
                // number of instances, including zero, can be returned.
                foreach (Process RClientAppProcesses in Process.GetProcessesByName("RemotePCShortcut"))
                {
                    // Retrieve the command-line arguments
                    string[] cmdLineShort = GetCommandLineArgsForShortcut(RClientAppProcesses, "RemotePCShortcut");
                    RPCSuiteLog.WriteLogFile("cmdline count [" + cmdLineShort.Count() + "]");

                    RPCSuiteLog.WriteLogFile("Shortcut Host MACID [" + machineId + "]");

                    // The second argument carries fields joined by '|'. For "AB12|x" the first
                    // field "AB12" is compared with machineId.
                    if (cmdLineShort.Count() > 0)
                    {
                        string[] splitArg = cmdLineShort[1].Split('|');
                        RPCSuiteLog.WriteLogFile("macid [" + splitArg[0].ToString() + "]");
                        // The comparison is exact and case-sensitive. Every matching instance is
                        // killed, not only the first.
                        if (machineId == splitArg[0].ToString())
                        {
                            RClientAppProcesses.Kill();
                            RPCSuiteLog.WriteLogFile("RemotePCShortcut killed [" + machineId + "]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ KillShortcutModule [" + ex.ToString() + "]");
            }
        }

        #endregion

        #region "check PerformanceClassicCoreViewer and Bring it to  Front if it Minimised"

        /// <summary>
        /// Looks for a classic viewer window whose title contains the host description followed by
        /// " - ". It restores and focuses the first match and returns true, and returns false when
        /// nothing matches or any step throws.
        /// </summary>
        public bool IsClassicCoreViewerRunningAndBringFront(string strHostDescription)
        {
            bool bIsClassicCoreViewerRunningAndBringFront = false;

            try
            {
                foreach (Process RClientAppProcesses in Process.GetProcessesByName("RPCCoreViewer"))
                {
                    // Processes without a main window report an empty title, so they are skipped
                    // before the substring test.
                    if (RClientAppProcesses.MainWindowTitle != "" && RClientAppProcesses.MainWindowTitle.Contains(strHostDescription + " - "))
                    {
                        try
                        {
                            IntPtr hWindow = RClientAppProcesses.MainWindowHandle;

                            // ShowWindowAsync is only sent to minimised windows. A window that is
                            // already open just gets focus.
                            if (IsIconic(hWindow))
                            {
                                ShowWindowAsync(hWindow, 9);
                            }

                            SetForegroundWindow(hWindow);
                            bIsClassicCoreViewerRunningAndBringFront = true;
                            // Only the first matching window is brought forward. Other instances
                            // for the same host are left alone.
                            break;
                        }
                        catch (Exception ex)
                        {
                            // If the handle calls fail, the search ends and the result stays
                            // false.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return bIsClassicCoreViewerRunningAndBringFront;
        }

        #endregion

        #region "check ClasicFileTransfer and Bring it to  Front if it Minimised"

        /// <summary>
        /// Same search as the classic viewer check, but over file-transfer processes whose title
        /// contains "File Transfer : " followed by the host description. Returns true only when a
        /// window was found and focused.
        /// </summary>
        public bool IsClassicFTRunningAndBringFront(string strHostDescription)
        {
            bool bIsClassicFTRunningAndBringFront = false;

            try
            {
                foreach (Process RClientAppProcesses in Process.GetProcessesByName("ObbeZa"))
                {
                    if (RClientAppProcesses.MainWindowTitle != "" && RClientAppProcesses.MainWindowTitle.Contains("File Transfer : " + strHostDescription))
                    {
                        try
                        {
                            IntPtr hWindow = RClientAppProcesses.MainWindowHandle;

                            if (IsIconic(hWindow))
                            {
                                ShowWindowAsync(hWindow, 9);
                            }

                            SetForegroundWindow(hWindow);
                            bIsClassicFTRunningAndBringFront = true;
                            break;
                        }
                        catch (Exception ex)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return bIsClassicFTRunningAndBringFront;
        }

        #endregion

        #region "check PerformanceCoreViewer and Bring it to  Front if it Minimised"

        /// <summary>
        /// Finds the performance viewer window by the title "&lt;host&gt; - RemotePC Performance"
        /// through GetHandleWindow, restores it if minimised and focuses it. Returns true when a
        /// window was found. Exceptions are logged and give false.
        /// </summary>
        public bool IsPerformanceCoreViewerRunningAndBringFront(string strHostDescription)
        {
            try
            {
                IntPtr hwndHandle = IntPtr.Zero;
                string strWindowName = strHostDescription + " - RemotePC Performance";

                hwndHandle = GetHandleWindow(strWindowName);

                // A zero handle stringifies as "0", so this test means a window was found.
                if (hwndHandle.ToString() != "0")
                {
                    if (IsIconic(hwndHandle))
                    {
                        ShowWindowAsync(hwndHandle, 9);
                    }

                    SetForegroundWindow(hwndHandle);
                    return true;
                }
                return false;
            }

            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsPerformanceCoreViewerRunningAndBringFront: " + ex.ToString());
                return false;
            }
        }

        #endregion

        #region "check PerformanceFileTransfer and Bring it to  Front if it Minimised"

        /// <summary>
        /// Same as the performance viewer check, with the window title "File Transfer to
        /// &lt;host&gt;".
        /// </summary>
        public bool IsPerformanceFTRunningAndBringFront(string strHostDescription)
        {
            try
            {
                IntPtr hwndHandle = IntPtr.Zero;
                string strWindowName = "File Transfer to " + strHostDescription;

                hwndHandle = GetHandleWindow(strWindowName);

                if (hwndHandle.ToString() != "0")
                {
                    if (IsIconic(hwndHandle))
                    {
                        ShowWindowAsync(hwndHandle, 9);
                    }

                    SetForegroundWindow(hwndHandle);
                    return true;
                }
                return false;
            }

            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsPerformanceFTRunningAndBringFront: " + ex.ToString());
                return false;
            }
        }

        #endregion

        #region "AvoidMouseOverIssue"

        /// <summary>
        /// One-shot timer: it clears AvoidMouseOverIssue and stops itself, so the flag stays set
        /// for one interval after the timer was started.
        /// </summary>
        private void AvoidMouseOverIssuetimer_Tick(object sender, EventArgs e)
        {
            AvoidMouseOverIssue = false;
            AvoidMouseOverIssuetimer.Stop();
        }
        #endregion  

        #region "ShortCut"

        /// <summary>
        /// Parses a shortcut message of the form "&lt;status&gt;|&lt;second field&gt;" and logs it.
        /// Nothing else acts on the parsed status here.
        /// </summary>
        private void onShortCutMessageRecieved(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    RPCSuiteLog.WriteLogFile("onShortCutMessageRecieved - empty string received");
                    return;
                }

                string[] msgParts = message.Split('|');
                string machineId = string.Empty;
                string strProtocol = string.Empty;

                // The second field is optional. With a message like "X" only the status part is
                // present, and the second value stays empty.
                if (msgParts.Length > 1)
                {
                    strProtocol = msgParts[1];
                }

                // Enum.Parse throws for a name that is not a ShortCutProgressStatus member. The
                // catch below turns that into a log line.
                ShortCutProgressStatus status = (ShortCutProgressStatus)Enum.Parse(typeof(ShortCutProgressStatus), msgParts[0]);
                RPCSuiteLog.WriteLogFile("onShortCutMessageRecieved , MAC ID: " + strProtocol + ", status Type: " + status.ToString() + ", protocol : " + msgParts[0]);
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception @ onMessageRecieved(): " + e.ToString());
            }
        }


        /// <summary>
        /// Runs a named-pipe server on a thread-pool task for the life of the process. Each client
        /// connection delivers one line, a machine ID, and the matching host may get its shortcut
        /// module started.
        /// </summary>
        private void StartServer()
        {
            Task.Factory.StartNew(() =>
            {
                NamedPipeServerStream pipeServer = null;
                while (true)
                {
                    try
                    {
                        // pipeServer is null at the start of every pass, because each successful
                        // pass and each exception reset it. A fresh server instance is therefore
                        // created for every client.
                        if (pipeServer == null)
                        {
                            string MachineID = null;

                            pipeServer = new NamedPipeServerStream("SuiteConnectionPipe2022");

                            // Blocks the task until a client connects. Only one client is served
                            // per instance.
                            pipeServer.WaitForConnection();
                            StreamReader reader = new System.IO.StreamReader(pipeServer);
                            // Only the first line is read. ReadLine returns null if the client
                            // closes without sending one, and that null is skipped below.
                            MachineID = reader.ReadLine();
                            Thread.Sleep(10);

                            // The pipe is released before the host lookup, so a slow lookup or UI
                            // call does not keep the next client waiting on a busy instance.
                            pipeServer.Disconnect();
                            pipeServer.Close();
                            pipeServer.Dispose();
                            pipeServer = null;


                            if (!string.IsNullOrEmpty(MachineID))
                            {

                                GroupListDataModel ShortCutHeldItem = null;

                                // Searches the primary group list first, in any status. ToList
                                // takes snapshots, and the last matching child wins if the ID
                                // appears more than once.
                                Ent_ObsColGrpHostListData.ToList().ForEach(Host =>
                                {
                                    Host.Children.ToList().ForEach(item =>
                                    {
                                        if (item.MachineID == MachineID)
                                        {
                                            ShortCutHeldItem = item;
                                        }
                                    });
                                });

                                // The cloned list is a fallback that only accepts hosts whose
                                // isStatus is "3".
                                if (ShortCutHeldItem == null)
                                {
                                    ClonedObsColGrpHostListData.ToList().ForEach(Host =>
                                    {
                                        Host.Children.ToList().ForEach(item =>
                                        {
                                            if (item.MachineID == MachineID && item.isStatus == "3")
                                            {
                                                ShortCutHeldItem = item;
                                            }
                                        });
                                    });
                                }


                                if (ShortCutHeldItem != null)
                                {
                                    // Dispatcher.Invoke runs the launch on the UI thread and
                                    // blocks this task until it completes, so shortcut requests
                                    // are handled one at a time.
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        try
                                        {
                                            // Only session numbers 4 and 15 lead to a launch, and
                                            // even then only with isStatus "3". A host from the
                                            // primary list in any other status is logged and
                                            // ignored.
                                            if (ShortCutHeldItem.SessionNo == 4)
                                            {
                                                RPCSuiteLog.WriteLogFile("MachineID From ShortCutServer " + MachineID);
                                                RPCSuiteLog.WriteLogFile("ShortCutServer " + ShortCutHeldItem.SessionNo);
                                                if (ShortCutHeldItem.isStatus == "3")
                                                {
                                                    StartShortcutModule(ShortCutHeldItem);
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("ShortCutServer return from line 1895");
                                                    return;
                                                }
                                            }
                                            else if (ShortCutHeldItem.SessionNo == 15)
                                            {
                                                RPCSuiteLog.WriteLogFile("MachineID From ShortCutServer " + MachineID);
                                                RPCSuiteLog.WriteLogFile("ShortCutServer " + ShortCutHeldItem.SessionNo);
                                                if (ShortCutHeldItem.isStatus == "3")
                                                {
                                                    StartShortcutModule(ShortCutHeldItem);
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("ShortCutServer return from line 1900");
                                                    return;
                                                }
                                            }
                                            return;
                                        }
                                        catch (Exception ex)
                                        {
                                            return;
                                        }

                                    }));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any failure the current instance is disposed and cleared, so the next
                        // pass of the endless loop opens a new pipe.
                        pipeServer?.Dispose();
                        pipeServer = null;
                    }
                }
            });
        }

        #endregion

        #region "AGENT KING CPU Monitor"

        /// <summary>
        /// Endless loop that calls GetServiceCPUusage and then sleeps 3,600,000 ms, one hour,
        /// between checks. It never returns, so it must run on its own thread.
        /// </summary>
        private void CPUMonitor()
        {
            while (true)
            {
                GetServiceCPUusage(null, null);

                Thread.Sleep(3600000);
                GC.Collect();
            }
        }

        #endregion

        #region "NETWORK MONITOR"

        /// <summary>
        /// Polls once per second, on a background thread, as long as no exception escapes. An
        /// exception ends monitoring silently. When DesktopIconClick is "true" the check is left to
        /// IsConnectedtoInternet. Otherwise the inline banner is hidden, the bInternet field is
        /// updated and the error window is closed once a connection is seen.
        /// </summary>
        private void NetWorkMonitor()
        {
            try
            {
                // The settings file is opened once, but the flag is read again on every pass, so
                // changing it switches mode within about a second.
                IniFile Inifile = new IniFile("RPCSettings.ini");

                while (true)
                {
                    if (Inifile.Read("Login", "DesktopIconClick") == "true")
                    {
                        IsConnectedtoInternet(null, null);
                    }
                    else
                    {
                        // UI elements may only be touched on the dispatcher thread. The
                        // null-conditional calls skip the update while the application is shutting
                        // down.
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            if (InternetErrorMessage.Visibility == System.Windows.Visibility.Visible)
                            {
                                InternetErrorMessage.Visibility = System.Windows.Visibility.Hidden;
                            }
                        });

                        int connectionFlags;
                        // InternetGetConnectedState comes from WinINet. When it reports false,
                        // NetworkInterface.GetIsNetworkAvailable decides instead, so any interface
                        // that is up counts as online.
                        bInternet = InternetGetConnectedState(out connectionFlags, 0);

                        if (!bInternet)
                        {
                            if (NetworkInterface.GetIsNetworkAvailable())
                            {
                                bInternet = true;
                            }
                            else
                            {
                                bInternet = false;
                            }
                        }
                        if (bInternet)
                        {
                            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                try
                                {
                                    if (IEW != null)
                                    {
                                        if (IEW.IsVisible)
                                        {
                                            IEW.Close();
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            if (IEW != null)
                                            {
                                                IEW.Close();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            });
                        }
                    }
                    // The one-second sleep sets the polling rate. GC.Collect then runs on every
                    // pass.
                    Thread.Sleep(1000);
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #region "IsNetWorkAvailable ()"
        /// <summary>
        /// Works out whether the machine is online and shows the result to the user. When offline
        /// it creates, or reactivates and raises, the single InternetErrorWindow on the UI thread.
        /// When online it closes that window if it is visible. The local bInternet shadows the
        /// field of the same name, so the NetWorkMonitor state is not changed.
        /// </summary>
        public bool IsNetWorkAvailable()
        {
            bool bInternet = false;
            int connectionFlags;
            bInternet = InternetGetConnectedState(out connectionFlags, 0);

            if (!bInternet)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    bInternet = true;
                }
                else
                {
                    bInternet = false;
                }
            }

            // Dispatcher.Invoke is synchronous, so the window has been shown or closed before the
            // result is returned.
            if (!bInternet)
            {
                try
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        // IEW holds one window that is reused. A second offline check raises the
                        // existing window rather than opening another.
                        if (IEW is null)
                        {
                            IEW = new InternetErrorWindow(this);
                            IEW.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            IEW.Topmost = true;
                            IEW.Show();

                            RPCSuiteLog.WriteLogFile("network popup showed");
                        }
                        else
                        {
                            IEW.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            IEW.WindowState = System.Windows.WindowState.Normal;
                            IEW.Activate();
                            IEW.Topmost = true;
                            IEW.Focus();

                            RPCSuiteLog.WriteLogFile("network popup activated");
                        }
                    }));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ Opening internet window [" + ex.ToString() + "]");
                }
            }
            else
            {
                try
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        if (IEW != null && IEW.IsVisible)
                        {
                            IEW.Close();
                        }
                    }));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ Closing internet window [" + ex.ToString() + "]");
                }
            }

            return bInternet;
        }

        /// <summary>
        /// Returns true when a DNS lookup of google.com gives at least one address. A resolver
        /// failure throws, and that is logged and reported as false.
        /// </summary>
        private static bool ResolveDnsServerForNetworkCheck()
        {
            bool bResolveSuccess = false;

            try
            {
                System.Net.IPAddress validate = System.Net.IPAddress.Parse("8.8.8.8");
                IPHostEntry private1 = Dns.GetHostEntry("google.com");
                if (private1.AddressList.Length > 0)
                {
                    bResolveSuccess = true;
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("####Dns not resolved");
                }
            }
            catch (Exception hje)
            {
                RPCSuiteLog.WriteLogFile("#### Error checking internet availability [" + hje.ToString() + "]");
                bResolveSuccess = false;
            }

            return bResolveSuccess;
        }

        #endregion

        #region "RecoveryAccessPasswordForVelvonor()"
        /// <summary>
        /// For one specific configured ID, writes an encrypted fixed value as the Access Password
        /// under RegSettings, but only when RPCConfig.ini is absent from App.dataPath. Other IDs,
        /// or an existing config file, leave settings unchanged.
        /// </summary>
        private void RecoveryAccessPasswordForVelvonor()
        {
            try
            {
                IniFile myIni = new IniFile("RPCSettings.ini");
                string strId = myIni.Read("ID", "General Settings").Trim();
                if (strId.Trim() == "6C946667BA51")
                {
                    if (!System.IO.File.Exists(App.dataPath + "\\RPCConfig.ini"))
                    {
                        string AccessPassword = RPCRegitryAPIs.AesHostKeyEncrypt("test");
                        myIni.Write("Access Password", AccessPassword, "RegSettings");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ RAP [" + ex.ToString() + "]");
            }
        }
        #endregion

        #region "Pno Recovery "
        /// <summary>
        /// Only for the product name "RemotePC", starts a thread-pool timer that fires at once and
        /// then every 20 seconds. While RetryCounter is under 10 it calls RetryPnoUpdate. After
        /// that it calls HDPnoUpdate once and disposes the timer.
        /// </summary>
        private void RetryPnoUpdateThread()
        {
            if (App.ProductName == "RemotePC")
            {
                try
                {
                    var startTimeSpan = TimeSpan.Zero;
                    var periodTimeSpan = TimeSpan.FromSeconds(20);

                    timer = new System.Threading.Timer((e) =>
                    {
                        // RetryCounter is not changed in this callback, so the switch to
                        // HDPnoUpdate depends on the counter being raised elsewhere.
                        if (RetryCounter < 10)
                        {
                            RetryPnoUpdate();
                        }
                        else
                        {
                            HDPnoUpdate();
                            timer.Dispose();
                        }
                    }, null, startTimeSpan, periodTimeSpan);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Timer for pnoUpdate [" + ex.ToString() + "]");
                }
            }
        }
        #endregion

        #region Codec Connection

        /// <summary>
        /// Launches the integrated performance viewer, connects to it over RPCPerformancePipe and
        /// retries until the pipe reports success. It returns at once when DesktopIconClick is not
        /// "true" or when the viewer could not be launched. It gives up after five failed pipe
        /// attempts.
        /// </summary>
        public void CodecConnection()
        {
            try
            {
                // Counts failed pipe attempts across passes of the outer loop, so the backoff
                // keeps growing over relaunches and stops after the fifth failure.
                int Conectionretry = 0;

                while (true)
                {
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        // The success flag is cleared before each launch, so the wait loop below
                        // only sees a connection made by this launch.
                        App.IsPerformancePipeConnectionSuccess = false;
                        // Any earlier integrated viewer is closed first, so only one instance
                        // exists when the new pipe connects.
                        KillPerfViewerIfRunning();
                        int retrycount = 0;
                        bool bLaunchPerfViewer = false;

                        do
                        {
                            retrycount++;

                            if (File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe"))
                            {
                                try
                                {
                                    Task PerfLaunchTask = null;
                                    CancellationTokenSource perfLaunchCTS = null;
                                    try
                                    {
                                        perfLaunchCTS = new CancellationTokenSource();
                                        var token = perfLaunchCTS.Token;
                                        // The launch runs on its own task and is waited on for at
                                        // most 5 seconds, so a slow Process.Start cannot stall
                                        // this loop for longer.
                                        PerfLaunchTask = new Task(() => PerfViewerLaunch(), token);
                                        PerfLaunchTask.Start();
                                        PerfLaunchTask.Wait(5000);

                                        if (PerfLaunchTask != null && PerfLaunchTask.Status == TaskStatus.Running)
                                        {
                                            perfLaunchCTS.Cancel();
                                        }
                                        // The launch counts as done once the wait ends, even if
                                        // the task is still running. Exceptions inside the task
                                        // are not seen here, because Wait is not followed by a
                                        // status check.
                                        bLaunchPerfViewer = true;
                                        RPCSuiteLog.WriteLogFile("CodecConnection Lauch Sucess");
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("E @ CodecConnection - PerfLaunchTask [" + ex.ToString());
                                    }
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ CodecConnection Lauch Part [" + ex.ToString() + "]");

                                    if (retrycount <= 5)
                                    {
                                        RPCSuiteLog.WriteLogFile("CodecConnection Lauch Fail case 1: " + retrycount);
                                        Thread.Sleep(10000);
                                        continue;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // While the executable is missing, the check repeats every 30
                                // seconds. Counts 1 to 10 sleep, and the 11th pass breaks, so it
                                // waits about five minutes before giving up with bLaunchPerfViewer
                                // false.
                                if (retrycount > 10)
                                {
                                    break;
                                }

                                RPCSuiteLog.WriteLogFile("CodecConnection Lauch Fail case 2: " + retrycount);
                                Thread.Sleep(30000);
                            }
                        } while (true);

                        if (bLaunchPerfViewer)
                        {

                            RPCSuiteLog.WriteLogFile("CodecConnection Lauch Pipe Start");
                            try
                            {
                                // Closes any pipe left from an earlier pass. The exception is
                                // swallowed because on the first pass pipeClient may not exist
                                // yet.
                                pipeClient.closePipe();
                            }
                            catch (Exception ex)
                            {
                            }
                            pipeClient = new RPCPerformancePipe();
                            pipeClient.Start();

                            // The handler is attached after Start. onMessageReceived is the only
                            // place shown that could set IsPerformancePipeConnectionSuccess.
                            pipeClient.MessageNotify += onMessageReceived;
                            getHandle();

                            // Polls the flag once a second. The counter passes 10 on the 11th
                            // sleep, so the wait lasts about 11 seconds.
                            int iRetryCounter = 0;
                            while (!App.IsPerformancePipeConnectionSuccess)
                            {
                                Thread.Sleep(1000);
                                iRetryCounter++;

                                if (iRetryCounter > 10)
                                {
                                    RPCSuiteLog.WriteLogFile("Pipe Connection not succeded so breaking from retry");
                                    break;
                                }
                            }

                            if (App.IsPerformancePipeConnectionSuccess)
                            {
                                break;
                            }
                            else
                            {
                                try
                                {
                                    pipeClient.closePipe();
                                }
                                catch (Exception ex)
                                {
                                }
                                RPCSuiteLog.WriteLogFile("Pipe Connection not succeded so retrying again");
                                Conectionretry++;
                                // Backoff grows by 10 seconds per failure: 10, 20, 30 and 40
                                // seconds after failures one to four. The fifth failure leaves the
                                // loop. Otherwise the outer loop kills and relaunches the viewer.
                                if (Conectionretry >= 5)
                                {
                                    RPCSuiteLog.WriteLogFile("All posibilities are closed, we cannot do anything.");
                                    break;
                                }
                                Thread.Sleep(Conectionretry * 10000);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                RPCSuiteLog.WriteLogFile("CodecConnection Lauch Pipe End");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CodecConnection(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes only performance viewers started in integration mode. Their arguments begin with
        /// the same fixed string PerfViewerLaunch passes, which also covers the store variant that
        /// appends settingsPath. A viewer the user opened without these arguments is left running.
        /// </summary>
        private void KillPerfViewerIfRunning()
        {
            try
            {
                foreach (Process RClientAppProcesses in Process.GetProcessesByName("RPCPerfViewer"))
                {
                    string strCommandLineArgsForCoreViewer = GetCommandLineArgsForPerfViewer(RClientAppProcesses);

                    if (strCommandLineArgsForCoreViewer.StartsWith("integrationMode=true xPos=50 yPos=500  integrationLevel=1", StringComparison.Ordinal))
                    {
                        // CloseMainWindow returns false when the process has no main window or the
                        // close message could not be sent. Only then is it killed.
                        if (!RClientAppProcesses.CloseMainWindow())
                        {
                            RClientAppProcesses.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ KillPerfViewerIfRunning : " + ex.ToString());
            }
        }

        /// <summary>
        /// Starts RPCPerfViewer.exe from App.InstallPath with the integration-mode arguments. For
        /// the store UI it adds a settingsPath under the local Packages folder.
        /// </summary>
        private void PerfViewerLaunch()
        {
            string cmdParam = string.Empty;
            if (WindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
            {
                string settingsDefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\";
                // The Packages path ends with a backslash, so LastIndexOf finds that last
                // character and the Substring keeps the whole path. For example,
                // "...\Local\Packages\" becomes "...\Local\Packages\RemotePC Performance Viewer\".
                string strSettingsCodecPath = settingsDefaultPath.Substring(0, settingsDefaultPath.LastIndexOf("\\") + 1) + "RemotePC Performance Viewer\\";
                cmdParam = $"integrationMode=true xPos=50 yPos=500  integrationLevel=1 settingsPath=\"{strSettingsCodecPath}\"";
            }
            else
            {
                cmdParam = "integrationMode=true xPos=50 yPos=500  integrationLevel=1";
            }

            RPCSuiteLog.WriteLogFile("RPCPerfViewer.exe cmd Param [" + cmdParam + "]");
            RPCSuiteLog.WriteLogFile($"RPCPerfViewer exe path [{App.InstallPath}RemotePCPerformance\\RPCPerfViewer.exe]");
            ProcessStartInfo CodecPro = new ProcessStartInfo($"{App.InstallPath}RemotePCPerformance\\RPCPerfViewer.exe", $"{cmdParam}");
            RPCSuiteLog.WriteLogFile("CodecConnection Lauch before");
            Process.Start(CodecPro);
            RPCSuiteLog.WriteLogFile("CodecConnection Lauch after");
        }

        /// <summary>
        /// Returns only the arguments part of a viewer's command line, or an empty string if
        /// reading it fails. ExtractCommandLineFromWin32 supplies the full line. For
        /// "\"&lt;InstallPath&gt;RemotePCPerformance\RPCPerfViewer.exe\" integrationMode=true ..."
        /// the Replace calls remove the path and quotes and Trim drops the leading space, leaving
        /// "integrationMode=true ...".
        /// </summary>
        private string GetCommandLineArgsForPerfViewer(Process process)
        {
            try
            {
                // Replace is case-sensitive. If the path in the command line differs in case from
                // App.InstallPath, it stays in the result, and KillPerfViewerIfRunning's prefix
                // check then fails for that process.
                return ExtractCommandLineFromWin32(process).Replace(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe", "").Replace("\"", "").Trim();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetCommandLineArgsForPerfViewer : " + ex.ToString());
            }

            return string.Empty;
        }
        #endregion

        #region "CloseShortcutServerConnection"
        /// <summary>
        /// Aborts ShortCutServerThread if it is still running. Errors are logged.
        /// </summary>
        void CloseShortcutServerConnection()
        {
            try
            {
                if (ShortCutServerThread != null)
                {
                    if (ShortCutServerThread.IsAlive)
                    {
                        ShortCutServerThread.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ CloseShortcutServerConnection [" + ex.ToString() + "]");
            }
        }
        #endregion

        #region "CloseCodecConnection"
        /// <summary>
        /// Stops the codec loop before closing the viewer, so CodecConnection cannot relaunch it
        /// during shutdown. It then asks the viewer to exit through the pipe, waits 100 ms, kills
        /// any integrated viewer still present and aborts the thread again if it survived.
        /// </summary>
        void CloseCodecConnection()
        {
            try
            {
                if (CodecConnectionThread != null)
                {
                    if (CodecConnectionThread.IsAlive)
                    {
                        CodecConnectionThread.Abort();
                    }
                }
                // If pipeClient is null or the call throws, the catch logs the error and the kill
                // step below is skipped.
                pipeClient.ExitApplication();
                Thread.Sleep(100);
                KillPerfViewerIfRunning();

                if (CodecConnectionThread != null)
                {
                    if (CodecConnectionThread.IsAlive)
                    {
                        CodecConnectionThread.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseCodecConnection(): " + ex.ToString());
            }
        }
        #endregion
    }
}
