/*
 * Keeps the main window's host list in step with host-list files written elsewhere, and offers a
 * version-update prompt. Background listener loops block on named global events. When one is
 * signalled, they read a per-user file named from the Base64 of the stored username and compare
 * its trimmed text with App.LastReadHostList; only on a change do they put a refresh onto the UI
 * dispatcher. ManualRefresh reads the same file, then on the UI thread replaces the four host
 * collections with fresh ones from m_rpcViewer, putting the old contents back when a fetch returns
 * nothing after a connection loss or agent removal. The preventDoubleRefresh flag is held for the
 * whole of ManualRefresh's UI work so the listeners skip their refreshes meanwhile, and every file
 * read goes through CommonUtilityFunctions._lockObject.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using WebSocketSharp;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using MessageBox = System.Windows.MessageBox;
using Process = System.Diagnostics.Process;
using ToolTip = System.Windows.Controls.ToolTip;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region System Events

        #region Window Events

        /// <summary>
        /// Compares the server's published version with the installed one and, when the server's is
        /// higher, shows a VersionUpdate window on the UI thread. Each version string becomes an
        /// integer by replacing every '.' with '0', so "1.2.3" becomes 10203 and "1.2.4" becomes
        /// 10204, and the two integers are compared numerically. Any exception, including a
        /// non-numeric string rejected by Convert.ToInt32, is logged and no prompt appears.
        /// </summary>
        private void CheckForUpdateVersion()
        {

            try
            {
                // Both start at zero so that when either version string is missing the test below
                // is 0 > 0 and nothing is shown.
                int NewVersion = 0, CrrntVersion = 0;

                string sVersion = CommonUtilityFunctions.GetRPCVersion("https://updates.example/rpcnew/getOSVersion?os=win-new");
                // The same request is repeated once when the first call returns null or empty; if
                // the second is also empty, NewVersion stays 0.
                if (string.IsNullOrEmpty(sVersion))
                {
                    sVersion = CommonUtilityFunctions.GetRPCVersion("https://updates.example/rpcnew/getOSVersion?os=win-new");

                }


                // The installed version comes from the "ProductVersion" key of the "General
                // Settings" ini section and is kept on App, where other code can read it.
                App.CurrentInstalledSetupVersion = ini.Read("ProductVersion", "General Settings");
                if (!string.IsNullOrEmpty(App.CurrentInstalledSetupVersion) && !string.IsNullOrEmpty(sVersion))
                {
                    // Only the text after the first space is treated as the version, e.g. "Version
                    // 1.2.3" gives "1.2.3". With no space, IndexOf returns -1 and Substring(0)
                    // keeps the whole string.
                    int vindexofSpceesetup = App.CurrentInstalledSetupVersion.IndexOf(' ');
                    string CrrntVersionsetup = App.CurrentInstalledSetupVersion.Substring(vindexofSpceesetup + 1);
                    // Swapping each dot for a zero keeps the digits in segment order, so the
                    // comparison below ranks versions by the resulting whole number, e.g. 10203
                    // against 10204.
                    NewVersion = Convert.ToInt32(sVersion.Replace('.', '0'));
                    CrrntVersion = Convert.ToInt32(CrrntVersionsetup.Replace('.', '0'));
                }

                if (NewVersion > CrrntVersion)
                {
                    // A window is created only when App.VU holds none; otherwise this pass does
                    // nothing visible.
                    if (App.VU == null)
                    {
                        // WPF windows belong to the thread that builds them, so creation is done
                        // on the dispatcher. Invoke waits until the window exists, so App.VU is
                        // set before the Show calls below are sent.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                        {
                            App.VU = new VersionUpdate(true);
                        });
                        string sVal = string.Empty;
                        // ReadDateFromIni returns a flag and also hands back a value. The window
                        // is shown when the flag is true, or when it is false and the returned
                        // value is empty. A false flag with a non-empty value shows nothing.
                        if (CommonUtilityFunctions.ReadDateFromIni(out sVal))
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                            {
                                App.VU.Show();
                            });

                        }
                        else if (String.IsNullOrEmpty(sVal))
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                            {

                                App.VU.Show();
                            });

                        }

                    }
                    // App.VU is cleared after the prompt path, whether or not the window was
                    // shown, so the null check above passes on the next call and a new window is
                    // built.
                    App.VU = null;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at CheckForUpdateVersion: " + ex.Message);
            }
        }
        /// <summary>
        /// Worker loop that waits on the named manual-reset event "Global\\RPCRefresh". The
        /// "Global\\" prefix places the event in the machine-wide kernel namespace, so other
        /// processes can signal it. Each signal reads the full ".rpc" host-list file and, when its
        /// trimmed text differs from App.LastReadHostList, queues DoAutoRefresh on the UI thread. A
        /// ThreadAbortException ends the loop; other errors are logged and the wait resumes.
        /// </summary>
        private void AutoRefresh()
        {
            // Opens the event if it already exists, or creates it unsignalled. A manual-reset
            // event stays signalled until someone resets it, so without the Reset in the finally
            // block WaitOne would return at once on every pass and the loop would spin.
            EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRefresh");


            while (true)
            {
                try
                {
                    eventWaitHandle.WaitOne();
                    // Invoke runs synchronously, so the margin change has been applied on the UI
                    // thread before the file is read.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                    {
                        // The margin is zeroed only when the list height is exactly 360; any other
                        // height leaves the margin as it is.
                        if (HostListView.Height == 360)
                        {
                            HostListView.Margin = new Thickness(0, 0, 0, 0);
                        }
                    });

                    // Nothing is read unless the "Login" key in the "DesktopIconClick" section is
                    // the exact text "true".
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        string latestHostList = string.Empty;
                        try
                        {
                            string username = string.Empty;


                            username = ini.Read("Username", "DesktopIconClick");


                            if (!string.IsNullOrEmpty(username))
                            {
                                // The file name is the Base64 of the UTF-8 username with ".rpc"
                                // appended under App.dataPath, e.g. "ab" gives "YWI=.rpc".
                                // ManualRefresh and the incremental listeners build their names
                                // the same way.
                                string path1 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                                if (System.IO.File.Exists(App.dataPath + path1 + ".rpc"))
                                {
                                    string sHostList = string.Empty;
                                    // The read is done under the shared lock, so it does not
                                    // overlap with any other code that holds _lockObject around
                                    // this file.
                                    lock (CommonUtilityFunctions._lockObject)
                                    {
                                        sHostList = System.IO.File.ReadAllText(App.dataPath + path1 + ".rpc");
                                    }
                                    // An empty file leaves latestHostList empty. That still
                                    // differs from a non-empty last list and so still triggers a
                                    // refresh.
                                    if (!string.IsNullOrEmpty(sHostList))
                                    {
                                        latestHostList = sHostList;
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("File " + App.dataPath + path1 + ".rpc not found");
                                }

                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile(".rpc file not found for user [" + username + "]");
                            }
                        }
                        catch (Exception ex1)
                        {
                            RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex1.Message);
                        }

                        // The refresh runs only when the trimmed text has changed. A file whose
                        // content matches the last one read is ignored, so repeated signals for
                        // the same content cost nothing on the UI thread.
                        if (String.Compare(latestHostList.Trim(), App.LastReadHostList.Trim()) != 0)
                        {
                            // Skipped while ManualRefresh's UI work is running, because it holds
                            // this flag true for its whole duration.
                            if (!preventDoubleRefresh)
                            {
                                // BeginInvoke queues the work at DataBind priority and returns at
                                // once, so this loop goes back to waiting without blocking on the
                                // UI. latestHostList is declared inside the loop, so each queued
                                // delegate sees the text from its own signal.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
                                {
                                    // For this sentinel text the account-cancel handler is started
                                    // on its own thread, and nothing else in this refresh happens.
                                    if (latestHostList.Trim() == "cancelled user")
                                    {
                                        new System.Threading.Thread(HandleAccountCancelMsg).Start();

                                        return;
                                    }
                                    else
                                    {
                                        this.Cursor = Cursors.Wait;


                                        DoAutoRefresh();

                                        // For these two sentinel texts the refresh still runs
                                        // first. The host-removed handler is then started on its
                                        // own thread, and LastReadHostList is left unchanged.
                                        if (latestHostList.Trim() == "removed host" || latestHostList.Trim() == "invalid token crash")
                                        {
                                            new System.Threading.Thread(HandleHostRemovedMsg).Start();

                                        }
                                        else if (latestHostList.Trim() != "No Hosts")
                                        {
                                            // Storing the trimmed text is what lets the comparison
                                            // above ignore the next identical file.
                                            App.LastReadHostList = latestHostList.Trim();
                                        }
                                        else
                                        {

                                            // "No Hosts" is stored as an empty host_details JSON
                                            // document rather than as the sentinel text itself.
                                            if (!String.IsNullOrEmpty(latestHostList))
                                            {
                                                App.LastReadHostList = "{\"type\":\"host_details\",\"host_details\":[]}";
                                            }
                                        }

                                        this.Cursor = Cursors.Arrow;
                                    }
                                });
                            }
                        }
                    }
                }
                catch (ThreadAbortException abortException)
                {
                    // An abort leaves the loop; the finally block still resets the event on the
                    // way out.
                    break;
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent: " + ex.Message);
                }
                finally
                {
                    // Runs after every pass, including passes that ended in a logged error, so the
                    // next WaitOne blocks until a new signal arrives.
                    eventWaitHandle.Reset();
                }
            }
        }

        /// <summary>
        /// Listener for incremental updates on the event "Global\\RPCIncRefreshSuite". It reads the
        /// ".rpc_inc" file and calls DoRefreshForIncremental on the UI thread when the file's text
        /// differs from App.LastReadHostList. The inner loop handles one signal per pass and keeps
        /// going after logged errors. The outer loop recreates the handle after a setup failure and
        /// gives up after the fifth.
        /// </summary>
        private void ViewerAutoRefreshForIncremental()
        {
            // Counts event-setup failures over the life of this thread. It is never reset, so five
            // failures in total end the listener even if they are far apart.
            int counter_v_IAR = 0;

            while (true)
            {
                // Null at the start of each outer pass, so after a failure the handle is created
                // or opened again.
                EventWaitHandle eventWaitHandle = null;
                try
                {
                    while (true)
                    {
                        //first we need to create instance globally
                        if(eventWaitHandle == null)
                        {
                            // The access rule grants Everyone Modify and Synchronize, so processes
                            // running under other accounts can both set the event and wait on it.
                            EventWaitHandleSecurity eventWaitHandleSecurty = new EventWaitHandleSecurity();
                            EventWaitHandleAccessRule rule = new
                           EventWaitHandleAccessRule("Everyone", EventWaitHandleRights.Modify |
                                     EventWaitHandleRights.Synchronize, AccessControlType.Allow);
                            eventWaitHandleSecurty.AddAccessRule(rule);
                            try
                            {
                                bool eventMod = false;
                                // AutoReset means a successful wait clears the signal by itself.
                                // The out flag reports whether this call created the event or
                                // opened an existing one.
                                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCIncRefreshSuite", out eventMod, eventWaitHandleSecurty);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // The constructor throws UnauthorizedAccessException when the
                                // named event already exists with security this account may not
                                // apply. In that case the existing event is opened with only the
                                // rights needed to wait and signal. Any exception from
                                // OpenExisting escapes to the outer catch.
                                eventWaitHandle = EventWaitHandle.OpenExisting("Global\\RPCIncRefreshSuite", EventWaitHandleRights.Modify |
                                     EventWaitHandleRights.Synchronize);
                            }
                        }

                        try
                        {
                            //here we need to listen for event
                            RPCSuiteLog.WriteLogFile("RPCIncRefreshSuite: Waiting");
                            // Setup code sits outside this try, so its failures reach the outer
                            // catch and the retry counter, while failures from here on are logged
                            // and the same handle is reused.
                            eventWaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("RPCIncRefreshSuite Received");
                            // Clears any signal that arrived while the wait was returning, so a
                            // burst of signals is handled as one pass.
                            eventWaitHandle.Reset();
                            // While IgnoreAutoRefresh is set, signals are consumed and dropped
                            // without reading the file.
                            if (IgnoreAutoRefresh)
                                //Agent send 3 messages one after other we should process only one.
                                continue;
                            // Counts read failures for this one signal only; it starts at zero on
                            // every pass.
                            int counter = 0;

                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                string IncHostList = string.Empty;
                                // This loop runs at most twice. A thrown read error retries once,
                                // and after the second failure the loop gives up with whatever
                                // IncHostList holds, which is empty unless an earlier try set it.
                                while (true)
                                {
                                    try
                                    {
                                        string username = ini.Read("Username", "DesktopIconClick");
                                        // The same Base64-of-username naming as the full list,
                                        // with ".rpc_inc" appended.
                                        string path1 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                                        string inc_filename = App.dataPath + path1 + ".rpc_inc";


                                        if (File.Exists(inc_filename))
                                        {
                                            string sHostList = string.Empty;
                                            lock (CommonUtilityFunctions._lockObject)
                                            {
                                                sHostList = File.ReadAllText(inc_filename);
                                                RPCSuiteLog.WriteLogFile("latest incremental List: " + sHostList.Trim());
                                            }
                                            // An empty file is only logged and leaves IncHostList
                                            // empty.
                                            if (string.IsNullOrEmpty(sHostList))
                                            {
                                                RPCSuiteLog.WriteLogFile("No incremental hostlist to read from (empty file)");
                                            }
                                            else
                                            {
                                                IncHostList = sHostList;
                                            }
                                        }
                                        else
                                        {
                                            // When the file is missing, it is checked twice more,
                                            // one second apart, which covers a writer that signals
                                            // before the file exists. After two misses IncHostList
                                            // stays empty.
                                            RPCSuiteLog.WriteLogFile("File " + App.dataPath + path1 + ".rpc_inc not found");
                                            // retry the file condition within 1 second for 2 times

                                            for (int i = 0; i < 2; i++)
                                            {
                                                System.Threading.Thread.Sleep(1000);
                                                inc_filename = App.dataPath + path1 + ".rpc_inc";
                                                if (File.Exists(inc_filename))
                                                {
                                                    RPCSuiteLog.WriteLogFile("File " + App.dataPath + path1 + ".rpc_inc found");

                                                    string sHostList = string.Empty;
                                                    lock (CommonUtilityFunctions._lockObject)
                                                    {
                                                        sHostList = File.ReadAllText(inc_filename);
                                                        RPCSuiteLog.WriteLogFile("latest incremental List: " + sHostList.Trim());
                                                    }
                                                    if (string.IsNullOrEmpty(sHostList))
                                                    {
                                                        RPCSuiteLog.WriteLogFile("No incremental hostlist to read from (empty file)");
                                                    }
                                                    else
                                                    {
                                                        IncHostList = sHostList;
                                                    }
                                                    // Leaves the retry loop as soon as the file is
                                                    // found, whether or not it had content.
                                                    break;
                                                }
                                            }
                                        }

                                        // No need to increment counter here as thread is running in background, taking no break
                                        break;
                                    }
                                    catch (Exception ex1)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex1.Message);
                                        // First failure: counter becomes 1, 1 < 2, so the read is
                                        // tried again. Second failure: counter becomes 2, so it is
                                        // reset to 0 and the loop ends.
                                        counter++;
                                        if (counter < 2)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            counter = 0;
                                            break;
                                        }
                                    }

                                }

                                // The change test and the preventDoubleRefresh check are combined
                                // here. An empty result still counts as a change when the last
                                // list was not empty.
                                if (String.Compare(IncHostList.Trim(), App.LastReadHostList.Trim()) != 0 && !preventDoubleRefresh)
                                {
                                    RPCSuiteLog.WriteLogFile("Auto Refresh will be executed for Incremental");

                                    // Queued without waiting. IncHostList is declared per signal,
                                    // so each queued delegate uses the text read for its own
                                    // signal.
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
                                    {
                                        // A cancelled account starts the cancel handler on its own
                                        // thread and skips the refresh.
                                        if (IncHostList.Trim() == "cancelled user")
                                        {
                                            new System.Threading.Thread(HandleAccountCancelMsg).Start();
                                            return;
                                        }
                                        else
                                        {
                                            // Checked again on the UI thread because the flag may
                                            // have been set after this signal was accepted.
                                            if (!IgnoreAutoRefresh)
                                            {
                                                this.Cursor = Cursors.Wait;
                                                DoRefreshForIncremental("");
                                                // Any text other than "No Hosts" is stored trimmed.
                                                // "No Hosts" is stored as an empty
                                                // incremental_host_details JSON document.
                                                if (IncHostList.Trim() != "No Hosts")
                                                {
                                                    App.LastReadHostList = IncHostList.Trim();
                                                }
                                                else
                                                {
                                                    App.LastReadHostList = "{\"type\":\"incremental_host_details\",\"incremental_host_details\":[]}";
                                                }

                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("Auto Refresh ignored");
                                            }
                                            // The cursor is restored whether or not the refresh
                                            // ran.
                                            this.Cursor = Cursors.Arrow;
                                        }
                                    });
                                }
                            }
                        }
                        catch (ThreadAbortException abortException)
                        {
                            // On abort the handle is closed and the method returns directly, so
                            // the outer catch never sees this abort.
                            eventWaitHandle.Close();
                            eventWaitHandle = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Any other error is logged, and the inner loop waits again on the
                            // same handle.
                            RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent for incremental: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException abortException)
                {
                    // An abort that escapes the inner loop, for instance during handle setup, ends
                    // the thread.
                    break;
                }
                catch (Exception ex)
                {
                    // A setup failure is retried after a one-second pause. counter_v_IAR values 1
                    // to 4 continue, and the fifth failure leaves the method.
                    Thread.Sleep(1000);
                    counter_v_IAR++;
                    RPCSuiteLog.WriteLogFile("Exception while creating RPCIncRefreshSuite event (" + counter_v_IAR.ToString() + ") at RPCIncRefreshSuite: " + ex.ToString());
                    if (counter_v_IAR < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Incremental listener variant that opens "Global\\RPCIncRefreshSuite" as a manual-reset
        /// event with default security and runs DoRefreshForIncremental synchronously on the UI
        /// thread. It updates App.LastReadHostList on the worker thread before the refresh, and it
        /// ends completely when the file reports a cancelled user.
        /// </summary>
        private void ViewerAutoRefreshForIncremental_old()
        {
            try
            {
                // If the event already exists, the constructor opens it and the existing reset
                // mode applies; otherwise it is created unsignalled as manual-reset.
                EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCIncRefreshSuite");


                while (true)
                {
                    try
                    {
                        eventWaitHandle.WaitOne();
                        // An empty synchronous Invoke: the worker waits until the dispatcher has
                        // reached Normal-priority work before it reads the file.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                        {
                        });
                        // continue still passes through the finally block, so the event is reset
                        // and the next signal is needed.
                        if (IgnoreAutoRefresh)
                            //Agent send 3 messages one after other we should process only one.
                            continue;
                        int counter = 0;

                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            string IncHostList = string.Empty;
                            while (true)
                            {
                                try
                                {
                                    string username = ini.Read("Username", "DesktopIconClick");
                                    string path1 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                                    string inc_filename = App.dataPath + path1 + ".rpc_inc";


                                    if (File.Exists(inc_filename))
                                    {
                                        string sHostList = string.Empty;
                                        lock (CommonUtilityFunctions._lockObject)
                                        {
                                            sHostList = File.ReadAllText(inc_filename);
                                            RPCSuiteLog.WriteLogFile("latest incremental List: " + sHostList.Trim());
                                        }
                                        if (string.IsNullOrEmpty(sHostList))
                                        {
                                            RPCSuiteLog.WriteLogFile("No incremental hostlist to read from (empty file)");
                                        }
                                        else
                                        {
                                            IncHostList = sHostList;
                                        }
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("File " + App.dataPath + path1 + ".rpc_inc not found");
                                    }

                                    // No need to increment counter here as thread is running in background, taking no break
                                    break;
                                }
                                catch (Exception ex1)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex1.Message);
                                    // The same two-attempt rule as the other listener: one retry
                                    // after the first thrown error, then give up with IncHostList
                                    // as it stands.
                                    counter++;
                                    if (counter < 2)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        counter = 0;
                                        break;
                                    }
                                }

                            }

                            // Only the text comparison is applied here; preventDoubleRefresh is
                            // not consulted.
                            if (String.Compare(IncHostList.Trim(), App.LastReadHostList.Trim()) != 0)
                            {
                                RPCSuiteLog.WriteLogFile("Auto Refresh will be executed for Incremental");
                                // A cancelled account starts the handler and returns from the
                                // whole method, ending this listener after the finally block
                                // resets the event.
                                if (IncHostList.Trim() == "cancelled user")
                                {
                                    new System.Threading.Thread(HandleAccountCancelMsg).Start();
                                    return;
                                }
                                else
                                {
                                    // LastReadHostList is changed here, before the refresh, and
                                    // "No Hosts" leaves it as it was.
                                    if (IncHostList.Trim() != "No Hosts")
                                    {
                                        App.LastReadHostList = IncHostList.Trim();
                                    }
                                }
                                // Invoke blocks this worker until DoRefreshForIncremental has
                                // finished on the UI thread.
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
                                {
                                    DoRefreshForIncremental("");
                                });
                            }
                        }

                    }
                    catch (ThreadAbortException abortException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent for incremental: " + ex.Message);
                    }
                    finally
                    {
                        // A manual-reset event needs an explicit reset after each pass, or the
                        // next wait would return immediately.
                        eventWaitHandle.Reset();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from creating the event, or from anything outside the inner try, are
                // logged and end the method.
                RPCSuiteLog.WriteLogFile("Exception @ ViewerAutoRefreshForIncremental_old: [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Rebuilds the host list on demand. The ".rpc" file is read first on the calling thread,
        /// only so that a cancelled account can be detected; the rebuild itself is then queued on
        /// the UI thread. The whole method does nothing unless the login flag in the ini is "true".
        /// </summary>
        private void ManualRefresh()
        {
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                string latestHostList = string.Empty;
                try
                {

                    string username = ini.Read("Username", "DesktopIconClick");

                    // The same Base64-of-username file naming the listeners use for the full list.
                    string path1 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                    if (System.IO.File.Exists(App.dataPath + path1 + ".rpc"))
                    {
                        string sHostList = string.Empty;
                        lock (CommonUtilityFunctions._lockObject)
                        {
                            sHostList = System.IO.File.ReadAllText(App.dataPath + path1 + ".rpc");
                        }
                        if (!string.IsNullOrEmpty(sHostList))
                        {
                            latestHostList = sHostList;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("File " + App.dataPath + path1 + ".rpc not found");
                    }

                    // A cancelled account starts the handler thread and returns before any UI work
                    // is queued.
                    if (latestHostList.Trim() == "cancelled user")
                    {
                        new System.Threading.Thread(HandleAccountCancelMsg).Start();

                        return;
                    }
                }
                catch (Exception ex1)
                {
                    // A read error is only logged; the refresh still goes ahead below.
                    RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex1.Message);
                }

                // BeginInvoke returns at once to the caller, and all list and control work below
                // runs on the UI thread.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
                {

                    // Mouse.OverrideCursor applies across the whole application and is cleared in
                    // the finally block.
                    Mouse.OverrideCursor = Cursors.Wait;
                    // While true, both listeners skip queuing their own refreshes. The finally
                    // block sets it back to false even on the early return after a failed fetch.
                    preventDoubleRefresh = true;

                    if ((App.NewNewAccount))
                    {
                        RefreshIcon.Visibility = Visibility.Collapsed;
                    }
                    
                    try
                    {
                        // Copies of the four current collections are taken before clearing, so
                        // they can be put back if the fetch comes back empty after a connection
                        // problem.
                        List<GroupListDataModel> CgroupListDataModel = new List<GroupListDataModel>();
                        List<GroupListDataModel> OgroupListDataModel = new List<GroupListDataModel>();
                        List<GroupListDataModel> IgroupListDataModel = new List<GroupListDataModel>();
                        List<GroupListDataModel> FgroupListDataModel = new List<GroupListDataModel>();


                        if (CompleteHostList.Count != 0)
                            CgroupListDataModel.AddRange(CompleteHostList);
                        if (OnlineList.Count != 0)
                            OgroupListDataModel.AddRange(OnlineList);
                        if (InsessionList.Count != 0)
                            IgroupListDataModel.AddRange(InsessionList);
                        if (OfflineList.Count != 0)
                            FgroupListDataModel.AddRange(OfflineList);

                        // Cleared so that AutoRefreshHostList fills them from scratch through its
                        // ref parameters.
                        CompleteHostList.Clear();
                        OnlineList.Clear();
                        InsessionList.Clear();
                        OfflineList.Clear();
                        bool agentRemoved = false;
                        Dictionary<string, string> stateChangedList = new Dictionary<string, string>();


                        // With no viewer object, the lists stay empty unless the restore condition
                        // below puts the copies back.
                        if (m_rpcViewer != null)
                        {
                            try
                            {
                                bool ret_val = false;
                                // Fills the four lists, a map of state changes whose keys and
                                // values are later shown in notifications, a success flag, and two
                                // flags for this computer's own state.
                                m_rpcViewer.AutoRefreshHostList(MACID, ref OnlineList,
                                   ref InsessionList, ref OfflineList, ref CompleteHostList, ref ret_val, ref stateChangedList, ref bSelfCompterOnline, ref bSelfComputerInsession);
                                RPCSuiteLog.WriteLogFile("Do auto refresh complete.");
                                // A false return is treated as the agent having been removed,
                                // which feeds the restore condition below.
                                if (!ret_val)
                                {
                                    agentRemoved = true;
                                }

                               
                                // The tray icon is updated only when this computer reports itself
                                // online; the in-session case is handled by the else branch.
                                if (bSelfCompterOnline)
                                {
                                    //use this flag to change the icon if the present state
                                    try
                                    {
                                        if (notifyIcon != null)
                                        {

                                          

                                            // Icon state 1 is used when ServiceType is "2" or "3"
                                            // and ServiceStarted is "1"; every other combination
                                            // uses state 0.
                                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                            {
                                                try
                                                {
                                                    notifyIcon.UpdateNotifyIcon(1);
                                                    // Visibility follows MinimizeTray only when the
                                                    // show/hide checkbox is enabled: "1" hides the icon,
                                                    // any other value shows it.
                                                    if (ShowHidechkBox.IsEnabled)
                                                    {
                                                        if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                        {
                                                            notifyIcon.HideNotifyIcon();
                                                        }
                                                        else
                                                        {
                                                            notifyIcon.ShowNotifyIcon();
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // If updating fails, the tray icon is relaunched and
                                                    // the same steps are repeated once. A second failure
                                                    // reaches the outer catch and is logged.
                                                    LaunchNotifyIconForTray(this);
                                                    notifyIcon.UpdateNotifyIcon(1);
                                                    if (ShowHidechkBox.IsEnabled)
                                                    {
                                                        if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                        {
                                                            notifyIcon.HideNotifyIcon();
                                                        }
                                                        else
                                                        {
                                                            notifyIcon.ShowNotifyIcon();
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    notifyIcon.UpdateNotifyIcon(0);
                                                    // For this one product name, visibility obeys
                                                    // MinimizeTray when the checkbox is enabled; for any
                                                    // other product the icon is always shown.
                                                    if ("RPCViewer" == App.ProductName)
                                                    {
                                                        string username = ini.Read("Username", "DesktopIconClick");
                                                        if (ShowHidechkBox.IsEnabled)
                                                        {
                                                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                                                            {
                                                                notifyIcon.HideNotifyIcon();
                                                                RPCSuiteLog.WriteLogFile("Hide 22");
                                                            }
                                                            else
                                                            {
                                                                notifyIcon?.ShowNotifyIcon();
                                                            }
                                                        }
                                                        
                                                    }
                                                    else
                                                    {
                                                        notifyIcon?.ShowNotifyIcon();
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // The state-0 fallback relaunches the icon and sets
                                                    // its state but does not touch its visibility.
                                                    LaunchNotifyIconForTray(this);
                                                    notifyIcon.UpdateNotifyIcon(0);
                                                }
                                            }
                                        }


                                        // Any open balloon popup is closed and dropped, and the
                                        // sticky note leaves edit mode.
                                        if (BallonPopUp != null)
                                        {
                                            BallonPopUp.Close();
                                            BallonPopUp = null;
                                        }

                                        if (stickyNote != null)
                                        {
                                            stickyNote.StopEditing();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception in - DoAutoRefresh  [" + ex.ToString() + "]");
                                    }

                                   
                                }
                                else if(bSelfComputerInsession)
                                {
                                    try
                                    {
                                        // if thread tray may be not running or app aslo not running
                                        RPCSuiteLog.WriteLogFile("Setting event Hostis going to Insession - ManualRefresh()");
                                        // Signals the global auto-reset event
                                        // "Global\\RPCSessionStart" so a waiter elsewhere learns
                                        // this computer has gone into session. The constructor
                                        // creates the event if no waiter has made it yet, so
                                        // setting it still succeeds.
                                        EventWaitHandle eventWaitHandle1 = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCSessionStart");
                                        eventWaitHandle1.Set();
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception while Setting insession event - ManualRefresh() [" + ex.ToString() + "]");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed fetch arms timerViewerClose for 7 seconds with
                                // Timer_TickViewerClose, shows an error on a separate thread, and
                                // returns. The finally block still clears preventDoubleRefresh and
                                // the override cursor, but this.Cursor is not set back on this
                                // path.
                                if (timerViewerClose == null)
                                {
                                    timerViewerClose = new DispatcherTimer();
                                }


                                timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                                timerViewerClose.IsEnabled = true;
                                timerViewerClose.Tick += new EventHandler(Timer_TickViewerClose);
                                RPCSuiteLog.WriteLogFile("Error in Refresh: " + ex.Message.ToString());


                                System.Threading.Thread saveHostThread = new System.Threading.Thread(() => DisplayErrorMessageThread("Unable to connect to CalvaBex server. Try again."));
                                // The apartment state can only be chosen before Start, so STA is
                                // set first.
                                saveHostThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                saveHostThread.Start();

                                return;

                            }
                        }


                        // The previous lists are put back only when there was no internet or the
                        // agent was removed, NoHostForUser is false, and all four lists came back
                        // empty. For example, a fetch during an outage that returns nothing leaves
                        // the old hosts on screen instead of an empty list.
                        if ((noInternet || agentRemoved) && !NoHostForUser && CompleteHostList.Count == 0 && OnlineList.Count == 0 && InsessionList.Count == 0 && OfflineList.Count == 0)
                        {
                            if (CgroupListDataModel.Count != 0)
                                CompleteHostList.AddRange(CgroupListDataModel);
                            if (OgroupListDataModel.Count != 0)
                                OnlineList.AddRange(OgroupListDataModel);
                            if (IgroupListDataModel.Count != 0)
                                InsessionList.AddRange(IgroupListDataModel);
                            if (FgroupListDataModel.Count != 0)
                                OfflineList.AddRange(FgroupListDataModel);
                        }

                        // ItemsSource is detached before the lists are rebuilt and reassigned by
                        // the code that follows.
                        HostListView.ItemsSource = null;

                        // For free users, rows with the computer dropdown icon get DisplayState
                        // "Online" when MachineStatus is 1, and their state is hidden when
                        // ConnectionStatus marks them as this computer.
                        if (App.IsUser && IsFreeUser())
                        {
                            CompleteHostList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png")
                                .ToList().ForEach(x => { if(x.MachineStatus==1) { x.DisplayState = "Online"; } });
                            CompleteHostList.Where(x => x.ArrowIcon == "/Resources/ExpandCollapseIcon/computer-dropdown.png")
                             .ToList().ForEach(x => { if (x.ConnectionStatus == "You’re on this computer!") { x.ShowState = Visibility.Collapsed; } });

                        }

                        // The view is reset to the list, with the empty-state and setup panels
                        // hidden; the product branch below may show the setup panels again.
                        HostListView.Visibility = Visibility.Visible;
                        EmptyList.Visibility = Visibility.Collapsed;
                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                        SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;


                        // With no search text, the "List" setting picks the filter passed to
                        // getGroups2 and the heading shown: "0" passes "" (all), "1" passes "1"
                        // (online), "2" passes "2" (in session), and "3" passes "0" (offline). Any
                        // other value leaves Ent_ObsColGrpHostListData unchanged.
                        if (string.IsNullOrEmpty(Searchtext.ToLower()))
                        {
                            if (ini.Read("List", "General Settings") == "0")
                            {
                                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "");
                                // Each branch starts its own STA thread to show its heading
                                // through DisplayUIThread.
                                System.Threading.Thread saveHostThread = new System.Threading.Thread(() => DisplayUIThread("Always-ON Remote Access"));
                                saveHostThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                saveHostThread.Start();
                            }
                            else if (ini.Read("List", "General Settings") == "1")
                            {

                                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "1");

                                System.Threading.Thread saveHostThread = new System.Threading.Thread(() => DisplayUIThread("Online Computers"));
                                saveHostThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                saveHostThread.Start();


                            }
                            else if (ini.Read("List", "General Settings") == "2")
                            {
                                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "2");



                                System.Threading.Thread saveHostThread = new System.Threading.Thread(() => DisplayUIThread("In Session Computers"));
                                saveHostThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                saveHostThread.Start();

                            }
                            else if (ini.Read("List", "General Settings") == "3")
                            {
                                Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, Searchtext, "0");


                                System.Threading.Thread saveHostThread = new System.Threading.Thread(() => DisplayUIThread("Offline Computers"));
                                saveHostThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                saveHostThread.Start();


                            }
                            // For this product name, the setup buttons appear only when there are
                            // no hosts and no groups, AccountStatus is not "S", the trial-days
                            // value is not "0", and the user is IsUser or IsSuperAdmin. For
                            // example, one group with no hosts keeps them hidden.
                            if ("CalvaBex" == App.ProductName)
                            {
                                int i = 0;

                                i = GroupNamesList.Count;
                                if (CompleteHostList.Count > 0 || i>0)
                                {
                                    // This code already runs on the UI thread, so
                                    // Dispatcher.Invoke runs the delegate inline. The
                                    // null-conditional skips it when there is no current
                                    // Application.
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    { SetupUAccessForNoHost.Visibility = Visibility.Collapsed; SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed; });
                                }
                                else
                                {
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        //if 0 then it is free account, show button
                                        String temp = string.Empty;
                                        temp = ini.Read("AccountStatus", "General Settings");
                                        String TrialDaysLeft = string.Empty;
                                        // The trial-days value is read from an ini section named
                                        // after the username, under the key "FreeTrailDays".
                                        TrialDaysLeft = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                                        if (temp != "S" || string.IsNullOrEmpty(temp))
                                        {

                                            {
                                                if (TrialDaysLeft != "0")
                                                {
                                                    if (App.IsUser || App.IsSuperAdmin)
                                                    {
                                                        SetupUAccessForNoHost.Visibility = Visibility.Visible; SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                                    }
                                                }
                                            }
                                        }
                                    });
                                }
                            }
                            else
                            {
                                SetupUAccessForNoHost.Visibility = Visibility.Collapsed; SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            // When search text is present, the list is rebuilt through
                            // UpdateOptimizedSerachList instead of getGroups2.
                            UpdateOptimizedSerachList();
                        }

                        // Notifications need at least one state change and the "Notify" setting
                        // "1". At most two changes are shown, because count reaches 3 on the third
                        // entry and the loop stops. Keys longer than 10 characters are cut to
                        // their first 9 plus "...", so "Workstation7" (12 characters) becomes
                        // "Workstati... is " followed by its value; a key of exactly 10 is kept
                        // whole.
                        if (stateChangedList.Count > 0 && ini.Read("Notify", "General Settings") == "1") // For bubbletip notifications
                        {
                            // Cleared first so only this refresh's messages are queued.
                            ChangeListQueue.Clear();
                            int count = 0;
                            foreach (var tt in stateChangedList)
                            {
                                count = count + 1;
                                if (count > 2)
                                    break;
                                string reducedKey = string.Empty;
                                if (tt.Key.Length > 10)
                                {
                                    reducedKey = tt.Key.Substring(0, 9) + "...";
                                }
                                else
                                {
                                    reducedKey = tt.Key;
                                }
                                string tempval = reducedKey + " is " + tt.Value;

                                ChangeListQueue.Enqueue(tempval);
                            }


                            while (ChangeListQueue.Count > 0)
                            {
                                // msg is declared inside the loop, so each thread closes over its
                                // own message.
                                var msg = ChangeListQueue.Dequeue();
                                // Each toast gets its own thread. The toast is created and shown
                                // through a synchronous Invoke, kept up for 7 seconds by sleeping
                                // off the UI thread, then closed through Invoke. Because this code
                                // runs on the UI thread, those Invoke calls wait until the current
                                // dispatcher work has finished.
                                new System.Threading.Thread(() =>
                                {
                                    ToastPopUp_New popUp = null;
                                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                                    {
                                        popUp = new ToastPopUp_New("", msg, NotificationType.Information, true, false);
                                        popUp.Show();
                                    });
                                    System.Threading.Thread.Sleep(7000);
                                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                                    {
                                        popUp.Close();
                                        popUp = null;
                                    });
                                }).Start();

                                // A 10 ms pause on the UI thread between starting toast threads.
                                System.Threading.Thread.Sleep(10);
                            }
                        }

                        // With no internet, an error is shown and the same 7-second timer is armed
                        // as on the fetch-failure path, after the list has already been rebuilt.
                        if (noInternet)
                        {
                            System.Threading.Thread saveHostThread = new System.Threading.Thread(() => DisplayErrorMessageThread("No Internet Connection."));
                            saveHostThread.SetApartmentState(System.Threading.ApartmentState.STA);
                            saveHostThread.Start();


                            if (timerViewerClose == null)
                            {
                                timerViewerClose = new DispatcherTimer();
                            }


                            timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                            timerViewerClose.IsEnabled = true;
                            timerViewerClose.Tick += new EventHandler(Timer_TickViewerClose);
                        }

                    }
                    finally
                    {
                        // Runs on every exit from the try, including the early return after a
                        // failed fetch, so the listeners are never left blocked by this flag.
                        preventDoubleRefresh = false;
                        Mouse.OverrideCursor = null;

                    }
                    // Reached only when the try block completes without returning.
                    this.Cursor = Cursors.Arrow;


                });
            }
        }

        #endregion Window Events
        #endregion System Events

    }
}
