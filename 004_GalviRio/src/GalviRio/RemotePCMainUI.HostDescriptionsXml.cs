/*
 * Stores per-user host entries in two XML files in the application configuration folder:
 * HostDescriptions.xml holds a host key and OS credentials per host, and HostDescRM.xml holds a
 * RememberKey per host. Each file has a root element named by GetHostDescriptionXMLRootNode, a
 * child per logged-in user named by GetconvertedUsernameForXML, and HostDesc elements under that.
 * The two writers take a list of '|'-separated lines, pick the one whose first field matches the
 * host, remove that host's old HostDesc elements and append a new one built from the line's
 * fields. AddToHostDescriptionXML and DeleteRMHostDesc build such lines from the current file and
 * pass them to the writers. ReadHostDescriptionsXML decodes entries into a dictionary and rewrites
 * entries lacking IsEnabled="1" through AddToHostDescriptionXML. The writers take no lock
 * themselves; the other methods hold _lockXMLObject or _lockRMXMLObject around their file work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace GalviRio
{
	public partial class RemotePCMainUI : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Replaces a host's RememberKey entry under the current user's element in HostDescRM.xml.
		/// In "modifyUser" mode it uses the first hDList line whose first '|' field equals the
		/// trimmed hostDesc ignoring case; field 0 becomes Hostname and field 1 RememberKey.
		/// "deleteUser" removes the whole user element instead. With deleteentty true the old
		/// entries are removed and nothing is added, which is how DeleteRMHostDesc erases a host.
		/// DeleteRMHostDesc calls it while holding _lockRMXMLObject, and every exception is logged
		/// and swallowed.
		/// </summary>
		private void WriteHostDescriptionsRMXML(List<string> hDList, string modifyValue, string hostDesc, bool deleteentty = false)
		{
			try
			{
				string[] temp;
				string applicationConfigurationFilesPath = this.GetApplicationConfigurationFilesPath();
				string xmlFilePath = applicationConfigurationFilesPath + "\\HostDescRM.xml";
				string convertedUsernameForXML = this.GetconvertedUsernameForXML();
				string hostDescriptionXMLRootNode = this.GetHostDescriptionXMLRootNode();
				// temp stays null unless modifyValue is "modifyUser" and hDList has lines; the
				// deleteUser path returns before temp is read.
				temp = null;
				if (modifyValue == "modifyUser")
				{
					// After the loop temp holds the matching line's fields, or the last line's
					// fields if none matched, and the check below tells these apart. Example:
					// hostDesc " PC1 " matches line "pc1|k" because hostDesc is trimmed and both
					// sides are lowercased.
					foreach (string hostDescLine in hDList)
					{
						temp = hostDescLine.Split(new char[]
						{
							'|'
						});
						if (!string.IsNullOrEmpty(hostDesc) && temp[0].ToLower() == hostDesc.Trim().ToLower())
						{
							break;
						}
					}
					// Leaves the file untouched when no line matched or hostDesc is empty; an
					// empty hDList leaves temp null and falls through.
					if (temp != null && (string.IsNullOrEmpty(hostDesc) || temp[0].ToLower() != hostDesc.Trim().ToLower()))
					{
						return;
					}
				}
				XmlDocument xmlDocument = new XmlDocument();
				try
				{
					// A missing file is created with the root and an empty user element and saved
					// at once, because the rest of the method reloads the file from disk with
					// XDocument.
					if (File.Exists(xmlFilePath))
					{
						xmlDocument.Load(xmlFilePath);
					}
					else
					{
						XmlElement newRootElement = xmlDocument.CreateElement(string.Empty, hostDescriptionXMLRootNode, string.Empty);
						xmlDocument.AppendChild(newRootElement);
						XmlElement newUserElement = xmlDocument.CreateElement(string.Empty, convertedUsernameForXML, string.Empty);
						newRootElement.AppendChild(newUserElement);
						xmlDocument.Save(xmlFilePath);
					}
				}
				catch (Exception ex4)
				{
					// A load failure is only logged; xmlDocument then has no DocumentElement, so
					// the next block throws and logs too.
					Log.WriteLogFile("Exception @ writehostdesc: " + ex4.ToString());
				}
				try
				{
					XmlNode documentElement = xmlDocument.DocumentElement;
					if (xmlDocument.SelectNodes(documentElement.Name.ToString()) != null)
					{
						// The edits run on a fresh XDocument read from disk; the XmlDocument above
						// only creates or probes the file.
						XDocument xDocument = XDocument.Load(xmlFilePath);
						XElement userElement = (from e in xDocument.Descendants(hostDescriptionXMLRootNode).Descendants(convertedUsernameForXML)
						select e).FirstOrDefault<XElement>();
						if (userElement != null)
						{
							// deleteUser drops every host of this user in one step and returns
							// before temp is used.
							if (modifyValue == "deleteUser")
							{
								userElement.Remove();
								xDocument.Save(xmlFilePath);
								return;
							}
							// Removes every HostDesc of this user whose Hostname equals temp[0]
							// exactly, saving after each removal; ToList collects the matches
							// first so removing them does not disturb the query. The replacement
							// is appended after the remaining siblings, so an updated host moves
							// to the end.
							foreach (XElement hostDescElement in (from e in xDocument.Descendants(hostDescriptionXMLRootNode).Descendants(convertedUsernameForXML).Descendants("HostDesc")
							where (string)e.Attribute("Hostname") == temp[0]
							select e).ToList<XElement>())
							{
								if (hostDescElement != null)
								{
									hostDescElement.Remove();
									xDocument.Save(xmlFilePath);
								}
							}
						}
						if (userElement != null)
						{
							try
							{
								// deleteentty true stops after the removal above.
								if (!deleteentty)
								{
									(from e in xDocument.Descendants(hostDescriptionXMLRootNode).Descendants(convertedUsernameForXML)
									select e).FirstOrDefault<XElement>().Add(new XElement("HostDesc", new object[]
									{
										new XAttribute("Hostname", temp[0]),
										new XAttribute("RememberKey", temp[1])
									}));
									xDocument.Save(xmlFilePath);
								}
								// Returning here means the branch below, which creates a user
								// element, runs only when this user had none.
								return;
							}
							catch (Exception ex)
							{
								Log.WriteLogFile("Inner exception @ WriteRMHost if:" + ex.ToString());
								return;
							}
						}
						try
						{
							// No user element existed: a new one holding a single HostDesc is
							// appended to the first root element. The line needs at least two
							// fields; with one, temp[1] throws and the exception is logged below.
							xDocument.Descendants(hostDescriptionXMLRootNode).FirstOrDefault<XElement>().Add(new XElement(convertedUsernameForXML, new XElement("HostDesc", new object[]
							{
								new XAttribute("Hostname", temp[0]),
								new XAttribute("RememberKey", temp[1])
							})));
							xDocument.Save(xmlFilePath);
						}
						catch (Exception ex2)
						{
							Log.WriteLogFile("Inner exception @ WriteRMHost else:" + ex2.ToString());
						}
					}
				}
				catch (Exception ex5)
				{
					Log.WriteLogFile("E @ WriteHostDescriptionsRMXML inner : " + ex5.ToString());
				}
			}
			catch (Exception ex3)
			{
				Log.WriteLogFile("E @ WriteHostDescriptionsRMXML : " + ex3.ToString());
			}
		}

		/// <summary>
		/// Looks up the RememberKey stored for hostDesc under the current user in HostDescRM.xml
		/// while holding _lockRMXMLObject. rememberHostKey keeps whatever value the caller passed
		/// when the file, user or host is missing. The Hostname match is exact and case-sensitive;
		/// when several elements match, the last one's key wins.
		/// </summary>
		private void ReadHostDescriptionRMXML(string hostDesc, ref string rememberHostKey)
		{
            lock (RemotePCMainUI._lockRMXMLObject)
			{
				try
				{
					string applicationConfigurationFilesPath = this.GetApplicationConfigurationFilesPath();
					string text = applicationConfigurationFilesPath + "\\HostDescRM.xml";
					string hostDescriptionXMLRootNode = this.GetHostDescriptionXMLRootNode();
					if (File.Exists(text))
					{
						XmlDocument xmlDocument = new XmlDocument();
						xmlDocument.Load(text);
						// The XPath selects the document element only if it has the expected root
						// name; otherwise xmlNodeList[0] is null and the next lookup throws, which
						// is logged.
						XmlNodeList xmlNodeList = xmlDocument.SelectNodes("/" + hostDescriptionXMLRootNode);
						XmlNode rootNode = xmlNodeList[0];
						string convertedUsernameForXML = this.GetconvertedUsernameForXML();
						XmlNode userNode = rootNode.SelectSingleNode(convertedUsernameForXML);
						if (userNode != null && userNode.HasChildNodes)
						{
							foreach (XmlNode hostNode in userNode.ChildNodes)
							{
								// Nodes with fewer than two attributes are skipped.
								if (hostNode.Attributes.Count >= 2 && hostDesc == hostNode.Attributes.GetNamedItem("Hostname").Value)
								{
									rememberHostKey = hostNode.Attributes.GetNamedItem("RememberKey").Value;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.WriteLogFile("E @ ReadHostDescriptionRMXML : " + ex.ToString());
				}
			}
        }
        /// <summary>
        /// Removes the current user's HostDescRM.xml entry for HostDes, holding _lockRMXMLObject
        /// across both the read and the write call. It rebuilds "Hostname|RememberKey" lines, with
        /// an empty key for the matched host, and passes them with deleteentty true, so
        /// WriteHostDescriptionsRMXML deletes that host's elements and appends nothing. If HostDes
        /// is not found no line matches and the writer leaves the file unchanged; the other hosts'
        /// lines only serve as candidates for the match.
        /// </summary>
        private void DeleteRMHostDesc(string HostDes, string PKAWL)
		{
            lock (RemotePCMainUI._lockRMXMLObject)
			{
				List<string> list = new List<string>();
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					string hostDescriptionXMLRootNode = this.GetHostDescriptionXMLRootNode();
					if (File.Exists(this.GetApplicationConfigurationFilesPath() + "HostDescRM.xml"))
					{
						xmlDocument.Load(this.GetApplicationConfigurationFilesPath() + "HostDescRM.xml");
						XmlNodeList xmlNodeList = xmlDocument.SelectNodes("/" + hostDescriptionXMLRootNode);
						XmlNode rootNode = xmlNodeList[0];
						string convertedUsernameForXML = this.GetconvertedUsernameForXML();
						XmlNode userNode = rootNode.SelectSingleNode(convertedUsernameForXML);
						if (userNode != null && userNode.HasChildNodes)
						{
							foreach (XmlNode hostNode in userNode.ChildNodes)
							{
								if (hostNode.Attributes.Count >= 2)
								{
									string hostEntry = string.Empty;
									// Trimmed, case-insensitive match; the matched host is always
									// listed, even with an empty key, so the writer can find it.
									if (HostDes.Trim().ToLower() == hostNode.Attributes.GetNamedItem("Hostname").Value.Trim().ToLower())
									{
										hostEntry = hostNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + string.Empty;
									}
									else if (!string.IsNullOrEmpty(hostNode.Attributes.GetNamedItem("RememberKey").Value.Trim()))
									{
										// Other hosts are listed only when their RememberKey is
										// non-empty.
										hostEntry = hostNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + hostNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
									}
									if (!string.IsNullOrEmpty(hostEntry))
									{
										list.Add(hostEntry);
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.WriteLogFile("E @ DeleteHostDesc : " + ex.ToString());
				}
				try
				{
					// An empty list means nothing matched and no other host had a key, so the
					// writer is not called.
					if (list != null && list.Count > 0)
					{
						this.WriteHostDescriptionsRMXML(list, "modifyUser", HostDes, true);
					}
				}
				catch (Exception ex2)
				{
					Log.WriteLogFile("E @ DeleteHostDesc 1 : " + ex2.ToString());
				}
			}
        }

        
		/// <summary>
		/// Turns the logged-in user name into a legal XML element name: UTF-8 bytes, then Base64,
		/// then XmlConvert.EncodeName escapes characters such as '=' that names may not contain.
		/// Example: "ab" gives bytes 61 62, Base64 "YWI=", element name "YWI_x003D_". Every method
		/// here finds the user's subtree by this value, so it must stay stable for the same user.
		/// </summary>
		private string GetconvertedUsernameForXML()
		{
			string loggedInUserName = this.GetLoggedInUserName();
			return XmlConvert.EncodeName(Convert.ToBase64String(Encoding.UTF8.GetBytes(loggedInUserName)));
		}

		/// <summary>
		/// Builds the '|'-separated line that WriteHostDescriptionsXML turns into a HostDesc
		/// element for hostDes, merging the new values with what is stored. The field count picks
		/// the element shape: 2 for host and key, 3 for host with OS user and password, 4 for all
		/// of them. A non-empty personalKey goes through ConvertToBase64ForPK and then
		/// AesHostKeyEncrypt; winUserName and winPassword are encrypted and used only when both are
		/// non-empty. Holds _lockXMLObject for the whole read and write.
		/// </summary>
		private void AddToHostDescriptionXML(string hostDes, string personalKey, string winUserName, string winPassword)
		{
            lock (RemotePCMainUI._lockXMLObject)
			{
				string text = hostDes;
				List<string> list = new List<string>();
				bool flag = false;
				string hostDescriptionXMLRootNode = this.GetHostDescriptionXMLRootNode();
				// The loop repeats only after a file that failed to load has been deleted; the
				// next pass finds no file and goes straight to adding hostDes as a new host.
				while (true)
				{
					try
					{
						XmlDocument xmlDocument = new XmlDocument();
						if (File.Exists(this.GetApplicationConfigurationFilesPath() + "HostDescriptions.xml"))
						{
							XmlNodeList xmlNodeList = null;
							try
							{
								xmlDocument.Load(this.GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
								xmlNodeList = xmlDocument.SelectNodes("/" + hostDescriptionXMLRootNode);
							}
							catch (Exception ex)
							{
								Log.WriteLogFile("E @ AddHostDescriptionsXML @ C : " + ex.ToString());
								try
								{
									// Deleting an unreadable file discards every stored host so
									// this one can be written fresh; if the delete fails the
									// method gives up.
									File.Delete(this.GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
									continue;
								}
								catch (Exception ex2)
								{
									Log.WriteLogFile("E @ AddHostDescriptionsXML File Delete : " + ex2.ToString());
									return;
								}
							}
							if (xmlNodeList == null)
							{
								Log.WriteLogFile("AddHostDescriptionsXML File is Empty");
								return;
							}
							XmlNode rootNode = xmlNodeList[0];
							string convertedUsernameForXML = this.GetconvertedUsernameForXML();
							XmlNode userNode = rootNode.SelectSingleNode(convertedUsernameForXML);
							if (userNode != null && userNode.HasChildNodes)
							{
								// Lines are built for every existing host, but
								// WriteHostDescriptionsXML uses only the first line matching
								// hostDes and writes nothing for the others.
								foreach (XmlNode hostNode in userNode.ChildNodes)
								{
									if (hostNode.Attributes.Count >= 2)
									{
										string hostEntry = string.Empty;
										// Trimmed, case-insensitive match on the stored Hostname;
										// the rebuilt line uses hostDes trimmed, not the stored
										// spelling.
										if (hostDes.Trim().ToLower() == hostNode.Attributes.GetNamedItem("Hostname").Value.Trim().ToLower())
										{
											// New key given: the credentials are the new encrypted
											// ones when both are supplied, otherwise the stored
											// Hostwinuser and Hostwinpass values are copied
											// unchanged; with neither the line stays at two
											// fields.
											if (!string.IsNullOrEmpty(personalKey))
											{
												bool isPKUnicode = false;
												string encryptedKey = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(personalKey, ref isPKUnicode));
												hostEntry = hostDes.Trim() + "|" + encryptedKey;
												if (!string.IsNullOrEmpty(winUserName) && !string.IsNullOrEmpty(winPassword))
												{
													string encryptedWinUser = CommonMethods.AesHostKeyEncrypt(winUserName);
													string encryptedWinPass = CommonMethods.AesHostKeyEncrypt(winPassword);
													hostEntry = hostEntry + "|" + encryptedWinUser + "|" + encryptedWinPass;
												}
												else
												{
													XmlNode winUserAttribute = hostNode.Attributes.GetNamedItem("Hostwinuser");
													XmlNode winPassAttribute = hostNode.Attributes.GetNamedItem("Hostwinpass");
													if (winUserAttribute != null && winPassAttribute != null)
													{
														string storedWinUser = winUserAttribute.Value;
														string storedWinPass = winPassAttribute.Value;
														if (!string.IsNullOrEmpty(storedWinUser) && !string.IsNullOrEmpty(storedWinPass))
														{
															storedWinUser = storedWinUser.Trim();
															storedWinPass = storedWinPass.Trim();
															hostEntry = hostEntry + "|" + storedWinUser + "|" + storedWinPass;
														}
													}
												}
											}
											else if (!string.IsNullOrEmpty(winUserName) && !string.IsNullOrEmpty(winPassword))
											{
												// Only credentials given: the stored Hostkey text is
												// kept unchanged (empty if absent), giving a 4-field
												// line so the element keeps its key.
												string storedKey = string.Empty;
												string encryptedWinUser = CommonMethods.AesHostKeyEncrypt(winUserName);
												string encryptedWinPass = CommonMethods.AesHostKeyEncrypt(winPassword);
												XmlNode hostKeyAttribute = hostNode.Attributes.GetNamedItem("Hostkey");
												if (hostKeyAttribute != null)
												{
													storedKey = hostKeyAttribute.Value;
												}
												hostEntry = hostDes.Trim() + "|" + storedKey + "|" + encryptedWinUser + "|" + encryptedWinPass;
											}
											else
											{
												// Neither key nor credentials: "host|" has two
												// fields, so the host is rewritten with an empty
												// Hostkey and without its stored credentials.
												string emptyKey = string.Empty;
												hostEntry = hostDes.Trim() + "|" + emptyKey;
											}
											// flag keeps the new-host branch below from adding a
											// second line for hostDes.
											flag = true;
										}
										else if (hostNode.Attributes.Count == 3 && hostNode.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(hostNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
										{
											// Three attributes with a non-empty Hostkey is the
											// shape written for a 2-field line (Hostname, Hostkey,
											// IsEnabled), so it is rebuilt as "host|key".
											string storedKey = string.Empty;
											XmlNode hostKeyAttribute = hostNode.Attributes.GetNamedItem("Hostkey");
											if (hostKeyAttribute != null)
											{
												storedKey = hostKeyAttribute.Value;
												if (!string.IsNullOrEmpty(storedKey))
												{
													storedKey = storedKey.Trim();
												}
											}
											if (!string.IsNullOrEmpty(storedKey))
											{
												hostEntry = hostNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + storedKey;
											}
										}
										else if (hostNode.Attributes.Count == 4)
										{
											// Four attributes is the shape written for a 3-field
											// line (Hostname, Hostwinuser, Hostwinpass,
											// IsEnabled); it is rebuilt as "host|user|pass" only
											// when both values are non-empty.
											if (!string.IsNullOrEmpty(hostNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
											{
												string storedWinUser = string.Empty;
												string storedWinPass = string.Empty;
												XmlNode winUserAttribute = hostNode.Attributes.GetNamedItem("Hostwinuser");
												XmlNode winPassAttribute = hostNode.Attributes.GetNamedItem("Hostwinpass");
												if (winUserAttribute != null && winPassAttribute != null)
												{
													storedWinUser = winUserAttribute.Value;
													storedWinPass = winPassAttribute.Value;
													if (!string.IsNullOrEmpty(storedWinUser) && !string.IsNullOrEmpty(storedWinPass))
													{
														storedWinUser = storedWinUser.Trim();
														storedWinPass = storedWinPass.Trim();
													}
												}
												if (!string.IsNullOrEmpty(storedWinUser) && !string.IsNullOrEmpty(storedWinPass))
												{
													hostEntry = hostNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + storedWinUser + "|" + storedWinPass;
												}
											}
										}
										else if (hostNode.Attributes.Count > 4 && (!string.IsNullOrEmpty(hostNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
										{
											// More than four attributes is the full shape; it is
											// rebuilt with all four fields, the key possibly
											// empty.
											string storedKey = string.Empty;
											string storedWinUser = string.Empty;
											string storedWinPass = string.Empty;
											XmlNode hostKeyAttribute = hostNode.Attributes.GetNamedItem("Hostkey");
											if (hostKeyAttribute != null)
											{
												storedKey = hostKeyAttribute.Value;
												if (!string.IsNullOrEmpty(storedKey))
												{
													storedKey = storedKey.Trim();
												}
											}
											XmlNode winUserAttribute = hostNode.Attributes.GetNamedItem("Hostwinuser");
											XmlNode winPassAttribute = hostNode.Attributes.GetNamedItem("Hostwinpass");
											if (winUserAttribute != null && winPassAttribute != null)
											{
												storedWinUser = winUserAttribute.Value;
												storedWinPass = winPassAttribute.Value;
												if (!string.IsNullOrEmpty(storedWinUser) && !string.IsNullOrEmpty(storedWinPass))
												{
													storedWinUser = storedWinUser.Trim();
													storedWinPass = storedWinPass.Trim();
												}
											}
											hostEntry = string.Concat(new string[]
											{
												hostNode.Attributes.GetNamedItem("Hostname").Value.Trim(),
												"|",
												storedKey,
												"|",
												hostNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim(),
												"|",
												hostNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()
											});
										}
										if (!string.IsNullOrEmpty(hostEntry))
										{
											list.Add(hostEntry);
										}
									}
								}
							}
						}
						// A new host is appended last; WriteHostDescriptionsXML matches it by the
						// trimmed hostDes.
						if (!flag)
						{
							// New host: a personalKey gives 2 or 4 fields as above, and
							// credentials alone give "host||user|pass" with an empty Hostkey.
							if (!string.IsNullOrEmpty(personalKey))
							{
								string newHostEntry = string.Empty;
								bool isPKUnicode = false;
								string encryptedKey = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(personalKey, ref isPKUnicode));
								newHostEntry = hostDes.Trim() + "|" + encryptedKey;
								if (!string.IsNullOrEmpty(winUserName) && !string.IsNullOrEmpty(winPassword))
								{
									string encryptedWinUser = CommonMethods.AesHostKeyEncrypt(winUserName);
									string encryptedWinPass = CommonMethods.AesHostKeyEncrypt(winPassword);
									newHostEntry = newHostEntry + "|" + encryptedWinUser + "|" + encryptedWinPass;
								}
								list.Add(newHostEntry);
							}
							else if (!string.IsNullOrEmpty(winUserName) && !string.IsNullOrEmpty(winPassword))
							{
								string encryptedWinUser = CommonMethods.AesHostKeyEncrypt(winUserName);
								string encryptedWinPass = CommonMethods.AesHostKeyEncrypt(winPassword);
								list.Add(hostDes.Trim() + "||" + encryptedWinUser + "|" + encryptedWinPass);
							}
							else
							{
								// Nothing given: "pc1||" splits into three fields, "pc1", "" and
								// "", so the writer stores empty Hostwinuser and Hostwinpass.
								string emptyWinUser = string.Empty;
								string emptyWinPass = string.Empty;
								list.Add(hostDes.Trim() + "|" + emptyWinUser + "|" + emptyWinPass);
							}
						}
						// text holds hostDes untrimmed; the writer trims it when matching.
						this.WriteHostDescriptionsXML(list, "modifyUser", text, false);
						return;
					}
					catch (Exception ex3)
					{
						Log.WriteLogFile("E @ AddToHostDescriptionXML : " + ex3.ToString());
						return;
					}
				}
			}
        }

		/// <summary>
		/// HostDescriptions.xml counterpart of WriteHostDescriptionsRMXML with the same matching,
		/// file creation, removal and deleteUser rules. The number of '|' fields in the chosen line
		/// sets the attributes of the new HostDesc element, which always gets IsEnabled="1".
		/// AddToHostDescriptionXML calls it while holding _lockXMLObject, and exceptions are logged
		/// and swallowed.
		/// </summary>
		private void WriteHostDescriptionsXML(List<string> hDList, string modifyValue, string hostDesc, bool deleteentty = false)
		{
			try
			{
				string[] temp;
				string applicationConfigurationFilesPath = this.GetApplicationConfigurationFilesPath();
				string xmlFilePath = applicationConfigurationFilesPath + "HostDescriptions.xml";
				string convertedUsernameForXML = this.GetconvertedUsernameForXML();
				string hostDescriptionXMLRootNode = this.GetHostDescriptionXMLRootNode();
				temp = null;
				// num stays 0 when temp is null, so no element is added in that case.
				int num = 0;
				if (modifyValue == "modifyUser")
				{
					foreach (string hostDescLine in hDList)
					{
						temp = hostDescLine.Split(new char[]
						{
							'|'
						});
						if (!string.IsNullOrEmpty(hostDesc) && temp[0].ToLower() == hostDesc.Trim().ToLower())
						{
							break;
						}
					}
					// Without a matching line nothing is written, so no other host's entry is touched.
					if (temp != null && (string.IsNullOrEmpty(hostDesc) || temp[0].ToLower() != hostDesc.Trim().ToLower()))
					{
						return;
					}
				}
				if (temp != null)
				{
					// The field count picks the case below: "pc1|K" gives 2, "pc1||" gives 3,
					// "pc1|K|U|P" gives 4. Any other count removes the host's old elements and
					// adds nothing.
					num = temp.Length;
				}
				XmlDocument xmlDocument = new XmlDocument();
				try
				{
					if (File.Exists(xmlFilePath))
					{
						xmlDocument.Load(xmlFilePath);
					}
					else
					{
						XmlElement newRootElement = xmlDocument.CreateElement(string.Empty, hostDescriptionXMLRootNode, string.Empty);
						xmlDocument.AppendChild(newRootElement);
						XmlElement newUserElement = xmlDocument.CreateElement(string.Empty, convertedUsernameForXML, string.Empty);
						newRootElement.AppendChild(newUserElement);
						xmlDocument.Save(xmlFilePath);
					}
				}
				catch (Exception ex4)
				{
					Log.WriteLogFile("Exception @ writehostdesc: " + ex4.ToString());
				}
				try
				{
					XmlNode documentElement = xmlDocument.DocumentElement;
					if (xmlDocument.SelectNodes(documentElement.Name.ToString()) != null)
					{
						XDocument xDocument = XDocument.Load(xmlFilePath);
						XElement userElement = (from e in xDocument.Descendants(hostDescriptionXMLRootNode).Descendants(convertedUsernameForXML)
						select e).FirstOrDefault<XElement>();
						if (userElement != null)
						{
							if (modifyValue == "deleteUser")
							{
								userElement.Remove();
								xDocument.Save(xmlFilePath);
								return;
							}
							// Removal compares Hostname with temp[0] exactly and saves after each
							// element removed.
							foreach (XElement hostDescElement in (from e in xDocument.Descendants(hostDescriptionXMLRootNode).Descendants(convertedUsernameForXML).Descendants("HostDesc")
							where (string)e.Attribute("Hostname") == temp[0]
							select e).ToList<XElement>())
							{
								if (hostDescElement != null)
								{
									hostDescElement.Remove();
									xDocument.Save(xmlFilePath);
								}
							}
						}
						if (userElement != null)
						{
							try
							{
								if (!deleteentty)
								{
									// Fields map to attributes: 2 gives Hostname and Hostkey, 3
									// gives Hostname, Hostwinuser and Hostwinpass, 4 gives all
									// four. IsEnabled="1" sends the entry down the decrypting path
									// of ReadHostDescriptionsXML.
									switch (num)
									{
									case 2:
										(from e in xDocument.Descendants(hostDescriptionXMLRootNode).Descendants(convertedUsernameForXML)
										select e).FirstOrDefault<XElement>().Add(new XElement("HostDesc", new object[]
										{
											new XAttribute("Hostname", temp[0]),
											new XAttribute("Hostkey", temp[1]),
											new XAttribute("IsEnabled", "1")
										}));
										xDocument.Save(xmlFilePath);
										break;
									case 3:
										(from e in xDocument.Descendants(hostDescriptionXMLRootNode).Descendants(convertedUsernameForXML)
										select e).FirstOrDefault<XElement>().Add(new XElement("HostDesc", new object[]
										{
											new XAttribute("Hostname", temp[0]),
											new XAttribute("Hostwinuser", temp[1]),
											new XAttribute("Hostwinpass", temp[2]),
											new XAttribute("IsEnabled", "1")
										}));
										xDocument.Save(xmlFilePath);
										break;
									case 4:
										(from e in xDocument.Descendants(hostDescriptionXMLRootNode).Descendants(convertedUsernameForXML)
										select e).FirstOrDefault<XElement>().Add(new XElement("HostDesc", new object[]
										{
											new XAttribute("Hostname", temp[0]),
											new XAttribute("Hostkey", temp[1]),
											new XAttribute("Hostwinuser", temp[2]),
											new XAttribute("Hostwinpass", temp[3]),
											new XAttribute("IsEnabled", "1")
										}));
										xDocument.Save(xmlFilePath);
										break;
									}
								}
								// Returning here leaves the branch below for users who had no
								// element yet.
								return;
							}
							catch (Exception ex)
							{
								Log.WriteLogFile("Inner exception @ WriteHost if:" + ex.ToString());
								return;
							}
						}
						try
						{
							// Same shapes as above, wrapped in a new user element appended to the
							// first root element.
							switch (num)
							{
							case 2:
								xDocument.Descendants(hostDescriptionXMLRootNode).FirstOrDefault<XElement>().Add(new XElement(convertedUsernameForXML, new XElement("HostDesc", new object[]
								{
									new XAttribute("Hostname", temp[0]),
									new XAttribute("Hostkey", temp[1]),
									new XAttribute("IsEnabled", "1")
								})));
								xDocument.Save(xmlFilePath);
								break;
							case 3:
								xDocument.Descendants(hostDescriptionXMLRootNode).FirstOrDefault<XElement>().Add(new XElement(convertedUsernameForXML, new XElement("HostDesc", new object[]
								{
									new XAttribute("Hostname", temp[0]),
									new XAttribute("Hostwinuser", temp[1]),
									new XAttribute("Hostwinpass", temp[2]),
									new XAttribute("IsEnabled", "1")
								})));
								xDocument.Save(xmlFilePath);
								break;
							case 4:
								xDocument.Descendants(hostDescriptionXMLRootNode).FirstOrDefault<XElement>().Add(new XElement(convertedUsernameForXML, new XElement("HostDesc", new object[]
								{
									new XAttribute("Hostname", temp[0]),
									new XAttribute("Hostkey", temp[1]),
									new XAttribute("Hostwinuser", temp[2]),
									new XAttribute("Hostwinpass", temp[3]),
									new XAttribute("IsEnabled", "1")
								})));
								xDocument.Save(xmlFilePath);
								break;
							}
						}
						catch (Exception ex2)
						{
							Log.WriteLogFile("Inner exception @ WriteHost else:" + ex2.ToString());
						}
					}
				}
				catch (Exception ex5)
				{
					Log.WriteLogFile("E @ WriteHostDescriptionsXML inner : " + ex5.ToString());
				}
			}
			catch (Exception ex3)
			{
				Log.WriteLogFile("E @ WriteHostDescriptionsXML : " + ex3.ToString());
			}
		}

		/// <summary>
		/// Loads the current user's hosts from HostDescriptions.xml into HostDic: the key under the
		/// host name, and the OS user and password under the host name plus "OSUser" and "OSPass".
		/// HostDic is a new, possibly empty, dictionary even when reading fails. Entries without
		/// IsEnabled="1" are read as plain Base64 and then rewritten through
		/// AddToHostDescriptionXML, so the next read takes the IsEnabled="1" path.
		/// </summary>
		private void ReadHostDescriptionsXML(out Dictionary<string, string> HostDic)
		{
			HostDic = new Dictionary<string, string>();
			try
			{
                // AddToHostDescriptionXML takes this same lock on the same thread; a C# lock is
                // reentrant, so the nested call does not deadlock.
                lock (RemotePCMainUI._lockXMLObject)
				{
					string convertedUsernameForXML = this.GetconvertedUsernameForXML();
					string hostDescriptionXMLRootNode = this.GetHostDescriptionXMLRootNode();
					XmlDocument xmlDocument = new XmlDocument();
					if (File.Exists(this.GetApplicationConfigurationFilesPath() + "HostDescriptions.xml"))
					{
						XmlNodeList xmlNodeList = null;
						try
						{
							xmlDocument.Load(this.GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
							xmlNodeList = xmlDocument.SelectNodes("/" + hostDescriptionXMLRootNode);
						}
						catch (Exception ex)
						{
							Log.WriteLogFile("E @ ReadHostDescriptions @ C : " + ex.ToString());
							try
							{
								// A file that fails to load is deleted and the empty dictionary is
								// returned.
								File.Delete(this.GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
							}
							catch (Exception ex2)
							{
								Log.WriteLogFile("E @ ReadHostDescriptions File Delete : " + ex2.ToString());
							}
							return;
						}
						if (xmlNodeList == null)
						{
							Log.WriteLogFile("ReadHostDescriptions File is Empty");
						}
						else
						{
							string hostName = string.Empty;
							string hostKey = string.Empty;
							string winUser = string.Empty;
							string winPass = string.Empty;
							string isEnabled = string.Empty;
							XmlNode rootNode = xmlNodeList[0];
							XmlNode userNode = rootNode.SelectSingleNode(convertedUsernameForXML);
							if (userNode != null && userNode.HasChildNodes)
							{
								// The loop walks the document loaded above; rewrites made by
								// AddToHostDescriptionXML change the file, not this in-memory
								// copy.
								foreach (XmlNode hostNode in userNode.ChildNodes)
								{
									// Values are reset for each host so nothing carries over;
									// hostName is always reassigned because only nodes with at
									// least two attributes are used.
									hostKey = string.Empty;
									winUser = string.Empty;
									winPass = string.Empty;
									isEnabled = string.Empty;
									if (hostNode.Attributes.Count >= 2)
									{
										hostName = hostNode.Attributes.GetNamedItem("Hostname").Value.Trim();
										if (hostNode.Attributes.GetNamedItem("IsEnabled") != null)
										{
											isEnabled = hostNode.Attributes.GetNamedItem("IsEnabled").Value.Trim();
										}
										// Missing or "0" IsEnabled: two attributes means Hostname
										// and Hostkey, three means Hostname, Hostwinuser and
										// Hostwinpass.
										if (string.IsNullOrEmpty(isEnabled) || isEnabled == "0")
										{
											if (hostNode.Attributes.Count == 2)
											{
												hostKey = hostNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
												if (!string.IsNullOrEmpty(hostKey))
												{
													// The key goes through ConvertFromBase64 with "0",
													// and the result is decoded again as Base64 into
													// UTF-8 text.
													byte[] hostKeyBytes = Convert.FromBase64String(UnicodeConversionUtility.GetInstance.ConvertFromBase64(hostKey, "0"));
													hostKey = Encoding.UTF8.GetString(hostKeyBytes);
													HostDic.Add(hostName, hostKey);
												}
											}
											else if (hostNode.Attributes.Count == 3)
											{
												string winUserKey = hostName + "OSUser";
												string winPassKey = hostName + "OSPass";
												if (hostNode.Attributes.GetNamedItem("Hostwinuser") != null)
												{
													winUser = hostNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
												}
												// An absent attribute leaves the value empty, and an
												// empty Base64 string decodes to an empty string;
												// invalid Base64 throws and ends the read through
												// the outer catch.
												byte[] winUserBytes = Convert.FromBase64String(winUser);
												winUser = Encoding.UTF8.GetString(winUserBytes);
												HostDic.Add(winUserKey, winUser);
												if (hostNode.Attributes.GetNamedItem("Hostwinpass") != null)
												{
													winPass = hostNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
												}
												byte[] winPassBytes = Convert.FromBase64String(winPass);
												winPass = Encoding.UTF8.GetString(winPassBytes);
												HostDic.Add(winPassKey, winPass);
											}
											// Rewrites the entry with the decoded values, which
											// AddToHostDescriptionXML encrypts and
											// WriteHostDescriptionsXML stores with IsEnabled="1".
											// A 2-attribute entry becomes "host|encKey"; a
											// 3-attribute one becomes "host||encUser|encPass",
											// since no Hostkey is stored.
											this.AddToHostDescriptionXML(hostName, hostKey, winUser, winPass);
										}
										else if (isEnabled == "1")
										{
											// With IsEnabled="1", three attributes is the key-only
											// shape; the key is run through AesHostKeyDecrypt and
											// then ConvertFromBase64 with "0", the opposite order
											// to the steps in AddToHostDescriptionXML.
											if (hostNode.Attributes.Count == 3)
											{
												XmlNode hostKeyAttribute = hostNode.Attributes.GetNamedItem("Hostkey");
												if (hostKeyAttribute != null)
												{
													hostKey = hostKeyAttribute.Value;
													if (!string.IsNullOrEmpty(hostKey))
													{
														hostKey = hostKey.Trim();
														string base64Key = CommonMethods.AesHostKeyDecrypt(hostKey);
														string decodedKey = UnicodeConversionUtility.GetInstance.ConvertFromBase64(base64Key, "0");
														HostDic.Add(hostName, decodedKey);
													}
												}
											}
											else if (hostNode.Attributes.Count >= 4)
											{
												// Four or more attributes: the key is added only
												// when non-empty, and the credentials only when both
												// are non-empty.
												XmlNode hostKeyAttribute = hostNode.Attributes.GetNamedItem("Hostkey");
												if (hostKeyAttribute != null)
												{
													hostKey = hostKeyAttribute.Value;
													if (!string.IsNullOrEmpty(hostKey))
													{
														hostKey = hostKey.Trim();
														string base64Key = CommonMethods.AesHostKeyDecrypt(hostKey);
														string decodedKey = UnicodeConversionUtility.GetInstance.ConvertFromBase64(base64Key, "0");
														HostDic.Add(hostName, decodedKey);
													}
												}
												XmlNode winUserAttribute = hostNode.Attributes.GetNamedItem("Hostwinuser");
												XmlNode winPassAttribute = hostNode.Attributes.GetNamedItem("Hostwinpass");
												if (winUserAttribute != null && winPassAttribute != null)
												{
													winUser = winUserAttribute.Value;
													winPass = winPassAttribute.Value;
													if (!string.IsNullOrEmpty(winUser) && !string.IsNullOrEmpty(winPass))
													{
														winUser = winUser.Trim();
														winPass = winPass.Trim();
														string decryptedWinUser = CommonMethods.AesHostKeyDecrypt(winUser);
														string decryptedWinPass = CommonMethods.AesHostKeyDecrypt(winPass);
														string winUserKey = hostName + "OSUser";
														string winPassKey = hostName + "OSPass";
														// Dictionary.Add throws on a duplicate key, such as
														// two elements with the same Hostname; the outer
														// catch logs it and HostDic keeps only the entries
														// added before.
														HostDic.Add(winUserKey, decryptedWinUser);
														HostDic.Add(winPassKey, decryptedWinPass);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex3)
			{
				Log.WriteLogFile("E @ ReadHostDescriptionsXML : " + ex3.ToString());
			}
		}
	}
}
