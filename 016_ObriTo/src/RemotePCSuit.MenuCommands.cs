/*
 * Runs several main-window actions: the instant-access flow, menu handlers for settings, help,
 * forgot-password, minimise and exit, the preference pane with its trial and upgrade banners, and
 * the reset of the SSO login controls. The instant flow checks the partner ID and four-character
 * key, registers this machine with a web API, asks a second API for the partner's details, and
 * gets host status on a worker thread. It then starts the viewer executable with a space-separated
 * argument string of encrypted fields. State moves through the shared ini object, the stored
 * session-ID and username lists, and instantSessionIds, which maps each partner ID to the process
 * ID of its viewer. The settings click either opens the preference pane, which calls
 * ShowFreeTrialGrid, or shows the upgrade dialog.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Web;
using System.Web.Script.Serialization;
using GalaSoft.MvvmLight.Messaging;
using RemotePCSuite.Messages;
using System.Threading;
using System.Net.NetworkInformation;
using SessionID = System.String;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Diagnostics;
using RTF = System.Windows.Forms.RichTextBox;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Windows.Media;
using System.Management;
using System.ServiceProcess;
using System.ComponentModel;
using XLINQ = System.Xml.Linq;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;
using MB = ObriTo.Common.MessageBoxUtils;
using IMP = ObriTo.Common.ImpersonationUtils;
using VALID = ObriTo.Common.ValidationUtil;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// This handles the instant access process.
        /// </summary>
        private void InstantRemoteControl()
        {
            // The connect button is swapped for a "Connecting ..." panel before any checks run.
            // Each check that fails below puts these three controls back and then returns.
            SessionBtn.Visibility = Visibility.Collapsed;
            ConnectingMsg.Content = "Connecting ...";
            StartConnectStack.Visibility = Visibility.Visible;

            // The partner ID is trimmed here, so an ID made only of spaces counts as empty.
            // generatedSessionID is read from sessionIDBox, a different control from SessionIdBox.
            storedSessionIDText = SessionIdBox.Text.Trim();
            generatedSessionID = sessionIDBox.Text;


            ErrorText.Visibility = Visibility.Collapsed;


            // Checks run in a fixed order (empty partner ID, own ID, empty key, key length), so
            // the user sees only the first problem.
            if (storedSessionIDText == "")
            {
                SessionIdBox.Focus();
                ErrorText.Text = "Enter Partner's ID";
                ErrorText.Visibility = Visibility.Visible;


                SessionBtn.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = "";

                SessionIDIntellisense.Visibility = Visibility.Collapsed;
                return;
            }

            // Both sides are compared after trimming, so this machine's own ID with extra spaces
            // is still refused.
            if (storedSessionIDText == generatedSessionID.Trim())
            {
                SessionIdBox.Focus();
                ErrorText.Text = "Cannot connect to your own computer.";
                ErrorText.Visibility = Visibility.Visible;

                SessionBtn.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = "";
                SessionIDIntellisense.Visibility = Visibility.Collapsed;
                return;
            }

            // HostKeyForInstant is a password box. An empty key gets its own message before the
            // length rule below applies.
            if (HostKeyForInstant.Password == "")
            {
                HostKeyForInstant.Focus();
                ErrorText.Text = "Enter valid Key";
                ErrorText.Visibility = Visibility.Visible;


                SessionBtn.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = "";

                return;
            }
            // The key must be exactly four characters. For example, "abc" or "abcde" fails here
            // with the length message.
            if (HostKeyForInstant.Password.Length != 4)
            {
                HostKeyForInstant.Focus();
                ErrorText.Text = "Key should be of 4 characters";
                ErrorText.Visibility = Visibility.Visible;

                SessionBtn.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = "";

                return;
            }

            // da ends up holding MACID, which is sent as the "id" field of the registration
            // request.
            string da = "";

            // Check for MAC ID
            if (string.IsNullOrEmpty(MACID))
            {
                // MACID is resolved only once per instance. First the ini "ID" key is tried, then
                // GetMACAddress. A computed value is written back only when it is non-empty, so
                // later runs can read it from the ini.
                string mId = this.ini.Read("ID", "General Settings");
                if (string.IsNullOrEmpty(mId.Trim()))
                {
                    MACID = GetMACAddress(MACID);
                    if (!string.IsNullOrEmpty(MACID))
                        this.ini.Write("ID", MACID, "General Settings");
                }
                else
                {
                    MACID = mId.Trim();
                }
            }

            // With no MACID nothing can be registered, so the attempt is logged, an error is shown
            // through ErrorInstantAccess and isInstanceActive is cleared.
            if (string.IsNullOrEmpty(MACID))
            {
                string error = "RPCSuite : Login : Failed : MACID empty";
                RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " " + error);
                ErrorInstantAccess("Unable to setup instant access. Try again later");
                isInstanceActive = false;
                return;
            }

            da = MACID;
            string replyMessage = "";
            string input2 = "";
            // This is the first of two POST requests. It registers this machine and returns its
            // client ID and private key.
            string url2 = "https://web1.vendor.example/rpcnew/api/ota/v1/register";
            string viewerAT = ini.Read("ViewerAT", "AT");
            string ProductVersion = ini.Read("ProductVersion", "General Settings");
            string userName = ini.Read("Username", "DesktopIconClick");
            string response = string.Empty;

            // The body is a URL-encoded form. proxy_topic is read from the ini "AT" section under
            // a key named after the stored username.
            input2 = "token=" + HttpUtility.UrlEncode(viewerAT) +
                    "&proxy_topic=" + HttpUtility.UrlEncode(ini.Read(userName, "AT")) +
                    "&id=" + HttpUtility.UrlEncode(da) +
                    "&os=" + HttpUtility.UrlEncode(GetCustomOSName()) +
                    "&version=" + HttpUtility.UrlEncode(ProductVersion);
            // ExecuteURL puts the reply body into response through the ref argument.
            ExecuteURL(url2, ref response, input2);

            var jsonResp = new JavaScriptSerializer();
            // MaxJsonLength is raised to int.MaxValue so that a long reply is not rejected by the
            // serializer's default size limit.
            jsonResp.MaxJsonLength = int.MaxValue;
            // The reply is expected to be a JSON object. "message" is only taken when "status" is
            // "OK", so any other status leaves replyMessage empty, and that leads to "Unable to
            // establish Connection" below.
            var dic = jsonResp.DeserializeObject(response) as Dictionary<string, object>;
            object jsonValue = new object();
            string status = string.Empty;
            // dic is null when the reply is not a JSON object. status then stays empty and
            // replyMessage stays empty.
            if (dic != null && dic.TryGetValue("status", out jsonValue))
                status = jsonValue.ToString();
            if (status == "OK" && dic.TryGetValue("message", out jsonValue))
                replyMessage = jsonValue.ToString();


            try
            {
                string my_client_id = string.Empty;
                string my_private_key = string.Empty;

                // A successful reply is expected as colon-separated parts. For "Success:abc:def",
                // the client ID is "abc" and the private key is "def". With fewer than three
                // parts, indexing throws, and the catch below shows the generic failure.
                if (replyMessage.Contains("Success"))
                {
                    string[] splitString = replyMessage.Split(':');
                    my_client_id = splitString[1].Trim();
                    my_private_key = splitString[2].Trim();

                    // The signature input joins this machine's MACID and the returned private key
                    // with a colon before CreateToken is called with an empty second argument.
                    string clientIdPrivateKey = MACID + ":" + my_private_key;
                    string my_token = CreateToken(clientIdPrivateKey, "");

                    string input = "";

                    // The second request identifies the partner by the trimmed ID the user typed
                    // (host_client_id) and proves this client with its ID and signature.
                    input = "client_id=" + HttpUtility.UrlEncode(my_client_id) +
                                            "&client_signature=" + HttpUtility.UrlEncode(my_token) +
                                            "&host_client_id=" + HttpUtility.UrlEncode(storedSessionIDText);


                    string url = "https://web1.vendor.example/rpcnew/api/ota/v1/details";
                    replyMessage = "";
                    string response1 = string.Empty;
                    ExecuteURL(url, ref response1, input);

                    jsonResp.MaxJsonLength = int.MaxValue;
                    // No null check is made before this TryGetValue. A reply that is not a JSON
                    // object throws here and ends up in the outer catch.
                    dic = jsonResp.DeserializeObject(response1) as Dictionary<string, object>;
                    jsonValue = new object();
                    status = string.Empty;
                    if (dic.TryGetValue("status", out jsonValue))
                        status = jsonValue.ToString();
                    if (status == "OK" && dic.TryGetValue("message", out jsonValue))
                        replyMessage = jsonValue.ToString();

                    // This ini write records the partner ID as both the key and the value in the
                    // "AT" section.
                    if (replyMessage.Contains("Success"))
                    {
                        ini.Write(storedSessionIDText.Trim(), storedSessionIDText.Trim(), "AT");
                        // This reply needs at least four colon-separated parts. Part 2 becomes
                        // LastInstantViewerAT and is also passed unencrypted to the viewer. Part 3
                        // is the host domain name, and part 1 is encrypted into arg11.
                        string[] argsArr = replyMessage.Split(':');

                        LastInstantViewerAT = argsArr[2].Trim();
                        string HostDomainName = argsArr[3].Trim();

                        #region get hostip

                        // hostIP is filled by GetInstantID on the worker thread below. Only if it
                        // stays empty does the fixed fallback apply.
                        string hostIP = string.Empty;
                        #endregion

                        string InstantVersion = string.Empty;
                        string instantHostMacID = string.Empty;
                        string InstantStatus = string.Empty;
                        string HostOSDetail = string.Empty;
                        string HostPublicIP = string.Empty;
                        string HostProxyList = string.Empty;
                        string HostOS = string.Empty;
                        string HostStatus = string.Empty;
                        // This event is manual-reset and starts unsignalled. The worker sets it
                        // when GetInstantID returns, which releases the wait below.
                        EventWaitHandle NewEventForInstant = new EventWaitHandle(false, EventResetMode.ManualReset);
                        // To get HostKey from SessionId
                        Thread threadGetInstantStatus = new Thread(() =>
                        {
                            // The lambda captures these locals, so GetInstantID writes its ref
                            // results straight into them. The returned value is the host's MAC ID.
                            instantHostMacID = GetInstantID(storedSessionIDText, argsArr[2].Trim(), ref InstantVersion, ref hostIP, ref InstantStatus, ref HostOSDetail, ref HostOS, ref HostStatus, ref HostPublicIP, ref HostProxyList);
                            NewEventForInstant.Set();
                        });

                        // TrySetApartmentState requests an STA thread before Start. It returns
                        // false rather than throwing if the state cannot be set.
                        threadGetInstantStatus.TrySetApartmentState(ApartmentState.STA);
                        threadGetInstantStatus.Start();

                        // The wait lasts at most 20000 ms (20 seconds) and its result is not
                        // checked. On a timeout the code goes on with whatever the worker has
                        // filled in, often empty strings, and the checks below treat those as
                        // missing data.
                        NewEventForInstant.WaitOne(20000);
                        if (!string.IsNullOrEmpty(HostProxyList))
                        {
                            // Proxies are saved for this partner ID only when the host reported
                            // any.
                            SaveBestProxy(HostProxyList, storedSessionIDText);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("For instant access - No proxies received ");
                        }
                        RPCSuiteLog.WriteLogFile("MACID for instant host - " + instantHostMacID);

                        // A worker still running after the wait is aborted here, before its
                        // captured locals are read for the checks below.
                        if (threadGetInstantStatus != null && threadGetInstantStatus.IsAlive)
                        {
                            threadGetInstantStatus.Abort();
                        }

                        #region Check Offline and InSession
                        // HostStatus is checked first, so an offline host gets this message even
                        // if InstantStatus holds another value.
                        if (HostStatus == "0")  // Remote is Offline
                        {
                            ErrorText.Text = "Remote computer is Offline";
                            ErrorText.Visibility = Visibility.Visible;

                            SessionBtn.Visibility = Visibility.Visible;
                            StartConnectStack.Visibility = Visibility.Collapsed;
                            ConnectingMsg.Content = "";
                            return;
                        }

                        // InstantStatus "2" means the partner is already in a session, and the
                        // attempt is dropped. Unlike the HostStatus branch, this one also hides
                        // the ID suggestions and resets the cursor.
                        if (InstantStatus == "2")
                        {
                            RPCSuiteLog.WriteLogFile("System is in In-Session state. Aborting Instant Connection");

                            ErrorText.Visibility = Visibility.Collapsed;

                            ErrorText.Text = "Your Partner is In Session at the moment";
                            ErrorText.Visibility = Visibility.Visible;


                            SessionBtn.Visibility = Visibility.Visible;
                            StartConnectStack.Visibility = Visibility.Collapsed;
                            ConnectingMsg.Content = "";

                            SessionIDIntellisense.Visibility = Visibility.Collapsed;
                            this.Cursor = Cursors.Arrow;
                            return;
                        }

                        // InstantStatus "0" gets its own offline message, separate from the
                        // HostStatus check above.
                        if (InstantStatus == "0")
                        {
                            RPCSuiteLog.WriteLogFile("System is in offline state. Aborting Instant Connection");

                            ErrorText.Visibility = Visibility.Collapsed;

                            ErrorText.Text = "The remote computer is offline at the moment";
                            ErrorText.Visibility = Visibility.Visible;


                            SessionBtn.Visibility = Visibility.Visible;
                            StartConnectStack.Visibility = Visibility.Collapsed;
                            ConnectingMsg.Content = "";

                            SessionIDIntellisense.Visibility = Visibility.Collapsed;
                            this.Cursor = Cursors.Arrow;
                            return;
                        }

                        #endregion Check Offline and InSession

                        // Empty host values are given fixed defaults so that each encrypted
                        // argument below has content and the argument positions stay the same.
                        if (string.IsNullOrEmpty(hostIP))
                        {
                            RPCSuiteLog.WriteLogFile("hostIP - InstantRC- so setting [1.1.1.1]");
                            hostIP = "1.1.1.1";
                        }

                        // The version falls back first to App.Version, and only then to the fixed
                        // literal.
                        if (string.IsNullOrEmpty(InstantVersion))
                        {
                            InstantVersion = App.Version;

                            if (string.IsNullOrEmpty(InstantVersion))
                            {
                                InstantVersion = "7.5.1";
                            }
                        }
                        // Trim is applied before the check, so a host OS detail made only of
                        // spaces is also replaced with "0.0".
                        if (string.IsNullOrEmpty(HostOSDetail.Trim()))
                        {
                            HostOSDetail = "0.0";
                        }


                        // A missing host MAC ID is fatal. This check runs after the defaults
                        // above, so those defaults only matter on the path that launches the
                        // viewer.
                        if (string.IsNullOrEmpty(instantHostMacID))
                        {

                            ErrorText.Visibility = Visibility.Collapsed;

                            ErrorText.Text = "Unable to get Instant RemotePC Host Details";
                            ErrorText.Visibility = Visibility.Visible;


                            SessionBtn.Visibility = Visibility.Visible;
                            StartConnectStack.Visibility = Visibility.Collapsed;
                            ConnectingMsg.Content = "";


                            RPCSuiteLog.WriteLogFile("Unable to fetch macid of host. Aborting Instant Connection");
                            SessionIDIntellisense.Visibility = Visibility.Collapsed;
                            this.Cursor = Cursors.Arrow;
                            return;
                        }


                        // When the host's public IP is unknown, connectionType stays plain
                        // "GO_TCP" with no ":INSTANT" suffix.
                        string connectionType = "GO_TCP";// Default

                        //=====================LAN============CODE START=========//
                        if (!string.IsNullOrEmpty(HostPublicIP))
                        {
                            string remoteIP = string.Empty;
                            // A port after the first colon is removed, so "a.b.c.d:port" becomes
                            // "a.b.c.d" before comparing.
                            if (HostPublicIP.Contains(":"))
                            {
                                remoteIP = HostPublicIP.Substring(0, HostPublicIP.IndexOf(':'));
                            }
                            else
                            {
                                remoteIP = HostPublicIP;
                            }

                            string myIP = string.Empty;
                            // This machine's public IP is read from the ini "IP" key. If either IP
                            // is empty, connectionType is left at its default and only a log line
                            // is written.
                            myIP = ini.Read("IP", "General Settings");

                            if (!string.IsNullOrEmpty(myIP) && !string.IsNullOrEmpty(remoteIP))
                            {
                                // Equal public IPs are taken to mean both machines are on the same
                                // network, so LAN mode is chosen. Otherwise TCP is used.
                                if (myIP == remoteIP)
                                {
                                    connectionType = "GO_LAN";
                                }
                                else
                                {
                                    connectionType = "GO_TCP";
                                }

                                // The suffix marks instant access, for example "GO_LAN:INSTANT" or
                                // "GO_TCP:INSTANT".
                                connectionType = connectionType + ":INSTANT";

                                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer : " + myIP + ", Public IP of Host : " + remoteIP + ", Connection going through : " + connectionType);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                            }

                        }
                        //=====================LAN============CODE END=========//

                        ini.Write("HostOS", HostOS.ToString(), storedSessionIDText.ToString());

                        // arg1 to arg3 all start as the trimmed partner ID. arg4 to arg15 receive
                        // the encrypted values through the ref calls below.
                        string arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10, arg11, arg12, arg13, arg14, arg15;
                        arg1 = storedSessionIDText.Trim();
                        arg2 = storedSessionIDText.Trim();
                        arg3 = storedSessionIDText.Trim();
                        arg4 = string.Empty;
                        arg5 = string.Empty;
                        arg6 = string.Empty;
                        arg7 = string.Empty;
                        arg8 = string.Empty;
                        arg9 = string.Empty;
                        arg10 = string.Empty;
                        arg11 = string.Empty;
                        arg12 = string.Empty;
                        arg13 = string.Empty;
                        arg14 = string.Empty;
                        arg15 = string.Empty;
                        // Each EncryptPasswords call writes its result into the ref argument. arg8
                        // and arg9 are encrypted "1" and "0" and are reused below as flags.
                        EncryptPasswords(arg1, ref arg4);
                        EncryptPasswords(arg2, ref arg5);
                        EncryptPasswords(HostKeyForInstant.Password, ref arg6);
                        EncryptPasswords(arg3, ref arg7);

                        EncryptPasswords("1", ref arg8);
                        EncryptPasswords("0", ref arg9);
                        EncryptPasswords(HostDomainName, ref arg10);
                        EncryptPasswords(argsArr[1].Trim(), ref arg11);
                        EncryptPasswords(hostIP, ref arg12);
                        EncryptPasswords(instantHostMacID, ref arg13);
                        EncryptPasswords(InstantVersion, ref arg14);
                        EncryptPasswords(HostOSDetail, ref arg15);
                        // The token order is: ID, host MAC, key, ID, "1", "0", domain, host IP,
                        // reply part 1, sound flag, version, optional OS detail, reply part 2
                        // unencrypted, connection type. The viewer reads them by position.
                        arg1 = string.Copy(arg4);
                        arg1 = arg1 + " ";
                        arg1 += arg13;
                        arg1 = arg1 + " ";
                        arg1 = arg1 + arg6;
                        arg1 = arg1 + " ";
                        arg1 = arg1 + arg7;
                        arg1 = arg1 + " ";
                        arg1 = arg1 + arg8;
                        arg1 = arg1 + " ";
                        arg1 = arg1 + arg9;
                        arg1 = arg1 + " ";
                        GetP2PServerAddr(null);
                        arg1 = arg1 + arg10;
                        arg1 = arg1 + " ";
                        arg1 = arg1 + arg12;
                        arg1 = arg1 + " ";
                        arg1 = arg1 + arg11;
                        arg1 = arg1 + " ";


                        // The sound flag is the encrypted "1" only when ReceiveSound is exactly
                        // "1". Any other value, or none, sends the encrypted "0".
                        if (ini.Read("ReceiveSound", "General Settings") != "1")
                        {
                            arg1 = arg1 + arg9;
                        }
                        else
                        {
                            arg1 = arg1 + arg8;
                        }
                        arg1 = arg1 + " ";
                        arg1 = arg1 + arg14;

                        // The OS detail token is added only on Windows 7 or later. Without it, the
                        // last two tokens move one position earlier, giving 13 tokens instead of
                        // 14.
                        if (App.IsWindows7orAbove)
                        {
                            arg1 = arg1 + " ";
                            arg1 = arg1 + arg15;
                        }

                        arg1 = arg1 + " ";
                        // Reply part 2, the instant viewer token, is appended unencrypted, and the
                        // connection type comes last.
                        arg1 = arg1 + argsArr[2].Trim();
                        arg1 = arg1 + " ";
                        arg1 = arg1 + connectionType;
                        try
                        {
                            // The viewer is started from the install path. The partner ID is added
                            // to the completion list only if it is not already there.
                            Process p = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", arg1));
                            if (!StoredSessionIDCompleteList.Contains(storedSessionIDText.ToString()))
                            {
                                StoredSessionIDCompleteList.Add(storedSessionIDText.ToString());
                            }

                            // Any older entry for this partner is removed first, so Dictionary.Add
                            // does not throw on a duplicate key when the same partner is reached
                            // again.
                            if (instantSessionIds.ContainsKey(storedSessionIDText))
                            {
                                instantSessionIds.Remove(storedSessionIDText);
                            }

                            instantSessionIds.Add(storedSessionIDText, p.Id);
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer [" + ex + "], so going with Impersonation method  ");
                                // If the direct start throws, the same command line is launched as
                                // the current user through the impersonation helper. The returned
                                // process ID is stored the same way.
                                int processID = IMP.LaunchAsCurrentUser("RPCCoreViewer.exe " + arg1, "RPCCoreViewer.exe");
                                if (!StoredSessionIDCompleteList.Contains(storedSessionIDText.ToString()))
                                {
                                    StoredSessionIDCompleteList.Add(storedSessionIDText.ToString());
                                }

                                if (instantSessionIds.ContainsKey(storedSessionIDText))
                                {
                                    instantSessionIds.Remove(storedSessionIDText);
                                }

                                instantSessionIds.Add(storedSessionIDText, processID);
                            }
                            catch (Exception exIm)
                            {
                                // If both launch methods fail, only a log line is written, and the
                                // stored lists are still saved below.
                                RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer with Impersonation method  [" + exIm + "]");
                            }
                        }

                        {
                            try
                            {
                                string xmlPath = AppDomain.CurrentDomain.BaseDirectory;
                                xmlPath = App.dataPath;
                                // Both the session-ID list and the username list are rewritten to
                                // StoredValues.xml in App.dataPath, as Data/SessionIDs/sessionID
                                // and Data/Usernames/Username elements.
                                XElement xEle = new XElement("Data", new XElement("SessionIDs",
                                    from emp in StoredSessionIDCompleteList
                                    select new XElement("sessionID", emp)
                                    ));
                                xEle.Add(new XElement("Usernames",
                                    from emp in StoredUsernameCompleteList
                                    select new XElement("Username", emp)
                                    ));


                                xEle.Save(xmlPath + "StoredValues.xml");
                            }
                            catch
                            {
                                RPCSuiteLog.WriteLogFile("error reading \"StoredValues.xml\".");
                            }
                        }
                    }
                    else
                    {
                        // The second reply had no "Success", so the partner ID or key was not
                        // accepted.
                        SessionIdBox.Focus();
                        ErrorText.Visibility = Visibility.Collapsed;
                        ErrorText.Text = "Invalid Access ID or Key";
                        ErrorText.Visibility = Visibility.Visible;

                        SessionBtn.Visibility = Visibility.Visible;
                        StartConnectStack.Visibility = Visibility.Collapsed;
                        ConnectingMsg.Content = "";
                        SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // The registration reply had no "Success" (or its status was not "OK"), so the
                    // details request is never sent.
                    ErrorText.Visibility = Visibility.Collapsed;
                    ErrorText.Text = "Unable to establish Connection";
                    ErrorText.Visibility = Visibility.Visible;


                    SessionBtn.Visibility = Visibility.Visible;
                    StartConnectStack.Visibility = Visibility.Collapsed;
                    ConnectingMsg.Content = "";

                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try, such as a short reply split or a null dictionary,
                // is logged with its stack trace and the connect controls are put back.
                RPCSuiteLog.WriteLogFile("RPCSuite : InstantAccess : Failed : Exception " + ex.Message + Environment.NewLine + ex.StackTrace);

                ErrorText.Visibility = Visibility.Collapsed;
                ErrorText.Text = "Unable to establish Instant RemotePC Connection";
                ErrorText.Visibility = Visibility.Visible;

                SessionBtn.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = "";
                this.Cursor = Cursors.Arrow;
                return;
            }

            // The cursor is reset on the normal exit. The validation returns near the top leave it
            // unchanged.
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Action when the Forgot Password Button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a URL opens the forgot-password page in the default browser.
            Process.Start("https://www.vendor.example/rpcnew/forgotPassword");

        }

        /// <summary>
        /// action when the Settings ToolStripMenuItem is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void settingsToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // TobeRenamedList is cleared before settings open.
            TobeRenamedList.Clear();
            string result = string.Empty;
            result = ini.Read("AccountStatus", "General Settings");

            string daysCount = string.Empty;
            daysCount = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

            // The preference pane opens only when the account is not suspended ("S") and the trial
            // day count is not "0". For example, status "Y" with days "5" opens it, while status
            // "S", or days "0", falls through to the upgrade dialog.
            if (result != "S" || String.IsNullOrEmpty(result))
            {
                if (daysCount != "0")
                {
                    ShowPreferenceWindow();


                    // The settings icon switches to its hover image while the preference pane is
                    // shown.
                    SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting-icon-hover.png", UriKind.Relative));
                    return;

                }
            }
            // The upgrade dialog is skipped when bPopupOpned is set. Otherwise the main window is
            // dimmed to 0.3 opacity while the modal dialog is open, and restored after ShowDialog
            // returns.
            if (!bPopupOpned)
            {

                UpgradeBox upgradeBox = new UpgradeBox(this);
                upgradeBox.Owner = this;
                upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Opacity = 0.3;
                upgradeBox.ShowDialog();
                upgradeBox.Opacity = 1;
                this.Opacity = 1;
            }
        }

        private void ShowPreferenceWindow()
        {
            // Everything below runs only when the pane is not already visible. The focus call at
            // the end runs every time.
            if (PreferenceGrid.Visibility != System.Windows.Visibility.Visible)
            {
                Preferences_Loaded();


                PreferenceGrid.Visibility = Visibility.Visible;

                // A stored Login value of "true" selects the logged-in layout. Any other value
                // selects the login-screen layout with the sign-up banner.
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    BackFromPreference.ToolTip = "Back to Always-ON Remote Access";



                    LoggedInLabel.Visibility = Visibility.Visible;
                    LoginLabel.Visibility = Visibility.Collapsed;


                    SignUpNowGrid.Visibility = Visibility.Collapsed;

                    // Trial banners and the Configure Now grid depend on App.ProductName matching
                    // this literal and on the user being a user or super-admin.
                    if (App.ProductName == "RemotePC")
                    {
                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            ShowFreeTrialGrid();


                            // When ServiceType is "2" or "3" and ServiceStarted is "1", the
                            // configure prompt chosen by ShowFreeTrialGrid is replaced by the
                            // banner without a configure option.
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid6");
                            }
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid7");
                    }
                }
                else
                {

                    BackFromPreference.ToolTip = "Back to Login Screen";

                    LoggedInLabel.Visibility = Visibility.Collapsed;
                    LoginLabel.Visibility = Visibility.Visible;


                    SignUpNowGrid.Visibility = Visibility.Visible;

                    ConfigureNowGrid.Visibility = Visibility.Collapsed;

                    // A visible trusted-device prompt is closed when the pane opens in the
                    // login-screen layout.
                    if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                    {
                        CollapseTrustedPrompt();
                    }
                }

                // The list keeps a 34-unit bottom margin while a sign-up or configure banner is
                // visible, so the banner does not cover it.
                if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                }

                // The margin is decided before this point, so hiding ConfigureNowGrid here does
                // not change it. The remaining panels are hidden so that only the preference pane
                // shows.
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;

                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
                LoggedInGrid.Visibility = Visibility.Collapsed;

                AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                FeedbackGrid.Visibility = Visibility.Collapsed;
            }

            removeWPCheck.Focus();
        } 

        private void ShowFreeTrialGrid()
        {

            // The trial day count is stored in the ini under a section named after the current
            // username.
            string daysCount = string.Empty;
            daysCount = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));


            string result = string.Empty;
            result = ini.Read("AccountStatus", "General Settings");

            // A non-empty day count chooses between the upgrade banner ("0") and the
            // days-remaining banner (any other value).
            if (!String.IsNullOrEmpty(daysCount))
            {
                if (daysCount == "0")
                {
                    UpgradeGrid.Visibility = Visibility.Visible;

                    FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                    FreeTrialGrid.Visibility = Visibility.Collapsed;
                    // This replaces the shared ini field with a new IniFile on RPCSettings.ini.
                    // Every later use of ini in this class reads through the new instance.
                    ini = new IniFile("RPCSettings.ini");
                    string planType = ini.Read("PlanType", "General Settings");
                    String accountStatus = ini.Read("AccountStatus", "General Settings");
                    String ecomflag = ini.Read("ecomflag", ini.Read("Username", "DesktopIconClick"));


                    // The message checks run in sequence, so a later match overwrites UpgradeMsg.
                    // For example, ecomflag "S" with status "S" ends on the contact-admin text
                    // with the button hidden.
                    if (planType.ToLower() == "paid user" && accountStatus.ToLower() == "s")
                    {
                        UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                        Upgrade.Content = "Reactivate";
                    }

                    if (ecomflag == "Y" && result == "S")
                    {
                        UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                        Upgrade.Content = "Reactivate";
                    }


                    // Trial, suspended, empty or "N" ecomflags with a suspended account get either
                    // the contact-admin message (ecomflag "S") or the Upgrade Now button.
                    if ((ecomflag == "FT" || ecomflag == "S" || string.IsNullOrEmpty(ecomflag) || ecomflag == "N") && result == "S")
                    {
                        if (ecomflag == "S" && result == "S")
                        {
                            UpgradeMsg.Text = "Your account has been suspended. In order to reactivate your account contact your admin.";
                            Upgrade.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            UpgradeMsg.Text = "Your account has been suspended. In order to reactivate and continue using the services, upgrade now.";
                            Upgrade.Visibility = Visibility.Visible;
                            Upgrade.Content = "Upgrade Now";
                        }


                    }
                }
                else
                {
                    // A non-zero count is shown as text. For example, "5" becomes "5 Days" in both
                    // labels.
                    DaysText.Text = daysCount + " Days";
                    DaysText1.Text = daysCount + " Days";
                    FreeTrialGrid.Visibility = Visibility.Visible;
                    FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                }
            }

            else
            {
                string userName = ini.Read("Username", "DesktopIconClick");
                string ecomflag = ini.Read("ecomflag", userName);



                // With no day count and no suspension, users and super-admins get the configure
                // prompt instead of a trial banner. The log line is written either way.
                if (result != "S")
                {
                    if (App.IsUser || App.IsSuperAdmin)
                    {
                        ConfigureNowGrid.Visibility = Visibility.Visible;

                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        UpgradeGrid.Visibility = Visibility.Collapsed;
                    }
                    RPCSuiteLog.WriteLogFile("Showing configure Grid, since account not suspended ");
                }
            }

            // A suspended account is handled here whatever the day-count branch did above. Its
            // settings are read from a separate RPCSettings.ini instance, and the method returns
            // after hiding the configure prompt.
            if (result == "S")
            {
                UpgradeGrid.Visibility = Visibility.Visible;
                IniFile settingsIni = new IniFile("RPCSettings.ini");
                string planType = settingsIni.Read("PlanType", "General Settings");
                String accountStatus = settingsIni.Read("AccountStatus", "General Settings");
                String userName = settingsIni.Read("Username", "DesktopIconClick");
                String ecomflag = settingsIni.Read("ecomflag", userName);

                if (ecomflag == "Y" && result == "S")
                {
                    UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                    Upgrade.Content = "Reactivate";
                }


                if ((ecomflag == "FT" || ecomflag == "S" || string.IsNullOrEmpty(ecomflag) || ecomflag == "N") && result == "S")
                {
                    if (ecomflag == "S" && result == "S")
                    {
                        UpgradeMsg.Text = "Your account has been suspended. In order to reactivate your account contact your admin.";
                        Upgrade.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        UpgradeMsg.Text = "Your account has been suspended. In order to reactivate and continue using the services, upgrade now.";
                        Upgrade.Visibility = Visibility.Visible;
                        Upgrade.Content = "Upgrade Now";
                    }


                }
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                return;
            }

            // Account status "Y" with no trial days shows the configure prompt, and only to users
            // or super-admins.
            if (result == "Y" && String.IsNullOrEmpty(daysCount))
            {
                if (App.IsUser || App.IsSuperAdmin)
                    ConfigureNowGrid.Visibility = Visibility.Visible;

                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                FreeTrialGrid.Visibility = Visibility.Collapsed;

                RPCSuiteLog.WriteLogFile("Showing Configure grid, since account status is Y");
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // TobeRenamedList is cleared, then the help page opens in the default browser.
            TobeRenamedList.Clear();
            Process.Start("https://www.vendor.example/help/windows/default.htm");
        }

        private void minimiseToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The window position is stored before minimising, in leftprev and topprev.
            leftprev = this.Left;
            topprev = this.Top;
            this.WindowState = WindowState.Minimized;
        }

        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The key reset before exit applies only to a super-admin who is not a plain user.
            if (!App.IsUser && App.IsSuperAdmin)
            {
                try
                {
                    string Rem = ini.Read("RememberMe", "General Settings");
                    string username = ini.Read("Username", "DesktopIconClick");

                    string newPassword = string.Empty;

                    newPassword = ini.Read(username, "AT");

                    // With RememberMe "0", the first four characters of the stored AT value are
                    // AES-encrypted and saved as the access password, with IsDefaultkey set to
                    // "1". A stored value shorter than four characters makes Substring throw, and
                    // the empty catch lets the exit go on.
                    if (Rem == "0")
                    {
                        String isDefKey = "0";
                        string passwordPrefix = newPassword.Substring(0, 4);

                        isDefKey = "1";

                        ini.Write("IsDefaultkey", isDefKey, "RegSettings");
                        string password1string = string.Empty;
                        password1string = RPCRegitryAPIs.AesHostKeyEncrypt(passwordPrefix);
                        ini.Write("Access Password", password1string, "RegSettings");

                        // The named global event "RPCChangeSelfPKey" is opened or created and then
                        // set, so another process waiting on it is told the key changed.
                        EventWaitHandle KillChangeSelfRPCKeyEvent_Print = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                        KillChangeSelfRPCKeyEvent_Print.Set();
                        RPCSuiteLog.WriteLogFile("Change Self Personal Key event set");
                    }


                }
                catch (Exception ex)
                {

                }
            }

            // Closing always runs last, through MainScreen_Closing with null arguments, whether or
            // not the key block ran or threw.
            MainScreen_Closing(null, null);
        }

        #region Custom Context Menu

        /// <summary>
        /// Login with SSO
        /// </summary>
        private void EnableSSOLoginButton()
        {
            // The enabled SSO and non-SSO login buttons are shown, the connecting and disabled
            // panels are hidden, and the input controls are re-enabled. Refresh is called on each
            // control right after it changes.
            try
            {
                SSOLoginButton.Visibility = Visibility.Visible;
                Refresh(SSOLoginButton);

                SSODisableLoginButton.Visibility = Visibility.Collapsed;
                Refresh(SSODisableLoginButton);

                NonSSOButtonPanel.Visibility = Visibility.Visible;
                Refresh(NonSSOButtonPanel);

                SSOConnectingPanel.Visibility = Visibility.Collapsed;
                Refresh(SSOConnectingPanel);

                NonSSODisableButtonPanel.Visibility = Visibility.Collapsed;
                Refresh(NonSSODisableButtonPanel);

                SSODropDown.IsEnabled = true;
                Refresh(SSODropDown);

                ssousername.Background = new SolidColorBrush(Colors.White);
                ssousername.IsEnabled = true;
                Refresh(ssousername);

                SSORemember_CheckBox.IsEnabled = true;
                Refresh(SSORemember_CheckBox);

                UsernameDropdown.IsEnabled = true;
                Refresh(UsernameDropdown);

                // Any override cursor is replaced with the arrow once the login controls are
                // usable again. Exceptions are only logged.
                Mouse.OverrideCursor = Cursors.Arrow;

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EnableSSOLoginButton [ " + ex.ToString() + "]");
            }

        }

        #endregion
    }
}
