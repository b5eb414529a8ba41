using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
#if !SSL_HOST
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        private void WebDashBoardMachineRemovedFromService()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle objRemovedHostFromMachineEvent = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WebDashBoardMachineRemovedFromHostEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE);
                            objRemovedHostFromMachineEvent.WaitOne();
                            Log.WriteLogFile("WebDashBoardMachineRemovedFromHostEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_DASHBOARD_REMOVE_HOST_FROM_SERVICE);
                            objRemovedHostFromMachineEvent.Reset();

                            string hostRemovedBroadCastAllMsg = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("HostRemoved", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                            Log.WriteLogFile("HostRemovedBroadCastAllMsg [" + hostRemovedBroadCastAllMsg + "]");
                            if (!string.IsNullOrEmpty(hostRemovedBroadCastAllMsg))
                            {
                                try
                                {
                                    WebDashBoardHostRemovedClass webDashBoardHostRemovedClass = JsonConvert.DeserializeObject<WebDashBoardHostRemovedClass>(hostRemovedBroadCastAllMsg);
                                    if (webDashBoardHostRemovedClass != null)
                                    {
                                        string current_machine_id = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                                        if (webDashBoardHostRemovedClass.type == "HostRemoved" && webDashBoardHostRemovedClass.machine_id == current_machine_id)
                                        {
                                            Log.WriteLogFile("Machine / Host removed, It's removed from web portal dashboard [" + webDashBoardHostRemovedClass.hostdesc + "]");

                                            Thread removeHostThread = new(() =>
                                            {
                                                RemoveMsgReceivedFromService();
                                            });
                                            removeHostThread.SetApartmentState(ApartmentState.STA);
                                            removeHostThread.Start();
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("Machine / Host removed, It's not a current machine [" + webDashBoardHostRemovedClass.hostdesc + "][" + webDashBoardHostRemovedClass.type + "]");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("E @ WebDashBoardMachineRemovedFromHostEvent While Parsing Json [" + ex.ToString() + "]");
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("HostRemovedBroadCastAllMsg string is null in ini");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            objRemovedHostFromMachineEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WebDashBoardMachineRemovedFromHostEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while creating remove host from configured Machine event (" + iExceptionCounter + ") at WebDashBoardMachineRemovedFromHostEvent: " + ex.Message);
                    if (iExceptionCounter < 5)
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

        private void WaitForMany2OneCountEvent()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle many2OneCountEvent = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CONNECTED_VIEWERS_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForMany2OneCountEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CONNECTED_VIEWERS_FROM_SERVICE);
                            many2OneCountEvent.WaitOne();
                            Log.WriteLogFile("WaitForMany2OneCountEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CONNECTED_VIEWERS_FROM_SERVICE);
                            many2OneCountEvent.Reset();

                            ShowSelfMachineDetails();
                        }
                        catch (ThreadAbortException)
                        {
                            many2OneCountEvent.Close();
                            many2OneCountEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForMany2OneCountEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while creating event (" + iExceptionCounter + ") at WaitForMany2OneCountEvent: " + ex.ToString());
                    if (iExceptionCounter < 5)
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
        private void WaitForReconnectionEvent()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle wbReconnection = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForReconnectionEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_FROM_SERVICE);
                            wbReconnection.WaitOne();
                            Log.WriteLogFile("WaitForReconnectionEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_FROM_SERVICE);
                            wbReconnection.Reset();
                            Application.Current?.Dispatcher.Invoke(new Action(() => HostToastPopUPObj?.SaveWhiteBoardDrawing()));
                        }
                        catch (ThreadAbortException)
                        {
                            wbReconnection.Close();
                            wbReconnection = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForReconnectionEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while creating event (" + iExceptionCounter + ") at WaitForReconnectionEvent: " + ex.ToString());
                    if (iExceptionCounter < 5)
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

        private void WaitForReconnectionSuccessEvent()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle wbReconnectionSuccess = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForReconnectionSuccessEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE);
                            wbReconnectionSuccess.WaitOne();
                            Log.WriteLogFile("WaitForReconnectionSuccessEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_SUCCESS_FROM_SERVICE);
                            wbReconnectionSuccess.Reset();

                            ReconnectionSuccess = true;
                        }
                        catch (ThreadAbortException)
                        {
                            wbReconnectionSuccess.Close();
                            wbReconnectionSuccess = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForReconnectionSuccessEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while creating event (" + iExceptionCounter + ") at WaitForReconnectionSuccessEvent: " + ex.ToString());
                    if (iExceptionCounter < 5)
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

        private void WaitForReconnectionEndEvent()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle objReconnectionEndEvent = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_END_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForReconnectionEndEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_END_FROM_SERVICE);
                            objReconnectionEndEvent.WaitOne();
                            Log.WriteLogFile("WaitForReconnectionEndEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WB_RECONNECTION_END_FROM_SERVICE);
                            objReconnectionEndEvent.Reset();

                            string xamlFilePath = Path.Combine(GetInstance.GetApplicationConfigurationFilesPath(), "WhiteBoardData.xaml");
                            if (File.Exists(xamlFilePath))
                            {
                                File.Delete(xamlFilePath);
                            }

                            ReconnectionSuccess = false;
                        }
                        catch (ThreadAbortException)
                        {
                            objReconnectionEndEvent.Close();
                            objReconnectionEndEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForReconnectionEndEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while creating event (" + iExceptionCounter + ") at WaitForReconnectionEndEvent: " + ex.ToString());
                    if (iExceptionCounter < 5)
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

        private void WaitForOTPErrorReportEvent()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle objErrorReportEvent = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ERROR_REPORT_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("OTPErrorReportEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_ERROR_REPORT_FROM_SERVICE);
                            objErrorReportEvent.WaitOne();
                            Log.WriteLogFile("OTPErrorReportEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ERROR_REPORT_FROM_SERVICE);
                            objErrorReportEvent.Reset();

                            string MyUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                            string errorReport = ConfigurationIniFile.GetInstance.Read("ErrorReport", MyUserName);

                            Log.WriteLogFile("ErrorReport [" + errorReport + "]");

                            SendErrorReportWithJsonInput(errorReport);
                        }
                        catch (ThreadAbortException)
                        {
                            objErrorReportEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForOTPErrorReportEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while OTPErrorReportEvent event (" + iExceptionCounter + ") at WaitForOTPErrorReportEvent: " + ex.Message);
                    if (iExceptionCounter < 5)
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

        private void SendErrorReportWithJsonInput(string errorReport)
        {
            try
            {
                OTPErrorReportClass objOTPErrorReportClass = new();
                objOTPErrorReportClass = JsonConvert.DeserializeObject<OTPErrorReportClass>(errorReport);

                using SendErrorReportHelper sendErrorReportHelper = new();
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string message = "Error Report From Web";
                if (!string.IsNullOrEmpty(objOTPErrorReportClass.comments))
                {
                    message = objOTPErrorReportClass.comments;
                }

                sendErrorReportHelper.SendReport(userName, "", objOTPErrorReportClass.hostdesc, message, false, objOTPErrorReportClass.sub_folder_path);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendErrorReportWithJsonInput : " + ex.ToString());
            }
        }

        private void WaitForPnoJsonUpdateEventFromService()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle objPnoJsonUpdateEventFromService = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CODEC_REFRESH_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Wait For PnoJson Update Event From Service - Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CODEC_REFRESH_FROM_SERVICE);
                            objPnoJsonUpdateEventFromService.WaitOne();
                            Log.WriteLogFile("Wait For PnoJson Update Event From Service - Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CODEC_REFRESH_FROM_SERVICE);
                            objPnoJsonUpdateEventFromService.Reset();

                            Thread.Sleep(20 * 1000);
                            PerformanceHostJson.GetInstance.UpdatePerformanceHostProxySettingsJsonFile();
                        }
                        catch (ThreadAbortException)
                        {
                            objPnoJsonUpdateEventFromService.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForCodecJsonUpdateEventFromService: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while CodecPnoJsonUpdateEvent event (" + iExceptionCounter + ") at WaitForCodecJsonUpdateEventFromService: " + ex.Message);
                    if (iExceptionCounter < 5)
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

        private void WaitForPnoJsonUpdateProxyLatencyUpdateEventFromService()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle objPnoJsonUpdateProxyLatencyUpdateEventFromService = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Wait For PnoJson ProxyLatency Update Event From Service Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE);
                            objPnoJsonUpdateProxyLatencyUpdateEventFromService.WaitOne();
                            Log.WriteLogFile("Wait For PnoJson ProxyLatency Update Event From Service Received : " + PredefinedGlobalEvents.GetInstance.EVENT_PROXY_LANTENCY_UPDATE_FROM_SERVICE);
                            objPnoJsonUpdateProxyLatencyUpdateEventFromService.Reset();

                            PerformanceHostJson.GetInstance.UpdatePerformanceHostProxySettingsJsonFile();
                        }
                        catch (ThreadAbortException)
                        {
                            objPnoJsonUpdateProxyLatencyUpdateEventFromService.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForPnoJsonUpdateProxyLatencyUpdateEventFromService: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while CodecPnoJsonProxyLatencyUpdateEvent event (" + iExceptionCounter + ") at WaitForPnoJsonUpdateProxyLatencyUpdateEventFromService: " + ex.Message);
                    if (iExceptionCounter < 5)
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

        private void AwaitShowConfigureNowButtonEventFromService()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle objAwaitShowConfigureNowButtonEventFromService = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_SHOW_CONFIGURE_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await Show ConfigureNow Button Event From Service Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_SHOW_CONFIGURE_FROM_SERVICE);
                            objAwaitShowConfigureNowButtonEventFromService.WaitOne();
                            Log.WriteLogFile("Await Show ConfigureNow Button Event From Service Received : " + PredefinedGlobalEvents.GetInstance.EVENT_SHOW_CONFIGURE_FROM_SERVICE);
                            objAwaitShowConfigureNowButtonEventFromService.Reset();

                            Thread.Sleep(2 * 1000);

                            ThreadFunctions.CreateThread(ShowConfigureGridForEvent, ref GetInstance.objListOfThreads.AwaitForShowConfigureGridthread);
                        }
                        catch (ThreadAbortException)
                        {
                            objAwaitShowConfigureNowButtonEventFromService.Close();
                            return;// No I18N
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ at Await ShowConfigureNow Button Event From Service: [" + ex.ToString() + "]");
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1 * 1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while Await Show ConfigureNow Button Event From Service event (" + iExceptionCounter + ") at AwaitForShowConfigureNowButtonEventFromService: [" + ex.ToString() + "]");
                    if (iExceptionCounter < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break; // No I18N
                    }
                }
            }
        }
        private void ShowConfigureGridForEvent()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (GetCurrentVisibleLowerBanner() == BannerTypes.NoBanner)
                    {
                        GetUserInformation();
                        Log.WriteLogFile("ShowConfigureGridForEvent : GetUserInformation");
                    }
                    var sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    var AgentStatus = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
                    var ecomflag = ConfigurationIniFile.GetInstance.Read("ecomflag", sUserName);
                    string PlanType = ConfigurationIniFile.GetInstance.Read("PlanType", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ShowConfigureButtonForcefully", "true", sUserName);
                    bool isBannerHandled = false;
                    if (ecomflag.ToLower() == "y" || PlanType.ToLower() == "paid user")
                    {
                        //main user
                        if (AgentStatus.ToLower() == "s")
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                            {
                                if (GetCurrentVisibleUpperBanner() == BannerTypes.FreeTrial)
                                {
                                    DisplayUpperBanner(BannerTypes.NoBanner);
                                }
                                DisplayLowerBanner(BannerTypes.ReActivate);
                            });

                            Log.WriteLogFile("Showing reactivate banner");
                            isBannerHandled = true;
                        }
                    }

                    if (!isBannerHandled && (ecomflag.ToLower() == "ft" || ecomflag.ToLower() == "s" || ecomflag.ToLower() == "n" || string.IsNullOrEmpty(ecomflag)))
                    {
                        //show upgrade 
                        if (AgentStatus.ToLower() == "s")
                        {
                            if (ecomflag == "S" && AgentStatus == "S")
                            {
                                List<string> ParamsList = new List<string>
                                {
                                    Properties.strings.String_YourAccountHasBeenSuspendedMessage3,
                                    "false"
                                };
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                {
                                    DisplayLowerBanner(BannerTypes.UpGrade, ParamsList);
                                    Log.WriteLogFile("Showing upgrade lower banner for subuser");
                                });
                            }
                            else
                            {
                                List<string> ParamsList = new List<string>
                                {
                                    Properties.strings.String_YourAccountHasBeenSuspendedMessage2
                                };
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                {
                                    DisplayLowerBanner(BannerTypes.UpGrade, ParamsList);
                                    Log.WriteLogFile("Account cancelled/suspended, so showing upgrade banner");
                                });
                            }
                            isBannerHandled = true;
                        }
                    }

                    if (!isBannerHandled && (IsFullSuite() || IsRegularHost()))
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            if (ObjUt.User || ObjUt.SuperAdmin)
                            {
                                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                                {
                                    if (IsRegularHost())
                                    {
                                        AutoConfigureRegHost();
                                    }
                                    else
                                    {
                                        if (ConfigurationIniFile.GetInstance.Read("NotNow", sUserName) == "1")
                                        {
                                            DisplayLowerBanner(BannerTypes.ConfigureNow);
                                            Log.WriteLogFile("Displaying CN lower banner @ SCGE");
                                        }
                                        else
                                        {
                                            DisplayLowerBanner(BannerTypes.NoBanner);
                                            Log.WriteLogFile("Displaying No lower banner @ SCGE");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                DisplayLowerBanner(BannerTypes.NoBanner);
                                Log.WriteLogFile("Displaying No lower banner @ SCGE since user type SU / SA");
                            }
                        });
                        Log.WriteLogFile("Account reactivated and system not configured, so showing configbanner - WFSC");
                    }

                    if (TrayNotifyIconObj != null)
                    {
                        TrayNotifyIconObj.ResetTrayIconForServiceForceEvent();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SCGE [" + ex.ToString() + "]");
            }
        }
        private void AutoConfigureRegHost()
        {
            try
            {
                Log.WriteLogFile("Configuring Regular Host from ShowConfigureGridForEvent");
                string hostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                string personalKey = string.Empty;
                string groupName = ConfigurationIniFile.GetInstance.Read("GroupName", "RegSettings");

                if (ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings") != "1")
                {
                    personalKey = GetSelfMachinePersonalKey();
                }

                Thread launchAutoConfigureThread = new(() =>
                {
                    using ConfigureAlwaysON configAlwaysON = new();
                    configAlwaysON.ConfigureHost(hostDesc, personalKey, groupName);
                });
                launchAutoConfigureThread.SetApartmentState(ApartmentState.STA);
                launchAutoConfigureThread.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AutoConfigureRegHost [" + ex.ToString() + "]");
            }
        }

        private void RPCBlankHostScreenOperationEvent()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    while (true)
                    {
                        EventWaitHandle objRPCBHSOperationEvent = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP);

                        try
                        {
                            Log.WriteLogFile("BlankHostScreenOperationEvent Waiting ; " + PredefinedGlobalEvents.GetInstance.EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP);
                            objRPCBHSOperationEvent.WaitOne();
                            Log.WriteLogFile("BlankHostScreenOperationEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP);
                            objRPCBHSOperationEvent.Reset();

                            UpdateBlankHostScreenUI();
                        }
                        catch (ThreadAbortException)
                        {
                            objRPCBHSOperationEvent.Close();
                            objRPCBHSOperationEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Preference : E @ BlankHostScreenOperationEvent : " + ex.ToString());
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1 * 1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Preference : Exception while creating event (" + iExceptionCounter + ") at BlankHostScreenOperationEvent: " + ex.ToString());
                    if (iExceptionCounter < 5)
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
        private void UpdateBlankHostScreenUI()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (LoadDynamicUserControl != null && LoadDynamicUserControl.Content != null)
                    {
                        if (LoadDynamicUserControl.Content is Preference preferenceView)
                        {
                            if (preferenceView != null)
                            {
                                preferenceView.UpdateBlankHostScreenUI();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ UpdateBlankHostScreenUI [" + ex.ToString() + "]");
                }
            });
        }

        private void RemotePrinterOperationEvent()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    while (true)
                    {
                        EventWaitHandle objRemotePrinterOperationEvent = new(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER);

                        try
                        {
                            Log.WriteLogFile("RemotePrinterOperationEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER);
                            objRemotePrinterOperationEvent.WaitOne();
                            Log.WriteLogFile("RemotePrinterOperationEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER);
                            objRemotePrinterOperationEvent.Reset();

                            UpdatePrinterDriverUI();
                        }
                        catch (ThreadAbortException)
                        {
                            objRemotePrinterOperationEvent.Close();
                            objRemotePrinterOperationEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception @ RemotePrinterOperationEvent : " + ex.ToString());
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1 * 1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while creating event (" + iExceptionCounter + ") at RemotePrinterOperationEvent: " + ex.ToString());
                    if (iExceptionCounter < 5)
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
        private void UpdatePrinterDriverUI()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (LoadDynamicUserControl != null && LoadDynamicUserControl.Content != null)
                    {
                        if (LoadDynamicUserControl.Content is Preference preferenceView)
                        {
                            if (preferenceView != null)
                            {
                                preferenceView.UpdatePrinterDriverUI();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ UpdatePrinterDriverUI [" + ex.ToString() + "]");
                }
            });
        }

        #region Viewer Get's Closed but Still Stickynote is Open in Host App, [Enhancment] 
        private void WaitingForLeaveNoteEvent()
        {
            int iExceptionCounter = 0;
            while (true)
            {
                try
                {
                    //This event will be raised from service if any such case happens
                    EventWaitHandle objEventleaveMsgNote = new(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_STICKY_NOTE_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Waiting For StickyNote Event : " + PredefinedGlobalEvents.GetInstance.EVENT_STICKY_NOTE_FROM_SERVICE);
                            objEventleaveMsgNote.WaitOne();
                            Log.WriteLogFile("Received For StickyNote Event : " + PredefinedGlobalEvents.GetInstance.EVENT_STICKY_NOTE_FROM_SERVICE);

                            //Service Sending Viewer Name in the multiple conn param , where leavenote can find and removes the viewer from stickynote
                            stickyNoteViewerName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Username", "multiple_conn");
                            if (string.IsNullOrEmpty(stickyNoteViewerName))
                            {
                                stickyNoteViewerName = ConfigurationIniFile.GetInstance.Read("Username", "multiple_conn");
                            }

                            if (StickyNote.Instance == null)
                            {
                                try
                                {
                                    var dispatcher = Application.Current?.Dispatcher;
                                    if (dispatcher != null && !dispatcher.HasShutdownStarted && !dispatcher.HasShutdownFinished)
                                    {
                                        dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            stickyNote = new(stickyNoteViewerName);
                                            stickyNote.Show();
                                        }));
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("Dispatcher not available / shutting down, skipping StickyNote 1 launch");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile(" E @ Launching StickyNote 1 : " + ex.Message);
                                }
                            }
                            else
                            {
                                try
                                {
                                    var dispatcher = Application.Current?.Dispatcher;
                                    if (dispatcher != null && !dispatcher.HasShutdownStarted && !dispatcher.HasShutdownFinished)
                                    {
                                        dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            stickyNote.AddViewer(stickyNoteViewerName);
                                        }));
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("Dispatcher not available / shutting down, skipping StickyNote 2 launch");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile(" E @ Launching StickyNote 2 : " + ex.Message);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCounter++;
                    Log.WriteLogFile("Exception while creating end session event (" + iExceptionCounter + ") at Waiting For Leave Note Event: " + ex.Message);
                    if (iExceptionCounter < 5)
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
        #endregion Viewer Get's Closed but Still Stickynote is Open in Host App, [Enhancment] #
    }
#endif
}
