using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using WebSocketSharp;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The message box result decides the action: logout happens only when ShowMsgBox returns
        /// true, and the cursor is reset to an arrow either way.
        /// </summary>
        private void HandlePasswordChangeMsg()
        {
            try
            {
                string dispMsg = strings.String_ThePasswordForThisAccountHasBeenChangedMessage;

                // Invoke blocks the caller until the dialog is closed, because the dialog and
                // cursor must be handled on the window's dispatcher thread.
                Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    App.HasPasswordChanged = (bool)(false);
                    if (CommonUtilityFunctions.ShowMsgBox(this, dispMsg, (int)(MessageBoxButton.OKCancel), string.Empty, (int)MessageBoxImage.None, (bool)(false), (bool)(false)))
                    {
                        LogoutForSSOSettingsChanged();
                    }
                    Mouse.OverrideCursor = (Cursors.Arrow);
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }

        private void HandleTokenInvalidateMsg()
        {
            try
            {
                string dispMsg = strings.TokenError;

                Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    App.HasPasswordChanged = (bool)(false);
                    if (CommonUtilityFunctions.ShowMsgBox(this, dispMsg, (int)(MessageBoxButton.OKCancel), string.Empty, (int)MessageBoxImage.None, (bool)(false), (bool)(false)))
                    {
                        // LogoutRequired is reset to "0" in the signed-in user's section before
                        // the logout runs, so the flag is already stored when
                        // LogoutForSSOSettingsChanged starts.
                        var coIni = new IniFile("RPCSettings.ini");
                        var strUsername = coIni.Read("Username", "DesktopIconClick");
                        coIni.Write("LogoutRequired", "0", strUsername);
                        LogoutForSSOSettingsChanged();
                    }
                    Mouse.OverrideCursor = (Cursors.Arrow);
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }
        private void HandleTokenInvalidateMsgConnect()
        {
            try
            {
                string dispMsg = strings.Connect_Error;

                Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    App.HasPasswordChanged = (bool)(false);
                    if (CommonUtilityFunctions.ShowMsgBox(this, dispMsg, (int)(MessageBoxButton.OKCancel), string.Empty, (int)MessageBoxImage.None, (bool)(false), (bool)(false)))
                    {
                        // As with the token error, LogoutRequired is reset to "0" for the current
                        // user before the logout.
                        var coIni = new IniFile("RPCSettings.ini");
                        var strUsername = coIni.Read("Username", "DesktopIconClick");
                        coIni.Write("LogoutRequired", "0", strUsername);
                        LogoutForSSOSettingsChanged();
                    }
                    Mouse.OverrideCursor = (Cursors.Arrow);
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }
        private void SSOAccountChangedToNonSSOMsg()
        {
            try
            {
                string dispMsg = strings.String_TheSsoSettingsForYourAccountHaveBeenUpdatedMessage;

                Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    if (CommonUtilityFunctions.ShowMsgBox(this, dispMsg, (int)(MessageBoxButton.OKCancel), string.Empty, (int)MessageBoxImage.None, (bool)(false), (bool)(false)))
                    {
                        LogoutForSSOSettingsChanged();
                    }
                    Mouse.OverrideCursor = (Cursors.Arrow);
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the handlers above, this logs out first and then shows the message without
        /// asking. The box's result is ignored.
        /// </summary>
        private void HandleLogOut()
        {
            try
            {
                string dispMsg = strings.String_AnErrorError;

                Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    App.HasPasswordChanged = (bool)(false);
                    logoutToolStripMenuItem_Click(null, null);
                    Mouse.OverrideCursor = (Cursors.Arrow);
                    CommonUtilityFunctions.ShowMsgBox(this, dispMsg, (int)(MessageBoxButton.OKCancel), string.Empty, (int)MessageBoxImage.None, (bool)(false), (bool)(false));
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }

        /// <summary>
        /// The saved string must split on '|' into exactly four fields, or nothing is sent and
        /// nothing is logged. Field 0 is never read; field 1 goes to CWolClient, and fields 2 and 3
        /// go to CBroadCastData.
        /// </summary>
        private void SendWolMagicPacket(String SavedWolString)
        {
            String[] commaDelimitedResult = SavedWolString.Split('|');
            if (commaDelimitedResult.Length == 4)
            {
                try
                {
                    // Field 3 must parse as an Int32. A non-numeric or overflowing value throws
                    // here, and the catch below logs it, so no packet is sent.
                    CBroadCastData broadcastData = new CBroadCastData(Convert.ToInt32(commaDelimitedResult[3]), true, commaDelimitedResult[2]);
                    CWolClient clientObject = new CWolClient(commaDelimitedResult[1]);
                    clientObject.BroadcastMagicPacket(ref broadcastData);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Unable to use WOL: exception: " + ex.ToString());
                }
            }
        }
        private void HandleAccountCancelMsg()
        {
            try
            {
                string dispMsg = "Your account has been cancelled.";

                // The account is logged out before the message is shown, so the user cannot cancel
                // it. The message text is fixed here rather than taken from the string resources.
                Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    App.HasPasswordChanged = false;
                    logoutToolStripMenuItem_Click(null, null);
                    Mouse.OverrideCursor = Cursors.Arrow;
                    CommonUtilityFunctions.ShowMsgBox(this, dispMsg, (int)(MessageBoxButton.OKCancel), string.Empty, (int)MessageBoxImage.None, false, false);
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling Account cancel change: " + ex.Message);
            }
        }

        private void HandleHostRemovedMsg()
        {
            RPCSuiteLog.WriteLogFile("HandleHostRemovedMsg start");
            try
            {
                // Only the CalvaBex build reacts to a host-removed notice. Other builds just log
                // it.
                if ("CalvaBex" == App.ProductName)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                    {
                        DisableUnAttendedAccess(true, true);
                        Mouse.OverrideCursor = Cursors.Arrow;
                        RPCSuiteLog.WriteLogFile("Host Has been removed");
                        // preventDoubleRefresh is cleared so the next refresh is not skipped after
                        // unattended access is turned off.
                        preventDoubleRefresh = false;
                        ini.Write("IsDefaultkey", "1", "RegSettings");
                    }));
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("HandleHostRemovedMsg came for Viewer build, so ignoring");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in HandleHostRemovedMsg : " + ex.Message);
            }
        }

        /// <summary>
        /// Runs only when the INI records a signed-in user. Any other value, including a missing
        /// key, just logs that no user is signed in.
        /// </summary>
        private void UpdateOnAccountUpgrade()
        {
            try
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    RPCSuiteLog.WriteLogFile("Account upgrade called ::  Calling GetUserType to get user plan.");
                    var strUsername = ini.Read("Username", "DesktopIconClick");
                    //----TOD-3585:When user upgrade the account , old trail day in ini has to be cleared and when refreshing query is returning empty , so we have to set the same in ini.
                    ini.Write("FreeTrailDays", string.Empty, strUsername);
                    // GetUserType runs after the stored trial days are cleared, so a refresh that
                    // returns no days leaves them empty rather than stale.
                    GetUserType();
                    //Pop up msg for both host & viewer build on accoutn upgrade
                    if (ini.Read("Notify", "General Settings") == "1")
                    {
                        // The upgrade notice is shown only when Notify is exactly "1".
                        Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                        {
                            DisplayFeedbackResult(strings.Strings_AccountHasBeenUpgraded, false, string.Empty);
                        }));
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("User not logged in ");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling Account Upgrade: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the signed-in user's details and refreshes the stored free-trial days and banners.
        /// Only a FREE_TRIAL subscription keeps a trial-day value. Any other type, a failed parse
        /// or a missing "status" field leaves strTrailDays empty, which clears the stored value and
        /// hides the viewer banners.
        /// </summary>
        private void GetFreeTrailDays()
        {
            var strURL = "https://web1.portal.example/rpcnew/api/fetchuserDetails";
            string strATViewer = ini.Read("ViewerAT", "AT");
            var strUsername = ini.Read("Username", "DesktopIconClick");
            // The proxy_topic value comes from the "AT" section under a key named after the
            // current username, so it follows whichever user is signed in.
            var strPostData = @"token=" + strATViewer + "&proxy_topic=" + ini.Read(strUsername, "AT");
            String strTrailDays = string.Empty;
            string resultResponse = string.Empty;
            string strSubscriptionType = string.Empty;
            string strPaidSubCriptionPlan = string.Empty;
            string strUserPlanDesc = string.Empty;
            string strTrialDaysLeft = string.Empty;
            string brokerServer = string.Empty;

            if (ExecuteURL(strURL, ref resultResponse, strPostData))
            {
                RPCSuiteLog.WriteLogFile("GetFreeTrailDays - Result [" + resultResponse + "]");
                try
                {
                    // "NO INTERNET" is a response text that ExecuteURL can return even when it
                    // reports success. It is skipped so the serializer never tries to parse it.
                    if (resultResponse != "NO INTERNET")
                    {


                        var jsSerializer = new JavaScriptSerializer();
                        // The limit is raised to its maximum so a large user-details payload does
                        // not fail to deserialize.
                        jsSerializer.MaxJsonLength = Int32.MaxValue;
                        var ic = (jsSerializer.DeserializeObject(resultResponse) as Dictionary<string, object>);
                        object tempResult = new object();
                        // The reply is checked for a "status" key before the typed deserialize, so
                        // replies without one are never mapped to UserDetailsJson.
                        if (ic.TryGetValue("status", out tempResult))
                        {
                            UserDetailsJson cJsonResult = jsSerializer.Deserialize<UserDetailsJson>(resultResponse.ToString());
                            if (cJsonResult.status == "OK" && cJsonResult.code == 200)
                            {
                                var strfirstname = cJsonResult.message.firstname;
                                var strecomFlag = cJsonResult.message.ecomFlag;
                                var stremailid = cJsonResult.message.emailid;
                                var strUserType = cJsonResult.message.userType;
                                var straccount_status = cJsonResult.message.account_status;
                                strSubscriptionType = cJsonResult.message.subscription_type;
                                strPaidSubCriptionPlan = cJsonResult.message.paid_subscription;
                                strUserPlanDesc = cJsonResult.message.plan_desc;
                                App.UserTypePlanDescription = cJsonResult.message.plan_desc;
                                strTrialDaysLeft = cJsonResult.message.trialDaysLeft;
                                brokerServer = cJsonResult.message.broker_server;
                                var strlastname = cJsonResult.message.lastname;
                                // Only the CalvaBex build updates the codec settings with the
                                // broker server. The performance codec settings are updated in
                                // every build.
                                if ("CalvaBex" == App.ProductName)
                                {
                                    CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(brokerServer);
                                }
                                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(brokerServer);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ inside catch" + ex.ToString());
                }

                // This block runs even if parsing above failed. In that case strSubscriptionType
                // is still empty, so it takes the non-trial path.
                try
                {
                    if (strSubscriptionType == "FREE_TRIAL")
                    {
                        strTrailDays = strTrialDaysLeft;
                        var strCurrentUsername = ini.Read("Username", "DesktopIconClick");
                        ini.Write("FreeTrailDays", strTrailDays, strCurrentUsername);
                    }
                    else
                    {
                        try
                        {
                            // The margin change must run on the UI thread, which is why the
                            // dispatcher is used here. The null-conditional calls make it do
                            // nothing when there is no current application.
                            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                            });
                            if (FreeTrialBannerTimer != null)
                                FreeTrialBannerTimer.Stop();

                        }
                        catch (Exception)
                        { }
                        RPCSuiteLog.WriteLogFile($"FreeTrialBannerTimer stopped, subscription_type [{strSubscriptionType}]");
                    }
                    // Empty means either not on a trial or a trial reply with no days value. In
                    // both cases the stored days are cleared under the username read at the start
                    // of the method.
                    if (string.IsNullOrEmpty(strTrailDays))
                    {
                        ini.Write("FreeTrailDays", string.Empty, strUsername);
                    }
                }
                catch (Exception)
                { }

                try
                {
                    // Only the viewer build shows or hides the trial grids here.
                    if ("RPCViewer" == App.ProductName)
                    {
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            if (!string.IsNullOrEmpty(strTrailDays))
                            {
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid1");
                            }
                            else
                            {
                                FreeTrialGrid.Visibility = System.Windows.Visibility.Collapsed;
                                FreeTrialWithoutConfigureGrid.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ outside catch" + ex.ToString());
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Error getting user type: " + resultResponse);
            }
        }

        /// <summary>
        /// Sets tray icon visibility from the INI. The Windows Store UI returns before anything is
        /// touched.
        /// </summary>
        private void ShowTrayORHide()
        {
            try
            {
                if (WindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    return;
                }
                // This local IniFile hides the class field of the same name inside this method.
                IniFile ini = new IniFile("RPCSettings.ini");
                // BeginInvoke queues the work and returns at once, so an exception thrown inside
                // the lambda is not caught by the catch below.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    if ("CalvaBex" == App.ProductName)
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            // ServiceType "2" or "3" forces the tray icon on. It locks the
                            // checkbox as checked and rewrites MinimizeTray to "0", whatever the
                            // user chose.
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                            {
                                ShowHidechkBox.IsEnabled = false;
                                ShowHidechkBox.IsChecked = true;

                                ini.Write("MinimizeTray", "0", "General Settings");
                                if (null != notifyIcon)
                                {
                                    notifyIcon.ShowNotifyIcon();
                                }
                                else
                                {
                                    // The icon is created on demand the first time it is needed on
                                    // this path, then shown.
                                    LaunchNotifyIconForTray(this);
                                    notifyIcon.ShowNotifyIcon();
                                }
                            }
                            else if (ini.Read("MinimizeTray", "General Settings") == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 1");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 1");
                            }
                        }
                    }
                    else if ("RPCViewer" == App.ProductName)
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            // For a signed-in viewer, MinimizeTray is written back normalized:
                            // exactly "1" stays "1", and any other value, including empty, becomes
                            // "0".
                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                ini.Write("MinimizeTray", "1", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 3");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                ini.Write("MinimizeTray", "0", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 3");
                            }
                        }
                        else
                        {
                            // When no viewer user is signed in, the icon follows MinimizeTray
                            // without writing it back.
                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 2");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 2");
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Application Startup while doing tray manupulation [" + ex.ToString() + "]");
            }
        }
    }
}
