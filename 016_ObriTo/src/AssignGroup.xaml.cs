/*
 * A window for moving one or more hosts into a different group, chosen from a searchable list of
 * group names. The constructor removes duplicate hosts, drops the hosts' shared current group from
 * the choices and builds the summary label and tooltip. It also starts a five-second connectivity
 * poll that enables or disables the OK button. Selection and OK both check that at least one host
 * would really change group. A confirmed move is sent as a form POST, and the JSON reply, or the
 * error body, is shown in ResultDes. That text is what lets AssignOK_Click decide whether to close
 * with DialogResult true. A confirmed move also fires an email alert on a background thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Input;
using System.Windows;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using ObriTo.Common;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for AssignGroup.xaml
    /// </summary>
    public partial class AssignGroup : Window
    {
        #region Public Properties

        /// <summary>
        /// Group names bound to the list view, built in the constructor with "Default" first and
        /// the rest alphabetical; searching filters a copy, and a BAD_REQUEST reply for a deleted
        /// group removes the name from this list.
        /// </summary>
        public List<string> Groups { get; set; }

        /// <summary>
        /// Name of the group currently picked in the list, or null or empty when nothing is picked;
        /// the connectivity poll reads it to decide whether the OK button may be re-enabled.
        /// </summary>
        public string SelectedGroup;

        /// <summary>
        /// Short label for the hosts being moved, produced by GetDisplayCount, such as a single
        /// name or "first + N more.".
        /// </summary>
        public string HostDisplayCount { get; set; }

        /// <summary>
        /// Hosts to move, without nulls and with at most one entry per MachineID, filled only by
        /// the constructor.
        /// </summary>
        public List<GroupListDataModel> HostLists { get; set; } = new List<GroupListDataModel>();
        /// <summary>
        /// Candidate groups with their ids; it is the caller's list itself, so the "Default" entry
        /// added and the removals done in the constructor also change the list the caller passed
        /// in.
        /// </summary>
        public List<GroupNameID> _groupsWithIds { get; set; } = new List<GroupNameID>();

        #endregion

        #region Private Properties

        /// <summary>
        /// Settings file read by MoveComputerToGroup for the user name and the two token values
        /// sent with the move request.
        /// </summary>
        IniFile ini;
        /// <summary>
        /// Five-second poll that drives IsConnectedtoInternet; it is set to null once the window is
        /// no longer visible.
        /// </summary>
        DispatcherTimer Timer;
       
        /// <summary>
        /// Last result of the connectivity poll; starts true so the window is usable before the
        /// first tick, five seconds after opening.
        /// </summary>
        bool _internetAvailable { get; set; } = true;

        /// <summary>
        /// Shown when every host with a known group is already in the picked group.
        /// </summary>
        private const string _sameGroupMoveMessgage = "Cannot move to same group.";

        #endregion

        /// <summary>
        /// The order of steps matters: HostLists must be filled before the label and tooltip are
        /// built, and RemoveCurrentGroup must run before Groups is taken from _groupsWithIds. Any
        /// exception is logged, and the steps after the failing one are skipped.
        /// </summary>
        public AssignGroup(List<GroupNameID> _groups, List<GroupListDataModel> _hosts)
        {
            InitializeComponent();
            SourceInitialized += WindowIconHelper.RemoveIcon;
            try
            {
                _groupsWithIds = _groups;
                // Added before RemoveCurrentGroup runs, so if every host's group_info is "-1" the
                // Default entry is removed again and is not offered.
                _groupsWithIds.Add(new GroupNameID() { team_id = "-1", team_name = "Default" });

                foreach (var item in _hosts)
                {
                    if (item != null)
                    {
                        if (HostLists != null)
                        {
                            // Deduplicates by MachineID so that a host selected twice is moved,
                            // counted and named only once; for hosts A, B, A the list holds A, B
                            // and MoveComputersString becomes "A,B," with a trailing comma.
                            if (!HostLists.Any(x => x.MachineID == item.MachineID))
                            {
                                HostLists.Add(item);
                                MoveComputersString = MoveComputersString + item.MachineName + ",";
                            }
                        }
                    }
                }
                //Remove Current Group From List..
                RemoveCurrentGroup(_hosts);

                HostDisplayCount = GetDisplayCount(HostLists);

                // Sorting by the bool key in descending order puts true, the "Default" name,
                // first, and ThenBy orders the rest; names b, Default, a become Default, a, b.
                Groups = _groupsWithIds.Select(x => x.team_name).ToList().OrderByDescending(x => x == "Default").ThenBy(x => x).ToList();
                ini = new IniFile("RPCSettings.ini");
                SelectedGroup = String.Empty;

                ShowToolTip();

                // Preselecting the first group raises SelectionChanged, which runs the same-group
                // and network checks before the user clicks anything.
                if (Groups.FirstOrDefault() != null)
                {
                    GroupNamesListView.SelectedItem = Groups.FirstOrDefault();
                    GroupNamesListView.SelectedValue = Groups.FirstOrDefault();
                    GroupNamesListView.Focus();
                }
                Timer = new DispatcherTimer();
                Timer.Interval = TimeSpan.FromSeconds(5);
                // The poll keeps the OK button in step with network state until the window is
                // hidden.
                Timer.Tick += IsConnectedtoInternet;
                Timer.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error in assign group launch window ,Error " + ex?.Message);
            }

        }

        /// <summary>
        /// Returns at once: the request runs on a new single-threaded-apartment thread, so the move
        /// dialog never waits for the email, and failures inside the request are only logged by
        /// that worker.
        /// </summary>
        public void SendMoveEmailAlert(string machineName, string strDestGroup)
        {
            if (String.IsNullOrEmpty(machineName))
                return;

            try
            {
                System.Threading.Thread _worker = new System.Threading.Thread(() =>
                {
                    SendMoveEmailAlertRequest(machineName, strDestGroup);
                });
                // The apartment state must be set before Start; setting it on a running thread
                // throws.
                _worker.SetApartmentState(System.Threading.ApartmentState.STA);
                _worker.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error While Sending move computer email alert. Exception : " + ex?.Message);
            }


        }

        /// <summary>
        /// Runs on the worker thread and only writes to the log, never to window controls.
        /// </summary>
        private void SendMoveEmailAlertRequest(string machineName, string strDestGroup)
        {
            if (String.IsNullOrEmpty(machineName))
                return;

            var emailResult = string.Empty;
            try
            {

                var emailAlert = new EmailAlerts();
                // MoveComputer reports success through its return value and fills emailResult
                // through the ref parameter; both are needed for the success log line.
                var result = emailAlert.MoveComputer(machineName, strDestGroup, ref emailResult);

                if (result && !String.IsNullOrEmpty(emailResult))
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status for move computer ,Result : " + emailResult);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status failed for move computer ,Result : " + emailResult);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error while sending email alert for  move computer ,Error : " + ex?.Message);
            }
        }

      
        /// <summary>
        /// Drops the hosts' current group from the choices, but only when every host reports the
        /// same group_info. With mixed groups, some hosts can still move into any of them, so
        /// nothing is removed. Any exception, for example from a null entry in _hosts, is swallowed
        /// and leaves the list unchanged.
        /// </summary>
        private void RemoveCurrentGroup(List<GroupListDataModel> _hosts)
        {
            try
            {
                if (_hosts.Select(x => x.group_info).ToList().Distinct().Count() == 1)
                {
                    var _groupInfo = _hosts.Select(x => x.group_info).FirstOrDefault();
                    if (_groupInfo != null)
                    {
                        // team_id and group_info are compared as strings, so a group id held as a
                        // number still matches a team_id string with the same text.
                        var _group = _groupsWithIds.FindAll(x => x.team_id.ToString() == _groupInfo.ToString());
                        _groupsWithIds.RemoveAll(x => _group.Exists(g => g.team_id == x.team_id));
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes the single shared CurrentGroupName from a list of names; List.Remove drops only
        /// the first matching entry, and nothing is removed when hosts differ or the name is
        /// absent.
        /// </summary>
        private void UpdateGroupList(List<string> _groups, List<GroupListDataModel> _host)
        {
            try
            {
                if (_host.Select(x => x.CurrentGroupName).ToList().Distinct().Count() == 1)
                {
                    _groups.Remove(_host.Select(x => x.CurrentGroupName).FirstOrDefault());
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds the host label. For one host, a name longer than 15 characters is cut to 12 plus
        /// "...": a 16-character name shows its first 12 characters followed by "...". For several
        /// hosts, a first name longer than 10 characters is cut to 9 plus "..." and the count of
        /// the other hosts is appended, so three hosts whose first is "WORKSTATION-01" give
        /// "WORKSTATI... + 2 more.". An empty list makes FirstOrDefault return null; the exception
        /// that follows is caught and an empty string is returned.
        /// </summary>
        private string GetDisplayCount(List<GroupListDataModel> _hostList)
        {
            string _displayCount = string.Empty;
            try
            {
                if (_hostList.Count == 1)
                {
                    string _hostName = _hostList.FirstOrDefault().MachineName;
                    if (_hostName.Length > 15)
                    {
                        _displayCount = _hostName.Substring(0, 12) + "...";
                    }
                    else
                    {
                        _displayCount = _hostName;
                    }
                }
                else
                {
                    string _hostName = _hostList.FirstOrDefault().MachineName;
                    if (_hostName.Length > 10)
                    {
                        _displayCount = _hostName.Substring(0, 9) + "...";

                        // Skip(1).Count() is the host count minus one, the hosts not named in the
                        // label.
                        int _countOfRemainingMachines = _hostList.Skip(1).Count();

                        _displayCount = string.Format("{0} + {1} more.", _displayCount, _countOfRemainingMachines);
                    }
                    else
                    {
                        _displayCount = _hostName;

                        int _countOfRemainingMachines = _hostList.Skip(1).Count();

                        _displayCount = string.Format("{0} + {1} more.", _displayCount, _countOfRemainingMachines);
                    }

                }
            }
            catch (Exception)
            {

            }

            return _displayCount;
        }

        /// <summary>
        /// Comma-terminated names of every deduplicated host, built in the constructor and passed
        /// as a whole to the email alert after a confirmed move, including hosts already in the
        /// target group.
        /// </summary>
        public string MoveComputersString = string.Empty;

        /// <summary>
        /// Filters Groups by a case-insensitive substring match and rebinds the list. An empty box
        /// restores the full list. Any result message is cleared on each keystroke, so a stale
        /// same-group or network message is removed when the list changes.
        /// </summary>
        private void SearchGroupBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string _SearchText = SearchGroupBox.Text.ToLower();

            if (_SearchText == String.Empty)
            {
                SearchCloseImage.Visibility = Visibility.Hidden;
            }

            if (ResultDes.Visibility == Visibility.Visible)
            {
                ResultDes.Text = String.Empty;
                ResultDes.Visibility = Visibility.Hidden;
            }

            if (!String.IsNullOrEmpty(_SearchText))
            {
                SearchCloseImage.Visibility = Visibility.Visible;

                // Filtering builds a new list, so Groups itself keeps every name for the next
                // search.
                var _groups = Groups.Where(x => x.ToLower().Contains(_SearchText.ToLower())).ToList();
                if (_groups.Count > 0)
                {
                    GroupNamesListView.ItemsSource = _groups;

                    if (NoResult.Visibility == Visibility.Visible)
                    {
                        NoResult.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    // With no match, the items source is cleared, which drops the selection;
                    // SelectionChanged then sees a null SelectedGroup and disables OK.
                    GroupNamesListView.ItemsSource = null;
                    NoResult.Visibility = Visibility.Visible;
                }
            }
            else
            {
                GroupNamesListView.ItemsSource = Groups;
                if (NoResult.Visibility == Visibility.Visible)
                {
                    NoResult.Visibility = Visibility.Hidden;
                }
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Re-evaluates the OK button on every selection change. Offline, or with nothing selected,
        /// it is disabled. When no host would change group, only the red message is shown and the
        /// button's state is left as it was; AssignOK_Click repeats the same check before sending
        /// anything.
        /// </summary>
        private void GroupNamesListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectedGroup = GroupNamesListView.SelectedItem as string;

            if (!_internetAvailable)
            {
                ResultDes.Text = "No network. Please check your connection.";
                ResultDes.Visibility = Visibility.Visible;
                AssignOK.Style = (Style)(this.Resources["AddButtonDisableStyle"]);
                AssignOK.IsEnabled = false;
                e.Handled = true;
                return;
            }
            ResultDes.Text = string.Empty;

            if (string.IsNullOrEmpty(SelectedGroup))
            {
                AssignOK.Style = (Style)(this.Resources["AddButtonDisableStyle"]);
                AssignOK.IsEnabled = false;
                return;
            }
            else
            {
                // canMove becomes true if any host with a non-empty CurrentGroupName is in a group
                // other than the selected one; hosts with no group name do not count either way.
                bool canMove = false;

                try
                {
                    HostLists.ToList().ForEach(x =>
                    {
                        if (x != null)
                        {
                            if (!string.IsNullOrEmpty(x.CurrentGroupName))
                            {
                                if (x.CurrentGroupName != SelectedGroup)
                                {
                                    canMove = true;
                                }
                            }
                        }

                    });
                }
                catch (Exception)
                {

                }

                if (!canMove)
                {
                    ResultDes.Foreground = System.Windows.Media.Brushes.Red;
                    ResultDes.Text = _sameGroupMoveMessgage;
                    ResultDes.Visibility = Visibility.Visible;
                    e.Handled = true;
                    return;
                }
            }

            AssignOK.IsEnabled = true;
            AssignOK.Style = (Style)(this.Resources["AddButtonStyle"]);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs the same network and same-group checks as selection, then sends the move. The
        /// window closes only when PostRequest has put the confirmed-move text into ResultDes. On
        /// any other reply the window stays open with the error shown, and the cursor is put back
        /// to Hand.
        /// </summary>
        private void AssignOK_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if (!_internetAvailable)
            {
                ResultDes.Text = "No network. Please check your connection.";
                ResultDes.Visibility = Visibility.Visible;
                e.Handled = true;
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }

            if (!String.IsNullOrEmpty(SelectedGroup))
            {
                bool canMove = false;

                try
                {
                    HostLists.ToList().ForEach(x =>
                    {
                        if (x != null)
                        {
                            if (!string.IsNullOrEmpty(x.CurrentGroupName))
                            {
                                if (x.CurrentGroupName != SelectedGroup)
                                {
                                    canMove = true;
                                }
                            }
                        }

                    });
                }
                catch (Exception)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }

                if (!canMove)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                    ResultDes.Foreground = System.Windows.Media.Brushes.Red;
                    ResultDes.Text = _sameGroupMoveMessgage;
                    ResultDes.Visibility = Visibility.Visible;
                    e.Handled = true;
                    return;
                }

                // Only hosts not already in the selected group are sent; hosts with a null or
                // empty group name pass this filter even though they do not count toward canMove.
                MoveComputerToGroup(SelectedGroup,
                HostLists.Where(x => x != null && x.CurrentGroupName != SelectedGroup).Select(y => y.MachineID).ToList());

                // Success is read from the display text that PostRequest writes after rewriting
                // the server's success message, so the two strings must stay identical.
                if (ResultDes.Text?.ToString() == "Computers have been moved")
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                    this.DialogResult = true;
                    this.Close();
                }
            }
            else
            {
                ResultDes.Foreground = System.Windows.Media.Brushes.Red;
                ResultDes.Text = "Please select a group";
                ResultDes.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = Cursors.Hand;
            }
            Mouse.OverrideCursor = Cursors.Hand;
        }

        /// <summary>
        /// Joins the distinct machine ids into one comma-separated value, adds the tokens read from
        /// the settings file, and posts the move. The boolean result of PostRequest is not used;
        /// the outcome reaches the caller only through ResultDes.
        /// </summary>
        private void MoveComputerToGroup(String groupName, List<String> machineIDs)
        {
            String params_url = "https://web1.portal.example/app/api/v1/computer/move";

            // The stored user name is then used as a key to look up the proxy_topic value in the
            // next read.
            String username = ini.Read("Username", "DesktopIconClick");

            String _proxy_topic = ini.Read(username, "AT");
            String _admin_proxy_topic = ini.Read("ViewerAT", "AT");

            var _machineIdBuilder = new System.Text.StringBuilder();

            // Distinct removes duplicate ids, and the trailing comma is trimmed below, so ids 7,
            // 9, 7 are sent as "7,9".
            foreach (var _item in machineIDs.Distinct())
            {
                _machineIdBuilder.Append(_item);
                _machineIdBuilder.Append(",");
            }

            if (_machineIdBuilder.Length > 0)
            {
                _machineIdBuilder.Remove(_machineIdBuilder.Length - 1, 1);
            }

            var data = new Dictionary<string, string>
            {
                {"token", _admin_proxy_topic},
                {"proxy_topic", _proxy_topic},
                {"group_name", groupName},
                {"mch", _machineIdBuilder.ToString()}
            };
            PostRequest(params_url, data, groupName);

            // Clears only the list passed in, which AssignOK_Click builds fresh with ToList, so
            // HostLists is not affected.
            machineIDs.Clear();
        }

        /// <summary>
        /// Posts the parameters as a URL-encoded form with a 12-second timeout and interprets the
        /// JSON reply. A status of OK carries a "message" field that is itself a JSON string and is
        /// parsed again. An HTTP error is read from the WebException's response body, and its
        /// status selects the text shown in ResultDes. Returns false only for error statuses read
        /// from that body; parse failures, non-OK replies without an exception, and exceptions with
        /// no readable body leave it true.
        /// </summary>
        private bool PostRequest(String url, Dictionary<string, string> postParameters, String Groupname = "")
        {
            int timeOut = 12000;
            var responseContent = String.Empty;
            bool success = true;

            ServerCommunicator _serverCommunicator = new ServerCommunicator();

            string postData = "";

            // Each key and value is URL-encoded and joined with "&": token=a and mch=7,9 become
            // "token=a&mch=7%2c9&" before the trailing separator is trimmed.
            foreach (string key in postParameters.Keys)
            {
                postData += HttpUtility.UrlEncode(key) + "="
                      + HttpUtility.UrlEncode(postParameters[key]) + "&";
            }

            // This runs outside the try, so postParameters must have at least one entry; with
            // none, Remove(-1, 1) throws to the caller.
            postData = postData.Remove(postData.Length - 1, 1);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Timeout = timeOut;
            webRequest.Method = "POST";

            // Starts from the request's default proxy and adds the stored proxy credentials; a
            // detected local proxy then replaces the proxy settings through PopulateLocalProxy.
            var proxyObj = webRequest.Proxy;

            var UserName = String.Empty;
            var PassWord = String.Empty;

            Utilities.GetProxyCredentials(ref UserName, ref PassWord);

            RPCSuiteLog.WriteLogFile("Proxy : GetAllowedHostCout  : UserName = " + UserName);
            proxyObj.Credentials = new NetworkCredential(UserName, PassWord);

            webRequest.Proxy = proxyObj;

            if (_serverCommunicator.CheckIfThereIsLocalProxy(ref _serverCommunicator.m_proxyName, ref _serverCommunicator.m_proxyPort,
                ref _serverCommunicator.m_proxyUsername, ref _serverCommunicator.m_proxyPwd))
            {
                _serverCommunicator.PopulateLocalProxy(ref webRequest, _serverCommunicator.m_proxyName,
                    _serverCommunicator.m_proxyPort);
            }

            // ASCII is enough because URL encoding leaves only ASCII characters in the body, and
            // ContentLength must equal this byte count.
            byte[] postBytes = Encoding.ASCII.GetBytes(postData);

            // Set the content type of the data being posted
            webRequest.ContentType = "application/x-www-form-urlencoded";

            // Set the content length of the string being posted
            webRequest.ContentLength = postBytes.Length;

            try
            {
                Stream requestStream = webRequest.GetRequestStream();

                // Write the data bytes in the request stream
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();

                // GetResponse throws WebException for HTTP error statuses, so from here on only
                // successful replies are handled; error replies go to the catch below.
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                Stream receiveStream = response.GetResponseStream();

                StreamReader sr = new StreamReader(receiveStream, Encoding.Default);
                responseContent = sr.ReadToEnd();
                sr.Close();
                receiveStream.Close();
                response.Close();

                // An empty body leaves ResultDes unchanged, so the caller does not close the
                // window.
                if (!String.IsNullOrEmpty(responseContent))
                {
                    try
                    {
                        var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        var dict = serializer.DeserializeObject(responseContent) as System.Collections.ICollection;
                        object val = new object();
                        String status = string.Empty;
                        String messages = string.Empty;
                        String error = string.Empty;
                        String machine_desc = string.Empty;
                        String group_desc = string.Empty;
                        // The cast assumes the top-level JSON is an object; an array or other
                        // value fails the cast, and the empty catch below ignores the reply.
                        if (((Dictionary<string, object>)dict).TryGetValue("status", out val))
                            status = val.ToString();

                        if (status == "OK")
                        {

                            if (((Dictionary<string, object>)dict).TryGetValue("message", out val))
                                messages = val.ToString();

                            if (!String.IsNullOrEmpty(messages))
                            {
                                // The "message" value is a JSON document encoded as a string, so
                                // it goes through the serializer a second time before error,
                                // machine_desc and group_desc can be read.
                                dict = serializer.DeserializeObject(messages) as System.Collections.ICollection;

                                if (((Dictionary<string, object>)dict).TryGetValue("error", out val))
                                    error = val.ToString();

                                if (((Dictionary<string, object>)dict).TryGetValue("machine_desc", out val))
                                {
                                    machine_desc = val.ToString();
                                    // The server's success text is replaced with the exact string
                                    // AssignOK_Click tests before closing the dialog.
                                    if (machine_desc == "Computers moved successful")
                                    {
                                        machine_desc = "Computers have been moved";

                                        // Clears the shared node selection and starts the alert
                                        // only after a confirmed move; the alert runs on its own
                                        // thread, so this method does not wait for it.
                                        RemotePCSuit.SelectedNodes.Clear();

                                        RPCSuiteLog.WriteLogFile("MoveComputersString [" + MoveComputersString + "]");

                                        SendMoveEmailAlert(MoveComputersString, Groupname);
                                    }
                                }

                                if (((Dictionary<string, object>)dict).TryGetValue("group_desc", out val))
                                    group_desc = val.ToString();

                                // machine_desc is shown even when it is not the success text, or
                                // is empty when the field was missing, in which case the dialog
                                // stays open.
                                ResultDes.Text = machine_desc;
                                ResultDes.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (WebException ex)
            {
                // A WebException with no response, as with a timeout or a failed connection,
                // throws when the body is read; the outer catch only logs it, and success stays
                // true.
                try
                {
                    using (var responseStream = ex.Response.GetResponseStream())
                    {
                        using (var sr = new StreamReader(responseStream))
                        {
                            var status = string.Empty;
                            var error = String.Empty;

                            try
                            {

                                var content = sr.ReadToEnd();

                                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                                var dict = serializer.DeserializeObject(content) as System.Collections.ICollection;
                                object val = new object();
                                // error is read only when a status is present: the body is
                                // deserialized a second time as RootObject, and the first error's
                                // description is taken, or null when the errors list is empty.
                                if (((Dictionary<string, object>)dict).TryGetValue("status", out val))
                                {
                                    status = val.ToString();
                                    error = serializer.Deserialize<RemotePCSuit.RootObject>(content).errors.FirstOrDefault()?.description;
                                }
                            }
                            catch (Exception ex2)
                            {
                                RPCSuiteLog.WriteLogFile("Addgroup : Exception at WebException(Suite) " + ex2);
                            }
                            // The status string from the error body selects the message. An
                            // unreadable body leaves status empty, which falls to the default case
                            // and shows whatever error text was read.
                            switch (status)
                            {
                                case "FORBIDDEN":
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + error);
                                    responseContent = string.Empty;

                                    ResultDes.Text = error;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;

                                    success = false;
                                    break;
                                case "BAD_REQUEST":
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + error);
                                    responseContent = string.Empty;

                                    // This server error text means the target group is gone, so
                                    // the message names the group and the name is dropped from
                                    // Groups so it cannot be picked again.
                                    if (error == "Group does not exit to move computer")
                                    {
                                        error = string.Format("Group {0} has been deleted.", Groupname);

                                        // Groups is rebound to the list view as the same list
                                        // instance; a search filter that is active at that moment
                                        // is replaced by the full list.
                                        if (Groups.Contains(Groupname))
                                        {
                                            Groups.Remove(Groupname);
                                            GroupNamesListView.ItemsSource = Groups;
                                        }
                                    }

                                    ResultDes.Text = error;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;

                                    success = false;
                                    break;

                                case "UNAUTHORIZED":
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + error);
                                    responseContent = string.Empty;
                                    ResultDes.Text = error;
                                    // Both token errors are replaced with a re-login prompt; any
                                    // other unauthorized error is shown as received.
                                    if (error == "Error: No such Active Token Found")
                                    {
                                        ResultDes.Text = "Please re-login and try again.";
                                    }
                                    if (error == "Error: Valid token not found")
                                    {
                                        ResultDes.Text = "Please re-login and try again.";
                                    }
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    success = false;
                                    break;
                                case "INTERNAL_SERVER_ERROR":
                                    RPCSuiteLog.WriteLogFile("INTERNAL_SERVER_ERROR : HttpWebResponseHandler Suite : " + error);
                                    responseContent = string.Empty;
                                    ResultDes.Text = "Temporary issue, try again.";
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    success = false;
                                    break;
                                default:
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : Unknown");
                                    responseContent = string.Empty;
                                    ResultDes.Text = error;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    success = false;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    RPCSuiteLog.WriteLogFile("Exception while adding group: " + e.Data.ToString());
                }
            }
            return success;
        }

        /// <summary>
        /// These handlers set Mouse.OverrideCursor, which applies to the whole application rather
        /// than one control, so each enter is paired with a leave that restores the arrow.
        /// </summary>
        private void AssignOK_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void AssignOK_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void AssignCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void AssignCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void AssignCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Search_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.IBeam;
        }

        private void Search_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Clears the window's context menu on right-click in or around the search box.
        /// </summary>
        private void SearchGroupBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.ContextMenu = null;
            }
            catch (Exception)
            {
            }
        }

        private void BorderForSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.ContextMenu = null;
            }
            catch (Exception)
            {
            }
            if (!SearchGroupBox.IsFocused)
            {
                SearchGroupBox.Focus();
            }
        }

        private void BorderForSearch_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.ContextMenu = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DragMove lets the window be dragged by any left-click on it; it throws when the left
        /// button is not down, and that exception is ignored here.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ShowToolTip
        /// </summary>
        private void ShowToolTip()
        {
            if (HostLists.Count == 1)
            {
                this.HostCountDisplay.ToolTip = HostLists.FirstOrDefault().MachineName;
            }
            else
            {
                // Lists every non-empty host name on its own line. At least one host must have a
                // name, because the final Substring trims one character, the last newline, and
                // would throw on an empty string.
                string _toolTip = string.Empty;
                HostLists.ToList().ForEach(x =>
                {
                    if (x != null)
                    {
                        if (!string.IsNullOrEmpty(x.MachineName))
                        {
                            _toolTip += x.MachineName + "\n";
                        }
                    }
                });

                this.HostCountDisplay.ToolTip = _toolTip.Substring(0, _toolTip.Length - 1);
            }
        }

        /// <summary>
        /// Clearing the text raises TextChanged, which restores the full group list and hides this
        /// clear icon.
        /// </summary>
        private void SearchCloseImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SearchGroupBox.Text = String.Empty;
            SearchGroupBox.Tag = string.Empty;
        }

        /// <summary>
        /// Compares the window's own Cursor, not Mouse.OverrideCursor, against the wait cursor.
        /// </summary>
        private void CloseIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void CloseIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Tag holds the box's placeholder text; it is blanked while the box has focus and restored
        /// on LostFocus only when the box is still empty.
        /// </summary>
        private void SearchGroupBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SearchGroupBox.Tag = string.Empty;
        }

        private void SearchGroupBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(SearchGroupBox.Text))
            {
                SearchGroupBox.Tag = "  Search";
            }
            else
            {
                SearchGroupBox.Tag = string.Empty;
            }
        }

        #region ConnectToInternet
        /// <summary>
        /// Native query of the wininet connected state; only the boolean result is used, and the
        /// flags are ignored.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private extern static bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        /// <summary>
        /// Timer tick handler. It stops and drops the timer once the window is no longer visible,
        /// so a closed dialog stops polling. Otherwise it updates _internetAvailable and the OK
        /// button.
        /// </summary>
        private void IsConnectedtoInternet(object sender, EventArgs e)
        {
            try
            {
                // Timer is set to null after stopping, so a tick already queued returns here
                // instead of calling Stop on a null timer.
                if (!(this.IsVisible) && Timer != null)
                {
                    Timer.Stop();
                    Timer = null;
                    return;
                }

                int result;

                _internetAvailable = InternetGetConnectedState(out result, 0);


                if (!_internetAvailable)
                {
                    ResultDes.Foreground = System.Windows.Media.Brushes.Red;
                    ResultDes.Text = "No network. Please check your connection.";
                    ResultDes.Visibility = Visibility.Visible;
                    AssignOK.Style = (Style)(this.Resources["AddButtonDisableStyle"]);
                    AssignOK.IsEnabled = false;
                }
                else
                {
                    // When online, OK is re-enabled whenever a group is selected, whatever the
                    // same-group check last decided.
                    if (!string.IsNullOrEmpty(SelectedGroup))
                    {
                        AssignOK.IsEnabled = true;
                        AssignOK.Style = (Style)(this.Resources["AddButtonStyle"]);
                    }
                    // Only the no-network text is cleared, so a server or same-group message stays
                    // visible when the connection returns.
                    if (ResultDes.Text == "No network. Please check your connection.")
                    {
                        ResultDes.Text = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error in assign group window, Error :" + ex?.Message);
            }
        }
        #endregion
    }

    
}
