/*
 * Shows a borderless prompt that asks for a host's personal key, for the host's OS username and
 * password, or for either one, checks the input on OK, and hands the result back through public
 * fields and DialogResult. The four-argument constructor picks the layout from string codes and
 * restores the per-host remember box from HostDescRM.xml. The Advanced toggle and
 * OnRenderSizeChanged switch between the key layout at height 260 and the credentials layout at
 * 400 while keeping the window in place. KeyOk_Click writes ini flags and, when asked to remember,
 * calls the static Add methods. Each Add method rebuilds the current account's host list under
 * _lockObject and passes it to a Write method, which deletes the whole XML file, rewrites it, and
 * copies the other accounts' elements through unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

using System.Threading;
using System.Net.Sockets;

using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Window to be prompted for entering the Host key
    /// </summary>
    public partial class PromptForHostKey : Window
    {
        /// <summary>
        /// Entered key
        /// </summary>
        public string NewHostKey = string.Empty;
        /// <summary>
        /// Hold the accepted input after a true DialogResult. The key path clears both credential
        /// fields, and each credentials path clears NewHostKey, so a successful OK leaves only one
        /// kind of value filled.
        /// </summary>
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;
        /// <summary>
        /// Keeps the raw hostOS1 code given to the four-argument constructor. Only "1" and "2"
        /// change the header text.
        /// </summary>
        public string HostOS = string.Empty;

        /// <summary>
        /// Static, so every instance shares it. KeyOk_Click sets it to true when it saves
        /// credentials, and nothing in this class sets it back to false.
        /// </summary>
        public static bool bAWL = false;

        /// <summary>
        /// Full, untruncated host description. It is the key into HostDescriptions.xml and
        /// HostDescRM.xml, even when the visible label is shortened.
        /// </summary>
        string HD = string.Empty;
        /// <summary>
        /// Settings file used by the OK handler and the save-credentials boxes. The static methods
        /// open their own IniFile, because they have no instance.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");

        /// <summary>
        /// Constructor
        /// </summary>
        public PromptForHostKey()
        {
            // Unlike the overloads below, this constructor leaves the render mode and the window
            // icon as they are.
            InitializeComponent();
            Error.Text = "";
            NewHKey.Focus();
        }

        /// <summary>
        /// Ends the wait loop in ShowPromptForHostKey. Only HidePromptForHostKey sets it to true.
        /// </summary>
        private bool _hideRequest = false;
        /// <summary>
        /// Static, so it serializes the read, rebuild and rewrite of both XML files across all
        /// instances. The Write methods take no lock themselves and rely on the Add methods holding
        /// this one.
        /// </summary>
        public static readonly object _lockObject = new object();
        private UIElement _parent;
        public void SetParent(UIElement parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Constructor overload with host description param
        /// </summary>
        /// <param name="HostDesc">Host Description</param>
        public PromptForHostKey(string HostDesc)
        {
            //Software rendering to reduce memory usage
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            // The SoftwareOnly value set just above applies to the whole process, not only to this
            // window, and it stays in effect after the window closes.
            InitializeComponent();
            // Must be attached before the window is shown. SourceInitialized is raised once, when
            // the window handle is created, so a later subscription would never run.
            SourceInitialized += WindowIconHelper.RemoveIcon;
            // HD keeps the full text, while the label is cut to 17 characters plus "...". A
            // 25-character name shows as 20 characters, and a name of exactly 20 is shown whole.
            // This overload sets no tooltip.
            HD = HostName.Text = HostDesc;
            if (HostName.Text.Length > 20)
            {
                HostName.Text = HostDesc.Substring(0, 17) + "...";
            }
            Error.Text = "";
            NewHKey.Focus();
        }


        /// <summary>
        /// Shows an already built window and holds the caller in a loop instead of a modal dialog.
        /// Each pass invokes an empty delegate at Background priority, which lets dispatcher work
        /// queued at higher priority run first, then sleeps 20 ms. The loop ends when
        /// HidePromptForHostKey sets _hideRequest or the dispatcher starts shutting down. The
        /// method then returns App._result, which this class does not set.
        /// </summary>
        public Boolean ShowPromptForHostKey(string HostDesc, string errorMsg)
        {
            HD = HostName.Text = HostDesc;
            if (HostName.Text.Length > 20)
            {
                HostName.Text = HostDesc.Substring(0, 17) + "...";
                HostName.ToolTip = HD;
            }
            Error.Text = errorMsg;
            this.Visibility = Visibility.Visible;
            NewHKey.Focus();
            // Reset on every call, so a window reused for a second prompt does not return at once
            // because of an earlier hide.
            _hideRequest = false;
            while (!_hideRequest)
            {
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                    break;
                this.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                // let processor time slot for the main window
                Thread.Sleep(20);
            }            
            return App._result;


        }

        /// <summary>
        /// Sets the flag that the loop above polls. The window is hidden rather than closed, so
        /// ShowPromptForHostKey can show the same instance again.
        /// </summary>
        private void HidePromptForHostKey()
        {
            _hideRequest = true;
            this.Visibility = Visibility.Hidden;           
        }


        //Prompt for only the personal key, only the OS credentials, or both.
        public PromptForHostKey(string HostDesc, string errorMsg, string showPKUI, string hostOS1)
        {
            //Software rendering to reduce memory usage
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            SourceInitialized += WindowIconHelper.RemoveIcon;

            // In every mode the credentials grid starts hidden. In mode "2" it only appears
            // through the Advanced toggle, which moves the window to height 400.
            WindowsAuthenticationGrid.Visibility = Visibility.Hidden;

            WindowsAuthenticationGrid.Margin = new Thickness(20, 90, 20, 0);

            AdvancedButton.Visibility = Visibility.Hidden;
            AdvancedButton1.Visibility = Visibility.Hidden;
            HostOS = hostOS1;
            RPCSuiteLog.WriteLogFile("Host OS Value: " + HostOS.ToString());

            Error.Text = "";
            HD = HostName.Text = HostDesc;
            if (HostName.Text.Length > 20)
            {
                HostName.Text = HostDesc.Substring(0, 17) + "...";
                HostName.ToolTip = HD;
            }

            Error.Text = errorMsg;
            // A hostOS1 of "2" or "1" sets both credential headers to one of two fixed texts. Any
            // other value keeps the header text defined in the markup.
            if (hostOS1 == "2")
            {
                WAHeader.Text = "Enter valid Mac credentials";
                WAHeader1.Text = "Enter valid Mac credentials";
            }
            else if (hostOS1 == "1")
            {
                WAHeader.Text = "Enter valid Windows credentials";
                WAHeader1.Text = "Enter valid Windows credentials";
            }

            //showPKUI = "2" - user should provide PK, advanced settings button is shown.
            if (showPKUI == "2")
            {
                AdvancedButton.Visibility = Visibility.Visible;
                AdvancedButton1.Visibility = Visibility.Visible;
                NewHKey.IsEnabled = true;
                NewHKey.Focus();
            }
            //showPKUI = "1" - user should provide PK only.
            else if (showPKUI == "1")
            {
                WindowsAuthenticationGrid.Visibility = Visibility.Hidden;
                AdvancedButton.Visibility = Visibility.Hidden;
                AdvancedButton1.Visibility = Visibility.Hidden;
                // Mode "1" shrinks the key area and sets the window height to 230. This is not the
                // 260 that the Advanced handlers treat as collapsed, but the Advanced buttons are
                // hidden in this mode anyway.
                PKGrid.Height = 60;
                this.Height = 230;
                NewHKey.IsEnabled = true;
                NewHKey.Focus();
            }
            //user should provide only WindowsUsername and WindowsPassword
            else 
            {
                // Any showPKUI other than "1" or "2", including null or empty, gives the
                // credentials-only layout. The key area is hidden and the key box disabled, so
                // KeyOk_Click takes its credentials branch and reads the fields of
                // WindowsAuthenticationGrid1.
                this.Height = 305;
                PKGrid.Visibility = Visibility.Hidden;
                WindowsAuthenticationGrid.Visibility = Visibility.Hidden;
                WindowsAuthenticationGrid1.Visibility = Visibility.Visible;
                NewHKey.IsEnabled = false;
                this.Focusable = true;
                WAUsernameTB1.Focusable = true;               
                WAUsernameTB1.Focus();
            }




            // Restores the remember box from HostDescRM.xml, looking up the full description HD. A
            // stored "1" checks the box and any other non-empty value unchecks it. A host that is
            // missing leaves remKey null, so the box keeps its markup state.
            Dictionary<string, string> HDString = new Dictionary<string, string>();
            CommonUtilityFunctions.ReadHostDescRMXML(out HDString);
            string remKey = string.Empty;
            if (HDString.Count > 0)
            {
                HDString.TryGetValue(HD, out remKey);
                if (!string.IsNullOrEmpty(remKey))
                {
                    if (remKey == "1")
                    {
                        RememberMe_CheckBox.IsChecked = true;
                    }
                    else
                        RememberMe_CheckBox.IsChecked = false;
               }    
            }
        }

        /// <summary>
        /// handles mouse down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Rewrites a typed username into a domain-and-user form for NewWinUser. The domain keeps
        /// only the text before its first dot, and domain and user are joined with two backslash
        /// characters: the verbatim @"\\" and the escaped "\\\\" both produce two. Only the first
        /// two backslash-separated parts are used. Plain names and the empty string come back
        /// unchanged.
        /// </summary>
        private string IsdomainAvailable(string username)
        {
            RPCSuiteLog.WriteLogFile("Before IsdomainAvailable: " + username.ToString());
            string finalUserName = username;
            string userName = string.Empty;
            string domainName = string.Empty;
            string[] strUserName = finalUserName.Split(new Char[] { '\\' });
            if (!string.IsNullOrEmpty(finalUserName))
            {
                strUserName = finalUserName.Split(new Char[] { '\\' });
                if (strUserName.Length > 1)
                {
                    domainName = strUserName[0] == null ? string.Empty : strUserName[0];
                    userName = strUserName[1] == null ? string.Empty : strUserName[1];
                    if (domainName.Contains(".") && domainName.Length > 1)
                    {
                        string[] domainParts = domainName.Split(new Char[] { '.' });
                        if (domainParts.Length > 1)
                        {
                            domainName = domainParts[0] == null ? string.Empty : domainParts[0];
                            finalUserName = domainName + @"\\" + userName;
                        }

                    }
                    finalUserName = domainName + @"\\" + userName;
                }
                else
                {
                    finalUserName = strUserName[0] == null ? string.Empty : strUserName[0];
                    if (finalUserName.Contains("@"))
                    {
                        string[] emailParts = finalUserName.Split(new Char[] { '@' });
                        if (emailParts.Length > 1)
                        {
                            string tempUserName = string.Empty;
                            tempUserName = emailParts[0] == null ? string.Empty : emailParts[0];
                            finalUserName = emailParts[0] == null ? string.Empty : emailParts[0];
                            if (emailParts[1].Contains("."))
                            {
                                string[] emailDomainParts = emailParts[1].Split(new Char[] { '.' });
                                if (emailDomainParts.Length > 1)
                                {
                                    domainName = emailDomainParts[0] == null ? string.Empty : emailDomainParts[0];
                                    finalUserName = domainName + "\\\\" + tempUserName;
                                }
                            }
                            else
                            {
                                domainName = emailParts[1] == null ? string.Empty : emailParts[1];
                                finalUserName = domainName + "\\\\" + tempUserName;
                            }

                        }
                    }
                }
            }
            RPCSuiteLog.WriteLogFile("After IsdomainAvailable: " + finalUserName.ToString());
            return finalUserName;
        }

        /// <summary>
        /// Handle click event of OK button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyOk_Click(object sender, RoutedEventArgs e)
        {
            // Checks the inputs the current layout shows, copies them into the public fields and
            // into App, saves them if asked, then closes with DialogResult true. Each failed check
            // shows a message, focuses the field and returns with the window still open.
            Error.Text = "";
            e.Handled = true;
            // The ini flag follows the remember box and is written before any input check, so it
            // is stored even when the click ends early on a failed check. RememberKey is written
            // when the key box is enabled and visible, and SaveWinCred is written otherwise.
            if (RememberMe_CheckBox.IsChecked == true)
            {
                if (NewHKey.IsEnabled == true && PKGrid.Visibility == Visibility.Visible)
                { ini.Write("RememberKey", "1", "Advanced Settings"); }
                else
                { ini.Write("SaveWinCred", "1", "Advanced Settings"); }
            }
            else
            {
                if (NewHKey.IsEnabled == true && PKGrid.Visibility == Visibility.Visible)
                {ini.Write("RememberKey", "0", "Advanced Settings");}
                else
                { ini.Write("SaveWinCred", "0", "Advanced Settings"); }
            }
                
            if (NewHKey.IsEnabled == true && PKGrid.Visibility == Visibility.Visible)
            {
                if (string.IsNullOrEmpty(NewHKey.Password.Trim()))
                {
                    NewHKey.Focus();
                    Error.Text = "Enter valid Personal Key";
                    Error.Visibility = Visibility.Visible;
                    return;
                }
                else
                {
                    // This branch is only reached with PKGrid visible, so the test rejects trimmed
                    // lengths under 4 or over 15. For example, "abc" (3) is refused, while "abcd"
                    // (4) and a 15-character key pass.
                    if (NewHKey.Password.Trim().Length < 4 || NewHKey.Password.Trim().Length > 15 && PKGrid.Visibility == Visibility.Visible)
                        
                    {
                        NewHKey.Focus();                        
                        Error.Text = "Personal Key should be between 4 to 15 characters";
                        Error.Visibility = Visibility.Visible;
                        return;
                    }
                    NewHostKey = NewHKey.Password.Trim();
                    NewWinUser = string.Empty;
                    NewWinPass = string.Empty;
                    // Reads back the RememberKey flag that this handler wrote from the remember
                    // box at its start.
                    if(ini.Read("RememberKey", "Advanced Settings") == "1")
                    {
                        // The empty user and password make AddToHostDescriptionXML store a key
                        // entry for HD.
                        AddToHostDescriptionXML(HD, NewHostKey, NewWinUser, NewWinPass);
                    }
                }
            }
            else
            {
               // Runs whenever the key box is disabled or its grid is hidden. The expanded
               // Advanced layout uses WindowsAuthenticationGrid, and the credentials-only layout
               // uses WindowsAuthenticationGrid1. If neither is visible, no field is read and the
               // dialog still closes with a true result.
               if (WindowsAuthenticationGrid.Visibility == Visibility.Visible)
               {
                if (string.IsNullOrEmpty(WAUsernameTB.Text.Trim()))
                {
                    Error.Text = "Enter a valid username";
                    Error.Visibility = Visibility.Visible;
                    WAUsernameTB.Focus();
                    return;
                }
                //Send domain name along with the user name
                NewWinUser = WAUsernameTB.Text.Trim();                
                // NewWinUser gets the rewritten domain form, while App.windowsUsername keeps the
                // trimmed text as typed. The username is copied before the password is checked, so
                // a failed password check leaves both already set.
                NewWinUser = IsdomainAvailable(NewWinUser);
                ObriTo.App.windowsUsername = WAUsernameTB.Text.Trim();
                if (string.IsNullOrEmpty(WAPasswordTB.Password.Trim()))
                {
                    WAPasswordTB.Focus();
                    Error.Text = "Enter a valid password";
                    Error.Visibility = Visibility.Visible;
                    return;
                }
                NewWinPass = WAPasswordTB.Password.Trim();
                ObriTo.App.windowsPassword = WAPasswordTB.Password.Trim();
                NewHostKey = string.Empty;
                // Credentials are saved when the remember box is checked; the SaveWinCred flag is
                // not consulted. The saved user is the rewritten domain form.
                if (RememberMe_CheckBox.IsChecked == true)
                {
                bAWL = true;
                AddToHostDescriptionXML(HD, NewHostKey, NewWinUser, NewWinPass);
                }
               }
               else if (WindowsAuthenticationGrid1.Visibility == Visibility.Visible)
               {
                   if (string.IsNullOrEmpty(WAUsernameTB1.Text.Trim()))
                   {
                       Error.Text = "Enter a valid username";
                       Error.Visibility = Visibility.Visible;
                       WAUsernameTB1.Focus();
                       return;
                   }
                   //Send domain name along with the user name
                   NewWinUser = WAUsernameTB1.Text.Trim();
                   // Same steps as the branch above, applied to the fields of the credentials-only
                   // layout.
                   NewWinUser = IsdomainAvailable(NewWinUser);
                   ObriTo.App.windowsUsername = WAUsernameTB1.Text.Trim();
                   if (string.IsNullOrEmpty(WAPasswordTB1.Password.Trim()))
                   {
                       WAPasswordTB1.Focus();
                       Error.Text = "Enter a valid password";
                       Error.Visibility = Visibility.Visible;
                       return;
                   }
                   NewWinPass = WAPasswordTB1.Password.Trim();
                   ObriTo.App.windowsPassword = WAPasswordTB1.Password.Trim();
                   NewHostKey = string.Empty;
                   if (RememberMe_CheckBox.IsChecked == true)
                   {
                    bAWL = true;
                    AddToHostDescriptionXML(HD, NewHostKey, NewWinUser, NewWinPass);
                   }
               }
            }
            // The per-host remember flag, "1" or "0", is written to HostDescRM.xml on every OK
            // that gets this far, whatever the input mode. The four-argument constructor reads
            // this flag back.
            if (RememberMe_CheckBox.IsChecked == true)
                AddToHostDescriptionRMXML(HD, "1");
            else
                AddToHostDescriptionRMXML(HD, "0");
            // A true DialogResult tells a ShowDialog caller that the public fields hold accepted
            // input.
            DialogResult = true;
            Close();
            Closed += PromptForHostKey_Closed;
        }

        private void PromptForHostKey_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// To Add to Host Description XML
        /// </summary>
        /// <param name="HostDes"></param>
        /// <param name="Password"></param>
        public static void AddToHostDescriptionXML_Base64(string HostDes, string Password, string WinUser, string WinPass)
        {
            // Same rebuild as AddToHostDescriptionXML, but values are stored as plain Base64 of
            // their UTF-8 bytes instead of going through AesHostKeyEncrypt. Existing nodes are
            // read by attribute count: exactly two means host and key, more than two means host,
            // user and password. A matching host with credentials is written as three parts here,
            // not four.
            lock (_lockObject)
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                List<string> hDList = new List<string>();
                try
                {
                    XmlDocument root = new XmlDocument();
                    // A null resolver means loading resolves no external resources such as DTDs.
                    root.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        root.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList xNodeList = root.SelectNodes(@"/RemotePC");
                        string userName = string.Empty;
                        string encodedName = string.Empty;
                        string usernameStr = string.Empty;
                        string hostKey = string.Empty;

                        XmlNode xNode = xNodeList[0];
                        string username = ini.Read("Username", "DesktopIconClick");
                        // The account element name is the Base64 of the UTF-8 ini username, made
                        // into a valid XML name by EncodeName.
                        string username64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                        username64 = XmlConvert.EncodeName(username64);

                        XmlNode Node = xNode.SelectSingleNode(username64);

                        bool matchingHD = false;
                        if (Node != null && Node.HasChildNodes)
                        {
                            foreach (XmlNode node in Node.ChildNodes)
                            {
                                if (node.Attributes.Count >= 2)
                                {
                                    //check duplicate save
                                    string hd = string.Empty;
                                    // Host names are compared after trimming both sides, and the
                                    // comparison is case-sensitive.
                                    if (HostDes.Trim() == node.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (!string.IsNullOrEmpty(Password))
                                        {
                                            // Base64 without line breaks: the key "abcd" is stored
                                            // as "YWJjZA==".
                                            string pwd = Convert.ToBase64String(Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                                hd = HostDes.Trim() + "|" + pwd;

                                        }
                                        else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                        {
                                            string w_user = Convert.ToBase64String(Encoding.UTF8.GetBytes(WinUser), Base64FormattingOptions.None);
                                            string w_pass = Convert.ToBase64String(Encoding.UTF8.GetBytes(WinPass), Base64FormattingOptions.None);
                                            hd = HostDes.Trim() + "|" + w_user + "|" + w_pass;
                                        }
                                        else
                                        {
                                            // With no key and no complete credential pair, the
                                            // matching host becomes "host|", which keeps it in the
                                            // file with an empty key.
                                            string hoskey = string.Empty;
                                            hd = HostDes.Trim() + "|" + hoskey;
                                        }
                                        matchingHD = true;
                                    }
                                    else if (node.Attributes.Count == 2 && !string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                    {
                                        hd = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                    }
                                    else if (node.Attributes.Count > 2)
                                    {
                                        if (!string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                        {
                                            hd = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(hd))
                                    {
                                        hDList.Add(hd);
                                    }

                                }
                            }
                        }

                        // A host not found among the existing nodes is appended after all of them.
                        if (!matchingHD)
                        {
                            if (!string.IsNullOrEmpty(Password))
                                hDList.Add(HostDes.Trim() + "|" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Password),Base64FormattingOptions.None));
                            else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                            {
                                string w_user = Convert.ToBase64String(Encoding.UTF8.GetBytes(WinUser), Base64FormattingOptions.None);
                                string w_pass = Convert.ToBase64String(Encoding.UTF8.GetBytes(WinPass), Base64FormattingOptions.None);

                                hDList.Add(HostDes.Trim() + "|" + w_user + "|" + w_pass);
                            }
                            else

                            {
                                string wu = string.Empty, wp = string.Empty;
                                hDList.Add(HostDes.Trim() + "|" + wu + "|" + wp);
                            }
                        }
                    }
                    else
                    {
                        // With no file yet, the rebuilt list holds only this one entry.
                        if (!string.IsNullOrEmpty(Password))
                            hDList.Add(HostDes.Trim() + "|" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None));
                        else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                        {
                            string w_user = Convert.ToBase64String(Encoding.UTF8.GetBytes(WinUser), Base64FormattingOptions.None);
                            string w_pass = Convert.ToBase64String(Encoding.UTF8.GetBytes(WinPass), Base64FormattingOptions.None);

                            hDList.Add(HostDes.Trim() + "|" + w_user + "|" + w_pass);
                        }
                        else
                        {
                            string wu = string.Empty, wp = string.Empty;
                            hDList.Add(HostDes.Trim() + "|" + wu + "|" + wp);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
                // The write runs even if reading failed, using whatever entries were collected
                // before the error. Errors from both steps are swallowed, so callers get no sign
                // of failure.
                try
                {
                    WriteHostDescriptionsXML(hDList);
                }
                catch (Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// Rebuilds the current account's host list with one entry for HostDes and rewrites
        /// HostDescriptions.xml. Entries are pipe-joined strings whose part count tells
        /// WriteHostDescriptionsXML which attributes to write: host|key, host|user|pass or
        /// host||user|pass. The new value is chosen in this order: a non-empty Password, then a
        /// user and password that are both non-empty, else an empty entry.
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes, string Password, string WinUser, string WinPass)
        {
            lock (_lockObject)
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                List<string> hDList = new List<string>();
                try
                {
                    XmlDocument root = new XmlDocument();
                    root.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        root.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList xNodeList = root.SelectNodes(@"/RemotePC");
                        string userName = string.Empty;
                        string encodedName = string.Empty;
                        string usernameStr = string.Empty;
                        string hostKey = string.Empty;

                        // Takes the first root element found. If the file has none, the lookup
                        // below throws, the catch leaves hDList empty, and the write still runs,
                        // so no hosts remain for this account.
                        XmlNode xNode = xNodeList[0];
                        string username = ini.Read("Username", "DesktopIconClick");
                        string username64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                        username64 = XmlConvert.EncodeName(username64);

                        // The encoded name is used as an XPath child step, selecting this
                        // account's element among the per-account children of the root.
                        XmlNode Node = xNode.SelectSingleNode(username64);

                        bool matchingHD = false;
                        // Every existing HostDesc is copied back except the one matching HostDes,
                        // which is replaced in place, so the host keeps its position. Nodes with
                        // fewer than two attributes are dropped.
                        if (Node != null && Node.HasChildNodes)
                        {
                            foreach (XmlNode node in Node.ChildNodes)
                            {
                                if (node.Attributes.Count >= 2)
                                {
                                    //check duplicate save
                                    string hd = string.Empty;
                                    if (HostDes.Trim() == node.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (!string.IsNullOrEmpty(Password))
                                        {
                                            string pwd = RPCRegitryAPIs.AesHostKeyEncrypt(Password);
                                            hd = HostDes.Trim() + "|" + pwd;

                                        }
                                        else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                        {
                                            string w_user = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                            string w_pass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                                // The empty second part makes a four-part entry, so
                                                // the writer emits an empty Hostkey before
                                                // Hostwinuser and Hostwinpass. A host added new with
                                                // credentials further down gets three parts and no
                                                // Hostkey attribute.
                                                hd = HostDes.Trim() + "|" + "" + "|" + w_user + "|" + w_pass;
                                        }
                                        else
                                        {
                                            string hoskey = string.Empty;
                                            hd = HostDes.Trim() + "|" + hoskey;
                                        }
                                        matchingHD = true;
                                    }
                                    else if (node.Attributes.Count == 3 && node.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                    {
                                        // Nodes from WriteHostDescriptionsXML always carry
                                        // IsEnabled as well, so a key entry has three attributes.
                                        // Stored values are copied as they are, without being
                                        // encrypted again. A three-attribute node with an empty
                                        // Hostkey is dropped.
                                        hd = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                    }
                                    else if (node.Attributes.Count > 3)
                                    {
                                        if (!string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                        {
                                            // Nodes with more than three attributes are copied
                                            // back as three parts, so any Hostkey they carried is
                                            // not kept.
                                            hd = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(hd))
                                    {
                                        hDList.Add(hd);
                                    }

                                }
                            }
                        }

                        if (!matchingHD)
                        {
                            // The same priority as for a matching host applies: a key first, then
                            // a complete user and password pair, else an entry with empty user and
                            // password.
                            if (!string.IsNullOrEmpty(Password))
                                hDList.Add(HostDes.Trim() + "|" + RPCRegitryAPIs.AesHostKeyEncrypt(Password));
                            else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                            {
                                string w_user = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                string w_pass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);

                                hDList.Add(HostDes.Trim() + "|" + w_user + "|" + w_pass);
                            }
                            else

                            {
                                string wu = string.Empty, wp = string.Empty;
                                hDList.Add(HostDes.Trim() + "|" + wu + "|" + wp);
                            }
                        }
                    }
                    else
                    {
                        // With no file yet, the rebuilt list holds only the new entry.
                        if (!string.IsNullOrEmpty(Password))
                            hDList.Add(HostDes.Trim() + "|" + RPCRegitryAPIs.AesHostKeyEncrypt(Password));
                        else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                        {
                            string w_user = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                            string w_pass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);

                            hDList.Add(HostDes.Trim() + "|" + w_user + "|" + w_pass);
                        }
                        else
                        {
                            string wu = string.Empty, wp = string.Empty;
                            hDList.Add(HostDes.Trim() + "|" + wu + "|" + wp);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
                // The write runs even if reading failed, using the entries collected so far.
                // Errors from both steps are swallowed here.
                try
                {
                    WriteHostDescriptionsXML(hDList);
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Replaces HostDescriptions.xml with one element for the current account, holding one
        /// HostDesc per entry, followed by the other accounts' elements as they were read. Part
        /// count decides the attributes: 4 gives Hostkey, Hostwinuser and Hostwinpass; 3 gives
        /// Hostwinuser and Hostwinpass; 2 gives Hostkey. Every HostDesc also gets IsEnabled "1".
        /// The method takes no lock of its own.
        /// </summary>
        public static void WriteHostDescriptionsXML(List<string> hDList)
        {
            //HostDescriptions.xml
            string fileLocation = App.dataPath + "\\HostDescriptions.xml";
            IniFile ini = new IniFile("RPCSettings.ini");
            string username = ini.Read("Username", "DesktopIconClick");
            string username64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
            username64 = XmlConvert.EncodeName(username64);
            // Other accounts must be read before the file is deleted below; reading them
            // afterwards would find nothing to keep.
            List<XmlNode> otherAccounts = CommonUtilityFunctions.ReadOtherUsersElements(fileLocation, username64);
            try
            {
                if (File.Exists(fileLocation))
                {
                    File.Delete(fileLocation);
                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                // The writer creates the file, or overwrites it if the delete above failed. Errors
                // stop the write and are swallowed.
                XmlTextWriter writer = new XmlTextWriter(fileLocation, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("RemotePC");
                writer.WriteStartElement(username64);
                foreach (string hd in hDList)
                {
                    string userName = string.Empty;
                    string encodedName = string.Empty;
                    string hostDes = string.Empty;
                    string hostKey = string.Empty;
                    // Entries are split on '|', so a host description must not contain that
                    // character, or its parts land in the wrong attributes.
                    string[] arr1 = hd.Split(new char[] { '|' });
                    writer.WriteStartElement("HostDesc");
                    writer.WriteAttributeString("Hostname", arr1[0]);
                    // A four-part entry fails both of the tests below, so it gets only these three
                    // attributes besides Hostname and IsEnabled.
                    if (arr1.Length == 4)
                    {
                        writer.WriteAttributeString("Hostkey", arr1[1]);
                        writer.WriteAttributeString("Hostwinuser", arr1[2]);
                        writer.WriteAttributeString("Hostwinpass", arr1[3]);
                    }
                    if (arr1.Length == 3)
                    {
                        writer.WriteAttributeString("Hostwinuser", arr1[1]);
                        writer.WriteAttributeString("Hostwinpass", arr1[2]);
                    }
                    else if (arr1.Length == 2)
                    {
                        writer.WriteAttributeString("Hostkey", arr1[1]);
                    }
                    writer.WriteAttributeString("IsEnabled", "1");
                    writer.WriteEndElement();

                }
                // An empty list writes a NoHosts element in place of any HostDesc.
                if (hDList.Count == 0)
                {
                    writer.WriteStartElement("NoHosts");
                    writer.WriteEndElement();
                }
                // Closes the account element before the other accounts are copied, so they become
                // its siblings under the root.
                writer.WriteEndElement();
                foreach (XmlNode other in otherAccounts)
                {
                    other.WriteTo(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Same rebuild pattern for HostDescRM.xml, where each entry is host|flag. With A|1 and B|0
        /// stored, a call for B with "1" writes A|1 and B|1, and a call for a new host C appends
        /// C|1. An empty RememberKey drops the matching host and adds nothing in its place.
        /// </summary>
        public static void AddToHostDescriptionRMXML(string HostDes, string RememberKey)
        {
            lock (_lockObject)
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                List<string> hDList = new List<string>();
                try
                {
                    XmlDocument root = new XmlDocument();
                    root.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescRM.xml"))
                    {
                        root.Load(App.dataPath + "HostDescRM.xml");
                        XmlNodeList xNodeList = root.SelectNodes(@"/RemotePC");
                        string userName = string.Empty;
                        string encodedName = string.Empty;

                        XmlNode xNode = xNodeList[0];
                        string username = ini.Read("Username", "DesktopIconClick");
                        string username64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                        username64 = XmlConvert.EncodeName(username64);

                        XmlNode Node = xNode.SelectSingleNode(username64);

                        bool matchingHD = false;
                        if (Node != null && Node.HasChildNodes)
                        {
                            foreach (XmlNode node in Node.ChildNodes)
                            {
                                if (node.Attributes.Count >= 2)
                                {
                                    //check duplicate save
                                    string hd = string.Empty;
                                    // The matching host is replaced by the new flag. Other nodes
                                    // are kept only if they have exactly two attributes, Hostname
                                    // and RememberKey as this file's writer produces them, and a
                                    // non-empty flag.
                                    if (HostDes.Trim() == node.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (!string.IsNullOrEmpty(RememberKey))
                            {
                                            hd = HostDes.Trim() + "|" + RememberKey;

                            }
                                        matchingHD = true;
                        }
                                    else if (node.Attributes.Count == 2 && !string.IsNullOrEmpty(node.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                        {
                                        hd = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("RememberKey").Value.Trim();
                        }

                                    if (!string.IsNullOrEmpty(hd))
                        {
                                        hDList.Add(hd);
                        }

                    }
                    }
                        }

                        if (!matchingHD)
                        {
                            if (!string.IsNullOrEmpty(RememberKey))
                                hDList.Add(HostDes.Trim() + "|" + RememberKey);
                        }
                }
                    else
                    {
                        // With no file yet, the list holds only the new host's flag.
                        if (!string.IsNullOrEmpty(RememberKey))
                            hDList.Add(HostDes.Trim() + "|" + RememberKey);
                        
                    }
                }
                catch (Exception ex)
                {

                }
                try
                {
                    // Runs even after a read error, with the entries gathered so far. Its errors
                    // are swallowed.
                    WriteHostDescriptionsRMXML(hDList);
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Writes HostDescRM.xml in the same layout as WriteHostDescriptionsXML, except that each
        /// HostDesc has only Hostname and RememberKey, taken from the two parts of a "host|flag"
        /// entry. Every entry must therefore contain a '|'.
        /// </summary>
        public static void WriteHostDescriptionsRMXML(List<string> hDList)
        {
            string fileLocation = App.dataPath + "\\HostDescRM.xml";
            IniFile ini = new IniFile("RPCSettings.ini");
            string username = ini.Read("Username", "DesktopIconClick");
            string username64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
            username64 = XmlConvert.EncodeName(username64);
            // Read before the delete below, for the same reason as in WriteHostDescriptionsXML.
            List<XmlNode> otherAccounts = CommonUtilityFunctions.ReadOtherUsersElements(fileLocation, username64);
            try
            {
                if (File.Exists(fileLocation))
                {
                    File.Delete(fileLocation);
                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                XmlTextWriter writer = new XmlTextWriter(fileLocation, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("RemotePC");
                writer.WriteStartElement(username64);
                foreach (string hd in hDList)
                {
                    string userName = string.Empty;
                    string encodedName = string.Empty;
                    string hostDes = string.Empty;
                    string hostKey = string.Empty;
                    string[] arr1 = hd.Split(new char[] { '|' });
                    writer.WriteStartElement("HostDesc");
                    writer.WriteAttributeString("Hostname", arr1[0]);
                    writer.WriteAttributeString("RememberKey", arr1[1]);
                    writer.WriteEndElement();
                }
                if (hDList.Count == 0)
                {
                    writer.WriteStartElement("NoHosts");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                foreach (XmlNode other in otherAccounts)
                {
                    other.WriteTo(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Click event handler for Cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result means nothing was accepted. The result fields keep their earlier
            // values, and no file is written.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Handles Password Changed event of NewHostKey
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each keystroke resets the key label and clears the error. A warning appears as soon
            // as the trimmed key passes 15 characters; the lower limit of 4 is only checked on OK.
            KeyTextBlock.Text = "Enter Personal Key";
            KeyTextBlock.Foreground = Brushes.Black;
            Error.Text = "";
            if (NewHKey.Password.Trim().Length > 15)
                    {
                        NewHKey.Focus();
                        Error.Text = "Personal Key should be between 4 to 15 characters";
                    }
        }

        private void KeyOk_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so the hand set here stays until a
            // leave handler resets it. Both handlers skip the change while the window shows the
            // wait cursor.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void KeyOk_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the arrow under the same wait-cursor rule as the enter handler.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void KeyCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same cursor rule as for the OK button.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void KeyCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void Help_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            // The tooltip is only attached once the pointer first enters the help control.
            PersonalKeyHelp.ToolTip = "Forgot your Personal Key? \nLearn more on how to reset it.";
        }

        private void Help_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page for a forgotten key through Process.Start. A failure to start it
            // is not caught here.
            System.Diagnostics.Process.Start("https://help.vendor.example/faq.htm#34");
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears any key left from earlier input each time the window loads, then focuses the
            // key box.
            NewHKey.Clear();
            NewHKey.Focus();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the user move the window by dragging it. DragMove throws
                // InvalidOperationException if the left button is no longer down, and that is
                // swallowed here.
                DragMove();
            }
            catch (Exception ex)
            {
            }
        }

        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles on the exact rendered height. Only 260 counts as collapsed: it expands to
            // 400, shows the credentials grid and disables the key box, so KeyOk_Click reads
            // credentials instead. Any other height collapses back to 260 and re-enables the key
            // box. AdvancedButton1's check state follows the toggle.
            if (this.ActualHeight == 260)
            {
                AdvancedButton1.IsChecked = true;
                Error.Text = "";
                this.Height = 400;
                WindowsAuthenticationGrid.Visibility = Visibility.Visible;
                NewHKey.IsEnabled = false;
                WAUsernameTB.Focus();
            }
            else
            {
                AdvancedButton1.IsChecked = false;
                Error.Text = "";
                this.Height = 260;
                WindowsAuthenticationGrid.Visibility = Visibility.Hidden;
                NewHKey.IsEnabled = true;
                NewHKey.Focus();
            }
        }

        /// <summary>
        /// Keeps the window's vertical center in place when the toggle switches between 260 and
        /// 400. Shrinking from 400 moves Top down by (400 - 260) / 2 = 70, and growing from 260
        /// moves it up by 70. Left is moved by half the width change only when the previous width
        /// was 360. Other size changes leave the position alone.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (this.ActualHeight == 260)
            {

                if (sizeInfo.HeightChanged == true)
                {
                    if (sizeInfo.PreviousSize.Height == 400)
                    {
                        this.Top = this.Top + (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
                    }
                }
                if (sizeInfo.WidthChanged == true)
                {
                    if (sizeInfo.PreviousSize.Width == 360)
                    {
                        this.Left = this.Left + (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
                    }
                }
            }
            else
            {

                if (sizeInfo.HeightChanged == true)
                {
                    if (sizeInfo.PreviousSize.Height == 260)
                    {
                        this.Top = this.Top - (sizeInfo.NewSize.Height - sizeInfo.PreviousSize.Height) / 2;
                    }
                }
                if (sizeInfo.WidthChanged == true)
                {
                    if (sizeInfo.PreviousSize.Width == 360)
                    {
                        this.Left = this.Left + (sizeInfo.NewSize.Width - sizeInfo.PreviousSize.Width) / 2;
                    }
                }
            }
        }

        private void AdvancedArrow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same toggle as AdvancedButton_Click, but AdvancedButton1's check state is left
            // unchanged.
            if (this.ActualHeight == 260)
            {
                Error.Text = "";
                this.Height = 400;
                WindowsAuthenticationGrid.Visibility = Visibility.Visible;
                NewHKey.IsEnabled = false;
                WAUsernameTB.Focus();
            }
            else
            {
                Error.Text = "";
                this.Height = 260;
                WindowsAuthenticationGrid.Visibility = Visibility.Hidden;
                NewHKey.IsEnabled = true;
                NewHKey.Focus();
            }
        }

        private void SaveCredentials_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Writes SaveWinCred "1" when either save box is checked. KeyOk_Click later overwrites
            // the same key from the remember box when OK is pressed in a credentials layout.
            if (SaveCredentials_CheckBox.IsChecked == true || SaveCredentials_CheckBox1.IsChecked == true)
            { ini.Write("SaveWinCred", "1", "Advanced Settings"); }
        }

        private void SaveCredentials_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Writes "0" as soon as either box is unchecked, even if the other box is still
            // checked.
            if (SaveCredentials_CheckBox.IsChecked == false || SaveCredentials_CheckBox1.IsChecked == false)
            { ini.Write("SaveWinCred", "0", "Advanced Settings"); }
        }

        private void WAPasswordTB_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Clears the error once either password box has non-blank text. A box that is blanked
            // leaves any message in place.
            if (!string.IsNullOrEmpty(WAPasswordTB.Password.Trim()) || !string.IsNullOrEmpty(WAPasswordTB1.Password.Trim()))
            {
                Error.Text = string.Empty;
                Error.Visibility = Visibility.Hidden;
            }
        }

        private void WAUsernameTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule as for the password boxes, applied to both username boxes.
            if (!string.IsNullOrEmpty(WAUsernameTB.Text.Trim()) || !string.IsNullOrEmpty(WAUsernameTB1.Text.Trim()))
            {
                Error.Text = string.Empty;
                Error.Visibility = Visibility.Hidden;
            }
        }

        private void image_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same wait-cursor rule as the button handlers.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void AdvancedButton_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // Same cursor rule, applied to the Advanced button.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void AdvancedButton_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Any exception from Close here is written to the log with its full text instead of
            // being raised.
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Hostkey windows close [" + ex.ToString() + "]");
            }
        }
    }
}
