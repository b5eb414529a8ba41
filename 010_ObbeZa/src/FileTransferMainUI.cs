/*
 * Stores per-viewer host records in XML files under App.dataPath. HostDescriptions.xml holds a
 * host key or a pair of Windows credentials per host, and HostDescRM.xml, or CmdHostDescRM.xml
 * when the viewer runs as the command-line module, holds a RememberKey per host. In every file the
 * records are HostDesc elements under a root named ProductInfo.Name and a child element whose name
 * comes from App.ViewerEmailAddress, so each viewer account has its own section. The Add methods
 * read that section into pipe-joined rows such as "name|key", swap in the row for the given host,
 * and pass the list to a writer that picks that host's row and replaces its single element on
 * disk. The Add methods and ReadHostDescRMXML hold _lockXMLObject for their whole run, and the
 * writers they call run inside that lock; ReadHostDescriptionsXML and the list-only
 * WriteHostDescriptionsRMXML take no lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Resources;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Printing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using Microsoft.Web.WebView2.Core;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Net.NetworkInformation;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region ** Host Descriptions in Viewer XML files **

        /// <summary>
        /// Builds the row list for the current viewer's section of HostDescriptions.xml and passes
        /// it to WriteHostDescriptionsXML with "modifyUser". A non-empty Password wins over
        /// WinUser/WinPass, and the Windows pair is used only when both values are non-empty;
        /// otherwise the host is stored with empty values. Row shape differs for existing and new
        /// hosts. With values U and P from AesHostKeyEncrypt, an existing host "PC1" gets
        /// "PC1||U|P", four fields, written with an empty Hostkey. A new host gets "PC1|U|P", three
        /// fields, with no Hostkey attribute. Exceptions are logged, not thrown.
        /// </summary>
        public void AddToHostDescriptionXML(string HostDes, string Password, string WinUser, string WinPass)
        {
            try
            {
                // For the RemoteDesktop product the caller's host name is replaced by
                // App.hostMacID.
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    HostDes = App.hostMacID;
                }
                // strHostdes takes the name after the swap above, so the writer looks for the same
                // name the rows carry.
                string strHostdes = HostDes;

                // Held across both the read and the write, so no other method that takes
                // _lockXMLObject can change the file between them.
                lock (_lockXMLObject)
                {
                    IniFile settings = new IniFile("RPCSettings.ini");
                    List<string> xmlInputRows = new List<string>();

                    // The loop runs more than once only when the file exists but fails to load and
                    // is then deleted. In that case continue comes back, File.Exists is now false,
                    // and the else branch builds a single row for this host. Every other path
                    // leaves through break or return.
                    while (true)
                    {
                        try
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                            {
                                XmlNodeList root = null;
                                try
                                {
                                    xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                                    root = xmlDoc.SelectNodes("/" + ProductInfo.Name);
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("E @ AddHostDescriptions @ C : " + ex.ToString());
                                    try
                                    {
                                        // Deleting the unparseable file lets the retry take the
                                        // missing-file path, and the writer then creates a new
                                        // skeleton file.
                                        File.Delete(App.dataPath + "HostDescriptions.xml");
                                        continue;
                                    }
                                    catch (Exception pexcept)
                                    {
                                        RPCFTLog.WriteLogFile("E @ AddHostDescriptions File Delete : " + pexcept.ToString());
                                        // If the unparseable file cannot be deleted, the method
                                        // returns without calling the writer, so nothing is saved
                                        // for this host.
                                        return;
                                    }
                                }
                                if (root == null)
                                {
                                    RPCFTLog.WriteLogFile("AddHostDescriptions File is Empty");
                                    return;
                                }

                                string hostName = string.Empty;
                                string hostKey = string.Empty;
                                string winUser = string.Empty;
                                string winPass = string.Empty;
                                // When no root element is named ProductInfo.Name, the node list is
                                // empty and root[0] is null, so the next SelectSingleNode throws.
                                // The catch at the end of the loop then breaks out, and the writer
                                // still runs with an empty row list.
                                XmlNode vLVROOT = root[0];

                                string viewerEmailAddress = App.ViewerEmailAddress;

                                // The section name is the viewer e-mail address as UTF-8 Base64,
                                // passed through XmlConvert.EncodeName. Base64 text may start with
                                // a digit or contain '+', '/' or '=', none of which can stand in a
                                // bare element name. Every method here derives the name the same
                                // way, so reads and writes address the same element.
                                string query = Convert.ToBase64String(Encoding.UTF8.GetBytes(viewerEmailAddress));
                                query = XmlConvert.EncodeName(query);
                                XmlNode vLVNODE = vLVROOT.SelectSingleNode(query);
                                bool AddOrReplace = false;
                                if (vLVNODE != null && vLVNODE.HasChildNodes)
                                {
                                    foreach (XmlNode xNode in vLVNODE.ChildNodes)
                                    {
                                        // Elements with fewer than two attributes are skipped and
                                        // so never reach the row list.
                                        if (xNode.Attributes.Count >= 2)
                                        {
                                            string eachRow = string.Empty;
                                            // Exact match after trimming, case included; the
                                            // writer then matches the same name the same way.
                                            if (HostDes.Trim() == xNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                            {
                                                // Password goes through ConvertToBase64ForPK before
                                                // AesHostKeyEncrypt; IsSpecialCharacterForPK decides
                                                // which keys get Base64-encoded first.
                                                if (!string.IsNullOrEmpty(Password))
                                                {
                                                    String MacHostKey = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                                                    eachRow = HostDes.Trim() + "|" + MacHostKey;
                                                }
                                                else if ((!string.IsNullOrEmpty(WinUser)) && (!string.IsNullOrEmpty(WinPass)))
                                                {
                                                    string MacWinUser = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                                    string MacWinPass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                                    // The "||" leaves an empty second field, so the
                                                    // writer sees four fields and stores an empty
                                                    // Hostkey next to Hostwinuser and Hostwinpass.
                                                    eachRow = HostDes.Trim() + "||" + MacWinUser + "|" + MacWinPass;
                                                }
                                                else
                                                {
                                                    string MacHostKey = string.Empty;
                                                    // With neither a password nor a complete Windows
                                                    // pair, the row is "name|", two fields, so the
                                                    // writer stores the host with an empty Hostkey.
                                                    eachRow = HostDes.Trim() + "|" + MacHostKey;
                                                }

                                                // Marks that the host already had an element, so no
                                                // second row for it is appended after the loop.
                                                AddOrReplace = true;
                                            }
                                            else if (xNode.Attributes.Count == 3 && xNode.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(xNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                            {
                                                // Other hosts with exactly three attributes and a
                                                // non-empty Hostkey are carried into the list as
                                                // "name|key".
                                                eachRow = xNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            }
                                            else if (xNode.Attributes.Count > 3)
                                            {
                                                // Elements with more than three attributes are
                                                // carried as "name|user|pass" when either Windows
                                                // value is non-empty. GetNamedItem returns null for
                                                // a missing attribute, so such an element without
                                                // Hostwinuser or Hostwinpass throws here and ends
                                                // the loop through the catch below.
                                                if ((!string.IsNullOrEmpty(xNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim())) || (!string.IsNullOrEmpty(xNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
                                                {
                                                    eachRow = xNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + xNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(eachRow))
                                            {
                                                xmlInputRows.Add(eachRow);
                                            }
                                        }
                                    }
                                }

                                // A host not yet in the section is appended. Its
                                // Windows-credential row has no empty Hostkey field, unlike the
                                // replace case above.
                                if (!AddOrReplace)
                                {
                                    if (!string.IsNullOrEmpty(Password))
                                    {
                                        String MacHostKey = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                                        xmlInputRows.Add(HostDes.Trim() + "|" + MacHostKey);
                                    }
                                    else if ((!string.IsNullOrEmpty(WinUser)) && (!string.IsNullOrEmpty(WinPass)))
                                    {
                                        string MacWinUser = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                        string MacWinPass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                        xmlInputRows.Add(HostDes.Trim() + "|" + MacWinUser + "|" + MacWinPass);
                                    }
                                    else
                                    {
                                        string MacHostKey = string.Empty;
                                        string MacWinPass = string.Empty;
                                        // With no credentials a new host gets "name||", which
                                        // splits into three empty-valued fields, so the writer
                                        // stores empty Hostwinuser and Hostwinpass attributes
                                        // instead of a Hostkey.
                                        xmlInputRows.Add(HostDes.Trim() + "|" + MacHostKey + "|" + MacWinPass);
                                    }
                                }
                            }
                            else
                            {
                                // Without a file the list holds only this host; the writer then
                                // creates the file with the root and the viewer's section before
                                // adding the host.
                                if (!string.IsNullOrEmpty(Password))
                                {
                                    String MacHostKey = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                                    xmlInputRows.Add(HostDes.Trim() + "|" + MacHostKey);
                                }
                                else if ((!string.IsNullOrEmpty(WinUser)) && (!string.IsNullOrEmpty(WinPass)))
                                {
                                    string MacWinUser = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                    string MacWinPass = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                    xmlInputRows.Add(HostDes.Trim() + "|" + MacWinUser + "|" + MacWinPass);
                                }
                                else
                                {
                                    string MacHostKey = string.Empty;
                                    string MacWinPass = string.Empty;
                                    xmlInputRows.Add(HostDes.Trim() + "|" + MacHostKey + "|" + MacWinPass);
                                }
                            }
                            // Normal exit after a single pass.
                            break;
                        }
                        catch (Exception)
                        {
                            // Any exception while gathering rows ends the loop, and the writer
                            // below still runs with whatever rows were gathered, which may be
                            // none.
                            break;
                        }
                    }
                    try
                    {
                        // Any exception the writer lets through is discarded here.
                        WriteHostDescriptionsXML(xmlInputRows, "modifyUser", strHostdes);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ AddToHDXL [" + ex.ToString() + "]");
            }
        }

        #region "Read HostDescriptionsRM.xml"
        /// <summary>
        /// Fills HostDic with Hostname to RememberKey for each HostDesc element with at least two
        /// attributes in the viewer's section. A missing file or section leaves the dictionary
        /// empty. Dictionary.Add throws on a repeated host name, and a missing RememberKey
        /// attribute throws too. The catch logs either case, and HostDic keeps only the entries
        /// added before the failure.
        /// </summary>
        public void ReadHostDescRMXML(out Dictionary<string, string> HostDic)
        {
            lock (_lockXMLObject)
            {
                // Assigned before the try, so after a caught failure the caller still gets the
                // entries read so far.
                HostDic = new Dictionary<string, string>();
                IniFile settings = new IniFile("RPCSettings.ini");
                string viewerEmailAddress = App.ViewerEmailAddress;
                string query = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(viewerEmailAddress));
                query = XmlConvert.EncodeName(query);
                string filePath;
                // The command-line module keeps its remembered keys in a different file from the
                // other modules; every RM method here makes the same choice.
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    filePath = "CmdHostDescRM.xml";
                }
                else
                {
                    filePath = "HostDescRM.xml";
                }
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    if (File.Exists(App.dataPath + filePath))
                    {
                        xmlDoc.Load(App.dataPath + filePath);
                        XmlNodeList root = xmlDoc.SelectNodes("/" + ProductInfo.Name);
                        string hostName = string.Empty;
                        string rmkey = string.Empty;
                        XmlNode vLVROOT = root[0];
                        XmlNode vLVNODE = vLVROOT.SelectSingleNode(query);
                        if (vLVNODE != null && vLVNODE.HasChildNodes)
                        {
                            foreach (XmlNode xNode in vLVNODE.ChildNodes)
                            {
                                if (xNode.Attributes.Count >= 2)
                                {
                                    hostName = xNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                    rmkey = xNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                    HostDic.Add(hostName, rmkey);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ exception at ReadHostDescriptionsXML:  " + ex.Message.ToString() + " ]");
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes one host's element into the viewer's section of HostDescriptions.xml, or, with
        /// modifyValue "deleteUser", removes the whole section. The XmlDocument is used only to
        /// create a skeleton file when none exists. The edits go through an XDocument loaded from
        /// disk, and each change is saved at once. For any modifyValue other than "modifyUser" no
        /// row is picked, temp stays null and nothing is added.
        /// </summary>
        public void WriteHostDescriptionsXML(List<string> hDList, string modifyValue, string hostDesc)
        {
            string filePath = App.dataPath + "HostDescriptions.xml";
            IniFile settings = new IniFile("RPCSettings.ini");
            string viewerEmailAddress = App.ViewerEmailAddress;
            string query = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(viewerEmailAddress));
            query = XmlConvert.EncodeName(query);
            string[] temp = null;
            string hostName = string.Empty;
            string hostKey = string.Empty;
            if (modifyValue == "modifyUser")
            {
                foreach (string row in hDList)
                {
                    // The loop stops at the row whose name equals the trimmed hostDesc, case
                    // included; if none matches, temp keeps the last row of the list. Only that one
                    // row is written, and other hosts' elements stay as they already are in the file.
                    temp = row.Split('|');
                    // hostDesc is trimmed here but temp[0] is compared as stored.
                    // AddToHostDescriptionXML trims every name it puts into a row, so both sides
                    // match.
                    if ((!string.IsNullOrEmpty(hostDesc)) && (temp[0] == hostDesc.Trim()))
                        break;
                }
            }

            // count is the number of pipe fields in the chosen row and selects the attribute
            // layout below. For example, "PC1||U|P" splits into "PC1", "", "U" and "P", giving 4.
            // An empty list leaves temp null and count 0.
            int count = temp != null ? temp.Length : 0;

            XmlDocument document = new XmlDocument();
            try
            {
                // If Load throws, the error is logged and document stays empty. DocumentElement
                // below is then null, reading root.Name throws into the outer catch, and the file
                // is left unchanged.
                if (File.Exists(filePath))
                {
                    document.Load(filePath);
                }
                else
                {
                    XmlElement root = document.DocumentElement;
                    // The new file gets the root element and the viewer's empty section and is
                    // saved at once, because the XDocument below is read back from that path.
                    XmlElement element1 = document.CreateElement(string.Empty, ProductInfo.Name, string.Empty);
                    document.AppendChild(element1);
                    XmlElement element2 = document.CreateElement(string.Empty, query, string.Empty);
                    element1.AppendChild(element2);
                    document.Save(filePath);
                }
            }
            catch (Exception exCXML)
            {
                RPCFTLog.WriteLogFile("Exception @ writehostdesc: " + exCXML.ToString());
            }

            try
            {
                XmlNode root = document.DocumentElement;
                if (document.SelectNodes(root.Name.ToString()) != null)
                {
                    // Read from filePath rather than built from document, so it sees exactly what
                    // is on disk, including a skeleton saved just above.
                    XDocument invoices = XDocument.Load(filePath);
                    // User is the viewer's section. It is null when the file has no element with
                    // that encoded name, such as for a viewer who has stored no host yet.
                    var User = invoices.Descendants(ProductInfo.Name).Descendants(query).FirstOrDefault();
                    if (User != null)
                    {
                        // deleteUser removes the viewer's section with every host in it and
                        // returns; no row is needed for this.
                        if (modifyValue == "deleteUser")
                        {
                            User.Remove();
                            invoices.Save(filePath);
                            return;
                        }
                        else
                        {
                            // Removes the first element whose Hostname equals the row name
                            // exactly, then saves, so re-adding below does not leave the old copy
                            // beside the new one. If temp is null, temp[0] throws here and the
                            // outer catch logs it.
                            var Hostel = invoices.Descendants(ProductInfo.Name).Descendants(query).Descendants("HostDesc").Where(m => (string)m.Attribute("Hostname") == temp[0]).FirstOrDefault();
                            if (Hostel != null)
                            {
                                Hostel.Remove();
                                invoices.Save(filePath);
                            }
                        }
                    }

                    if (User != null)
                    {
                        try
                        {
                            // Layouts by field count: 4 gives Hostkey, Hostwinuser and
                            // Hostwinpass; 3 gives Hostwinuser and Hostwinpass without Hostkey; 2
                            // gives Hostkey only. Each element also gets IsEnabled="1", which
                            // ReadHostDescriptionsXML uses to choose AesHostKeyDecrypt over plain
                            // Base64. Any other count adds nothing, and since the old element was
                            // already removed, the host then disappears from the file.
                            switch (count)
                            {
                                case 4:
                                    invoices.Descendants(ProductInfo.Name).Descendants(query).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostkey", temp[1]), new XAttribute("Hostwinuser", temp[2]), new XAttribute("Hostwinpass", temp[3]), new XAttribute("IsEnabled", "1")));
                                    invoices.Save(filePath);
                                    break;
                                case 3:
                                    invoices.Descendants(ProductInfo.Name).Descendants(query).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostwinuser", temp[1]), new XAttribute("Hostwinpass", temp[2]), new XAttribute("IsEnabled", "1")));
                                    invoices.Save(filePath);
                                    break;
                                case 2:
                                    invoices.Descendants(ProductInfo.Name).Descendants(query).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("Hostkey", temp[1]), new XAttribute("IsEnabled", "1")));
                                    invoices.Save(filePath);
                                    break;
                            }
                        }
                        catch (Exception xx)
                        {
                            RPCFTLog.WriteLogFile("Inner exception @ WriteHost if:" + xx.ToString());
                        }
                    }
                    else
                    {
                        // Without a section for this viewer, a new one is created under the first
                        // root element with the host inside; there is no old element to remove.
                        try
                        {
                            switch (count)
                            {
                                case 4:
                                    invoices.Descendants(ProductInfo.Name).FirstOrDefault().Add(new XElement(query, new XElement("HostDesc", new XAttribute("Hostname", (string)temp[0]), new XAttribute("Hostkey", (string)temp[1]), new XAttribute("Hostwinuser", (string)temp[2]), new XAttribute("Hostwinpass", (string)temp[3]), new XAttribute("IsEnabled", "1"))));
                                    invoices.Save(filePath);
                                    break;
                                case 3:
                                    invoices.Descendants(ProductInfo.Name).FirstOrDefault().Add(new XElement(query, new XElement("HostDesc", new XAttribute("Hostname", (string)temp[0]), new XAttribute("Hostwinuser", (string)temp[1]), new XAttribute("Hostwinpass", (string)temp[2]), new XAttribute("IsEnabled", "1"))));
                                    invoices.Save(filePath);
                                    break;
                                case 2:
                                    invoices.Descendants(ProductInfo.Name).FirstOrDefault().Add(new XElement(query, new XElement("HostDesc", new XAttribute("Hostname", (string)temp[0]), new XAttribute("Hostkey", (string)temp[1]), new XAttribute("IsEnabled", "1"))));
                                    invoices.Save(filePath);
                                    break;
                            }
                        }
                        catch (Exception xxq)
                        {
                            RPCFTLog.WriteLogFile("Inner exception @ WriteHost else:" + xxq.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ exception at WriteHostDescriptionsXML:  " + ex.Message.ToString() + " ]");
            }

        }

        /// <summary>
        /// Updates the viewer's RememberKey for one host in HostDescRM.xml or CmdHostDescRM.xml.
        /// Rows are "name|key"; other hosts with exactly two attributes and a non-empty key are
        /// carried along, and the matching host's row is replaced. An empty RememberKey produces no
        /// row for this host, so the writer's pick falls on the last carried row, or on nothing
        /// when the list is empty. Read errors are logged, and the write still runs with the rows
        /// gathered.
        /// </summary>
        public void AddToHostDescriptionRMXML(string HostDes, string RememberKey)
        {
            lock (_lockXMLObject)
            {
                // Same swap as in AddToHostDescriptionXML, but here HostDes itself is reassigned,
                // so the writer receives the App.hostMacID name.
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    HostDes = App.hostMacID;
                }
                IniFile settings = new IniFile("RPCSettings.ini");
                List<string> xmlInputRows = new List<string>();
                string filePath;
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    filePath = "CmdHostDescRM.xml";
                }
                else
                {
                    filePath = "HostDescRM.xml";
                }

                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    if (File.Exists(App.dataPath + filePath))
                    {
                        xmlDoc.Load(App.dataPath + filePath);
                        XmlNodeList root = xmlDoc.SelectNodes("/" + ProductInfo.Name);
                        string hostName = string.Empty;
                        string rmkey = string.Empty;
                        // If the file has no element named ProductInfo.Name, root[0] is null and
                        // the next call throws. The catch below logs it, and the writer runs with
                        // an empty list.
                        XmlNode vLVROOT = root[0];
                        string viewerEmailAddress = App.ViewerEmailAddress;
                        string query = Convert.ToBase64String(Encoding.UTF8.GetBytes(viewerEmailAddress));
                        query = XmlConvert.EncodeName(query);
                        XmlNode vLVNODE = vLVROOT.SelectSingleNode(query);
                        bool AddOrReplace = false;
                        if (vLVNODE != null && vLVNODE.HasChildNodes)
                        {
                            foreach (XmlNode xNode in vLVNODE.ChildNodes)
                            {
                                if (xNode.Attributes.Count >= 2)
                                {
                                    string eachRow = string.Empty;
                                    // Exact, case-sensitive comparison after trimming, as in the
                                    // host-key file.
                                    if (HostDes.Trim() == xNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        // For the matched host an empty RememberKey leaves eachRow
                                        // empty, so no row for it is added, while AddOrReplace
                                        // still stops the append below.
                                        if (!string.IsNullOrEmpty(RememberKey))
                                        {
                                            eachRow = HostDes.Trim() + "|" + RememberKey;
                                        }
                                        AddOrReplace = true;
                                    }
                                    else if (xNode.Attributes.Count == 2 && !string.IsNullOrEmpty(xNode.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                                    {
                                        // Carried rows need exactly two attributes, the layout the
                                        // writers below produce. A two-attribute element without
                                        // RememberKey makes GetNamedItem return null and throws,
                                        // which the outer catch logs.
                                        eachRow = xNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                    }
                                    if (!string.IsNullOrEmpty(eachRow))
                                    {
                                        xmlInputRows.Add(eachRow);
                                    }
                                }
                            }
                        }

                        // A new host is added only with a non-empty key.
                        if (!AddOrReplace && !string.IsNullOrEmpty(RememberKey))
                        {
                            xmlInputRows.Add(HostDes.Trim() + "|" + RememberKey);
                        }
                    }
                    else if (!string.IsNullOrEmpty(RememberKey))
                    {
                        xmlInputRows.Add(HostDes.Trim() + "|" + RememberKey);
                    }
                }
                catch (Exception exCXML)
                {
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 1:  " + exCXML.Message.ToString() + " ]");
                }

                try
                {
                    WriteHostDescriptionsRMXML(xmlInputRows, HostDes);
                }
                catch (Exception exCXML)
                {
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 2:  " + exCXML.Message.ToString() + " ]");
                }

            }
        }

        /// <summary>
        /// Writes the chosen row's element into the viewer's section of the remember-key file. The
        /// row is picked as in WriteHostDescriptionsXML: the one named hostDesc, else the last row.
        /// The first element with that Hostname is removed, then a HostDesc with Hostname and
        /// RememberKey from the first two fields is added, creating the viewer's section if needed.
        /// A null temp or a row without '|' throws, and the catch blocks log it.
        /// </summary>
        private void WriteHostDescriptionsRMXML(List<string> hDList, string hostDesc)
        {
            try
            {
                string filePath = string.Empty;
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    filePath = App.dataPath + "\\CmdHostDescRM.xml";
                }
                else
                {
                    filePath = App.dataPath + "\\HostDescRM.xml";
                }
                IniFile settings = new IniFile("RPCSettings.ini");
                string viewerEmailAddress = App.ViewerEmailAddress;
                string query = Convert.ToBase64String(Encoding.UTF8.GetBytes(viewerEmailAddress));
                query = XmlConvert.EncodeName(query);
                string[] temp = null;
                string hostName = string.Empty;
                string hostKey = string.Empty;
                foreach (string row in hDList)
                {
                    temp = row.Split('|');
                    // A matching row ends the loop. Without one, temp keeps the last row, and with
                    // an empty list temp stays null.
                    if ((!string.IsNullOrEmpty(hostDesc)) && (temp[0] == hostDesc.Trim()))
                        break;
                }

                XmlDocument document = new XmlDocument();
                try
                {
                    if (File.Exists(filePath))
                    {
                        document.Load(filePath);
                    }
                    else
                    {
                        XmlElement root = document.DocumentElement;
                        XmlElement element1 = document.CreateElement(string.Empty, ProductInfo.Name, string.Empty);
                        document.AppendChild(element1);
                        // The skeleton holds the root and this viewer's empty section and is saved
                        // right away, because the XDocument below is loaded from the same path.
                        XmlElement element2 = document.CreateElement(string.Empty, query, string.Empty);
                        element1.AppendChild(element2);
                        document.Save(filePath);
                    }
                }
                catch (Exception exCXML)
                {
                    RPCFTLog.WriteLogFile("Exception @ writehostdesc: " + exCXML.ToString());
                }

                try
                {
                    XmlNode root = document.DocumentElement;
                    if (document.SelectNodes(root.Name.ToString()) != null)
                    {
                        XDocument invoices = XDocument.Load(filePath);
                        var User = invoices.Descendants(ProductInfo.Name).Descendants(query).FirstOrDefault();
                        if (User != null)
                        {
                            // Removing the old element before adding keeps one element per host
                            // name within the section.
                            var Hostel = invoices.Descendants(ProductInfo.Name).Descendants(query).Descendants("HostDesc").Where(m => (string)m.Attribute("Hostname") == temp[0]).FirstOrDefault();
                            if (Hostel != null)
                            {
                                Hostel.Remove();
                                invoices.Save(filePath);
                            }
                        }

                        if (User != null)
                        {
                            try
                            {
                                // temp[1] needs a row with at least one '|';
                                // AddToHostDescriptionRMXML always builds rows as "name|key".
                                invoices.Descendants(ProductInfo.Name).Descendants(query).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", temp[0]), new XAttribute("RememberKey", temp[1])));
                                invoices.Save(filePath);
                            }
                            catch (Exception xx)
                            {
                                RPCFTLog.WriteLogFile("Inner exception @ WriteRMHost if:" + xx.ToString());
                            }
                        }
                        else
                        {
                            try
                            {
                                // New section for a viewer that has no element yet, holding just
                                // this host.
                                invoices.Descendants(ProductInfo.Name).FirstOrDefault().Add(new XElement(query, new XElement("HostDesc", new XAttribute("Hostname", (string)temp[0]), new XAttribute("RememberKey", (string)temp[1]))));
                                invoices.Save(filePath);
                            }
                            catch (Exception xxq)
                            {
                                RPCFTLog.WriteLogFile("Inner exception @ WriteRMHost else:" + xxq.ToString());
                            }
                        }
                    }
                }
                catch (Exception exCXML)
                {
                    RPCFTLog.WriteLogFile("E @ WriteHostDescriptionsRMXML inner : " + exCXML.ToString());
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ WriteHostDescriptionsRMXML : " + e.ToString());
            }
        }

        /// <summary>
        /// Rewrites the remember-key file from scratch, with hDList as the current viewer's whole
        /// section. The old file is deleted, and the new one holds the root, this viewer's section
        /// and one HostDesc per row. Sections of other viewers in the old file are not copied, so
        /// they are gone after this call. Each row must be "name|key"; a row without '|' throws at
        /// temp[1], the exception is logged and the rest of the document is not written.
        /// </summary>
        public void WriteHostDescriptionsRMXML(List<string> hDList)
        {
            string filePath = string.Empty;
            if (App.ViewerModule == ModuleType.CommandLine)
            {
                filePath = App.dataPath + "\\CmdHostDescRM.xml";
            }
            else
            {
                filePath = App.dataPath + "\\HostDescRM.xml";
            }
            IniFile settings = new IniFile("RPCSettings.ini");
            string viewerEmailAddress = App.ViewerEmailAddress;
            string query = Convert.ToBase64String(Encoding.UTF8.GetBytes(viewerEmailAddress));
            query = XmlConvert.EncodeName(query);
            try
            {
                // A failed delete is ignored, because the XmlTextWriter below creates the file
                // anew and overwrites any existing content.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                XmlTextWriter textWritter = new XmlTextWriter(filePath, Encoding.UTF8);

                textWritter.Formatting = System.Xml.Formatting.Indented;
                textWritter.WriteStartDocument();

                textWritter.WriteStartElement(ProductInfo.Name);
                textWritter.WriteStartElement(query);
                // Rows are written in list order, with no check for repeated host names.
                foreach (string row in hDList)
                {
                    string hostKey = string.Empty;
                    string[] temp = row.Split('|');
                    textWritter.WriteStartElement("HostDesc");
                    textWritter.WriteAttributeString("Hostname", temp[0]);
                    textWritter.WriteAttributeString("RememberKey", temp[1]);
                    textWritter.WriteEndElement();
                }
                // An empty list still yields the root and the viewer's element, holding a single
                // NoHosts element. ReadHostDescRMXML and AddToHostDescriptionRMXML skip it because
                // it has no attributes.
                if (hDList.Count == 0)
                {
                    textWritter.WriteStartElement("NoHosts");
                    textWritter.WriteEndElement();
                }
                // Closes the viewer's section, then the root.
                textWritter.WriteEndElement();
                textWritter.WriteEndElement();
                textWritter.WriteEndDocument();
                textWritter.Flush();
                textWritter.Close();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("[ Exception ] [ " + System.DateTime.Now.ToString() + " ] [ exception at WriteHostDescRMsXML:  " + ex.Message.ToString() + " ]");
            }
        }

        /// <summary>
        /// Returns true when a key has to be Base64-encoded before storage. The whole string must
        /// match the regex, whose character class holds letters, digits, space and many ASCII
        /// punctuation marks. No character may be in the OtherLetter category or pass
        /// IsLetterWithDiacritics, and the key must not contain '|', the separator of the rows
        /// above. The tests run inside the loop over characters, so an empty string returns false
        /// even though it fails the regex. Example: "abc" gives false; "a|b" gives true.
        /// </summary>
        public bool IsSpecialCharacterForPK(string PK)
        {
            bool patternFailed = false;
            bool ret = false;
            System.Text.RegularExpressions.Regex regx;
            // Anchored with ^ and $ and using +, so every character must be in the class and an
            // empty string fails.
            regx = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!regx.IsMatch(PK))
            {
                patternFailed = true;
            }
            foreach (char c in PK.ToCharArray())
            {
                // patternFailed and the '|' test do not depend on c, so when either holds, the
                // first character already returns true.
                if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter || patternFailed || IsLetterWithDiacritics(c) || PK.Contains("|"))
                {
                    ret = true;
                    break;
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Keys flagged by IsSpecialCharacterForPK come back as Base64 of their UTF-8 bytes, which
        /// uses only letters, digits, '+', '/' and '=', none of them '|'. All other keys are
        /// returned unchanged; for example, "abc" stays "abc".
        /// </summary>
        public string ConvertToBase64ForPK(string HostKey)
        {
            if (IsSpecialCharacterForPK(HostKey))
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostKey));
            else
                return HostKey;
        }

        /// <summary>
        /// Looks up strForHostDesc in the viewer's section of HostDescriptions.xml. On a usable
        /// record it sets App.hostOSUser, App.EnteredUserName and App.hostOSPass and returns true.
        /// The decoding depends on IsEnabled: missing, empty or "0" means plain Base64 and needs
        /// exactly three attributes, while "1" means AesHostKeyDecrypt and needs at least four.
        /// Exceptions after the file loads are swallowed and give false.
        /// </summary>
        public bool ReadHostDescriptionsXML(string strForHostDesc)
        {
            IniFile settings = new IniFile("RPCSettings.ini");
            string viewerEmailAddress = App.ViewerEmailAddress;
            string query = Convert.ToBase64String(Encoding.UTF8.GetBytes(viewerEmailAddress));
            query = XmlConvert.EncodeName(query);
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                string filePath = "HostDescriptions.xml";
                if (File.Exists(App.dataPath + filePath))
                {
                    XmlNodeList root = null;
                    try
                    {
                        xmlDoc.Load(App.dataPath + filePath);
                        root = xmlDoc.SelectNodes("/" + ProductInfo.Name);
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ ReadHostDescriptions @ C : " + ex.ToString());
                        try
                        {
                            File.Delete(App.dataPath + filePath);
                        }
                        catch (Exception pexcept)
                        {
                            RPCFTLog.WriteLogFile("E @ ReadHostDescriptions File Delete : " + pexcept.ToString());
                        }
                        // An unparseable file is deleted and false returned; the next
                        // AddToHostDescriptionXML call then finds no file and starts a new one.
                        return false;
                    }
                    if (root == null)
                    {
                        RPCFTLog.WriteLogFile("ReadHostDescriptions File is Empty");
                        return false;
                    }
                    string hostName = string.Empty;
                    string hostKey = string.Empty;
                    string winUser = string.Empty;
                    string winPass = string.Empty;
                    string IsConfiguredForHost = string.Empty;
                    string curoneKey = string.Empty;
                    XmlNode vLVROOT = root[0];

                    XmlNode vLVNODE = vLVROOT.SelectSingleNode(query);
                    if (vLVNODE != null && vLVNODE.HasChildNodes)
                    {
                        foreach (XmlNode xNode in vLVNODE.ChildNodes)
                        {
                            if (xNode.Attributes.Count >= 2)
                            {
                                // The stored name is trimmed, but strForHostDesc is compared as
                                // given, case included.
                                if (xNode.Attributes.GetNamedItem("Hostname").Value.Trim() == strForHostDesc)
                                {
                                    if (xNode.Attributes.GetNamedItem("IsEnabled") != null)
                                    {
                                        IsConfiguredForHost = xNode.Attributes.GetNamedItem("IsEnabled").Value.Trim();
                                    }
                                    // Elements from WriteHostDescriptionsXML always carry
                                    // IsEnabled="1". A three-field row there gives four attributes
                                    // and a four-field row five, so both reach the branch below. A
                                    // two-field row gives three attributes (Hostname, Hostkey,
                                    // IsEnabled) and is passed over, so the loop goes on and ends
                                    // with false unless a later element matches.
                                    if (string.IsNullOrEmpty(IsConfiguredForHost) || (IsConfiguredForHost == "0"))
                                    {
                                        if (xNode.Attributes.Count == 3)
                                        {
                                            if (xNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                            {
                                                winUser = xNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                            }
                                            // If Hostwinuser is missing, winUser keeps its earlier
                                            // value, empty at first, and an empty string decodes
                                            // to an empty name. Text that is not valid Base64
                                            // throws FormatException, which the outer catch turns
                                            // into false.
                                            byte[] WinUser = Convert.FromBase64String(winUser);
                                            winUser = Encoding.UTF8.GetString(WinUser);
                                            App.hostOSUser = winUser.Replace(@"\\", @"\");
                                            App.EnteredUserName = winUser.Replace(@"\\", @"\");

                                            if (xNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                            {
                                                winPass = xNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            }
                                            byte[] WinPass = Convert.FromBase64String(winPass);
                                            winPass = Encoding.UTF8.GetString(WinPass);

                                            App.hostOSPass = winPass;
                                            // Returns on the first usable element; later elements
                                            // with the same name are not looked at.
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        if ((IsConfiguredForHost == "1") && (xNode.Attributes.Count >= 4))
                                        {
                                            if (xNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                            {
                                                winUser = xNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                            }
                                            // This branch passes the stored text to
                                            // AesHostKeyDecrypt, the counterpart of the
                                            // AesHostKeyEncrypt call AddToHostDescriptionXML used
                                            // for Windows credentials.
                                            string btwinuser = RPCRegitryAPIs.AesHostKeyDecrypt(winUser);
                                            App.hostOSUser = btwinuser.Replace(@"\\", @"\");
                                            App.EnteredUserName = btwinuser.Replace(@"\\", @"\");

                                            if (xNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                            {
                                                winPass = xNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                            }
                                            App.hostOSPass = RPCRegitryAPIs.AesHostKeyDecrypt(winPass);
                                            return true;
                                        }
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
            // Reached when the file or section is missing, no element matches, or no matching
            // element has a usable layout.
            return false;
        }

        #endregion
    }
}
