/*
 * Picks hosts to connect to for a resource scheduler and chooses which screen the main window
 * opens with. The nested pool builds its list once, when it is constructed. It takes the machine
 * IDs of the scheduler's child hosts that pass a version check, shuffles them, and puts the host
 * last connected for that scheduler first. GetNextSchedulerHostToConnect walks that list, checks
 * each host, and drops every ID it tries, so repeated calls move through the pool and return
 * Failed once it is empty. OpenMainUI chooses between login, configuration and status screens, and
 * a semaphore makes overlapping calls skip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.PerformanceData;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using RemotePCUI.CommonClasses;
using GalviRio.Properties;
using WebSocketSharp;
using WebSocketSharp.Net;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using CheckState = System.Windows.Forms.CheckState;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;
using TextBox = System.Windows.Controls.TextBox;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;
using ToolTip = System.Windows.Controls.ToolTip;
using Window = System.Windows.Window;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        public class SchedulerConnectionPool
        {
            /// <summary>
            /// Scheduler uid given to the constructor; lookups in GetNextSchedulerHostToConnect
            /// must match it as well as the machine ID.
            /// </summary>
            string ResourceSchedulerUid = string.Empty;
            /// <summary>
            /// Remaining candidate machine IDs, first to last; entries are removed as they are
            /// tried, and nothing adds to the list after construction.
            /// </summary>
            List<string> HostsMachineIDList = new List<string>();

            public SchedulerConnectionPool(string resourceSchedulerUid)
            {

                ResourceSchedulerUid = resourceSchedulerUid;

                string pUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                // The last connected host is stored per scheduler uid, with the username read just
                // above as the other key.
                var LastConnectedHost = ConfigurationIniFile.GetInstance.Read("PreviousConnectionPoolHost_" + ResourceSchedulerUid, pUsername);

                List<string> SchedulerMachineIDList = new List<string>();

                // If the scheduler collection is null or has no entry for this uid, the list stays
                // empty and the pool stays empty, so GetNextSchedulerHostToConnect returns Failed
                // at once.
                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                {
                    var pHostObj = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler.FirstOrDefault(y => y.ResourceSchedulerUid == resourceSchedulerUid);

                    if (pHostObj != null)
                    {
                        // Only children that pass VersionCheckForSchedulerHostSupport for their
                        // HostOS and iHostVersion become candidates.
                        SchedulerMachineIDList = pHostObj.Children.Where(x => RemotePCMainUI.GetInstance.VersionCheckForSchedulerHostSupport(x.HostOS, x.iHostVersion))
                            .Select(y => y.MachineID).ToList();
                    }
                }

                if (SchedulerMachineIDList != null && SchedulerMachineIDList.Any())
                {
                    Random random = new Random();
                    // Sorting by a fresh random key per element shuffles the IDs, so the order
                    // differs from one pool to the next.
                    var pMachineIDList = SchedulerMachineIDList.OrderBy(x => random.Next()).ToList();

                    // The last host goes first whether or not it passed the filter. For example,
                    // [B,A,C] with last A becomes [A,B,C], and with last D it becomes [D,B,A,C].
                    if (!string.IsNullOrEmpty(LastConnectedHost))
                    {
                        if (pMachineIDList.Contains(LastConnectedHost))
                        {
                            pMachineIDList.Remove(LastConnectedHost);
                        }

                        pMachineIDList.Insert(0, LastConnectedHost);
                    }

                    HostsMachineIDList = pMachineIDList;
                }
            }

            public SchedulerHostAvailability GetNextSchedulerHostToConnect(ref RemoteHostModel nextHostItem)
            {
                // Iterates over a copy because the loop removes IDs from HostsMachineIDList, and
                // changing the list being enumerated would throw.
                var machineIDList = HostsMachineIDList.Select(x => x).ToList();

                foreach (var machineID in machineIDList)
                {
                    // A null result means no host has both this machine ID and this scheduler uid;
                    // that ID is then dropped at the bottom of the loop.
                    var hostItem = RemotePCMainUI.GetInstance.CompleteHostListScheduler.FirstOrDefault(x => x.MachineID == machineID && x.ResourceSchedulerUid == ResourceSchedulerUid);

                    if (hostItem != null)
                    {
                        var hostCheckResult = ValidateSchedulerHostForConnection(hostItem);

                        // A Running result is also returned with its host, so the caller must
                        // check the returned value and not just nextHostItem.
                        if (hostCheckResult == SchedulerHostAvailability.Success || hostCheckResult == SchedulerHostAvailability.Running)
                        {
                            nextHostItem = hostItem;
                            // Any IDs after this one stay in the pool for the next call.
                            HostsMachineIDList.Remove(machineID);

                            return hostCheckResult;
                        }
                    }

                    HostsMachineIDList.Remove(machineID);
                }

                return SchedulerHostAvailability.Failed;
            }

            /// <summary>
            /// Checks run in order and the first match decides. A host open in either viewer, or
            /// one with a non-empty DisplayMessage, counts as Running. After that, HostStatus other
            /// than 1, "-cb" in HostOSVersion, or disabled concurrent sessions each give Failed.
            /// </summary>
            private SchedulerHostAvailability ValidateSchedulerHostForConnection(RemoteHostModel hostItem)
            {
                if (CommonMethods.GetInstance.IsClassicCoreViewerRunningAndBringFront(hostItem.HostName) ||
                        CommonMethods.GetInstance.IsPerformanceCoreViewerRunningAndBringFront(hostItem.HostName))
                {
                    return SchedulerHostAvailability.Running;
                }

                if (!string.IsNullOrEmpty(hostItem.DisplayMessage))
                {
                    return SchedulerHostAvailability.Running;
                }

                if (hostItem.HostStatus != 1)
                {
                    return SchedulerHostAvailability.Failed;
                }

                if (hostItem.HostOSVersion.Contains("-cb"))
                {
                    return SchedulerHostAvailability.Failed;
                }

                if (RemotePCMainUI.GetInstance.IsConcurrentSessionDisable(hostItem))
                {
                    return SchedulerHostAvailability.Failed;
                }

                return SchedulerHostAvailability.Success;
            }
        }
        
        private async void OpenMainUI(bool bOpenControl = false)
        {
            // Wait(0) does not block: a second call made while one is still running logs and
            // returns. That return comes before the try, so the finally never releases a count it
            // did not take.
            if (!_openMainUISemaphore.Wait(0))
            {
                Log.WriteLogFile("OpenMainUI skipped - already in progress");
                return;
            }

            try
            {
                Log.WriteLogFile("OpenMainUI Start");
                
                try
                {
                    bool isRegularHost = IsRegularHost();
                    bool isUserLoggedIn = IsUserLoggedIn();
                    bool isMachineConfigured = false;

                    // IsMachineConfigured is called only for a regular host without bOpenControl;
                    // otherwise it stays false, so the status-window branch can only be reached in
                    // that case.
                    if (isRegularHost && !bOpenControl)
                        isMachineConfigured = IsMachineConfigured();
                    
                    // A regular, unconfigured host opened without bOpenControl only has its window
                    // brought forward; the login check does not run for it.
                    if (isRegularHost && !bOpenControl && !isMachineConfigured)
                    {
                        await BringWindowToFrontAsync();
                    }
                    else if (!isUserLoggedIn)
                    {
                        // UI changes go through the dispatcher; if Application.Current is null,
                        // the control is not shown.
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            DisplayUserControl(UserControlTypes.UserLogin, null, true);
                        });

                        await BringWindowToFrontAsync();
                    }
                    else if (isMachineConfigured)
                    {
                        // A configured host with a logged-in user gets the status window, and this
                        // branch does not bring the window to the front.
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            ShowHostConfigurationStatusWindow(false);
                        });
                    }
                    else
                    {
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                        });
                        await BringWindowToFrontAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the checks or screens are logged here, so the "End" line below
                    // is still written.
                    Log.WriteLogFile("E @ MainUI OMUI  [" + ex + "]");
                }
                
                Log.WriteLogFile("OpenMainUI End");
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ MainUI - OpenMainUI : " + e);
            }
            finally
            {
                _openMainUISemaphore.Release();
            }
        }
    }
}
