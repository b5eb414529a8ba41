/*
 * Reports how long a remote-host connection took once it is established. The method takes the
 * timing record passed in and measures elapsed time from its start. It gathers the signed-in user,
 * local machine, broker and host details, and posts them as a URL-encoded form to the
 * error-capture web endpoint. The report runs under a shared lock, and any exception is logged
 * rather than thrown. The finally block then drops the host's entry from
 * _performanceConnectionTimeInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using System.ServiceProcess;
using System.Windows.Media.Animation;
using Color = System.Windows.Media.Color;
using Keyboard = System.Windows.Input.Keyboard;
using TextBox = System.Windows.Controls.TextBox;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Interop;
using WebSocketSharp;
using System.Web;
using System.Drawing;
using Image = System.Drawing.Image;

using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

namespace GalviRio
{
    public partial class RemotePCMainUI : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        private void CallPerformanceConnectionTimeDB(dynamic hostMachineID, dynamic info, dynamic dummy)
        {
            try
            {
                // _lockErrorObject makes reports run one at a time. The web post is inside the
                // lock, so a slow endpoint holds back other callers waiting on the same lock.
                lock (_lockErrorObject)
                {
                    // The as cast gives null both for a null info and for an object of another
                    // type, so both take the early return below. The finally block still removes
                    // the host entry.
                    PerformanceConnectionTimeInfo performanceInfo = info as PerformanceConnectionTimeInfo;

                    if (performanceInfo == null)
                    {
                        Log.WriteLogFile("##############CallPerformanceConnectionTimeDB info value null");
                        return;
                    }

                    // Elapsed time is measured against DateTime.UtcNow, so StartTime has to be
                    // recorded in UTC for the difference to be meaningful.
                    TimeSpan connectionTime = DateTime.UtcNow - performanceInfo.StartTime;
                    int errorCode = performanceInfo.ErrorCode;
                    string errorDescription = performanceInfo.ErrorDescription;
                    // F2 keeps two decimals, for example 1534.2468 ms becomes "1534.25".
                    string performanceTimeString = connectionTime.TotalMilliseconds.ToString("F2");

                    RemoteHostModel hosModel = GetHosItemWithMachineID(hostMachineID);
                    Log.WriteLogFile($"##############Performance connection established in {performanceTimeString} ms and Proxy Pairing time  {performanceInfo.ProxyPairTime} for host {hostMachineID} and Hostdescription {hosModel.HostName}");

                    // Connection context comes from the login state and from the General Settings
                    // section of the configuration INI file. The value sent as proxy_topic is read
                    // from the AT section, keyed by the user name.
                    string username = GetLoggedInUserName();
                    string machineId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                    string localIpAddress = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
                    string brokerAddress = GetLoggedInBroker();
                    string proxyAddress = ConfigurationIniFile.GetInstance.Read(username, "AT");
                    string viewerVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                    string accessToken = GetLoggedInToken();

                    // Each key and value is URL-encoded and joined with &, and the product-code
                    // fragment is appended last. error_desc carries the proxy pairing time and the
                    // connection time joined by a pipe, so ProxyPairTime 120 and 1534.25 ms give
                    // "120|1534.25". is_performance_session is fixed at 1.
                    string payload =
                        $"{HttpUtility.UrlEncode("username")}={HttpUtility.UrlEncode(username)}&" +
                        $"{HttpUtility.UrlEncode("access_id")}={HttpUtility.UrlEncode(string.Empty)}&" +
                        $"{HttpUtility.UrlEncode("is_performance_session")}={HttpUtility.UrlEncode(1.ToString())}&" +
                        $"{HttpUtility.UrlEncode("machine_id")}={HttpUtility.UrlEncode(machineId)}&" +
                        $"{HttpUtility.UrlEncode("machine_type")}={HttpUtility.UrlEncode("windows")}&" +
                        $"{HttpUtility.UrlEncode("ip_address")}={HttpUtility.UrlEncode(localIpAddress)}&" +
                        $"{HttpUtility.UrlEncode("error_code")}={HttpUtility.UrlEncode(errorCode.ToString())}&" +
                        $"{HttpUtility.UrlEncode("error_desc")}={HttpUtility.UrlEncode(performanceInfo.ProxyPairTime + "|" + performanceTimeString)}&" +
                        $"{HttpUtility.UrlEncode("token")}={HttpUtility.UrlEncode(accessToken)}&" +
                        $"{HttpUtility.UrlEncode("broker_addr")}={HttpUtility.UrlEncode(brokerAddress)}&" +
                        $"{HttpUtility.UrlEncode("proxy_addr")}={HttpUtility.UrlEncode(GetCodeEngineConnectionDetailsFromList(hostMachineID).ProxyServer)}&" +
                        $"{HttpUtility.UrlEncode("proxy_topic")}={HttpUtility.UrlEncode(proxyAddress)}&" +
                        $"{HttpUtility.UrlEncode("viewer_ver")}={HttpUtility.UrlEncode(viewerVersion)}&" +
                        $"{HttpUtility.UrlEncode("host_ver")}={HttpUtility.UrlEncode(hosModel.Version.ToString())}&" +
                        $"{HttpUtility.UrlEncode("host_macid")}={HttpUtility.UrlEncode(hostMachineID)}&" +
                        $"{HttpUtility.UrlEncode("host_os")}={HttpUtility.UrlEncode(hosModel.HostOS.ToString())}&" +
                        $"{HttpUtility.UrlEncode("host_os_ver")}={HttpUtility.UrlEncode(hosModel.HostOSVersion.ToString())}&" +
                        $"{SetupProductTypeMapping.GetInstance.AppendProductCode()}";

                    Log.WriteLogFile("Before CallPerformanceConnectionTimeDB ExecuteURL");

                    // The using block disposes the WEBAPI instance after the single post, whether
                    // or not the post throws.
                    using (WEBAPI apiInstance = new WEBAPI(30000))
                    {
                        var apiResponse = apiInstance.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.CaptureAppErrors), payload,
                            false, SubscribeBy.Deafult);

                        // Only the response and any web exception text are logged; the result
                        // doesn't change control flow.
                        Log.WriteLogFile($"CallPerformanceConnectionTimeDB - api response[{apiResponse.response}] webexception [{apiResponse.WebExceptionResponse}]");
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure anywhere in the report, such as a host lookup or the post, lands here
                // and is only logged, so the exception doesn't reach the caller.
                Log.WriteLogFile($"Ex @ CallPerformanceConnectionTimeDB [{ex}]");
            }
            finally
            {
                try
                {
                    // Removal runs on every path, including the early return, and after the lock
                    // has been released; any exception it raises is swallowed.
                    _performanceConnectionTimeInfo.Remove(hostMachineID);
                }
                catch(Exception ex)
                {

                }
            }
        }
    }
}
