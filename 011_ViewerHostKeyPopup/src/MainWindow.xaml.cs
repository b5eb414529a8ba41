/*
 * Drives one popup window whose job is picked at start-up by App.bLaunchForWeb and App.cmdvalue.
 * It can ask for a host key and an optional Windows login, count down before a logoff or restart,
 * run restart and safe-mode commands, or run a session logger inside the constructor that posts to
 * web APIs and then ends the process. Saved keys, logins and remember-me flags live in two XML
 * files under App.dataPath, with one element per Windows user named from App.user, so App.user
 * must be set before any XML method runs; the add and read methods hold _lockObject around their
 * file access. Each Add method rebuilds "host|value" strings from the current file plus the new
 * value and hands them to a Write method, which removes the matching HostDesc element and appends
 * a fresh one. The loggers deserialize JSON left in App fields into SessioninfoInfo, send it
 * through ExecuteURL, store the returned session id in the ini file, and normally finish with
 * Environment.Exit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Reflection;

using System.Security.Principal;
using System.Windows.Media;
using System.Windows.Input;
using PerformanceCodec;

namespace ViewerHostKeyPopup
{
    public partial class MainWindow : Window
    {
        public static bool bAWL = false;
        /// <summary>
        /// Prefix of the User-Agent header; ExecuteURL appends App.Version, which the constructor
        /// reads from the ProductVersion entry of the ini file.
        /// </summary>
        public string AGENT = "CalvaBex Windows:";
        /// <summary>
        /// Request timeout in milliseconds, handed to HttpWebRequest.Timeout by ExecuteURL, so
        /// 12000 gives each attempt 12 seconds before a timeout WebException.
        /// </summary>
        public int HTTPTIMEOUT = 12000;
        /// <summary>
        /// Trimmed key from the last OK click. It stays empty when the key grid was hidden, and
        /// KeyOk_Click then passes that empty key along with the login, which makes
        /// AddToHostDescriptionXML keep the key already stored for the host.
        /// </summary>
        public string NewHostKey = string.Empty;   
        /// <summary>
        /// Windows login typed in the authentication grid; KeyOk_Click copies it here and saves it,
        /// encrypted, only while the remember box is checked.
        /// </summary>
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;
        /// <summary>
        /// Registry path under HKLM, set in the constructor; the safe-mode restart and command "14"
        /// create the key when it is missing, while the "9" confirm path in m_KeyOk_Click uses its
        /// own copy of the same string.
        /// </summary>
        public string m_registryPath = string.Empty;
        /// <summary>
        /// Instance reader for RPCSettings.ini. The static XML helpers cannot reach it and build
        /// their own IniFile objects on the same file name.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Reader for HostDesc.ini, used for the host description in UnattendedStartTimeLogger; the
        /// email alert methods open their own instance of the same file.
        /// </summary>
        IniFileForUnicode ini_unicode = new IniFileForUnicode("HostDesc.ini");
        /// <summary>
        /// Seconds left in the countdown started by WindowStyles; dispatcherTimer_Tick lowers it by
        /// one per tick, runs the confirm action when it reaches 0 and shuts the application down
        /// once it is below 0.
        /// </summary>
        int count = 30;
        /// <summary>
        /// Static so that the static Add and Read methods share it: it serializes the read, rebuild
        /// and rewrite of both XML files within this process, so two threads cannot interleave a
        /// load with a save.
        /// </summary>
        public static readonly object _lockObject = new object();      
        /// <summary>
        /// Created only for a web launch; it closes the progress window after 30 seconds.
        /// </summary>
        DispatcherTimer ApplicationCloseTimer;       
        /// <summary>
        /// Never assigned, so the countdown passes null as the event args to m_KeyOk_Click, which
        /// does not read them.
        /// </summary>
        RoutedEventArgs es;
        /// <summary>
        /// Flag value for ExitWindowsEx meaning a plain logoff of the current user; m_KeyOk_Click
        /// passes it for command "7" with reason 0.
        /// </summary>
        const ushort EWX_LOGOFF = 0;

        /// <summary>
        /// Native logoff call from user32; SetLastError keeps the Win32 error code available to
        /// Marshal.GetLastWin32Error after a failed call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int ExitWindowsEx(uint uFlags, uint dwReason);

        #region AddToHostDescriptionXML       
        /// <summary>
        /// Saves or clears the host key and Windows login for one host under the current user in
        /// HostDescriptions.xml. Existing HostDesc elements are turned into "host|…" strings, the
        /// string for HostDes is added or replaced, and the list goes to WriteHostDescriptionsXML
        /// with "modifyUser", which rewrites only the element for that host. A non-empty Password
        /// becomes a new encrypted key; an empty one keeps or clears the stored key, and a
        /// non-empty WinUser then appends the encrypted login to the host's string.
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes,string Password,string WinUser,string WinPass)
        {
         
            // For the RemoteDesktop product, entries are keyed by App.hostMacID instead of the
            // description, so callers can pass App.HostDesc in both cases; the constructor looks
            // the remember flag up with the same key.
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                HostDes = App.hostMacID;
            }
            lock (_lockObject)
            {
                string hostDesUnChanged = string.Empty;
                // Taken after the RemoteDesktop swap, so WriteHostDescriptionsXML searches the
                // list for the same key that is added to it here.
                hostDesUnChanged = HostDes;
                IniFile clsObjIni = new IniFile("RPCSettings.ini"); 
                List<string> temp = new List<string>();
                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, XmlDocument.Load does not fetch external DTDs or entities
                    // referenced by the file.
                    xDoc.XmlResolver = null;
                    Log.WriteLogFile("App data path: " + App.dataPath.ToString()); 
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        xDoc.Load(App.dataPath + "HostDescriptions.xml");
                        // Selects the root element by the product name. If the root has another
                        // name, nodeList[0] is null, the SelectSingleNode call below throws, and
                        // the empty catch leaves temp empty, so the write that follows changes
                        // nothing.
                        XmlNodeList nodeList = xDoc.SelectNodes("/" + ProductInfo.Name);

                        string actHostDesUNChange = string.Empty;
                        string actWinUsername = string.Empty;
                        string actWinPassword = string.Empty;
                        string actHostKey = string.Empty;

                        XmlNode parentNode = nodeList[0];

                        string winUserName = string.Empty;
                        winUserName = App.user;

                        // Element name for the current user: the UTF-8 bytes of App.user are
                        // Base64-encoded, then XmlConvert.EncodeName escapes characters an XML
                        // name cannot hold. For App.user "ab" the Base64 is "YWI=" and the '=' is
                        // escaped, giving "YWI_x003D_". The Write and Read methods derive the same
                        // name the same way.
                        string machineIDB64Encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(winUserName));
                        machineIDB64Encoded = XmlConvert.EncodeName(machineIDB64Encoded);

                        // Null when this user has no element yet; then only the new entry for
                        // HostDes goes into temp.
                        XmlNode ChildNode = parentNode.SelectSingleNode(machineIDB64Encoded);

                        bool hdskEntertedWhileConn = false;
                        if (ChildNode != null && ChildNode.HasChildNodes)
                        {
                            foreach (XmlNode node in ChildNode.ChildNodes)
                            {
                                // Elements written by WriteHostDescriptionsXML also carry
                                // IsEnabled: three attributes for key only, four for login only,
                                // five for key and login, so the Count tests below tell these
                                // shapes apart.
                                if (node.Attributes.Count >= 2)
                                {
                                    string temp_hostKey = string.Empty;
                                    // Matching uses HostDes as passed against the trimmed stored
                                    // Hostname.
                                    if (HostDes == node.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (!string.IsNullOrEmpty(Password))
                                        {
                                            // New key: the App.ConvertToBase64ForPK text is
                                            // AES-encrypted to Base64, giving "host|cipher", a
                                            // two-field entry that WriteHostDescriptionsXML stores
                                            // as Hostkey.
                                            string psedEncrptAESPwd = AesHostKeyEncrypt(App.ConvertToBase64ForPK(Password));
                                            temp_hostKey = HostDes.Trim() + "|" + psedEncrptAESPwd;
                                        }
                                        else
                                        {
                                            // a login saved without a key keeps the stored key; the call with all four empty clears it
                                            string OTP = string.IsNullOrEmpty(WinUser + WinPass) ? string.Empty : node.Attributes.GetNamedItem("Hostkey")?.Value.Trim();
                                            temp.Add(HostDes.Trim() + "|" + OTP);
                                        }
                                        // Marks the host as present so the block after the loop
                                        // does not add a second entry for it.
                                        hdskEntertedWhileConn = true;
                                    }
                                    else if (node.Attributes.Count == 3 && node.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                    {
                                        // Another host with a non-empty key and no login is kept
                                        // as "name|key".
                                        temp_hostKey = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                    }
                                    else if (node.Attributes.Count > 3)
                                    {
                                        // Another host with four or more attributes is kept as
                                        // "name|user|pass" when either login part is non-empty;
                                        // its key is not carried into the string.
                                        if (!string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(node.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                        {                                            
                                               temp_hostKey = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + node.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            
                                        }
                                    }

                                    // Empty when the loop matched HostDes with an empty Password
                                    // (that entry was already added directly) or when another host
                                    // had nothing worth keeping.
                                    if (!string.IsNullOrEmpty(temp_hostKey))
                                    {
                                        temp.Add(temp_hostKey);
                                    }
                                }
                            }
                        }

                        // HostDes had no element: it is added, with an empty key field ("host|")
                        // when no Password was given.
                        if (!hdskEntertedWhileConn)
                        {
                            if (!string.IsNullOrEmpty(Password))
                            {
                              
                                string psedEncrptAESPwd = AesHostKeyEncrypt(App.ConvertToBase64ForPK(Password));
                                temp.Add(HostDes.Trim() + "|" + psedEncrptAESPwd);
                            }
                            else
                            {
                                string OTP = string.Empty;
                                temp.Add(HostDes.Trim() + "|" + OTP);
                            }
                        }
                    }
                    else
                    {
                        // No file yet: the list holds just the entry for HostDes.
                        if (!string.IsNullOrEmpty(Password))
                        {
                            string psedEncrptAESPwd = AesHostKeyEncrypt(App.ConvertToBase64ForPK(Password));
                            temp.Add(HostDes.Trim() + "|" + psedEncrptAESPwd);
                        }
                        else
                        {
                            string OTP = string.Empty;
                            temp.Add(HostDes.Trim() + "|" + OTP);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
                // the host login goes after the key, or in place of an empty one
                int hostEntry = temp.FindIndex(t => t.Split('|')[0] == HostDes.Trim());
                // TrimEnd drops the trailing separator of an empty key before the login is
                // appended, so "pc|" becomes "pc|U|P" (three fields, login only) and "pc|K"
                // becomes "pc|K|U|P" (four fields); WriteHostDescriptionsXML chooses the attribute
                // layout from that count. The login is encrypted without the ConvertToBase64ForPK
                // step used for keys, and an empty WinPass encrypts to an empty field.
                if (hostEntry >= 0 && !string.IsNullOrEmpty(WinUser))
                    temp[hostEntry] = temp[hostEntry].TrimEnd('|') + "|" + AesHostKeyEncrypt(WinUser) + "|" + AesHostKeyEncrypt(WinPass);
                try
                {
                    // One entry is written: the one the search in WriteHostDescriptionsXML stops
                    // at, normally the one for hostDesUnChanged. The other strings only make up
                    // the list it searches. Failures here are ignored.
                    MainWindow.WriteHostDescriptionsXML(temp, "modifyUser", hostDesUnChanged);
                }
                catch (Exception ex)
                {

                }
            }
        }

        #endregion
        /// <summary>
        /// Applies one change to the current user's element in HostDescriptions.xml, first creating
        /// the file with its root and user element when it is missing. With "modifyUser" it takes
        /// the list entry whose first field equals hostDesc, removes the HostDesc element with that
        /// Hostname and appends a new one built from the entry's fields; with "deleteUser" it
        /// removes the user's whole element. Each removal and each add is saved to disk at once, so
        /// a removal is already on disk if the following add fails.
        /// </summary>
        public static void WriteHostDescriptionsXML(List<string> hDList, string modifyValue,string hostDesc)
        {
            try
            {
                // App.dataPath is joined without a separator here, in the Read method and in
                // AddToHostDescriptionXML, so they all address the same file.
                string data_path = App.dataPath + "HostDescriptions.xml";                // Path to store the HostDescriptions.xml file

                IniFile clsObjIni = new IniFile("RPCSettings.ini");
                string winUserName = string.Empty;
                winUserName = App.user;

                string machineIDB64Encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(winUserName));
                machineIDB64Encoded = XmlConvert.EncodeName(machineIDB64Encoded);

                String[] temp = null;

                string hostkeytemp = string.Empty;
                string winUsertemp = string.Empty;

                // The loop stops at the entry for hostDesc; if none matches, temp is left as the
                // split of the last entry, and it stays null for an empty list or for any other
                // modifyValue.
                if (modifyValue == "modifyUser")
                {
                    foreach (string iList in hDList)
                    {
                        temp = iList.Split('|');
                        if (!(String.IsNullOrEmpty(hostDesc)))
                        {
                            if (temp[0] == hostDesc.Trim())
                            {
                                break;
                            }
                        }
                    }
                }

                // Field count of the chosen entry: 2 means name and key, 3 name and login, 4 name,
                // key and login. Any other count, including 0 when temp is null, makes the
                // switches below add nothing.
                int leng = 0;
                if (temp != null)
                {
                    leng = temp.Length;
                }

                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                try
                {
                    // A missing file is created with a root named after the product and an empty
                    // element for this user, so the XDocument load below has a file to read.
                    if (File.Exists(data_path))
                    {
                        xDoc.Load(data_path); // Load the HostDescriptions.xml file  
                    }
                    else
                    {
                        XmlNode rootNode = xDoc.DocumentElement;
                        XmlElement elem = xDoc.CreateElement(string.Empty, ProductInfo.Name, string.Empty);

                        xDoc.AppendChild(elem);
                        XmlElement childNode = xDoc.CreateElement(string.Empty, machineIDB64Encoded, string.Empty);
                        elem.AppendChild(childNode);
                        xDoc.Save(data_path);
                    }
                }
                catch (Exception ex)
                {
                    // A load or create failure is only logged; xDoc then has no root, rootNode
                    // below is null, and the empty catch further down drops the whole change.
                    Log.WriteLogFile("Exception @ writehostdesc: " + ex.ToString());
                }

                try
                {
                    XmlNode rootNode = xDoc.DocumentElement;
                    if (xDoc.SelectNodes(rootNode.Name.ToString()) != null)
                    {
                        // The file is read again as an XDocument for the LINQ edits; the
                        // XmlDocument above only created it or showed that it parses.
                        XDocument xDoc1 = System.Xml.Linq.XDocument.Load(data_path);
                        // Despite its name, xDocument is this user's element, or null when the
                        // file has none for the user.
                        XElement xDocument = xDoc1.Descendants(ProductInfo.Name).Descendants(machineIDB64Encoded).FirstOrDefault();
                        if (xDocument != null)
                        {
                            // "deleteUser" removes every host stored for this user, saves, and
                            // returns before the add below.
                            if (modifyValue == "deleteUser")
                            {
                                xDocument.Remove();
                                xDoc1.Save(data_path);
                                return;
                            }
                            else
                            {
                                // Removes the old element for the host so the add below replaces
                                // it instead of duplicating it; only the first match is removed.
                                // When temp is null this lambda throws, and the outer empty catch
                                // swallows it.
                                var hostDescEntrybyUser = xDoc1.Descendants(ProductInfo.Name).Descendants(machineIDB64Encoded).Descendants("HostDesc").Where(m => (string)m.Attribute("Hostname") == temp[0]).FirstOrDefault();


                                if (hostDescEntrybyUser != null)
                                {
                                    hostDescEntrybyUser.Remove();
                                    xDoc1.Save(data_path);
                                }
                            }
                        }


                        if (xDocument != null)
                        {
                            try
                            {
                                // Attribute layout follows the field count: in case 4 temp[1] is
                                // the key and temp[2], temp[3] the login; in case 3 temp[1],
                                // temp[2] are the login; in case 2 temp[1] is the key.
                                switch (leng)
                                {
                                    case 4:
                                        xDoc1.Descendants(ProductInfo.Name).Descendants(machineIDB64Encoded).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostkey", temp[1]), new XAttribute("Hostwinuser", temp[2]), new XAttribute("Hostwinpass", temp[3]), new XAttribute("IsEnabled", "1")));
                                        xDoc1.Save(data_path);
                                        break;
                                    case 3:
                                        xDoc1.Descendants(ProductInfo.Name).Descendants(machineIDB64Encoded).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostwinuser", temp[1]), new XAttribute("Hostwinpass", temp[2]), new XAttribute("IsEnabled", "1")));
                                        xDoc1.Save(data_path);
                                        break;
                                    case 2:
                                        xDoc1.Descendants(ProductInfo.Name).Descendants(machineIDB64Encoded).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostkey", temp[1]), new XAttribute("IsEnabled", "1")));
                                        xDoc1.Save(data_path);
                                        break;
                                }

                            }
                            catch (Exception exp)
                            {
                                Log.WriteLogFile("Inner exception @ WriteHost if:" + exp.ToString());

                            }
                        }
                        else
                        {
                            // The file exists but has no element for this user: the user element
                            // is created around the new HostDesc, under the first element named
                            // after the product.
                            try
                            {
                                switch (leng)
                                {
                                    case 4:
                                        xDoc1.Descendants(ProductInfo.Name).FirstOrDefault().Add(new XElement(machineIDB64Encoded, new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostkey", temp[1]), new XAttribute("Hostwinuser", temp[2]), new XAttribute("Hostwinpass", temp[3]), new XAttribute("IsEnabled", "1"))));
                                        xDoc1.Save(data_path);
                                        break;
                                    case 3:
                                        xDoc1.Descendants(ProductInfo.Name).FirstOrDefault().Add(new XElement(machineIDB64Encoded, new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostwinuser", temp[1]), new XAttribute("Hostwinpass", temp[2]), new XAttribute("IsEnabled", "1"))));
                                        xDoc1.Save(data_path);
                                        break;
                                    case 2:
                                        xDoc1.Descendants(ProductInfo.Name).FirstOrDefault().Add(new XElement(machineIDB64Encoded, new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostkey", temp[1]), new XAttribute("IsEnabled", "1"))));
                                        xDoc1.Save(data_path);
                                        break;
                                }

                            }
                            catch (Exception exp)
                            {
                                Log.WriteLogFile("Inner exception @ WriteHost else:" + exp.ToString());

                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ WriteHostDescXML: " + ex.ToString());
            }
        }

        #region AddToHostDescriptionRMXML       
        /// <summary>
        /// Records the remember-me flag for one host in HostDescRM.xml under the current user, with
        /// the same rebuild-then-write pattern as AddToHostDescriptionXML. Existing hosts become
        /// "host|flag" strings, the string for HostDes is added or replaced, and
        /// WriteHostDescriptionsRMXML rewrites the element for HostDes. Here the lock is taken
        /// before the RemoteDesktop swap of HostDes.
        /// </summary>
        public static void AddToHostDescriptionRMXML(string HostDes, string RememberKey)
        {
            lock (_lockObject) 
            { 
                

                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    HostDes = App.hostMacID;
                }

                IniFile clsObjIni = new IniFile("RPCSettings.ini");
                List<string> temp = new List<string>();
                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    Log.WriteLogFile("App data path: " + App.dataPath.ToString());
                    if (File.Exists(App.dataPath + "HostDescRM.xml"))
                    {
                        xDoc.Load(App.dataPath + "HostDescRM.xml");
                        XmlNodeList nodeList = xDoc.SelectNodes("/" + ProductInfo.Name);                       

                        string actHostDesUNChange = string.Empty;
                        string actHostKey = string.Empty;

                        XmlNode parentNode = nodeList[0];

                        string winUserName = string.Empty;
                        winUserName = App.user;

                        string machineIDB64Encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(winUserName));
                        machineIDB64Encoded = XmlConvert.EncodeName(machineIDB64Encoded);

                        XmlNode ChildNode = parentNode.SelectSingleNode(machineIDB64Encoded);

                        bool hdskEntertedWhileConn = false;
                        if (ChildNode != null && ChildNode.HasChildNodes)
                        {
                            foreach (XmlNode node in ChildNode.ChildNodes)
                            {
                                if (node.Attributes.Count >= 2)
                                {
                                    string temp_hostKey = string.Empty;
                                    // Both sides are trimmed here, unlike the key file's match.
                                    if (HostDes.Trim() == node.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        // KeyOk_Click passes "1" or "0" here, so an entry for the
                                        // host is produced.
                                        if (!string.IsNullOrEmpty(RememberKey))
                                        {
                                            temp_hostKey = HostDes.Trim() + "|" + RememberKey;

                                        }
                                        hdskEntertedWhileConn = true;
                                    }
                                    else if (node.Attributes.Count == 2 && !string.IsNullOrEmpty(node.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                                    {
                                        temp_hostKey = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                    }                                    

                                    if (!string.IsNullOrEmpty(temp_hostKey))
                                    {
                                        temp.Add(temp_hostKey);
                                    }
                                }
                            }
                        }

                        if (!hdskEntertedWhileConn)
                        {
                            if (!string.IsNullOrEmpty(RememberKey))
                            {

                                temp.Add(HostDes.Trim() + "|" + RememberKey);
                            }
                        }
                    }
                    else
                    {
                        // No file yet: the list holds only this host's flag.
                        if (!string.IsNullOrEmpty(RememberKey))
                        {                            
                            temp.Add(HostDes.Trim() + "|" + RememberKey);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
                try
                {
                    // Passes HostDes after the RemoteDesktop swap, matching the key added to temp.
                    MainWindow.WriteHostDescriptionsRMXML(temp, HostDes);
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Writes one host's remember flag: it picks the list entry for hostDesc, removes that
        /// host's element for the current user and appends HostDesc with Hostname and RememberKey,
        /// creating the file, root and user element when missing. The entry needs at least two
        /// fields; temp[1] is read without a length check, and the exception a shorter entry causes
        /// is logged by the inner catch.
        /// </summary>
        static void WriteHostDescriptionsRMXML(List<string> hDList,string hostDesc)
        {

            try
            {
                String data_path = App.dataPath + "\\HostDescRM.xml";

                IniFile clsObjIni = new IniFile("RPCSettings.ini");
                string winUserName = string.Empty;
                winUserName = App.user;

                string machineIDB64Encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(winUserName));
                machineIDB64Encoded = XmlConvert.EncodeName(machineIDB64Encoded);

                String[] temp = null ;
                
                string hostkeytemp = string.Empty;
                string winUsertemp = string.Empty;

                // Unlike the key-file writer, this search runs on every call: it stops at the
                // entry for hostDesc, and when none matches temp holds the last entry, or null for
                // an empty list.
                foreach (string iList in hDList)
                {
                    temp = iList.Split('|');
                    if (!(String.IsNullOrEmpty(hostDesc)))
                    {
                        if (temp[0] == hostDesc.Trim())
                        {
                            break;
                        }
                    }
                }

                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                try
                {
                    if (File.Exists(data_path))
                    { 
                        xDoc.Load(data_path);
                    }
                    else
                    {
                        XmlNode rootNode = xDoc.DocumentElement;
                        XmlElement elem = xDoc.CreateElement(string.Empty, ProductInfo.Name, string.Empty);
                        
                        xDoc.AppendChild(elem);
                        XmlElement childNode = xDoc.CreateElement(string.Empty, machineIDB64Encoded, string.Empty);
                        elem.AppendChild(childNode);
                        xDoc.Save(data_path);                       
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ writehostdesc: " + ex.ToString());
                }

                try
                {  
                    XmlNode rootNode = xDoc.DocumentElement;
                    if (xDoc.SelectNodes(rootNode.Name.ToString()) != null)
                    {
                        
                        // Reloaded as an XDocument for the LINQ remove and add.
                        XDocument xDoc1 = System.Xml.Linq.XDocument.Load(data_path);
                        XElement xDocument = xDoc1.Descendants(ProductInfo.Name).Descendants(machineIDB64Encoded).FirstOrDefault();


                        if (xDocument != null)
                        {
                                // Removes the host's existing element so the add that follows
                                // replaces it.
                                var hostDescEntrybyUser = xDoc1.Descendants(ProductInfo.Name).Descendants(machineIDB64Encoded).Descendants("HostDesc").Where(m => (string)m.Attribute("Hostname") == temp[0]).FirstOrDefault();
                                if (hostDescEntrybyUser != null)
                                {
                                    hostDescEntrybyUser.Remove();
                                    xDoc1.Save(data_path);
                                }
                        }
                        

                        if (xDocument != null)
                        {
                            try
                            {  
                                // Exactly two attributes, the shape AddToHostDescriptionRMXML
                                // keeps for other hosts on the next rebuild.
                                xDoc1.Descendants(ProductInfo.Name).Descendants(machineIDB64Encoded).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("RememberKey", temp[1])));
                                        xDoc1.Save(data_path);
                                        
                            }
                            catch (Exception exp)
                            {
                                Log.WriteLogFile("Inner exception @ WriteRMHost if:" + exp.ToString());

                            }
                        }
                        else
                        {
                            try
                            {   
                                    // No element for this user yet: it is created around the new
                                    // entry.
                                    xDoc1.Descendants(ProductInfo.Name).FirstOrDefault().Add(new XElement(machineIDB64Encoded, new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("RememberKey", temp[1]) )));
                                    xDoc1.Save(data_path);
                                
                            }
                            catch (Exception exp)
                            {
                                Log.WriteLogFile("Inner exception @ WriteRMHost else:" + exp.ToString());

                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ WriteHostDescriptionsRMXML inner : " + ex.ToString());
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ WriteHostDescriptionsRMXML : " + e.ToString());
            }
        }

        /// <summary>
        /// Replaces the whole of HostDescRM.xml with the given "host|flag" list for the current
        /// user, so elements of other users are not kept. Each entry needs at least two fields; a
        /// shorter one throws into the empty catch and ends the write. An empty list writes a
        /// single empty NoHosts element, which ReadHostDescRMXML skips because it has no
        /// attributes.
        /// </summary>
        public static void WriteHostDescriptionsRMXML(List<string> hDList)
        {
            string data_path = App.dataPath + "\\HostDescRM.xml";
            IniFile clsObjIni = new IniFile("RPCSettings.ini");

            string winUserName = string.Empty;
            winUserName = App.user;

            string machineIDB64Encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(winUserName));
            machineIDB64Encoded = XmlConvert.EncodeName(machineIDB64Encoded);

            try
            {
                if (File.Exists(data_path))
                {
                    // The old file is removed first; a failed delete is ignored, and XmlTextWriter
                    // then creates or overwrites the file itself.
                    File.Delete(data_path);
                }
            }
            catch (Exception)
            {
                
            }
            try
            {
                XmlTextWriter textWritter = new XmlTextWriter(data_path, Encoding.UTF8);
                textWritter.Formatting = Formatting.Indented;
                textWritter.WriteStartDocument();
                textWritter.WriteStartElement(ProductInfo.Name);

                textWritter.WriteStartElement(machineIDB64Encoded);


                foreach (string iList in hDList)
                {
                    string validList = string.Empty;
                    string[] temp = iList.Split('|');


                        textWritter.WriteStartElement("HostDesc");
                        textWritter.WriteAttributeString("Hostname", temp[0]);
                        textWritter.WriteAttributeString("RememberKey", temp[1]);
                        textWritter.WriteEndElement();
                }

                if (hDList.Count == 0)
                {
                    textWritter.WriteStartElement("NoHosts");
                    textWritter.WriteEndElement();
                }

                // Closes the user element, then the root, in that order, before ending the
                // document.
                textWritter.WriteEndElement();
                textWritter.WriteEndElement();
                textWritter.WriteEndDocument();
                textWritter.Flush();
                textWritter.Close();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Returns host → remember flag for the current user from HostDescRM.xml. The dictionary is
        /// created first, so callers get an empty one when the file is missing, the user has no
        /// element, or loading fails.
        /// </summary>
        public static void ReadHostDescRMXML(out Dictionary<string, string> HostDic)
        {
            lock (_lockObject) 
            { 
                
                HostDic = new Dictionary<string, string>();
                IniFile clsObjIni = new IniFile("RPCSettings.ini");
                string winUserName = string.Empty;

                winUserName = App.user;

                Log.WriteLogFile("User: " + winUserName.ToString());

                string machineIDB64Encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(winUserName));
                machineIDB64Encoded = XmlConvert.EncodeName(machineIDB64Encoded);

                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    Log.WriteLogFile("App data path: " + App.dataPath.ToString());
                    if (File.Exists(App.dataPath + "HostDescRM.xml"))
                    {
                        xDoc.Load(App.dataPath + "HostDescRM.xml");
                        XmlNodeList nodeList = xDoc.SelectNodes("/" + ProductInfo.Name);

                        string actHostDesUNChange = string.Empty;
                        string actHostKeyB64 = string.Empty;

                        XmlNode parentNode = nodeList[0];

                        XmlNode ChildNode = parentNode.SelectSingleNode(machineIDB64Encoded);

                        if (ChildNode != null && ChildNode.HasChildNodes)
                        {
                            foreach (XmlNode node in ChildNode.ChildNodes)
                            {
                                // Two attributes are needed, which skips the NoHosts placeholder;
                                // an element lacking RememberKey makes GetNamedItem return null,
                                // and the resulting exception lands in the empty catch.
                                if (node.Attributes.Count >= 2)
                                {
                                    actHostDesUNChange = node.Attributes.GetNamedItem("Hostname").Value.Trim();                                    
                                    actHostKeyB64 = node.Attributes.GetNamedItem("RememberKey").Value.Trim();                                    

                                    // Dictionary.Add throws on a repeated Hostname; the empty
                                    // catch then ends the read, and the entries read before it
                                    // stay in HostDic.
                                    HostDic.Add(actHostDesUNChange, actHostKeyB64);   
                                }
                            }
                        }

                        
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        
        #endregion

       


        #region GetValues
        /// <summary>
        /// Decrypts a stored host key through CryptLib.AesHostKeyDecrypt; ReadHostDescriptionsXML
        /// uses it for elements marked IsEnabled="1".
        /// </summary>
        public static string GetValues(string valueToDecode)
        {
            return CryptLib.AesHostKeyDecrypt(valueToDecode);
        }
        /// <summary>
        /// Encrypts plainText with AES using the key and IV below and returns the ciphertext as
        /// Base64; null or empty input returns an empty string, and a failure is logged and also
        /// returns empty. AesCryptoServiceProvider defaults to CBC with PKCS7 padding, so n bytes
        /// of text become 16 × (n / 16 + 1) bytes: 20 bytes give 32, which Base64 turns into 44
        /// characters.
        /// </summary>
        public static string AesHostKeyEncrypt(string plainText)
        {
            string encryptedPassword = string.Empty;
            if (!string.IsNullOrEmpty(plainText))
            {
                try
                {
                    //32 bytes key
                    byte[] keyValue = Encoding.ASCII.GetBytes("YOUR-32-BYTE-AES-KEY-PLACEHOLDER");
                    //AES 128bit IV(Initialization vector)
                    byte[] ivValue = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");



                    byte[] encrypted;
                    // Create an AES object
                    // with the specified key and IV.
                    using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
                    {

                        // Create an encryptor to perform the stream transform.
                        ICryptoTransform encryptor = aesAlg.CreateEncryptor(keyValue, ivValue);

                        // Create the streams used for encryption.
                        using (MemoryStream msEncrypt = new MemoryStream())
                        {
                            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                            {
                                // StreamWriter's default encoding is UTF-8 without a byte order
                                // mark, so only the text's own bytes are encrypted.
                                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                                {
                                    //Write all data to the stream.
                                    swEncrypt.Write(plainText);
                                }
                                // Read after the StreamWriter is disposed: disposing it closes the
                                // CryptoStream, which writes the final padded block, and
                                // MemoryStream.ToArray still works on a closed stream. Reading
                                // before that would miss the last block.
                                encrypted = msEncrypt.ToArray();
                            }
                        }
                    }
                    encryptedPassword = Convert.ToBase64String(encrypted);
                }
                catch (System.Exception ex)
                {
                    Log.WriteLogFile("Exception @ AesHostKeyEncrypt [" + ex.ToString() + "]");
                }
            }
            return encryptedPassword;
        }


        #endregion

        #region ReadHostDescriptionsXML        
        /// <summary>
        /// Returns host → plain key for the current user from HostDescriptions.xml. Elements
        /// without a Hostkey attribute, or with an empty one, are skipped, so a host whose key was
        /// cleared is absent; login attributes are not read. Marked keys are decrypted and the rest
        /// read as Base64 of UTF-8 text. A bad value or a repeated Hostname throws into the empty
        /// catch and leaves the entries read so far.
        /// </summary>
        public static void ReadHostDescriptionsXML(out Dictionary<string, string> HostDic)
        {
            lock (_lockObject) 
            { 
                HostDic = new Dictionary<string, string>();
                IniFile clsObjIni = new IniFile("RPCSettings.ini");
                string winUserName = string.Empty;

                winUserName = App.user;

                Log.WriteLogFile("User: " + winUserName.ToString());

                string machineIDB64Encoded = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(winUserName));
                machineIDB64Encoded = XmlConvert.EncodeName(machineIDB64Encoded);

                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    Log.WriteLogFile("App data path: " + App.dataPath.ToString());
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        xDoc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList nodeList = xDoc.SelectNodes("/" + ProductInfo.Name);
                        string actHostDesUNChange = string.Empty;
                        string actHostKeyB64 = string.Empty;
                        string actUN = string.Empty;

                        XmlNode parentNode = nodeList[0];

                        XmlNode ChildNode = parentNode.SelectSingleNode(machineIDB64Encoded);
                        if (ChildNode != null && ChildNode.HasChildNodes)
                        {
                            foreach (XmlNode node in ChildNode.ChildNodes)
                            {
                                if (node.Attributes.Count >= 2 && node.Attributes.GetNamedItem("Hostkey") != null)
                                {
                                   actHostDesUNChange = node.Attributes.GetNamedItem("Hostname").Value.Trim();
                                   actHostKeyB64 = node.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                   if (!string.IsNullOrEmpty(actHostKeyB64)) 
                                   {
                                       // WriteHostDescriptionsXML stores the key AES-encrypted and marks it IsEnabled="1"
                                       if (node.Attributes.GetNamedItem("IsEnabled")?.Value.Trim() == "1")
                                       {
                                           HostDic.Add(actHostDesUNChange, GetValues(actHostKeyB64));
                                       }
                                       else
                                       {
                                           // Unmarked keys are plain Base64 of UTF-8, so "Ym9i"
                                           // yields "bob".
                                           byte[] data2 = Convert.FromBase64String(actHostKeyB64);
                                           HostDic.Add(actHostDesUNChange, System.Text.Encoding.UTF8.GetString(data2));
                                       }
                                   }                                    
                                } 
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// Configures the window from App.bLaunchForWeb and App.cmdvalue. Outside a web launch, an
        /// else-if chain handles the commands that act at once (restarts, proxy ping, loggers), and
        /// separate checks afterwards set the layout for key entry, login entry and the countdown
        /// popup. Commands "12", "14" and the logger commands normally end the process inside the
        /// constructor, so their window is not shown. A web launch shows only a connecting view
        /// that closes after 30 seconds.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            string procName = Process.GetCurrentProcess().MainModule.FileName;
            this.Title = "CalvaBex";
            m_registryPath = @"SYSTEM\CurrentControlSet\Control\SafeBoot\Network\RPCService";
            SourceInitialized += WindowIconHelper.RemoveIcon;
            Error.Visibility = Visibility.Collapsed;

            // App.Version feeds the User-Agent that ExecuteURL sends.
            string Ver = ini.Read("ProductVersion", "General Settings");

            App.Version = Ver;
            Log.WriteLogFile("LOGGER : CALVABEX : Production Versoin from ini : " + Ver);

            if (!App.bLaunchForWeb)
            {
                if (!string.IsNullOrEmpty(App.HostDesc))
                {
                    HostName.Text = App.HostDesc.ToString();
                }
                Error.Text = "";
                KeyTextBlock.Text = Properties.strings.KeyTextBlock;

                this.Topmost = true;
                KeyTextBlock.Foreground = Application.Current.Resources["TextBlockColor1"] as SolidColorBrush;
                // Cleared for every non-web launch; in this window only command "13" sets it back
                // to true.
                App.bWLAllowed = false;
                // For "1", the text chosen here is replaced by the shared key-prompt block further
                // down; what remains from this branch is the PersonalKeyHelp visibility.
                if (App.cmdvalue == "1")
                {
                    try
                    {
                        if (App.bInstant)
                        {
                            KeyTextBlock.Text = Properties.strings.KeyTextBlock1;
                            PersonalKeyHelp.Visibility = Visibility.Collapsed;
                        }
                        else if (App.bAlwaysOn)
                        {
                            KeyTextBlock.Text = Properties.strings.KeyTextBlock2;
                            PersonalKeyHelp.Visibility = Visibility.Visible;
                            Error.Visibility = Visibility.Collapsed;

                        }
                        else
                        {
                            KeyTextBlock.Text = Properties.strings.KeyTextBlock2;
                            PersonalKeyHelp.Visibility = Visibility.Visible;

                        }
                        KeyTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    catch (Exception ex)
                    {
                        KeyTextBlock.Text = Properties.strings.KeyTextBlock2;
                        KeyTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    }
                }
                else if (App.cmdvalue == "2")
                {

                }
                else if (App.cmdvalue == "7")
                {
                    // Command "7" is the one that starts the countdown here; the message grid for
                    // it is shown further down, and the countdown or the button runs the logoff in
                    // m_KeyOk_Click.
                    WindowStyles(Properties.strings.String_SignOut, Properties.strings.String_Loggedoff + "\n\n" + Properties.strings.String_want_to_proceed, Properties.strings.String_Signout30);
                }
                else if (App.cmdvalue == App.MACHINE_RESTART)
                {
                    // Restart without confirmation: sets IsReboot=1 in the ini section named after
                    // the user (the DesktopIconClick username, else the RegSettings one), sends
                    // the restart email, pauses 2 seconds and signals the restart event. It then
                    // clears the safe-boot setting and schedules a forced restart in 7 seconds.
                    // The restart runs even when the steps in this try fail.
                    try
                    {
                        Log.WriteLogFile("CMD : " + App.cmdvalue + " : Session going to restart.");

                        IniFile iniFile = new IniFile("RPCSettings.ini");
                        string HostDesc = iniFile.Read("Host Description", "RegSettings");
                        string user = iniFile.Read("Username", "DesktopIconClick");
                        if (string.IsNullOrEmpty(user))
                        {
                            user = iniFile.Read("Username", "RegSettings");
                        }

                        iniFile.Write("IsReboot", "1", user);

                        Log.WriteLogFile("CMD : " + App.cmdvalue + " : HostDescription [" + HostDesc + "]");                        
                        SendRestartEmailAlertRequest(HostDesc, App.log_proxy_topic);                        
                        Thread.Sleep(2000);
                        // A named, manual-reset event: the constructor opens the event if another
                        // process already created it under that name, and Set leaves it signalled
                        // for every waiter until it is reset.
                        EventWaitHandle g_waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.RESTART_TRIGGER);
                        g_waitHandle.Set();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("CMD : " + App.cmdvalue + " : Exception : " + ex.Message);
                    }

                    // Runs through cmd so bcdedit and shutdown share one call; the shutdown
                    // message includes ProductInfo.Name. Any exit code other than 1 is logged as
                    // success.
                    if (ExecuteBcdEdit("/c bcdedit /deletevalue {current} safeboot & shutdown -t 7 -r -f -c \"Your "+ProductInfo.Name+" admin has issued a reboot.\" ") != 1)
                    {
                        Log.WriteLogFile("CMD : " + App.cmdvalue + " : Session restart : Success");
                    }

                    else
                    {
                        Log.WriteLogFile("CMD : " + App.cmdvalue + " : Session restart : Failed");
                    }
                }
                else if (App.cmdvalue == App.MACHINE_RESTART_SAFE_MODE)
                {
                    // Safe-mode restart without confirmation. The email goes out before the try;
                    // inside it, a registry failure also skips the event and the restart, because
                    // they follow in the same block.
                    Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : Received : Session going for safe reboot");
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    string HostDesc = iniFile.Read("Host Description", "RegSettings");                    
                    SendRestartEmailAlertRequest(HostDesc,App.log_proxy_topic);
                    Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : HostDesc[" + HostDesc + "] Sending mail before restart machine");                    
                    Thread.Sleep(2000);                   
                    try
                    {
                        
                        // Windows reads the subkeys of SafeBoot\Network to decide what may start
                        // in safe mode with networking, so the key is created when absent.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_registryPath, true))
                        {
                            if (key == null)
                            {
                                Registry.LocalMachine.CreateSubKey(m_registryPath);

                                Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : CreateSubKey created");
                            }
                        }
                        EventWaitHandle g_waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.RESTART_TRIGGER);
                        g_waitHandle.Set();
                        // Sets the boot entry to safe mode with networking, then restarts at once
                        // with force.
                        if (ExecuteBcdEdit("/c bcdedit /set safeboot network & shutdown -r -f -t 0") != 1)
                        {
                            Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : Reboot in safe mode status : Success.");
                        }
                        else
                        {
                            Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : Reboot in safe mode status : Failed");
                        }
                    }
                    catch (Exception er)
                    {
                        Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : Exception at safe mode restart : " + er.Message);
                    }

                }
                else if (App.cmdvalue == "11")
                {
                }
                else if (App.cmdvalue == "12")
                {
                    // Proxy check with the window hidden: pno and top3proxy are written to
                    // RegSettings only when a non-empty pno comes back, and the process then
                    // exits; on an exception the window closes and the application shuts down
                    // instead.
                    try
                    {
                        this.Visibility = Visibility.Hidden;
                        ProxyHttpsPing objPing = new ProxyHttpsPing();
                        string Exppno = string.Empty;
                        string Top3proxy = string.Empty;
                        objPing.Initializeandcallforping(ref Exppno, ref Top3proxy);
                        if (!string.IsNullOrEmpty(Exppno))
                        {
                            ini.Write("pno", Exppno, "RegSettings");
                            ini.Write("top3proxy", Top3proxy, "RegSettings");
                        }
                        
                        this.Close();
                        Environment.Exit(0);

                    }
                    catch (Exception ex)
                    {
                        this.Close();
                        Application.Current.Shutdown();
                    }
                }
                else if (App.cmdvalue == "14")
                {
                    // Creates the safe-boot registry key when it is missing, then exits; an
                    // existing key is left as it is.
                    Log.WriteLogFile("RESTART : Reacived restart request.");
                    try
                    {
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_registryPath, true))
                        {
                            if (key == null)
                            {
                                Registry.LocalMachine.CreateSubKey(m_registryPath);
                                Log.WriteLogFile("RESTART : Created registry for safe mode.");
                            }
                            else
                            {
                                Log.WriteLogFile("RESTART : Failed while creating OpenSubKey : RegistryPath : " + m_registryPath);
                            }
                        }
                        
                        this.Close();
                        Environment.Exit(0);

                    }
                    catch (Exception ex)
                    {
                        this.Close();
                        Application.Current.Shutdown();
                    }                    
                }
                else if (App.cmdvalue == "13")
                {
                    // Login-only prompt: the key grid is hidden and the Windows login grid shown
                    // at height 310; the shared height line below sets 210 and the check at the
                    // end of the constructor restores 310.
                    App.bWLAllowed = true;

                    this.Height = 310;
                    Error.Text = Properties.strings.Error_Text;
                    Error.Visibility = Visibility.Visible;
                    PKGrid.Visibility = Visibility.Collapsed;
                    AdvancedGrid.Visibility = Visibility.Collapsed;
                    WindowsAuthenticationGrid.Visibility = Visibility.Visible;
                    WAUsernameTB.Focus();
                    Keyboard.Focus(WAUsernameTB);

                    Topmost = true;
                    Refresh(this);
                }
                else if (string.Equals(App.cmdvalue, App.SESSION_LOGGER))
                {
                    // The logger branches below normally end with Environment.Exit; they return
                    // early, without exiting, when their JSON string in App is empty.
                    UnattendedStartTimeLogger();
                }

                else if (string.Equals(App.cmdvalue, App.END_SESSION_LOGGER))
                {
                    UnattendedEndTimeLogger();
                }

                else if (string.Equals(App.cmdvalue, App.HD_SESSION_LOGGER))
                {
                    HelpdeskStartTimeLogger();
                }

                else if (string.Equals(App.cmdvalue, App.HD_SESSIONEND_LOGGER))
                {
                    HelpdeskEndTimeLogger();
                }
                else if (string.Equals(App.cmdvalue, App.OTA_SESSION_LOGGER))
                {
                    OTAStartTimeLogger();
                }
                else if (string.Equals(App.cmdvalue, App.OTA_SESSIONEND_LOGGER))
                {
                    OTAEndTimeLogger();
                }

                // Key-only prompt at height 210 without the login or advanced grids.
                if (App.cmdvalue == "3")
                {
                    this.Height = 210;
                    WindowsAuthenticationGrid.Visibility = Visibility.Collapsed;
                    AdvancedGrid.Visibility = Visibility.Collapsed;
                    Error.Text = "";
                    NewHKey.Focus();
                    Keyboard.Focus(NewHKey);
                }

                // The confirm commands show the message grid in place of the key grid.
                if (App.cmdvalue == "7" || App.cmdvalue == "8" || App.cmdvalue == "9")
                {
                    HostkeyGrid.Visibility = Visibility.Collapsed;
                    ProgressGrid.Visibility = Visibility.Collapsed;
                    popUpMessageGrid.Visibility = Visibility.Visible;

                }
                else
                {
                    if (App.cmdvalue == "1" || App.cmdvalue == "2" || App.cmdvalue == "applaunch_vhk")
                    {
                        HostkeyGrid.Visibility = Visibility.Visible;
                        PKGrid.Visibility = Visibility.Visible;

                        WindowsAuthenticationGrid.Visibility = Visibility.Collapsed;
                    }
                    ProgressGrid.Visibility = Visibility.Collapsed;
                    popUpMessageGrid.Visibility = Visibility.Collapsed;                

                    // App.user picks the user element in the XML files, so it is set here, before
                    // ReadHostDescRMXML and AddToHostDescriptionXML run below. A web-app launch
                    // falls back to the WebLauncher topic id when no desktop user name is stored.
                    if (App.cmdvalue == "applaunch_vhk")
                    {
                        App.user = ini.Read("Username", "DesktopIconClick");
                        if (string.IsNullOrEmpty(App.user))
                        {
                            App.user = ini.Read("userTopicID", "WebLauncher");
                        }
                    }
                    else if (App.cmdvalue == "1" || App.cmdvalue == "2")
                    {
                        App.user = ini.Read("Username", "DesktopIconClick");
                    }
                }

                // Applies to every command; "13" gets its 310 back at the end of the constructor.
                this.Height = 210;

                if (App.cmdvalue == "1" || App.cmdvalue == "2" || App.cmdvalue == "applaunch_vhk")
                {
                    KeyTextBlock.Text = Properties.strings.KeyTextBlock2;
                    KeyTextBlock.ToolTip = Properties.strings.KeyTextBlock2;
                    KeyTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    NewHKey.Focusable = true;
                    NewHKey.Focus();
                    Keyboard.Focus(NewHKey);
                    this.Height = 210;
                    RememberMe_CheckBox.Visibility = Visibility.Visible;
                    Dictionary<string, string> HostDic;
                    // Restores the remember box from HostDescRM.xml, looking the host up by
                    // App.hostMacID for RemoteDesktop and by App.HostDesc otherwise, the same key
                    // the Add methods store under. "1" checks the box, another non-empty value
                    // clears it, and a missing entry leaves the XAML default.
                    ReadHostDescRMXML(out HostDic);
                    string hRMValue = string.Empty;
                    string hostDesc = ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? App.hostMacID : App.HostDesc ;
                    if (HostDic.Count > 0)
                    {
                        HostDic.TryGetValue(hostDesc, out hRMValue);
                        if (!string.IsNullOrEmpty(hRMValue))
                        {
                            if (hRMValue == "1")
                            {
                                RememberMe_CheckBox.IsChecked = true;
                            }
                            else
                            {
                                RememberMe_CheckBox.IsChecked = false;
                            }
                        }
                        
                    }

                    // Clears the saved key and login for this host before asking: all four values
                    // are empty, so the host's element is rewritten with an empty Hostkey and no
                    // login, which ReadHostDescriptionsXML skips.
                    AddToHostDescriptionXML(App.HostDesc, "","","");

                    if (App.bWriteInJson)
                    {
                        // Matching clear of the authentication stored for this machine through
                        // PerformanceCodecJson.
                        PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(App.MacIdForPerformanceCodec);
                    }

                    // Setting Topmost on and then off raises the window above others once without
                    // keeping it pinned there.
                    this.Focus();
                    this.Topmost = true;
                    this.Topmost = false;
                    this.BringIntoView();
                    
                }

                if (App.cmdvalue == "13")
                {
                    this.Height = 310;
                }
            }
            else
            {
                // Web launch: no key prompt, just a connecting view with the host name; the
                // DispatcherTimer ticks on the UI thread after 30000 ms and
                // ApplicationCloseTimer_Elapsed closes the window.
                ApplicationCloseTimer = new DispatcherTimer();
                ApplicationCloseTimer.Interval = TimeSpan.FromMilliseconds(30000);
                ApplicationCloseTimer.Tick += ApplicationCloseTimer_Elapsed;
                ApplicationCloseTimer.Start();
                HostkeyGrid.Visibility = Visibility.Collapsed;
                popUpMessageGrid.Visibility = Visibility.Collapsed;
                ProgressGrid.Visibility = Visibility.Visible;
                this.Height = 150;
                WindowHeader.Text = Properties.strings.String_Connecting + App.HostDesc;
            }
        }

        #region Logger
        //SET LOGGER IN MAIN WINDOW BECAUSE IT'S STARTED CONNECTED IN MAIN WINDOW
        #region StartTime related logger
        private void UnattendedStartTimeLogger()
        {
            Log.WriteLogFile("LOGGER : CALVABEX : connection");
            string xNum = ini.Read("flag5", "RegSettings");
            // Host description from HostDesc.ini through the Unicode reader.
            string HostDesc = ini_unicode.Read("Host Description", "RegSettings");
           
            // Taken once before the loop, so a retry reports the same start time.
            DateTime dt = DateTime.UtcNow;

            Int32 retryCount = 0;           

            // When internet is not available, or other exceptions method loops infintly. This will control the execution of loops
            retryCount = 0; 

            // Loops only to retry the name-resolution exception below; success or any other
            // failure breaks out to the exit.
            while (true)
            {
                try
                {
                    SessioninfoInfo  SessionInfo;
                    if (!string.IsNullOrEmpty(App.strUnattendedSessionStartInfo))
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };                     
                        SessionInfo = ser.Deserialize<SessioninfoInfo>(App.strUnattendedSessionStartInfo);
                    }
                    else
                    {
                        Log.WriteLogFile("LOGGER : END_SESSION : received null json string");
                        // Empty JSON: returns without closing the window or exiting, so the
                        // constructor goes on.
                        return;
                    }

                    string sPostData = string.Empty;
                    string urlLink = string.Empty;
                  
                    string connectionType = "TCP";
                   
                    
                    // Connection type code to label: "1" LAN, "2" TCP, "3" UDP; an empty or other
                    // value stays TCP.
                    if (!string.IsNullOrEmpty(SessionInfo.connectiontype))
                    {
                        if (string.Equals(SessionInfo.connectiontype, "1"))
                        {
                            connectionType = "LAN";
                        }
                        else if (string.Equals(SessionInfo.connectiontype, "2"))
                        {
                            connectionType = "TCP";
                        }
                        else if (string.Equals(SessionInfo.connectiontype, "3"))
                        {
                            connectionType = "UDP";
                        }
                    }
                    int appType = 0;
                    if (!string.IsNullOrEmpty(SessionInfo.applicationtype))
                    {
                        // A non-numeric applicationtype throws FormatException, which is not the
                        // retried error, so the method exits without posting.
                        appType = Int32.Parse(SessionInfo.applicationtype);
                    }

                    if (appType >= 1)
                    {
                        // Tokens live in the ini section named after the RegSettings username. Htp
                        // and hostMeOwnPT read the same key, so token_owner and
                        // host_machine_owner_pt carry the same value.
                        string hostPublicIP = ini.Read("IP", "General Settings");
                        string winUser = ini.Read("Username", "RegSettings");
                        string tokenHost = ini.Read("HostAT", winUser);
                        string Htp = ini.Read("HostPT", winUser);
                        string hostMeOwnPT = ini.Read("HostPT", winUser);

                        // Form body with every name and value URL-encoded; start_time is sent
                        // empty on this API.
                        sPostData = System.Web.HttpUtility.UrlEncode("connection_type") + "=" + System.Web.HttpUtility.UrlEncode(connectionType)
                                           + "&" + System.Web.HttpUtility.UrlEncode("is_performance_session") + "=" + System.Web.HttpUtility.UrlEncode(appType.ToString())
                                           + "&" + System.Web.HttpUtility.UrlEncode("username") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.username)
                                           + "&" + System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(tokenHost)
                                           + "&" + System.Web.HttpUtility.UrlEncode("token_owner") + "=" + System.Web.HttpUtility.UrlEncode(Htp)
                                           + "&" + System.Web.HttpUtility.UrlEncode("host_machine_owner_pt") + "=" + System.Web.HttpUtility.UrlEncode(hostMeOwnPT)
                                           + "&" + System.Web.HttpUtility.UrlEncode("host_public_ip") + "=" + System.Web.HttpUtility.UrlEncode(hostPublicIP)
                                           + "&" + System.Web.HttpUtility.UrlEncode("host_machine_id") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.machineid)
                                           + "&" + System.Web.HttpUtility.UrlEncode("host_name") + "=" + System.Web.HttpUtility.UrlEncode(HostDesc)
                                           + "&" + System.Web.HttpUtility.UrlEncode("viewer_ip") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.viewerpublicip)
                                           + "&" + System.Web.HttpUtility.UrlEncode("viewer_type") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.viewerostype)
                                           + "&" + System.Web.HttpUtility.UrlEncode("start_time") + "=" + System.Web.HttpUtility.UrlEncode("")
                                           + "&" + System.Web.HttpUtility.UrlEncode("proxy_server") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.proxyname)
                                           + "&" + System.Web.HttpUtility.UrlEncode("latency") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.proxypingtime);

                        urlLink = "https://web1.calvabex.example/rpcnew/api/v5/updateStartTime";

                        // RedactSecrets masks the token fields before the body reaches the log.
                        Log.WriteLogFile("LOGGER : CALVABEX : PostData : " + RedactSecrets(sPostData));
                        string urlResult = string.Empty;
                        if (ExecuteURL(sPostData, urlLink, ref urlResult,false))
                        {
                            // Success is detected by the text "OK" anywhere in the reply; the v5
                            // reply carries the id at message.log_session_id.
                            if (urlResult.Contains("OK"))
                            {
                                update_logger_ result = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<update_logger_>(urlResult);

                                // Stored in a section named by the viewer's MAC id, where the end
                                // loggers for the same viewer clear it.
                                ini.Write("LoggerSessionID", result.message.log_session_id, SessionInfo.viewermacid);

                                Log.WriteLogFile("LOGGER : CALVABEX : UpdateStartTime : SUCCESS : ID : " + result.message.log_session_id);

                            }
                            else
                            {
                                Log.WriteLogFile("LOGGER : CALVABEX : UpdateStartTime : FAILED : result :" + urlResult);

                            }
                        }
                    }
                    else
                    {

                        // UTC start time as year-month-day hour:minute:second with no zero
                        // padding, so nine minutes past the hour is written as 9, not 09.
                        string UTCStartTime = dt.Year.ToString() + "-" + dt.Month.ToString() + "-" + dt.Day.ToString();
                        UTCStartTime = UTCStartTime + " " + dt.Hour.ToString() + ":" + dt.Minute.ToString() + ":" + dt.Second.ToString();

                        sPostData = System.Web.HttpUtility.UrlEncode("username") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.username)
                                           + "&" + System.Web.HttpUtility.UrlEncode("host_name") + "=" + System.Web.HttpUtility.UrlEncode(HostDesc)
                                           + "&" + System.Web.HttpUtility.UrlEncode("machine_id") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.machineid)
                                           + "&" + System.Web.HttpUtility.UrlEncode("viewer_ip") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.viewerpublicip)
                                           + "&" + System.Web.HttpUtility.UrlEncode("viewer_type") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.viewerostype)
                                           + "&" + System.Web.HttpUtility.UrlEncode("start_time") + "=" + System.Web.HttpUtility.UrlEncode(UTCStartTime)
                                           + "&" + System.Web.HttpUtility.UrlEncode("proxy_server") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.proxyname)
                                           + "&" + System.Web.HttpUtility.UrlEncode("latency") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.proxypingtime);

                        urlLink = "https://web1.calvabex.example/rpcnew/api/v2/updateStartTime";

                        Log.WriteLogFile("LOGGER : CALVABEX : PostData : " + RedactSecrets(sPostData));
                        string urlResult = string.Empty;
                        if (ExecuteURL(sPostData, urlLink, ref urlResult,false))
                        {
                           // The v2 reply is checked for "SUCCESS" and carries the id at top level
                           // as unique_id.
                           if (urlResult.Contains("SUCCESS"))
                            {
                                update_logger result = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<update_logger>(urlResult);

                                ini.Write("LoggerSessionID", result.unique_id, SessionInfo.viewermacid);

                                Log.WriteLogFile("LOGGER : CALVABEX : UpdateStartTime : SUCCESS : ID : " + result.unique_id);
                            }
                            else
                            {
                                Log.WriteLogFile("LOGGER : CALVABEX : UpdateStartTime : FAILED : result :" + urlResult);

                            }
                        }
                    }

                    // Sent after either API path, whether or not the start-time post succeeded; it
                    // handles its own errors and retries.
                    CallSessionStartEmailAlertApi(SessionInfo.viewerpt);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("LOGGER : CALVABEX : Exception : " + ex.Message);
                    Thread.Sleep(2000);
                    // Only an exception whose message is exactly this name-resolution text is
                    // retried: with retryCount <= 2, the first attempt plus three retries make
                    // four in all, 2 seconds apart. Any other exception ends the loop.
                    if (ex.Message.Equals("The remote name could not be resolved: 'web1.calvabex.example'") && retryCount <= 2)
                    {
                        retryCount++;
                        continue;
                    }
                }

                break;
            }   

           
            // Closing the window and exiting is the normal end of this logger run.
            this.Close();
            Environment.Exit(0);
        }
        #endregion

        #region EndTime related logger

        /// <summary>
        /// Reports the end of an unattended session as a JSON body to the v5 end-time API. Metrics
        /// from App.strSessionEndInfo go into a nested Rpcsessionreconnectionlog;
        /// issessioncloserequest decides whether the stored log session id is cleared and whether
        /// the disconnect email is sent, so a zero value, a reconnection, keeps the id and sends no
        /// email. The process exits afterwards.
        /// </summary>
        private void UnattendedEndTimeLogger()
        {
            Log.WriteLogFile("LOGGER : END_SESSION : CALVABEX : End session logger.");

            int m_IssessionRequestReceived = 0;
            Int32 retryCount = 0; ;

            // When internet is not available, or other exceptions method loops infintly. This will control the execution of loops
            retryCount = 0; 

            while (true)
            {
                try
                {
                    // Tokens come from the ini section named after the RegSettings username, as in
                    // the start logger.
                    string winUser = ini.Read("Username", "RegSettings");
                    string hostAT = ini.Read("HostAT", winUser);
                    string hostMeOwnPT = ini.Read("HostPT", winUser);
                    string machineId = ini.Read("ID", "General Settings");
                    // Label kept when encodetype is empty or matches none of the enum values.
                    string encodeType = "FFMPEG";

                    SessioninfoInfo SessionInfo;
                    if (!string.IsNullOrEmpty(App.strSessionEndInfo))
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                        SessionInfo = ser.Deserialize<SessioninfoInfo>(App.strSessionEndInfo);
                    }
                    else
                    {
                        Log.WriteLogFile("LOGGER : END_SESSION : received null json string");
                        return;
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.encodetype))
                    {
                        // Each comparison parses encodetype again; a non-numeric value throws, is
                        // not retried, and the method exits without posting. The NVIDIA case sends
                        // the label exactly as written here.
                        if (Int32.Parse(SessionInfo.encodetype) == (Int32)EncodeTypeEnum.FFMPEG)
                        {
                            encodeType = "FFMPEG";
                        }
                        else if (Int32.Parse(SessionInfo.encodetype) == (Int32)EncodeTypeEnum.INTEL)
                        {
                            encodeType = "INTEL";
                        }
                        else if (Int32.Parse(SessionInfo.encodetype) == (Int32)EncodeTypeEnum.AMD)
                        {
                            encodeType = "AMD";
                        }
                        else if (Int32.Parse(SessionInfo.encodetype) == (Int32)EncodeTypeEnum.NVIDIA)
                        {
                            encodeType = "NVEDIA";
                        }
                    }

                    // string.Equals with a null connectiontype returns false, so a missing field
                    // leaves TCP.
                    string connectionType = "TCP";
                    if (string.Equals(SessionInfo.connectiontype, "1"))
                    {
                        connectionType = "LAN";
                    }
                    else if (string.Equals(SessionInfo.connectiontype, "2"))
                    {
                        connectionType = "TCP";
                    }
                    else if (string.Equals(SessionInfo.connectiontype, "3"))
                    {
                        connectionType = "UDP";
                    }


                    session_end_object objSessionEnd = new session_end_object();

                    // Values are URL-encoded even though the body is JSON, so a space in a value
                    // is sent as '+'.
                    objSessionEnd.host_machine_id = System.Web.HttpUtility.UrlEncode(machineId);
                    objSessionEnd.log_session_id = System.Web.HttpUtility.UrlEncode(SessionInfo.sessionid);
                    objSessionEnd.token = System.Web.HttpUtility.UrlEncode(hostAT);
                    objSessionEnd.token_owner = System.Web.HttpUtility.UrlEncode(hostMeOwnPT);  

                    // These fields go out empty; productCode is fixed.
                    objSessionEnd.latency = "";
                    objSessionEnd.filetransferSize = "";
                    objSessionEnd.end_time = "";
                    objSessionEnd.productCode = System.Web.HttpUtility.UrlEncode("rpc");

                    // Metrics missing from the JSON keep the int default of 0.
                    Rpcsessionreconnectionlog rpcSessionReconnectionLog = new Rpcsessionreconnectionlog();

                    if (!string.IsNullOrEmpty(SessionInfo.encodetime))
                    {
                        rpcSessionReconnectionLog.encode_time = Int32.Parse(SessionInfo.encodetime);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.capturetime))
                    {
                        rpcSessionReconnectionLog.capture_time = Int32.Parse(SessionInfo.capturetime);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.roundtripvalue))
                    {
                        rpcSessionReconnectionLog.roundtrip_transfer_value = Int32.Parse(SessionInfo.roundtripvalue);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.pingresult))
                    {
                        rpcSessionReconnectionLog.ping_result = Int32.Parse(SessionInfo.pingresult);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.hostping))
                    {
                        rpcSessionReconnectionLog.host_ping = Int32.Parse(SessionInfo.hostping);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.viewerping))
                    {
                        rpcSessionReconnectionLog.viewer_ping = Int32.Parse(SessionInfo.viewerping);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.issessioncloserequest))
                    {
                        // Non-zero marks a real close; zero, or a missing field, is treated as a
                        // reconnection.
                        m_IssessionRequestReceived = Int32.Parse(SessionInfo.issessioncloserequest);
                    }

                    rpcSessionReconnectionLog.proxy_name = System.Web.HttpUtility.UrlEncode(SessionInfo.proxyname);
                    rpcSessionReconnectionLog.connection_type = System.Web.HttpUtility.UrlEncode(connectionType);
                    rpcSessionReconnectionLog.encode_type = System.Web.HttpUtility.UrlEncode(encodeType);

                    objSessionEnd.rpcSessionReconnectionLog = rpcSessionReconnectionLog;

                    JavaScriptSerializer serSessionend = new JavaScriptSerializer();
                    // JavaScriptSerializer uses the property names as JSON keys, so the names in
                    // session_end_object and Rpcsessionreconnectionlog are the wire format.
                    string sPostData = serSessionend.Serialize(objSessionEnd);
                    Log.WriteLogFile("LOGGER : END_SESSION : PostData : " + RedactSecrets(sPostData));

                    string urlLink = "https://web1.calvabex.example/rpcnew/api/v5/updateEndTime";

                    string urlResult = string.Empty;
                    // true selects the JSON content type in ExecuteURL.
                    if (ExecuteURL(sPostData, urlLink, ref urlResult, true))
                    {
                        // Case-insensitive check for "success"; a reply that contains it but is
                        // not valid JSON throws into the catch below and ends the loop.
                        if (urlResult.ToLower().Contains("success"))
                        {
                            session_end_message messageObj = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<session_end_message>(urlResult);
                            // Only a close request clears LoggerSessionID, so a reconnecting
                            // viewer keeps its id for the next end report.
                            if (m_IssessionRequestReceived != 0)
                            {
                                ini.Write("LoggerSessionID", "", SessionInfo.viewermacid);
                            }
                            else
                            {
                                Log.WriteLogFile("LOGGER : SessionID not removed from LoggerSessionID, not a session close request.");
                            }
                            Log.WriteLogFile("LOGGER : END_SESSION : CALVABEX : UpdateEndTime : SUCCESS : ID : " + messageObj.message.log_session_id);
                        }
                        else
                        {
                            Log.WriteLogFile("LOGGER : END_SESSION : CALVABEX : UpdateEndTime : FAILED : result :" + urlResult);
                        }
                    }

                    //END EMAIL ALERTS API CALLING HERE
                    if (m_IssessionRequestReceived != 0)
                    {
                        // Sent for a close request even when the end-time post failed.
                        CallSessionCloseEmailAlertApi(SessionInfo.viewerpt, m_IssessionRequestReceived);
                    }
                    else
                    {
                        Log.WriteLogFile("LOGGER : CALVABEX : Email End : Not a valid close so dont update");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("LOGGER : END_SESSION : CALVABEX : Exception : " + ex.Message);
                    Thread.Sleep(2000);
                    // Same name-resolution retry as the start logger, but with retryCount <= 5: up
                    // to six retries, seven attempts in all.
                    if (ex.Message.Equals("The remote name could not be resolved: 'web1.calvabex.example'") && retryCount <= 5)
                    {
                        retryCount++;
                        continue;
                    }
                }
                break;
            }

            this.Close();
            Environment.Exit(0);
        }

        #endregion


        #region  ------------------ HELPDESK --------------------

        /// <summary>
        /// Reports the start of a helpdesk session to the helpdesk start-time API using the
        /// HelpDesk ini section, decoding the customer name first. The returned unique_id is saved
        /// as LoggerSessionID under the viewer MAC id and as SessionIDS3 in the InterruptedConn
        /// section, and the process exits.
        /// </summary>
        private void HelpdeskStartTimeLogger()
        {
            Log.WriteLogFile("LOGGER : HELPDESK : STARTSESSION : connection");
            string HostDesc = ini.Read("Host Description", "RegSettings");
            string nConnID = ini.Read("ConnID", "General Settings");
            string winUser = ini.Read("Username", "HelpDesk");
            string hostAT = ini.Read("HostAT", winUser);
            string ownerPT = ini.Read("OwnerPT", "HelpDesk");
            
            Int32 retryCount = 0;            

            // When internet is not available, or other exceptions method loops infintly. This will control the execution of loops
            retryCount = 0;

            while (true)
            {
                try
                {
                    SessioninfoInfo SessionInfo;
                    if (!string.IsNullOrEmpty(App.strHelpdeskSessionStartInfo))
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                        SessionInfo = ser.Deserialize<SessioninfoInfo>(App.strHelpdeskSessionStartInfo);
                    }
                    else
                    {
                        Log.WriteLogFile("LOGGER : HELPDESK : STARTSESSION : received null json string");
                        return;
                    }

                    string connectionType = "TCP";
                    if (!string.IsNullOrEmpty(SessionInfo.connectiontype))
                    {
                        if (string.Equals(SessionInfo.connectiontype, "1"))
                        {
                            connectionType = "LAN";

                        }
                        else if (string.Equals(SessionInfo.connectiontype, "2"))
                        {
                            connectionType = "TCP";

                        }
                        else if (string.Equals(SessionInfo.connectiontype, "3"))
                        {
                            connectionType = "UDP";

                        }
                    }

                    int appType = 0;
                    if (!string.IsNullOrEmpty(SessionInfo.applicationtype))
                    {
                        appType = Int32.Parse(SessionInfo.applicationtype);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.customername))
                    {
                        // ConvertFromBase64 returns the text unchanged when it does not look like
                        // Base64, and URL-decodes it instead when the decoded bytes are not clean
                        // UTF-8.
                        SessionInfo.customername = ConvertFromBase64(SessionInfo.customername);                        
                    }

                    // Trim is applied after encoding; HttpUtility.UrlEncode returns null for a
                    // null value, so a field missing from the JSON throws NullReferenceException
                    // here and ends the logger without a post. starttime is inserted without
                    // encoding.
                    string sPostData = System.Web.HttpUtility.UrlEncode("username") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.username).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("host_name") + "=" + System.Web.HttpUtility.UrlEncode(HostDesc).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("viewer_ip") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.viewerpublicip).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("viewer_type") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.viewerostype).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("start_time") + "=" + SessionInfo.starttime
                                    + "&" + System.Web.HttpUtility.UrlEncode("connection_ID") + "=" + System.Web.HttpUtility.UrlEncode(nConnID).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("group_ID") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.customergroupid).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(hostAT).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(ownerPT).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("proxy_server") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.proxyname).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("latency") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.proxypingtime).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("machine_id") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.machineid).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("customer_Name") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.customername).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("customer_email") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.customeremail).Trim()
                                    + "&" + System.Web.HttpUtility.UrlEncode("is_performance_session") + "=" + System.Web.HttpUtility.UrlEncode(appType.ToString())
                                    + "&" + System.Web.HttpUtility.UrlEncode("connection_type") + "=" + System.Web.HttpUtility.UrlEncode(connectionType); // For V5 API

                    string urlLink = " https://web1.calvabex.example/helpdesk-api/api/logs/v1/updateStartTime";

                    Log.WriteLogFile("LOGGER : HELPDESK : PostData : " + RedactSecrets(sPostData));
                    string urlResult = string.Empty;
                    if (ExecuteURL(sPostData, urlLink, ref urlResult, false))
                    {
                        if (urlResult.Contains("SUCCESS"))
                        {

                            // The helpdesk reply carries the id at message.unique_id.
                            Rootobject objlogger = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Rootobject>(urlResult);
                            ini.Write("LoggerSessionID", objlogger.message.unique_id, SessionInfo.viewermacid);
                            // A second copy of the same id, kept in the InterruptedConn section.
                            ini.Write("SessionIDS3", objlogger.message.unique_id, "InterruptedConn");


                            Log.WriteLogFile("LOGGER : HELPDESK : STARTSESSION : UpdateStartTime : SUCCESS : Unique ID : " + objlogger.message.unique_id);
                        }
                        else
                        {
                            Log.WriteLogFile("LOGGER : HELPDESK : STARTSESSION : UpdateStartTime : FAILED : result :" + urlResult);

                        }
                    }
                }

                catch (Exception ex)
                {
                    Log.WriteLogFile("LOGGER : HELPDESK : STARTSESSION : Exception : " + ex.Message);
                    Thread.Sleep(2000);
                    // Up to six retries after the first attempt, 2 seconds apart, for the
                    // name-resolution error only.
                    if (ex.Message.Equals("The remote name could not be resolved: 'web1.calvabex.example'") && retryCount <= 5)
                    {
                        retryCount++;
                        continue;

                    }
                }

                break;
            }

            this.Close();
            Environment.Exit(0);
        }
        /// <summary>
        /// Reports the end of a helpdesk session as a form post, reusing the end-session JSON in
        /// App.strSessionEndInfo. The stored LoggerSessionID is cleared only for a close request,
        /// and unlike the unattended end logger no email alert is sent. The process exits
        /// afterwards.
        /// </summary>
        private void HelpdeskEndTimeLogger()
        {
            Log.WriteLogFile("LOGGER : HELPDESK : connection");
            string HostDesc = ini.Read("Host Description", "RegSettings");
            string nConnID = ini.Read("ConnID", "General Settings");
            string winUser = ini.Read("Username", "HelpDesk");
            string hostAT = ini.Read("HostAT", winUser);
            string ownerPT = ini.Read("OwnerPT", "HelpDesk");            
            int m_IssessionRequestReceived = 0;
            Int32 retryCount = 0;           

            // When internet is not available, or other exceptions method loops infintly. This will control the execution of loops
            retryCount = 0;

            while (true)
            {
                try
                {
                    SessioninfoInfo SessionInfo;
                    if (!string.IsNullOrEmpty(App.strSessionEndInfo))
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                        SessionInfo = ser.Deserialize<SessioninfoInfo>(App.strSessionEndInfo);
                    }
                    else
                    {
                        Log.WriteLogFile("LOGGER : END_SESSION : received null json string");
                        return;
                    }

                    // A non-numeric issessioncloserequest throws and ends the logger before the
                    // post.
                    if (!string.IsNullOrEmpty(SessionInfo.issessioncloserequest))
                    {
                        m_IssessionRequestReceived = Int32.Parse(SessionInfo.issessioncloserequest);
                    }

                    // sessionid is sent as unique_id, and end_Time is inserted as received,
                    // without encoding.
                    string sPostData = System.Web.HttpUtility.UrlEncode("isHelpDesk") + "=" + System.Web.HttpUtility.UrlEncode("true").Trim()
                    + "&" + System.Web.HttpUtility.UrlEncode("unique_id") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.sessionid).Trim()
                    + "&" + System.Web.HttpUtility.UrlEncode("end_Time") + "=" + SessionInfo.endtime
                    + "&" + System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(hostAT).Trim()
                    + "&" + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(ownerPT)
                    + "&" + System.Web.HttpUtility.UrlEncode("connection_id") + "=" + System.Web.HttpUtility.UrlEncode(nConnID).Trim();

                    string urlLink = "https://web1.calvabex.example/helpdesk-api/api/v1/logs/updateEndTime";

                     Log.WriteLogFile("LOGGER : HELPDESK : ENDSESSION : PostData : " + RedactSecrets(sPostData));

                    string urlResult = string.Empty;
                    if (ExecuteURL(sPostData, urlLink, ref urlResult, false))
                    {
                        if (urlResult.ToLower().Contains("success"))
                        {
                            session_end_message messageObj = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<session_end_message>(urlResult);
                            if (m_IssessionRequestReceived != 0)
                            {
                                ini.Write("LoggerSessionID", "", SessionInfo.viewermacid);                                
                            }
                            else
                            {
                                Log.WriteLogFile("LOGGER : HELPDESK : ENDSESSION : SessionID not removed from LoggerSessionID, not a session close request.");
                            }
                            Log.WriteLogFile("LOGGER : HELPDESK : ENDSESSION : SUCCESS : ID : " + messageObj.message.log_session_id);
                        }
                        else
                        {
                            Log.WriteLogFile("LOGGER : HELPDESK : ENDSESSION : FAILED : result :" + urlResult);
                        }
                    }
                }

                catch (Exception ex)
                {
                    Log.WriteLogFile("\"LOGGER : HELPDESK : ENDSESSION : Exception : " + ex.Message);
                    Thread.Sleep(2000);
                    if (ex.Message.Equals("The remote name could not be resolved: 'web1.calvabex.example'") && retryCount <= 5)
                    {
                        retryCount++;
                        continue;
                    }
                }

                break;
            }

            this.Close();
            Environment.Exit(0);
        }

        #endregion
        /// <summary>
        /// Reports the start of an attended session to the v5 start-time API with settings from the
        /// "RegSettings Instant" section. is_performance_session is fixed at "2" and ota_log at
        /// "yes", and the Br value goes out as br_server_addr. The id is stored as in
        /// UnattendedStartTimeLogger, no email alert is sent, and the process exits afterwards.
        /// </summary>
        private void OTAStartTimeLogger()

        {
            Log.WriteLogFile("LOGGER : ATTENDED : connection");
            string xNum = ini.Read("flag5", "RegSettings Instant");
            string HostDesc = ini.Read("Host Description", "RegSettings Instant");

           

            DateTime dt = DateTime.UtcNow;

            Int32 retryCount = 0; 

            while (true)
            {
                try
                {
                    SessioninfoInfo SessionInfo;
                    if (!string.IsNullOrEmpty(App.strAttendedSessionStartInfo))
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                        SessionInfo = ser.Deserialize<SessioninfoInfo>(App.strAttendedSessionStartInfo);
                    }
                    else
                    {
                        Log.WriteLogFile("LOGGER : END_SESSION : received null json string");
                        return;
                    }

                    string connectionType = "TCP";
                    if (!string.IsNullOrEmpty(SessionInfo.connectiontype))
                    {
                        if (string.Equals(SessionInfo.connectiontype, "1"))
                        {
                            connectionType = "LAN";

                        }
                        else if (string.Equals(SessionInfo.connectiontype, "2"))
                        {
                            connectionType = "TCP";

                        }
                        else if (string.Equals(SessionInfo.connectiontype, "3"))
                        {
                            connectionType = "UDP";

                        }
                    }
                    string hostPublicIP = ini.Read("IP", "General Settings");
                    string tokenHost = ini.Read("HostAT", "RegSettings Instant");
                    // HostPT is read twice, so token_owner and host_machine_owner_pt carry the
                    // same value.
                    string Htp = ini.Read("HostPT", "RegSettings Instant");
                    string hostMeOwnPT = ini.Read("HostPT", "RegSettings Instant");
                    string otaLog = ini.Read("Br", "RegSettings Instant");                
                   


                    string sPostData = System.Web.HttpUtility.UrlEncode("connection_type") + "=" + System.Web.HttpUtility.UrlEncode(connectionType)                                                                      
                                        + "&" + System.Web.HttpUtility.UrlEncode("is_performance_session") + "=" + System.Web.HttpUtility.UrlEncode("2")
                                        + "&" + System.Web.HttpUtility.UrlEncode("username") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.username)
                                        + "&" + System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(tokenHost)
                                        + "&" + System.Web.HttpUtility.UrlEncode("token_owner") + "=" + System.Web.HttpUtility.UrlEncode(Htp)
                                        + "&" + System.Web.HttpUtility.UrlEncode("host_machine_owner_pt") + "=" + System.Web.HttpUtility.UrlEncode(hostMeOwnPT)
                                        + "&" + System.Web.HttpUtility.UrlEncode("host_public_ip") + "=" + System.Web.HttpUtility.UrlEncode(hostPublicIP)
                                        + "&" + System.Web.HttpUtility.UrlEncode("br_server_addr") + "=" + System.Web.HttpUtility.UrlEncode(otaLog)
                                        + "&" + System.Web.HttpUtility.UrlEncode("host_machine_id") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.machineid)
                                        + "&" + System.Web.HttpUtility.UrlEncode("host_name") + "=" + System.Web.HttpUtility.UrlEncode(HostDesc)
                                        + "&" + System.Web.HttpUtility.UrlEncode("viewer_ip") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.viewerpublicip)
                                        + "&" + System.Web.HttpUtility.UrlEncode("viewer_type") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.viewerostype)
                                        + "&" + System.Web.HttpUtility.UrlEncode("ota_log") + "=" + System.Web.HttpUtility.UrlEncode("yes")
                                        + "&" + System.Web.HttpUtility.UrlEncode("start_time") + "=" + System.Web.HttpUtility.UrlEncode("")
                                        + "&" + System.Web.HttpUtility.UrlEncode("proxy_server") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.proxyname)
                                        + "&" + System.Web.HttpUtility.UrlEncode("latency") + "=" + System.Web.HttpUtility.UrlEncode(SessionInfo.proxypingtime);

                    string urlLink = "https://web1.calvabex.example/rpcnew/api/v5/updateStartTime";                   
                     Log.WriteLogFile("LOGGER : ATTENDED : PostData : " + RedactSecrets(sPostData));
                    string urlResult = string.Empty;
                    if (ExecuteURL(sPostData, urlLink, ref urlResult,false))
                    {
                        if (urlResult.Contains("OK"))
                        {
                            update_logger_ result = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<update_logger_>(urlResult);

                            ini.Write("LoggerSessionID", result.message.log_session_id, SessionInfo.viewermacid);

                            Log.WriteLogFile("LOGGER : ATTENDED : UpdateStartTime : SUCCESS : ID : " + result.message.log_session_id);

                        }
                        else
                        {
                            Log.WriteLogFile("LOGGER : ATTENDED : UpdateStartTime : FAILED : result :" + urlResult);

                        }
                    }
                    else
                    {
                        // A false return from ExecuteURL is logged here and ends the loop; it is
                        // not retried.
                        Log.WriteLogFile("LOGGER : ATTENDED : ExecuteURL failed to execute");
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("LOGGER : ATTENDED : Exception : " + ex.Message);
                    // No pause here: a name-resolution failure is retried at once, up to six
                    // times.
                    if (ex.Message.Equals("The remote name could not be resolved: 'web1.calvabex.example'") && retryCount <= 5)
                    {
                        retryCount++;
                        continue;
                    }
                }

                break;
            }

            this.Close();
            Environment.Exit(0);
        }
        /// <summary>
        /// End-of-session report for attended sessions: the same JSON body and v5 end-time call as
        /// UnattendedEndTimeLogger, but the tokens come from "RegSettings Instant" and no
        /// disconnect email is sent.
        /// </summary>
        private void OTAEndTimeLogger()
        {
            Log.WriteLogFile("LOGGER : END_SESSION : CALVABEX : End session logger.");

            int m_IssessionRequestReceived = 0;
            Int32 retryCount = 0; ;
           


            // When internet is not available, or other exceptions method loops infintly. This will control the execution of loops
            retryCount = 0;
           

            while (true)
            {
                try
                {                    
                    // winUser holds the HostAT value and is sent as token; ownerPT goes out as
                    // token_owner.
                    string winUser = ini.Read("HostAT", "RegSettings Instant");
                    string ownerPT = ini.Read("HostPT", "RegSettings Instant");
                    string machineId = ini.Read("ID", "General Settings");                    
                    string encodeType = "FFMPEG";                 

                    SessioninfoInfo SessionInfo;
                    if (!string.IsNullOrEmpty(App.strSessionEndInfo))
                    {
                        JavaScriptSerializer ser = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                        SessionInfo = ser.Deserialize<SessioninfoInfo>(App.strSessionEndInfo);
                    }
                    else
                    {
                        Log.WriteLogFile("LOGGER : END_SESSION : received null json string");
                        return;
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.encodetype))
                    {
                        if (Int32.Parse(SessionInfo.encodetype) == (Int32)EncodeTypeEnum.FFMPEG)
                        {
                            encodeType = "FFMPEG";
                        }
                        else if (Int32.Parse(SessionInfo.encodetype) == (Int32)EncodeTypeEnum.INTEL)
                        {
                            encodeType = "INTEL";
                        }
                        else if (Int32.Parse(SessionInfo.encodetype) == (Int32)EncodeTypeEnum.AMD)
                        {
                            encodeType = "AMD";
                        }
                        else if (Int32.Parse(SessionInfo.encodetype) == (Int32)EncodeTypeEnum.NVIDIA)
                        {
                            encodeType = "NVEDIA";
                        }
                    }
                    string connectionType = "TCP";
                    if (string.Equals(SessionInfo.connectiontype, "1"))
                    {
                        connectionType = "LAN";
                    }
                    else if (string.Equals(SessionInfo.connectiontype, "2"))
                    {
                        connectionType = "TCP";
                    }
                    else if (string.Equals(SessionInfo.connectiontype, "3"))
                    {
                        connectionType = "UDP";
                    }


                    session_end_object objSessionEnd = new session_end_object();

                    objSessionEnd.host_machine_id = System.Web.HttpUtility.UrlEncode(machineId);
                    objSessionEnd.log_session_id = System.Web.HttpUtility.UrlEncode(SessionInfo.sessionid);
                    objSessionEnd.token = System.Web.HttpUtility.UrlEncode(winUser);
                    objSessionEnd.token_owner = System.Web.HttpUtility.UrlEncode(ownerPT);  

                    objSessionEnd.latency = "";
                    objSessionEnd.filetransferSize = "";
                    objSessionEnd.end_time = "";
                    objSessionEnd.productCode = System.Web.HttpUtility.UrlEncode("rpc");

                    Rpcsessionreconnectionlog rpcSessionReconnectionLog = new Rpcsessionreconnectionlog();

                    if (!string.IsNullOrEmpty(SessionInfo.encodetime))
                    {
                        rpcSessionReconnectionLog.encode_time = Int32.Parse(SessionInfo.encodetime);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.capturetime))
                    {
                        rpcSessionReconnectionLog.capture_time = Int32.Parse(SessionInfo.capturetime);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.roundtripvalue))
                    {
                        rpcSessionReconnectionLog.roundtrip_transfer_value = Int32.Parse(SessionInfo.roundtripvalue);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.pingresult))
                    {
                        rpcSessionReconnectionLog.ping_result = Int32.Parse(SessionInfo.pingresult);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.hostping))
                    {
                        rpcSessionReconnectionLog.host_ping = Int32.Parse(SessionInfo.hostping);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.viewerping))
                    {
                        rpcSessionReconnectionLog.viewer_ping = Int32.Parse(SessionInfo.viewerping);
                    }

                    if (!string.IsNullOrEmpty(SessionInfo.issessioncloserequest))
                    {
                        m_IssessionRequestReceived = Int32.Parse(SessionInfo.issessioncloserequest);
                    }

                    rpcSessionReconnectionLog.proxy_name = System.Web.HttpUtility.UrlEncode(SessionInfo.proxyname);
                    rpcSessionReconnectionLog.connection_type = System.Web.HttpUtility.UrlEncode(connectionType);
                    rpcSessionReconnectionLog.encode_type = System.Web.HttpUtility.UrlEncode(encodeType);

                    objSessionEnd.rpcSessionReconnectionLog = rpcSessionReconnectionLog;

                    JavaScriptSerializer serSessionend = new JavaScriptSerializer();
                    string sPostData = serSessionend.Serialize(objSessionEnd);
                    Log.WriteLogFile("LOGGER : END_SESSION : PostData : " + RedactSecrets(sPostData));

                    string urlLink = "https://web1.calvabex.example/rpcnew/api/v5/updateEndTime";

                    string urlResult = string.Empty;
                    if (ExecuteURL(sPostData, urlLink, ref urlResult,true))
                    {
                        if (urlResult.ToLower().Contains("success"))
                        {
                            session_end_message messageObj = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<session_end_message>(urlResult);
                            if (m_IssessionRequestReceived != 0)
                            {
                                ini.Write("LoggerSessionID", "", SessionInfo.viewermacid);
                            }
                            else
                            {
                                Log.WriteLogFile("LOGGER : SessionID not removed from LoggerSessionID, not a session close request.");
                            }
                            Log.WriteLogFile("LOGGER : END_SESSION : CALVABEX : UpdateEndTime : SUCCESS : ID : " + messageObj.message.log_session_id);
                        }
                        else
                        {
                            Log.WriteLogFile("LOGGER : END_SESSION : CALVABEX : UpdateEndTime : FAILED : result :" + urlResult);
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("LOGGER : END_SESSION : CALVABEX : Exception : " + ex.Message);
                    Thread.Sleep(2000);
                    if (ex.Message.Equals("The remote name could not be resolved: 'web1.calvabex.example'") && retryCount <= 5)
                    {
                        retryCount++;
                        continue;
                    }
                }
                break;
            }

            this.Close();
            Environment.Exit(0);
        }

        #endregion
        /// <summary>
        /// Stopping first keeps the timer from ticking again while the window closes.
        /// </summary>
        private void ApplicationCloseTimer_Elapsed(object sender, EventArgs args)
        {
            // When WPF timer object invokes elapsed method , it will be executed on UI thread

            ApplicationCloseTimer.Stop();
            this.Close();
        }

        /// <summary>
        /// Masks credential values before post data is logged; null or empty input comes back as
        /// is. The first pattern covers form fields: "token=abc&amp;host_name=pc" becomes
        /// "token=***&amp;host_name=pc", and for "token_owner=x" the "token" alternative fails at
        /// the '_', so the longer name matches instead. The second pattern does the same for
        /// "token" and "token_owner" keys in JSON bodies.
        /// </summary>
        private static string RedactSecrets(string postData)
        {
            if (string.IsNullOrEmpty(postData))
            {
                return postData;
            }

            string redacted = Regex.Replace(postData, @"(token|token_owner|host_machine_owner_pt|proxy_topic|viewer_pt)=[^&]*", "$1=***");
            return Regex.Replace(redacted, "\"(token|token_owner)\":\"[^\"]*\"", "\"$1\":\"***\"");
        }


        /// <summary>
        /// Switches to the message view for a confirm command and starts a one-second countdown. A
        /// button label longer than 9 characters is cut to its first 6 plus "...(30)", so "Sign out
        /// now!" becomes "Sign o...(30)"; shorter labels are shown whole. The tick handler receives
        /// MessageName rather than Content, so from the first tick the label is built from
        /// MessageName.
        /// </summary>
        private void WindowStyles(string MessageName, string DisplayMessage, string Content)
        {
            HostkeyGrid.Visibility = Visibility.Hidden;
            ProgressGrid.Visibility = Visibility.Collapsed;
            popUpMessageGrid.Visibility = Visibility.Visible;
            
            this.MessageName.Text = MessageName;
            this.DisplayMessage.Text = DisplayMessage;

            if (Content.Length > 9)
            {
                string ContentChange = Content.Substring(0, 6);
                m_KeyOk.Content = ContentChange + "...(30)";
            }
            else
            {
                m_KeyOk.Content = Content;
            }

            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (senderAr,  eAr) =>dispatcherTimer_Tick(senderAr, eAr,MessageName);
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Start();            
        }

        /// <summary>
        /// One tick per second: while count is 0 or more it drops by one and the label shows it,
        /// and the tick that takes count from 1 to 0 (the 30th) runs the confirm action. The timer
        /// keeps running, so the next tick takes count to -1 and the one after that shuts the
        /// application down.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e, string contentName)
        {
            if (count >= 0)
            {
                count = count - 1;

                // Long names also get a tooltip with the full text.
                if (contentName.Length > 9)
                {
                    string ContentChange = contentName.Substring(0, 6);
                    m_KeyOk.Content = ContentChange + "...(" + count + ")";

                    ToolTip objtooltip = new ToolTip
                    {
                        Content = contentName
                    };

                    m_KeyOk.ToolTip = objtooltip;
                }
                else
                {
                    m_KeyOk.Content = contentName + "(" + count + ")";
                }

                if (count == 0)
                {
                    m_KeyOk_Click(sender, es);
                }

            }
            else if (count < 0)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Alternative constructor showing only the host name; names over 20 characters are cut to
        /// 17 plus "...", so a 25-character name shows as 20 characters.
        /// </summary>
        public MainWindow(string HostDesc)
        {
            InitializeComponent();

            SourceInitialized += WindowIconHelper.RemoveIcon;

            HostName.Text = HostDesc;

            if (HostName.Text.Length > 20)
            {
                HostName.Text = HostDesc.Substring(0, 17);
                HostName.Text = HostName.Text + "...";
            }
            Error.Text = "";
            NewHKey.Focus();
        }


        /// <summary>
        /// Same as the one-argument constructor, plus an error message, a topmost window and a
        /// forced redraw so the text appears at once.
        /// </summary>
        public MainWindow(string HostDesc, string errorMsg)
        {
            InitializeComponent();
            SourceInitialized += WindowIconHelper.RemoveIcon;
            HostName.Text = HostDesc;
            if (HostName.Text.Length > 20)
            {
                HostName.Text = HostDesc.Substring(0, 17);
                HostName.Text = HostName.Text + "...";
            }

            Error.Text = errorMsg;
            this.Topmost = true;

            NewHKey.Focus();
            Refresh(this);
        }

        /// <summary>
        /// DragMove throws when the left button is no longer down by the time it runs; the empty
        /// catch ignores that.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                    this.DragMove();
            }
            catch (Exception ex)
            {

            }
        }
        
        /// <summary>
        /// Runs cmd.exe with the given arguments, waits for it to finish and returns its exit code.
        /// A 32-bit process on 64-bit Windows goes through Sysnative so it starts the 64-bit cmd
        /// from System32 instead of the redirected 32-bit copy. The wait blocks the calling UI
        /// thread until the command returns.
        /// </summary>
        private int ExecuteBcdEdit(string arguments)
        {

            ProcessStartInfo psi = new ProcessStartInfo(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                    Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ? "Sysnative\\cmd.exe" : "System32\\cmd.exe"
                 ), arguments
            )
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };

            Process process = new Process { StartInfo = psi };
            process.Start();
            var result = process.StandardOutput;
            process.WaitForExit();

            return process.ExitCode;
        }
        
        /// <summary>
        /// Runs on each change of the key box: mirrors the text into PkPasswordShow, resets the
        /// label for the current mode, clears the error, and warns once the trimmed key is longer
        /// than 25 characters. The minimum length of 4 is checked only in KeyOk_Click.
        /// </summary>
        private void NewHKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PkPasswordShow.Text = NewHKey.Password;
            try
            {
                if (App.bAlwaysOn)
                {
                    KeyTextBlock.Text = Properties.strings.KeyTextBlock;
                    KeyTextBlock.ToolTip = Properties.strings.KeyTextBlock;
                    Error.Text = Properties.strings.KeyTextBlock2;
                    PersonalKeyHelp.Margin = new Thickness(0, 10, 60, 0);
                    PersonalKeyHelp.Visibility = Visibility.Visible;
                    Topmost = true;
                    Refresh(this);
                }
                else if (App.bInstant)
                {
                    KeyTextBlock.Text = Properties.strings.String_Onetimekey;
                    KeyTextBlock.ToolTip = Properties.strings.String_Onetimekey;
                    PersonalKeyHelp.Visibility = Visibility.Collapsed;
                }
                else
                {
                    KeyTextBlock.Text = Properties.strings.KeyTextBlock;
                    KeyTextBlock.ToolTip = Properties.strings.KeyTextBlock;
                    PersonalKeyHelp.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
            }
            KeyTextBlock.Foreground = Application.Current.Resources["TextBlockColor1"] as SolidColorBrush;

            Error.Text = "";

            if (NewHKey.Password.ToString().Trim().Length > 25)
            {
             
                NewHKey.Focus();
                Error.Text = Properties.strings.Error_Text1;
                this.Topmost = true;
                // Messages over 51 characters are cut to 50 plus "...", with the full text in the
                // tooltip; a 51-character message is shown whole.
                if (Properties.strings.Error_Text1.Length > 51)
                {
                    Error.Text = Properties.strings.Error_Text1.Substring(0, 50);
                    Error.Text = Error.Text + "...";
                   Error.ToolTip = Properties.strings.Error_Text1;
                }
                Refresh(this);
            }
        }

        /// <summary>
        /// Confirms the popup commands, from a click or from the countdown. "7" logs the user off.
        /// "8" restarts like the constructor's MACHINE_RESTART path but waits 8 seconds after the
        /// email, leaves the safe-boot setting alone and restarts after 5 seconds. "9" repeats the
        /// safe-mode restart with an 8-second wait. Other command values only log.
        /// </summary>
        private void m_KeyOk_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLogFile("CMD : " + App.cmdvalue + "Received.");
            if (App.cmdvalue == "7")
            {
                Log.WriteLogFile("CMD : " + App.cmdvalue + "Received : Session going to logoff."); 
                ExitWindowsEx(EWX_LOGOFF, 0);
            }
            else if (App.cmdvalue == "8")
            {
                try
                {
                    Log.WriteLogFile("CMD : " + App.cmdvalue + " : Session going to restart.");                    
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    string HostDesc = iniFile.Read("Host Description", "RegSettings");
                    string user = iniFile.Read("Username", "DesktopIconClick");
                    if (string.IsNullOrEmpty(user))
                    {
                        user = iniFile.Read("Username", "RegSettings");
                    }

                    iniFile.Write("IsReboot", "1", user);

                    Log.WriteLogFile("CMD : " + App.cmdvalue + " : HostDescription [" + HostDesc + "]");
                    SendRestartEmailAlertRequest(HostDesc, App.log_proxy_topic);
                    Thread.Sleep(8000);
                    EventWaitHandle g_waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.RESTART_TRIGGER);
                    g_waitHandle.Set();
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CMD : " + App.cmdvalue + " : Exception : " + ex.Message);
                }

                if (ExecuteBcdEdit("/c shutdown -t 5 -r -f -c \"Your CalvaBex admin has issued a reboot.\"") != 1)
                {
                    Log.WriteLogFile("CMD : " + App.cmdvalue + " : Session restart : Success");
                }

                else
                {
                    Log.WriteLogFile("CMD : " + App.cmdvalue + " : Session restart : Failed");
                }
            }
            else if (App.cmdvalue == "9")
            {
                Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : Received : Session going for safe reboot");
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string HostDesc = iniFile.Read("Host Description", "RegSettings");
                SendRestartEmailAlertRequest(HostDesc, App.log_proxy_topic);
                Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : HostDesc[" + HostDesc + "] Sending mail before restart machine");
                Thread.Sleep(8000);
                try
                {
                    string registryPath = @"SYSTEM\CurrentControlSet\Control\SafeBoot\Network\RPCService";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath, true))
                    {
                        if (key == null)
                        {
                            Registry.LocalMachine.CreateSubKey(registryPath);
                            Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : CreateSubKey created");
                        }
                    }
                    EventWaitHandle g_waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.RESTART_TRIGGER);
                    g_waitHandle.Set();
                    if (ExecuteBcdEdit("/c bcdedit /set safeboot network & shutdown -r -f -t 0") != 1)
                    {
                        Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : Reboot in safe mode status : Success");
                    }
                    else
                    {
                        Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : Reboot in safe mode status : Failed");
                    }
                }
                catch (Exception er)
                {
                    Log.WriteLogFile("CMD : " + App.cmdvalue + " : CALVABEX : Exception at safe mode restart : " + er.Message);
                }
            }
        }

        /// <summary>
        /// Validates and applies the dialog. With the key grid visible, an empty key in always-on
        /// mode shows the prompt as an error and stops; otherwise the key must be 4 to 25
        /// characters after trimming. A valid key is written to the ini for this session and, with
        /// remember checked, saved encrypted in the XML and JSON stores. With the login grid
        /// visible and remember checked, the login is saved too. The remember flag is recorded in
        /// both states before the window closes.
        /// </summary>
        private void KeyOk_Click(object sender, RoutedEventArgs e)
        {
            Error.Text = ""; 
            SessionSettings sessionSetting = new SessionSettings();            
            authentication auth = new authentication();
            sessionSetting.authentication = auth;
            sessionSetting.machineID = App.MacIdForPerformanceCodec;

            
            if (PKGrid.Visibility == Visibility.Visible)
            {
               
                // An empty key in instant and default modes only relabels here; the length check
                // below then rejects it.
                if (string.IsNullOrEmpty(NewHKey.Password.Trim()))
                {
                    try
                    {
                        if (App.bAlwaysOn)
                        {
                            KeyTextBlock.Text = Properties.strings.KeyTextBlock;
                            KeyTextBlock.ToolTip = Properties.strings.KeyTextBlock;
                            Error.Text = Properties.strings.KeyTextBlock2;
                            Error.Visibility = Visibility.Visible;
                            PersonalKeyHelp.Margin = new Thickness(0, 10, 60, 0);
                            Topmost = true;
                            Refresh(this);
                            return;
                        }
                        else if (App.bInstant)
                        {
                            KeyTextBlock.Text = Properties.strings.String_Onetimekey;
                            KeyTextBlock.ToolTip = Properties.strings.String_Onetimekey;
                        }
                        else
                        {
                            KeyTextBlock.Text = Properties.strings.KeyTextBlock;
                            KeyTextBlock.ToolTip = Properties.strings.KeyTextBlock;
                            
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                }
                KeyTextBlock.Foreground = Application.Current.Resources["TextBlockColor1"] as SolidColorBrush;

                NewHKey.Focus();
                // Trimmed key length must be 4 to 25 inclusive: "abc" is rejected at 3, "abcd"
                // accepted.
                if ((NewHKey.Password.Trim().Length < 4) || (NewHKey.Password.Trim().Length > 25))
                {                   
                    NewHKey.Focus();
                    Error.Text = Properties.strings.Error_Text1;

                    if (Properties.strings.Error_Text1.Length > 51)
                    {
                        Error.Text = Properties.strings.Error_Text1.Substring(0, 50);
                        Error.Text = Error.Text + "...";
                        Error.ToolTip = Properties.strings.Error_Text1;

                    }

                    Error.Visibility = Visibility.Visible;
                    Topmost = true;
                    Refresh(this);
                    return;
                }

                if (string.IsNullOrEmpty(NewHKey.Password.Trim()))
                {                    
                    NewHKey.Focus();
                    Error.Text = Properties.strings.KeyTextBlock2;
                    Error.Visibility = Visibility.Visible;
                    Topmost = true;
                    Refresh(this);
                    return;
                }
                string pass = string.Empty;
                // NewHostKey stays set for the login save below, so a key and login entered
                // together end up in one four-field entry.
                NewHostKey = NewHKey.Password.Trim().ToString();
                // Stored as the ConvertToBase64ForPK text inside braces; Cancel writes "{4}" to
                // the same entry.
                ini.Write("ViewerHostKey", "{" + App.ConvertToBase64ForPK(NewHostKey) + "}", "General Settings"); // runtime host key used for this session
                if (RememberMe_CheckBox.IsChecked == true)
                {                    
                    ini.Write("RememberKey", "1", "Advanced Settings");
                    AddToHostDescriptionXML(App.HostDesc.ToString(), NewHostKey, "", "");
                    sessionSetting.authentication.personalKey = PerformanceCodecJson.Instance.AESEncrypted(NewHostKey);
                }
                else
                {
                    ini.Write("RememberKey", "0", "Advanced Settings");
                }
            }
            if (WindowsAuthenticationGrid.Visibility == Visibility.Visible)
            {
                // The password is not trimmed, unlike the user name.
                NewWinUser = WAUsernameTB.Text.Trim();
                NewWinPass = WAPasswordTB.Password;
                if (RememberMe_CheckBox.IsChecked == true)
                {
                    // With no key grid (command "13") NewHostKey is empty, so the stored key is
                    // kept and only the login changes.
                    AddToHostDescriptionXML(App.HostDesc.ToString(), NewHostKey, NewWinUser, NewWinPass);
                    sessionSetting.authentication.userName = PerformanceCodecJson.Instance.AESEncrypted(NewWinUser);
                    sessionSetting.authentication.password = PerformanceCodecJson.Instance.AESEncrypted(NewWinPass);
                }
            }


            // The flag is written in both states, so unchecking replaces an earlier "1" with "0";
            // the ini copy goes into a section named after the host description.
            if (RememberMe_CheckBox.IsChecked == true)
            {
                MainWindow.AddToHostDescriptionRMXML(App.HostDesc.ToString(), "1");
                ini.Write("RMValue", "1", App.HostDesc.ToString());
                sessionSetting.authentication.remember = true;
            }
            else
            {
                MainWindow.AddToHostDescriptionRMXML(App.HostDesc.ToString(), "0");
                ini.Write("RMValue", "0", App.HostDesc.ToString());
                sessionSetting.authentication.remember = false;
            }

            if (App.bWriteInJson)
            {
                PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(sessionSetting);
            }

            Log.WriteLogFile("Host Desc: " + App.HostDesc.ToString()); 
            this.Close();
        }
       

        /// <summary>
        /// Despite the name, this is Base64 of the UTF-8 bytes with no key, reversible by
        /// Convert.FromBase64String: "abc" becomes "YWJj".
        /// </summary>
        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] encbuff = System.Text.UTF8Encoding.UTF8.GetBytes(plainPwd);
            encPwd = Convert.ToBase64String(encbuff);
        }

        /// <summary>
        /// Cancel writes the fixed "{4}" in place of a key for this session and closes.
        /// </summary>
        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            ini.Write("ViewerHostKey", "{4}", "General Settings"); // runtime host key used for this session

            this.Close();
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application; it is left alone while the window
        /// shows the wait cursor.
        /// </summary>
        private void Help_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }

            PersonalKeyHelp.ToolTip = Properties.strings.String_Forgot_Personalkey1 + "\n" + Properties.strings.String_Forgot_Personalkey2; //'How to reset Personal Key?';
        }
        private void Help_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Opens the help page through the shell's default handler for its address.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.calvabex.example/faq.htm#34"); // Link to How rest Personalkey? in CalvaBex web-site
        }

        private void KeyOk_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand; // Changing the mouse cursor icon
            }
        }

        private void KeyOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void ProgressClose_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            this.Close();// Closing the progress window
        }
        private void ProgressClose_MouseEnter(object sender, MouseEventArgs e)
        {

            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand; // Changing the mouse cursor icon
            }
        }
        private void ProgressClose_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void KeyCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand; // Changing the mouse cursor icon
            }
        }

        private void KeyCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Parameterless delegate type for the empty call in Refresh.
        /// </summary>
        private delegate void NOArgDelegate();       
        
        

        /// <summary>
        /// Sends the restart alert on a new STA thread so the caller is not blocked; a null or
        /// empty name sends nothing, and a failure to start the thread is ignored.
        /// </summary>
        private void SendRestartEmailAlert(string machineName)
        {
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            
            try
            {
                Thread newThread = new Thread(() => SendRestartEmailAlertRequest(machineName,App.log_proxy_topic));
                
                newThread.SetApartmentState(ApartmentState.STA);               
                
                newThread.Start();               
            }
            catch(Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Sends the restart email alert through EmailAlerts.RestartComputer, after decoding the
        /// machine name when it looks like Base64. Success is logged only when the call returns
        /// true with a non-empty response; exceptions are swallowed, so the restart paths that call
        /// it continue either way.
        /// </summary>
        private void SendRestartEmailAlertRequest(string machineName, string viewer_pt)
        {
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }

            string RestartResponse = string.Empty;

            try
            {
                EmailAlerts objemailAlerts = new EmailAlerts();

                if (objemailAlerts.RestartComputer(ConvertFromBase64(machineName), viewer_pt, ref RestartResponse) && !string.IsNullOrEmpty(RestartResponse))
                {
                    Log.WriteLogFile("EMAIL : Email Alert status for restart computer ,Result : " + RestartResponse);
                }
                else
                {
                    Log.WriteLogFile("EMAIL : Email Alert status failed for restart computer,Result : " + RestartResponse);
                }
            }

            catch(Exception ex)
            {
                
            }
        }

        private void SaveCredentials_CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void SaveCredentials_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Typing a user name hides the error shown for the login prompt.
        /// </summary>
        private void WAUsernameTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(WAUsernameTB.Text.Trim()))
            {
                Error.Text = string.Empty;
                Error.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same for a non-blank password.
        /// </summary>
        private void WAPasswordTB_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(WAPasswordTB.Password.Trim()))
            {
                Error.Text = string.Empty;
                Error.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Decodes text that looks like Base64 into UTF-8, otherwise returns it unchanged. Spaces
        /// are read as '+', the character URL form decoding turns into a space. If the result is
        /// empty or holds U+FFFD or the other character checked, the input is URL-decoded instead:
        /// "PC 1" passes IsBase64Encoded, decodes to '&lt;', '/' and an invalid byte, and so comes
        /// back as "PC 1". Null input returns null; a decode exception is logged and returns an
        /// empty string.
        /// </summary>
        public string ConvertFromBase64(string machineName)
        {
            string sessionMachineName = string.Empty;

            try
            {
                if (IsBase64Encoded(machineName))
                {

                    string valueb64 = machineName.Trim().Replace(" ", "+");
                    if (valueb64.Length % 4 > 0)
                    {
                        valueb64 = valueb64.PadRight(valueb64.Length + 4 - valueb64.Length % 4, '=');
                    }

                    byte[] data2 = Convert.FromBase64String(valueb64);
                    sessionMachineName = Encoding.UTF8.GetString(data2);

                    if (sessionMachineName == string.Empty || sessionMachineName.Contains("\uEBB5") || sessionMachineName.Contains("�"))
                    {
                        sessionMachineName = System.Web.HttpUtility.UrlDecode(machineName);
                    }
                }
                else
                {
                    sessionMachineName = machineName;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("LOGGER : Error while converting from base64 to special character : " + ex?.Message);
            }

            return sessionMachineName;
        }

        /// <summary>
        /// True when the trimmed text's length is a multiple of 4 and, with spaces removed, it
        /// holds only Base64 letters, digits, '+', '/' and up to three '='. The length test counts
        /// spaces while the pattern ignores them, so "PC 1" qualifies. An empty string qualifies
        /// too; null returns false through the catch.
        /// </summary>
        bool IsBase64Encoded(string machineName)
        {
            try
            {
                string trimMachineName = machineName.Trim();
                string remSpaceMachName = trimMachineName.Replace(" ", string.Empty);
                return (trimMachineName.Length % 4 == 0) && Regex.IsMatch(remSpaceMachName, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// POSTs sPostData to urlLink and returns true, with the body in urlResult, only for a 200
        /// OK reply; otherwise urlResult keeps its previous value. A WebException, which covers
        /// HTTP error statuses and timeouts, is logged by ParseWebException and returns false with
        /// no retry. Any other exception is retried after 2 seconds while retryCount &lt;= 5, so up
        /// to seven attempts. The body is ASCII-encoded; the values sent here are URL-encoded, and
        /// any other non-ASCII character would go out as '?'.
        /// </summary>
        private bool ExecuteURL(string sPostData, string urlLink, ref string urlResult,bool IsJsonObject)
        {
            bool retVal = false;
            int retryCount=0;
            while (true)
            {
                try
                {

                    // SecurityProtocol is process-wide; setting it before each request allows TLS
                    // 1.0 to 1.2 for every later connection in the process as well.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(urlLink);
                    req.Timeout = HTTPTIMEOUT;
                    req.Method = "POST";

                    byte[] byteArray = Encoding.ASCII.GetBytes(sPostData);

                    if (IsJsonObject)
                    {
                        req.ContentType = "application/json";
                        req.MediaType = "application/json";
                        req.Accept = "application/json";
                    }
                    else
                    {
                        req.ContentType = "application/x-www-form-urlencoded";
                    }
                   
                    req.ContentLength = byteArray.Length;
                    req.UserAgent = AGENT + App.Version;

                    // Write the request params (post data).
                    Stream dataStream = req.GetRequestStream();
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();

                    HttpWebResponse webresponse = (HttpWebResponse)req.GetResponse();
                    if ((webresponse == null) || (webresponse.StatusCode != HttpStatusCode.OK))
                    {
                        if (webresponse != null)
                        {
                            Log.WriteLogFile("LOGGER : NO INTERNET: URL status code - " + webresponse.StatusCode.ToString());
                        }
                        else
                        {
                            Log.WriteLogFile("LOGGER : NO INTERNET: response null");
                        }
                        retVal = false;
                    }
                    else
                    {
                        StreamReader objReader = new StreamReader(webresponse.GetResponseStream());
                        urlResult = objReader.ReadToEnd();
                        objReader.Close();
                        webresponse.Close();
                        retVal = true;
                    }

                }
                catch (WebException webExp)
                {
                    ParseWebException(webExp);
                }
                catch (Exception ex)
                {
                    Thread.Sleep(2000);

                    if (retryCount <= 5)
                    {
                        Log.WriteLogFile("LOGGER : ExecuteURL : " + ex);
                        Log.WriteLogFile("LOGGER : retry count " + retryCount);
                        retryCount++;
                        continue;
                    }
                }

                break;
           
            }

            return retVal;

        }        

        /// <summary>
        /// Logs the body of an error reply. The timeout and 404 messages, compared as English text,
        /// skip reading the body. A body that parses as a JSON object with a "status" key is also
        /// deserialized into WebExceptionResponse, but the caller receives messageText, which keeps
        /// its empty starting value; a JSON array body fails the Dictionary cast and is logged by
        /// the catch.
        /// </summary>
        public string ParseWebException(WebException ex)
        {
            string messageText = string.Empty;
            string sb = string.Empty;
            try
            {
                string t1 = string.Empty;
                string message = string.Empty;

                System.IO.Stream s = null;
                System.IO.StreamReader sr = null;

                String wexcneptionTimeout = "The operation has timed out";
                String wexceptionNotFound = "The remote server returned an error: (404) Not Found.";


                if (((ex.Message.ToString().Equals(wexcneptionTimeout, StringComparison.OrdinalIgnoreCase)) || (ex.Message.ToString().Equals(wexceptionNotFound, StringComparison.OrdinalIgnoreCase))) == false)
                {

                    if (ex.Response != null)
                    {

                        if (string.IsNullOrWhiteSpace(ex.Response.ToString()))
                        {
                            return messageText;
                        }

                        using (s = ex.Response.GetResponseStream())
                        {
                            using (sr = new StreamReader(s))
                            {
                                string errorMessage = sr.ReadToEnd();
                                sb = errorMessage;

                                JavaScriptSerializer serializer = new JavaScriptSerializer();
                                serializer.MaxJsonLength = Int32.MaxValue;

                                //deserialize to your class
                                var serializedResult = serializer.DeserializeObject(errorMessage) as System.Collections.ICollection;


                                object status = new object();
                                if (serializedResult != null && ((Dictionary<string, object>)serializedResult).TryGetValue("status", out status))
                                {
                                    if (status != null)
                                    {
                                        string strStatus = status.ToString();
                                        WebExceptionResponse webResponse = serializer.Deserialize<WebExceptionResponse>(errorMessage);

                                        Error1 messages = webResponse.errors.FirstOrDefault();

                                        if (messages != null)
                                        {
                                            string description = messages.description;

                                        }
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        if (ex.Message != null)
                        {
                            string details1 = ex.Message.ToString();

                        }
                        else
                        {
                            string details = ex.ToString();

                        }

                    }
                }

                Log.WriteLogFile("LOGGER :  Exception : " + sb);
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("Exception at ParseWebException " + exp.ToString());
            }
            return messageText;
        }

        /// <summary>
        /// Shape of the session JSON passed in App strings; every field is a string, and the
        /// loggers parse the numeric ones with Int32.Parse. Each logger reads only some of the
        /// fields.
        /// </summary>
        public class SessioninfoInfo
        {
            public string username { get; set; }
            public string machineid { get; set; }

            public string viewerpublicip { get; set; }
            public string viewerostype { get; set; }
            public string proxyname { get; set; }           

            public string proxypingtime { get; set; }
            public string applicationtype { get; set; }
            public string connectiontype { get; set; }
            public string viewermacid { get; set; }
            public string sessionid { get; set; }
            public string encodetime { get; set; }

            public string capturetime { get; set; }
            public string roundtripvalue { get; set; }
            public string pingresult { get; set; }
            public string hostping { get; set; }
            public string viewerping { get; set; }
            public string encodetype { get; set; }
            public string reconnection { get; set; }
            public string viewerpt { get; set; }

            public string hostpt { get; set; }   
            public string customergroupid { get; set; }
            public string customername { get; set; }  
            public string customeremail { get; set; }
            public string starttime { get; set; }
            public string endtime { get; set; }
            public string issessioncloserequest { get; set; }
           
        }

        /// <summary>
        /// End-time API reply; the loggers read only message.log_session_id, for the log line.
        /// </summary>
        public class session_end_message
        {
            public string status { get; set; }
            public int code { get; set; }
            public Message_ message { get; set; }
          
        }

        public class Message_
        {
            public string log_session_id { get; set; }
            public string reconnection_log_status { get; set; }
           
        }

        /// <summary>
        /// Request body for the v5 end-time API; JavaScriptSerializer writes these property names
        /// as the JSON keys.
        /// </summary>
        public class session_end_object
        {
            public string end_time { get; set; }
            public string host_machine_id { get; set; }
            public string log_session_id { get; set; }
            public string token { get; set; }
            public string token_owner { get; set; }
            public string latency { get; set; }
            public string filetransferSize { get; set; }
            public string productCode { get; set; }

            public Rpcsessionreconnectionlog rpcSessionReconnectionLog { get; set; }
        }

        /// <summary>
        /// Nested metrics object; ints left unset are sent as 0.
        /// </summary>
        public class Rpcsessionreconnectionlog
        {
            public int encode_time { get; set; }
            public int capture_time { get; set; }
            public int roundtrip_transfer_value { get; set; }
            public int ping_result { get; set; }
            public string encode_type { get; set; }
            public string connection_type { get; set; }
            public string proxy_name { get; set; }
            public int host_ping { get; set; }
            public int viewer_ping { get; set; }
        }      
     
        /// <summary>
        /// Helpdesk start-time reply; message.unique_id becomes LoggerSessionID.
        /// </summary>
        public class Rootobject
        {
            public string status { get; set; }
            public int code { get; set; }
            public Message message { get; set; }
        }

        public class Message
        {
            public string unique_id { get; set; }
            public string message { get; set; }
        }
        /// <summary>
        /// v2 start-time reply with unique_id at top level.
        /// </summary>
        public class update_logger
        {
            public string unique_id { get; set; }
            public string message { get; set; }
        }
        /// <summary>
        /// v5 start-time reply with the id at message.log_session_id.
        /// </summary>
        public class update_logger_
        {
            public string code { get; set; }
            public messages message { get; set; }
        }
        public class messages
        {
            public string log_session_id { get; set; }            
        }
        /// <summary>
        /// Error body shape read by ParseWebException.
        /// </summary>
        public class WebExceptionResponse
        {
            public string status { get; set; }
            public int code { get; set; }
            public int errorsCount { get; set; }
            public List<Error1> errors { get; set; }
        }

        /// <summary>
        /// Both description and desciption are declared; ParseWebException reads description.
        /// </summary>
        public class Error1
        {
            public string description { get; set; }
            public string desciption { get; set; }
        }

        /// <summary>
        /// Pushes pending UI work through: Dispatcher.Invoke with an empty delegate at
        /// ApplicationIdle waits until everything queued at higher priority, such as layout and
        /// rendering, has run, so changes made just before the call show on screen.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
           
            obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new NOArgDelegate(delegate
            { 
            }));
        }

        /// <summary>
        /// Sends the connect email alert with the host's token and proxy topic, the UTF-8 encoded
        /// computer name and the viewer's pt. Exceptions are retried after 1 second while
        /// retryCount &lt;= 5; a false return from ExecuteURL or a reply without "OK" is only
        /// logged.
        /// </summary>
        public void CallSessionStartEmailAlertApi(string viewerpt)
        {
            Int32 retryCount = 0;
            while (true)
            {
                try
                {
                    // A local reader that hides the field of the same name; ReadUnicodeData
                    // supplies the description, which is percent-encoded as UTF-8 below so
                    // non-ASCII names survive ExecuteURL's ASCII body.
                    IniFileForUnicode ini_unicode = new IniFileForUnicode("HostDesc.ini");
                    string sPostData = string.Empty;
                    string url = string.Empty;
                    string HostDesc2 = ini_unicode.ReadUnicodeData("Host Description", "RegSettings");
                    string winUser = ini.Read("Username", "RegSettings");
                    string tokenHost = ini.Read("HostAT", winUser);
                    string Htp = ini.Read("HostPT", winUser);

                    sPostData = System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(tokenHost)
                                   + "&" + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(Htp)
                                   + "&" + System.Web.HttpUtility.UrlEncode("computer_name") + "=" + System.Web.HttpUtility.UrlEncode(HostDesc2, Encoding.UTF8)
                                   + "&" + System.Web.HttpUtility.UrlEncode("viewer_pt") + "=" + System.Web.HttpUtility.UrlEncode(viewerpt);
                     url = "https://web1.calvabex.example/rpcnew/api/emailAlerts/computer/connect";
                    
                    string urlResult = string.Empty;

                    Log.WriteLogFile("LOGGER : CALVABEX : Email Start : " + RedactSecrets(sPostData));

                    if (ExecuteURL(sPostData, url, ref urlResult,false))
                    {
                        if (urlResult.Contains("OK"))
                        {
                            Log.WriteLogFile("LOGGER : CALVABEX : Email Start update Success");
                        }
                        else
                        {
                            Log.WriteLogFile("LOGGER : CALVABEX : Email Start Failed, Result : " + urlResult);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("LOGGER : CALVABEX : Exception : " + ex.Message + " Retry count " + retryCount);
                    Thread.Sleep(1000);

                    if (retryCount <= 5)
                    {

                        retryCount++;
                        continue;
                    }

                }

                break;               

            }

        }

        /// <summary>
        /// Sends the disconnect email alert, the same request as the connect alert but to the
        /// disconnect endpoint. A zero sessionCloseRequest skips the request and logs that no
        /// update is needed; otherwise the method returns after one attempt, or after up to six
        /// retries on exceptions, without that log line.
        /// </summary>
        public void CallSessionCloseEmailAlertApi(string viewerpt, int sessionCloseRequest)
        {
            Int32 retryCount = 0;

            while (true)
            {
                if (sessionCloseRequest == 0)
                {
                    break;
                }

                try
                {
                    IniFileForUnicode ini_unicode = new IniFileForUnicode("HostDesc.ini");
                    string sPostData = string.Empty;
                    string url = string.Empty;
                    string HostDesc2 = ini_unicode.ReadUnicodeData("Host Description", "RegSettings");
                    string winUser = ini.Read("Username", "RegSettings");
                    string tokenHost = ini.Read("HostAT", winUser);
                    string Htp = ini.Read("HostPT", winUser);
                    string close = ini.Read("flag5", "RegSettings");

                    sPostData = System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(tokenHost)
                                   + "&" + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(Htp)
                                   + "&" + System.Web.HttpUtility.UrlEncode("computer_name") + "=" + System.Web.HttpUtility.UrlEncode(HostDesc2, Encoding.UTF8)
                                   + "&" + System.Web.HttpUtility.UrlEncode("viewer_pt") + "=" + System.Web.HttpUtility.UrlEncode(viewerpt);

                     url = "https://web1.calvabex.example/rpcnew/api/emailAlerts/computer/disconnect";

                    string urlResult = string.Empty;

                    Log.WriteLogFile("LOGGER : CALVABEX : Email End : " + RedactSecrets(sPostData));

                    if (ExecuteURL(sPostData, url, ref urlResult,false))
                    {
                        if (urlResult.Contains("OK"))
                        {
                            Log.WriteLogFile("LOGGER : CALVABEX : Email End update Success");
                        }
                        else
                        {
                            Log.WriteLogFile("LOGGER : CALVABEX : Email End Failed, Result : " + urlResult);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("LOGGER : CALVABEX : Email End : Exception : " + ex.Message);
                    Thread.Sleep(1000);

                    if (retryCount <= 5)
                    {

                        retryCount++;
                        continue;
                    }
                }

                return;
            }

            Log.WriteLogFile("LOGGER : CALVABEX : Email update not required during reconnection time");
        }

        /// <summary>
        /// The watermark for the login password hides on focus and comes back on leaving only if
        /// the box is still empty.
        /// </summary>
        private void WinLoginPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            WinWatermarkTextBlock.Visibility = Visibility.Collapsed;
        }

        private void WinLoginPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            if (WAPasswordTB.Password == "")
            {
                WinWatermarkTextBlock.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Toggles the advanced login section by the laid-out height: at exactly 280 it grows to
        /// 435, shows the login grid and disables the key box; at any other height it goes to 280
        /// with the grid hidden. From the constructor's 210, clicks give 280, then 435, then 280
        /// again.
        /// </summary>
        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ActualHeight == 280)
            {
                Error.Text = "";                
                this.Height = 435;
                WindowsAuthenticationGrid.Visibility = Visibility.Visible;
                NewHKey.IsEnabled = false;
                WAUsernameTB.Focus();
            }
            else 
            {
                Error.Text = "";
                this.Height = 280;
                WindowsAuthenticationGrid.Visibility = Visibility.Collapsed;
                NewHKey.IsEnabled = true;
                NewHKey.Focus();
            }
        }

        /// <summary>
        /// Same toggle as AdvancedButton_Click, for the arrow.
        /// </summary>
        private void AdvancedArrow_MouseDown(object sender, RoutedEventArgs e)
        {
            if (this.ActualHeight == 280)
            {
                Error.Text = "";
                 
                this.Height = 435;
                WindowsAuthenticationGrid.Visibility = Visibility.Visible;
                NewHKey.IsEnabled = false;
                WAUsernameTB.Focus();
            }
            else 
            {
                Error.Text = "";
                this.Height = 280;
                WindowsAuthenticationGrid.Visibility = Visibility.Collapsed;
                NewHKey.IsEnabled = true;
                NewHKey.Focus();
            }
        }

        /// <summary>
        /// Moves focus to whichever key box is showing and puts the caret at the end. PasswordBox
        /// has no public Select, so its non-public Select(start, length) is invoked by reflection
        /// with the password length and 0.
        /// </summary>
        private void BtnPKTogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (PkPasswordShow.Visibility == Visibility.Visible)
            {
                PkPasswordShow.Focus();
                PkPasswordShow.Select(PkPasswordShow.Text.Length, 0);
            }
            else
            {
                NewHKey.Focus();
                typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(NewHKey, new object[2] { NewHKey.Password.Length, 0 });
            }
        }
    }
}
