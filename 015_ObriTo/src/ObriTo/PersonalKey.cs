/*
 * Runs a dialog for setting, changing or removing a per-host personal key, and keeps a per-user
 * list of host names and Base64 keys in HostDescriptions.xml. ShowPersonalKey lays out the panels
 * for the requested type, shows the window and then blocks its caller in a dispatcher-pumping loop
 * until HidePersonalKey raises _hideRequest, returning the app-wide App._result. The Set and
 * Change handlers validate the typed key, put the trimmed key in NewHostKey, show a notification
 * that a shared timer closes after seven seconds, set DialogResult and close. Remove asks for
 * confirmation, puts "RMV" in NewHostKey and writes a derived default access password to two INI
 * files. Window_Closed turns DialogResult into App._result, and the static XML methods run a
 * read-merge-rewrite of the file under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xml;
using ObriTo.Common;
using ObriTo.Properties;

namespace ObriTo
{
    public partial class PersonalKey : Window
    {
        /// <summary>
        /// Static lock held by AddToHostDescriptionXML for its whole read, merge and rewrite of
        /// HostDescriptions.xml, so two callers in this process can't interleave on the file.
        /// </summary>
        public static readonly object _lockObject = new object();
        /// <summary>
        /// Result read after the dialog ends: the trimmed key after Set or Change, the sentinel
        /// "RMV" after Remove, and still empty when the user leaves without acting.
        /// </summary>
        public string NewHostKey = String.Empty;
        /// <summary>
        /// Holds the title text actually shown, which is the truncated form when the description is
        /// longer than 20 characters.
        /// </summary>
        private string HD = String.Empty;
        /// <summary>
        /// SetPKey is 0 and EditPKey is 1; the layout code compares type against SetPKey and also
        /// against the literal 2, so EditPKey itself falls into the final else branch.
        /// </summary>
        private enum DisplayType { SetPKey, EditPKey };
        /// <summary>
        /// Instance settings file used by RemoveButton_Click to read the user name and host entry
        /// and to write the default access password; the static methods create their own copies.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Second settings file; on remove it receives the same encrypted access password as
        /// RPCSettings.ini so the two files agree.
        /// </summary>
        IniFile ConfigIni = new IniFile("RPCConfig.ini");
        /// <summary>
        /// Initialise Personal Key
        /// </summary>
        public PersonalKey()
        {
            // ProcessRenderMode applies to the whole process, not just this window, and is set
            // before InitializeComponent builds the visuals.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            // RemoveIcon is attached to SourceInitialized, which fires once the native window
            // handle exists.
            this.SourceInitialized += WindowIconHelper.RemoveIcon;
        }

        /// <summary>
        /// Current notification popup; each Set, Change or Remove closes any earlier one before
        /// showing a new one, and ScreenshotNotificationClose clears it.
        /// </summary>
        private PersonalKeyNotification SystemNotification;
        /// <summary>
        /// Created lazily on first use and then re-armed for seven seconds by each action that
        /// shows a notification.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer SystemTrayNotificationCloseTimer;
        private RPCMessageBox msgBox;

        /// <summary>
        /// Show PersonalKey UI
        /// </summary>
        /// <param name="type"></param>
        /// <param name="hostDescription"></param>
        /// <returns></returns>
        public bool ShowPersonalKey(int type, string hostDescription)
        {
            new PersonalKey(type, hostDescription);
            // Descriptions over 20 characters are cut: a 25-character description shows its first
            // 20 characters plus "..." and the full text moves to the tooltip.
            if (hostDescription.Length > 20)
            {
                string Host = hostDescription.Substring(0, 20) + "...";
                this.HD = this.PersonalKeyTitle.Text = Host;
                this.PersonalKeyTitle.ToolTip = hostDescription;
            }
            else
            {
                this.HD = this.PersonalKeyTitle.Text = hostDescription;
            }
            // Type 0 hides the edit/remove panel and focuses the new-key box; type 2 for a user
            // who isn't super admin shows Change with Cancel and no Remove; every other value,
            // including 1 and 2 for a super admin, shows Remove, hides Cancel and gives
            // ChangeButton a 21 right and 24 bottom margin.
            if (type == (int)DisplayType.SetPKey)
            {
                this.EditRemovePersonalKey.Visibility = Visibility.Collapsed;
                this.NewHKey.Focus();
                this.SetButton.IsDefault = true;
            }
            else if (type == 2 && !App.IsSuperAdmin)
            {
                this.EditRemovePersonalKey.Visibility = Visibility.Visible;
                this.RemoveButton.Visibility = Visibility.Collapsed;
                this.CancelButton.Visibility = Visibility.Visible;
                this.ChangeButton.Visibility = Visibility.Visible;
                this.NewChangeHKey.Focus();
                this.ChangeButton.IsDefault = true;
            }
            else
            {
                this.EditRemovePersonalKey.Visibility = Visibility.Visible;
                this.RemoveButton.Visibility = Visibility.Visible;
                this.CancelButton.Visibility = Visibility.Collapsed;
                this.ChangeButton.Margin = new Thickness(0, 0, 21, 24);
                this.NewChangeHKey.Focus();
                this.ChangeButton.IsDefault = true;
            }
            // Show the window.
            this.Visibility = Visibility.Visible;
            // Reset here so a window that was hidden earlier blocks again on this call instead of
            // returning at once.
            this._hideRequest = false;
            // The caller's thread waits here; each pass invokes an empty delegate at Background
            // priority, which lets queued input and rendering work of higher priority run first,
            // so the window stays responsive while this method has not yet returned.
            while (!this._hideRequest)
            {
                // Once the dispatcher is shutting down no more handlers will run to raise
                // _hideRequest, so the loop must leave on its own.
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }
                this.Dispatcher
                    .Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new ThreadStart(delegate { }));
                // Sleeping 20 ms per pass limits the loop to about 50 passes a second.
                Thread.Sleep(20);  // Stop the thread to save the CPU usage.                
            }
            // Button hover and focus handlers set a process-wide override cursor; resetting it
            // here keeps a hand cursor from outliving the hidden window.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            if (this != null)
            {
                this.Opacity = 1;
            }
            // Set to false by Exit_Click, or by Window_Closed to true only when DialogResult was
            // true, so it reports whether Set, Change or Remove completed.
            return App._result;
        }
        private bool _hideRequest = false;
        private UIElement _parent;

        public void SetParent(UIElement parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Hiding Personal Key
        /// </summary>
        private void HidePersonalKey()
        {
            // The flag is raised before hiding so ShowPersonalKey's loop ends on its next pass;
            // hiding alone leaves the window instance alive.
            this._hideRequest = true;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Initialise Personalkey
        /// </summary>
        /// <param name="type"></param>
        /// <param name="hostDescription"></param>
        public PersonalKey(int type, string hostDescription)
        {
            // Builds the window already laid out for the given type and description, with the same
            // 20-character truncation and the same three layouts as ShowPersonalKey, but does not
            // show it.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            this.SourceInitialized += WindowIconHelper.RemoveIcon;
            if (hostDescription.Length > 20)
            {
                string Host = hostDescription.Substring(0, 20) + "...";
                this.HD = this.PersonalKeyTitle.Text = Host;
                this.PersonalKeyTitle.ToolTip = hostDescription;
            }
            else
            {
                this.HD = this.PersonalKeyTitle.Text = hostDescription;
            }
            // Same branch order as in ShowPersonalKey: 0 gives the set layout, 2 without super
            // admin gives Change plus Cancel, anything else gives Change plus Remove.
            if (type == (int)DisplayType.SetPKey)
            {
                this.EditRemovePersonalKey.Visibility = Visibility.Collapsed;
                this.NewHKey.Focus();
                this.SetButton.IsDefault = true;
            }
            else if (type == 2 && !App.IsSuperAdmin)
            {
                this.EditRemovePersonalKey.Visibility = Visibility.Visible;
                this.RemoveButton.Visibility = Visibility.Collapsed;
                this.CancelButton.Visibility = Visibility.Visible;
                this.ChangeButton.Visibility = Visibility.Visible;
                this.NewChangeHKey.Focus();
                this.ChangeButton.IsDefault = true;
            }
            else
            {
                this.EditRemovePersonalKey.Visibility = Visibility.Visible;
                this.RemoveButton.Visibility = Visibility.Visible;
                this.CancelButton.Visibility = Visibility.Collapsed;
                this.ChangeButton.Margin = new Thickness(0, 0, 21, 24);
                this.NewChangeHKey.Focus();
                this.ChangeButton.IsDefault = true;
            }
        }

        /// <summary>
        /// NewhostKey Passwordchange event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Live check while typing: a leading or trailing space takes priority over length, and
            // only the upper bound of 25 trimmed characters is checked here; the lower bound of 4
            // is left to SetButton_Click.
            this.Error.Text = "";
            if (NewHKey.Password.StartsWith(" ") || NewHKey.Password.EndsWith(" "))
            {
                this.NewHKey.Focus();
                this.Error.Text = Properties.strings.String_EnterNewCompName;
                this.Error.ToolTip = String.Empty;
                return;
            }
            else if (NewHKey.Password.Trim().Length > 25)
            {
                this.NewHKey.Focus();
                this.Error.Text = Properties.strings.String_Key4to15Char;
                this.Error.ToolTip = String.Empty;
                // Messages over 60 characters are cut to 59 characters plus "...", with the full
                // text moved to the tooltip; a 75-character message shows as 62 characters.
                if (this.Error.Text.Length > 60)
                {
                    this.Error.ToolTip = this.Error.Text.ToString();
                    this.Error.Text = this.Error.Text.ToString().Substring(0, 59) + "...";
                }
            }
        }

        /// <summary>
        /// Savebutton click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetButton_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure, focusing the box at fault: empty
            // after trimming, a space at either end, trimmed length outside 4 to 25, then mismatch
            // with the confirm box. For example "  " gives the empty message, "abc" the length
            // message, "abcd" against "abce" the mismatch message.
            this.Error.Text = "";
            this.Error.ToolTip = String.Empty;
            if (String.IsNullOrEmpty(this.NewHKey.Password.Trim()))
            {
                this.NewHKey.Focus();
                this.Error.Text = Properties.strings.String_EnterValidPK;
                this.Error.ToolTip = String.Empty;
                return;
            }
            else if (NewHKey.Password.StartsWith(" ") || NewHKey.Password.EndsWith(" "))
            {
                this.NewHKey.Focus();
                this.Error.Text = Properties.strings.String_EnterNewCompName;
                this.Error.ToolTip = String.Empty;
                return;
            }
            else if (this.NewHKey.Password.Trim().Length < 4 || this.NewHKey.Password.Trim().Length > 25)
            {
                this.NewHKey.Focus();
                this.Error.Text = Properties.strings.String_Key4to15Char;
                this.Error.ToolTip = String.Empty;
                if (this.Error.Text.Length > 60)
                {
                    this.Error.ToolTip = this.Error.Text.ToString();
                    this.Error.Text = this.Error.Text.ToString().Substring(0, 59) + "...";
                }
                return;
            }
            else if (!NewHKey.Password.Equals(ConfirmNewHKey.Password))
            {
                this.ConfirmNewHKey.Focus();
                this.Error.Text = Properties.strings.String_KeyNoMatchTry;
                this.Error.ToolTip = String.Empty;
                return;
            }
            // By this point end spaces have been rejected, so trimming leaves the key unchanged.
            this.NewHostKey = this.NewHKey.Password.Trim();
            bool isCJK = false;
            // A second limit applies to the converted form: a key within 25 characters is still
            // refused when ConvertToBase64ForPK returns more than 100 characters.
            var tempKey = Utilities.ConvertToBase64ForPK(this.NewHostKey, ref isCJK);
            if (tempKey.Length > 100)
            {
                NewHKey.Focus();
                Error.Text = "Personal Key is too long";
                Error.ToolTip = String.Empty;
                return;
            }

            this.Error.Text = string.Empty;

            // The JSON setting is switched on only when the product name is "RemotePC"; the key
            // itself leaves this method only through NewHostKey.
            if ("RemotePC" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
            }

            this.Error.ToolTip = String.Empty;
            try
            {
                // Check and close the notification if its in display queue already.
                try
                {
                    // Close on a null or already closed notification throws and is swallowed here,
                    // so first use and repeated use take the same path.
                    SystemNotification.Close();
                    SystemNotification = null;
                }
                catch (Exception)
                { }

                // Display notification about the Personal Key update.
                SystemNotification = new PersonalKeyNotification("RemotePC", Properties.strings.Strings_PKUpdated, NotificationType.Information, true);
                SystemNotification.Show();

                // Initialize Timer to close Notification.
                if (SystemTrayNotificationCloseTimer == null)
                    SystemTrayNotificationCloseTimer = new System.Windows.Threading.DispatcherTimer();
                // The timer is re-armed at 7000 ms; its Tick handler closes the popup and disables
                // the timer, so it fires once per arming.
                SystemTrayNotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                SystemTrayNotificationCloseTimer.IsEnabled = true;
                SystemTrayNotificationCloseTimer.Tick += new EventHandler(ScreenshotNotificationClose);
            }
            catch (Exception ea)
            {
                RPCSuiteLog.WriteLogFile("E @ While SystemNotification [" + ea.ToString() + "]");
            }
            // DialogResult is set before Close so Window_Closed records App._result as true.
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Closing Notification
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScreenshotNotificationClose(object sender, EventArgs e)
        {
            // Close the Notification UI.
            if (SystemNotification != null)      
                SystemNotification.Close();

            // Cleared even when it was already null, and the timer is disabled so it stops firing
            // until an action re-arms it.
            SystemNotification = null;
            SystemTrayNotificationCloseTimer.IsEnabled = false;
        }

        /// <summary>
        /// Encryption of passwords
        /// </summary>
        /// <param name="plainPwd"></param>
        /// <param name="encPwd"></param>
        private void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            // we can save it in base64 coding
            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            // Produces Base64 of the UTF-8 bytes, which Convert.FromBase64String reverses; "abcd"
            // becomes "YWJjZA==".
            encPwd = Convert.ToBase64String(plainBytes, System.Base64FormattingOptions.None);
        }

        /// <summary>
        /// Add host to the description XML
        /// </summary>
        /// <param name="HostDes"></param>
        /// <param name="Password"></param>
        public static void AddToHostDescriptionXML(String HostDes, String Password)
        {
            // The lock covers the load, the merge and WriteHostDescriptionsXML, so the file is
            // never read by one caller while another is rewriting it.
            lock (_lockObject)
            {
                // Local settings object; the instance field of the same name isn't reachable from
                // this static method.
                IniFile ini = new IniFile("RPCSettings.ini");

                List<string> hDList = new List<string>();

                // Exists for one retry: a file that fails to load is deleted and continue restarts
                // the pass through the no-file branch; if the delete fails the method returns
                // without writing, and any other exception breaks out and writes whatever hDList
                // already holds.
                while (true)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                        {
                            XmlNodeList rootNodes = null;
                            try
                            {
                                doc.Load(App.dataPath + "HostDescriptions.xml");
                                rootNodes = doc.SelectNodes("/RemotePC");
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ ReadHostDescriptions @ C : " + ex.ToString());
                                try
                                {
                                    File.Delete(App.dataPath + "HostDescriptions.xml");
                                    continue;
                                }
                                catch (Exception exDelete)
                                {
                                    RPCSuiteLog.WriteLogFile("E @ ReadHostDescriptions File Delete : " + exDelete.ToString());
                                    return;
                                }
                            }
                            if (rootNodes == null)
                            {
                                RPCSuiteLog.WriteLogFile("ReadHostDescriptions File is Empty");
                                return;
                            }

                            // Users are child elements of the root named by Base64 of the UTF-8
                            // user name passed through XmlConvert.EncodeName, because Base64 may
                            // contain '+', '/' and '=' or start with a digit, none valid in
                            // element names; user "bob" maps to "Ym9i".
                            XmlNode hDNode = rootNodes[0];
                            var username = ini.Read("Username", "DesktopIconClick");
                            String node = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                            node = System.Xml.XmlConvert.EncodeName(node);
                            var userNode = hDNode.SelectSingleNode(node);


                            // Records whether HostDes matched an existing entry, so a match is
                            // replaced where it stands rather than appended again below.
                            bool IsFound = false;

                            if (userNode != null)
                            {
                                if (userNode.HasChildNodes)
                                {
                                    // Rebuilds the list in "name|key" form from entries with
                                    // exactly two attributes: the entry whose trimmed Hostname
                                    // equals HostDes gets the new Base64 key, or is dropped when
                                    // Password is null or empty; other entries are kept only when
                                    // their Hostkey is not empty.
                                    foreach (XmlNode sNode in userNode.ChildNodes)
                                    {
                                        if (sNode.Attributes.Count == 2)
                                        {
                                            String hostList = String.Empty;
                                            if (HostDes.Trim() == sNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                            {
                                                if (!String.IsNullOrEmpty(Password) || !String.IsNullOrWhiteSpace(Password))
                                                {
                                                    String hostKey = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), System.Base64FormattingOptions.None);
                                                    hostList = HostDes.Trim() + "|" + hostKey;
                                                }
                                                IsFound = true;
                                            }
                                            else if (!String.IsNullOrEmpty(sNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                            {
                                                hostList = sNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + sNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            }
                                            if (!String.IsNullOrEmpty(hostList))
                                            {
                                                hDList.Add(hostList);
                                            }
                                        }
                                    }
                                }
                            }

                            // A host not already present is appended at the end, unless Password
                            // is null or empty, in which case nothing is added.
                            if (!IsFound)
                            {
                                if (!String.IsNullOrEmpty(Password) || !String.IsNullOrWhiteSpace(Password))
                                {
                                    String hostKey = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), System.Base64FormattingOptions.None);
                                    hDList.Add(HostDes.Trim() + "|" + hostKey);
                                }
                            }
                        }
                        else
                        {
                            // With no file yet, the list holds at most the one new entry, and
                            // WriteHostDescriptionsXML creates the file from it.
                            if (!String.IsNullOrEmpty(Password) || !String.IsNullOrWhiteSpace(Password))
                            {
                                String hostKey = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password), System.Base64FormattingOptions.None);
                                hDList.Add(HostDes.Trim() + "|" + hostKey);
                            }
                        }
                        // A completed pass leaves the retry loop.
                        break;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }

                try
                {
                    // Runs after every path that leaves the loop by break; an empty list still
                    // produces a file, with a NoHosts marker, and write errors are ignored.
                    WriteHostDescriptionsXML(hDList);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writing the HOstDescription
        /// </summary>
        /// <param name="hDList"></param>
        public static void WriteHostDescriptionsXML(List<string> hDList)
        {
            // The user element name is derived exactly as in AddToHostDescriptionXML, and other
            // users' elements are read before the file is deleted, because after deletion there is
            // nothing left to copy back.
            string sFilePath = App.dataPath + "\\HostDescriptions.xml";
            IniFile ini = new IniFile("RPCSettings.ini");
            var username = ini.Read("Username", "DesktopIconClick");
            String uName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
            uName = System.Xml.XmlConvert.EncodeName(uName);
            List<XmlNode> otherUsers = CommonUtilityFunctions.ReadOtherUsersElements(sFilePath, uName);
            try
            {
                if (File.Exists(sFilePath))
                {
                    // A failed delete is ignored; the XmlTextWriter below creates the file or
                    // overwrites an existing one.
                    File.Delete(sFilePath);
                }
            }
            catch (Exception) { }
            try
            {
                // Output shape: a RemotePC root holding the current user's element with one
                // HostDesc per entry, or a single NoHosts element when the list is empty, followed
                // by the other users' saved elements; "PC1|YWJjZA==" becomes HostDesc with
                // Hostname "PC1" and Hostkey "YWJjZA==".
                XmlTextWriter textWritter = new XmlTextWriter(sFilePath, System.Text.Encoding.UTF8);
                textWritter.Formatting = Formatting.Indented;
                textWritter.WriteStartDocument();
                textWritter.WriteStartElement("RemotePC");    //start of root element
                textWritter.WriteStartElement(uName);      // start of RPC element
                foreach (String hD in hDList)
                {
                    // Index 0 is the host name and index 1 the key; Base64 never contains '|', so
                    // the key can't be split further.
                    String[] hDContents = hD.Split('|');
                    textWritter.WriteStartElement("HostDesc");
                    textWritter.WriteAttributeString("Hostname", hDContents[0]);
                    textWritter.WriteAttributeString("Hostkey", hDContents[1]);
                    textWritter.WriteEndElement();
                }
                if (hDList.Count == 0)
                {
                    textWritter.WriteStartElement("NoHosts");
                    textWritter.WriteEndElement();
                }
                // Closes the current user's element before the other users are written, so they
                // become its siblings under the root.
                textWritter.WriteEndElement();
                foreach (XmlNode other in otherUsers)
                {
                    other.WriteTo(textWritter);
                }
                textWritter.WriteEndElement();
                textWritter.WriteEndDocument();
                textWritter.Flush();
                textWritter.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Remove button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Everything below runs only when the confirmation box returns true; otherwise the
            // dialog stays as it is.
            if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_TeyOutError, 3, Properties.strings.String_TonfOutError))
            {
                // The "RMV" sentinel tells whoever reads NewHostKey that the key was removed
                // rather than set.
                this.NewHostKey = "RMV";
                DialogResult = true;
                var username = ini.Read("Username", "DesktopIconClick");
                // The default key is the first four characters of the HostPT value in the user's
                // section, so that value must be at least 4 characters long; "ABCD-1234" gives
                // "ABCD", which is converted, AES-encrypted and saved as the access password with
                // IsDefaultkey set to 1.
                string hostName = ini.Read("HostPT", username).Substring(0, 4);
                ini.Write("IsDefaultkey", "1", "RegSettings");
                string pkeyHex = string.Empty;
                bool isCJK = false;
                pkeyHex = RPCRegitryAPIs.AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(hostName, ref isCJK));
                ini.Write("Access Password", pkeyHex, "RegSettings");
                ConfigIni.Write("Access Password", pkeyHex, "RegSettings");

                // Marks the user as having no personal key; for the "RemotePC" product the JSON
                // settings also turn key authentication off and clear the stored key.
                ini.Write("SetPersonalKey", "0", username);
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                    CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                }
                try
                {
                    // Check and close the notification if its in display queue already.
                    try
                    {
                        SystemNotification.Close();
                        SystemNotification = null;
                    }
                    catch (Exception)
                    { }

                    // Display notification about the Personal Key removal.
                    SystemNotification = new PersonalKeyNotification("RemotePC", Properties.strings.Strings_PKRemoved, NotificationType.Information, true);
                    SystemNotification.Show();

                    // Initialize Timer to close Notification.
                    if (SystemTrayNotificationCloseTimer == null)
                        SystemTrayNotificationCloseTimer = new System.Windows.Threading.DispatcherTimer();
                    SystemTrayNotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                    SystemTrayNotificationCloseTimer.IsEnabled = true;
                    SystemTrayNotificationCloseTimer.Tick += new EventHandler(ScreenshotNotificationClose);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ While SystemNotification [" + ex.ToString() + "]");
                }
                // DialogResult was set earlier, so Window_Closed records App._result as true.
                this.Close();
            }
        }

        /// <summary>
        /// ChangeButton click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // Same checks as SetButton_Click but length comes before the space check, so "ab "
            // shows the length message rather than the space message; long messages are not
            // truncated here.
            this.ErrorChangeKey.Text = "";
            if (String.IsNullOrEmpty(this.NewChangeHKey.Password.Trim()))
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = Properties.strings.String_EnterValidPK;
                return;
            }
            else if (this.NewChangeHKey.Password.Trim().Length < 4 || this.NewChangeHKey.Password.Trim().Length > 25)
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = Properties.strings.String_Key4to15Char;
                return;
            }
            else if (NewChangeHKey.Password.StartsWith(" ") || NewChangeHKey.Password.EndsWith(" "))
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = Properties.strings.String_EnterNewCompName;
                return;
            }
            else if (!NewChangeHKey.Password.Equals(ConfirmNewChangeHKey.Password))
            {
                this.ConfirmNewChangeHKey.Focus();
                this.ErrorChangeKey.Text = Properties.strings.String_KeyNoMatchTry;
                return;
            }
            // Trimming changes nothing at this point because end spaces were rejected above.
            this.NewHostKey = this.NewChangeHKey.Password.Trim();

            bool isCJK = false;
            // Uses the raw password, which equals the trimmed key by now; over 100 converted
            // characters is refused as in SetButton_Click.
            var tempKey = Utilities.ConvertToBase64ForPK(this.NewChangeHKey.Password, ref isCJK);
            if (tempKey.Length > 100)
            {
                NewChangeHKey.Focus();
                ErrorChangeKey.Text = "Personal Key is too long";
                return;
            }

            try
            {
                // Check and close the notification if its in display queue already.
                try
                {
                    SystemNotification.Close();
                    SystemNotification = null;
                }
                catch (Exception)
                { }

                // Display notification about the Personal Key update.
                SystemNotification = new PersonalKeyNotification("RemotePC", Properties.strings.Strings_PKUpdated, NotificationType.Information, true);
                SystemNotification.Show();

                // Initialize Timer to close Notification.
                if (SystemTrayNotificationCloseTimer == null)
                    SystemTrayNotificationCloseTimer = new System.Windows.Threading.DispatcherTimer();
                // Same seven-second single-shot closing as after Set, sharing the one timer.
                SystemTrayNotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                SystemTrayNotificationCloseTimer.IsEnabled = true;
                SystemTrayNotificationCloseTimer.Tick += new EventHandler(ScreenshotNotificationClose);
            }
            catch (Exception ec)
            {
                RPCSuiteLog.WriteLogFile("E @ While SystemNotification [" + ec.ToString() + "]");
            }
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Newchangehostkey password change event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewChangeHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Live check for the change box: space message first, then the 25-character upper
            // bound; no tooltip truncation in this variant.
            this.ErrorChangeKey.Text = "";
            if (NewChangeHKey.Password.StartsWith(" ") || NewChangeHKey.Password.EndsWith(" "))
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = Properties.strings.String_EnterNewCompName;
                this.ErrorChangeKey.ToolTip = String.Empty;
                return;
            }
            else if (NewChangeHKey.Password.Trim().Length > 25)
            {
                this.NewChangeHKey.Focus();
                this.ErrorChangeKey.Text = Properties.strings.String_Key4to15Char;
            }
        }

        /// <summary>
        /// Exit close event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Exit only hides the window, so ShowPersonalKey returns false while the instance
            // stays reusable; error texts are cleared so a reshown window starts clean.
            App._result = false;
            HidePersonalKey();
            this.Error.Text = string.Empty;
            this.Error.ToolTip = string.Empty;
            this.ErrorChangeKey.Text = string.Empty;
        }
        private void Exit_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse hover and keyboard focus both switch the close icon to its highlighted image,
            // and leaving or losing focus switches it back.
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void Exit_MouseLeave(object sender, MouseEventArgs e)
        {
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void Exit_GotFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void Exit_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        #region OK Mouse Events

        /// <summary>
        /// Confirmnewchangehkey password change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmNewChangeHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Unlike the other checks, the space test doesn't return, so when both apply the
            // length message replaces the space message; a 26-character key ending in a space
            // shows the length message.
            this.ErrorChangeKey.Text = "";
            if (ConfirmNewChangeHKey.Password.StartsWith(" ") || ConfirmNewChangeHKey.Password.EndsWith(" "))
            {
                this.ConfirmNewChangeHKey.Focus();
                this.ErrorChangeKey.Text = Properties.strings.String_EnterNewCompName;
                this.ErrorChangeKey.ToolTip = String.Empty;
            }
            if (ConfirmNewChangeHKey.Password.Trim().Length > 25)
            {
                ConfirmNewChangeHKey.Focus();
                ErrorChangeKey.Text = Properties.strings.String_Key4to15Char;
            }
        }

        /// <summary>
        /// Confirmnewhost change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmNewHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors NewHKey_PasswordChanged for the confirm box, including cutting messages over
            // 60 characters into the tooltip.
            this.Error.Text = String.Empty;
            this.Error.ToolTip = String.Empty;
            if (ConfirmNewHKey.Password.StartsWith(" ") || ConfirmNewHKey.Password.EndsWith(" "))
            {
                this.ConfirmNewHKey.Focus();
                this.Error.Text = Properties.strings.String_EnterNewCompName;
                this.Error.ToolTip = String.Empty;
                return;
            }
            else if (ConfirmNewHKey.Password.Trim().Length > 25)
            {
                ConfirmNewHKey.Focus();
                Error.Text = Properties.strings.String_Key4to15Char;
                if (this.Error.Text.Length > 60)
                {
                    this.Error.ToolTip = this.Error.Text.ToString();
                    this.Error.Text = this.Error.Text.ToString().Substring(0, 59) + "...";
                }
            }
        }


        #endregion

        /// <summary>
        /// Cancelbutton click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so Window_Closed records App._result as false.
            this.Close(); 
        }

        #region "Button Mouse events"

        /// <summary>
        /// Setbutton mouse enter event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Sets a process-wide override cursor, which stays in effect until the leave handler
            // or ShowPersonalKey resets it to Arrow.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }
        /// <summary>
        /// Setbutton mouse leave event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Removebutton mouse enter event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // A missing or unusable style resource is ignored, and the foreground is set to
                // white either way.
                var style = (Style)this.Resources["RPCRemoveButton"];
                RemoveButton.Style = style;
            }
            catch (Exception)
            { }
            RemoveButton.Foreground = new SolidColorBrush(Colors.White);
        }
        /// <summary>
        /// Removebutton mouse leave event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the foreground brush shown when the pointer is not over the button.
            RemoveButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 100, 94));
        }
        /// <summary>
        /// Removbutton Got keyboard focus event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Replacing the style with an empty one drops the hover style, and the brushes
                // below give the focused look: light text on a colored background, which
                // LostKeyboardFocus swaps back.
                RemoveButton.Style = new Style();
            }
            catch (Exception)
            { }
            RemoveButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            RemoveButton.Background = new SolidColorBrush(Color.FromArgb(255, 255, 99, 93));
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }
        /// <summary>
        /// Removebutton lost keyboard focus event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RemoveButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 99, 93));
            RemoveButton.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            // Also resets the override cursor set when focus arrived.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        #endregion

        /// <summary>
        /// Personal key control loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl1_Loaded(object sender, RoutedEventArgs e)
        {
            // All four boxes are emptied on load; focus and the default button, which Enter
            // activates, follow whichever panel is visible.
            this.NewHKey.Clear(); ConfirmNewHKey.Clear(); NewChangeHKey.Clear(); ConfirmNewChangeHKey.Clear();
            if (this.SetPersonalKey.Visibility == Visibility.Visible)
            {
                this.NewHKey.Focus();
                this.SetButton.IsDefault = true;
            }
            else
            {
                this.NewChangeHKey.Focus();
                this.ChangeButton.IsDefault = true;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Begin dragging the window
            try
            {
                // DragMove throws when the left button is no longer pressed, which is swallowed so
                // a quick click doesn't fault.
                DragMove();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Window closed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // DialogResult is true only after Set, Change or Remove, so any other way of
                // closing yields false; HidePersonalKey then releases ShowPersonalKey's loop, and
                // failures are logged.
                App._result = DialogResult == true;
                HidePersonalKey();
                this.Error.Text = string.Empty;
                this.Error.ToolTip = string.Empty;
                this.ErrorChangeKey.Text = string.Empty;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while closing PersonalKey window [" + ex.ToString() + "]");
            }
        }
    }
}
