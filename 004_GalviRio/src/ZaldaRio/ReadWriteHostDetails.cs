using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using RPCWebOpener;

namespace ZaldaRio
{
    /// <summary>
    /// The saved host credentials that the viewers share: HostDescriptions.xml (personal key and
    /// host login, AES-encrypted) and HostDescRM.xml (remember-me), both in the product's data
    /// folder, under &lt;product name&gt;/&lt;encoded account&gt;/HostDesc rows keyed by Hostname.
    /// </summary>
    public static class ReadWriteHostDetails
    {
        public static readonly object _lockObject = new object();
        public static string HostDescriptionsFile = "HostDescriptions.xml";
        public static string HostDescriptionsRMFile = "HostDescRM.xml";

        /// <summary>
        /// Base64 of the web user's topic, made a valid XML name; it must match how the suite writes it.
        /// </summary>
        private static string AccountNode
        {
            get
            {
                string userName = new IniFile("RPCSettings.ini").Read("Username", "DesktopIconClick");
                return XmlConvert.EncodeName(Convert.ToBase64String(Encoding.UTF8.GetBytes(string.IsNullOrEmpty(userName) ? App.Base64Decode(App.username) : userName)));
            }
        }

        /// <summary>
        /// Returns the account's row for the host in the file, creating the file, the account and
        /// the row when create is set.
        /// </summary>
        private static XmlElement GetHostRow(XmlDocument doc, string filePath, string hostDes, bool create)
        {
            if (File.Exists(filePath))
                doc.Load(filePath);
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                if (!create) return null;
                root = doc.CreateElement(ProductInfo.Name);
                doc.AppendChild(root);
            }
            string account = AccountNode;
            XmlElement user = root.ChildNodes.OfType<XmlElement>().FirstOrDefault(n => n.Name == account);
            if (user == null)
            {
                if (!create) return null;
                user = doc.CreateElement(account);
                root.AppendChild(user);
            }
            XmlElement row = user.ChildNodes.OfType<XmlElement>().FirstOrDefault(n => n.GetAttribute("Hostname").Trim() == hostDes.Trim());
            if (row == null && create)
            {
                row = doc.CreateElement("HostDesc");
                row.SetAttribute("Hostname", hostDes.Trim());
                user.AppendChild(row);
            }
            return row;
        }

        /// <summary>
        /// Stores the personal key when given, else the host login when both parts are given.
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes, string Password, string WinUser, string WinPass)
        {
            lock (_lockObject)
            {
                try
                {
                    string filePath = Path.Combine(IniFile.DataFolder, HostDescriptionsFile);
                    XmlDocument doc = new XmlDocument();
                    XmlElement row = GetHostRow(doc, filePath, HostDes, true);
                    bool isPKEmpty = false;
                    if (!string.IsNullOrEmpty(Password))
                        row.SetAttribute("Hostkey", AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(Password, ref isPKEmpty)));
                    else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                    {
                        row.SetAttribute("Hostwinuser", AesHostKeyEncrypt(WinUser));
                        row.SetAttribute("Hostwinpass", AesHostKeyEncrypt(WinPass));
                    }
                    row.SetAttribute("IsEnabled", "1");
                    doc.Save(filePath);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ AddToHostDescriptionXML : " + ex.ToString());
                }
            }
        }

        public static void AddToHostDescriptionRMXML(string HostDes, string RememberKey)
        {
            lock (_lockObject)
            {
                try
                {
                    string filePath = Path.Combine(IniFile.DataFolder, HostDescriptionsRMFile);
                    XmlDocument doc = new XmlDocument();
                    GetHostRow(doc, filePath, HostDes, true).SetAttribute("RememberKey", RememberKey);
                    doc.Save(filePath);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ AddToHostDescriptionRMXML : " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the host's saved personal key, login and remember-me value; false when none is saved.
        /// </summary>
        public static bool ReadHostCredentials(string HostDes, ref string personalKey, ref string winUser, ref string winPass, ref string rememberKey)
        {
            lock (_lockObject)
            {
                try
                {
                    XmlElement row = GetHostRow(new XmlDocument(), Path.Combine(IniFile.DataFolder, HostDescriptionsFile), HostDes, false);
                    XmlElement rmRow = GetHostRow(new XmlDocument(), Path.Combine(IniFile.DataFolder, HostDescriptionsRMFile), HostDes, false);
                    rememberKey = rmRow?.GetAttribute("RememberKey") ?? string.Empty;
                    if (row == null)
                        return false;
                    string key = AesHostKeyDecrypt(row.GetAttribute("Hostkey"));
                    // a key with special characters was stored as Base64 of its text: the text that encodes to it
                    bool isPKEmpty = false;
                    string decoded = ObriTo.Utilities.ConvertFromBase64(key, "0");
                    personalKey = Utilities.ConvertToBase64ForPK(decoded, ref isPKEmpty) == key ? decoded : key;
                    winUser = AesHostKeyDecrypt(row.GetAttribute("Hostwinuser"));
                    winPass = AesHostKeyDecrypt(row.GetAttribute("Hostwinpass"));
                    return !string.IsNullOrEmpty(personalKey) || !string.IsNullOrEmpty(winUser);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ ReadHostCredentials : " + ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Removes the host's rows from both files; PKAWL is kept for the callers' signature.
        /// </summary>
        public static void DeleteHostDesc(string HostDes, string PKAWL)
        {
            lock (_lockObject)
            {
                foreach (string file in new[] { HostDescriptionsFile, HostDescriptionsRMFile })
                {
                    try
                    {
                        string filePath = Path.Combine(IniFile.DataFolder, file);
                        XmlDocument doc = new XmlDocument();
                        XmlElement row = GetHostRow(doc, filePath, HostDes, false);
                        if (row != null)
                        {
                            row.ParentNode.RemoveChild(row);
                            doc.Save(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ DeleteHostDesc : " + ex.ToString());
                    }
                }
            }
        }

        // The key and IV are the ones the other viewers use for this file.
        private static readonly byte[] keyValue = Encoding.ASCII.GetBytes("YOUR-32-BYTE-AES-KEY-PLACEHOLDER");
        private static readonly byte[] ivValue = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");

        private static string AesHostKeyEncrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;
            using (Aes aes = Aes.Create())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(aes.CreateEncryptor(keyValue, ivValue).TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        private static string AesHostKeyDecrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;
            using (Aes aes = Aes.Create())
            {
                byte[] cipher = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(aes.CreateDecryptor(keyValue, ivValue).TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
