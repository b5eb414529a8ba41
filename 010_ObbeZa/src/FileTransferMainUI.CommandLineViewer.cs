/*
 * Runs the command-line side of the transfer window. It saves and reads per-host Windows
 * credentials in CmdHostDescriptions.xml under App.dataPath, at CommandLine, then the encoded
 * viewer email, then "Host_" plus the sanitized App.hostMacID, with values encrypted and decrypted
 * through RPCRegitryAPIs. AdminCredAuthentication sends the personal key and acts on the host's
 * status reply. Success stores remembered credentials and clears the retry counters, a refusal or
 * key failure ends the process, and an OS credential mismatch prompts again and restarts the
 * connection. StartCommandLineViewer then starts the receive thread and enables the controls, and
 * the disconnection handlers reset them. WriteOutputToConsole drains responseQue one item per
 * semaphore release and stops when bRunWriteOutputThread is cleared and the semaphore released.
 */
using System;
using System.IO;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using System.Reflection;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using Drawing = System.Drawing;
using System.Drawing.Imaging;
using PerformanceCodec;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Text;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Security.Principal;
using System.Printing;
using System.Web.Script.Serialization;
using Microsoft.Web.WebView2.Core;
using System.Xml;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Shell;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Returns true when an entry exists for this viewer and host, and fills the four outputs
        /// with the decrypted stored values. If the file, the CommandLine element, the viewer
        /// element or the host element is absent, it returns false and the outputs stay empty. The
        /// lookup path is built exactly as AddCmdHostDescToXML builds it, so the two methods find
        /// the same entry.
        /// </summary>
        private bool ReadCmdHostDescFromXml(out string strUsername, out string strPassword,out string strDomain,out string strEnteredUsername)
        {
            bool hostExists = false;
            IniFile ini = new IniFile("RPCSettings.ini");
            string strUserName = App.ViewerEmailAddress;
            // The viewer email becomes an element name in two steps. First it is UTF-8 bytes in
            // Base64, then XmlConvert.EncodeName escapes characters XML names forbid, such as '+',
            // '/' and '=', as _xHHHH_ sequences.
            string encryptedUserName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(strUserName));

            encryptedUserName = XmlConvert.EncodeName(encryptedUserName);
            // Out parameters must be assigned on every path, so they are set to empty before the
            // try and keep that value whenever no entry is found or an exception is caught.
            strUsername = string.Empty;
            strPassword = string.Empty;
            strDomain = string.Empty;
            strEnteredUsername = string.Empty;

            try
            {
                RPCFTLog.WriteLogFile("Reading XML details for user name " + strUserName + " Converted username " + encryptedUserName);
                if (File.Exists(App.dataPath + "CmdHostDescriptions.xml"))
                {
                    XDocument xDoc = XDocument.Load(App.dataPath + "CmdHostDescriptions.xml");
                    XElement xRoot = xDoc.Root;
                    RPCFTLog.WriteLogFile("Root element = " + xDoc.Root.Value);
                    XElement cmdLineHosts = xRoot.Element("CommandLine");
                    if (cmdLineHosts != null)
                    {
                        XElement userHosts = cmdLineHosts.Element(encryptedUserName);
                        if (userHosts != null)
                        {
                            RPCFTLog.WriteLogFile("Converted username = " +userHosts.Value);
                            // The host element name is "Host_" plus the MAC id passed through
                            // SanitizeXmlElementName, because raw MAC text may hold characters
                            // that are not valid in an XML name.
                            string machineName = "Host_" + App.hostMacID;
                            string safeElementName = SanitizeXmlElementName(machineName);
                            XElement hostDetails = userHosts.Element(safeElementName);
                            if (hostDetails != null)
                            {
                                RPCFTLog.WriteLogFile("Host machine name found = " + hostDetails.Value);
                                hostExists = true;
                                string strWinUser = hostDetails.Element("HostWinUser").Value;
                                string strWinPass = hostDetails.Element("HostWinPass").Value;
                                string strWinDomain = hostDetails.Element("Domain").Value;
                                string strWinEnteredUser = hostDetails.Element("EntUsername").Value;
                                // Each stored value goes back through AesHostKeyDecrypt, the
                                // counterpart of the AesHostKeyEncrypt calls in
                                // AddCmdHostDescToXML.
                                strUsername = RPCRegitryAPIs.AesHostKeyDecrypt(strWinUser);
                                strPassword = RPCRegitryAPIs.AesHostKeyDecrypt(strWinPass);
                                strDomain = RPCRegitryAPIs.AesHostKeyDecrypt(strWinDomain);
                                strEnteredUsername = RPCRegitryAPIs.AesHostKeyDecrypt(strWinEnteredUser);
                                string strRemember = hostDetails.Element("Remember").Value;
                            }
                        }
                    }
                }
                return hostExists;
            }
            catch(Exception ex)
            {
                // Errors are logged and not rethrown, so the caller sees only the hostExists value
                // as it stood when the exception occurred.
                RPCFTLog.WriteLogFile("Exception @ ReadCmdHostDescFromXml " + ex.Message);
            }

            return hostExists;
        }
        /// <summary>
        /// Creates or replaces this viewer's entry for the current host. strWinUser is split into
        /// user and domain by GetDomainName, and user, password, domain and entered user name are
        /// encrypted. strRememberMe is stored as given. A missing file is created, and failures are
        /// only logged.
        /// </summary>
        private void AddCmdHostDescToXML(string strWinUser, string strWinPass, string strRememberMe, string strEnteredUsername)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string strUserName = App.ViewerEmailAddress;
            string encryptedUserName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(strUserName));
            encryptedUserName = XmlConvert.EncodeName(encryptedUserName);
            string domainName = string.Empty;
            string Username = string.Empty;
            try
            {
                XDocument xDoc;
                if (File.Exists(App.dataPath + "CmdHostDescriptions.xml"))
                {
                    xDoc = XDocument.Load(App.dataPath + "CmdHostDescriptions.xml");
                }
                else
                {
                    // When no file exists yet, the new document's root is named after
                    // ProductInfo.Name. Readers only step through Root, so the lookup does not
                    // depend on that name.
                    xDoc = new XDocument(new XElement(ProductInfo.Name));
                }
                XElement xRoot = xDoc.Root;
                // The CommandLine element and the per-viewer element are created on demand, so the
                // first save builds the whole path in one call.
                XElement hostroot = xRoot.Element("CommandLine");
                if (hostroot == null)
                {
                    hostroot = new XElement("CommandLine");
                    xRoot.Add(hostroot);
                }


                XElement useraccount = hostroot.Element(encryptedUserName);
                if (useraccount == null)
                {
                    useraccount = new XElement(encryptedUserName);
                    hostroot.Add(useraccount);
                }
                
                // For "SALES\admin" this stores "admin" as HostWinUser and "SALES" as Domain. For
                // plain "admin" no format matches, so the whole text is stored as the user and the
                // Domain element is left as an empty, unencrypted string.
                bool bStatus = GetDomainName(strWinUser, out domainName, out Username);
                string encryptedHostUserName = RPCRegitryAPIs.AesHostKeyEncrypt(Username);
                string encryptedHostUserPass = RPCRegitryAPIs.AesHostKeyEncrypt(strWinPass);
                string encryptedDomainName = string.Empty;
                if(bStatus)
                {
                    encryptedDomainName = RPCRegitryAPIs.AesHostKeyEncrypt(domainName);

                }
                String encryptedEnteredUser = RPCRegitryAPIs.AesHostKeyEncrypt(strEnteredUsername);
                string machineName = "Host_" + App.hostMacID;
                string safeElementName = SanitizeXmlElementName(machineName);
                XElement hostDetails = useraccount.Element(safeElementName);
                if (hostDetails == null)
                {
                    hostDetails = new XElement(safeElementName, 
                        new XElement("HostWinUser", encryptedHostUserName),
                        new XElement("HostWinPass", encryptedHostUserPass),
                        new XElement("Remember", strRememberMe),
                        new XElement("Domain", encryptedDomainName),
                        new XElement("EntUsername", encryptedEnteredUser)
                        );
                    useraccount.Add(hostDetails);
                }
                else
                {
                    // An existing entry is removed and rebuilt rather than edited. All five
                    // children are written fresh, and the entry moves to the end of the viewer
                    // element.
                    hostDetails.Remove();
                    machineName = "Host_" + App.hostMacID;
                    hostDetails = new XElement(safeElementName,
                    new XElement("HostWinUser", encryptedHostUserName),
                    new XElement("HostWinPass", encryptedHostUserPass),
                    new XElement("Remember", strRememberMe),
                    new XElement("Domain", encryptedDomainName),
                    new XElement("EntUsername", encryptedEnteredUser)
                    );
                    useraccount.Add(hostDetails);
                }
                // The whole document is written back, overwriting the previous file.
                xDoc.Save(App.dataPath + "CmdHostDescriptions.xml");
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ AddCmdHostDescToXML " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps letters, digits, '_', '-' and '.', and turns every other character into '_'
        /// followed by its code in hex. ':' is 0x3A, so "Host_AB:CD" becomes "Host_AB_3ACD". "X2"
        /// is a minimum width, so codes above 0xFF produce more than two digits.
        /// char.IsLetterOrDigit also accepts non-ASCII letters and digits.
        /// </summary>
        private string SanitizeXmlElementName(string strName)
        {
            StringBuilder sanitized = new StringBuilder();

            foreach (char c in strName)
            {
                if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
                {
                    sanitized.Append(c);
                }
                else
                {
                    sanitized.Append('_');
                    sanitized.Append(((int)c).ToString("X2"));
                }
            }

            // Ensure it doesn't start with digit, dash or period
            if (Regex.IsMatch(sanitized.ToString(), @"^[\d\-.]"))
            {
                // XML names cannot start with a digit, '-' or '.', so "3AB" becomes "_3AB". Every
                // caller in this file passes a name that starts with "Host_", so for them this
                // check never adds anything.
                sanitized.Insert(0, "_");
            }

            return sanitized.ToString();
        }

        /// <summary>
        /// Reverses the hex escaping by reading an underscore followed by two hex digits as a
        /// character code, so "x_3Ay" turns back into "x:y". An underscore without two hex digits
        /// after it is copied unchanged.
        /// </summary>
        private static string RestoreOriginalName(string sanitizedName)
        {
            StringBuilder originalName = new StringBuilder();

            for (int i = 0; i < sanitizedName.Length; i++)
            {
                if (sanitizedName[i] == '_')
                {
                    // The bound i + 2 < Length makes sure both digits, at i + 1 and i + 2, exist
                    // before Substring reads them.
                    if (i + 2 < sanitizedName.Length && IsHex(sanitizedName.Substring(i + 1, 2)))
                    {
                        // Convert hex to char
                        char originalChar = (char)Convert.ToInt32(sanitizedName.Substring(i + 1, 2), 16);
                        originalName.Append(originalChar);
                        i += 2; // Skip the next 2 chars (which were part of the hex)
                    }
                    else
                    {
                        // Just an underscore, not a sanitized hex
                        originalName.Append('_');
                    }
                }
                else
                {
                    originalName.Append(sanitizedName[i]);
                }
            }

            return originalName.ToString();
        }

        /// <summary>
        /// Splits an account name into domain and user. It returns true when one of three formats
        /// matches. Otherwise it returns false with the domain empty and the user name unchanged.
        /// </summary>
        private bool GetDomainName(string username,out string strDomainName,out string strUsername)
        {
            bool bStatus = false;
            strDomainName = string.Empty;
            strUsername = username;
            string domainFormat1Pattern = @"^(?<domain>[^\\]+)\\\\(?<username>.+)$"; // Domain\\Username
            string domainFormat2Pattern = @"^(?<domain>[^\\]+)\\(?<username>.+)$";   // Domain\Username
            string domainFormat3Pattern = @"^(?<username>[^@]+)@(?<domain>.+)$";

            // Check for Domain\\Username format
            Match match1 = Regex.Match(username, domainFormat1Pattern);
            // The double-backslash form is tried first because the single-backslash pattern also
            // matches "SALES\\admin" and would leave "\admin" as the user name.
            if (!match1.Success)
            {
                // Check for Domain\Username format
                match1 = Regex.Match(username, domainFormat2Pattern);

            }
            Match match2;
            if (!match1.Success)
            {
                // The '@' form is tried only when neither backslash form matched. For
                // "admin@SALES", [^@]+ stops at the first '@', giving the user "admin" and the
                // domain "SALES".
                match2 = Regex.Match(username, domainFormat3Pattern);
                if (match2.Success)
                {
                    strDomainName = match2.Groups["domain"].Value;
                    strUsername = match2.Groups["username"].Value;
                    bStatus = true;
                }
            }
            else
            {
                strDomainName = match1.Groups["domain"].Value;
                strUsername = match1.Groups["username"].Value;
                bStatus = true;
            }
            return bStatus;
        }

        /// <summary>
        /// \A and \Z anchor the whole string and '+' needs at least one character, so only a
        /// non-empty string made entirely of hex digits passes.
        /// </summary>
        static bool IsHex(string value)
        {
            return Regex.IsMatch(value, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        /// <summary>
        /// A null or empty key removes the stored authentication for the host. Otherwise the key is
        /// written for every session entry whose machineID equals HostMacID under the default
        /// ordinal, case-sensitive comparison. If the list is null or empty, or no entry matches,
        /// nothing is written.
        /// </summary>
        public void UpdateHostKeyAtCodecJson(string HostMacID, string PK)
        {
            if (string.IsNullOrEmpty(PK))
            {
                PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(HostMacID);
            }
            else
            {
                List<SessionSettings> currentSessionInfo = new List<SessionSettings>();
                currentSessionInfo = GetSessionSettingList();
                if ((currentSessionInfo != null) && (currentSessionInfo.Count > 0))
                {
                    currentSessionInfo.ForEach(x =>
                    {
                        if ((x.machineID != null) && x.machineID.Equals(HostMacID))
                        {
                            PerformanceCodecJson.Instance.UpdateJsonSettingPersonalKey(x.machineID, PK);
                        }
                    }
                        );
                }
            }
        }

        /// <summary>
        /// Returns the session list read from the codec JSON settings file, or null after any
        /// exception, so callers must check for null, as UpdateHostKeyAtCodecJson does.
        /// </summary>
        public List<SessionSettings> GetSessionSettingList()
        {
            try
            {
                Boolean isFileCorrupted = false;
                SessionSettingList sessionsettinglist = PerformanceCodecJson.Instance.ReadJsonSettingsFile(out isFileCorrupted);
                return sessionsettinglist.sessionSettings;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ GetSessionSettingList - PHK : " + ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Switches the window to the terminal layout by collapsing the transfer, progress and
        /// print panels and showing the terminal grid and web view. Connect, save, session and the
        /// input box start disabled and are enabled by StartCommandLineViewer once a session is up.
        /// </summary>
        private void UpdateCommandLineUIOnStart()
        {
            try
            {

                this.MinHeight = 350;
                this.Height = 500;
                this.Width = 800;
                this.MinWidth = 750;
                ChromeWindowGrid.Visibility = System.Windows.Visibility.Collapsed;
                NormalFT.Visibility = Visibility.Collapsed;
                CmdConnectingGrid.Visibility = Visibility.Collapsed;
                ConnectingGrid.Visibility = Visibility.Collapsed;
                ConnectingGridRequest.Visibility = Visibility.Collapsed;
                FTProgress.Visibility = Visibility.Collapsed;
                FTPrint.Visibility = Visibility.Collapsed;
                CommandLineGrid.Visibility = Visibility.Visible;
                CMDGrid.Visibility = Visibility.Collapsed;
                TerminalStyleCMDGrid.Visibility = Visibility.Visible;
                TerminalWebView.Visibility = Visibility.Visible;
                btnSave.Visibility = Visibility.Collapsed;
                InputCommandbutton.IsEnabled = true;
                HostName.Text = App.hostdesc;
                HostName.ToolTip = "Command viewer - " + App.hostdesc;
                LeftListContextMenu.Visibility = Visibility.Collapsed;
                RightListContextMenu.Visibility = Visibility.Collapsed;
                btnConnect.IsEnabled = false;
                btnSave.IsEnabled = false;
                btnSession.IsEnabled = false;
                InputCommandTextBox.IsEnabled = false;
                Title = App.hostdesc;

                // Setting the chrome to null removes the custom WindowChrome so the window falls
                // back to its standard frame.
                WindowChrome windowChrome = WindowChrome.GetWindowChrome(this);
                WindowChrome.SetWindowChrome(this, null);
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateCommandLineUIOnStart : " + ex.ToString());
            }

        }
        /// <summary>
        /// Both branches reset the connect button and mark the session disconnected. Only when
        /// bCmdForExit is set does it also log a timestamped "session ended" line and call
        /// UpdateSessionEndTime(false). It touches controls without the dispatcher, so WPF requires
        /// it to be called on the UI thread.
        /// </summary>
        public void UpdateCMDUIOnWebSocketDisconnected()
        {
            if (!bCmdForExit)
            {
                btnImage.SetResourceReference(Image.SourceProperty, "connectDrawingImage");
                btnConnect.ToolTip = global::ObbeZa.Properties.strings.String_Connect;
                this.bConnected = false;
                InputCommandTextBox.IsEnabled = false;
            }
            else
            {
                btnImage.SetResourceReference(Image.SourceProperty, "connectDrawingImage");
                btnConnect.ToolTip = global::ObbeZa.Properties.strings.String_Connect;
                this.bConnected = false;


                // "HH:mm" is a 24-hour time, so a line logged at 2:05 pm starts with "[14:05]: ".
                string strDisConMessage = "\r\n\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + global::ObbeZa.Properties.strings.Text_SessionEnded + "\r\n";
                LogSystemMessage(strDisConMessage);
                InputCommandTextBox.IsEnabled = false;
                UpdateSessionEndTime(false);
            }

        }

        /// <summary>
        /// Queued to the UI thread with BeginInvoke so a worker thread can call it. Unlike
        /// UpdateCMDUIOnConnectionLost it also disables the connect button and logs a reconnecting
        /// line.
        /// </summary>
        private void UpdateCMDUIOnDisconnection()
        {
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                                {
                                    btnImage.SetResourceReference(Image.SourceProperty, "connectDrawingImage");
                                    btnConnect.ToolTip = global::ObbeZa.Properties.strings.String_Connect;
                                    bConnected = false;
                                    btnConnect.IsEnabled = false;
                                    btnSave.IsEnabled = false;
                                    InputCommandbutton.IsEnabled = false;
                                    InputCommandTextBox.IsEnabled = false;
                                    string strDisConMessage = "\r\n\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + global::ObbeZa.Properties.strings.Text_Reconnecting + "\r\n";
                                    LogSystemMessage(strDisConMessage);
                                    // The flag is cleared before the release so that
                                    // WriteOutputToConsole, once woken from WaitOne, ends after
                                    // the current pass. The fresh queue drops any responses still
                                    // waiting.
                                    bRunWriteOutputThread = false;
                                    semaphore.Release(1);
                                    responseQue = new ConcurrentQueue<string>();
                                }
                    );
                

        }

        /// <summary>
        /// Hides both connecting overlays and re-enables connect, save and session for a manual
        /// reconnect. The input controls stay disabled, and the given message is logged after a
        /// blank line with a timestamp.
        /// </summary>
        private void UpdateCMDUIOnConnectionLost(string strDisConMessage)
        {
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                                {
                                    btnImage.SetResourceReference(Image.SourceProperty, "connectDrawingImage");
                                    btnConnect.ToolTip = global::ObbeZa.Properties.strings.String_Connect;
                                    bConnected = false;
                                    btnConnect.IsEnabled = true;
                                    btnSave.IsEnabled = true;
                                    btnSession.IsEnabled = true;
                                    InputCommandbutton.IsEnabled = false;
                                    InputCommandTextBox.IsEnabled = false;
                                    CmdConnectingGrid.Visibility = Visibility.Collapsed;
                                    ConnectingGridRequest.Visibility = Visibility.Collapsed;
                                    RPCFTLog.WriteLogFile("*********** UpdateCMDUIOnConnectionLost write output ********** = " + bIsDisconnectClicked);
                                    string strLostMessage = "\r\n\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + strDisConMessage + "\r\n";
                                    LogSystemMessage(strLostMessage);
                                });
            
        }
        /// <summary>
        /// bReconnection decides which start line is logged and whether the legacy terminal is set
        /// up. Each call replaces the receive thread.
        /// </summary>
        private void StartCommandLineViewer(bool bReconnection)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    CmdConnectingGrid.Visibility = System.Windows.Visibility.Collapsed;
                });
                // A receive thread that is still alive is aborted before the new one starts, so
                // only one thread reads host data at a time.
                if (ReceiveCommandLineDataThread != null && ReceiveCommandLineDataThread.IsAlive)
                {
                    ReceiveCommandLineDataThread.Abort();
                }
                
                ReceiveCommandLineDataThread = new System.Threading.Thread(ReceiveDataFromWebSocketHostForCommandLineViewer);
                if (ReceiveCommandLineDataThread != null)
                {
                    ReceiveCommandLineDataThread.Start();
                }
                // Send is the highest dispatcher priority, so this block runs ahead of other
                // queued UI work. BeginInvoke still returns at once without waiting for it.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (MethodInvoker)delegate
                {
                    // There are three cases. A first connection logs "session started" with no
                    // leading line break. A reconnection caused by a connect click logs "session
                    // started" after a line break. Any other reconnection logs "session
                    // reconnected".
                    if (!bReconnection)
                    {
                        string strnow = "[" + DateTime.Now.ToString("HH:mm") + "]: " + global::ObbeZa.Properties.strings.Text_SessionStarted + "\r\n";
                        LogSystemMessage(strnow);
                    }
                    else if (bReconnection && bConnectClick)
                    {
                        string strnow = "\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + global::ObbeZa.Properties.strings.Text_SessionStarted + "\r\n";
                        LogSystemMessage(strnow);
                    }
                    else
                    {
                        string strnow = "\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + global::ObbeZa.Properties.strings.Text_SessionReconnected + "\r\n";
                        LogSystemMessage(strnow);
                    }
                    // The legacy terminal is used when it is selected or when the modern-terminal
                    // version check fails, and it is initialized only on a first connection so a
                    // reconnection reuses it.
                    if (bLegacyTerminalSelected || (VersionCheckForModernTerminal() == false))
                    {
                        if (!bReconnection)
                        {
                            RPCFTLog.WriteLogFile("Viewer: activating legacy terminal from StartCommandLineViewer. bLegacyTerminalSelected=" + bLegacyTerminalSelected + ", hostOsType=" + App.hostOsType + ", hostVersion(m_iFTHostVersion)=" + App.m_iFTHostVersion + ", viewerOSVersion(ftViewerOSVersion)=" + App.ftViewerOSVersion + ", ftViewerVersion=" + 23);
                            InitializeLegacyTerminal();
                        }
                    }
                    bMarkEnabled = false;
                    btnImage.SetResourceReference(Image.SourceProperty, "disconnectDrawingImage");
                    btnConnect.ToolTip = global::ObbeZa.Properties.strings.String_Disconnect;
                    this.bConnected = true;
                    btnConnect.IsEnabled = true;
                    btnSave.IsEnabled = true;
                    btnSession.IsEnabled = true;
                    // bConnectClick is cleared so a later reconnection without a click is logged
                    // as reconnected rather than started.
                    bConnectClick = false;
                    // The legacy terminal reads commands from the input box. The modern terminal
                    // takes keystrokes in TerminalWebView, so the box stays disabled there and the
                    // web view gets focus after a reconnection.
                    if (bLegacyTerminalSelected || (VersionCheckForModernTerminal() == false))
                    {
                        InputCommandTextBox.IsEnabled = InputCommandbutton.IsEnabled = true;
                        InputCommandTextBox.Focus();
                    }
                    else
                    {
                        InputCommandTextBox.IsEnabled = InputCommandbutton.IsEnabled = false;
                        if (bReconnection && TerminalWebView != null)
                        {
                            TerminalWebView.Focus();
                        }
                    }
                });

                // LoadWelcome runs on the calling thread right after the dispatcher work is
                // queued, so it can run before the button and log updates above are applied.
                LoadWelcome();
                AnalyticsData.GetInstance.CaptureOperationAnalytics("1", "cmd_connect_after_retry");
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartCommandLineViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// A worker loop in which each semaphore release lets exactly one response be dequeued and
        /// written in red. If the queue is empty, TryDequeue leaves strCmdResult null and that null
        /// goes to WriteOutput. The loop ends only after bRunWriteOutputThread is false and one
        /// more release wakes it.
        /// </summary>
        public void WriteOutputToConsole()
        {
            RPCFTLog.WriteLogFile("Writeoutput to console called = " + bRunWriteOutputThread);
            while (bRunWriteOutputThread)
            {
                try
                {
                    semaphore.WaitOne();
                    string strCmdResult;
                    responseQue.TryDequeue(out strCmdResult);
                    WriteOutput(strCmdResult, Colors.Red);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ WriteOutputToConsole [" + ex.ToString() + "]");
                }
            }
        }
        /// <summary>
        /// Runs the authentication exchange on the socket. It sends byte 222, then the personal key
        /// as a 4-byte length followed by the UTF-8 bytes, then reads a 4-byte status code. It
        /// returns true for success, and false after an OS-credential mismatch once a new attempt
        /// has been started. Blocked or refused access, and a key failure (the one attempt is at
        /// the retry limit), end the process.
        /// </summary>
        private Boolean AdminCredAuthentication(bool reconnection = false)
        {
            // Per-host keys in the CmdUtility_Settings section are App.hostMacID plus a suffix:
            // WinReme for the remember choice, plus RetryCount, BlockTime and StartTime.
            IniFile ini = new IniFile("RPCSettings.ini");
            bool bCancel = false;
            Int32 appMaxRetryCount = 3;
            // The host replies with one of these codes as a 4-byte integer after it receives the
            // key. Code 5 means the host is asking its own user to allow or deny the connection.
            Int32 RPC_PROTOCOL_STATUS_AUTHENTICATION_REQUEST = 0;
            Int32 RPC_PROTOCOL_STATUS_AUTHENTICATION_FAIL = 1;
            Int32 RPC_PROTOCOL_STATUS_ACCESS_DENIED = 4;
            Int32 RPC_PROTOCOL_STATUS_AUTHENTICATION_FAIL_HOSTKEY_MISMATCH = 2;
            Int32 RPC_PROTOCOL_STATUS_AUTHENTICATION_FAIL_OSCRED_MISMATCH = 3;
            Int32 RPC_PROTOCOL_STATUS_AUTHENTICATION_FAIL_OSCRED_MISMATCH_1 = 6;
            Int32 RPC_PROTOCOL_STATUS_AUTH_STARTED = 5;
            string strConnName = string.Empty;
            string strHostKey = App.hostkey;

            // One key attempt per call: a failed or mismatched key is the last try and ends the
            // session.
            Int32 RetryCount = appMaxRetryCount - 1;
            /**
             * Send "Request" to host for authentication
             */
            byte[] bytesACK = new byte[1];
            // This single byte opens the exchange and must go out before the key length and key
            // bytes.
            bytesACK[0] = 222;
            SocketCommunication.GetInstance.Send(bytesACK, 1, 0, false);


            // When the host version supports Unicode and the key contains special characters, the
            // key is converted to Base64 and written back into App.hostkey. The length and bytes
            // sent below come from the converted text.
            if ((VersionCheckForUnicodeSupport() >= 0) && (IsSpecialCharacterForPK(App.hostkey)))
            {

                App.hostkey = ConvertToBase64(App.hostkey);

            }
            byte[] bytesSendStrTemp = System.Text.Encoding.UTF8.GetBytes(App.hostkey);
            Int32 iBytesSendStrTemp = bytesSendStrTemp.Length;
            // The length is the UTF-8 byte count, not the character count, so "é" counts as 2.
            // BitConverter uses the machine's byte order, which is little-endian on x86 and x64
            // Windows.
            byte[] intBytes = BitConverter.GetBytes(iBytesSendStrTemp);
            SocketCommunication.GetInstance.Send(intBytes, 4, 0, false);
            SocketCommunication.GetInstance.Send(bytesSendStrTemp, iBytesSendStrTemp, 0, false);


            byte[] received = new byte[4];
            /**********************
             * Receive Authentication Status
             */
            SocketCommunication.GetInstance.Receive(ref received, 4, 0, 0, false);
            // The 4-byte reply is read back into an integer with the same BitConverter byte order.
            Int32 iReceiveBufferSize = BitConverter.ToInt32(received, 0);
            RPCFTLog.WriteLogFile("Cred ACk : " + iReceiveBufferSize.ToString());
            if (iReceiveBufferSize == RPC_PROTOCOL_STATUS_ACCESS_DENIED)
            {
                // On access denied, the saved key is cleared from the host description XML and,
                // for the RPC and RD products, from the codec JSON, so the key is no longer stored
                // for this host.
                AddToHostDescriptionXML(App.decodedhostdesc, "");
                if (App.strProductname == "RPC" || App.strProductname ==  "RD")
                {
                    UpdateHostKeyAtCodecJson(App.hostMacID, "");
                }
                UpdateMultipleTransferLogsUI(global::ObbeZa.Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress);
                // Invoke blocks this worker until the message box is closed. After that, the
                // application is shut down and the process killed.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress, 1, string.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                    System.Windows.Application.Current.Shutdown();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                });
            }
            else if (iReceiveBufferSize == RPC_PROTOCOL_STATUS_AUTH_STARTED)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    CmdConnectingGrid.Visibility = Visibility.Collapsed;
                    ConnectingGridRequest.Visibility = Visibility.Visible;
                });
                // A WinReme value equal to "TRUE" in any letter case means the user chose to
                // remember credentials. They are then saved with AddCmdHostDescToXML and the RM
                // flag is set to "1"; otherwise the flag is set to "0".
                string strChkAllowDeny = ini.Read(App.hostMacID + "WinReme", "CmdUtility_Settings");
                RPCFTLog.WriteLogFile("Allow deny permission denied Check value to save = " + strChkAllowDeny);
                if (!string.IsNullOrEmpty(strChkAllowDeny) && strChkAllowDeny.ToUpper() == "TRUE")
                {
                    AddCmdHostDescToXML(App.hostOSUser, App.hostOSPass, strChkAllowDeny, App.EnteredUserName);
                    AddToHostDescriptionRMXML(App.hostdesc, "1");
                }
                else
                {
                    AddToHostDescriptionRMXML(App.hostdesc, "0");
                }

                UpdateMultipleTransferLogsUI("Waiting for the remote user to respond to the connection request");
                // IsAllowedUser is read once commandforallowdeny returns and decides whether the
                // connection goes on or the process ends.
                commandforallowdeny();

                if (IsAllowedUser)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    ConnectingGridRequest.Visibility = Visibility.Collapsed;
                });
                    return true;
                }
                else
                {
                    UpdateMultipleTransferLogsUI("The remote user has refused the connection.");
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {

                        ConnectingGridRequest.Visibility = Visibility.Collapsed;
                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Connectionfailedheremoteuserhasrefusedtheconnection, 1, string.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                        System.Windows.Application.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    });
                }

            }
            else if (iReceiveBufferSize == RPC_PROTOCOL_STATUS_AUTHENTICATION_FAIL)
            {
                // RetryCount is fixed at 2 and appMaxRetryCount at 3, so 2 == 3 - 1 and 3 != 1
                // both hold, and this branch runs on every key failure.
                if (RetryCount == appMaxRetryCount - 1 && appMaxRetryCount != 1)
                {
                    AddToHostDescriptionXML(App.decodedhostdesc, "");
                    if (App.strProductname == "RPC" || App.strProductname == "RD")
                    {
                        UpdateHostKeyAtCodecJson(App.hostMacID, "");
                    }

                    // USER_CLOSE is sent to the host before the message box and the shutdown, so
                    // the host is told the session ends.
                    byte[] bytesTest = new byte[1];
                    bytesTest[0] = Convert.ToByte(CommandType.USER_CLOSE);
                    SocketCommunication.GetInstance.Send(bytesTest, 1, 0, false);

                    App.AuthFailed = true;
                    RPCFTLog.WriteLogFile("HostKey Mismatch");
                    UpdateMultipleTransferLogsUI("Enter a valid personal key/Personal key provided is invalid");
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_InvalidPersonalKey, 0, string.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                        System.Windows.Application.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    });
                    return false;
                }
            }
            else if (iReceiveBufferSize == RPC_PROTOCOL_STATUS_AUTHENTICATION_REQUEST)
            {
                // Credentials are saved only when both the host OS user and the password are
                // non-empty and the remember setting is "TRUE".
                if (!string.IsNullOrEmpty(App.hostOSUser) && !string.IsNullOrEmpty(App.hostOSPass))
                {
                    RPCFTLog.WriteLogFile("Credentials Matched");
                    string strChkAllowDeny = ini.Read(App.hostMacID + "WinReme", "CmdUtility_Settings");
                    if (!string.IsNullOrEmpty(strChkAllowDeny) && strChkAllowDeny.ToUpper() == "TRUE")
                    {
                            AddCmdHostDescToXML(App.hostOSUser, App.hostOSPass, strChkAllowDeny, App.EnteredUserName);
                            AddToHostDescriptionRMXML(App.hostdesc, "1");
                    }
                    else
                    {
                        AddToHostDescriptionRMXML(App.hostdesc, "0");
                    }
                }                 
                App.AuthFailed = false;
                // A successful login resets this host's RetryCount to "0" and clears BlockTime and
                // StartTime.
                ini.Write(App.hostMacID + "RetryCount", "0", "CmdUtility_Settings");
                ini.Write(App.hostMacID + "BlockTime", "", "CmdUtility_Settings");
                ini.Write(App.hostMacID + "StartTime", "", "CmdUtility_Settings");
                return true;
            }
            else if (iReceiveBufferSize == RPC_PROTOCOL_STATUS_AUTHENTICATION_FAIL_HOSTKEY_MISMATCH)
            {
                // With RetryCount fixed at 2, this check holds on every hostkey mismatch, which is
                // then handled like a key failure.
                if (RetryCount == appMaxRetryCount - 1)
                {
                    AddToHostDescriptionXML(App.decodedhostdesc, "");
                    if (App.strProductname == "RPC" || App.strProductname == "RD")
                    {
                        UpdateHostKeyAtCodecJson(App.hostMacID, "");
                    }

                    byte[] bytesTest = new byte[1];
                    bytesTest[0] = Convert.ToByte(CommandType.USER_CLOSE);
                    SocketCommunication.GetInstance.Send(bytesTest, 1, 0, false);

                    App.AuthFailed = true;
                    RPCFTLog.WriteLogFile("HostKey Mismatch");
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_InvalidPersonalKey, 0, string.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                        System.Windows.Application.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    });
                    return false;
                }
            }
            else if (iReceiveBufferSize == RPC_PROTOCOL_STATUS_AUTHENTICATION_FAIL_OSCRED_MISMATCH || iReceiveBufferSize == RPC_PROTOCOL_STATUS_AUTHENTICATION_FAIL_OSCRED_MISMATCH_1)
            {
                // On an OS credential mismatch (code 3 or 6), the host is sent USER_CLOSE and the
                // thread pauses one second before counting the failure.
                RPCFTLog.WriteLogFile("Sending user close");
                byte[] bytesTest = new byte[1];
                bytesTest[0] = Convert.ToByte(CommandType.USER_CLOSE);
                SocketCommunication.GetInstance.Send(bytesTest, 1, 0, false);
                Thread.Sleep(1000);
                App.AuthFailed = true;

                RPCFTLog.WriteLogFile("OSCred Mismatch");
                // SetRetryCountForCmd returns the running failure count. Counts 1 and 2 prompt
                // again, while 3, 6, 9 and so on show the retry message, wait five seconds and end
                // the process.
                Int32  iRetryCount = SetRetryCountForCmd();
                if ((iRetryCount % 3 == 0) && (iRetryCount > 0))
                {
                    RPCFTLog.WriteLogFile("User entered invalid creds for more than 3 times");
                    string strRetyMsg = GetRetryMessageCMD();
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        LogSystemMessage("\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + strRetyMsg);
                        LogSystemMessage("\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + global::ObbeZa.Properties.strings.Text_Closing);
                        CmdConnectingGrid.Visibility = Visibility.Collapsed;
                    });
                    // The five-second pause keeps the retry and closing messages on screen before
                    // the shutdown.
                    Thread.Sleep(5000);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        System.Windows.Application.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    });
                }

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    // The credential prompt runs on the UI thread through Invoke and sets bCancel
                    // when the user cancels. A cancel ends the process.
                    EnterAdminCreds(App.hostdesc, global::ObbeZa.Properties.strings.String_EnterValidCred, ref bCancel);

                    if (bCancel)
                    {
                        RPCFTLog.WriteLogFile("User cancelled");
                        System.Windows.Application.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                });
                // New credentials start a fresh connection. On a first connection
                // StartConnection(false) runs on this thread. On a reconnection,
                // InitiateReconnectionAuthFailure runs on a new STA thread. In both cases this
                // call returns false so the caller drops the current attempt.
                if (!reconnection)
                {
                    StartConnection(false);
                }
                else
                {
                    Thread t = new Thread(InitiateReconnectionAuthFailure);
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
                
                return false;
            }
            // Reached by any status code not handled above and by a failure branch whose retry
            // check does not hold. Both return true.
            return true;
        }

    }

}
