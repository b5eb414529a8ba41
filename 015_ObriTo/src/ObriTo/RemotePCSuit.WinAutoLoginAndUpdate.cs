/*
 * Watches a machine-wide named event and, each time it is signalled, opens an auto-login popup for
 * the host, profile and screen position stored in the WinAutoLogin section of the ini settings.
 * Popups are also opened on demand. Every popup is kept in WinAutoLoginDic under its host
 * description, so a later popup for the same host takes over that entry. The upgrade windows are
 * built and shown on this window's dispatcher. Failures are written to the log instead of being
 * thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Runtime;
using System.Resources;
using System.Reflection;
using WebSocketSharp.Server;
using WebSocketSharp;
using System.ComponentModel;
using System.Web;
using System.Threading;
using System.Windows.Threading;
using System.ServiceProcess;
using System.Management;
using System.Windows.Forms;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs as a blocking loop on a worker thread. The outer loop creates or opens the named
        /// event and, on failure, waits one second and retries. retrycount is never reset, so the
        /// fifth failed attempt ends the method.
        /// </summary>
        private void WaitForWinAutoLoginEvent()
        {
            int retrycount = 0;

            while (true)
            {
                try
                {
                    // A manual-reset handle created unsignalled, in the Global namespace so a
                    // signal from another session reaches it.
                    EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\WinAutoLoginEvent");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForWinAutoLoginEvent: Waiting");
                            ewh.WaitOne();

                            RPCSuiteLog.WriteLogFile("WaitForWinAutoLoginEvent Received");

                            // A manual-reset event stays signalled until reset, so without this
                            // WaitOne would return at once and open popups in a tight loop.
                            ewh.Reset();
                            string HostDesc = ini.Read("HostDescription", "WinAutoLogin");
                            string strProfileName = ini.Read("ProfileName", "WinAutoLogin");
                            string strTempLeft = ini.Read("left", "WinAutoLogin");
                            // A non-numeric value throws here. The inner catch logs it, and the
                            // loop goes back to waiting without showing a popup.
                            int left = Convert.ToInt32(strTempLeft);
                            string strTempTop = ini.Read("top", "WinAutoLogin");
                            int top = Convert.ToInt32(strTempTop);

                            RPCSuiteLog.WriteLogFile("Opening WinAutoLogin Popup -");

                            // Invoke is synchronous, so the next wait starts only after the popup
                            // is shown. If there is no current application or dispatcher, nothing
                            // is shown and the signal is still consumed.
                            System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                            {
                                string strPID = string.Empty;
                                WinAutoLoginPopup wp = new WinAutoLoginPopup(HostDesc, strProfileName, strPID);
                                wp.Left = left;
                                wp.Top = top;
                                // Keyed by host description: a second signal for the same host
                                // replaces the stored popup reference rather than adding a
                                // duplicate.
                                if (!WinAutoLoginDic.ContainsKey(HostDesc))
                                {
                                    WinAutoLoginDic.Add(HostDesc, wp);

                                }
                                else
                                {
                                    WinAutoLoginDic.Remove(HostDesc);
                                    WinAutoLoginDic.Add(HostDesc, wp);
                                }
                                wp.Show();
                                wp.Topmost = true;

                                try
                                {
                                    // Invoking an empty delegate at ApplicationIdle priority makes
                                    // the dispatcher run higher-priority pending work, such as
                                    // layout and rendering of the new popup, before this call
                                    // returns.
                                    wp.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (NoArgDelegate)delegate { });
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ Launching winAutoLogin Popup [" + ex.ToString() + "]");
                                }
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            // Releases the handle and leaves both loops when the thread is aborted
                            // while waiting or handling a signal.
                            ewh.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForLogoutEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);//Checks whether event is created every 1sec
                    retrycount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForLogoutEvent event (" + retrycount + ") at WaitForLogoutEvent: " + ex.Message);
                    if (retrycount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        private void WinAutoLoginPopupStateChaged(string HostDesc, string strProfileName, int left, int top)
        {
        }

        /// <summary>
        /// Opens a popup on demand with a caller-supplied PID. Unlike the event path, it sets
        /// neither position nor Topmost.
        /// </summary>
        private void LaunchWinAutoLoginPopup(string HostDesc, string strProfileName, string PID)
        {
            try
            {
                // Exceptions thrown inside the delegate surface from Invoke and are logged by the
                // catch below.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    WinAutoLoginPopup winAutoLoginPopup = new WinAutoLoginPopup(HostDesc, strProfileName, PID);

                    if (!WinAutoLoginDic.ContainsKey(HostDesc))
                    {
                        WinAutoLoginDic.Add(HostDesc, winAutoLoginPopup);

                    }
                    else
                    {
                        WinAutoLoginDic.Remove(HostDesc);
                        WinAutoLoginDic.Add(HostDesc, winAutoLoginPopup);
                    }
                    winAutoLoginPopup.Show();


                    RPCSuiteLog.WriteLogFile("Launched winAuto popup for [" + HostDesc + "]");
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("WinAutoLogin :Exception while Launching LaunchWinAutoLoginPopup [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Event-handler signature. It shows an upgrade window in mode "1" for HostDescForUpdate.
        /// </summary>
        private void launchForUpdate(System.Object sender, EventArgs args)
        {
            try
            {
                if (RemotePartnerUpgrade == null)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        RemotePartnerUpgrade = new PartnerUpgrade("1", HostDescForUpdate);
                        RemotePartnerUpgrade.Show();
                    }));

                    // Runs after the synchronous Invoke has returned, so the field holds the
                    // window only while the call is in progress.
                    RemotePartnerUpgrade = null;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception launching for update: " + ex.ToString());
            }
        }

        /// <summary>
        /// Each call creates and shows a new mode "2" upgrade window for HostDescForOLDUpdate; no
        /// reference to it is kept.
        /// </summary>
        private void launchForUpdateStatus(System.Object sender, EventArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    PartnerUpgrade RemotePartnerUpgrade2 = new PartnerUpgrade("2", HostDescForOLDUpdate);
                    RemotePartnerUpgrade2.Show();
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception updating status: " + ex.ToString());
            }
        }

    }
}
