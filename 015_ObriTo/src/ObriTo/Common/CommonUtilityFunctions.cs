/*
 * Collects static helpers for a WPF client. They cover modal message boxes, a single About window,
 * a date check read from settings, a web version lookup, a per-user store of host credentials in
 * HostDescriptions.xml, a retrying temporary WebSocket connection and two binding converters. Most
 * helpers read RPCSettings.ini through IniFile, and an RPCType of "host" switches the dialogs to
 * an unowned, screen-centred, topmost form. The credential store keeps one element per login user
 * under a RemotePC root, named by the Base64 of the Username setting passed through
 * XmlConvert.EncodeName. AddToHostDescriptionXML and DeleteHostDesc rebuild the current user's
 * entries as pipe-delimited strings under _lockObject and hand them to WriteHostDescriptionsXML,
 * which recreates the file and copies other users' elements back. ReadHostDescriptionsXML re-saves
 * entries in the older format through AddToHostDescriptionXML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.ServiceProcess;

namespace ObriTo.Common
{
    public partial class CommonUtilityFunctions
    {
        /// <summary>
        /// Guards each read or read-modify-write of the host-description files, which the methods
        /// below take around their work. ReadHostDescriptionsXML calls AddToHostDescriptionXML
        /// while already holding it, and that works because a C# lock can be re-entered by the
        /// thread that owns it.
        /// </summary>
        public static readonly object _lockObject = new object();
        public static readonly object _incrementalLock = new object();
        /// <summary>
        /// The one About window AboutRemotePC may have open. It is set when that window is created
        /// and set back to null by the window's Closed handler, so a call made while it is open
        /// focuses it instead of opening another.
        /// </summary>
        public static RPCMessageBox AboutBox = null;

        /// <summary>
        /// This function creates a message box window.
        /// </summary>
        /// <param name="parent">Parent for the message Box, if null the message box will come at the center</param>
        /// <param name="displayString">String to be displayed</param>
        /// <param name="displayType">1 = ok / cancel ; 2 = Ok only; 3= Yes / No</param>
        /// <param name="header">If no header is mentioned default msg box header will apply</param>
        /// <returns>true (ok\yes) or false (cancel\no)</returns>
        public static bool ShowMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            // Stays false if anything below throws, so a failed dialog reads as cancel or no to
            // the caller.
            bool outParam = false;
            try
            {
                RPCMessageBox msgBox = new RPCMessageBox(displayString, displayType, header, "");
                // RPCSettings.ini is read on every call. When RPCType is "host" the box is shown
                // centred, topmost and without an owner; otherwise the parent's state picks the
                // placement.
                IniFile settings = new IniFile("RPCSettings.ini");
                if (settings.Read("RPCType", "General Settings") != "host")
                {
                    // No parent: centred on screen, with no owner and no dimming.
                    if (parent == null)
                    {
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else if (parent != null && parent.IsVisible)
                    {
                        // A visible parent gets no owner and is not dimmed. The ShowInTaskbar
                        // value set here is replaced by the false set after the branches, which
                        // applies on every path.
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        msgBox.ShowInTaskbar = true;
                    }
                    else if (parent.WindowState == WindowState.Minimized)
                    {
                        // Reached only when the parent is not visible and is minimized. The box is
                        // owned by the parent but centred on screen, and the parent is dimmed to
                        // 0.3 while the box is open.
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        msgBox.Owner = parent;
                        parent.Opacity = 0.3; //else the Message Box's opacity is wrong 
                    }
                    else
                    {
                        // Remaining case, a parent that is neither visible nor minimized: the box
                        // is owned by it, centred on it, and the parent is dimmed.
                        msgBox.Owner = parent;
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        parent.Opacity = 0.3;
                    }

                    msgBox.ShowInTaskbar = false;
                    // ShowDialog blocks until the box closes and returns a nullable bool. The cast
                    // throws if that is null, and the catch below then leaves the result false.
                    outParam = (bool)msgBox.ShowDialog();
                    if (parent != null)
                    {
                        // Undoes the 0.3 dimming; it has no effect for the branches that never
                        // dimmed.
                        parent.Opacity = 1; //setting the Parent's opacity back to normal
                    }
                }
                else
                {
                    // Host mode: no owner is set, so the box is activated, made topmost and
                    // focused to keep it in front before the blocking ShowDialog.
                    msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    msgBox.ShowInTaskbar = false;
                    msgBox.Activate();
                    msgBox.Topmost = true;
                    msgBox.Focus();
                    msgBox.BringIntoView();
                    outParam = (bool)msgBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Puts the parent's opacity back when showing failed, since the restore after
                // ShowDialog is skipped once an exception is thrown.
                if (parent != null)
                {
                    parent.Opacity = 1; // restoring the Parent's opacity back to normal even in exception cases so as to avoid a UI looking without any effect
                }

                RPCSuiteLog.WriteLogFile("Exception while showing ShowMsgBox [" + ex.ToString() + "]");
            }

            return outParam;
        }

        /// <summary>
        /// This function creates a message box window. This function with diplayString, note and displayType
        /// </summary>
        /// <param name="parent">Parent for the message Box, if null the message box will come at the center</param>
        /// <param name="displayString">String to be displayed</param>
        /// <param name="note"> Second line mentioning the Disclaimer note </param>
        /// <param name="displayType">1 = ok / cancel ; 2 = Ok only; 3= Yes / No</param>
        /// <param name="header">If no header is mentioned default msg box header will apply</param>
        /// <returns>true (ok\yes) or false (cancel\no)</returns>
        public static bool ShowMsgBoxWithNote(Window parent, string displayString, string note, int displayType = 1, string header = "")
        {
            // Uses the same placement rules as ShowMsgBox apart from the host-mode check and the
            // visible-parent case. Any non-null parent becomes the owner and is dimmed to 0.3
            // until the box closes.
            var msgBox = new RPCMessageBox(displayString, note, displayType, header);
            if (parent == null)
            {
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (parent.WindowState == WindowState.Minimized)
            {
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                msgBox.Owner = parent;
                parent.Opacity = 0.3; //else the Message Box's opacity is wrong 
            }
            else
            {
                msgBox.Owner = parent;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.3;
            }

            msgBox.ShowInTaskbar = false;
            // There is no try/catch in this method, so an exception from ShowDialog or from the
            // nullable cast reaches the caller.
            var retVal = (bool)msgBox.ShowDialog();
            if (parent != null)
            {
                parent.Opacity = 1;
            }
            return retVal;
        }

        /// <summary>
        /// This function creates a message box window to display the message for max no of host enterprise users
        /// </summary>
        public static bool UpgradeForMaxHostReached(Window parent)
        {
            // The box is built from an integer selector alone, and its text comes from
            // RPCMessageBox. Placement, dimming and the restore of the parent follow
            // ShowMsgBoxWithNote, and the result is the dialog's true or false.
            RPCMessageBox msgBox = new RPCMessageBox(1);
            if (parent == null)
            {
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (parent.WindowState == WindowState.Minimized)
            {
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                msgBox.Owner = parent;
                parent.Opacity = 0.3; //else the Message Box's opacity is wrong 
            }
            else
            {
                msgBox.Owner = parent;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.3;
            }

            msgBox.ShowInTaskbar = false;
            bool outParam = (bool)msgBox.ShowDialog();
            if (parent != null)
            {
                parent.Opacity = 1; //setting the Parent's opacity back to normal
            }
            return outParam;
        }
        /// <summary>
        /// This function creates a message box window to display the details about RemotePC
        /// </summary>
        public static Boolean AboutRemotePC(Window parent)
        {
            // No path below assigns this, so the method returns false.
            Boolean outParam = false;
            try
            {
                IniFile settings = new IniFile("RPCSettings.ini");
                // Unlike the message boxes, the About window is opened with Show, not ShowDialog.
                // The call returns at once and the window stays open alongside the caller.
                if (settings.Read("RPCType", "General Settings") != "host")
                {
                    // Only one About window exists at a time, because AboutBox is non-null exactly
                    // while one is open.
                    if (AboutBox == null)
                    {
                        RPCSuiteLog.WriteLogFile("AboutBox is going to show");
                        AboutBox = new RPCMessageBox(2);
                        // Clearing the field when the window closes lets the next call create a
                        // fresh window.
                        AboutBox.Closed += (sender, args) => AboutBox = null;
                        if (parent == null)
                        {
                            AboutBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        else if (parent.WindowState == WindowState.Minimized)
                        {
                            AboutBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            if (parent != null)
                            {
                                AboutBox.Owner = parent;
                                // The parent is dimmed and made unclickable only between here and
                                // the restore just after Show, because Show does not wait for the
                                // window to close.
                                parent.Opacity = 0.7; //else the Message Box's opacity is wrong 
                                parent.IsHitTestVisible = false;
                            }
                        }
                        else
                        {
                            AboutBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            if (parent != null)
                            {
                                AboutBox.Owner = parent;
                                parent.Opacity = 0.7;
                                parent.IsHitTestVisible = false;
                                AboutBox.Focus();
                            }
                        }

                        AboutBox.ShowInTaskbar = false;
                        // Show is modeless, so the code after it runs while the About window is
                        // still on screen.
                        AboutBox.Show();
                        AboutBox.Activate();
                        AboutBox.Topmost = true;
                        if (parent != null)
                        {
                            // Runs right after Show, so the parent is back to full opacity and
                            // accepts clicks while the About window is still open.
                            parent.Opacity = 1;
                            parent.IsHitTestVisible = true;
                        }
                    }
                    else
                    {
                        // The window is already open, so it is focused and brought into view
                        // instead of a second one being created.
                        RPCSuiteLog.WriteLogFile("AboutBox is already displayed");
                        AboutBox.Focus();
                        AboutBox.BringIntoView();
                    }
                }
                else
                {
                    if (AboutBox == null)
                    {
                        // Host mode: the window is centred, topmost and has no owner. A call made
                        // while one is already open does nothing.
                        AboutBox = new RPCMessageBox(2);
                        AboutBox.Closed += (sender, args) => AboutBox = null;
                        AboutBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        AboutBox.Show();
                        AboutBox.Activate();
                        AboutBox.Topmost = true;
                    }
                  
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, and the method still returns false.
                RPCSuiteLog.WriteLogFile("Exception @ AboutRemotePC [" + e.ToString() + "]");
            }

            return outParam;
        }

        /// <summary>
        /// This fucntion reads the desktop icon previos updated date from DesktopIconClick.UpdateDate
        /// </summary>
        /// <param name="selectedPrevoiusDate"></param>
        /// <returns></returns>
        public static bool ReadDateFromIni(out string selectedPrevoiusDate)
        {
            bool retVal = false;
            selectedPrevoiusDate = string.Empty;

            IniFile settings = new IniFile("RPCSettings.ini");
            // The stored value is read as a date text, an underscore and a whole number of days.
            // For example, a stored date followed by "_7" gives true once seven days have passed
            // since that date, and the out value becomes "7".
            string iniDate = settings.Read("UpdateDate", "DesktopIconClick");
            if (!string.IsNullOrEmpty(iniDate))
            {
                // There is no try/catch here. A value with no underscore makes str[1] throw
                // IndexOutOfRangeException, and a non-numeric day count makes Convert.ToInt32
                // throw FormatException; both reach the caller.
                string[] str = iniDate.Split('_');
                DateTime previousTime;
                // If the date part does not parse, the result stays false and the out value stays
                // empty.
                if (DateTime.TryParse(str[0], out previousTime))
                {
                    DateTime date = previousTime.AddDays(Convert.ToInt32(str[1]));

                    // Only calendar dates are compared, ignoring the time of day, so the due day
                    // itself already counts as passed.
                    if (date.Date <= DateTime.Now.Date)
                    {
                        retVal = true;
                    }
                    // The day count is handed back whether or not the interval has passed.
                    selectedPrevoiusDate = str[1];
                }
            }
            return retVal;
        }

        /// <summary>
        /// This function requests for the version xml from the view url to check previous version  with the one that is downloaded.
        /// </summary>
        /// <param name="url"> view url that is given from Ddsktop icon app to refer version xml </param>
        /// <returns> the String for file version </returns>
        public static string GetRPCVersion(string url)
        {
            RPCSuiteLog.WriteLogFile("Version check start");
            string strFileVersion = string.Empty;
            try
            {
                // The request times out after 12000 ms (12 s). A timeout, an HTTP error or any
                // other exception is logged, and the method returns an empty string.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 12000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();
                Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader readStream = new StreamReader(stream, encode);
                string readVal = readStream.ReadToEnd();
                // The whole response body is written to the log before it is parsed.
                RPCSuiteLog.WriteLogFile("version from web: " + readVal);

                // The body is not parsed as JSON. Outer braces are trimmed, the text is split on
                // commas, and the first piece containing "versionNumber=" is kept. For example,
                // "{a=1,versionNumber=5.2.1}" gives the pieces "a=1" and "versionNumber=5.2.1".
                string[] splitArr = readVal.Trim().TrimStart('{').TrimEnd('}').Split(',');
                string versionNumber = string.Empty;
                foreach (string str in splitArr)
                {
                    if (str.IndexOf("versionNumber=") >-1)
                    {
                        versionNumber = str;
                        break;
                    }
                }

                strFileVersion = String.Empty;
                if (!string.IsNullOrEmpty(versionNumber.Trim()))
                {
                    // Takes the text after the last '=' in that piece, so the example yields
                    // "5.2.1". If no piece matched, the result stays empty.
                    int indexOfEqual = versionNumber.LastIndexOf("=");
                    if (indexOfEqual > -1)
                    {
                        strFileVersion = versionNumber.Substring(indexOfEqual + 1);
                    }
                }

                response.Close();
                readStream.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in - GetRPCVersion --- " + ex.Message);
            }
            return strFileVersion;
        }

        /// <summary>
        /// This function will encrypt the Host Description entered by the user.
        /// </summary>
        /// <param name="HostDes">The Entered Host Descriptiom</param>
        public static void AddToHostDescriptionXML(string HostDes, string Password, string WinUser, string WinPass)
        {
            bool outParam = false;
            // _lockObject is held across both the read and the rewrite, so no other locked reader
            // or writer can run between them.
            lock (_lockObject)
            {
                var settings = new IniFile("RPCSettings.ini");
                // Collects every entry to keep for the current user as pipe-delimited text, which
                // WriteHostDescriptionsXML turns back into attributes. Two fields become Hostname
                // and Hostkey, three become Hostname, Hostwinuser and Hostwinpass, and four become
                // all of these.
                List<string> hDList = new List<string> { };
                try
                {

                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList nodeList = doc.SelectNodes("/RemotePC");
                        string hDes = string.Empty,
                                hKeyStr = string.Empty,
                                hWinUsr = string.Empty,
                                hWinPass = string.Empty;
                        // The first /RemotePC node. If the root is missing this is null, the next
                        // SelectSingleNode throws, and the empty catch below discards the
                        // exception.
                        XmlNode usernameNode = nodeList[0];
                        string UserName = settings.Read("Username", "DesktopIconClick");
                        // The user element is named by the Base64 of the UTF-8 Username setting,
                        // passed through XmlConvert.EncodeName. Base64 text can contain '+', '/'
                        // and '=' and can start with a digit, none of which a plain XML element
                        // name allows.
                        String EncodedUserName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName));
                        EncodedUserName = XmlConvert.EncodeName(EncodedUserName);
                        XmlNode node = usernameNode.SelectSingleNode(EncodedUserName);

                        // Becomes true when an entry with the same trimmed Hostname is found and
                        // replaced, so a new entry is appended only when none matched.
                        bool Exist = false;
                        if (node != null && node.HasChildNodes)
                        {
                            foreach (XmlNode hostDescNode in node.ChildNodes)
                            {
                                // Attribute counts tell entry kinds apart, counting the IsEnabled
                                // that WriteHostDescriptionsXML adds to each entry. Exactly 3
                                // means Hostname, Hostkey and IsEnabled; more than 3 means the
                                // entry carries a Windows user and password. A node with fewer
                                // than 2 attributes, such as NoHosts, is skipped.
                                if (hostDescNode.Attributes.Count >= 2)
                                {
                                    string desc = string.Empty;

                                    // The matching host gets the new credentials, chosen in this
                                    // order: a non-empty Password, then a Windows user and
                                    // password when both are non-empty, and otherwise an empty
                                    // key.
                                    if (HostDes.Trim() == hostDescNode.Attributes.GetNamedItem((string) "Hostname").Value.Trim())
                                    {
                                        if (!string.IsNullOrEmpty(Password))
                                        {
                                            // The password goes through
                                            // Utilities.ConvertToBase64ForPK and then
                                            // AesHostKeyEncrypt. ReadHostDescriptionsXML undoes
                                            // these two steps in reverse order for entries marked
                                            // IsEnabled="1".
                                            string EncryptedKey = Utilities.ConvertToBase64ForPK(Password, ref outParam);
                                            string EncryptedKeyString = RPCRegitryAPIs.AesHostKeyEncrypt(EncryptedKey);
                                            desc = HostDes.Trim() + "|" + EncryptedKeyString;
                                        }
                                        else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                        {
                                            string EncryptedOSUser = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                            string EncryptedOSPass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                            // The doubled pipe gives four fields, so the rewritten
                                            // entry has an empty Hostkey plus the encrypted user
                                            // and password.
                                            desc = HostDes.Trim() + "||" + EncryptedOSUser + "|" + EncryptedOSPass;
                                        }
                                        else
                                        {
                                            string EncrptedEmptyString = string.Empty;
                                            // "name|" splits into two fields and is written as the
                                            // Hostname with an empty Hostkey.
                                            desc = HostDes.Trim() + "|" + EncrptedEmptyString;
                                        }

                                        Exist = true;
                                    }
                                    else if (hostDescNode.Attributes.Count == 3 && !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim()))
                                    {
                                        // Other hosts are copied from their current attributes
                                        // with values already encrypted, and an entry with a
                                        // non-empty Hostkey stays a key entry.
                                        desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim();
                                    }
                                    else if (hostDescNode.Attributes.Count > 3)
                                    {
                                        // For entries with more than 3 attributes only Hostname,
                                        // Hostwinuser and Hostwinpass are copied, so a Hostkey on
                                        // a five-attribute entry is not carried into the rewrite.
                                        if (!string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim()))
                                        {
                                            desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim();
                                        }
                                    }

                                    // A non-matching entry with no stored credentials leaves desc
                                    // empty, so it is dropped from the rewritten file.
                                    if (!string.IsNullOrEmpty(desc))
                                    {
                                        hDList.Add(desc);
                                    }
                                }
                            }
                        }

                        // No existing entry matched, or the user element had no children, so a new
                        // entry is appended using the same order of choice.
                        if (!Exist)
                        {
                            if (!string.IsNullOrEmpty(Password))
                            {
                                string EncryptedKey = Utilities.ConvertToBase64ForPK(Password, ref outParam);
                                string EncryptedKeyString = RPCRegitryAPIs.AesHostKeyEncrypt(EncryptedKey);
                                hDList.Add(HostDes.Trim() + "|" + EncryptedKeyString);
                            }
                            else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                            {
                                string EncryptedOSUser = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                string EncryptedOSPass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                // Single pipes give three fields here, so a new Windows-credential
                                // entry is written without a Hostkey attribute.
                                hDList.Add(HostDes.Trim() + "|" + EncryptedOSUser + "|" + EncryptedOSPass);
                            }
                            else
                            {
                                string EncrptedEmptyString1 = string.Empty;
                                string EncrptedEmptyString2 = string.Empty;
                                // "name||" gives three fields, written as the Hostname with an
                                // empty Windows user and password.
                                hDList.Add(HostDes.Trim() + "|" + EncrptedEmptyString1 + "|" + EncrptedEmptyString2);
                            }
                        }
                    }
                    else
                    {
                        // There is no file yet, so the list holds only the new entry and
                        // WriteHostDescriptionsXML creates the file.
                        if (!string.IsNullOrEmpty(Password))
                        {
                            string EncryptedKey = Utilities.ConvertToBase64ForPK(Password, ref outParam);
                            string EncryptedKeyString = RPCRegitryAPIs.AesHostKeyEncrypt(EncryptedKey);
                            hDList.Add(HostDes.Trim() + "|" + EncryptedKeyString);
                        }
                        else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                        {
                            string EncryptedOSUser = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                            string EncryptedOSPass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                            hDList.Add(HostDes.Trim() + "|" + EncryptedOSUser + "|" + EncryptedOSPass);
                        }
                        else
                        {
                            string EncrptedEmptyString1 = string.Empty;
                            string EncrptedEmptyString2 = string.Empty;
                            hDList.Add(HostDes.Trim() + "|" + EncrptedEmptyString1 + "|" + EncrptedEmptyString2);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
                try
                {
                    // Runs even when the block above threw, so whatever hDList holds at that point
                    // replaces the current user's element. That may be only the entries gathered
                    // before the failure.
                    WriteHostDescriptionsXML(hDList);
                }
                catch (Exception)
                {
                    
                }
            }

        }

        /// <summary>
        /// This function checks whether saved credentials exist for the given host, or for any host when none is given.
        /// </summary>
        /// <param name="HostDes">The Entered Host Descriptiom</param>
        public static bool CheckHostDescXML(string HostDes = "")
        {
            bool outparam = false;
            lock (_lockObject)
            {
                var settings = new IniFile("RPCSettings.ini");
                List<string> hDList = new List<string> { };
                try
                {

                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList nodeList = doc.SelectNodes("/RemotePC");
                        string hDes = string.Empty,
                                hKeyStr = string.Empty,
                                hWinUsr = string.Empty,
                                hWinPass = string.Empty;
                        XmlNode usernameNode = nodeList[0];
                        string UserName = settings.Read("Username", "DesktopIconClick");
                        String EncodedUserName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName));
                        EncodedUserName = XmlConvert.EncodeName(EncodedUserName);
                        XmlNode node = usernameNode.SelectSingleNode(EncodedUserName);

                        // An entry counts as holding credentials in two cases. It has exactly 3
                        // attributes and a non-empty Hostkey, or it has more than 3 and a
                        // non-empty Hostwinuser or Hostwinpass. Entries that DeleteHostDesc has
                        // emptied therefore count as holding none.
                        if (node != null && node.HasChildNodes)
                        {
                            foreach (XmlNode hostDescNode in node.ChildNodes)
                            {
                                if (hostDescNode.Attributes.Count >= 2)
                                {

                                    // With a host name, only the entry whose trimmed Hostname
                                    // equals it is tested. With no name, any entry of the current
                                    // user can make the result true. The loop does not stop at the
                                    // first hit.
                                    if (!string.IsNullOrEmpty(HostDes))
                                    {
                                        if (HostDes.Trim() == hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim())
                                        {
                                            if (hostDescNode.Attributes.Count == 3 && !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim()))
                                            {
                                                outparam = true;
                                            }
                                            else if (hostDescNode.Attributes.Count > 3)
                                            {
                                                if (!string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim()))
                                                {
                                                    outparam = true;
                                                }
                                            }
                                        }
                                    }
                                    else if (string.IsNullOrEmpty(HostDes))
                                    {
                                        if (hostDescNode.Attributes.Count == 3 && !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim()))
                                        {
                                            outparam = true;
                                        }
                                        else if (hostDescNode.Attributes.Count > 3)
                                        {
                                            if (!string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim()))
                                            {
                                                outparam = true;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a missing attribute or a malformed file, is logged
                    // and the value found so far is returned.
                    RPCSuiteLog.WriteLogFile("Exception while cheking for host: " + ex.ToString());
                    return outparam;
                }
            }
            // False when the file, the user element or a qualifying entry is missing.
            return outparam;
        }

        /// <summary>
        /// The elements of the other accounts in a host-description file, which a writer for one
        /// account puts back; empty when the file is missing or unreadable.
        /// </summary>
        public static List<XmlNode> ReadOtherUsersElements(string filePath, string encodedUserName)
        {
            // The returned nodes still belong to the document loaded below.
            // WriteHostDescriptionsXML copies them into the new file with WriteTo.
            List<XmlNode> otherUsers = new List<XmlNode>();
            try
            {
                if (File.Exists(filePath))
                {
                    XmlDocument existing = new XmlDocument();
                    // With XmlResolver set to null, external entities or DTDs referenced by the
                    // file are not fetched while it loads.
                    existing.XmlResolver = null;
                    existing.Load(filePath);
                    XmlNode existingRoot = existing.SelectSingleNode("/RemotePC");
                    if (existingRoot != null)
                    {
                        foreach (XmlNode child in existingRoot.ChildNodes)
                        {
                            // Only element children are kept, so comments and text directly under
                            // the root are not carried over. The current user's element is left
                            // out because the caller writes a new one.
                            if (child.NodeType == XmlNodeType.Element && child.Name != encodedUserName)
                                otherUsers.Add(child);
                        }
                    }
                }
            }
            catch (Exception) { }
            // A missing or unreadable file yields an empty list, and the rewrite then keeps only
            // the current user's element.
            return otherUsers;
        }

        /// <summary>
        /// This function will write all the Host Description to the xml
        /// </summary>
        /// <param name="hDList">List of the Host Descriptiom</param>
        public static void WriteHostDescriptionsXML(List<String> hDList)
        {
            // The file is deleted and then written again from scratch, so hDList must hold every
            // entry to keep for the current user. The elements of other user names in the old file
            // are read first and written back after the current user's element.
            // This method takes no lock of its own, and the callers shown here call it while
            // holding _lockObject.
            var filePath = App.dataPath + "\\HostDescriptions.xml";

            var settings = new IniFile("RPCSettings.ini");
            String UserName = settings.Read("Username", "DesktopIconClick");
            String EncodedUserName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName));
            EncodedUserName = XmlConvert.EncodeName(EncodedUserName);
            // Read before the delete below, because the old file is the only source of the other
            // users' elements.
            List<XmlNode> otherUsers = CommonUtilityFunctions.ReadOtherUsersElements(filePath, EncodedUserName);
            try
            {
                if (File.Exists(filePath))
                {
                    // A failed delete is ignored; the XmlTextWriter opened with this path below
                    // creates or overwrites the file anyway.
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {

            }
            try
            {
                // Writes UTF-8 with indented formatting.
                XmlTextWriter removePCWriter = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                removePCWriter.Formatting = System.Xml.Formatting.Indented;
                removePCWriter.WriteStartDocument();
                removePCWriter.WriteStartElement("RemotePC");
                removePCWriter.WriteStartElement(EncodedUserName);
                foreach (string desc in hDList)
                {
                    string key = string.Empty;
                    // The field count decides the attributes. "pc1|KEY" gives Hostname and
                    // Hostkey, "pc1|U|P" gives Hostname, Hostwinuser and Hostwinpass, and
                    // "pc1||U|P" gives all four with an empty Hostkey. Any other count, such as a
                    // name with no pipe, produces a HostDesc carrying only IsEnabled.
                    string[] splitArr = desc.Split('|');
                    removePCWriter.WriteStartElement("HostDesc");

                    if (splitArr.Length == 4)
                    {
                        removePCWriter.WriteAttributeString("Hostname", splitArr[0]);
                        removePCWriter.WriteAttributeString("Hostkey", splitArr[1]);
                        removePCWriter.WriteAttributeString("Hostwinuser", splitArr[2]);
                        removePCWriter.WriteAttributeString("Hostwinpass", splitArr[3]);
                    }
                    if (splitArr.Length == 3)
                    {
                        removePCWriter.WriteAttributeString("Hostname", splitArr[0]);
                        removePCWriter.WriteAttributeString("Hostwinuser", splitArr[1]);
                        removePCWriter.WriteAttributeString("Hostwinpass", splitArr[2]);
                    }
                    if (splitArr.Length == 2)
                    {
                        removePCWriter.WriteAttributeString("Hostname", splitArr[0]);
                        removePCWriter.WriteAttributeString("Hostkey", splitArr[1]);
                    }
                    // Every entry written here is marked IsEnabled="1", which
                    // ReadHostDescriptionsXML takes to mean its values are AES-encrypted.
                    removePCWriter.WriteAttributeString("IsEnabled", "1");
                    removePCWriter.WriteEndElement();
                }

                // An empty list still writes the user element, with a NoHosts child. Readers skip
                // that child because it has fewer than 2 attributes.
                if (hDList.Count == 0)
                {
                    removePCWriter.WriteStartElement("NoHosts");
                    removePCWriter.WriteEndElement();
                }

                // Closes the current user's element, so the other users' elements follow as its
                // siblings under RemotePC.
                removePCWriter.WriteEndElement();
                foreach (XmlNode other in otherUsers)
                {
                    other.WriteTo(removePCWriter);
                }
                // Closes the RemotePC root.
                removePCWriter.WriteEndElement();
                removePCWriter.WriteEndDocument();
                removePCWriter.Flush();
                removePCWriter.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills HostDic for the current user from HostDescriptions.xml. A key entry maps the host
        /// name to its decoded key, and a Windows-credential entry adds two keys, the host name
        /// plus "OSUser" and the host name plus "OSPass". Entries not marked IsEnabled="1" are
        /// decoded the older way and re-saved through AddToHostDescriptionXML. Any exception ends
        /// the read silently, leaving HostDic with the entries added before it.
        /// </summary>
        public static void ReadHostDescriptionsXML(out Dictionary<string, string> HostDic)
        {
            // AddToHostDescriptionXML is called inside this lock and takes the same lock, which is
            // allowed because this thread already owns it.
            lock (_lockObject)
            {
                // Assigned before the try, so the out value is set even when the file is missing
                // or reading fails.
                HostDic = new Dictionary<string, string>();
                var settings = new IniFile("RPCSettings.ini");
                String UserName = settings.Read("Username", "DesktopIconClick");
                String EncodedUserName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName));
                EncodedUserName = XmlConvert.EncodeName(EncodedUserName);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList nodeList = doc.SelectNodes("/RemotePC");
                        string hDes = string.Empty,
                            hKeyStr = string.Empty,
                            hWinUsr = string.Empty,
                            hWinPass = string.Empty,
                            isEnable = string.Empty;
                        string enUser = string.Empty;
                        string enPass = string.Empty;
                        string IsEnabled = string.Empty;

                        // Uses the same user-element lookup as the writers, so it finds only the
                        // current Username's entries.
                        XmlNode hostMachineXNode = nodeList[0];
                        XmlNode node = hostMachineXNode.SelectSingleNode(EncodedUserName);

                        if (node != null && node.HasChildNodes)
                        {
                            foreach (XmlNode hostDescNode in node.ChildNodes)
                            {
                                if (hostDescNode.Attributes.Count >= 2)
                                {
                                    hDes = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim();

                                    if (hostDescNode.Attributes.GetNamedItem((string)"IsEnabled") != null)
                                    {
                                        IsEnabled = hostDescNode.Attributes.GetNamedItem((string)"IsEnabled").Value.Trim();
                                    }
                                    // Entries with IsEnabled missing, empty or "0" use the older
                                    // storage. With 2 attributes (Hostname, Hostkey), the key goes
                                    // through Utilities.ConvertFromBase64 with "0" and then a
                                    // Base64 decode to UTF-8 text. With 3 attributes (Hostname,
                                    // Hostwinuser, Hostwinpass), each value is a plain Base64
                                    // decode.
                                    if (string.IsNullOrEmpty(IsEnabled) || IsEnabled == "0")
                                    {
                                        if (hostDescNode.Attributes.Count == 2)
                                        {
                                            hKeyStr = hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim();

                                            if (!string.IsNullOrEmpty(hKeyStr))
                                            {
                                                byte[] encStr1 = Convert.FromBase64String(Utilities.ConvertFromBase64(hKeyStr, "0"));
                                                hKeyStr = System.Text.Encoding.UTF8.GetString(encStr1);
                                                // Dictionary.Add throws on a repeated key, so a host
                                                // listed twice ends the read at that point through
                                                // the catch.
                                                HostDic.Add(hDes, hKeyStr);

                                            }
                                        }
                                        else if (hostDescNode.Attributes.Count == 3)
                                        {
                                            hKeyStr = string.Empty;
                                            string enUserkey = hDes + "OSUser";
                                            string enPasskey = hDes + "OSPass";

                                            if (hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser") != null)
                                            {
                                                enUser = hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim();
                                            }
                                            byte[] encStr1 = Convert.FromBase64String(enUser);
                                            enUser = System.Text.Encoding.UTF8.GetString(encStr1);
                                            HostDic.Add(enUserkey, enUser);

                                            if (hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass") != null)
                                            {
                                                enPass = hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim();
                                            }
                                            byte[] encStr2 = Convert.FromBase64String(enPass);
                                            enPass = System.Text.Encoding.UTF8.GetString(encStr2);

                                            HostDic.Add(enPasskey, enPass);
                                        }
                                        // Re-saves the decoded values through
                                        // AddToHostDescriptionXML, which encrypts them and
                                        // rewrites the file with IsEnabled="1". The XmlDocument
                                        // being looped over is in memory, so rewriting the file
                                        // does not disturb the loop.
                                        AddToHostDescriptionXML(hDes, hKeyStr, enUser, enPass);
                                    }
                                    else if (IsEnabled == "1")
                                    {
                                        // Current storage, marked IsEnabled="1". Here 3 attributes
                                        // means Hostname, Hostkey and IsEnabled, and the key is
                                        // AES-decrypted and then passed to
                                        // Utilities.ConvertFromBase64 with "0".
                                        if (hostDescNode.Attributes.Count == 3)
                                        {
                                            hKeyStr = hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim();

                                            // An empty Hostkey, such as DeleteHostDesc leaves
                                            // behind, adds nothing to the dictionary.
                                            if (!string.IsNullOrEmpty(hKeyStr))
                                            {
                                                string decryptedStr = Utilities.ConvertFromBase64(RPCRegitryAPIs.AesHostKeyDecrypt(hKeyStr), "0");
                                                HostDic.Add(hDes, decryptedStr);
                                            }
                                        }
                                        else if (hostDescNode.Attributes.Count > 3)
                                        {
                                            // More than 3 attributes means Windows credentials,
                                            // and the user and password are each AES-decrypted
                                            // only, matching how AddToHostDescriptionXML stored
                                            // them. Entries with an empty Hostkey plus Windows
                                            // values are read this way too.
                                            string enUserkey = hDes + "OSUser";
                                            string enPasskey = hDes + "OSPass";

                                            if (hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser") != null)
                                            {
                                                enUser = hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim();
                                            }
                                            string decryptedStr1 = RPCRegitryAPIs.AesHostKeyDecrypt(enUser);
                                            HostDic.Add(enUserkey, decryptedStr1);

                                            if (hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass") != null)
                                            {
                                                enPass = hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim();
                                            }
                                            string decryptedStr2 = RPCRegitryAPIs.AesHostKeyDecrypt(enPass);
                                            HostDic.Add(enPasskey, decryptedStr2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

            }
        }
        /// <summary>
        /// Reads HostDescRM.xml for the current user into HostDic, mapping each entry's trimmed
        /// Hostname to its RememberKey text exactly as stored, with no decoding. Only entries with
        /// at least 2 attributes are read. An entry without a RememberKey attribute throws, and the
        /// swallowed exception leaves HostDic with the entries read before it.
        /// </summary>
        public static void ReadHostDescRMXML(out Dictionary<string, string> HostDic)
        {
            lock (_lockObject)
            {
                // Assigned before the try, so callers always get a dictionary, empty when the file
                // or the user element is missing.
                HostDic = new Dictionary<string, string>();
                var settings = new IniFile("RPCSettings.ini");
                String UserName = settings.Read("Username", "DesktopIconClick");
                String EncodedUserName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName));
                EncodedUserName = XmlConvert.EncodeName(EncodedUserName);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescRM.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescRM.xml");
                        XmlNodeList nodeList = doc.SelectNodes("/RemotePC");
                        string hDes = string.Empty,
                            rKeyStr = string.Empty;

                        XmlNode hostMachineXNode = nodeList[0];
                        XmlNode node = hostMachineXNode.SelectSingleNode(EncodedUserName);

                        if (node != null && node.HasChildNodes)
                        {
                            foreach (XmlNode hostDescNode in node.ChildNodes)
                            {
                                if (hostDescNode.Attributes.Count >= 2)
                                {

                                    hDes = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim();
                                    rKeyStr = hostDescNode.Attributes.GetNamedItem((string)"RememberKey").Value.Trim();
                                    // A repeated host name throws here and ends the read in the
                                    // same way.
                                    HostDic.Add(hDes, rKeyStr);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

            }
        }
        /// <summary>
        /// This function will remove the description
        /// </summary>
        /// <param name="HostDes">Description to remove</param>
        public static void DeleteHostDesc(String HostDes, string PKAWL)
        {
            lock (_lockObject)
            {
                var settings = new IniFile("RPCSettings.ini");
                List<string> hDList = new List<string> { };
                try
                {
                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList nodeList = doc.SelectNodes("/RemotePC");
                        // PKAWL selects what is cleared for the matching host. "APC" clears the
                        // Hostkey of a key entry, "AWL" clears the Windows user and password of a
                        // credential entry, and an empty value reduces any matching entry to the
                        // bare host name with an empty key. The host entry stays in the file; only
                        // its values are emptied.
                        string PCAWL = PKAWL;
                        string hDes = string.Empty,
                                hKeyStr = string.Empty,
                                hWinUsr = string.Empty,
                                hWinPass = string.Empty;
                        bool Exist = false;
                        XmlNode usernameNode = nodeList[0];
                        string UserName = settings.Read("Username", "DesktopIconClick");
                        String EncodedUserName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName));
                        EncodedUserName = XmlConvert.EncodeName(EncodedUserName);
                        XmlNode node = usernameNode.SelectSingleNode(EncodedUserName);

                        if (node != null && node.HasChildNodes)
                        {
                            foreach (XmlNode hostDescNode in node.ChildNodes)
                            {
                                if (hostDescNode.Attributes.Count >= 2)
                                {
                                    // Reset for every entry, so the decision below applies only to
                                    // the node being read.
                                    Exist = false;
                                    string desc = string.Empty;
                                    if (HostDes.Trim() == hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim())
                                    {
                                        // APC case: "name|" is written back as the Hostname with
                                        // an empty Hostkey, which CheckHostDescXML and
                                        // ReadHostDescriptionsXML then treat as holding no key.
                                        if (hostDescNode.Attributes.Count == 3 && !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim()) && PCAWL == "APC")
                                        {
                                            Exist = true;
                                            desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + string.Empty;
                                        }
                                        else
                                        {
                                            if (hostDescNode.Attributes.Count > 3)
                                            {
                                                if (!string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim()))
                                                {
                                                    if (PCAWL == "AWL")
                                                    {
                                                        Exist = true;
                                                        // AWL case: "name||" splits into three fields and is
                                                        // written as the Hostname with an empty Hostwinuser
                                                        // and Hostwinpass.
                                                        desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + string.Empty + "|" + string.Empty;
                                                    }
                                                }
                                            }
                                          // With no mode given, the matching entry becomes "name|"
                                          // whatever it held, so both kinds of credentials are
                                          // dropped.
                                          if (string.IsNullOrEmpty(PCAWL))
                                          {
                                              Exist = true;
                                              desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + string.Empty;
                                          }
                                        }

                                        // When the mode did not apply to the matching host's
                                        // entry, for example "AWL" on a key entry, that entry is
                                        // copied back as it was.
                                        if (!Exist)
                                        {
                                            if (hostDescNode.Attributes.Count == 3 && !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim()))
                                            {
                                                desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim();
                                            }
                                            else if (hostDescNode.Attributes.Count > 3)
                                            {
                                                if (!string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim()))
                                                {
                                                    desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim();
                                                }
                                            }
                                        }
                                    }
                                    else if (hostDescNode.Attributes.Count == 3 && !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim()))
                                    {
                                        // Entries for other hosts are copied unchanged, and ones
                                        // with no stored credentials are dropped.
                                        desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostkey").Value.Trim();
                                    }
                                    else if (hostDescNode.Attributes.Count > 3)
                                    {
                                        if (!string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim()))
                                        {
                                            desc = hostDescNode.Attributes.GetNamedItem((string)"Hostname").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostwinuser").Value.Trim() + "|" + hostDescNode.Attributes.GetNamedItem((string)"Hostwinpass").Value.Trim();
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(desc))
                                    {
                                        hDList.Add(desc);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
                try
                {
                    // An empty list skips the rewrite, so the file keeps its old content instead
                    // of being reduced to a NoHosts element.
                    if (hDList != null && hDList.Count > 0)
                    {
                        WriteHostDescriptionsXML(hDList);
                    }
                }
                catch (Exception)
                {

                }
            }

        }

        /// <summary>
        /// Temporary websocket connection creation for Manual Refresh reequirement
        /// </summary>
        /// <param name="type"></param>
        public static WebSocketClient.RPCWebSocketClient CreateTempWebSocket(string type)
        {
            var settings = new IniFile("RPCSettings.ini");
            // Holds the latest attempt's client. It is returned either connected or, once the
            // retries run out, as it stands.
            WebSocketClient.RPCWebSocketClient WebSocketBroker = null;
            RPCSuiteLog.WriteLogFile("WebSocket Reatrted for manual Refresh");
            // Counts failed connection attempts.
            int loopcount = 0;
            while (true)
            {
                // Settings are re-read on each attempt, so changes to the token, broker or proxy
                // values between attempts are picked up.
                string username = settings.Read("Username", "DesktopIconClick");
                string Authorization = settings.Read(username, "AT");
                string pcToken = settings.Read("ViewerAT", "AT");
                string broker_node = settings.Read("WB", "Broker");
                // Without a WB value in the Broker section, a fixed fallback host is used.
                if (string.IsNullOrEmpty(broker_node))
                {
                    broker_node = "broker1.example";
                }

                // type is joined to the format string itself before formatting, so whatever it
                // holds follows the machine_id value directly at the end of the query.
                string url = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}" + type,
                                                   broker_node, Authorization, pcToken, settings.Read("ID", "General Settings").Trim());

                // The previous attempt's client is discarded, and closed first if it reports a
                // connection.
                if (WebSocketBroker != null)
                {
                    if (WebSocketBroker.isConnected)
                    {
                        WebSocketBroker.CloseConnection();
                    }
                    WebSocketBroker = null;
                }
                var proxyip = string.Empty;
                string proxyport = string.Empty;
                string proxy_ty = settings.Read("proxytype", "Proxy Settings");
                string password = string.Empty;
                string username1 = string.Empty;
                string proxyUrl = string.Empty;
                if (proxy_ty == "1" || proxy_ty == "2")
                {
                    proxyip = settings.Read("proxyip", "Proxy Settings");
                    proxyport = settings.Read("proxyport", "Proxy Settings");
                    username1 = settings.Read("username", "Proxy Settings");
                    password = settings.Read("password", "Proxy Settings");

                    if (!string.IsNullOrEmpty(proxyip))
                    {
                        proxyUrl = "http://" + proxyip + ":" + proxyport;
                    }
                }
                WebSocketBroker = new WebSocketClient.RPCWebSocketClient(url, proxyUrl, username1, password);
                {
                    // isConnected is read as soon as the constructor returns, with no wait in
                    // between.
                    if (WebSocketBroker.isConnected)
                        break;

                    loopcount++;
                    // Gives up after the 21st failed attempt and returns that unconnected client.
                    // A 500 ms sleep follows each of the first 20 failures, so the loop waits
                    // about 10 s in total besides the time spent connecting.
                    if (loopcount >= 21)
                    {
                        return WebSocketBroker;
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }
            // Reached only through the break, that is, when an attempt reports connected.
            RPCSuiteLog.WriteLogFile("temp WebsockBroker Created for " + type + " to MAC");
            return WebSocketBroker;
        }     
    }

    /// <summary>
    /// A one-way WPF binding converter that cuts a string at its last colon. "PC-01:3" is shown as
    /// "PC-01" and "a:b:c" as "a:b", while strings without a colon and non-string values pass
    /// through unchanged.
    /// </summary>
    class MachineNameConvertor : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string name = value as string;
            if (name != null)
            {
                int index = name.LastIndexOf(":");
                if (index != -1)
                {
                    name = name.Substring(0, index);
                }
                return name;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack throws, so the converter suits only bindings that never write back to
            // the source.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// When the binding target type is Visibility, this converter turns Hidden into Collapsed and
    /// keeps Visible, so a hidden element gives up its layout space. For any other target type the
    /// value passes through unchanged.
    /// </summary>
    class VisiblityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                // The unboxing cast throws InvalidCastException when the source value is not a
                // Visibility, and a NullReferenceException when it is null.
                Visibility visibility = (Visibility)value;
                if (visibility == Visibility.Collapsed || visibility == Visibility.Hidden)
                {
                    visibility = Visibility.Collapsed;
                }
                else
                {
                    visibility = Visibility.Visible;
                }
                return visibility;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack throws, so this converter also suits only one-way bindings.
            throw new NotImplementedException();
        }
    }
}
