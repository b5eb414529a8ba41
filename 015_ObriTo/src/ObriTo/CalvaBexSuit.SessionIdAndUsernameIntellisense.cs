/*
 * Drives two autocomplete lists, one for partner session IDs and one for usernames, and the
 * instant file transfer connect flow. Each list keeps a Stored…CompleteList, which is saved to
 * disk, and a Stored…SearchList whose indexes line up with the list box items. Deleting a
 * suggestion removes it from both lists and rewrites StoredValues.xml from both complete lists.
 * Mouse enter and leave handlers set flags that the key handlers check, so arrow keys stop moving
 * the highlight while the pointer is over a list. InstantFileTransfer checks the input and calls
 * two web services, waits for a worker thread to fetch host details, then starts a helper process
 * with encrypted arguments.
 */
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window
    {
        /// <summary>
        /// KeyDown handler for the partner ID box. Space is blocked, Delete removes the highlighted
        /// suggestion, Return accepts it, and Up/Down move the highlight. Arrow keys are not marked
        /// handled, so the text box still gets them.
        /// </summary>
        private void SessionIdBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Space is marked handled before any other check, so it never reaches the box,
            // whatever state the list is in.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            // Delete acts on the list only when it is visible, has items and has a selection.
            // Otherwise the key falls to the last branch, which ignores it. Delete is not marked
            // handled in either case, so the text box still processes it.
            if ((e.Key == Key.Delete) && this.SessionIDIntellisense.HasItems &&
            this.SessionIDIntellisense.Visibility == Visibility.Visible &&
                this.SessionIDIntellisense.SelectedIndex != -1)
            {
                // The entry is removed by value from the complete list first, while SelectedItem
                // still points at it. After RemoveAt the selection would point at a different
                // entry or at nothing, so this order matters.
                this.StoredSessionIDCompleteList.Remove(this.SessionIDIntellisense.SelectedItem.ToString());
                // RemoveAt by SelectedIndex drops the right entry only because the search list
                // stays index-for-index aligned with the list box items.
                this.StoredSessionIDSearchList.RemoveAt(this.SessionIDIntellisense.SelectedIndex);
                // Refresh makes the list box re-read its source so the removed entry disappears
                // from view.
                this.SessionIDIntellisense.Items.Refresh();

                // Rebuilds the whole file as Data containing a SessionIDs element of sessionID
                // children and a Usernames element of Username children. The usernames are written
                // too, so they are not lost when only a session ID was deleted. A failed save is
                // ignored, and the in-memory deletion stands.
                try
                {
                    string spath = AppDomain.CurrentDomain.BaseDirectory;
                    // The file path is made by plain concatenation, so App.dataPath has to end
                    // with a directory separator.
                    spath = App.dataPath;

                    XElement xElement1 = new XElement("Data", new XElement("SessionIDs", from emp in this.StoredSessionIDCompleteList
                                                                                         select new XElement("sessionID", emp)));
                    xElement1.Add(new XElement("Usernames", from emp in this.StoredUsernameCompleteList
                                                            select new XElement("Username", emp)));
                    xElement1.Save(spath + "StoredValues.xml");
                }
                catch (Exception ex2)
                { }


            }
            else if ((e.Key == Key.Return) && this.SessionIDIntellisense.HasItems &&
                            this.SessionIDIntellisense.SelectedValue != null)
            {
                // Return copies the highlighted suggestion into the box, hides the list and any
                // error, and moves focus to the key field. focusKeydown is set before that focus
                // change happens.
                this.SessionIdBox.Text = this.SessionIDIntellisense.SelectedValue.ToString();
                this.SessionIDIntellisense.Visibility = Visibility.Collapsed;
                this.ErrorText.Visibility = Visibility.Collapsed;
                this.focusKeydown = true;
                this.HostKeyForInstant.Focus();
            }
            else
            {
                // While the pointer is over the list, the mouse enter handler has cleared the
                // selection and set MouseEnterForSessionID. Up and Down are then ignored, and the
                // key reaches the box unhandled.
                if (!this.MouseEnterForSessionID)
                {
                    if (e.Key == Key.Up)
                    {
                        // With nothing selected, Up only shows the list, and only if the search
                        // list has entries. It selects nothing, so a second Up still finds no
                        // selection.
                        if (this.SessionIDIntellisense.SelectedItem == null)
                        {
                            if (this.StoredSessionIDSearchList.Count > 0)
                            {
                                this.SessionIDIntellisense.Visibility = Visibility.Visible;
                            }

                        }
                        else if (this.SessionIDIntellisense.SelectedIndex == 0)
                        {
                            // At the first entry Up keeps the selection at index 0 and does not
                            // wrap to the end.
                            this.SessionIDIntellisense.SelectedIndex = 0;
                        }
                        else
                        {
                            this.SessionIDIntellisense.SelectedIndex--;
                        }




                    }
                    else if (e.Key == Key.Down)
                    {
                        // With nothing selected, Down selects the first entry. The list is shown
                        // only when the search list is not empty.
                        if (this.SessionIDIntellisense.SelectedItem == null)
                        {
                            this.SessionIDIntellisense.SelectedIndex = 0;
                            if (this.StoredSessionIDSearchList.Count > 0)
                            {
                                this.SessionIDIntellisense.Visibility = Visibility.Visible;
                            }

                        }
                        else if (this.SessionIDIntellisense.SelectedIndex == (this.StoredSessionIDSearchList.Count - 1))
                        {
                            this.SessionIDIntellisense.SelectedIndex = (this.StoredSessionIDSearchList.Count - 1);
                        }
                        else
                        {
                            this.SessionIDIntellisense.SelectedIndex++;
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// PreviewKeyDown handler for the username box, following the session ID handler. It also
        /// fills the SSO username in SSO mode, scrolls the highlight into view and reopens
        /// suggestions when the box is blank. When the pointer is over the list, Return starts the
        /// login. Any exception is logged, not thrown.
        /// </summary>
        internal void username_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // The same three conditions as the session ID Delete case: the list is
                    // visible, has items and has a selection.
                    if (this.UsernameIntellisense.HasItems &&
                            this.UsernameIntellisense.Visibility == Visibility.Visible &&
                            this.UsernameIntellisense.SelectedIndex != -1)
                    {
                        // Remove by value before RemoveAt by index, for the same reason as in the
                        // session ID handler: the selection moves once RemoveAt runs.
                        this.StoredUsernameCompleteList.Remove(this.UsernameIntellisense.SelectedItem.ToString());
                        this.StoredUsernameSearchList.RemoveAt(this.UsernameIntellisense.SelectedIndex);
                        this.UsernameIntellisense.Items.Refresh();

                        // Writes both complete lists again, session IDs included, so the file
                        // always holds both sections. Save errors are swallowed.
                        try
                        {
                            string spath = AppDomain.CurrentDomain.BaseDirectory;
                            spath = App.dataPath;

                            XElement xElement1 = new XElement("Data", new XElement("SessionIDs", from emp in this.StoredSessionIDCompleteList
                                                                                                 select new XElement("sessionID", emp)));
                            xElement1.Add(new XElement("Usernames", from emp in this.StoredUsernameCompleteList
                                                                    select new XElement("Username", emp)));
                            xElement1.Save(spath + "StoredValues.xml");
                        }
                        catch (Exception ex2)
                        { }
                    }
                }
                else if ((e.Key == Key.Return) && this.UsernameIntellisense.HasItems &&
                                this.UsernameIntellisense.SelectedValue != null)
                {





                    // Return puts the suggestion in the username box and focuses the password. In
                    // SSO mode the SSO username box gets the same value, and the SSO button is
                    // focused last, so it ends up with focus.
                    this.username.Text = this.UsernameIntellisense.SelectedValue.ToString();
                    this.focusKeyDownUsername = true;
                    this.password.Focus();
                    if (bSSOLogin)
                    {

                        this.ssousername.Text = this.UsernameIntellisense.SelectedValue.ToString();
                        // Focusable is set first because WPF's Focus does nothing on an element
                        // that cannot take focus.
                        this.SSOButton.Focusable = true;
                        this.SSOButton.Focus();
                    }




                    // The list is collapsed after focus has moved, in both SSO and normal mode.
                    this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Arrow handling is skipped while MouseEnterForUsername is set, the same way
                    // as for session IDs.
                    if (!this.MouseEnterForUsername)
                    {
                        if (e.Key == Key.Up)
                        {
                            if (this.UsernameIntellisense.SelectedItem == null)
                            {
                                if (this.StoredUsernameSearchList.Count > 0)
                                {
                                    this.UsernameIntellisense.Visibility = Visibility.Visible;
                                }

                            }
                            else if (this.UsernameIntellisense.SelectedIndex == 0)
                            {
                                // At index 0 the selection stays at the top and does not wrap.
                                this.UsernameIntellisense.SelectedIndex = 0;
                            }
                            else
                            {
                                this.UsernameIntellisense.SelectedIndex--;
                            }

                            // After the selection moves, its container is fetched and scrolled
                            // into view. ContainerFromItem can return null, for example when
                            // nothing is selected or no container has been generated for the item,
                            // hence the null check.
                            var item = this.UsernameIntellisense.ItemContainerGenerator.ContainerFromItem(this.UsernameIntellisense.SelectedItem) as ListBoxItem;
                            if (item != null)
                            {
                                item.BringIntoView();
                            }



                        }
                        else if (e.Key == Key.Down)
                        {
                            if (this.UsernameIntellisense.SelectedItem == null)
                            {
                                // With nothing selected, Down selects the first entry and shows
                                // the list if the search list has items.
                                this.UsernameIntellisense.SelectedIndex = 0;
                                if (this.StoredUsernameSearchList.Count > 0)
                                {
                                    this.UsernameIntellisense.Visibility = Visibility.Visible;
                                }

                            }
                            else if (this.UsernameIntellisense.SelectedIndex == (this.StoredUsernameSearchList.Count - 1))
                            {
                                this.UsernameIntellisense.SelectedIndex = (this.StoredUsernameSearchList.Count - 1);
                            }
                            else
                            {
                                this.UsernameIntellisense.SelectedIndex++;
                            }

                            var item = this.UsernameIntellisense.ItemContainerGenerator.ContainerFromItem(this.UsernameIntellisense.SelectedItem) as ListBoxItem;
                            if (item != null)
                            {
                                item.BringIntoView();
                            }
                        }


                        // This runs for every key that is not Delete or accepted Return, whenever
                        // the pointer is off the list, not only for arrows. Because it is a
                        // Preview event, the box text does not yet include this keystroke. So
                        // typing "a" into an empty box still sees "" here and calls
                        // IntellisenseForUsername. In SSO mode the SSO username box is the one
                        // checked.
                        if (bSSOLogin)
                        {
                            if (string.IsNullOrEmpty(this.ssousername.Text.Trim()))
                            {
                                this.IntellisenseForUsername();
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(this.username.Text.Trim()))
                            {
                                this.IntellisenseForUsername();
                            }
                        }
                    }
                    else
                    {
                        // While the pointer is over the list and the list is collapsed, Return is
                        // marked handled and calls LoginButton_Click directly with null arguments.
                        if ((this.UsernameIntellisense.Visibility == Visibility.Collapsed) && (e.Key == Key.Return) && (e.Key == Key.Return))
                        {
                            e.Handled = true;
                            this.LoginButton_Click(null, null);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs the full exception text, including the stack, through RPCSuiteLog.
                RPCSuiteLog.WriteLogFile("Exception @ username_PreviewKeyDown [" + exception.ToString() + "]");
            }
        }

        #region Intellisense Combobox Code
        /// <summary>
        /// Hovering clears any keyboard selection (-1) and sets the flag that disables arrow
        /// navigation. Mouse.OverrideCursor applies to the whole application until MouseLeave sets
        /// it to Arrow.
        /// </summary>
        private void SessionIDIntellisense_MouseEnter(object sender, MouseEventArgs e)
        {
            this.SessionIDIntellisense.SelectedIndex = -1;
            this.MouseEnterForSessionID = true;
            Mouse.OverrideCursor = Cursors.Hand;
        }
        /// <summary>
        /// Same as the session ID hover, without the cursor change. Errors are logged.
        /// </summary>
        private void UsernameIntellisense_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                this.UsernameIntellisense.SelectedIndex = -1;
                this.MouseEnterForUsername = true;
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UsernameIntellisense_MouseEnter [" + exception.ToString() + "]");
            }
        }

        /// <summary>
        /// Clears the hover flag so arrow keys move the highlight again, and sets the application
        /// cursor override to Arrow.
        /// </summary>
        private void SessionIDIntellisense_MouseLeave(object sender, MouseEventArgs e)
        {
            this.MouseEnterForSessionID = false;
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Clears the hover flag so username arrow navigation resumes. The cursor is not touched.
        /// </summary>
        private void UsernameIntellisense_MouseLeave(object sender, MouseEventArgs e)
        {
            this.MouseEnterForUsername = false;
        }

        /// <summary>
        /// mouseclickdownSessionID is set on every click. The partner ID is filled only when the
        /// list already has a selection; then the list and error text are hidden and focus goes to
        /// the key field.
        /// </summary>
        private void SessionIDIntellisense_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.mouseclickdownSessionID = true;
                if (this.SessionIDIntellisense.SelectedItem != null)
                {
                    this.SessionIdBox.Text = this.SessionIDIntellisense.SelectedItem.ToString();
                    this.SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    this.ErrorText.Visibility = Visibility.Collapsed;
                    this.HostKeyForInstant.Focus();
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SessionIDIntellisense_MouseLeftButtonDown [" + exception.ToString() + "]");
            }
        }

        /// <summary>
        /// Uses the tunnelling Preview event, unlike the session ID list. It copies the selected
        /// item into both the username and SSO username boxes whatever bSSOLogin is, then hides the
        /// list and focuses the password.
        /// </summary>
        private void UsernameIntellisense_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.mouseclickdownUsername = true;
                if (this.UsernameIntellisense.SelectedItem != null)
                {
                    this.username.Text = this.UsernameIntellisense.SelectedItem.ToString();
                    this.ssousername.Text = username.Text;
                    this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                    this.password.Focus();
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UsernameIntellisense_PreviewMouseLeftButtonDown [" + exception.ToString() + "]");
            }
        }
        #endregion Intellisense Combobox Code

        #region InstantFileTransfer

        /// <summary>
        /// Runs on the UI thread, since it reads and writes controls directly. It checks the
        /// partner ID and 4-character key, then registers this machine and uses the reply to
        /// request the partner's access details. It waits up to 20 seconds for host details from a
        /// worker thread, then builds an encrypted argument string and starts the helper
        /// executable. Every early exit shows ErrorText, shows SessionBtn again and hides the
        /// progress stack.
        /// </summary>
        private void InstantFileTransfer()
        {
            // These locals are all set to empty strings before the worker starts. If the worker
            // has not written them when the wait ends, they are still empty.
            string instantHostMacID;
            string[] resultArr2;
            string InstantVersion;
            string hostIP;
            string InstantStatus;
            string HostOSDetail;
            string HostOS;
            string HostStatus;
            string HostPublicIP;
            string HostProxyList;
            EventWaitHandle NewEventForInstant;


            this.ErrorText.Visibility = Visibility.Collapsed;
            this.SessionBtn.Visibility = Visibility.Collapsed;
            this.ConnectingMsg.Content = strings.String_ConnectingInProgress;
            this.StartConnectStack.Visibility = Visibility.Visible;

            // storedSessionIDText is the trimmed partner ID from SessionIdBox. generatedSessionID
            // is read from a different control, sessionIDBox, and is used to reject connecting to
            // this machine's own ID.
            this.storedSessionIDText = this.SessionIdBox.Text.Trim();
            this.generatedSessionID = this.sessionIDBox.Text;

            this.ConnectingMsg.Content = "";
            this.ErrorText.Visibility = Visibility.Collapsed;



            // The checks run in this order: empty partner ID, own ID, empty key, key length. Each
            // one stops before any network call.
            if (this.storedSessionIDText == "")
            {

                this.ErrorText.Text = strings.String_EnterPartnerID;
                this.ErrorText.Visibility = Visibility.Visible;
                this.SessionIdBox.IsEnabled = true;
                this.SessionBtn.Visibility = Visibility.Visible;
                this.StartConnectStack.Visibility = Visibility.Collapsed;
                this.ConnectingMsg.Content = "";
                return;
            }

            if (this.storedSessionIDText == generatedSessionID.Trim())
            {
                this.ErrorText.Text = strings.String_UnableConnectOwnComp;
                this.ErrorText.Visibility = Visibility.Visible;
                this.SessionIdBox.IsEnabled = true;
                this.SessionBtn.Visibility = Visibility.Visible;
                this.StartConnectStack.Visibility = Visibility.Collapsed;
                this.ConnectingMsg.Content = "";
                this.DisableConnect.Visibility = Visibility.Collapsed;
                return;
            }
            if (this.HostKeyForInstant.Password == "")
            {
                this.ErrorText.Text = strings.String_ValidKey;
                this.ErrorText.Visibility = Visibility.Visible;
                this.SessionIdBox.IsEnabled = true;
                this.SessionBtn.Visibility = Visibility.Visible;
                this.StartConnectStack.Visibility = Visibility.Collapsed;
                this.ConnectingMsg.Content = "";
                this.DisableConnect.Visibility = Visibility.Collapsed;
                return;
            }
            // The key must be exactly 4 characters long, so "123" and "12345" are both rejected.
            if (this.HostKeyForInstant.Password.Length != 4)
            {
                this.ErrorText.Text = strings.String_KeyMin4Char;
                this.ErrorText.Visibility = Visibility.Visible;
                this.SessionBtn.Visibility = Visibility.Visible;
                this.StartConnectStack.Visibility = Visibility.Collapsed;
                this.ConnectingMsg.Content = "";
                this.DisableConnect.Visibility = Visibility.Collapsed;
                return;
            }

            string ReturnResult = "";
            string postdata = "";


            // The body is url-encoded as "id=" plus MACID. ExecuteURL fills ReturnResult through
            // the ref argument.
            postdata = HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(MACID);
            string strurl = "https://www1.service.example/cgi-bin/rpc/v1/register_machine.cgi";
            ExecuteURL(strurl, ref ReturnResult, postdata);

            try
            {
                string clientID = string.Empty;
                string clientSignature = string.Empty;
                // A reply containing "Success" anywhere is split on ':'. Index 1 is the client ID
                // and index 2 the client signature; for example "Success:abc:xyz" gives "abc" and
                // "xyz". With fewer than three fields the indexing throws, and the outer catch
                // shows UnableConnection.
                if (ReturnResult.Contains("Success"))
                {
                    string[] splittedResult = ReturnResult.Split(':');
                    clientID = splittedResult[1].Trim();
                    clientSignature = splittedResult[2].Trim();

                    // The token sent as client_signature comes from CreateToken over MACID, ':'
                    // and the returned signature, not from the raw signature.
                    string temp = MACID + ":" + clientSignature;
                    string authToken = CreateToken(temp, "");


                    ReturnResult = "";
                    string postdata2 = "";

                    // host_client_id carries the partner ID the user typed, so the second service
                    // answers for that partner.
                    postdata2 = HttpUtility.UrlEncode("client_id") + "=" + HttpUtility.UrlEncode(clientID) +
                        "&" + HttpUtility.UrlEncode("client_signature") + "=" + HttpUtility.UrlEncode(authToken) +
                        "&" + HttpUtility.UrlEncode("host_client_id") + "=" + HttpUtility.UrlEncode(this.storedSessionIDText);

                    string strurl2 = "https://www1.service.example/cgi-bin/rpc/v2/get_instant_access_details.cgi";

                    ExecuteURL(strurl2, ref ReturnResult, postdata2);

                    if (ReturnResult.Contains("Success"))
                    {
                        this.ini.Write(this.storedSessionIDText.Trim(), this.storedSessionIDText.Trim(), "AT");

                        this.ConnectingMsg.Content = strings.String_Connected;

                        // This reply is also colon-separated and must have at least four fields.
                        // Field 1 becomes port1str, field 2 goes to GetInstantID and is also
                        // appended raw at the end of cmd, and field 3 becomes cskey.
                        resultArr2 = ReturnResult.Split(':');

                        string proxy = storedSessionIDText.Trim();
                        string machineid = this.storedSessionIDText.Trim();
                        InstantVersion = string.Empty;
                        hostIP = string.Empty;

                        instantHostMacID = string.Empty;
                        string cmd = string.Empty;
                        string proxystr = string.Empty;
                        string idstr = string.Empty;
                        string keystr = string.Empty;
                        string _passwordstr = string.Empty;
                        string lominstr = string.Empty;
                        string lomaxstr = string.Empty;
                        string port1str = string.Empty;
                        string port2str = string.Empty;
                        string lanretrystr = string.Empty;
                        string wanretrystr = string.Empty;
                        string proxywithportstr = string.Empty;
                        string accessidstr = string.Empty;


                        string cskey = resultArr2[3].Trim();

                        InstantStatus = string.Empty;
                        HostOSDetail = string.Empty;
                        HostOS = string.Empty;
                        HostStatus = string.Empty;
                        HostPublicIP = string.Empty;
                        HostProxyList = string.Empty;


                        // A manual-reset event lets the UI thread wait for GetInstantID, which
                        // fills the outer locals through out parameters. WaitOne(20000) blocks the
                        // window for up to 20 seconds, and its result is not checked. After a
                        // timeout the method goes on with whatever the worker has written so far.
                        NewEventForInstant = new System.Threading.EventWaitHandle(false, EventResetMode.ManualReset);
                        Thread t2 = new Thread(() =>
                        {

                            instantHostMacID = GetInstantID(storedSessionIDText, resultArr2[2].Trim(),
                                out InstantVersion, out hostIP, out InstantStatus, out HostOSDetail,
                                out HostOS, out HostStatus, out HostPublicIP, out HostProxyList, resultArr2[3].Trim());
                            NewEventForInstant.Set();
                        });

                        t2.Start();
                        NewEventForInstant.WaitOne(20000);

                        // Reads the Connected_Instant_HostMACID value for this partner ID from the
                        // ini. It is used below when saving proxies and writing HostOS.
                        string cloudclientkey = this.ini.Read("Connected_Instant_HostMACID", this.storedSessionIDText);

                        // Proxies are saved only if the host returned some; otherwise the gap is
                        // just logged. This happens before the offline check, so it also runs for
                        // offline hosts.
                        if (!string.IsNullOrEmpty(HostProxyList))
                        {
                            this.SaveBestProxy(HostProxyList, this.storedSessionIDText, cloudclientkey);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("For instant FT access - No proxies received ");
                        }


                        // A HostStatus of "0" means the host is offline. The method stops here
                        // without launching anything.
                        if (HostStatus == "0")
                        {
                            this.ErrorText.Text = strings.String_RemoteCompOffline;
                            this.ErrorText.Visibility = Visibility.Visible;
                            this.SessionIdBox.IsEnabled = true;
                            this.SessionBtn.Visibility = Visibility.Visible;
                            this.StartConnectStack.Visibility = Visibility.Collapsed;
                            this.ConnectingMsg.Content = "";
                            this.DisableConnect.Visibility = Visibility.Collapsed;
                            return;
                        }

                        // An empty host IP is replaced with a fixed literal and logged, so the
                        // argument string always has an IP slot.
                        if (string.IsNullOrEmpty(hostIP))
                        {
                            RPCSuiteLog.WriteLogFile("hostIP null - InstantFT - so setting [1.1.1.1]");
                            hostIP = "1.1.1.1";
                        }



                        // The version falls back first to App.Version and then to a fixed literal.
                        if (string.IsNullOrEmpty(InstantVersion))
                        {
                            InstantVersion = App.Version;
                            if (string.IsNullOrEmpty(InstantVersion))
                            {
                                InstantVersion = "7.4.7";
                            }
                        }




                        // A blank or whitespace-only OS detail is replaced with a fixed literal. A
                        // null value would make Trim throw into the outer catch.
                        if (string.IsNullOrEmpty(HostOSDetail.Trim()))
                        {
                            HostOSDetail = "0.0";
                        }

                        // An empty host MAC ID, which is also the result when the worker timed out
                        // before setting it, shows UnableRPCHostDetails and stops.
                        if (string.IsNullOrEmpty(instantHostMacID))
                        {
                            this.ErrorText.Text = strings.String_UnableRPCHostDetails;
                            this.ErrorText.Visibility = Visibility.Visible;
                            this.SessionBtn.Visibility = Visibility.Visible;
                            this.StartConnectStack.Visibility = Visibility.Collapsed;
                            this.ConnectingMsg.Content = "";
                            this.SessionIdBox.IsEnabled = true;
                            this.SessionIDIntellisense.Visibility = Visibility.Collapsed;
                            this.DisableConnect.Visibility = Visibility.Collapsed;
                            this.Cursor = Cursors.Arrow;
                            return;
                        }



                        // HostOS is written twice, once under the partner ID and once under
                        // cloudclientkey.
                        this.ini.Write("HostOS", HostOS.ToString(), this.storedSessionIDText.ToString());
                        this.ini.Write("HostOS", HostOS.ToString(), cloudclientkey);

                        // Each value is encrypted into its own string, and where it lands in cmd
                        // is decided by position, not by its name. wanretrystr holds the encrypted
                        // InstantVersion, _passwordstr the encrypted partner ID, keystr the
                        // encrypted key, and accessidstr the encrypted cskey.
                        string ipstr = string.Empty;
                        EncryptPasswords(proxy, ref proxystr);
                        EncryptPasswords(instantHostMacID, ref idstr);
                        EncryptPasswords(this.HostKeyForInstant.Password, ref keystr);
                        EncryptPasswords(machineid, ref _passwordstr);
                        EncryptPasswords("3", ref lominstr);
                        EncryptPasswords("4", ref lomaxstr);
                        EncryptPasswords(resultArr2[1].Trim(), ref port1str);
                        EncryptPasswords("0", ref port2str);
                        EncryptPasswords("1", ref lanretrystr);
                        EncryptPasswords(cskey, ref accessidstr);

                        EncryptPasswords(hostIP, ref ipstr);
                        EncryptPasswords(InstantVersion, ref wanretrystr);
                        EncryptPasswords(HostOSDetail, ref proxywithportstr);

                        // The values are joined with single spaces in this order: IP, port2str,
                        // two network-mode values, proxy, host MAC ID, partner ID, key, version,
                        // cskey, port1, and finally resultArr2[2] unencrypted. That makes twelve
                        // values in all.
                        cmd += ipstr;
                        cmd += " ";
                        cmd += port2str;
                        cmd += " ";
                        // Only an exact "1" under EnableLan in "Network Settings" selects the LAN
                        // pair. Any other value, or no value, uses port2str and lomaxstr.
                        if (this.ini.Read("EnableLan", "Network Settings") == "1")
                        {
                            cmd += lanretrystr;
                            cmd += " ";
                            cmd += lominstr;
                            cmd += " ";
                        }
                        else
                        {
                            cmd += port2str;
                            cmd += " ";
                            cmd += lomaxstr;
                            cmd += " ";
                        }
                        cmd += proxystr;
                        cmd += " ";
                        cmd += idstr;
                        cmd += " ";
                        cmd += _passwordstr;
                        cmd += " ";
                        cmd += keystr;
                        cmd += " ";
                        cmd += wanretrystr;
                        cmd += " ";
                        cmd += accessidstr;
                        cmd += " ";
                        cmd += port1str;
                        cmd += " ";
                        cmd += resultArr2[2].Trim();


                        // The helper path is App.InstallPath joined by concatenation, so that path
                        // has to end with a separator. The process is started and not waited on;
                        // if Start throws, the outer catch shows UnableConnection.
                        Process p = new Process();
                        p.StartInfo = new ProcessStartInfo(@App.InstallPath + "ObbeZa.exe", cmd);
                        p.Start();

                        // After the launch the UI goes back to idle, and the entered key and
                        // SessionIDEditText are cleared.
                        this.SessionBtn.Visibility = Visibility.Visible;
                        this.StartConnectStack.Visibility = Visibility.Collapsed;
                        this.DisableConnect.Visibility = Visibility.Collapsed;

                        this.SessionIDEditText = "";
                        this.HostKeyForInstant.Password = "";

                        // The partner ID joins the stored suggestions only if it is not there
                        // already, so repeated connects add no duplicates. Then the file is
                        // rewritten.
                        if (!this.StoredSessionIDCompleteList.Contains(this.storedSessionIDText.ToString()))
                        {
                            this.StoredSessionIDCompleteList.Add(this.storedSessionIDText.ToString());
                        }

                        try
                        {
                            string spath = AppDomain.CurrentDomain.BaseDirectory;
                            spath = App.dataPath;

                            XElement xElement1 = new XElement("Data", new XElement("SessionIDs", from emp in this.StoredSessionIDCompleteList
                                                                                                 select new XElement("sessionID", emp)));
                            xElement1.Add(new XElement("Usernames", from emp in this.StoredUsernameCompleteList
                                                                    select new XElement("Username", emp)));
                            xElement1.Save(spath + "StoredValues.xml");
                        }
                        catch (Exception ex2)
                        {
                            // Unlike the key handlers, a failed save here is logged.
                            RPCSuiteLog.WriteLogFile("error reading \"StoredValues.xml\".");
                        }

                    }
                    else
                    {

                        // Registration worked, but the access details reply had no "Success". The
                        // user is shown the invalid ID or key message.
                        this.ErrorText.Text = strings.String_InvalidAccessIDKey;
                        this.ErrorText.Visibility = Visibility.Visible;
                        this.SessionIdBox.IsEnabled = true;
                        this.SessionBtn.Visibility = Visibility.Visible;
                        this.StartConnectStack.Visibility = Visibility.Collapsed;
                        this.ConnectingMsg.Content = "";
                        this.DisableConnect.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {

                    // The registration reply had no "Success", so the second request is never
                    // sent.
                    this.ErrorText.Text = strings.String_UnableConnection;
                    this.ErrorText.Visibility = Visibility.Visible;
                    this.SessionIdBox.IsEnabled = true;
                    this.SessionBtn.Visibility = Visibility.Visible;
                    this.StartConnectStack.Visibility = Visibility.Collapsed;
                    this.ConnectingMsg.Content = "";
                    this.DisableConnect.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                // Any exception in the flow, such as a reply with too few fields, is logged with
                // its stack. The window is then reset the same way as the other failure paths, and
                // the cursor is restored.
                RPCSuiteLog.WriteLogFile("RPCSuite : InstantAccess : Failed : Exception " + ex.Message + Environment.NewLine + ex.StackTrace);
                this.ErrorText.Text = strings.String_UnableConnection;
                this.ErrorText.Visibility = Visibility.Visible;
                this.SessionIdBox.IsEnabled = true;
                this.SessionBtn.Visibility = Visibility.Visible;
                this.StartConnectStack.Visibility = Visibility.Collapsed;
                this.ConnectingMsg.Content = "";
                this.DisableConnect.Visibility = Visibility.Collapsed;
                this.Cursor = Cursors.Arrow;
            }
        }
        #endregion
    }
}
