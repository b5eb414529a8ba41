/*
 * Copies settings from RPCSettings.ini into the codec's JSON settings through the shared
 * CodecJson.Instance singleton. CodecPnoUpdate runs the copy once and logs a summary of what it
 * wrote. CodecPnoUpdateAgain starts a worker thread that waits, then reads the INI again through
 * CodecPnoUpdateValuesAgain; that pass also sets the host and registration-valid flags.
 * PrintErrorMessage and CollapseTrustedPrompt update two views together: the main window and
 * hostCompactView.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ServiceProcess;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.Management;
using System.Windows.Interop;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Drawing.Imaging;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Static one-shot copy of the INI into codec JSON. Any exception, such as a malformed pno
        /// entry, goes to the single catch, so every setting after the failing step is left
        /// unwritten.
        /// </summary>
        private static void CodecPnoUpdate()
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                // Grows into a single summary line that is logged only after every update has
                // succeeded.
                string rpcnodelog = "Codec Login Details: ";

                // Both JSON builders run before any Update call; the log message that follows
                // calls this creating the codec JSON file.
                CodecJson.Instance.JsonForCodecSettings();
                CodecJson.Instance.JsonForCodecProxySettings();
                RPCSuiteLog.WriteLogFile("Create Codec Json File in CodecPnoUpdate from Start Login Success");

                // pno is a comma-separated list of "url:latency" pairs. An empty value leaves the
                // nearest-server list in the proxy JSON untouched.
                string strPNO = ini.Read("pno", "RegSettings");
                if (strPNO != string.Empty)
                {
                    string[] pnos = strPNO.Split(',');
                    int serverId = 1;
                    JObject objnearestServers = new JObject();
                    JObject objserver = new JObject();
                    foreach (string pno in pnos)
                    {
                        // The text before the first colon becomes url, and the text after it must
                        // parse as an integer. A missing colon or a non-numeric latency throws and
                        // abandons the rest of the method.
                        string[] eles = pno.Split(':');
                        JObject childObj = new JObject();
                        childObj["url"] = eles[0];
                        childObj["latency"] = Convert.ToInt32(eles[1]);
                        // Keys are numbered from 1 in list order. For example, "hostA:10,hostB:25"
                        // gives server-1 {url hostA, latency 10} and server-2 {url hostB, latency
                        // 25}.
                        string key = "server-" + serverId.ToString();
                        objserver[key] = childObj;
                        serverId = serverId + 1;
                    }
                    serverId = 1;
                    objnearestServers["nearestServers"] = objserver;
                    objnearestServers["preferredServer"] = null;
                    CodecJson.Instance.UpdateJsonProxySettingNearestServers(objnearestServers);
                }

                string strUsername = ini.Read("Username", "DesktopIconClick");
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(strUsername);
                rpcnodelog = rpcnodelog + "UserName: " + strUsername;

                // The AllowWinAuth flag is read from the section named after the current user, so
                // each user has their own setting. Any value other than "1", including a missing
                // one, counts as false.
                if (ini.Read("AllowWinAuth", strUsername) == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                    rpcnodelog = rpcnodelog + ", AWL: true";
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                    rpcnodelog = rpcnodelog + ", AWL: false";
                }

                // Whitespace is trimmed from the machine ID and the broker address before they go
                // to the JSON and the log.
                string strRegMid = ini.Read("ID", "General Settings").Trim();
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(strRegMid);
                rpcnodelog = rpcnodelog + ", MACID: " + strRegMid;

                string strBroker = ini.Read("WB", "Broker").Trim();
                CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(strBroker);
                rpcnodelog = rpcnodelog + ",Broker: " + strBroker;

                // The host token is also stored under the section named after the user. The
                // username is read again here instead of reusing strUsername, but both reads
                // return the same key.
                string strHostToken = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                CodecJson.Instance.UpdateJsonSettingRegistrationToken(strHostToken);
                // Only whether the token is present reaches the log: it appears as asterisks when
                // non-empty, and as nothing otherwise.
                rpcnodelog = rpcnodelog + ",HostToken: " + (string.IsNullOrEmpty(strHostToken) ? string.Empty : "****");

                if (ini.Read("RemoveWallpaper", "General Settings") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(true);
                    rpcnodelog = rpcnodelog + ", RemoveWallpaper: true";
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(false);
                    rpcnodelog = rpcnodelog + ", RemoveWallpaper: false";
                }

                if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                    rpcnodelog = rpcnodelog + ", showAccessDetails: true";
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(false);
                    rpcnodelog = rpcnodelog + ", showAccessDetails: false";
                }

                // When permission requests are off, the expiry mode is always reset to 0, so no
                // earlier mode carries over.
                if (ini.Read("HostAllowDeny", "UserAccess") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingRequestPermission(true);
                    // Action values "1" to "3" map to expiry modes 1 to 3. Any other text,
                    // including an empty value, gives mode 0.
                    switch (ini.Read("HostAllowDenyAction", "UserAccess"))
                    {
                        case "1":
                            CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(1);
                            break;
                        case "2":
                            CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(2);
                            break;
                        case "3":
                            CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(3);
                            break;
                        default:
                            CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(0);
                            break;
                    }
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingRequestPermission(false);
                    CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(0);
                }

                RPCSuiteLog.WriteLogFile(rpcnodelog);

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception while CodecPnoUpdate  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs on the worker thread started by CodecPnoUpdateAgain. It repeats the INI-to-JSON
        /// copy without the summary log and also sets the host and registration flags.
        /// </summary>
        private void CodecPnoUpdateValuesAgain()
        {
            try
            {
                // Waits 20 seconds before reading the INI. Because this runs on its own thread,
                // the UI is not blocked.
                Thread.Sleep(20000);
                IniFile ini = new IniFile("RPCSettings.ini");
                string strPNO = ini.Read("pno", "RegSettings");

                if (strPNO != string.Empty)
                {
                    string[] pnos = strPNO.Split(',');
                    int serverId = 1;
                    JObject objnearestServers = new JObject();
                    JObject objserver = new JObject();
                    foreach (string pno in pnos)
                    {
                        string[] eles = pno.Split(':');
                        JObject childObj = new JObject();
                        childObj["url"] = eles[0];
                        childObj["latency"] = Convert.ToInt32(eles[1]);
                        string key = "server-" + serverId.ToString();
                        objserver[key] = childObj;
                        serverId = serverId + 1;
                    }
                    serverId = 1;
                    objnearestServers["nearestServers"] = objserver;
                    objnearestServers["preferredServer"] = null;
                    CodecJson.Instance.UpdateJsonProxySettingNearestServers(objnearestServers);
                }

                string strUsername = ini.Read("Username", "DesktopIconClick");
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(strUsername);

                if (ini.Read("AllowWinAuth", strUsername) == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                }

                string strRegMid = ini.Read("ID", "General Settings").Trim();
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(strRegMid);

                string strBroker = ini.Read("WB", "Broker").Trim();
                CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(strBroker);

                string strHostToken = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                CodecJson.Instance.UpdateJsonSettingRegistrationToken(strHostToken);

                if (ini.Read("RemoveWallpaper", "General Settings") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(true);
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(false);
                }

                if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(false);
                }

                // Both values are trimmed, so padded text such as " 2" still matches.
                string strServiceType = ini.Read("ServiceType", "General Settings").Trim();
                string strServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();
                // The host and registration-valid flags are only ever set to true here; if the
                // conditions fail, nothing clears an earlier true value.
                if (strServiceType == "2" && strServiceStarted == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true);
                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                }
                // A Login value of exactly "true" in DesktopIconClick also marks the registration
                // valid, even when the service check above failed.
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                }

                // Same mapping as in CodecPnoUpdate: action values "1" to "3" become expiry modes
                // 1 to 3, and anything else becomes 0. Mode 0 is forced when permission requests
                // are off.
                if (ini.Read("HostAllowDeny", "UserAccess") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingRequestPermission(true);
                    switch (ini.Read("HostAllowDenyAction", "UserAccess"))
                    {
                        case "1":
                            CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(1);
                            break;
                        case "2":
                            CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(2);
                            break;
                        case "3":
                            CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(3);
                            break;
                        default:
                            CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(0);
                            break;
                    }
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingRequestPermission(false);
                    CodecJson.Instance.UpdateJsonSettingRequestExpiryMode(0);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception CodecPnoUpdateAgain [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Shows DisplayText in the login error label that matches the current login mode, in both
        /// the main view and the compact view, and logs sError either way.
        /// </summary>
        private void PrintErrorMessage(string sError, string DisplayText)
        {
            try
            {
                // bSSOLogin picks the label: the regular login error text when false, the SSO
                // error text when true.
                if (bSSOLogin == false)
                {
                    LoginErrorText.Text = DisplayText;
                    LoginErrorText.Visibility = Visibility.Visible;
                    {
                        // Failures in the compact view are ignored, so an error there does not
                        // undo the main view's label that was already set.
                        try
                        {
                            this.hostCompactView.LoginErrorText.Text = DisplayText;
                            this.hostCompactView.LoginErrorText.Visibility = Visibility.Visible;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    SSOLoginErrorText.Text = DisplayText;
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    {
                        try
                        {
                            this.hostCompactView.SSOLoginErrorText.Text = DisplayText;
                            this.hostCompactView.SSOLoginErrorText.Visibility = Visibility.Visible;
                        }
                        catch (Exception)
                        {
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PrintErrorMessage [" + ex.ToString() + "]");
            }
            // This runs after the try/catch, so sError is logged even when updating the UI threw.
            RPCSuiteLog.WriteLogFile("2FA : RPCSuite : " + sError);
        }

        /// <summary>
        /// Event handler whose only job is to hide the trusted-device prompt.
        /// </summary>
        private void TrustedDeviceUIPrompt(object sender, EventArgs e)
        {
            CollapseTrustedPrompt();
        }
        /// <summary>
        /// Hides the trusted-device grid in both views, brings back the sign-up grid and disposes
        /// of the prompt timer.
        /// </summary>
        private void CollapseTrustedPrompt()
        {
            try
            {
                Trustedwindow_Grid.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Visible;
                // The compact view shows its sign-up grid only when its feedback grid is not
                // visible, so the two grids never appear together from this call.
                if (hostCompactView.FeedbackGrid.Visibility != System.Windows.Visibility.Visible)
                    hostCompactView.SignUpNowGrid.Visibility = System.Windows.Visibility.Visible;
                hostCompactView.Trustedwindow_Grid.Visibility = System.Windows.Visibility.Collapsed;

                // The timer is stopped and set to null, so a second call skips this block and
                // nothing can fire later.
                if (timerTrusted != null)
                {
                    timerTrusted.Stop();
                    timerTrusted = null;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception : CollapseTrustedPrompt : " + ex.ToString());
            }
        }

        /// <summary>
        /// Event handler that schedules the delayed re-read on a fresh thread.
        /// </summary>
        private void CodecPnoUpdateAgain(object sender, EventArgs e)
        {
            try
            {
                // An earlier re-read thread that is still alive is aborted first, so at most one
                // pass is pending. Each new event therefore restarts the 20-second wait.
                if (CodecPnoThreadAgian != null && CodecPnoThreadAgian.IsAlive)
                {
                    CodecPnoThreadAgian.Abort();
                }

                CodecPnoThreadAgian = new Thread(new ThreadStart(CodecPnoUpdateValuesAgain));
                // The apartment state has to be set before Start, which is why it comes between
                // creating the thread and starting it.
                CodecPnoThreadAgian.SetApartmentState(ApartmentState.STA);
                CodecPnoThreadAgian.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CodecPnoUpdateAgain [" + ex.ToString() + "]");
            }
        }
    }
}
