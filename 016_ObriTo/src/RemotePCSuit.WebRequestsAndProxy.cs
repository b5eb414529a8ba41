/*
 * Sends form-encoded POST requests through the request's proxy using credentials from the settings
 * file, shows the remote service's state in the window's status area, and fetches a P2P server
 * address for storage. GetProxyCredentials supplies ExecuteURL's proxy login, and ExecuteURL
 * reports success by its return value while passing the reply text back by reference.
 * UpdateStatusMessage chooses among three display states from the service check and two flags
 * under "General Settings". GetP2PServerAddr takes the reply from ServerCommunicator, keeps the
 * text after "Success: " in m_p2pServerIPAddress and writes it to RPCSettings.INI.
 */
using ObriTo.Common;
using System.Threading;
using System;
using System.ComponentModel;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using System.Net;
using System.Security.Authentication;
using System.IO;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Security;
using System.Text;
using System.Management;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Linq;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Returns true only when a response arrives with status 200 and its body is read into
        /// result. A non-200 response that is returned sets result to "NO INTERNET". An exception
        /// is logged, returns false and leaves result as the caller passed it.
        /// </summary>
        private bool ExecuteURL(string url, ref string result, string postData)
        {
            bool succeeded = true;
            try
            {
                // ServicePointManager is static, so this callback applies to every later request
                // in the process, not just this one.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                HttpWebRequest hwr = HttpWebRequest.Create(url) as HttpWebRequest;
                hwr.Timeout = 12000;
                hwr.Method = "POST";
                IWebProxy myproxy = hwr.Proxy;
                string myproxy_uname = string.Empty;
                string myproxy_password = string.Empty;
                // If proxytype is not 1 or 2 both names stay empty, and an empty NetworkCredential
                // is still attached to the proxy.
                GetProxyCredentials(ref myproxy_uname, ref myproxy_password);

                RPCSuiteLog.WriteLogFile("Proxy : ExecuteURL : UserName = " + myproxy_uname);
                myproxy.Credentials = new NetworkCredential(myproxy_uname, myproxy_password);
                hwr.Proxy = myproxy;

                // ContentLength comes from the encoded bytes, so it matches what is written. ASCII
                // turns any non-ASCII character into '?', so the count equals the string length;
                // for example, "a=1&b=2" gives 7 bytes.
                byte[] requestBytes = System.Text.Encoding.ASCII.GetBytes(postData);

                hwr.ContentType = "application/x-www-form-urlencoded";
                hwr.ContentLength = requestBytes.Length;
                hwr.UserAgent = AGENT + App.Version;

                // The body must be written and the stream closed before GetResponse sends the
                // request.
                Stream sw = hwr.GetRequestStream();
                sw.Write(requestBytes, 0, requestBytes.Length);
                sw.Close();

                HttpWebResponse response = hwr.GetResponse() as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader responseReader = new StreamReader(response.GetResponseStream());
                    result = responseReader.ReadToEnd();
                    response.Close();
                    responseReader.Close();

                }
                else
                {
                    result = "NO INTERNET";
                    succeeded = false;
                }

            }
            catch (Exception ex)
            {
                succeeded = false;
                RPCSuiteLog.WriteLogFile("exeption: @ ExecuteURL" + ex.ToString());
            }

            return succeeded;
        }

        /// <summary>
        /// Shows "Connected" only when the service runs, ServiceType is "1" and InSession is "1".
        /// Any other ServiceType while the service runs gives the resource-text state with instant
        /// access turned off.
        /// </summary>
        private void UpdateStatusMessage()
        {
            if (IsRPCServiceRunning())
            {
                if (ini.Read("ServiceType", "General Settings") == "1")
                {
                    if (ini.Read("InSession", "General Settings") == "1")
                    {
                        RpcHostStatusColor = Green;
                        StatusMessageText.Text = "Connected";
                        StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Connected.png", UriKind.Relative));
                    }
                    else
                    {
                        RpcHostStatusColor = Red;
                        StatusMessageText.Text = "Disconnected";
                        StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                    }
                    EnableInstantAccess = true;
                }
                else
                {
                    RpcHostStatusColor = RTC;

                    StatusMessageText.Text = ObriTo.Properties.Resources.ID19;
                    StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                    // Besides the display, this branch sets the setup flag and button text that
                    // the other two states leave alone.
                    m_isUAccessSetup = true;
                    SetupUAccessContent = ObriTo.Properties.Resources.ID18;
                    EnableInstantAccess = false;
                }
            }
            else
            {
                RpcHostStatusColor = Red;
                StatusMessageText.Text = "Disconnected";
                StatusMessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                EnableInstantAccess = true;
            }

        }

        /// <summary>
        /// The ref arguments are written only for proxy types "1" and "2", so callers should pass
        /// initialized defaults.
        /// </summary>
        public void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            string p = ini.Read("proxytype", "Proxy Settings");
            if (p == "1" || p == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }

        }

        public void GetP2PServerAddr(object threadParams)
        {
            ServerCommunicator server = new ServerCommunicator();
            if (server != null)
            {

                string result = "";
                server.GetP2PServerAddress(ref result);

                // A "NO INTERNET" reply, or one without "Success: ", leaves m_p2pServerIPAddress
                // and the INI file unchanged.
                if (!result.Contains("NO INTERNET"))
                {
                    int kIndex = result.IndexOf("Success: ");
                    if (kIndex != -1)
                    {
                        // Adding 9 skips the nine-character "Success: " marker. For example,
                        // "Success: host\n" becomes "host " after the newline is replaced, and
                        // then "host" after Trim.
                        string sstr = result.Substring(kIndex + 9);
                        sstr = sstr.Replace('\n', ' ');
                        m_p2pServerIPAddress = sstr.Trim();
                        IniFile CheckServerReachability = new IniFile("RPCSettings.INI");
                        if (CheckServerReachability != null)
                        {
                            // Stores the address under key IPAddress in section Broker, replacing
                            // any earlier value.
                            CheckServerReachability.Write("IPAddress", m_p2pServerIPAddress, "Broker");
                        }
                    }

                }

            }
        }

    }
}
