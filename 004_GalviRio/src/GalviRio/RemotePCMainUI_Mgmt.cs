/*
 * Holds the main window's static mode flags, a per-scheduler host pool, the lock objects, small
 * click handlers and the routine that decides what the main window shows when opened. A
 * SchedulerConnectionPool is built once per scheduler uid: its constructor collects the
 * scheduler's supported hosts, shuffles them and puts the user's previously connected host first.
 * Each call to GetNextSchedulerHostToConnect then takes candidates off the front and checks them
 * until one is usable or the list runs out. OpenMainUI lets only one run proceed at a time,
 * picking a login view, a configuration view, a status window or simply raising the window.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.ComponentModel;
using GalviRio.Properties;
using ListView = System.Windows.Controls.ListView;
using Microsoft.Win32;
using System.Management;
using System.Windows.Controls;
using ListViewItem = System.Windows.Controls.ListViewItem;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using CheckBox = System.Windows.Controls.CheckBox;
using System.Windows.Interop;


namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Variables

        public static bool IsCustomDeployment = false;
        public static bool IsPolicyAppliedWithCustomDeployment = false;
        public static bool IsPolicyAppliedFromSettings = false;
        public static bool IsCallApplyPolicySettingsFromApp = false;
        public static bool bProxyTopicDifferent = false;
        /// <summary>
        /// Keeps an ordered list of candidate machine IDs that GetNextSchedulerHostToConnect uses
        /// up, so one pool walks each host at most once.
        /// </summary>
        public class SchedulerConnectionPool
        {
            string ResourceSchedulerUid = string.Empty;
            List<string> HostsMachineIDList = new List<string>();

            public SchedulerConnectionPool(string resourceSchedulerUid)
            {
                ResourceSchedulerUid = resourceSchedulerUid;

                // Fetch previous connected host for the scheduler.
                string strCurrentLoggedUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // The saved host key combines a fixed prefix with the scheduler uid, and the
                // lookup also uses the user name read on the line above.
                string previousConnectedHost = ConfigurationIniFile.GetInstance.Read("PreviousConnectionPoolHost_" + ResourceSchedulerUid, strCurrentLoggedUsername);

                var availableHosts = new List<string>();
                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                {
                    var host = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler.FirstOrDefault(y => y.ResourceSchedulerUid == resourceSchedulerUid);
                    if (host != null)
                    {
                        // Only child hosts that pass VersionCheckForSchedulerHostSupport are kept.
                        // If the collection is null or no entry has this uid, the list stays
                        // empty.
                        availableHosts = host.Children.Where(x=> RemotePCMainUI.GetInstance.VersionCheckForSchedulerHostSupport(x.HostOS, x.iHostVersion)).Select(y => y.MachineID).ToList();
                    }
                }

                // Randomize the pool and add last connected host at top.
                if (availableHosts != null && availableHosts.Any())
                {
                    var random = new Random();
                    // Sorting by a fresh random key shuffles the hosts. For example, A,B,C might
                    // become C,A,B.
                    var randomizeHostpool = availableHosts.OrderBy(x => random.Next()).ToList();

                    if (!string.IsNullOrEmpty(previousConnectedHost))
                    {
                        // Removing the saved host before inserting it keeps it from appearing
                        // twice. For example, with C,A,B and saved host B, the result is B,C,A.
                        // The saved host is inserted even if it is not in the filtered list.
                        if(randomizeHostpool.Contains(previousConnectedHost))
                        {
                            randomizeHostpool.Remove(previousConnectedHost);
                        }

                        randomizeHostpool.Insert(0, previousConnectedHost);
                    }

                    // With no available hosts this step is skipped, so the list stays empty and
                    // even the saved host is not added.
                    HostsMachineIDList = randomizeHostpool;
                }
            }

            /// <summary>
            /// nextHostItem is assigned only when Success or Running is returned. On Failed the
            /// caller's value is left as it was.
            /// </summary>
            public SchedulerHostAvailability GetNextSchedulerHostToConnect(ref RemoteHostModel nextHostItem)
            {
                // The loop runs over a copy because the loop body removes entries from
                // HostsMachineIDList.
                foreach (var hostMachineId in HostsMachineIDList.Select(x => x).ToList())
                {
                    var hostItem = RemotePCMainUI.GetInstance.CompleteHostListScheduler.FirstOrDefault(x => x.MachineID == hostMachineId && x.ResourceSchedulerUid == ResourceSchedulerUid);
                    if (hostItem != null)
                    {
                        var availability = ValidateSchedulerHostForConnection(hostItem);
                        if (availability == SchedulerHostAvailability.Success
                            || availability == SchedulerHostAvailability.Running)
                        {
                            nextHostItem = hostItem;
                            // The chosen host is removed, so the next call moves on to the
                            // following candidate.
                            HostsMachineIDList.Remove(hostMachineId);
                            return availability;
                        }
                    }

                    // IDs that cannot be found in CompleteHostListScheduler, or that fail
                    // validation, are also dropped, so they are never retried in this pool.
                    HostsMachineIDList.Remove(hostMachineId);
                }

                return SchedulerHostAvailability.Failed;
            }

            /// <summary>
            /// The checks run in a fixed order: a viewer already open for the host name, then a
            /// non-empty DisplayMessage, then a status other than 1, then "-cb" in the OS version,
            /// then the concurrent-session check. The first check that matches decides the result.
            /// </summary>
            private SchedulerHostAvailability ValidateSchedulerHostForConnection(RemoteHostModel hostItem)
            {
                //Check:1 If connection is running,bring it to front and abort scheduler connection.
                if (CommonMethods.GetInstance.IsClassicCoreViewerRunningAndBringFront(hostItem.HostName) ||
                    CommonMethods.GetInstance.IsPerformanceCoreViewerRunningAndBringFront(hostItem.HostName))
                {
                    return SchedulerHostAvailability.Running;
                }

                // A host that still carries a display message is also reported as Running rather
                // than Failed.
                if (!string.IsNullOrEmpty(hostItem.DisplayMessage))
                {
                    return SchedulerHostAvailability.Running;
                }

                //Check:2 Basic Host State Check.
                if (hostItem.HostStatus != 1)
                {
                    return SchedulerHostAvailability.Failed;
                }

                if (hostItem.HostOSVersion.Contains("-cb"))
                {
                    return SchedulerHostAvailability.Failed;
                }

                //Check:3 Check if host is locked.
                if (RemotePCMainUI.GetInstance.IsConcurrentSessionDisable(hostItem))
                {
                    return SchedulerHostAvailability.Failed;
                }

                return SchedulerHostAvailability.Success;
            }
        }


        private static object _lockObjectPerfViewersConnections = new object();
        private static object _lockErrorObject = new object();
        private static readonly object _lockPerformanceSessionDetailsObject = new object();
        private static readonly object _lockSessionTimerObject = new object();
        private static object _lockGetHostStateDetailsObject = new object();
        private static object _lockActiveSessionDetailsObject = new object();
        private static object _lockActiveAttendedSessionDetailsObject = new object();
        /// <summary>
        /// -1 and -2 are the Win32 SetWindowPos insert-after values for topmost and non-topmost
        /// placement.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private static object _lockObjectForMainUI = new object();
        private static RemotePCMainUI instance = null;

        public static readonly Object _enquelockObject = new Object();
        private static object _lockObjectSelection = new object();
        private static object _wslockObject = new object();
        private static object _lockHostAuthenticationWindowObject = new Object();

        #endregion

        private static object _lockXMLObject = new object();
        private static object _lockRMXMLObject = new object();
        private static object _lockCMDXMLObject = new object();
        private static object _cwDebounceLock = new object();
        private static readonly TimeSpan _cwDebouncInterval = TimeSpan.FromSeconds(2);

        private void ConfigureAlwaysONClick()
        {
            ShowHostConfigurationStatusWindow();
        }

        private void ConfigNamelbl_Click()
        {
            DisplayUserControl(UserControlTypes.ConfigureAlwaysON);
        }

        private void UserNamelbl_Click()
        {
            DisplayUserControl(UserControlTypes.UserLogin);
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it, and exceptions are caught and
        /// logged inside. Wait(0) does not block: a call made while another run holds the semaphore
        /// is logged and dropped. The early return happens before the try, so a skipped call never
        /// releases a permit it did not take.
        /// </summary>
        public async void OpenMainUI(bool bOpenControl)
        {
            if (!_openMainUISemaphore.Wait(0))
            {
                Log.WriteLogFile("OpenMainUI skipped - already in progress");
                return;
            }
            try
            {
                Log.WriteLogFile("OpenMainUI Start");
                bool bMachineConfigured = false;

                try
                {
                    bool isRegularHost = IsRegularHost();

                    bool isUserLoggedIn = IsUserLoggedIn();

                    // The configured state is queried only for a regular host when bOpenControl is
                    // false; in every other case it stays false.
                    if (isRegularHost && !bOpenControl)
                    {
                        bMachineConfigured = IsMachineConfigured();
                    }

                    // The window is raised unless all three hold: regular host, bOpenControl false
                    // and machine configured. Only that combination reaches the else branch.
                    if (!(isRegularHost && !bOpenControl && bMachineConfigured))
                    {
                        // ConfigureAwait(true) resumes on the captured context, so the code after
                        // the await continues on the calling thread's context.
                        await BringWindowToFrontAsync().ConfigureAwait(true);
                    }
                    else
                    {
                        if (isUserLoggedIn)
                        {
                            if (bMachineConfigured)
                            {
                                // Invoke runs the delegate on the UI thread and waits for it. The
                                // null-conditional operators make it do nothing when there is no
                                // current application or dispatcher.
                                Application.Current?.Dispatcher?.Invoke(delegate { ShowHostConfigurationStatusWindow(); });
                            }
                            else
                            {
                                Application.Current?.Dispatcher?.Invoke(delegate { DisplayUserControl(UserControlTypes.ConfigureAlwaysON); });
                                await BringWindowToFrontAsync().ConfigureAwait(true);
                            }
                        }
                        else
                        {
                            // A user who is not logged in gets the login control, and the window
                            // is brought forward to show it.
                            Application.Current?.Dispatcher?.Invoke(delegate { DisplayUserControl(UserControlTypes.UserLogin); });
                            await BringWindowToFrontAsync().ConfigureAwait(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This inner catch lets the "OpenMainUI End" line still be logged after a
                    // failure.
                    Log.WriteLogFile("E @ MainUI OMUI  [" + ex.ToString() + "]");
                }
                Log.WriteLogFile("OpenMainUI End");

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MainUI - OpenMainUI : " + ex.ToString());
            }
            finally
            {
                // Releasing here, after the whole body has run, allows the next OpenMainUI call to
                // proceed.
                _openMainUISemaphore.Release();
            }
        }
    }
}
