/*
 * Manages saved host credentials and the host list views for the main window. The first group of
 * methods reads and rewrites two per-user XML stores under the configuration folder.
 * HostDescriptions.xml holds key or Windows-login attributes per host and is guarded by
 * _lockXMLObject. CmdHostDescriptions.xml holds encrypted command-line credentials under
 * CommandLine/<user>/Host_<id> and is guarded by _lockCMDXMLObject. The rest refreshes host and
 * scheduler data from the broker on background tasks, maps hosts to groups, pushes the results
 * into the bound collections on the UI thread, and picks which tree view or empty-state control to
 * show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using GalviRio.Listing;
namespace GalviRio
{
	public partial class RemotePCMainUI : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Returns true when the current user's host entries hold a saved credential. With HostDes
		/// given, only entries whose Hostname matches it (trimmed, case-insensitive) count; with it
		/// empty, any entry counts. A credential is either exactly three attributes with a
		/// non-blank Hostkey, or more than three with a non-blank Hostwinuser or Hostwinpass. If
		/// the file cannot be loaded or queried, it is deleted and false is returned.
		/// </summary>
		private bool CheckHostDescXML(string HostDes = "")
		{
			bool result = false;
			lock (_lockXMLObject)
			{
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.XmlResolver = null;
					string hostDescriptionXMLRootNode = GetHostDescriptionXMLRootNode();
					if (File.Exists(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml"))
					{
						XmlNodeList xmlNodeList = null;
						try
						{
							xmlDocument.Load(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
							xmlNodeList = xmlDocument.SelectNodes("/" + hostDescriptionXMLRootNode);
						}
						catch (Exception ex)
						{
							Log.WriteLogFile("E @ HostDescriptions @ C : " + ex.ToString());
							try
							{
								File.Delete(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
							}
							catch (Exception ex2)
							{
								Log.WriteLogFile("E @ HostDescriptions File Delete : " + ex2.ToString());
							}
							return false;
						}
						if (xmlNodeList == null)
						{
							Log.WriteLogFile("HostDescriptions File is Empty");
							return false;
						}
						XmlNode rootNode = xmlNodeList[0];
						string convertedUsernameForXML = GetconvertedUsernameForXML();
						XmlNode userNode = rootNode.SelectSingleNode(convertedUsernameForXML);
						// result is only ever set to true inside the loop, so once one matching
						// entry has a credential, later entries cannot clear it.
						if (userNode != null && userNode.HasChildNodes)
						{
							foreach (XmlNode childNode in userNode.ChildNodes)
							{
								// Nodes with fewer than two attributes are skipped, so
								// GetNamedItem("Hostname") is only read on nodes that have at
								// least Hostname plus one more attribute.
								if (childNode.Attributes.Count >= 2)
								{
									if (!string.IsNullOrEmpty(HostDes))
									{
										if (HostDes.Trim().ToLower() == childNode.Attributes.GetNamedItem("Hostname").Value.Trim()
											.ToLower())
										{
											if (childNode.Attributes.Count == 3 && childNode.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
											{
												result = true;
											}
											else if (childNode.Attributes.Count > 3 && (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
											{
												result = true;
											}
										}
									}
									else if (string.IsNullOrEmpty(HostDes))
									{
										if (childNode.Attributes.Count == 3 && childNode.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
										{
											result = true;
										}
										else if (childNode.Attributes.Count > 3 && (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
										{
											result = true;
										}
									}
								}
							}
						}
					}
				}
				catch (Exception ex3)
				{
					Log.WriteLogFile("Exception while cheking for host: " + ex3.ToString());
					return result;
				}
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the current user's host list with one host's credential cleared, then hands the
		/// list to WriteHostDescriptionsXML in "modifyUser" mode. PKAWL picks what to clear: "APC"
		/// clears a Hostkey, "AWL" clears Hostwinuser/Hostwinpass, and empty clears either.
		/// Example: HostDes "PC1" and PKAWL "APC", with nodes PC1 (Hostkey "k") and PC2 (user "u",
		/// pass "p"), gives ["PC1|", "PC2|u|p"].
		/// </summary>
		private void DeleteHostDesc(string HostDes, string PKAWL)
		{
			lock (_lockXMLObject)
			{
				// Each entry is "Hostname|Hostkey" or "Hostname|Hostwinuser|Hostwinpass", and a
				// trailing empty field marks a cleared credential. Entries with no credential are
				// left out of the list.
				List<string> list = new List<string>();
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.XmlResolver = null;
					string hostDescriptionXMLRootNode = GetHostDescriptionXMLRootNode();
					if (File.Exists(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml"))
					{
						xmlDocument.Load(GetApplicationConfigurationFilesPath() + "HostDescriptions.xml");
						XmlNodeList xmlNodeList = xmlDocument.SelectNodes("/" + hostDescriptionXMLRootNode);
						string credentialType = PKAWL;
						bool isEntryCleared = false;
						XmlNode rootNode = xmlNodeList[0];
						string convertedUsernameForXML = GetconvertedUsernameForXML();
						XmlNode userNode = rootNode.SelectSingleNode(convertedUsernameForXML);
						if (userNode != null && userNode.HasChildNodes)
						{
							foreach (XmlNode childNode in userNode.ChildNodes)
							{
								if (childNode.Attributes.Count >= 2)
								{
									isEntryCleared = false;
									string hostEntry = string.Empty;
									if (HostDes.Trim().ToLower() == childNode.Attributes.GetNamedItem("Hostname").Value.Trim()
										.ToLower())
									{
										if (childNode.Attributes.Count == 3 && childNode.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()) && credentialType == "APC")
										{
											isEntryCleared = true;
											hostEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + string.Empty;
										}
										else if (childNode.Attributes.Count > 3 && (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())) && credentialType == "AWL")
										{
											isEntryCleared = true;
											hostEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + string.Empty + "|" + string.Empty;
										}
										else if (string.IsNullOrEmpty(credentialType))
										{
											isEntryCleared = true;
											hostEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + string.Empty;
										}
										// The credential type does not match what this host
										// stores, for example "AWL" on a Hostkey entry, so its
										// current values are copied through unchanged.
										if (!isEntryCleared)
										{
											if (childNode.Attributes.Count == 3 && childNode.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
											{
												hostEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
											}
											else if (childNode.Attributes.Count > 3 && (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
											{
												hostEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
											}
										}
									}
									else if (childNode.Attributes.Count == 3 && childNode.Attributes.GetNamedItem("Hostkey") != null && !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
									{
										hostEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
									}
									else if (childNode.Attributes.Count > 3 && (!string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim())))
									{
										hostEntry = childNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + childNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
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
					// When nothing was collected, for example because the file is missing or an
					// exception happened while reading, nothing is written back.
					if (list != null && list.Count > 0)
					{
						WriteHostDescriptionsXML(list, "modifyUser", HostDes, true);
					}
				}
				catch (Exception ex2)
				{
					Log.WriteLogFile("E @ DeleteHostDesc 1 : " + ex2.ToString());
				}
			}
		}

		/// <summary>
		/// Looks up CommandLine/&lt;user&gt;/Host_&lt;id&gt; in CmdHostDescriptions.xml and
		/// decrypts its Domain, HostWinUser and HostWinPass children with AesHostKeyDecrypt.
		/// adminUser and password are only assigned when their stored value is non-empty, so
		/// callers keep their incoming values otherwise. Returns true whenever the host element
		/// exists, even if every value is empty. There is no try block here, so load or lookup
		/// exceptions reach the caller; the lock is still released.
		/// </summary>
		public bool ReadCmdHostDescFromXml(string hostMachineID, ref string adminUser, ref string password)
		{
			lock (_lockCMDXMLObject)
			{
				bool isFound = false;
				string convertedUsernameForXML = GetconvertedUsernameForXML();
				string applicationConfigurationFilesPath = GetApplicationConfigurationFilesPath();
				string cmdHostDescPath = applicationConfigurationFilesPath + "CmdHostDescriptions.xml";
				if (File.Exists(cmdHostDescPath))
				{
					XElement commandLineElement = XDocument.Load(cmdHostDescPath).Root.Element("CommandLine");
					if (commandLineElement != null)
					{
						XElement userElement = commandLineElement.Element(convertedUsernameForXML);
						if (userElement != null)
						{
							string rawElementName = "Host_" + hostMachineID;
							string elementName = SanitizeXmlElementName(rawElementName);
							XElement hostElement = userElement.Element(elementName);
							if (hostElement != null)
							{
								isFound = true;
								string encryptedDomain = hostElement.Element("Domain").Value;
								string domain = string.Empty;
								if (!string.IsNullOrEmpty(encryptedDomain))
								{
									domain = CommonMethods.AesHostKeyDecrypt(encryptedDomain);
								}
								string encryptedWinUser = hostElement.Element("HostWinUser").Value;
								if (!string.IsNullOrEmpty(encryptedWinUser))
								{
									// With a domain stored, the user name is prefixed with the
									// decrypted domain and the backslash separator literal.
									if (!string.IsNullOrEmpty(domain))
									{
										adminUser = domain + "\\\\" + CommonMethods.AesHostKeyDecrypt(encryptedWinUser);
									}
									else
									{
										adminUser = CommonMethods.AesHostKeyDecrypt(encryptedWinUser);
									}
								}
								string encryptedWinPass = hostElement.Element("HostWinPass").Value;
								if (!string.IsNullOrEmpty(encryptedWinPass))
								{
									password = CommonMethods.AesHostKeyDecrypt(encryptedWinPass);
								}
								_ = hostElement.Element("Remember").Value;
							}
						}
					}
				}
				return isFound;
			}
		}

		/// <summary>
		/// Turns an arbitrary string into a valid XML element name. Letters, digits, '_', '-' and
		/// '.' are kept. Any other character becomes '_' plus its code in at least two uppercase
		/// hex digits. Example: "Host_AB:12" becomes "Host_AB_3A12", since ':' is 0x3A. Because the
		/// same function is used when reading, checking and removing, the same host id always maps
		/// to the same element.
		/// </summary>
		private string SanitizeXmlElementName(string elementName)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < elementName.Length; i++)
			{
				char c = elementName[i];
				if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
				{
					stringBuilder.Append(c);
				}
				else
				{
					stringBuilder.Append('_');
					stringBuilder.Append(((int)c).ToString("X2"));
				}
			}
			// XML names cannot start with a digit, '-' or '.', so such names get a leading '_'.
			// With the "Host_" prefix used by callers in this file, this branch never fires.
			if (Regex.IsMatch(stringBuilder.ToString(), "^[\\d\\-.]"))
			{
				stringBuilder.Insert(0, "_");
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Uses the same CommandLine/&lt;user&gt;/Host_&lt;sanitized id&gt; path as
		/// ReadCmdHostDescFromXml, but only tests whether the element exists.
		/// </summary>
		public bool IsCmdCredentialsExistsInXML(string strHostMacID)
		{
			lock (_lockCMDXMLObject)
			{
				bool result = false;
				string convertedUsernameForXML = GetconvertedUsernameForXML();
				string applicationConfigurationFilesPath = GetApplicationConfigurationFilesPath();
				string cmdHostDescPath = applicationConfigurationFilesPath + "CmdHostDescriptions.xml";
				if (File.Exists(cmdHostDescPath))
				{
					XElement commandLineElement = XDocument.Load(cmdHostDescPath).Root.Element("CommandLine");
					if (commandLineElement != null)
					{
						XElement userElement = commandLineElement.Element(convertedUsernameForXML);
						if (userElement != null)
						{
							string rawElementName = "Host_" + strHostMacID;
							string elementName = SanitizeXmlElementName(rawElementName);
							XElement hostElement = userElement.Element(elementName);
							if (hostElement != null)
							{
								result = true;
							}
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Removes one host's command-line credentials for the current user. The document is saved
		/// even when nothing matched. When the file is missing, a new document holding only the
		/// root element named by GetHostDescriptionXMLRootNode is created and saved.
		/// </summary>
		public void RemoveSavedCmdCredentials(string hostMachineID)
		{
			lock (_lockCMDXMLObject)
			{
				string convertedUsernameForXML = GetconvertedUsernameForXML();
				string cmdHostDescPath = GetApplicationConfigurationFilesPath() + "CmdHostDescriptions.xml";
				string name = GetHostDescriptionXMLRootNode();
				XDocument xDocument;
				if (File.Exists(cmdHostDescPath))
				{
					xDocument = XDocument.Load(cmdHostDescPath);
				}
				else
				{
					xDocument = new XDocument();
					xDocument.Add(new XElement(name));
				}
				XElement commandLineElement = xDocument.Root.Element("CommandLine");
				if (commandLineElement != null)
				{
					XElement userElement = commandLineElement.Element(convertedUsernameForXML);
					if (userElement != null)
					{
						string rawElementName = "Host_" + hostMachineID;
						string elementName = SanitizeXmlElementName(rawElementName);
						XElement hostElement = userElement.Element(elementName);
						if (hostElement != null)
						{
							hostElement.Remove();
						}
					}
				}
				xDocument.Save(cmdHostDescPath);
			}
		}

		/// <summary>
		/// Removes the current user's whole CommandLine subtree, covering every host at once. It
		/// saves unconditionally, just like RemoveSavedCmdCredentials.
		/// </summary>
		public void RemoveUserCredentialsForCmd()
		{
			lock (_lockCMDXMLObject)
			{
				string convertedUsernameForXML = GetconvertedUsernameForXML();
				string text = GetApplicationConfigurationFilesPath() + "CmdHostDescriptions.xml";
				string name = GetHostDescriptionXMLRootNode();
				XDocument xDocument;
				if (File.Exists(text))
				{
					xDocument = XDocument.Load(text);
				}
				else
				{
					xDocument = new XDocument();
					xDocument.Add(new XElement(name));
				}
				XElement commandLineElement = xDocument.Root.Element("CommandLine");
				if (commandLineElement != null)
				{
					XElement userElement = commandLineElement.Element(convertedUsernameForXML);
					if (userElement != null)
					{
						userElement.Remove();
					}
				}
				xDocument.Save(text);
			}
		}

		public List<GroupModel> GroupsList { get; set; }

		/// <summary>
		/// Replacing the collection raises PropertyChanged, so bindings pick up the new instance.
		/// Changes made inside the collection are reported by ObservableCollection itself.
		/// </summary>
		public ObservableCollection<RemoteHostModel> RemoteHostObsColData
		{
			get
			{
				return _remotehostobscoldata;
			}
			set
			{
				_remotehostobscoldata = value;
				OnPropertyChanged("RemoteHostObsColData");
			}
		}

		public ObservableCollection<RemoteHostModel> RemoteHostObsColDataScheduler
		{
			get
			{
				return _remotehostobscoldataScheduler;
			}
			set
			{
				_remotehostobscoldataScheduler = value;
				OnPropertyChanged("RemoteHostObsColDataScheduler");
			}
		}

		/// <summary>
		/// Unlike the collection properties, this setter raises no change notification.
		/// </summary>
		public bool IsSchedulerUIVisible
		{
			get
			{
				return _isSchedulerUI;
			}
			set
			{
				_isSchedulerUI = value;
			}
		}

		/// <summary>
		/// Starts CallGetGroupDetails on a new task and keeps it in GetGroupDetailsTask, so
		/// ExecuteFullRefresh can wait for it. If a previous task is Running, its token source is
		/// cancelled first. The token is passed only to the Task constructor, and the delegate does
		/// not read it.
		/// </summary>
		public void StartGetGroupDetailsTask()
		{
			try
			{
				if (this.GetGroupDetailsTask != null && this.GetGroupDetailsTask.Status == TaskStatus.Running)
				{
					this.GetGroupDetailsCancellationTokenSource.Cancel();
				}
				this.GetGroupDetailsCancellationTokenSource = new CancellationTokenSource();
				this.GetGroupDetailsCancellationToken = this.GetGroupDetailsCancellationTokenSource.Token;
				this.GetGroupDetailsTask = new Task(delegate
				{
					CallGetGroupDetails(isFromInternetFluctuation: false);
				}, this.GetGroupDetailsCancellationToken);
				this.GetGroupDetailsTask.Start();
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E ListUpdate @ StartGetGroupDetailsTask : " + ex.ToString());
			}
		}

		/// <summary>
		/// Same pattern as StartGetGroupDetailsTask, but for the scheduler fetch kept in
		/// GetSchedulerDetailsTask and waited on by PopulateSchedulerDetails.
		/// </summary>
		public void StartGetSchedulerDetailsTask()
		{
			try
			{
				if (this.GetSchedulerDetailsTask != null && this.GetSchedulerDetailsTask.Status == TaskStatus.Running)
				{
					this.GetSchedulerDetailsCancellationTokenSource.Cancel();
				}
				this.GetSchedulerDetailsCancellationTokenSource = new CancellationTokenSource();
				this.GetSchedulerDetailsCancellationToken = this.GetSchedulerDetailsCancellationTokenSource.Token;
				this.GetSchedulerDetailsTask = new Task(delegate
				{
					CallGetSchedulerDetails(isFromInternetFluctuation: false);
				}, this.GetSchedulerDetailsCancellationToken);
				this.GetSchedulerDetailsTask.Start();
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E ListUpdate @ StartGetSchedulerDetailsTask : " + ex.ToString());
			}
		}

		/// <summary>
		/// Runs only for a logged-in user. The flag is passed by ref to GetGroupListFromBroker, and
		/// its value after that call decides whether the tree is rebuilt here. For any-host mode
		/// the tree is never rebuilt.
		/// </summary>
		public void CallGetGroupDetails(bool isFromInternetFluctuation)
		{
			if (GetInstance.IsUserLoggedIn())
			{
				Log.WriteLogFile("CallGetGroupDetails Start");
				WriteCurrentTriggerTime("GroupApiTriggerTime");
				using (GroupsAPICall groupsAPICall = new GroupsAPICall())
				{
					groupsAPICall.GetGroupListFromBroker(ref isFromInternetFluctuation);
				}
				if (IsAnyHost())
				{
					Log.WriteLogFile("Not calling PopulateTreeView as it's regular host : ");
					return;
				}
				if (isFromInternetFluctuation)
				{
					Log.WriteLogFile("CallGetGroupDetails : " + isFromInternetFluctuation);
					PopulateTreeView();
				}
				Log.WriteLogFile("CallGetGroupDetails End");
			}
		}

		public void CallGetSchedulerDetails(bool isFromInternetFluctuation)
		{
			Log.WriteLogFile("CallGetSchedulerDetails Start");
			WriteCurrentTriggerTime("SchedulerApiTriggerTime");
			// The schedule-access state is read before the broker call and passed to
			// ApplySchedulerUserChanges afterwards.
			bool isScheduleUser = IsScheduleAccessForUserEnabled();
			SchedulerGroupsAPICall schedulerGroupsAPICall = new SchedulerGroupsAPICall();
			schedulerGroupsAPICall.GetScheduleAccessGroupListFromBroker(isFromInternetFluctuation);
			if (isFromInternetFluctuation)
			{
				Log.WriteLogFile("CallGetSchedulerDetails : " + isFromInternetFluctuation);
				PopulateSchedulerTreeView();
			}
			ApplySchedulerUserChanges(isScheduleUser);
			Log.WriteLogFile("CallGetSchedulerDetails End");
		}

		/// <summary>
		/// Swaps in the mapped host list on the UI thread. Dispatcher.Invoke blocks the calling
		/// background thread until this is done. Nothing runs if Application.Current is null.
		/// </summary>
		public void RetainScrollViewAndUpdateTreeViewList(ObservableCollection<RemoteHostModel> mappedItems, bool isRAEmptyAndSchNotEmptyList = false)
		{
			try
			{
				Application.Current?.Dispatcher.Invoke(delegate
				{
					RemoteHostObsColData = mappedItems;
					RemoteHostListTreeView.UpdateLayout();
					// The background control is reset first, so UpdateUIView does not stop early
					// on a stale ComputerLoading state.
					MainWindowBackgroundControl = UserControlTypes.NoUserControl;
					// When the remote-access list is empty on a fresh login for a schedule-access
					// user, the view choice is left to the scheduler update, which may switch to
					// the scheduler menu.
					if (!isRAEmptyAndSchNotEmptyList)
					{
						UpdateUIView();
					}
					ShowFreeTrialGrid();
					ucUpperGrid.UpdateMoreOptions();
				});
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Ex @ RSVUTV [" + ex.ToString() + "]");
			}
		}

		public void RetainSchedulerScrollViewAndUpdateTreeViewList(ObservableCollection<RemoteHostModel> scheduleMappedItems, bool isRemoteAccessEmptyList = false)
		{
			try
			{
				Application.Current?.Dispatcher.Invoke(delegate
				{
					RemoteHostObsColDataScheduler = scheduleMappedItems;
					RemoteHostListSchedulerTreeView.UpdateLayout();
					MainWindowBackgroundControl = UserControlTypes.NoUserControl;
					// When the remote-access list came back empty but the scheduler list has
					// items, the window switches to the scheduler view before UpdateUIView picks
					// controls.
					if (isRemoteAccessEmptyList && RemoteHostObsColDataScheduler.Count > 0)
					{
						IsSchedulerUIVisible = true;
						ucUpperGrid.SwitchMenuFromRemoteToScheduleAccess();
					}
					UpdateUIView();
					ucUpperGrid.UpdateMoreOptions();
				});
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("Ex @ RSCDSVUTV [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Chooses what the host area shows. ComputerLoading always wins. Any other visible overlay
		/// except NoInternetConnection is left alone. Otherwise, a non-empty list for the active
		/// mode (scheduler or remote) shows the tree view if it is collapsed. An empty list shows
		/// the empty-state control from GetDisplayUserControlForEmptyList, but only if that control
		/// differs from the one already visible.
		/// </summary>
		public void UpdateUIView()
		{
			try
			{
				if (MainWindowBackgroundControl == UserControlTypes.ComputerLoading)
				{
					DisplayUserControl(UserControlTypes.ComputerLoading, null, true);
					return;
				}
				UserControlTypes currentVisibleUserControl = GetCurrentVisibleUserControl();
				if (currentVisibleUserControl != UserControlTypes.NoUserControl && currentVisibleUserControl != UserControlTypes.ComputerLoading && currentVisibleUserControl != UserControlTypes.NoInternetConnection)
				{
					return;
				}
				UserControlTypes userControlTypes = UserControlTypes.NoUserControl;
				if (IsSchedulerUIVisible)
				{
					if (RemoteHostObsColDataScheduler?.Count > 0)
					{
						if (ToShowSchedulerTreeView == Visibility.Collapsed)
						{
							DisplayUserControl(UserControlTypes.ShowTreeView, null, true);
						}
					}
					else
					{
						userControlTypes = GetDisplayUserControlForEmptyList();
						if (userControlTypes != currentVisibleUserControl)
						{
							DisplayUserControl(userControlTypes, null, true);
						}
					}
				}
				else if (RemoteHostObsColData?.Count > 0)
				{
					if (ToShowTreeView == Visibility.Collapsed)
					{
						DisplayUserControl(UserControlTypes.ShowTreeView, null, true);
					}
				}
				else
				{
					userControlTypes = GetDisplayUserControlForEmptyList();
					if (userControlTypes != currentVisibleUserControl)
					{
						DisplayUserControl(userControlTypes, null, true);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E @ ListUpdate UpdateUIView [" + ex.ToString() + "]");
			}
		}

		public SearchFilter GetSearchPatternAndType()
		{
			return new SearchFilter
			{
				search = SearchText,
				filter = FilteredType
			};
		}

		/// <summary>
		/// Reads the search and filter through GetInstance rather than this instance. Returns true
		/// for any non-empty search text or a filter other than Default.
		/// </summary>
		public bool IsFilterOrSearchApplied()
		{
			SearchFilter searchPatternAndType = GetInstance.GetSearchPatternAndType();
			if (!string.IsNullOrEmpty(searchPatternAndType.search) || searchPatternAndType.filter != ComputerFilter.Default)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true only when the list is non-empty and every top-level item is expanded. An
		/// empty or null list returns false.
		/// </summary>
		public bool IsGroupsInExpandedState()
		{
			if (RemoteHostObsColData?.Count > 0)
			{
				if (RemoteHostObsColData.Where((RemoteHostModel x) => !x.IsGroupExpanded).Any())
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public bool IsSchedulerGroupsInExpandedState()
		{
			if (RemoteHostObsColDataScheduler?.Count > 0)
			{
				if (RemoteHostObsColDataScheduler.Where((RemoteHostModel x) => !x.IsGroupExpanded).Any())
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// For User-role accounts, only the host list is checked. For other roles, the result is
		/// true only when there are no hosts and no group with Index &gt;= 0; a null GroupsList
		/// counts as no groups. Example: no hosts and groups with indexes [-1] gives true.
		/// </summary>
		public bool IsEmptyDefaultWithNoGroups()
		{
			bool isHostListEmpty = (CompleteHostList?.Count ?? 0) == 0;
			if (ObjUt.User)
			{
				return isHostListEmpty;
			}
			if (isHostListEmpty)
			{
				List<GroupModel> groupsList = GroupsList;
				bool hasIndexedGroup;
				if (groupsList == null)
				{
					hasIndexedGroup = false;
				}
				else
				{
					hasIndexedGroup = groupsList.Any((GroupModel x) => x.Index >= 0);
				}
				return !hasIndexedGroup;
			}
			return false;
		}

		public bool IsMyComputerGroup()
		{
			// True only when exactly one host has GroupInfo "-1". A null list yields a null count,
			// which does not equal 1, so the result is false.
			return CompleteHostList?.Count((RemoteHostModel x) => x.GroupInfo == "-1") == 1;
		}

		/// <summary>
		/// Full refresh from a broker response. It parses the hosts, replaces CompleteHostList,
		/// waits for the group fetch, rebuilds the remote tree, and for schedule-access users
		/// rebuilds the scheduler tree. Any exception is logged and the refresh stops there.
		/// </summary>
		private void ExecuteFullRefresh(string brokerResponseJson)
		{
			try
			{
				HostsJsonData hostDetailsJsonData = PopulateListItems.GetInstance.GetHostDetailsJsonData(brokerResponseJson, true);
				if (hostDetailsJsonData == null)
				{
					return;
				}
				List<RemoteHostModel> listToAddCopyInPCComputersList = new List<RemoteHostModel>();
				List<RemoteHostModel> listToAddInPCLaterComputers = new List<RemoteHostModel>();
				List<SchedulerHostDetailJson> schedulerHostDetailJsons = new List<SchedulerHostDetailJson>();
				bool isSchedulerDetailsNull = false;
				Log.WriteLogFile("Populate CompleteHostList From Json Start");
				PopulateListItems.GetInstance.PopulateCompleteHostListFromJson(hostDetailsJsonData, ref listToAddCopyInPCComputersList, ref listToAddInPCLaterComputers, ref schedulerHostDetailJsons, true, ref isSchedulerDetailsNull);
				Log.WriteLogFile("Populate CompleteHostList From Json End");
				bool isPreviousHostListEmpty = CompleteHostList == null || CompleteHostList.Count == 0;
				bool isPreviousSchedulerListEmpty = CompleteHostListScheduler == null || CompleteHostListScheduler.Count == 0;
				// The fresh-login flag is cleared here, so only the first refresh after login
				// counts as fresh. On that refresh both lists are treated as previously empty,
				// which makes the top groups start expanded.
				bool wasFreshLogin = IsFreshLogin;
				if (IsFreshLogin)
				{
					IsFreshLogin = false;
					isPreviousHostListEmpty = true;
					isPreviousSchedulerListEmpty = true;
				}
				CompleteHostList = listToAddCopyInPCComputersList;
				// In any-host mode only CompleteHostList is updated; no trees are built.
				if (IsAnyHost())
				{
					return;
				}
				// Groups must be loaded before PopulateTreeView maps hosts into them. A pending
				// group task is waited on. On a fresh login with no task, one is started and
				// waited on synchronously, which blocks this thread until CallGetGroupDetails
				// returns.
				if (this.GetGroupDetailsTask != null)
				{
					if (!this.GetGroupDetailsTask.IsCompleted)
					{
						this.GetGroupDetailsTask.Wait();
					}
					this.GetGroupDetailsTask = null;
				}
				else if (wasFreshLogin)
				{
					StartGetGroupDetailsTask();
					if (!this.GetGroupDetailsTask.IsCompleted)
					{
						this.GetGroupDetailsTask.Wait();
					}
					this.GetGroupDetailsTask = null;
				}
				bool freshUser = PopulateTreeView(isPreviousHostListEmpty, wasFreshLogin);
				if (IsScheduleAccessUser())
				{
					if (!isSchedulerDetailsNull)
					{
						CompleteHostListScheduler = GetSchedulerCompleteHost(listToAddInPCLaterComputers, schedulerHostDetailJsons);
						// The remote-access list counts as empty for the scheduler only on a fresh
						// login where PopulateTreeView mapped nothing.
						bool isRemoteAccessEmptyList = wasFreshLogin && freshUser;
						PopulateSchedulerDetails(isPreviousSchedulerListEmpty, wasFreshLogin, isSchedulerDetailsNull, isRemoteAccessEmptyList);
					}
					else
					{
						Log.WriteLogFile("No schedule host details available, not populating scheduler details");
					}
				}
				UpdateDescriptionIfCommentWindowOpen();
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("E ListUpdate @ ExecuteFullRefresh : " + ex.ToString());
			}
		}

		/// <summary>
		/// Maps hosts into groups, expands the top ungrouped item when the previous list was empty,
		/// and publishes the result to the UI. Returns whether the mapped list is empty, which
		/// ExecuteFullRefresh uses to decide whether the scheduler view should take over.
		/// </summary>
		private bool PopulateTreeView(bool isPreviousHostListEmpty = false, bool isFreshLoginUser = false)
		{
			bool isMappedListEmpty = false;
			Log.WriteLogFile("MapComputersToGroups Start");
			ObservableCollection<RemoteHostModel> observableCollection = new ObservableCollection<RemoteHostModel>(GalviRio.Listing.MappingElements.GetInstance.MapComputersToGroups(true, true));
			Log.WriteLogFile("MapComputersToGroups End");
			isMappedListEmpty = observableCollection.Count == 0;
			bool isRAEmptyAndSchNotEmptyList = isFreshLoginUser && IsScheduleAccessUser() && isMappedListEmpty;
			if (isPreviousHostListEmpty)
			{
				ExpandTopGroupItemInList(observableCollection);
			}
			RetainScrollViewAndUpdateTreeViewList(observableCollection, isRAEmptyAndSchNotEmptyList);
			Application.Current?.Dispatcher.Invoke(delegate
			{
				ClosingContextMenuCheckWithGroupInfo();
			});
			Application.Current?.Dispatcher.Invoke(delegate
			{
				ToggleNotifyIconVisibility();
			});
			Log.WriteLogFile("PopulateTreeView End");
			// Send-to popups are queued at ApplicationIdle priority, so they open after the
			// updated list has been processed by the dispatcher.
			if (App.isSendTo)
			{
				Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(OpenSendToPopups));
			}
			return isMappedListEmpty;
		}

		/// <summary>
		/// Waits for a pending scheduler fetch, or on a fresh login starts one and waits for it,
		/// before building the scheduler tree, so the tree uses the fetched groups.
		/// </summary>
		private void PopulateSchedulerDetails(bool isPreviousHostListEmpty, bool isFreshLoginUser, bool isNoSchedulerDetails, bool isRemoteAccessEmptyList)
		{
			if (this.GetSchedulerDetailsTask != null)
			{
				if (!this.GetSchedulerDetailsTask.IsCompleted)
				{
					this.GetSchedulerDetailsTask.Wait();
				}
				this.GetSchedulerDetailsTask = null;
			}
			else if (isFreshLoginUser)
			{
				StartGetSchedulerDetailsTask();
				if (!this.GetSchedulerDetailsTask.IsCompleted)
				{
					this.GetSchedulerDetailsTask.Wait();
				}
				this.GetSchedulerDetailsTask = null;
			}
			PopulateSchedulerTreeView(isPreviousHostListEmpty, isNoSchedulerDetails, isRemoteAccessEmptyList);
		}

		/// <summary>
		/// Rebuilds the scheduler tree and expands its first item when the previous list was empty.
		/// CallGetSchedulerDetails calls it with default arguments, so verification runs on that
		/// path.
		/// </summary>
		private void PopulateSchedulerTreeView(bool isPreviousHostListEmpty = false, bool isNoSchedulerDetails = false, bool isRemoteAccessEmptyList = false)
		{
			Log.WriteLogFile("MapComputersToSchedulerGroups Start");
			ObservableCollection<RemoteHostModel> observableCollection = new ObservableCollection<RemoteHostModel>(SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup(true, true));
			Log.WriteLogFile("MapComputersToSchedulerGroups End");
			if (isPreviousHostListEmpty)
			{
				RemoteHostModel remoteHostModel = observableCollection.FirstOrDefault();
				if (remoteHostModel != null)
				{
					remoteHostModel.IsGroupExpanded = true;
				}
			}
			RetainSchedulerScrollViewAndUpdateTreeViewList(observableCollection, isRemoteAccessEmptyList);
			Application.Current?.Dispatcher.Invoke(delegate
			{
				ClosingContextMenuCheckWithGroupInfo();
			});
			// Checking running scheduler connections runs on its own thread so the caller is not
			// held up. The thread is set to STA, as WPF requires for threads that create UI
			// objects.
			if (!isNoSchedulerDetails)
			{
				Thread thread = new Thread(delegate ()
				{
					VerifyRunningSchedulerConnections();
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
			}
			else
			{
				Log.WriteLogFile("No closing sessions as schedule_hostdetails is null");
			}
		}

		private void ExpandTopGroupItemInList(ObservableCollection<RemoteHostModel> mappedItems)
		{
			// Only items with a negative groupIndex qualify; the first such item in list order is
			// expanded.
			RemoteHostModel remoteHostModel = mappedItems.FirstOrDefault((RemoteHostModel x) => x.groupIndex < 0);
			if (remoteHostModel != null)
			{
				remoteHostModel.IsGroupExpanded = true;
			}
		}

		/// <summary>
		/// Picks the empty-state control in this order: any-host mode shows nothing; non-empty
		/// search text gives NoSearchResults; a non-default filter gives NoComputersFilter.
		/// Otherwise User and SuperAdmin roles get NoComputersAddedYetConfigure on the full suite
		/// or NoComputersAddedYet elsewhere, and all other roles get NoComputers.
		/// </summary>
		private UserControlTypes GetDisplayUserControlForEmptyList()
		{
			if (IsAnyHost())
			{
				return UserControlTypes.NoUserControl;
			}
			UserControlTypes result = UserControlTypes.NoUserControl;
			SearchFilter searchPatternAndType = GetSearchPatternAndType();
			if (string.IsNullOrEmpty(searchPatternAndType.search))
			{
				if (searchPatternAndType.filter == ComputerFilter.Default)
				{
					if (ObjUt.User || ObjUt.SuperAdmin)
					{
						if (IsFullSuite())
						{
							result = UserControlTypes.NoComputersAddedYetConfigure;
						}
						else
						{
							result = UserControlTypes.NoComputersAddedYet;
						}
					}
					else
					{
						result = UserControlTypes.NoComputers;
					}
				}
				else
				{
					result = UserControlTypes.NoComputersFilter;
				}
			}
			else
			{
				result = UserControlTypes.NoSearchResults;
			}
			return result;
		}

		/// <summary>
		/// Depth-first search of the visual tree. Each child is tested before its subtree is
		/// searched, so the first match in pre-order is returned. Returns null when nothing
		/// matches, and also when an exception is thrown, because the exception is swallowed.
		/// </summary>
		private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
		{
			try
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(obj, i);
					if (child != null && child is T)
					{
						return (T)child;
					}
					T t = FindVisualChild<T>(child);
					if (t != null)
					{
						return t;
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}
	}
}
