/*
 * Dispatches pipe status messages, each identified by a numeric statusID string, to window
 * actions: login-error display, WinAutoLogin popup control, whiteboard and RPC toolbars,
 * health-data and multiple-monitor popups, print-screen boxes and upgrade prompts. Most branches
 * do not touch UI directly from the calling thread. They marshal onto the WPF dispatcher, or they
 * start a new thread that later marshals. Branches share per-host dictionaries keyed by the host
 * description, so an earlier message usually sets up what a later one reads or closes; for
 * example, 2006 must register static health data before a 2008 start request opens a window.
 * WaitForWinAutoLoginWindowStateChangeEvent runs as its own blocking loop and moves WinAutoLogin
 * popups each time a global named event is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Xml.Linq;
using System.Management;
using ObriTo.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Interop;
using ObriTo.Properties;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using ObriTo;
using WinForms = System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ObriTo
{
    /// <summary>Interaction logic for RemotePCSuit.xaml</summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Pipe Data

        /// <summary>
        /// Handles one pipe message. statusID picks the branch, HostDesc keys the per-host state,
        /// Msg carries the payload, PID is process-id text used for window ownership or handed to
        /// toolbars, and flag5 is passed to the whiteboard toolbar. The 2020–2023 checks, 1030 and
        /// 1031 are each tested on their own. After them comes a single else-if chain, so at most
        /// one branch of that chain runs per call.
        /// </summary>
        public void GetPipeData(string statusID, string HostDesc, string Msg, string color, string PID ="", string flag5="")
        {
            // These values go into shared fields before any branching. Later handlers, such as the
            // queued 1019 work and the whiteboard-toolbar close code, read Pipe_HostDesc at the
            // time they run rather than this call's parameter. The final fallback passes
            // Pipe_Message to updateCon.
            Pipe_HostDesc = HostDesc;
            Pipe_Message = Msg;
            Pipe_Color = color;

            //2020
            try
            {
                if (statusID == "2020")
                {

                    RPCSuiteLog.WriteLogFile("Recevied 2020");

                    // LaunchWinAutoLoginPopup runs on a new thread, so GetPipeData returns without
                    // waiting for the popup to be built.
                    Thread Process2020Thread = new Thread(() =>
                    {
                        LaunchWinAutoLoginPopup(HostDesc, Msg, PID);
                    });
                    Process2020Thread.Start();
                }
                // The minimize, restore and close helpers run on the calling thread and marshal to
                // the application dispatcher themselves. Each does nothing when no popup is
                // registered for HostDesc.
                if (statusID == "2021")
                {
                    RPCSuiteLog.WriteLogFile("Recevied 2021");
                    MinimizeWinAutoLoginPopup(HostDesc);
                }
                if (statusID == "2022")
                {
                    RPCSuiteLog.WriteLogFile("Recevied 2022");
                    MaximizeWinAutoLoginPopup(HostDesc);

                }
                if (statusID == "2023")
                {
                    RPCSuiteLog.WriteLogFile("Recevied 2023");
                    CloseWinAutoLoginPopup(HostDesc);
                }
            }
            catch (Exception Ex)
            {
                // Any exception in the 2020–2023 checks is logged here, and processing continues
                // with the 1030 and later checks.
                RPCSuiteLog.WriteLogFile("Exception @ 2021 & 2022 [" + Ex.ToString() + "]");
            }

            /**************************  AD session connection details    10/12/2018  ********************************/
            /*              1030 : Invlaid Login Attempts                           1031 : AD Group Policy issue                */

            if (statusID == "1030")
            {
                try
                {
                    // Starts empty and is filled either from BlockTime or from Msg itself,
                    // depending on whether Msg parses as an integer.
                    String BlockTimeStr = String.Empty;

                    if (!String.IsNullOrEmpty(Msg))
                    {
                        int temp = 0;

                        try
                        {
                            // Msg is first tried as an integer and turned into display text by
                            // BlockTime; for example, Msg "15" calls BlockTime(15, HostDesc). A
                            // non-numeric Msg makes Convert.ToInt32 throw, and the catch shows Msg
                            // unchanged.
                            temp = Convert.ToInt32(Msg);
                            BlockTimeStr = BlockTime(temp, HostDesc);
                        }
                        catch (Exception)
                        {
                            BlockTimeStr = Msg;
                        }

                        // The computed text is assigned on the UI thread through the application
                        // dispatcher; if there is no current application, the null-conditional
                        // calls skip the update.
                        System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                        {
                            ErrorText.Text = BlockTimeStr;
                        }));
                    }
                    else
                    {
                        // A null or empty Msg falls back to the generic too-many-failed-attempts
                        // text.
                        System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                        {
                            ErrorText.Text = ObriTo.Properties.strings.String_TooManyFailedAttemptsMessage;
                        }));
                    }
                        

                    // Shows the error text and session button and collapses both connect controls;
                    // 1031 applies the same switch.
                    System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        ErrorText.Visibility = System.Windows.Visibility.Visible;
                        SessionBtn.Visibility = System.Windows.Visibility.Visible;
                        DisableConnect.Visibility = Visibility.Collapsed;
                        StartConnectStack.Visibility = Visibility.Collapsed;
                    }));

                    //7/4/2019 : Creating New Thread because if thread involves too many
                    // GUI functions then Remote PC is not responding for sometime. 
                    if (ini.Read("RememberKey", "Advanced Settings") == "1")
                    {
                        // When RememberKey under Advanced Settings reads "1",
                        // AddToHostDescriptionXML is called for this host with three empty strings
                        // on a background thread, keeping that work off the UI thread.
                        Thread invalidlogin = new Thread(() =>
                        {
                            CommonUtilityFunctions.AddToHostDescriptionXML(HostDesc, "", "", "");
                        });
                        invalidlogin.Start();
                    }

                }
                catch (Exception e)
                {
                    // Exceptions in the 1030 handling are only logged; any UI changes already
                    // applied stay in place.
                    RPCSuiteLog.WriteLogFile("Exception @ 1030 GetPipeData : [" + e.ToString() + "]");
                }
            }

            if (statusID == "1031")
            {
                try
                {
                    // 1031 shows only the fixed remote-connection error text and does not touch
                    // stored host data or the Msg payload.
                    System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        ErrorText.Text = ObriTo.Properties.strings.String_RemoteConnectionError;
                    }));

                    System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        ErrorText.Visibility = System.Windows.Visibility.Visible;
                        SessionBtn.Visibility = System.Windows.Visibility.Visible;
                        DisableConnect.Visibility = Visibility.Collapsed;
                        StartConnectStack.Visibility = Visibility.Collapsed;
                    }));
                }
                catch(Exception e)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ 1031 GetPipeData : [" + e.ToString() + "]");
                }
            }

            //4/10/2019 :   ViewerWhiteBoard method ACK connection.
            if (statusID == "1020")
            {
                // Pipe_Message is cleared before the toolbar launch. The new thread blocks in
                // LaunchWhiteBoardToolBar until the dispatcher has built the toolbar.
                Pipe_Message = string.Empty;

                Thread ViewerWhiteboardToolbarEntry = new Thread(() =>
                {
                    LaunchWhiteBoardToolBar(HostDesc, PID, flag5);
                });
                ViewerWhiteboardToolbarEntry.Start();
            }
            else if (statusID == "1019")
            {

                // The 1019 UI work is queued with BeginInvoke, so it runs later on the UI thread
                // while GetPipeData goes straight on to the WinAutoLogin close below.
                this.Dispatcher.BeginInvoke((MethodInvoker)delegate ()
                {

                    // The closed-session notice is shown only for hosts in instantSessionIds, and
                    // only when ErrorText neither holds the in-session text nor is visible;
                    // otherwise the notice is cleared. SessionIdBox is re-enabled in both cases.
                    if (instantSessionIds.ContainsKey(HostDesc))
                    {
                        if (ErrorText.Text != "Your Partner is In Session at the moment" && ErrorText.Visibility != Visibility.Visible)
                        {
                            ViewerUnableToConnect.Text = "Remote user has closed the session";
                            ViewerUnableToConnect.Visibility = System.Windows.Visibility.Visible;
                            SessionIdBox.IsEnabled = true;
                        }
                          

                        else
                        {

                            ViewerUnableToConnect.Text = String.Empty;
                            ViewerUnableToConnect.Visibility = System.Windows.Visibility.Collapsed;
                            RPCSuiteLog.WriteLogFile("Already this host is in session, so we are not showing partner closed message");
                            SessionIdBox.IsEnabled = true;
                        }
                  
                        // The timer is created once and reused. Each 1019 for an instant-session
                        // host enables it with a 7000 ms interval, after which
                        // Timer_TickViewerClose runs on the UI thread.
                        if (timerHostClose == null)
                        {
                            timerHostClose = new System.Windows.Threading.DispatcherTimer();
                        }

                        timerHostClose.Interval = TimeSpan.FromMilliseconds(7000);

                        timerHostClose.IsEnabled = true;

                        timerHostClose.Tick += new System.EventHandler(Timer_TickViewerClose);
                    }

                    // Closes this host's viewer whiteboard toolbar. The entry is removed before
                    // Close, ahead of the toolbar's own Closed handler, which removes the same
                    // key.
                    if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhiteBoardToolbar handle))
                    {
                        if (handle != null)
                        {
                            ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                            handle.Close();
                        }
                    }
                    // Removing the host from MultipleMon lets a later 500 message re-add it as
                    // true and show the monitor popup again.
                    if (MonitorMsg != null)
                    {
                        MonitorMsg.Close();
                        MultipleMon.Remove(HostDesc);
                    }
                });

                try
                {
                    //7/9/2020 : Handling WinAutoLogin window close event.
                    WinAutoLoginPopup WALHandle = null;
                    // WinAutoLoginDic holds at most one popup per host. TryGetValue leaves
                    // WALHandle null when none is registered, and that case is only logged.
                    WinAutoLoginDic.TryGetValue(HostDesc, out WALHandle);
                    if (WALHandle != null)
                    {
                        System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                        {
                            WALHandle.Close();
                            // The removal is guarded so that an entry already gone by the time
                            // this dispatcher call runs is simply skipped.
                            if (WinAutoLoginDic.ContainsKey(HostDesc))
                            {
                                WinAutoLoginDic.Remove(HostDesc);
                            }
                            RPCSuiteLog.WriteLogFile("WinAutoLogin Window Closed");
                        }));
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Did not find WinAutoLogin Window");
                    }
                }
                catch (Exception e)
                {
                    RPCSuiteLog.WriteLogFile("Exception while closing WinAutoLoginPopup [" + e.ToString() + "]");
                }


                System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {

                    // 9/8/2019 : For Session List PopupWindow should not disconnect the Session
                    try
                    {
                        // Only when the closed host is the session held in storedSessionIDText is
                        // the instance marked inactive and the main grid shown again; exceptions
                        // in this step are ignored.
                        if (storedSessionIDText == HostDesc)
                        {
                            isInstanceActive = false;
                            ARCGMainGrid.Visibility = Visibility.Visible;
                        }

                    }
                    catch (Exception) { }

                }));

                // This log line is written right after queuing, whether or not the queued 1019
                // work has actually set the timer yet.
                RPCSuiteLog.WriteLogFile("timerHostClose set");

            }

            //*************** Receive from Update Now dialog box for Client close ****************//
            else if (statusID == "1999")
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Closes this host's whiteboard toolbar synchronously before the upgrade
                    // prompt is dismissed.
                    if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhiteBoardToolbar handle))
                    {
                        if (handle != null)
                        {
                            ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                            handle.Close();
                        }
                    }
                }));

                if (RemotePartnerUpgrade != null)
                {
                    // The reference is cleared after Close, so a later prompt has to be created
                    // anew.
                    RemotePartnerUpgrade.Close();
                    RemotePartnerUpgrade = null;
                }
            }

            //*************** Receive from Host dailog box for Update Now 12.14.2.99 ****************//
            else if (statusID == "2000")
            {
                // PartnerUpgradeForHost is called with null arguments, so the host is handed over
                // through HostDescForUpdate. The field is set even when HostDesc is empty, but in
                // that case no prompt is triggered.
                HostDescForUpdate = HostDesc;
                if (!String.IsNullOrEmpty(HostDesc))
                    PartnerUpgradeForHost(null, null);
            }

            //*************** Receive  Message from Host if OLD version(12.11) ****************//

            else if (statusID == "2001")
            {
                // Same hand-over pattern as 2000, but through HostDescForOLDUpdate and
                // PartnerUpgradeMessage.
                HostDescForOLDUpdate = HostDesc;
                if (!String.IsNullOrEmpty(HostDesc))
                    PartnerUpgradeMessage(null, null);
            }
            else if (statusID == "2002")
            {
                // At most one update-check thread is started here: m_UpdateNowThread is never
                // cleared in this code, so later 2002 messages start nothing. The apartment state
                // has to be set before Start, because SetApartmentState fails on a started thread.
                if (m_UpdateNowThread == null)
                {
                    m_UpdateNowThread = new Thread(CheckForUpdateVersion);
                    if (m_UpdateNowThread != null)
                    {
                        m_UpdateNowThread.SetApartmentState(ApartmentState.STA);
                        m_UpdateNowThread.Start();
                    }
                }
            }

            /* 8/10/2020 : Notification for screenshot notification. */

            else if (statusID == "2003")
            {
                // Any previous screenshot notification is closed before a new one with Msg is
                // shown, so at most one stays open. The shared 7000 ms timer then drives
                // ScreenshotNotificationClose.
                this.Dispatcher.BeginInvoke((MethodInvoker)delegate ()
                {
                    if (NotificationforScreenshot != null)
                    {
                        NotificationforScreenshot.Close();
                    }
                    NotificationforScreenshot = new ScreenShotNotification("RemoteUpdateNotification", Msg, NotificationType.Information, true);
                    NotificationforScreenshot.Show();

                    if (ScreenshotNCloseTimer == null)
                    {
                        ScreenshotNCloseTimer = new System.Windows.Threading.DispatcherTimer();
                    }

                    ScreenshotNCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                    ScreenshotNCloseTimer.IsEnabled = true;
                    ScreenshotNCloseTimer.Tick += new System.EventHandler(ScreenshotNotificationClose);
                });
            }
            //*************** Receive from 'OnUACStart' function in Session.cs for launching RPCToolbar ****************//

            else if (statusID == "2005")
            {
                // The three inputs are logged separately before any toolbar decision is made.
                RPCSuiteLog.WriteLogFile("RPC Toolbar - statusID [" + statusID + "]");
                RPCSuiteLog.WriteLogFile("RPC Toolbar - Hostdesc [" + HostDesc + "]");
                RPCSuiteLog.WriteLogFile("RPC Toolbar - Msg [" + Msg + "]");

                bool gg = false;
                bool HD_launch = false;
                bool sysIno_Alive = false;
                // ToolBarDic records one PID per host. gg becomes true only when this call adds
                // the host, so a 2005 for a host already present never launches a second toolbar.
                if (!ToolBarDic.ContainsKey(HostDesc))
                {
                    ToolBarDic.Add(HostDesc, PID);
                    gg = true;
                }
                // Tells the toolbar whether health data was registered by 2006, and passes the
                // host's live flag. After 2006 and ID_START_THREAD the pair is (true, true); after
                // 2006 alone it is (true, false); with no 2006 it is (false, false).
                if(HealthDataDic.ContainsKey(HostDesc))
                {
                    sysIno_Alive = HealthDataDic[HostDesc];
                    HD_launch = true;                    
                }
                // 27/8/14	 To resolve multytask again toolbar launch ...
                if (gg && Msg != "0")
                {
                    // Msg "0" registers the host but launches nothing. Because the host is now in
                    // ToolBarDic, a later 2005 with another Msg will not launch it either.
                    Thread ToolbarThread = new Thread(() =>
                    {
                        LaunchToolbar(HostDesc, Msg, PID, HD_launch, sysIno_Alive);
                    });

                    ToolbarThread.Start();
                }

                // The cursor is reset to the arrow whether or not a toolbar was launched.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            //*************** Receive from HealthData Windows ****************//
            else if (statusID == "2006")
            {
                try
                {
                    string tmp = string.Empty;
                    // The last character of Msg is taken as OStype and the rest as the static
                    // health text; for example, "info2" gives OStype '2' and tmp "info". An empty
                    // Msg makes the index go out of range, and the general catch logs that.
                    OStype = Msg[Msg.Length - 1];
                    tmp = Msg.Remove(Msg.Length - 1, 1);
                    // Static data is stored only the first time a host appears. HealthDataDic
                    // starts at false, which ID_START_THREAD later sets to true. Repeated 2006
                    // messages for the same host leave both entries unchanged.
                    if(!HealthDataDic.ContainsKey(HostDesc))
                    {
                        HealthDataDic.Add(HostDesc, false);
                        HealthDataStaticDic.Add(HostDesc, tmp);
                    }
                    // rt holds the most recently launched toolbar from LaunchToolbar, which is not
                    // necessarily this host's. Its system-info view is refreshed on the UI thread
                    // only when tmp has content.
                    if (!string.IsNullOrEmpty(tmp) && rt != null)
                        this.Dispatcher.Invoke((Action)(() => rt.ShowSystemInfo()));
                }
                catch (NullReferenceException err)
                {
                    RPCSuiteLog.WriteLogFile("ToolBar : Null reference exception : 2006 [" + err.ToString() + "]");
                }
                catch (Exception ex) { RPCSuiteLog.WriteLogFile("HealthData : Exception on 2006 " + ex); }
            }
            else if (statusID == "2007")
            {
                try
                {
                    // _Jqueue is filled field by field without new, which C# permits for a struct
                    // once every field is assigned. Each entry pairs the host with a JSON payload
                    // for the HealthDataWindow, which receives JsonQue by ref.
                    _Jqueue tmp;
                    tmp.m_host = HostDesc;
                    tmp.m_json = Msg;
                    JsonQue.Enqueue(tmp);
                }
                catch (Exception ex) { RPCSuiteLog.WriteLogFile("HealthData : Exception on 2007" + ex); }
            }
            else if (statusID == "2008")
            {
                try
                {
                    if (!string.IsNullOrEmpty(Msg) && !string.IsNullOrEmpty(HostDesc))
                    {
                        RPCSuiteLog.WriteLogFile("HealthData : 2008 Msg ->" + Msg);
                        // ID_START_THREAD needs the static data from 2006. It marks the host live
                        // and opens a HealthDataWindow on the UI thread, reached through a
                        // short-lived thread that blocks on Invoke.
                        if (Msg == "ID_START_THREAD" && HealthDataStaticDic.ContainsKey(HostDesc))
                        {
                            try
                            {
                                HealthDataDic[HostDesc] = true;
                                Thread HealthDataThread = new Thread(delegate ()
                                {
                                    this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        // HDObject is overwritten on each start, so it refers to
                                        // the latest health window only; the window receives the
                                        // shared queue, the stored static text and the OStype from
                                        // the last 2006.
                                        HDObject = new HealthDataWindow(HostDesc, ref JsonQue, HealthDataStaticDic[HostDesc], OStype);
                                        HDObject.Activate();
                                        HDObject.Show();
                                    }));
                                });
                                HealthDataThread.Start();
                            }
                            catch (NullReferenceException) { RPCSuiteLog.WriteLogFile("HealthData : Null reference exception ID_START_THREAD"); }
                        }
                        else if (Msg == "ID_STOP_THREAD")
                        {
                            try
                            {
                                // Marks the host stopped and clears the whole shared JsonQue,
                                // which drops queued entries for every host, not just this one.
                                HealthDataDic[HostDesc] = false;
                                JsonQue.Clear();
                            }
                            catch (Exception) { RPCSuiteLog.WriteLogFile("HealthData : Exception at ID_STOP_THREAD"); }
                        }
                        else if (Msg == "ID_WIN_CLOSE" && HealthDataDic.ContainsKey(HostDesc))
                        {
                            try
                            {
                                // Forgets both entries, so a later 2006 can register the host from
                                // scratch; the counts are logged afterwards.
                                HealthDataDic.Remove(HostDesc);
                                HealthDataStaticDic.Remove(HostDesc);
                            }
                            catch (Exception) { RPCSuiteLog.WriteLogFile("HealthData : Exception at ID_WIN_CLOSE"); }
                            RPCSuiteLog.WriteLogFile("HealthData : HealthDataDic = " + HealthDataDic.Count() + " HealthDataStaticDic = " + HealthDataStaticDic.Count());
                        }
                    }
                }
                catch (Exception) { RPCSuiteLog.WriteLogFile("HealthData : All handle exception 2008"); }
            }
            else if (statusID == "500")
            {

                // MultipleMon[host] being true means a popup may be shown. It is added as true the
                // first time and set to false before a popup is created, so further 500 messages
                // for that host do nothing until the entry is set back or removed. The popup
                // itself receives the dictionary by ref.
                if (!MultipleMon.ContainsKey(HostDesc))
                {
                    MultipleMon.Add(HostDesc, true);
                }
                try
                {
                    if (!string.IsNullOrEmpty(Msg) && !string.IsNullOrEmpty(HostDesc) && MultipleMon[HostDesc])//2020.1.15: if gets a new msg again, it'll show up addtional popws<<-- the issue
                    {
                        MultipleMon[HostDesc] = false;
                        Thread HealthDataThread = new Thread(delegate ()
                        {
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                MonitorMsg = new MultipleMonitorMsg(HostDesc, Msg, ref MultipleMon);
                                MonitorMsg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                // The one-second pause runs inside Invoke on the UI thread, so the
                                // UI is blocked until Show is reached.
                                System.Threading.Thread.Sleep(1000);
                                MonitorMsg.Show();
                            }));
                        });
                        HealthDataThread.Start();
                    }
                }
                catch (Exception ex) { RPCSuiteLog.WriteLogFile("Multiple Monitor Popup : Exception " + ex); }
            }
            //*************** Receive from TaskStart Window (OnStop function) ****************//
            else if (statusID == "1018")
            {
                // Closes this host's print-screen box, if any. Exceptions from the lookup or Close
                // are swallowed, and the main grid is shown regardless.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (printscreentypeMessagebox[HostDesc] != null)
                        {
                            printscreentypeMessagebox[HostDesc].Close();
                            printscreentypeMessagebox[HostDesc] = null;
                        }
                    }
                    catch (Exception) { }
                    ARCGMainGrid.Visibility = Visibility.Visible;
                }));

                RPCSuiteLog.WriteLogFile("Received 1018 message");
                

                try
                {
                    //7/9/2020 : Handling WinAutoLogin window close event.
                    WinAutoLoginPopup WALHandle = null;
                    // Same WinAutoLogin popup cleanup as in 1019: close it on the UI thread and
                    // drop its entry, or log that none exists.
                    WinAutoLoginDic.TryGetValue(HostDesc, out WALHandle);
                    if (WALHandle != null)
                    {
                        System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                        {
                            WALHandle.Close();
                            if (WinAutoLoginDic.ContainsKey(HostDesc))
                            {
                                WinAutoLoginDic.Remove(HostDesc);
                            }
                            RPCSuiteLog.WriteLogFile("WinAutoLogin Window Closed");
                        }));
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Did not find WinAutoLogin Window");
                    }
                }
                catch (Exception e)
                {
                    RPCSuiteLog.WriteLogFile("Exception while closing WinAutoLoginPopup [" + e.ToString() + "]");
                }


                try
                {
                    // When a monitor popup exists, the host's flag is dropped and a manual-reset
                    // named event called HostDesc is created or opened and set. Anything waiting
                    // on that name wakes, and the event stays set until someone resets it.
                    if (MonitorMsg != null && MultipleMon.Count > 0)
                    {
                        if (MultipleMon.ContainsKey(HostDesc))
                        {
                            MultipleMon.Remove(HostDesc);
                        }
                        EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, HostDesc);
                        handle.Set();
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Whiteboard toolbar cleanup for the host held in Pipe_HostDesc; a missing
                        // entry is only logged.
                        if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhiteBoardToolbar handle))
                        {
                            if (handle != null)
                            {
                                ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                handle.Close();
                            }
                        }
                        else 
                        {
                            RPCSuiteLog.WriteLogFile(" ViewerWhiteboardToolbar not found");
                        }
                    }));
                    // After cleanup, the online list is updated with the same arguments on its own
                    // thread. Only a NullReferenceException is caught in this block.
                    Thread UpdateOnlinelistTHread = new Thread(() =>
                    {
                        UpdateOnlineList(statusID, HostDesc, Msg, color);
                    });

                    //5/10/20120 : call UpdateOnlineList for Out thread
                    UpdateOnlinelistTHread.Start();
                }
                catch (NullReferenceException ex1)
                {
                    RPCSuiteLog.WriteLogFile("Exception " + ex1);
                }
            }
            else if (statusID == "2024")
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Any previous box for this host is closed and cleared before the
                        // replacement is built.
                        if (printscreentypeMessagebox[HostDesc] != null)
                        {
                            printscreentypeMessagebox[HostDesc].Close();
                            printscreentypeMessagebox[HostDesc] = null;
                        }
                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Status 2024 : Exception - " + e.ToString());
                    }

                    string hostserialno = string.Empty;

                    // The serial number comes from CompleteHostList by exact MachineName match. If
                    // several entries match, the last one wins; if none matches, the value stays
                    // empty.
                    foreach (var item in CompleteHostList)
                    {
                        if (item.MachineName == HostDesc)
                        {
                            hostserialno = item.MachineID;
                        }
                    }
                    // Msg "1" picks box type 4 with the print-screen-key text; any other value
                    // picks type 5 with the screenshot-captured text.
                    if (Msg == "1")
                    {
                        printscreentypeMessagebox[HostDesc] = new RPCMessageBox(ObriTo.Properties.strings.String_PrintScreenKey, 4, ObriTo.Properties.strings.String_PrintScreen, hostserialno);
                    }
                    else
                    {
                        printscreentypeMessagebox[HostDesc] = new RPCMessageBox(ObriTo.Properties.strings.String_ScreenShotCaptured, 5, ObriTo.Properties.strings.String_PrintScreen, hostserialno);
                    }

                    printscreentypeMessagebox[HostDesc].ShowInTaskbar = false;
                    // The box's Win32 owner is set to the main window of process PID, which keeps
                    // it above that window. A non-numeric PID leaves PIDValue at 0 after TryParse.
                    System.Windows.Interop.WindowInteropHelper wIh2 = new System.Windows.Interop.WindowInteropHelper(printscreentypeMessagebox[HostDesc]);
                    int PIDValue;
                    int.TryParse(PID, out PIDValue);
                    Process processObj2 = Process.GetProcessById(PIDValue);
                    wIh2.Owner = processObj2.MainWindowHandle;
                    printscreentypeMessagebox[HostDesc].WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    printscreentypeMessagebox[HostDesc].Show();
                }));

            }
            //*************** Receive from Output channel of Daemon ****************//
            else
            {
                // Messages for the session in storedSessionIDText go to updateCon asynchronously
                // and are logged. This check comes before 2025 and 2027, so those IDs for the
                // stored session reach updateCon instead of the branches below.
                if (storedSessionIDText.Equals(HostDesc.Trim()))
                {
                    this.Dispatcher.BeginInvoke(updateCon, new object[] { statusID, Pipe_Message, HostDesc });
                    RPCSuiteLog.WriteLogFile(statusID + "-" + Pipe_Message);
                }

                else if (statusID == "2025")
                {
                    try
                    {
                        // 2025 closes the host's whiteboard toolbar, then shows a topmost message
                        // box with the unlock text and keeps it in msgbx. A later 2027 closes that
                        // box.
                        string dispMsg = ObriTo.Properties.strings.String_UnlocktheremotecomputertoaccessWhiteboard;

                        this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out WhiteBoardToolbar handle))
                            {
                                if (handle != null)
                                {
                                    ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                    handle.Close();
                                }
                            }

                            msgbx = new RPCMessageBox(dispMsg, 1, "Whiteboard", "");
                            // The fixed height and topmost flag are set before Show; the cursor is
                            // also forced back to the arrow.
                            msgbx.Height = 220;
                            msgbx.Activate();
                            msgbx.Focus();
                            msgbx.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            msgbx.Topmost = true;
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            msgbx.Show();
                        }));

                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Status 2025 : Exception - " + e.ToString());
                    }

                }
                //Whiteboard document Saved
                else if (statusID == "2027")
                {
                    try
                    {
                        this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            // Only the box currently referenced by msgbx is closed, and the
                            // reference is kept after Close.
                            if(msgbx != null)  // 23/7/2017 : memory leak
                                msgbx.Close();
                        }));
                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Status 2026 : Exception - " + e.ToString());
                    }
                }
                else
                {
                    // Any other ID for a host that is not the stored session is handed to
                    // UpdateOnlineList on a new thread.
                    Thread UpdateOnlinelistTHread = new Thread(() =>
                    {
                        UpdateOnlineList(statusID, HostDesc, Msg, color);
                    });
                    UpdateOnlinelistTHread.Start();
                }
            }            
        }

        /// <summary>
        /// 11/02/2019 : Launch RPCToolbar form here (As Client side Toolbar we have Normal and Aftersales)
        /// </summary>
        /// <param name="HostDesc"></param>
        /// <param name="Msg"></param>
        /// <param name="PID"></param>
        private void LaunchToolbar(String HostDesc, String Msg, String PID, bool HD_launch, bool sysIno_Alive)
        {
            // Builds the toolbar on the UI thread and keeps it in rt, which the 2006 handler uses
            // to refresh system info. Invoke blocks until the constructor has taken HostOSVer and
            // WinOrMac. Both are reset right after, so the next toolbar sees empty values unless
            // they are set again.
            this.Dispatcher.Invoke(new Action(() =>
            {
                rt = new RPCToolbar(HostDesc, Msg, PID, this, HD_launch, sysIno_Alive, HostOSVer, WinOrMac);
                rt.ShowInTaskbar = false;
                rt.Show();
            }));

            HostOSVer = string.Empty;
            WinOrMac = 0;
            GC.Collect();
        }

        /// <summary>
        /// 11/02/2019 : Whiteboard ToolBar (Viewer Side)
        /// </summary>
        /// <param name="HostDesc"></param>
        private void LaunchWhiteBoardToolBar(String HostDesc, String PID, string flag5)
        {
            // The whole creation runs synchronously on the UI thread.
            // WhiteBoardToolbar.ViewerToolbarExist keeps a second toolbar from opening for the
            // same host.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!WhiteBoardToolbar.ViewerToolbarExist(HostDesc))
                {
                    ViewerWhiteboardToolbar = new WhiteBoardToolbar(HostDesc, PID, flag5);
                    ViewerWhiteboardToolbarThreadDict.Add(HostDesc, ViewerWhiteboardToolbar);
                    // The key is copied before HostDesc may be overwritten below. The Closed
                    // lambda captures the copy, so closing removes the entry under the original
                    // key, not the decoded text.
                    string toolbarHostDesc = HostDesc;
                    ViewerWhiteboardToolbar.Closed += (s, e) => ViewerWhiteboardToolbarThreadDict.Remove(toolbarHostDesc);

                    // 15/10/2018 : To Resolve B04482:If ‘Accept’ the whiteboard dialog more than two times, an exception will occur in ‘Partner Notes’ window .
                    if (flag5 == "" || flag5 == "0")
                    {
                        // With flag5 empty or "0", HostDesc is base64-decoded for the label and
                        // tooltip only; the dictionary key stays in its original form.
                        HostDesc = Utilities.ConvertFromBase64(HostDesc, "0");
                    }


                    ViewerWhiteboardToolbar.Hostdesc.Text = "(" + HostDesc + ")";
                    ViewerWhiteboardToolbar.Hostdesc.ToolTip = HostDesc;
                    ViewerWhiteboardToolbar.Show();
                }
            }));

            GC.Collect();
        }

        private void MinimizeWinAutoLoginPopup(string HostDesc)
        {
            try
            {
                WinAutoLoginPopup handle = null;
                WinAutoLoginDic.TryGetValue(HostDesc, out handle);
                if (handle != null)
                {
                    System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {

                        // Minimizes the popup and drops Topmost. A blocking Invoke of an empty
                        // delegate at ApplicationIdle then waits until the popup's dispatcher has
                        // worked through higher-priority items, so the state change is applied
                        // before logging.
                        handle.WindowState = WindowState.Minimized;
                        handle.Topmost = false;
                        try
                        {
                            handle.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new NoArgDelegate(delegate { }));
                        }
                        catch (Exception) { }

                        RPCSuiteLog.WriteLogFile("Window Minimized");
                    }));
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("WinAutoLogin :Exception while MinimizeWinAutoLoginPopup [" + e.ToString() + "]");
            }
        }

        private void CloseWinAutoLoginPopup(string HostDesc)
        {
            try
            {
                WinAutoLoginPopup handle = null;
                WinAutoLoginDic.TryGetValue(HostDesc, out handle);
                if (handle != null)
                {
                    System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        try
                        {
                            // Errors from Close are swallowed so the log line still runs; the
                            // entry is removed only if Close did not throw.
                            handle.Close();
                            if (WinAutoLoginDic.ContainsKey(HostDesc))
                            {
                                WinAutoLoginDic.Remove(HostDesc);
                            }
                        }
                        catch (Exception) { }
                        RPCSuiteLog.WriteLogFile("Window Closed");

                    }));
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("WinAutoLogin :Exception while CloseWinAutoLoginPopup [" + e.ToString() + "]");
            }
        }

        private void MaximizeWinAutoLoginPopup(string HostDesc)
        {
            try
            {
                WinAutoLoginPopup handle = null;
                WinAutoLoginDic.TryGetValue(HostDesc, out handle);
                if (handle != null)
                {
                    System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        // Despite the name, this restores the popup to Normal rather than
                        // maximizing it. Topmost is set, the dispatcher is flushed at Normal
                        // priority, and then Topmost is cleared, which brings the popup to the
                        // front without leaving it pinned above other windows.
                        handle.WindowState = WindowState.Normal;
                        handle.Topmost = true;
                        try
                        {
                            handle.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoArgDelegate(delegate { }));
                        }
                        catch (Exception) { }
                        handle.Topmost = false;
                        RPCSuiteLog.WriteLogFile("Window Maximized");
                    }));
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("WinAutoLogin :Exception while MaximizeWinAutoLoginPopup [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Meant to run on a dedicated thread, since it blocks indefinitely in WaitOne and returns
        /// only on abort or after repeated setup failures.
        /// </summary>
        private void WaitForWinAutoLoginWindowStateChangeEvent()
        {
            int ExceptionCount = 0;

            while (true)
            {
                try
                {
                    // Creates or opens a manual-reset event in the Global namespace, visible
                    // across sessions; whatever sets it has to use the same name.
                    EventWaitHandle EventWaitWinAutoLoginMove = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\WinAutoLoginStatechangedEvent");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForWinAutoLoginWindowStateCEvent: Waiting");
                            // Blocks until the event is set. Reset is required because a
                            // manual-reset event stays signalled, and WaitOne would otherwise
                            // return at once on every pass.
                            EventWaitWinAutoLoginMove.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForWinAutoLoginWindowStateCEvent Received");
                            EventWaitWinAutoLoginMove.Reset();
                            // The target host and position are reread from the WinAutoLogin ini
                            // section after each signal; for example, left "120" and top "80" move
                            // that host's popup to (120, 80). A non-numeric value throws in
                            // Convert.ToInt32, and a missing popup throws inside the dispatcher
                            // call. The inner catch logs either, and waiting resumes.
                            string HostDesc = ini.Read("HostDescription", "WinAutoLogin");
                            string Profile = ini.Read("ProfileName", "WinAutoLogin");
                            string leftVal = ini.Read("left", "WinAutoLogin");
                            int left = Convert.ToInt32(leftVal);
                            string topVal = ini.Read("top", "WinAutoLogin");
                            int top = Convert.ToInt32(topVal);

                            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                WinAutoLoginPopup handle = null;
                                WinAutoLoginDic.TryGetValue(HostDesc, out handle);
                                handle.Left = left;
                                handle.Top = top;
                                // Topmost is set and left on, and the empty ApplicationIdle Invoke
                                // lets the move be processed before the next wait.
                                handle.Topmost = true;
                                try
                                {
                                    handle.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new NoArgDelegate(delegate { }));
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ WaitForWinAutoLoginWindowStateCEvent [" + e.ToString() +"]");
                                }
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort closes the event handle and leaves the inner loop; the
                            // outer catch also stops on abort.
                            EventWaitWinAutoLoginMove.Close();
                            break;
                        }
                        catch (Exception e)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForWinAutoLoginWindowStateCEvent: " + e.Message);
                        }
                    }
                    // The inner loop ends only through the abort path, so this break ends the
                    // method.
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    //2020.12.18: Issue: Since  exception raised client is staying on 'creating thread's and opening log file 40K times
                    System.Threading.Thread.Sleep(1000);
                    // Failure to set up the event is retried after a one-second pause. When
                    // ExceptionCount reaches 5 the method gives up, so at most five attempts are
                    // made over roughly five seconds.
                    ExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForWinAutoLoginWindowStateCEvent event ("+ExceptionCount+") at WaitForWinAutoLoginWindowStateCEvent: " + e.Message);
                    if (ExceptionCount < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
