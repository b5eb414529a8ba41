/*
 * Shows a WPF dialog where the user types a group name, then creates a new group or renames an
 * existing one by posting a form to a remote service. The two-argument constructor switches the
 * dialog into rename mode when it gets a non-empty old name. As the user types, the text-box
 * handlers enable or disable the add button and show hints in ResultDes. KeyOk_Click checks the
 * name locally, then calls AddGroup or Renamegroup, which read tokens from RPCSettings.ini, build
 * a URL-encoded body and pass it to AddPostRequest or RenamePostRequest. Those send the request
 * synchronously on the UI thread, close the dialog on an OK reply and otherwise show the server's
 * error description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.IO;
using System.ComponentModel;
using System.Web;

using System.Windows;
using System.Windows.Media;

using System.Windows.Input;

using System.Windows.Controls;



using System.Net;

using System.Text;


using System.Threading;

using System.Web.Script.Serialization;

using System.Collections;
using System.ComponentModel.Design;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using ObriTo.Common;

namespace ObriTo
{
    public partial class CreateGroup : Window, INotifyPropertyChanged
    {
        #region --- Properties ---


       /// <summary>
       /// Win32 imports that read and write a window's style word, selected by GWL_STYLE below.
       /// </summary>
       [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;


        private const int WS_MAXIMIZEBOX = 0x10000;  //maximize button
        private const int WS_MINIMIZEBOX = 0x20000;  //minimize button

        public event PropertyChangedEventHandler PropertyChanged;

        private string _groupName;
        private RemotePCSuit rpcSuite;
        /// <summary>
        /// KeyOk_Click validates and sends this property, not EditGroupNameBox.Text directly. The
        /// setter raises PropertyChanged so bindings see each change.
        /// </summary>
        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; UpdatePropertyChanged("GroupName"); }
        }

        /// <summary>
        /// Existing group names used for the case-insensitive duplicate check in KeyOk_Click. Only
        /// the two-argument constructor assigns it.
        /// </summary>
        private List<string> Groups { get; set; }
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with no subscribers
        /// the call does nothing.
        /// </summary>
        private void UpdatePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #endregion --- Properties ---

        /// <summary>
        /// Settings file that AddGroup and Renamegroup read for the user name and the tokens they
        /// send.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// An empty value means create mode and a non-empty value means rename mode. KeyOk_Click
        /// uses it to choose between Renamegroup and AddGroup.
        /// </summary>
        string _oldGroupName = string.Empty;
        /// <summary>
        /// Create-mode constructor: it leaves Groups unassigned, focuses the text box and starts
        /// with an empty GroupName.
        /// </summary>
        public CreateGroup()
        {
           // ProcessRenderMode is process-wide, so this switches every WPF window in the process
           // to software rendering, not just this dialog.
           RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            this.InitializeComponent();
            // SourceInitialized fires once the native window handle exists, which is why the icon
            // helper is attached as a handler rather than called here.
            this.SourceInitialized += new EventHandler(WindowIconHelper.RemoveIcon);
            EditGroupNameBox.Focus();
            GroupName = string.Empty;
         }
        /// <summary>
        /// When _oldGroupName is non-empty, this retitles the dialog for renaming, moves the close
        /// icon to suit the new header, pre-fills the box and puts the caret after the last
        /// character. For example, old name "Lab" gives CaretIndex 3, so typing appends. With an
        /// empty old name the dialog stays in create mode but still gets the Groups list.
        /// </summary>
        public CreateGroup(List<string> _groups, string _oldGroupName)
        {
            Groups = _groups;
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            this.InitializeComponent();
            this.SourceInitialized += new EventHandler(WindowIconHelper.RemoveIcon);
            GroupName = _oldGroupName;
            // The parameter has the same name as the field, so "this." is needed to store it in
            // the field.
            this._oldGroupName = _oldGroupName;
            if (!string.IsNullOrEmpty(_oldGroupName))
            {
                Header.Text = "Rename Group";
                GroupTextBlock.Text = "Enter new group name";
                CloseIcon.Margin = new Thickness(230, 6, 0, 12);
                EditGroupNameBox.Text = _oldGroupName;
                EditGroupNameBox.CaretIndex = _oldGroupName.Length;
            }
            EditGroupNameBox.Focus();
        }

   
        
        /// <summary>
        /// Enables the add button only for 1 to 20 characters. For example, 5 characters enables it
        /// and hides ResultDes. An empty box disables it with no message shown. 21 characters
        /// disables it and shows a red message.
        /// </summary>
        private void GroupName_TextChanged(object sender, TextChangedEventArgs e)
        {         
                // Length counts every character, spaces included, because the text is not trimmed
                // here.
                if (EditGroupNameBox.Text.Length >= 1 && EditGroupNameBox.Text.Length <= 20)
                {
                    AddButton.IsEnabled = true;
                    ResultDes.Visibility = Visibility.Hidden;
                    AddButton.Style = (Style)this.Resources["AddButtonStyle"];
                }
                else
                {
                    AddButton.Style = (Style)this.Resources["AddButtonDisableStyle"];
                    AddButton.IsEnabled = false;
                    // An empty box is not treated as an error: the button is disabled but no
                    // message is shown.
                    if (EditGroupNameBox.Text.Length == 0)
                    {
                        ResultDes.Visibility = Visibility.Hidden;
                        ResultDes.Text = string.Empty;
                        return;
                    }
                    else
                    {
                        ResultDes.Visibility = Visibility.Visible;
                        ResultDes.Foreground = Brushes.Red;
                        ResultDes.Text = "Please enter a valid group name";
                    }
                }            
        }

        /// <summary>
        /// Checks run in this order: blank or whitespace, reserved names, more than 20 characters,
        /// then a duplicate in Groups. Only a name that passes all four is sent. The wait cursor
        /// stays up during the synchronous network call, and every early return restores the hand
        /// cursor itself.
        /// </summary>
        private void KeyOk_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            ResultDes.Visibility = Visibility.Hidden;
            // IsNullOrWhiteSpace also covers null and empty, so a name such as "   " is rejected
            // here.
            if (string.IsNullOrEmpty(GroupName) || string.IsNullOrWhiteSpace(GroupName))
            {
                ResultDes.Text = "Group name cannot be blank";                
                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                ResultDes.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
            else if (GroupName.ToLower() == "default" || GroupName.ToLower() == "recently accessed")
            {
                ResultDes.Text = "Unable to create group with same name as system generated groups. Try a different name.";
                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                ResultDes.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
            else if (GroupName.Length > 20)
            {
                ResultDes.Text = "Group name cannot be more than 20 charcters";
                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                ResultDes.Visibility = Visibility.Visible;               
            }
            else
            {
                // Only GroupName is trimmed before comparing; list entries are only lower-cased.
                // For example, "Lab " matches an existing "lab" and is refused.
                if (Groups.Any(x => x.ToLower().Equals(GroupName.Trim().ToLower())))
                {
                    ResultDes.Text = "Group already exists";
                    ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                    ResultDes.Visibility = Visibility.Visible;
                    Mouse.OverrideCursor = Cursors.Hand;
                    return;
                }
                else
                {
                    // The name is sent as typed, without the trim used in the duplicate check
                    // above.
                    if (!string.IsNullOrEmpty(_oldGroupName))                    
                        Renamegroup(_oldGroupName, GroupName);
                    else
                        AddGroup(GroupName);
                }
            }
            // Reached after the request completes or after the length error, even when the request
            // has already closed the dialog.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        /// <summary>
        /// Setting DialogResult to false tells the caller nothing was created or renamed.
        /// </summary>
        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Runs before typed text enters the box; setting e.Handled to true keeps the text out. The
        /// regex is not anchored, so IsMatch is true when e.Text contains at least one ASCII letter
        /// or digit. A single space or "-" is therefore blocked, while a composed string such as
        /// "a-" would pass.
        /// </summary>
        private void GroupName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[a-zA-Z0-9]+");
            if (regex.IsMatch(e.Text))
            {       
                AddButton.IsEnabled = true;
                ResultDes.Visibility = Visibility.Hidden;
                ResultDes.Text = string.Empty;
            }
            else
            {
                e.Handled = true;
                AddButton.IsEnabled = true;

                // The character-set message is shown only below 20 characters; at 20 or more, the
                // length message set further down replaces it.
                if (EditGroupNameBox.Text.Length < 20)
                {
                    ResultDes.Visibility = Visibility.Visible;
                    ResultDes.Foreground = Brushes.Red;
                    ResultDes.Text = "Group name can only contain 'a-z', 'A-Z', and '0-9'";
                }
            }
            // Text.Length is the length before this input is inserted, so the message appears as
            // the 21st character is typed. This check only sets the message and does not set
            // e.Handled.
            if (EditGroupNameBox.Text.Length >= 20)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Foreground = Brushes.Red;
                ResultDes.Text = "Group name cannot contain more than 20 characters";
            }
        }
     
        /// <summary>
        /// Switches to the hand cursor only while the button is enabled and the window cursor is
        /// not the wait cursor. AddButton_MouseLeave mirrors this with the arrow cursor.
        /// </summary>
        private void AddButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((this.Cursor != Cursors.Wait) && AddButton.IsEnabled)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void AddButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((this.Cursor != Cursors.Wait) && AddButton.IsEnabled)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Builds the create request and hands it to AddPostRequest, which handles the whole
        /// outcome, including closing the dialog. The user name is read first because its value is
        /// the name under which proxy_topic is looked up.
        /// </summary>
        void AddGroup(string groupName)
        {
            string url = "https://web1.groupservice.example/rpcnew/api/v1/computer/addGroup";

            string userName = ini.Read("Username", "DesktopIconClick");

            string proxy_topic = ini.Read(userName, "AT");
            string rootToken = ini.Read("ViewerAT", "AT");

            string machineID = string.Empty;
            
            // Each name and value is URL-encoded separately and then joined with "=" and "&". A
            // "+" or "&" inside a token or group name therefore cannot break the form; for
            // example, "a+b" becomes "a%2bb".
            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(rootToken)
                                     + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic)
                                      + "&" + HttpUtility.UrlEncode("group_name") + "=" + HttpUtility.UrlEncode(groupName)
                                     + "&" + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID.ToString());
                             

            string responseText = string.Empty;
            
            AddPostRequest(url, postData, groupName);
        }



        /// <summary>
        /// Sends the form synchronously and reports the outcome only through the dialog. On an OK
        /// reply it sets DialogResult true and closes the dialog. On an HTTP error it shows the
        /// server's message in ResultDes and leaves the dialog open. Nothing is returned to
        /// AddGroup.
        /// </summary>
        private void AddPostRequest(string url, string postData, string groupname)
        {
            

            // 12000 ms, which is 12 seconds. HttpWebRequest.Timeout applies to both
            // GetRequestStream and GetResponse.
            int webRequestTimeOut = 12000;
            string responseText = string.Empty;
            ServerCommunicator serverComms = new ServerCommunicator();

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = webRequestTimeOut;
            request.Method = "POST";
            // Starts from the request's default proxy and gives it credentials from Utilities. The
            // local-proxy check afterwards can still change the proxy settings.
            var p = request.Proxy;
            string proxyUserName = string.Empty;
            string proxyPassword = string.Empty;

            Utilities.GetProxyCredentials(ref proxyUserName, ref proxyPassword);

            RPCSuiteLog.WriteLogFile("Proxy : Addgroup  : UserName = " + proxyUserName);

            p.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
            request.Proxy = p;


            // The detected local proxy name and port are stored in serverComms' own fields, then
            // passed on to PopulateLocalProxy with the request.
            if (serverComms.CheckIfThereIsLocalProxy(ref serverComms.m_proxyName, ref serverComms.m_proxyPort, ref serverComms.m_proxyUsername, ref serverComms.m_proxyPwd))
            {
                serverComms.PopulateLocalProxy(ref request, serverComms.m_proxyName, serverComms.m_proxyPort);
            }

            // ASCII is enough because UrlEncode output contains only ASCII characters.
            // ContentLength must equal this byte count and must be set before the request stream
            // is opened.
            var data = Encoding.ASCII.GetBytes(postData);          
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;

            // Opening and writing the request stream and GetResponse are all inside the try below.
            try
            {
                var stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                // GetResponse throws WebException for error statuses such as 400 or 403 and for
                // timeouts, so error bodies are read in the catch below rather than here.
                HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();

                Stream httpResponseStream = httpResponse.GetResponseStream();

                // The body is decoded with the system's default code page, not with a charset
                // taken from the response.
                StreamReader streamReader = new StreamReader(httpResponseStream, Encoding.Default);

                responseText = streamReader.ReadToEnd();

                streamReader.Close();
                httpResponseStream.Close();
                httpResponse.Close();

                // An empty body leaves the dialog open with no message and no DialogResult.
                if (!string.IsNullOrEmpty(responseText))
                {
                    try
                    {
                        string status = string.Empty;
                        string message = string.Empty;

                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // 2147483647 is int.MaxValue, which removes the serializer's default
                        // length limit for this response.
                        serializer.MaxJsonLength = 2147483647;
                        // For a JSON object, DeserializeObject returns a Dictionary<string,
                        // object>. Any other top-level shape makes the cast below throw, which
                        // lands in the catch.
                        ICollection res = serializer.DeserializeObject(responseText) as ICollection;
                        object statusObj = new object();
                        // Deserializes into MainObject only when a top-level "status" key exists.
                        // Success needs both status "OK" and code 200; any other combination
                        // leaves the dialog open silently.
                        if (((Dictionary<string, object>)res).TryGetValue("status", out statusObj))
                        {
                            MainObject objMain = serializer.Deserialize<MainObject>(responseText);

                            if (objMain.status == "OK" && objMain.code == 200)
                            {
                                this.DialogResult = true;
                                this.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A reply that arrives without an HTTP error but cannot be parsed is still
                        // reported to the caller as success, with DialogResult true.
                        this.DialogResult = true;
                        this.Close();
                        RPCSuiteLog.WriteLogFile("Exception @ AddPostRequest [" + e.ToString() + "]");
                    }
                }
            }
            catch (WebException WebExcp)
            {
                // For a timeout or a connection failure, WebExcp.Response is null.
                // GetResponseStream then throws, and the outer catch only logs, so the dialog
                // stays open with no message.
                try
                {
                    using (var details = WebExcp.Response.GetResponseStream())
                    using (var reader = new StreamReader(details))
                    {
                        string _status = string.Empty;
                        string _message = string.Empty;
                        try
                        {
                            string content = reader.ReadToEnd();
                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            // Reads the error JSON the same way as the success path. _status takes
                            // the "status" value, and _message takes the first error's
                            // description, or null if errors is missing or empty.
                            ICollection resp = serializer.DeserializeObject(content) as ICollection;
                            object statusObj = new object();

                            if (((Dictionary<string, object>)resp).TryGetValue("status", out statusObj))
                            {
                                _status = statusObj.ToString();
                                RemotePCSuit.RootObject objRootObject = serializer.Deserialize<RemotePCSuit.RootObject>(content);

                                _message = objRootObject.errors?.FirstOrDefault()?.description;
                            }
                        }
                        catch (Exception ex)
                        {
                            // If parsing fails, _status stays empty, so the switch below falls to
                            // its default case and shows whatever _message holds.
                            RPCSuiteLog.WriteLogFile("Addgroup : Exception at WebException(Suite) " + ex);
                        }


                        
                        // Each case logs, shows _message in red and keeps AddButton visible so the
                        // user can retry. BAD_REQUEST swaps the server's "Group name already
                        // exists" for the local wording used by KeyOk_Click.
                        switch (_status)
                        {
                            case "FORBIDDEN":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + _message);
                                responseText = string.Empty;
                                ResultDes.Text = _message;


                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;
                                break;
                            case "BAD_REQUEST":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + _message);
                                responseText = string.Empty;

                                ResultDes.Text = _message;
                                if (_message == "Group name already exists")
                                { ResultDes.Text = "Group already exists"; }

                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;
                               

                                break;
                            case "UNAUTHORIZED":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + _message);
                                responseText = string.Empty;

                                ResultDes.Text = _message; ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;
                                break;
                            default:
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : Unknown");
                                responseText = string.Empty;

                               
                                ResultDes.Text = _message; 
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Visible;
                                break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while adding group: " + ex.Data);
                }
            }
        }


        /// <summary>
        /// Does the same as AddGroup, but sends both the old and the new name so the service can
        /// find the group to rename. The result is handled entirely in RenamePostRequest.
        /// </summary>
        void Renamegroup(string OldGroupname, string NewGroupname)
        {
            string url = "https://web1.groupservice.example/rpcnew/api/v1/computer/renameGroup";

            string userName = ini.Read("Username", "DesktopIconClick");

            string proxy_topic = ini.Read(userName, "AT");
            string rootToken = ini.Read("ViewerAT", "AT");

            string machineID = string.Empty;

            // Same encoding as AddGroup's body, with oldgroup_name and newgroup_name in place of
            // group_name.
            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(rootToken)
                                     + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic)                                      
                                      + "&" + HttpUtility.UrlEncode("oldgroup_name") + "=" + HttpUtility.UrlEncode(OldGroupname)
                                     + "&" + HttpUtility.UrlEncode("newgroup_name") + "=" + HttpUtility.UrlEncode(NewGroupname)
                                     + "&" + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineID.ToString());


            string responseText = string.Empty;

            RenamePostRequest(url, postData, OldGroupname, NewGroupname);
        }



        /// <summary>
        /// Follows the same request and reply steps as AddPostRequest, with three differences. A
        /// success reply that cannot be parsed closes the dialog without setting DialogResult. The
        /// error cases leave AddButton unchanged. BAD_REQUEST maps the server's "New Group is
        /// exist" to "Group already exists".
        /// </summary>
        private void RenamePostRequest(string url, string postData, string OldGroupname, string NewGroupname)
        {
            int webRequestTimeOut = 12000;
            string responseText = string.Empty;
            ServerCommunicator serverComms = new ServerCommunicator();
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = webRequestTimeOut;
            request.Method = "POST";
            var p = request.Proxy;
            string proxyUserName = string.Empty;
            string proxyPassword = string.Empty;

            Utilities.GetProxyCredentials(ref proxyUserName, ref proxyPassword);

            RPCSuiteLog.WriteLogFile("Proxy : Addgroup  : UserName = " + proxyUserName);

            p.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
            request.Proxy = p;


            if (serverComms.CheckIfThereIsLocalProxy(ref serverComms.m_proxyName, ref serverComms.m_proxyPort, ref serverComms.m_proxyUsername, ref serverComms.m_proxyPwd))
            {
                serverComms.PopulateLocalProxy(ref request, serverComms.m_proxyName, serverComms.m_proxyPort);
            }


            var data = Encoding.ASCII.GetBytes(postData);

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;

            try
            {
                var stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();

                Stream httpResponseStream = httpResponse.GetResponseStream();

                StreamReader streamReader = new StreamReader(httpResponseStream, Encoding.Default);

                responseText = streamReader.ReadToEnd();

                streamReader.Close();
                httpResponseStream.Close();
                httpResponse.Close();

                if (!string.IsNullOrEmpty(responseText))
                {
                    try
                    {
                        string status = string.Empty;
                        string message = string.Empty;

                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        serializer.MaxJsonLength = 2147483647;

                        ICollection res = serializer.DeserializeObject(responseText) as ICollection;
                        object statusObj = new object();
                        // An OK reply needs both status "OK" and code 200. Any other value leaves
                        // the dialog open with no message.
                        if (((Dictionary<string, object>)res).TryGetValue("status", out statusObj))
                        {
                            MainObject objMain = serializer.Deserialize<MainObject>(responseText);

                            if (objMain.status == "OK" && objMain.code == 200)
                            {
                                this.DialogResult = true;
                                this.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // DialogResult is not set here, so a ShowDialog caller gets false even
                        // though the server may have applied the rename.
                        this.Close();
                    }
                }
            }
            catch (WebException WebExcp)
            {
                try
                {
                    using (var details = WebExcp.Response.GetResponseStream())
                    using (var reader = new StreamReader(details))
                    {
                        string _status = string.Empty;
                        string _message = string.Empty;
                        try
                        {
                            string content = reader.ReadToEnd();

                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            ICollection resp = serializer.DeserializeObject(content) as ICollection;
                            object statusObj = new object();
                            // _message comes from the first error's description, or is null if
                            // errors is missing or empty.
                            if (((Dictionary<string, object>)resp).TryGetValue("status", out statusObj))
                            {
                                _status = statusObj.ToString();
                                RemotePCSuit.RootObject objRootObject = serializer.Deserialize<RemotePCSuit.RootObject>(content);
                                _message = objRootObject.errors?.FirstOrDefault()?.description;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Renamegroup : Exception at WebException(Suite) " + ex);
                        }



                        // Shows the server's message in red for every status. An unknown or empty
                        // status falls to the default case with whatever _message holds.
                        switch (_status)
                        {
                            case "FORBIDDEN":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + _message);
                                responseText = string.Empty;
                                ResultDes.Text = _message; 
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;

                                break;
                            case "BAD_REQUEST":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + _message);
                                responseText = string.Empty;
                                // Replaces the server's wording so a duplicate name reads the same
                                // as the local duplicate check in KeyOk_Click.
                                if (_message == "New Group is exist")
                                { _message = "Group already exists"; }
                                ResultDes.Text = _message;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                            case "UNAUTHORIZED":
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + _message);
                                responseText = string.Empty;
                                ResultDes.Text = _message;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                            default:
                                RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : Unknown");
                                responseText = string.Empty;

                                ResultDes.Text = _message;
                                ResultDes.Foreground = new SolidColorBrush(Colors.Red);
                                ResultDes.Visibility = Visibility.Visible;
                                break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // If the error body can't be read or WebExcp.Response is null, the rename is
                    // reported as not done and the dialog closes.
                    this.DialogResult = false;
                    this.Close();
                    RPCSuiteLog.WriteLogFile("Exception while Renaming group: " + ex.Data);
                }
            }
        }

        /// <summary>
        /// Lets the user drag the window by pressing anywhere on it. DragMove throws when the left
        /// button is not down, and the empty catch swallows that.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// The close icon reports cancellation (false) to the caller, just like the cancel button.
        /// </summary>
        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

       

        /// <summary>
        /// Runs after the window has closed, when DialogResult and Close may throw. The empty catch
        /// keeps any such exception from leaving this handler.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                this.DialogResult = false;
                Close();
            }
            catch (Exception ex) { }
        }
    }
}
