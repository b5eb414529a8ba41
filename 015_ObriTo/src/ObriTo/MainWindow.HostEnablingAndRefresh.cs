/*
 * Registers this computer as a remotely reachable host for the stored user, then moves the window,
 * background threads and settings into the enabled state. TryEnablingHost reads the username and
 * host description and asks the server for a numeric result. It turns that result either into the
 * success path or into an error in the compact host view. It then acts on Program.g_uAccessStatus
 * to update the status UI, credential monitoring and codec settings. HttpWebResponseHandler posts
 * form data and hands back the reply body or error text through ref strings. Refresh and
 * RefreshControl pump the WPF dispatcher by invoking an empty delegate at a chosen priority.
 */
using System;
using System.Management;

using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using System.Text;



using System.ServiceProcess;
using System.Threading;

using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

using System.Security.Cryptography;
using System.Drawing.Printing;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Resources;
using System.Xaml;
using ObriTo.Common;

using WebSocketClient;
using Newtonsoft.Json;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Uri = System.Uri;
using ObriTo.Properties;
using System.Windows.Media.Animation;



using System.Web;

using System.Security;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
	public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Works directly on window controls, so it must run on the dispatcher thread. On success
        /// it blocks that thread with Thread.Sleep for 500 + 8000 + 10 + 2000 = 10510 ms in total.
        /// It also calls Refresh, which pumps the dispatcher while it waits.
        /// </summary>
        public void TryEnablingHost()
        {
            // The communicator gets this window; its CheckIfThisHostCanBeEnabled call below
            // supplies the result code that drives every later branch.
            ServerCommunicator serverCommunicator = new ServerCommunicator(this);
            // The two files are read through different wrappers: host description through the
            // Unicode reader, and the encoded ScriptHostDesc is written to the settings file near
            // the end.
            IniFile iniRPCSettings = new IniFile("RPCSettings.ini");
            IniFileForUnicode iniHostDesc = new IniFileForUnicode("HostDesc.ini");
            string sEmailId = String.Empty;
            sEmailId = "";
            string sUsername = System.String.Empty;
            iniRPCSettings.Read("Login", "DesktopIconClick");
            // The username is also the section name for per-user keys; later code repeats
            // ini.Read("Username", "DesktopIconClick") to find that section again.
            sUsername = iniRPCSettings.Read("Username", "DesktopIconClick");
            // With no username the method returns before any server call or UI change.
            // Program.g_uAccessStatus keeps its earlier value and UpdateHostStatus is not run.
            if(string.IsNullOrEmpty(sUsername))
            {
                RPCSuiteLog.WriteLogFile("TryAutoEnablingHost failed due to username NULL");
                return;
            }

            // The else branch at the end sets UACCESS_ERROR, which later shows the
            // unable-to-connect message with its 7 second timer.
            if (serverCommunicator != null)
            {
                string sVerificationCode = "";
                string sAccessKeyID = "";
                int iResult;


                try
                {
                 
                    // The limit is loaded only while the global is still below 1, so a value set
                    // earlier is kept. Int32.Parse throws on a non-numeric MaxHostCount, which
                    // lands in the outer catch and shows the configure-failed text.
                    if (Program.g_allowedHosts < 1)
                    {
                        string allowedHosts = ini.Read("MaxHostCount", sUsername);
                        if (!string.IsNullOrEmpty(allowedHosts))
                        {
                            Program.g_allowedHosts = Int32.Parse(allowedHosts);
                        }
                    }
                  
                    // A description the user already typed wins. Otherwise the saved description
                    // is used, or the machine name when none is saved. The main window and compact
                    // view boxes are filled together so they match.
                    if (string.IsNullOrEmpty(hostHostDesc.Text))
                    {
                        String hostDesc = iniHostDesc.ReadUnicodeData("Host Description", "RegSettings");
                        if (String.IsNullOrEmpty(hostDesc))
                        {
                            hostHostDesc.Text = hostCompactView.hostHostDesc.Text = System.Environment.MachineName;
                            string hostDescHash = hostHostDesc.Text;
                            EnterPrisehostHostDesc.Text = hostCompactView.EnterPrisehostHostDesc.Text = Utilities.ConvertFromBase64(hostDescHash, "0");
                        }
                        else
                        {
                            hostHostDesc.Text = hostCompactView.hostHostDesc.Text = hostDesc;
                            string hostDescHash = hostHostDesc.Text;
                            EnterPrisehostHostDesc.Text = hostCompactView.EnterPrisehostHostDesc.Text = hostDescHash;
                        }
                    }

                    // Sends the MAC id, username, login password and description. It gets back the
                    // verification code, access key id and new-user flag through out parameters.
                    // The branches below, by the messages they show, treat 1 as success, 2 and 5
                    // as bad descriptions, 3 as host limit reached, 4 as an outdated client and 6
                    // as logout.
                    iResult = serverCommunicator.CheckIfThisHostCanBeEnabled(MACID, sEmailId, sUsername, App.m_LoginPassword, hostHostDesc.Text, out sVerificationCode, out sAccessKeyID, out m_isNewUser);

                    // A limit result is reconsidered by plan. The free check comes first, so if
                    // either the PlanType key or App.UserPlantype says "Free User", the code stays
                    // 3. Otherwise "Paid User" turns it into 1, so the host is enabled anyway, and
                    // any other plan string leaves 3.
                    if (iResult == 3)
                    {
                        string plan_desc = ini.Read("PlanType", "General Settings");
                        if (plan_desc == "Free User" || App.UserPlantype == "Free User")
                        {

                            RPCSuiteLog.WriteLogFile("User plan free account exceeded the maximum number of computers.");
                            iResult = 3;

                        }
                        else if (plan_desc == "Paid User" || App.UserPlantype == "Paid User")
                        {
                            iResult = 1;
                            RPCSuiteLog.WriteLogFile("User plan Paid account Max Hosts Reached, Additional hosts will be charged");
                        }
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }
                    // Success path: tidy up the setup UI, stop old listeners, store user data,
                    // restart the service and show the status window.
                    if (iResult == 1)
                    { //RESULT_SUCCESS

                        try
                        {
                            // Only the exact string "false" in the per-user ShowConfigWindow key
                            // fires the restart event; an empty or missing value does not.
                            String ShowConfig = ini.Read("ShowConfigWindow", ini.Read("Username", "DesktopIconClick"));

                            if (ShowConfig == "false")
                            {
                                RPCSuiteLog.WriteLogFile("Before setting RPCForceServiceRestart - TEH");
                                // A named manual-reset event in the Global namespace can be seen
                                // across sessions. Set leaves it signaled for any process that
                                // opens the same name.
                                EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCForceServiceRestart");
                                ewh.Set();
                            }
                            RPCSuiteLog.WriteLogFile("####### Set RPCForceServiceRestart event - TAEH");
                            ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));
                            // Blanking ShowConfigWindow means the "false" test above will not fire
                            // on a later call unless something writes "false" back.
                            ini.Write("ShowConfigWindow", "", ini.Read("Username", "DesktopIconClick"));
                           

                            //ExtraFeature start
                            if (IsWindows10())
                            {
                                // On Windows 10 the driver button is shown, and its label depends
                                // on whether InstallDisplayDriver in General Settings is "1".
                                InstallDisplayDriver.Visibility = System.Windows.Visibility.Visible;
                                BlankHostScreenBorder.Visibility = System.Windows.Visibility.Visible;
                                BlankHostScreenBorder.Margin = new System.Windows.Thickness(150, 0, 150, 0);


                                if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                                {
                                    InstallDisplayDriver.Content = ObriTo.Properties.strings.String_UninstallMonitorDriver;
                                }
                                else
                                {
                                    InstallDisplayDriver.Content = "Install monitor driver";
                                }

                            }
                            else
                            {
                                // Elsewhere the blank-screen border is collapsed and takes no
                                // layout space, while the driver button is only hidden and still
                                // keeps its space.
                                BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;
                                InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
                            }
                            //ExtraFeature end
                           
                            RPCSuiteLog.WriteLogFile("Application Soho/Team Configure end");
                            // The compact view is hidden and the field cleared. Later uses in this
                            // path check for null, so they skip it.
                            if (hostCompactView != null)
                            {
                                hostCompactView.Hide();
                                RPCSuiteLog.WriteLogFile("E @ hidding hostcompactview - ERAC");
                            }
                            hostCompactView = null;


                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception@ TryEnablingHost [" + ex.ToString() + "]");
                        }


                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Can Enable");
                         
                       
                        // Each listener thread is aborted only if it exists and is still alive, so
                        // a missing or finished thread is skipped without error.
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        {
                            RemoveHostReceiveEventthread.Abort();
                        }
                        
                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        {
                            ChangePersonalKeyEventThread.Abort();
                        }
                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        {
                            EndSessionReceiveEventthread.Abort();
                        }
                     
                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        {
                            SuiteWebsocketForRefreshThread.Abort();
                        }
                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                        {
                            SuitePingThread.Abort();
                        }
                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        {
                            RenameReceiveEventthread.Abort();
                        }
                        // The host-list websocket is closed only when connected, but the field is
                        // cleared either way, so a fresh connection must be made later.
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                            {
                                webSockForHostList.CloseConnection();
                            }
                            webSockForHostList = null;
                        }



                        // Builds a HOST_DETAILS_UPDATE message carrying the per-user WOLMID value
                        // and stores it under "WOL Updated" rather than sending it here.
                        String WOLMID = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick"));
                        String sendBtnResult = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WOLMID + "\"}}";
                        ini.Write("WOL Updated", sendBtnResult, ini.Read("Username", "DesktopIconClick"));
                        Thread.Sleep(500);
                        Username = ini.Read("Username", "DesktopIconClick");
                        RPCRegitryAPIs rPCRegitryAPIs = new RPCRegitryAPIs();
                        // Receives both the trimmed and untrimmed description, the key from the
                        // password box, and the access key id and new-user flag returned by the
                        // server check.
                        rPCRegitryAPIs.StoreUserData(Username, String.Empty, hostHostDesc.Text.Trim(), hostHostKey.Password, sAccessKeyID, true, m_isNewUser, hostHostDesc.Text, false, false,"");

                        // Any InSession value other than exactly "1", including a missing one, is
                        // set to "0", so an active session flag survives while everything else is
                        // normalized.
                        if (ini.Read("InSession", "General Settings") != "1")
                        {
                            ini.Write("InSession", "0", "General Settings");
                        }


                        // Marks success so the status checks after UpdateHostStatus take the
                        // enabled branch.
                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;

                        Boolean isRTLString = false;
                        // ConvertToBase64 also reports through its ref flag whether the text is
                        // right-to-left. flag5 records that as "1" or "0" next to the encoded
                        // description.
                        string sHostDescription = Utilities.ConvertToBase64(hostHostDesc.Text, ref isRTLString);
                        if (isRTLString)
                        {
                            ini.Write("flag5", "1", "RegSettings");
                        }
                        else
                        {
                            ini.Write("flag5", "0", "RegSettings");
                        }
                        iniRPCSettings.Write("ScriptHostDesc", sHostDescription, "RegSettings");

                        // A running policy thread is aborted before a new one is started. Policy
                        // fetch threads here are set to STA before Start, which must come first
                        // because apartment state cannot change once a thread runs.
                        if (PolicyThread != null && PolicyThread.IsAlive)
                        {
                            PolicyThread.Abort();
                        }

                            PolicyThread = new Thread(() =>
                            {
                                ExecutePolicyGetURL(true);
                            });

                        PolicyThread.SetApartmentState(ApartmentState.STA);
                        PolicyThread.Start();

                        // Starts the service and then waits 8 seconds before deciding how to
                        // handle policy settings.
                        StartRemotePCService();
                        Thread.Sleep(8000);

                        string plan_desc = string.Empty;
                        // Reads the per-user "plan_desc" key, not the General Settings "PlanType"
                        // used above. The comparison is lower-cased, so "Enterprise" or
                        // "ENTERPRISE" also match.
                        plan_desc = ini.Read("plan_desc", ini.Read("Username", "DesktopIconClick").Trim());
                        if (plan_desc.ToLower() == "enterprise")
                        {
                            // For enterprise users a second fetch runs with false; PolicyThread
                            // then refers to this new thread, and the earlier one is left running.
                            PolicyThread = new Thread(() =>
                            {
                                ExecutePolicyGetURL(false);
                            });

                            PolicyThread.SetApartmentState(ApartmentState.STA);
                            PolicyThread.Start();
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("clear previous values");
                            // Non-enterprise users get any stored policy settings removed, so a
                            // downgraded account does not keep old policies.
                            RemovePolicySettings();
                        }


                        // Marks the codec JSON as configured for host only when App.ProductName
                        // equals the literal checked here.
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                            RPCSuiteLog.WriteLogFile("Codec Host Enabled from EnablingHost");
                        }
                        try
                        {
                            // flag7 decides follow-up: "1" starts the rename call on its own STA
                            // thread. "3" resets the flag to "0" and signals the global
                            // BriveDor360 event. Any other value does nothing.
                            String isDorvoRio360 = ini.Read("flag7", ini.Read("Username", "DesktopIconClick"));
                            if (isDorvoRio360 == "1")
                            {
                                RPCSuiteLog.WriteLogFile("[Flag7 value is 1, so calling DorvoRio360 rename api -3]");
                                Thread BriveDorRenameThread = new Thread(() => CallBriveDor360Rename());
                                BriveDorRenameThread.SetApartmentState(ApartmentState.STA);
                                BriveDorRenameThread.Start();
                            }
                            else if (isDorvoRio360 == "3")
                            {
                                ini.Write("flag7", "0", ini.Read("Username", "DesktopIconClick"));
                                RPCSuiteLog.WriteLogFile("BriveDor360 Setup installation not succeded");
                                EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\BriveDor360");
                                ewh.Set();
                                RPCSuiteLog.WriteLogFile("[Flag7 value is zero or null, so not calling DorvoRio360 rename api]");
                            }

                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("[Exception @ Rename BriveDor360 [" + ex.ToString() + "]");

                        }

                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Enabled");
                        
                        
                    
                        try
                        {
                            // The first success creates the status window, showing it unless the
                            // app was started at startup. Refresh then pumps the dispatcher so the
                            // window can render before the compact view closes.
                            if (sw == null)
                            {
                                sw = new StatusWindow(this);
                                if (!App.bApplicationLaunchFromStartup)
                                {
                                    sw.Show();
                                    RPCSuiteLog.WriteLogFile("TEH - show");
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile(" Hide the Sataus Window, since it's launched from startup -TEH");
                                    
                                }
                                Refresh(sw);
                                // bForceClose is raised only around the Close call and lowered
                                // right after. The compact view field is cleared whether or not it
                                // existed.
                                bForceClose = true;
                                if (hostCompactView != null)
                                {
                                    hostCompactView.Close();
                                }
                                hostCompactView = null;
                                bForceClose = false;

                            }
                            else
                            {
                                 // An existing status window is updated in place. A description
                                 // over 20 characters is cut to 17 plus "...": a 25-character name
                                 // shows as 20 characters, with the full text as tooltip. Exactly
                                 // 20 characters shows whole.
                                 var iniDupFile = new IniFileForUnicode("HostDesc.ini");
                                String sAppicationHostDescription = iniDupFile.ReadUnicodeData("Host Description", "RegSettings");
                                if (sAppicationHostDescription.Length > 20)
                                {
                                    String sShortHostDescription = sAppicationHostDescription.Substring(0, 17);
                                    sw.HostDescription.Text = sShortHostDescription+="...";
                                    sw.HostDescription.ToolTip = sAppicationHostDescription;
                                }
                                else
                                {
                                    sw.HostDescription.Text = sAppicationHostDescription;
                                }
                                sw.PopupLogo.Source = new BitmapImage(new Uri("/Resources/Windows_online.png", UriKind.Relative));

                                sw.TextBoxShortDescription.Text = ObriTo.Properties.strings.Sting_AlwaysOnRemoteConfigured;
                                sw.TextBoxShortDescription1.Text = ObriTo.Properties.strings.String_YourComputer;

                                // A disable-button title longer than 12 characters keeps its first
                                // 11 plus "...": a 15-character title shows 14 characters. A
                                // 12-character title is shown whole.
                                if (ObriTo.Properties.strings.DISABLE_NOW_BUTTON_TITLE.Length > 12)
                                {
                                    sw.Disablebutton.Content = ObriTo.Properties.strings.DISABLE_NOW_BUTTON_TITLE.Substring(0, 11) + "...";
                                }
                                else
                                {
                                    sw.Disablebutton.Content = ObriTo.Properties.strings.DISABLE_NOW_BUTTON_TITLE;
                                }

                                sw.Activate();
                                bForceClose = true;
                                if (hostCompactView != null)
                                {
                                    hostCompactView.Close();
                                }
                                hostCompactView = null;
                                bForceClose = false;

                            }

                        }
                        catch (Exception )
                        {
                        }
                        
                    }
                    else if (iResult == 2)
                    {
                        // Result 2 shows its message and returns without calling UpdateHostStatus,
                        // so the global access status is not changed.
                        hostCompactView.CRAErrorText.Visibility = System.Windows.Visibility.Visible;
                        hostCompactView.CRAErrorText.Text = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                        return;
                    }
                    else if (iResult == 3)
                    {
                        // Result 3 does not return. It sets UACCESS_UPGRADE, shows the upgrade
                        // button and falls through to UpdateHostStatus and the upgrade branch,
                        // which only logs.
                        hostCompactView.CRAErrorText2.Visibility = System.Windows.Visibility.Visible;
                        hostCompactView.CRAErrorText2.Text = ObriTo.Properties.strings.String_ExceededMaxMachinesAllowedSub;
                        hostCompactView.CRAErrorText.Text = "";
                        UpgradeAccountBtn.Visibility=System.Windows.Visibility.Visible;
                        Program.g_uAccessStatus = Program.UACCESS_UPGRADE;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");

                    }
                    else if (iResult == 4)
                    {
                        // Result 4 also falls through without setting a status, so the branch
                        // taken below depends on whatever status was already stored.
                        hostCompactView.CRAErrorText.Visibility = System.Windows.Visibility.Visible;
                        hostCompactView.CRAErrorText.Text = ObriTo.Properties.strings.String_DownloadOlderVersion; 
                    }
                    else if (iResult == 5)
                    {
                        hostCompactView.CRAErrorText.Visibility = System.Windows.Visibility.Visible;
                        hostCompactView.CRAErrorText.Text = ObriTo.Properties.strings.String_InvalidNameAllowedSpecialChar;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                        return;
                    }
                    else if (iResult == 6)
                    {
                        // Result 6 runs HandleLogOut on a new thread and returns at once, leaving
                        // the status unchanged.
                        new Thread(HandleLogOut).Start();
                        return;
                    }
                    else
                    {
                        // Any unlisted code shows the generic failure, logs the number and
                        // returns.
                        hostCompactView.CRAErrorText.Visibility = System.Windows.Visibility.Visible;
                        hostCompactView.CRAErrorText.Text = ObriTo.Properties.strings.String_FailedToConfigure;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : TEH : Unknown result " + iResult);
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from anything above end here with the configure-failed text and a
                    // return, so UpdateHostStatus is skipped. The null check covers the success
                    // path having already cleared the compact view.
                    if (hostCompactView != null)
                    {
                        hostCompactView.CRAErrorText.Visibility = System.Windows.Visibility.Visible;
                        hostCompactView.CRAErrorText.Text = ObriTo.Properties.strings.String_FailedToConfigure;
                    }
                    RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Exception ( " + e.ToString() + " )");
                    return;
                }
            }
            else
            {
                Program.g_uAccessStatus = Program.UACCESS_ERROR;
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Error");
            }

            // Reached after success, result 3, result 4 and the else branch; the status-specific
            // UI follows.
            UpdateHostStatus();

            if (Program.g_uAccessStatus == Program.UACCESS_SUCCESS)
            {
                // Switches the main window to the configured state: disable-access label, ready
                // message, secure icon and hidden configure grid.
                EnableInstantAccess = false;
                m_isUAccessSetup = true;

                SetupUAccessContent = ObriTo.Properties.strings.String_DisableAccess;
                StatusMessageText.Text = ObriTo.Properties.strings.String_ReadyToConnect;
                StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                if (notifyIcon != null)
                {
                    notifyIcon.UpdateNotifyIcon(1);
                }
                // The account monitor is only stopped here. The credential monitor is stopped and
                // then restarted on a new STA thread.
                if (m_accMonitorThread != null && m_accMonitorThread.IsAlive)
                {
                    m_accMonitorThread.Abort();
                }
                if (m_credentialMonitorThread != null && m_credentialMonitorThread.IsAlive)
                    m_credentialMonitorThread.Abort();

                m_credentialMonitorThread = new Thread(MonitorAccountCredentialChanges);
                if (m_credentialMonitorThread != null)
                {
                    RPCSuiteLog.WriteLogFile(" MonitorAccountCredentialChanges Thread - Started (E).");
                    m_credentialMonitorThread.SetApartmentState(ApartmentState.STA);
                    m_credentialMonitorThread.Start();
                    System.Threading.Thread.Sleep(10);
                }

                try
                {
                    RPCSuiteLog.WriteLogFile("Computer enabled successfully");
                    

                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Showing tray while system configuration time. [" + ex.ToString() + "]");
                }

                // The codec JSON gets the host flag, machine id, personal-key setting and the
                // per-user HostAT token.
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                    RPCSuiteLog.WriteLogFile("Codec Host Enabled from EnablingHost Success");
                    CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);

                    String registerToken = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                    CodecJson.Instance.UpdateJsonSettingRegistrationToken(registerToken);
                }

                // After a 2 second wait GeneralRefreshForXaml(false) refreshes the main view.
                System.Threading.Thread.Sleep(2000);
                GeneralRefreshForXaml(false);


            }
            else if (Program.g_uAccessStatus == Program.UACCESS_INVALID)
            {
                // Reached only when Program.g_uAccessStatus already holds UACCESS_INVALID, since
                // no branch in this method assigns it.
                CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_InValidCredTryLater, 1, "");
               RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Invalid Credentials");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_ERROR)
            {
                // Shows the server-unreachable message and re-enables the session id box. The
                // timer is created once and reused, and fires after 7000 ms.
                ViewerUnableToConnect.Text = ObriTo.Properties.strings.String_UnableConnectRemotePCServerTry;
                ViewerUnableToConnect.Visibility = System.Windows.Visibility.Visible;
                SessionIdBox.IsEnabled = true;
                if (this.timerViewerClose == null)
                {
                    this.timerViewerClose = new DispatcherTimer();
                }
                this.timerViewerClose.Interval = TimeSpan.FromMilliseconds((7000));
                this.timerViewerClose.IsEnabled = true;
                this.timerViewerClose.Tick += new EventHandler(this.Timer_TickViewerClose);
                RPCSuiteLog.WriteLogFile("{0} RPCSuite : Setup Unattaneded Access : Unable to contact Server");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_UPGRADE)
            {
               RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
            }
        }
        /// <summary>
        /// Opens two download addresses through the shell, normally in the default browser.
        /// </summary>
        private void OldUserTextBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/downloads/RemoteAccessHost.exe");
            System.Diagnostics.Process.Start("https://www.vendor.example/downloads/RemoteAccessViewer.exe");
        }

        /// <summary>
        /// Opens the sign-up page through the shell and closes this window.
        /// </summary>
        private void SignUpForNewAccount_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/rpcnew/signup");
            Close();
        }


        /// <summary>
        /// Posts sPostData as a form-encoded body to sCGI and reports through the ref strings. On
        /// 200 the success string holds the body, or the unwrapped "message" when status is "OK". A
        /// non-200 reply puts "NO INTERNET" in the error string. A WebException only logs, leaving
        /// both strings as passed in.
        /// </summary>
        private void HttpWebResponseHandler(String sPostData, String sCGI, ref String sHttpWebErrorResponse, ref String sHttpWebSuccessResponse)
        {
            JavaScriptSerializer javascriptSerializer = new JavaScriptSerializer();
            // Lifts the serializer's default length limit so large replies can be deserialized.
            javascriptSerializer.MaxJsonLength = Int32.MaxValue;
            try
            {
                HttpWebRequest hwr = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(sCGI);
                // HttpWebRequest timeouts are in milliseconds, so the request gives up after 12
                // seconds.
                hwr.Timeout = 12000;
                hwr.Method = "POST";
                IWebProxy proxyObject = hwr.Proxy;
                string proxyUserName = String.Empty;
                string proxyPassword = String.Empty;

                // Credentials from GetProxyCredentials are attached to the request's default
                // proxy; empty strings are used when none are stored.
                GetProxyCredentials(ref proxyUserName, ref proxyPassword);
                RPCSuiteLog.WriteLogFile("Proxy : TryEnablingHost serverComm : UserName = " + proxyUserName);
                proxyObject.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
                hwr.Proxy = proxyObject;
                ServerCommunicator serverCommunicator = new ServerCommunicator();
                serverCommunicator.CheckProxy(ref hwr);
                // Encoding.ASCII turns any non-ASCII character in the post data into '?'.
                // ContentLength is the byte count of that encoded body.
                byte[] bytesToWrite = Encoding.ASCII.GetBytes(sPostData);
                hwr.ContentType = "application/x-www-form-urlencoded";
                hwr.ContentLength = bytesToWrite.Length;
                hwr.UserAgent = serverCommunicator.AGENT + App.Version;
                // The body must be fully written and the stream closed before GetResponse, or the
                // request cannot be sent.
                using (Stream stream = hwr.GetRequestStream())
                {
                    stream.Write(bytesToWrite, 0, bytesToWrite.Length);
                    stream.Close();
                }
                using (HttpWebResponse response = (HttpWebResponse)hwr.GetResponse())
                {
                    // HttpWebRequest throws a WebException for error statuses, so this branch sees
                    // only other non-200 replies. It sets CRAErrorText directly, so it needs the
                    // dispatcher thread.
                    if (response == null || response.StatusCode != HttpStatusCode.OK)
                    {
                        RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler : NO INTERNET");
                        sHttpWebErrorResponse = "NO INTERNET";
                        CRAErrorText.Text = ObriTo.Properties.strings.String_FailedToConfigure;
                    }
                    else
                    {
                        StreamReader stream = new StreamReader(response.GetResponseStream());
                        sHttpWebSuccessResponse = stream.ReadToEnd();

                    // Two-level parse. For {"status":"OK","message":"{\"error\":\"x\"}"}, the
                    // success string becomes {"error":"x"} and the error string becomes "x". For
                    // any other status the success string keeps the raw body.
                    var itemsResult = javascriptSerializer.DeserializeObject(sHttpWebSuccessResponse) as Dictionary<string, object>;
                    Object objResponse = new Object();
                    String sStatus = String.Empty;
                    if (itemsResult.TryGetValue("status", out objResponse))
                    {
                        sStatus = objResponse.ToString();
                    }
                        
                    if (sStatus == "OK")
                    {
                        if (itemsResult.TryGetValue("message", out objResponse))
                        {
                            sHttpWebSuccessResponse = objResponse.ToString();
                        }

                        if (!String.IsNullOrEmpty(sHttpWebSuccessResponse))
                        {
                            itemsResult = javascriptSerializer.DeserializeObject(sHttpWebSuccessResponse) as Dictionary<string, object>;
                            if (itemsResult.TryGetValue("error", out objResponse))
                                sHttpWebErrorResponse = objResponse.ToString();
                        }
                    }
                }
                }
            }
            catch (WebException ex)
            {
                try
                {
                    RPCSuiteLog.WriteLogFile("WebEx @ HttpWebResponseHandler : " + ex.ToString());
                    // When the request fails with no response, for example on a timeout,
                    // ex.Response is null. This line then throws, and the outer catch below logs
                    // it.
                    using (var stream = ex.Response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        String status = String.Empty;
                        String errordescription = String.Empty;
                        try
                        {
                            String resp = reader.ReadToEnd();
                            var itemsResult = javascriptSerializer.DeserializeObject(resp) as Dictionary<string, object>;
                            Object objResponse = new Object();
                            if (itemsResult.TryGetValue("status", out objResponse))
                            {
                                status = objResponse.ToString();
                                // The reply is parsed a second time as RootObject to take the
                                // first error's description. An empty errors list yields null
                                // through FirstOrDefault and ?. instead of throwing.
                                Error error = javascriptSerializer.Deserialize<RootObject>(resp).errors.FirstOrDefault();

                                errordescription = error?.description;
                            }

                        }
                        catch (Exception exp)
                        {
                            RPCSuiteLog.WriteLogFile("2FA : Exception at WebException(Suite) " + exp?.ToString());
                        }
                        // Only logs by status; neither ref string is set on this path.
                        switch (status)
                        {
                            case "FORBIDDEN":
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : " + errordescription);
                                break;
                            case "BAD_REQUEST":
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : " + errordescription);
                                break;
                            default:
                                RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler Suite : Unknown");
                                break;
                        }
                    }

                }
                catch (Exception exp)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ HttpWebResponseHandler : " + exp.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ HttpWebResponseHandler : " + ex.ToString());
            }
        }
        #region Public Methods
        /// <summary>
        /// Invoke at ApplicationIdle waits until the dispatcher has handled all higher-priority
        /// work, including layout, render and input, so pending UI updates appear before the call
        /// returns. Exceptions are swallowed.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            try
            {
                obj.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                     new NoArgDelegate(delegate { }));
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same pump at Normal priority. Render ranks below Normal in DispatcherPriority, so this
        /// can return before pending rendering runs.
        /// </summary>
        public static void RefreshControl(DependencyObject obj)
        {
            try
            {
                obj.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoArgDelegate(delegate { }));
            }
            catch (Exception) { }
        }
        #endregion
    }
}
