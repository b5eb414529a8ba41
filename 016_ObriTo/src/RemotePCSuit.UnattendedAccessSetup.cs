/*
 * Form-posts the saved token to a server to learn how many hosts the account may register, then
 * counts the account's personal and group hosts that are in use. It also gates the
 * unattended-access and instant-connect buttons on the account status and trial days read from an
 * INI store. GetAllowedHostCout stores its results in App.nAllowedHostCount and
 * App.CurrentHostCount. The two click handlers share one check: an "S" status or a "0" days value
 * opens an UpgradeBox dialog over this window, dimmed to 0.3. Otherwise they switch panels,
 * through enableUnattendedAccess or an inline super-admin path, and call
 * ShowFreeTrialWithoutConfigureGrid to pick the trial or upgrade banner. ShowDialogEx is a general
 * helper that shows a window modally over a dimmed owner.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Media;
using System.Net.NetworkInformation;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;
using System.Web;
using System.Web;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;
using System.Windows.Threading;
using System.Windows.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using System.Windows;
using WebSocketSharp;
using System.Xaml;
using System.Windows.Markup;
using System.Security.Policy;
using System.Diagnostics.Eventing.Reader;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Runs one request and reply with no return value, and the outer catch swallows every
        /// exception. Any failure therefore leaves the App counters as they were, or only partly
        /// updated if it happens after App.nAllowedHostCount is set. Action "4" asks for the
        /// allowed count, and the same token then fetches the host lists.
        /// </summary>
        public void GetAllowedHostCout()
        {
            try
            {
                string tk_AUTHTOKEN = ini.Read("ViewerAT", "AT");
                string postData = "";
                // Each name and value is URL-encoded and joined with '&', giving a body of the
                // form token=...&action=4&host_description=<machine name>. A machine name with
                // spaces or symbols is escaped so the form body still splits correctly.
                postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(tk_AUTHTOKEN) + "&"
                    + HttpUtility.UrlEncode("action") + "=" + HttpUtility.UrlEncode("4") + "&"
                    + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(Environment.MachineName);

                string url = "https://www1.service.example/cgi-bin/rpc/v1/Authenticate_new.cgi";

                ServerCommunicator comm = new ServerCommunicator();
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // HttpWebRequest.Timeout is in milliseconds and covers both GetRequestStream and
                // GetResponse below.
                req.Timeout = HTTPTIMEOUT;
                req.Method = "POST";
              
              
                var Proxy = req.Proxy;

                // Both strings start empty and are filled by ref, so if nothing is stored the
                // proxy gets an empty credential.
                string UserName     = string.Empty;
                string Password     = string.Empty;

                GetProxyCredentials(ref UserName, ref Password);

                // Only the proxy user name is written to the log; the password is not.
                RPCSuiteLog.WriteLogFile("Proxy : GetAllowedHostCout  : UserName = " + UserName);
                Proxy.Credentials   = new NetworkCredential(UserName, Password);
                req.Proxy           = Proxy;

                // CheckIfThereIsLocalProxy writes the name, port, user and password it finds into
                // the communicator's own fields by ref. On true, the name and port are handed to
                // PopulateLocalProxy together with the request by ref.
                if (comm.CheckIfThereIsLocalProxy(ref comm.m_proxyName, ref comm.m_proxyPort, ref comm.m_proxyUsername, ref comm.m_proxyPwd))
                {
                    comm.PopulateLocalProxy(ref req, comm.m_proxyName, comm.m_proxyPort);
                }

                // ASCII is enough because URL-encoding leaves only ASCII characters. ContentLength
                // must equal the number of bytes written, or the write or send fails.
                byte[] buffer = Encoding.ASCII.GetBytes(postData);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = buffer.Length;
                req.UserAgent = comm.AGENT + App.Version;
                // The body must be fully written and the stream closed before GetResponse, because
                // the request was sized by ContentLength.
                Stream stream = req.GetRequestStream();
                stream.Write(buffer, 0, buffer.Length);
                stream.Close();

                // GetResponse throws WebException on error statuses, which the outer catch
                // swallows, so the OK check below only filters among the replies that do come
                // back.
                HttpWebResponse httpResponse = (HttpWebResponse)req.GetResponse();

                if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                    if (sr != null)
                    {
                        string sRes = sr.ReadToEnd();
                        // Any reply containing "ERROR" ends the method after logging it, except
                        // ERROR=NO_HOSTS_FOUND, which falls through so the allowed count can still
                        // be parsed.
                        if (sRes.Contains("ERROR"))
                        {
                            if (!sRes.Contains("ERROR=NO_HOSTS_FOUND"))
                            {
                                // Both branches log the whole reply; the first only adds a suffix
                                // when "token" appears in any letter case.
                                if (sRes.ToLower().Contains("token"))
                                {
                                    RPCSuiteLog.WriteLogFile("streamResult: " + sRes + " TK: <hidden>");
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("streamResult: " + sRes);
                                }
                                return;
                            }
                        }

                        // For a reply ending in "...&NUMHOSTSALLOWED=5", pos points at '&' and pos
                        // + 17 skips the 17-character marker, leaving "5". int.Parse needs the
                        // number to be the last thing in the reply, since any trailing text throws
                        // and ends the method.
                        int pos = sRes.IndexOf("&NUMHOSTSALLOWED=", 0);
                        if (pos != -1)
                        {
                            // Set before the host lists are fetched, so this value stays even if a
                            // later step fails or returns early.
                            App.nAllowedHostCount = int.Parse(sRes.Substring(pos + 17));
                            string responseString = "";

                            string HostList = string.Empty;
                            string groupHostList = "";
                            string strUser = ini.Read("Username", "DesktopIconClick");

                            // GetHostList fills three strings by ref; responseString holds the
                            // personal host JSON and groupHostList the group JSON. When it returns
                            // false, App.CurrentHostCount is left unchanged.
                            if (comm.GetHostList(tk_AUTHTOKEN, strUser, this.password.Password, ref HostList, ref responseString, ref groupHostList))
                            {
                                // HostsOnline counts status "Online" (group code "1") and
                                // hostsOffline counts "In Session" (group code "2"). Offline hosts
                                // are counted in neither. For statuses Online, In Session, Offline
                                // the two totals are 1 and 1.
                                int hostsOffline = 0;
                                int HostsOnline = 0;
                                if (!string.IsNullOrEmpty(responseString))
                                {
                                    JavaScriptSerializer oJS = new JavaScriptSerializer();
                                    // Raised to int.MaxValue so a long host list is not rejected
                                    // by the serializer's default length limit.
                                    oJS.MaxJsonLength = int.MaxValue;
                                    // JavaScriptSerializer turns a JSON object into
                                    // Dictionary<string, object>, which is an ICollection of
                                    // KeyValuePair, so the foreach below can walk it. A JSON array
                                    // becomes object[].
                                    ICollection hosts = oJS.DeserializeObject(responseString) as ICollection;

                                    object Hosts = new object();
                                    int HostCount = 0;
                                    // Takes the first key equal to "hosts" in any letter case; its
                                    // value must be a JSON array, or the object[] cast throws into
                                    // the outer catch.
                                    foreach (KeyValuePair<string, object> var in hosts)
                                    {
                                        if (var.Key.ToLower() == "hosts")
                                        {
                                            Hosts = var.Value;
                                            HostCount = ((object[])var.Value).Length;
                                            break;
                                        }
                                    }
                                    if (HostCount > 0)
                                    {
                                        for (int iter = 0; iter < HostCount; iter++)
                                        {
                                            // The per-host try/catch skips a malformed entry
                                            // without stopping the count of the remaining hosts.
                                            try
                                            {
                                                object thisHost = ((object[])Hosts)[iter];
                                                int hostDataCount = ((Dictionary<string, object>)thisHost).Count;
                                                string hostId = string.Empty;
                                                string hostDescription = string.Empty;
                                                string hostStatus = string.Empty;
                                                string osName = string.Empty;

                                                object statusValue = new object();
                                                object descriptionValue = new object();
                                                object osValue = new object();
                                                ((Dictionary<string, object>)thisHost).TryGetValue("status", out statusValue);
                                                ((Dictionary<string, object>)thisHost).TryGetValue("host_description", out descriptionValue);
                                                ((Dictionary<string, object>)thisHost).TryGetValue("os", out osValue);

                                                // TryGetValue sets the out value to null for a
                                                // missing key. A missing status or description
                                                // therefore throws here and skips only this host,
                                                // while a missing "os" is tolerated by the null
                                                // check.
                                                hostStatus = statusValue.ToString();
                                                hostDescription = descriptionValue.ToString();
                                                if (osValue != null)
                                                {
                                                    osName = osValue.ToString();
                                                }

                                                object oHostIP = new object();
                                                string host_ip = string.Empty;
                                                if (((Dictionary<string, object>)thisHost).TryGetValue("host_ip", out oHostIP))
                                                {
                                                    host_ip = oHostIP.ToString();
                                                }

                                                // Status comparisons are exact and case-sensitive,
                                                // so any other text, such as "online", adds to
                                                // neither total.
                                                if (hostStatus.Equals("Online"))
                                                {
                                                    HostsOnline += 1;
                                                }
                                                else if (hostStatus.Equals("In Session"))
                                                {
                                                    hostsOffline += 1;
                                                }
                                                else if (hostStatus.Equals("Offline"))
                                                {
                                                }

                                            }
                                            catch (Exception e)
                                            {

                                            }
                                        }
                                    }
                                }


                                //group
                                if (!string.IsNullOrEmpty(groupHostList))
                                {
                                    // The group JSON carries a "host_details" array and a
                                    // "requested_user" value. This block adds to the same two
                                    // totals as the personal list.
                                    string requestuser = string.Empty;
                                    JavaScriptSerializer oJS1 = new JavaScriptSerializer();
                                    oJS1.MaxJsonLength = int.MaxValue;
                                    ICollection hosts1 = oJS1.DeserializeObject(groupHostList) as ICollection;

                                    object Hosts1 = new object();
                                    int HostCount1 = 0;
                                    // Unlike the personal loop there is no break, so both keys are
                                    // handled in whatever order the dictionary yields them.
                                    foreach (KeyValuePair<string, object> var in hosts1)
                                    {
                                        if (var.Key.ToLower() == "host_details")
                                        {
                                            Hosts1 = var.Value;
                                            HostCount1 = ((object[])var.Value).Length;
                                        }
                                        else if (var.Key.ToLower() == "requested_user")
                                        {
                                            string RequestedUser = var.Value.ToString();
                                            // The user name read from RPCSettings.ini selects
                                            // where the value held in FreeTrailDays is read from.
                                            // For a user or super-admin, that value must match
                                            // requested_user after trimming both. On a mismatch
                                            // the method returns before App.CurrentHostCount is
                                            // set, discarding the personal counts already made.
                                            // Other roles skip the comparison.
                                            IniFile getAccountStatus = new IniFile("RPCSettings.ini");
                                            string username = getAccountStatus?.Read("Username", "DesktopIconClick");
                                            string FreeTrailDays = getAccountStatus?.Read(username, "AT");
                                            if (App.IsUser || App.IsSuperAdmin)
                                            {
                                                if (string.Compare(RequestedUser.Trim(),FreeTrailDays.Trim())!=0)
                                                {
                                                    RPCSuiteLog.WriteLogFile("Logged in user and broker response user different");
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                    // Hosts1 starts as a new object and is never null here, so the
                                    // count check is what decides whether the loop runs.
                                    if (Hosts1 != null && HostCount1 > 0)
                                    {
                                        for (int iter = 0; iter < HostCount1; iter++)
                                        {
                                            try
                                            {
                                                object thisHost = ((object[])Hosts1)[iter];

                                                int hostDataCount = ((Dictionary<string, object>)thisHost).Count;

                                                object HostName = new object();
                                                string strHostName = string.Empty;

                                                ((Dictionary<string, object>)thisHost).TryGetValue("host_name", out HostName);

                                                // A missing "host_name" gives null, and ToString
                                                // throws, so the catch skips the whole entry.
                                                strHostName = HostName.ToString();

                                                object hostStatus = new object();
                                                string strhostStatus = string.Empty;
                                                ((Dictionary<string, object>)thisHost).TryGetValue("host_status", out hostStatus);
                                                strhostStatus = hostStatus.ToString();
                                                // Codes are trimmed before comparison, so " 1 "
                                                // counts as online. "0" and any unknown code add
                                                // nothing.
                                                if (strhostStatus.Trim().Equals("1"))
                                                {
                                                    HostsOnline += 1;
                                                }
                                                else if (strhostStatus.Trim().Equals("2"))
                                                {
                                                    hostsOffline += 1;
                                                }
                                                else if (strhostStatus.Trim().Equals("0"))
                                                {
                                                }
                                            }
                                            catch (Exception e)
                                            {

                                            }
                                        }
                                    }


                                }
                                // For example, two Online personal hosts, one In Session personal
                                // host and one group host with code "1" give 2 + 2 = 4.
                                App.CurrentHostCount = HostsOnline + hostsOffline;
                            }
                        }
                    }
                }
            }
            catch (Exception excp)
            {

            }
        }

        /// <summary>
        /// Shows a window modally on top of ownerWindow. It centres the window on the owner, or on
        /// the screen when the owner is null, fixes its size, hides it from the taskbar and copies
        /// the owner's margin. The owner is dimmed while the dialog is open.
        /// </summary>
        private bool ShowDialogEx(Window windowTobeShown, Window ownerWindow)
        {

            windowTobeShown.Owner = ownerWindow;
            if (ownerWindow != null)
            {
                windowTobeShown.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                windowTobeShown.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            windowTobeShown.ResizeMode = ResizeMode.NoResize;
            if (ownerWindow != null)
                windowTobeShown.Margin = ownerWindow.Margin;
            windowTobeShown.ShowInTaskbar = false;
            if (ownerWindow != null)
                ownerWindow.Opacity = 0.3;
            // ShowDialog blocks until the window closes, so the owner's opacity is restored only
            // after the dialog is dismissed.
            bool result = windowTobeShown.ShowDialog().Value;
            if (ownerWindow != null)
                ownerWindow.Opacity = 1;
            return result;
        }


        /// <summary>
        /// Opens the unattended-access setup panel when the account may use it, and otherwise shows
        /// the upgrade dialog.
        /// </summary>
        private void ConfigureUnAttendedAccess_Click(object sender, RoutedEventArgs e)
        {

            string strAccountStatus = string.Empty;
            strAccountStatus = ini.Read("AccountStatus", "General Settings");
            string strDays = string.Empty;
            // The stored user name is passed as the second argument of Read, so the trial-days
            // value is looked up per user.
            strDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                  
            // Any status other than exactly "S", including an empty one, passes. "S" goes straight
            // to the upgrade dialog in the outer else.
            if (strAccountStatus != "S" || string.IsNullOrEmpty(strAccountStatus))
            {
                // A days value of exactly "0" means no trial days are left and leads to the
                // upgrade dialog. An empty or any other value proceeds.
                if (strDays != "0")//1168 unable to stream if trial expired
                {


                    // Pending rename and selection lists are cleared so nothing picked in another
                    // panel carries into the setup view.
                    TobeRenamedList.Clear();
                    SelectedNodes.Clear();

                    // Non-super-admins go through enableUnattendedAccess, which chooses the
                    // personal or enterprise panel by App.IsUser. Super admins get the enterprise
                    // panel directly, with every other grid hidden here.
                    if (!App.IsSuperAdmin)
                    {
                        ComputerRemovedMessage.Visibility = System.Windows.Visibility.Hidden;
                        CRAErrorText.Text = "";
                        CRAErrorText2.Text = "";
                        UpgradeAccountBtn.Visibility = System.Windows.Visibility.Hidden;
                        KeyDescription.Visibility = System.Windows.Visibility.Hidden;
                        this.enableUnattendedAccess();
                    }
                    else
                    {
                        CRAErrorText.Text = "";
                        CRAErrorText2.Text = "";
                        EntConfigErrorMessage.Text = "";
                        EntConfigErrorMessage.Visibility = Visibility.Hidden;
                        EnterPriseConfigureRemoteAccess.Visibility = Visibility.Visible;
                        ComputerRemovedMessage.Visibility = System.Windows.Visibility.Hidden;
                        UpgradeAccountBtn.Visibility = System.Windows.Visibility.Hidden;
                        KeyDescription.Visibility = System.Windows.Visibility.Hidden;
                        AccessRemoteComputerGrid.Visibility = System.Windows.Visibility.Hidden;
                        PreferenceGrid.Visibility = System.Windows.Visibility.Hidden;
                        FeedbackGrid.Visibility = System.Windows.Visibility.Hidden;
                        ConfigureNowGrid.Visibility = System.Windows.Visibility.Hidden;
                        ConfigureRemoteAccess.Visibility = System.Windows.Visibility.Hidden;
                        ProvideInstantAccessGrid.Visibility = System.Windows.Visibility.Hidden;
                        LoggedInGrid.Visibility = System.Windows.Visibility.Hidden;
                        LoginGrid.Visibility = System.Windows.Visibility.Hidden;
                        SSOLoginGrid.Visibility = System.Windows.Visibility.Hidden;
                        SignUpNowGrid.Visibility = Visibility.Hidden;
                        ConfigureNowGrid.Visibility = Visibility.Hidden;

                        // The banner update may be queued on the dispatcher, so the Collapsed
                        // check just below sees the grid state from before any queued changes run.
                        this.ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid4");
                       // Hidden and Collapsed are different values, so grids that were only set to
                       // Hidden above do not meet this check.
                       if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                        {
                            HostListView.Margin = new Thickness(0, 0, 0, 0);
                            
                        }

                        string regCompID = ini.Read("Username", "DesktopIconClick");
                        string strRegHostName = "";
                        // A blank or whitespace-only saved description falls back to the machine
                        // name; enableUnattendedAccess uses the same rule.
                        strRegHostName = ini.Read("Host Description", "RegSettings");
                        if (string.IsNullOrEmpty(strRegHostName.Trim()))
                        {
                            strRegHostName = System.Environment.MachineName;
                        }
                        EnterPrisehostHostDesc.Text = strRegHostName;
                        UpdateGroupComboBox();
                    }
                }
                else
                {
                    // Skips opening another dialog when the flag says a popup is already open.
                    if (!this.bPopupOpned)
                    {
                        Window upgradeBoxInstance = new UpgradeBox(this);
                        upgradeBoxInstance.Owner = this;
                        upgradeBoxInstance.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The main window is dimmed while the modal box is up. ShowDialog blocks,
                        // so the opacity is restored only after the box closes.
                        this.Opacity = 0.3;
                        upgradeBoxInstance.ShowDialog();
                        upgradeBoxInstance.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
            }
            else
            {
                // A suspended status ("S") takes the same upgrade-dialog path as an expired trial.
                if (!this.bPopupOpned)
                {
                    Window upgradeBoxInstance = new UpgradeBox(this);
                    upgradeBoxInstance.Owner = this;
                    upgradeBoxInstance.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.3;
                    upgradeBoxInstance.ShowDialog();
                    upgradeBoxInstance.Opacity = 1;
                    this.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Picks which banner is shown: trial days left, trial expired, or account suspended. The
        /// choice depends on the trial days, the account status, and the per-user "ecomflag"
        /// setting. Exceptions are logged rather than rethrown.
        /// </summary>
        private void ShowFreeTrialWithoutConfigureGrid()
        {
            try
            {
                string strDays = string.Empty;
                strDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                string strCountStatus = ini.Read("AccountStatus", "General Settings");
                // With days "12" and status "A", this branch shows "12 Days" in both labels. With
                // days "0" it shows the upgrade grid instead. An empty days value or status "S"
                // goes to the else branch.
                if ((!string.IsNullOrEmpty(strDays)) && (strCountStatus != "S"))
                {
                    if (strDays == "0")
                    {
                        UpgradeGrid.Visibility = Visibility.Visible;
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        IniFile ini1 = new IniFile("RPCSettings.ini");
                        // The plan type is read through a separate IniFile over RPCSettings.ini.
                        // Only a "paid user" plan whose lowercased status is "s" gets the
                        // reactivate wording.
                        string planType = ini1.Read("PlanType", "General Settings");
                        if ((planType.ToLower() == "paid user") && (strCountStatus.ToLower() == "s"))
                        {
                            UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                            Upgrade.Content = "Reactivate";
                        }
                        RPCSuiteLog.WriteLogFile("FreeTrailDays left so showing Upgrade banner");
                    }
                    else
                    {
                        DaysText.Text = strDays + " Days";
                        DaysText1.Text = strDays + " Days";
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Visible;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        UpgradeGrid.Visibility = Visibility.Collapsed;
                        RPCSuiteLog.WriteLogFile("FreeTrailDays left +[" + strDays + "] showing FreeTrail banner without configure grid.");
                    }
                }
                else
                {
                    // Like the days value, the ecomflag setting is looked up using the stored user
                    // name as the second argument.
                    string strEcomflag = ini.Read("ecomflag", ini.Read("Username", "DesktopIconClick"));
                    if ((strEcomflag == "Y") && (strCountStatus == "S"))
                    {
                        // BeginInvoke queues the delegate on the UI dispatcher and returns at
                        // once. Casting to MethodInvoker gives the anonymous method a concrete
                        // delegate type that BeginInvoke accepts. Exceptions thrown inside it
                        // surface later on the dispatcher, outside this method's catch.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                        {
                            UpgradeGrid.Visibility = Visibility.Visible;
                            IniFile ini1 = new IniFile("RPCSettings.ini");
                            string planType = ini1.Read("PlanType", "General Settings");
                            string accstatus = ini1.Read("AccountStatus", "General Settings");
                            if ((planType.ToLower() == "paid user") && (accstatus.ToLower() == "s"))
                            {
                                UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                                Upgrade.Content = "Reactivate";
                            }
                            if ((strEcomflag == "Y") && (strCountStatus == "S"))
                            {
                                UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
                                Upgrade.Content = "Reactivate";
                            }
                            else if ((strEcomflag == "FT") || (strEcomflag == "S") || (string.IsNullOrEmpty(strEcomflag)) || (strEcomflag == "N"))
                            {
                                if (strCountStatus == "S")
                                {
                                    if ((strEcomflag == "S") && (strCountStatus == "S"))
                                    {
                                        UpgradeMsg.Text = "Your account has been suspended. In order to reactivate your account contact your admin.";
                                        Upgrade.Visibility = System.Windows.Visibility.Hidden;                                           
                                    }
                                    else
                                    {
                                        UpgradeMsg.Text = "Your account has been suspended. In order to reactivate and continue using the services, upgrade now.";
                                        Upgrade.Visibility = System.Windows.Visibility.Visible;
                                        Upgrade.Content = "Upgrade Now";
                                    }
                                }
                            }
                            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            FreeTrialGrid.Visibility = Visibility.Collapsed;
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            RPCSuiteLog.WriteLogFile("Account cancelled/suspended, so showing upgrade banner");                            
                        });
                    }
                    else if ((strEcomflag == "FT") || (strEcomflag == "S") || (string.IsNullOrEmpty(strEcomflag)) || (strEcomflag == "N"))
                    {
                        if ((strCountStatus == "S"))
                        {
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                            {
                                UpgradeGrid.Visibility = Visibility.Visible;
                                IniFile ini1 = new IniFile("RPCSettings.ini");
                                string planType = ini1.Read("PlanType", "General Settings");
                                string accstatus = ini1.Read("AccountStatus", "General Settings");
                                // Flag "S" means the user must contact an admin, so the upgrade
                                // button is hidden. Any other listed flag shows an "Upgrade Now"
                                // button.
                                if ((strEcomflag == "S") && (strCountStatus == "S"))
                                {
                                    UpgradeMsg.Text = "Your account has been suspended. In order to reactivate your account contact your admin.";
                                    Upgrade.Visibility = System.Windows.Visibility.Hidden;
                                }
                                else
                                {
                                    UpgradeMsg.Text = "Your account has been suspended. In order to reactivate and continue using the services, upgrade now.";
                                    Upgrade.Visibility = System.Windows.Visibility.Visible;
                                    Upgrade.Content = "Upgrade Now";
                                }
                                // The trial and configure grids are collapsed in the same queued
                                // step, so they change only after the callers' synchronous code
                                // has finished.
                                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                FreeTrialGrid.Visibility = Visibility.Collapsed;
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                RPCSuiteLog.WriteLogFile("Free Account cancelled/suspended, so showing upgrade banner");                         
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged and the banners are left in whatever state was
                // reached.
                RPCSuiteLog.WriteLogFile("Exception @ ShowFreeTrialWithoutConfigureGrid [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Starts an instant remote-control or file-transfer session to the key typed in
        /// HostKeyForInstant, behind the same status and trial-days gate as the setup button.
        /// </summary>
        private void instantConnect_Click(object sender, RoutedEventArgs e)
        {
            string strAccountStatus = string.Empty;
            strAccountStatus = ini.Read("AccountStatus", "General Settings");
            string strDays = string.Empty;
            strDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            if (strAccountStatus != "S" || string.IsNullOrEmpty(strAccountStatus))
            {
                if (strDays != "0")//1168 Issue in Instant connect after trialexpiry
                {
                    // Checks every character with Char.IsWhiteSpace, so tabs and line breaks are
                    // rejected as well as spaces. For example, "ab c" shows the error and stops.
                    if (HostKeyForInstant.Password.Any(Char.IsWhiteSpace))
                    {
                        ErrorText.Visibility = System.Windows.Visibility.Visible;
                        ErrorText.Text = "Key cannot contain spaces";
                        return;
                    }
                    ErrorText.Text = "Remote computer is Offline";
                    ErrorText.Visibility = System.Windows.Visibility.Hidden;
                    // When the VPN setting is exactly "1", no session is started and only the
                    // cursor is reset below.
                    if (ini.Read("VPN", "General Settings") != "1")
                    {
                        SessionBtn.Visibility = Visibility.Hidden;
                        ConnectingMsg.Content = "Connecting ...";
                        StartConnectStack.Visibility = Visibility.Visible;
                        // Each changed control is refreshed before the Instant* call, which runs
                        // on this same thread.
                        RefreshControl(StartConnectStack);
                        RefreshControl(ConnectingMsg);
                        RefreshControl(SessionBtn);
                        if (RadioRemoteControl.IsChecked == true)
                        {
                            // Mouse.OverrideCursor applies to the whole application. It stays as
                            // the wait cursor until the call returns and the line after this block
                            // restores the arrow.
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                            InstantRemoteControl();
                        }
                        else if (RadioFileTransfer.IsChecked == true)
                        {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                            InstantFileTransfer();
                        }
                        SessionIDIntellisense.Visibility = Visibility.Hidden;
                    }

                    // Restores the arrow whether a session call ran, neither radio was checked, or
                    // VPN mode skipped the connect step.
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    // The cursor is reset before the modal box opens, so the dialog does not show
                    // a stale wait cursor.
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    if (!this.bPopupOpned)
                    {
                        Window upgradeBoxInstance = new UpgradeBox(this);
                        upgradeBoxInstance.Owner = this;
                        upgradeBoxInstance.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                        upgradeBoxInstance.ShowDialog();
                        upgradeBoxInstance.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
            }
            else
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                if (!this.bPopupOpned)
                {
                    Window upgradeBoxInstance = new UpgradeBox(this);
                    upgradeBoxInstance.Owner = this;
                    upgradeBoxInstance.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.3;
                    upgradeBoxInstance.ShowDialog();
                    upgradeBoxInstance.Opacity = 1;
                    this.Opacity = 1;
                }
            }
        }
        /// <summary>
        /// Switches the main area to the unattended-access panel: the personal panel for
        /// App.IsUser, or the enterprise panel otherwise. It then refreshes the banner, fills in
        /// the host description, clears the key boxes and moves focus to the first empty field.
        /// </summary>
        private void enableUnattendedAccess()
        {
            EntConfigErrorMessage.Text = "";
            EntConfigErrorMessage.Visibility = Visibility.Hidden;
            // Only the exact stored text "true" counts as logged in; any other value shows the
            // login label.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                LoggedInLabel.Visibility = Visibility.Hidden;
                LoginLabel.Visibility = Visibility.Visible;
            }

            AccessRemoteComputerGrid.Visibility = System.Windows.Visibility.Hidden;
            PreferenceGrid.Visibility = System.Windows.Visibility.Hidden;
            FeedbackGrid.Visibility = System.Windows.Visibility.Hidden;
            ConfigureNowGrid.Visibility = Visibility.Hidden;
            if (App.IsUser)
            {
                ConfigureRemoteAccess.Visibility = System.Windows.Visibility.Visible;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Hidden;
            }
            else
            {
                ConfigureRemoteAccess.Visibility = System.Windows.Visibility.Hidden;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Visible;
            }
            ProvideInstantAccessGrid.Visibility = System.Windows.Visibility.Hidden;
            LoggedInGrid.Visibility = System.Windows.Visibility.Hidden;
            LoginGrid.Visibility = System.Windows.Visibility.Hidden;
            SSOLoginGrid.Visibility = System.Windows.Visibility.Hidden;
            SignUpNowGrid.Visibility = Visibility.Hidden;
            ConfigureNowGrid.Visibility = Visibility.Hidden;

            // Any queued banner updates run after this method returns, so the margin checks below
            // see the grids as they stand now.
            this.ShowFreeTrialWithoutConfigureGrid();

            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid5");
            // The margin is cleared on whichever host list is shown, chosen by ListGrid's
            // visibility.
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
            {
                if (ListGrid.Visibility == Visibility.Visible)
                {
                    HostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            string savedPassword = "";
            string regHostName = "";
            regHostName = ini.Read("Host Description", "RegSettings");
            // A blank or whitespace-only saved description falls back to the machine name.
            if (string.IsNullOrEmpty(regHostName.Trim()))
            {
                regHostName = System.Environment.MachineName;
            }
            if (App.IsUser)
            {
                hostHostDesc.Text = regHostName;
                hostHostDesc.Focus();

            }
            else
            {
                EnterPrisehostHostDesc.Text = regHostName;
                EnterPrisehostHostDesc.Focus();
            }
            // savedPassword is empty, so both key boxes are cleared each time the panel opens.
            hostHostKeyConfirm.Password = hostHostKey.Password = savedPassword;
            
            // Each Focus call moves focus, so only the last call and the chain below decide where
            // focus ends.
            hostHostKey.Focus();
            hostHostKeyConfirm.Focus();
            enableRemoteAccess.Focus();

            // Focus goes to the first empty field in order: description, key, confirmation, then
            // the enable button. Because both key boxes were just emptied, a non-blank
            // hostHostDesc leads to hostHostKey.
            if (string.IsNullOrEmpty(hostHostDesc.Text.Trim()))
            {
                if(App.IsUser)
                    hostHostDesc.Focus();
                else
                    EnterPrisehostHostDesc.Focus();
            }
            else if (string.IsNullOrEmpty(hostHostKey.Password.Trim()))
            {
                hostHostKey.Focus();
            }
            else if (string.IsNullOrEmpty(hostHostKeyConfirm.Password.Trim()))
            {
                hostHostKeyConfirm.Focus();
            }
            else
            {
                enableRemoteAccess.Focus();
            }
            // SignUpNowGrid was set to Hidden above and nothing in this method collapses it.
            // Unless something else collapses it, the else branch runs and gives the group list a
            // bottom margin of 34.
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
            {
                if (ListGrid.Visibility == Visibility.Visible)
                {
                    HostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            else
            {
                GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
            }
        }
    }
}
