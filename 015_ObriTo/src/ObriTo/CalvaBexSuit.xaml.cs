/*
 * Works out what the host list shows when a tab is empty, and handles the context-menu actions
 * that reboot or remove a remote computer, plus the tray icon setup. All four list checks test the
 * same flags (isSearch, noInternet, NoHostForUser) in that order and read ini settings, then set
 * NoListContent and whether the empty-list panel and setup prompts are visible. Reboot and remove
 * both act on ContextMenuClickedItem, which must be set before they run; the background threads
 * that remove starts also read it later. Commands reach other processes over a websocket, through
 * ini entries paired with named global events, or through web requests. Creating the tray icon
 * wires its events to handlers in this class.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using ObriTo.Properties;
using WebSocketClient;

namespace ObriTo
{
	public partial class RemotePCSuit : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Sets up the empty state for the full host list. Unlike the other three checks, it never
		/// collapses EmptyList when hosts exist; it only clears App.IsListEmpty. A null list leaves
		/// both untouched.
		/// </summary>
		private void CompleteListCheck()
		{
			// Hidden first so the setup prompt appears only if the conditions below turn it back
			// on for this call.
			SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
			if (CompleteHostList != null)
			{
				int groupCount = 0;
				groupCount = GroupNamesList.Count;
				if (CompleteHostList.Count <= 0)
				{
					EmptyList.Visibility = Visibility.Visible;
					string accountStatus = string.Empty;
					accountStatus = ini.Read("AccountStatus", "General Settings");
					string freeTrailDays = string.Empty;
					// The trial day count is read from the section named after the current
					// username, so each signed-in user has their own value.
					freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
					// When the list is empty, the no-host setup prompt appears only if the account
					// status is not "S" and the free trial is not at zero days. The user must also
					// be neither sub-admin nor sub-user, have no groups, and the product name must
					// be "CalvaBex".
					if (accountStatus != "S" || string.IsNullOrEmpty(accountStatus))
					{
						if (!App.IsSubAdmin && !App.IsSubUser && freeTrailDays != "0" && groupCount == 0)
						{
							if ("CalvaBex" == App.ProductName)
							{
								SetupUAccessForNoHost.Visibility = Visibility.Visible;
							}
							else
							{
								SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
								SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
							}
						}
					}
					// Message priority: a search with no hits wins over no internet, which wins
					// over "no host for this user"; anything else gets the generic text.
					if (isSearch)
					{
						NoListContent = strings.String_NoSearchResult;
					}
					else if (noInternet)
					{
						NoListContent = strings.String_NoInternetAvailable;
					}
					else if (NoHostForUser)
					{
						// A "List" setting of "0" picks the "added yet" wording; any other value
						// picks the plain no-computers text.
						NoListContent = ((!(ini.Read("List", "General Settings") == "0")) ? strings.NO_COMPUTERS : strings.NO_COMPUTERS_ADDED_YET);
						// Shows both setup prompts only when unattended service mode is off:
						// either the service type is not "2" or "3", or it was not started. The
						// user must also be a user or super admin, the list empty, and the default
						// group hidden. For example, ServiceType "3" with ServiceStarted "1" fails
						// the first clause, so the prompt keeps whatever the earlier block
						// decided.
						if (((ini.Read("ServiceType", "General Settings") != "2" && ini.Read("ServiceType", "General Settings") != "3") || ini.Read("ServiceStarted", "General Settings") != "1") && (App.IsUser || App.IsSuperAdmin) && "CalvaBex" == App.ProductName && CompleteHostList.Count <= 0 && ini.Read("ShowDefaultGroup", ini.Read("Username", "DesktopIconClick")) != "True" && "CalvaBex" == App.ProductName)
						{
							freeTrailDays = string.Empty;
							// Read again so this branch gates on the current per-user trial value,
							// with the same "0 days" cutoff as above.
							freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
							if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0" && groupCount == 0)
							{
								if ("CalvaBex" == App.ProductName)
								{
									if (App.IsUser || App.IsSuperAdmin)
									{
										SetupUAccessForNoHost.Visibility = Visibility.Visible;
										SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
									}
								}
								else
								{
									SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
									SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
								}
							}
						}
					}
					else
					{
						NoListContent = strings.NO_COMPUTERS;
					}
					// Stored on App so other windows can tell the full list is empty; the return
					// skips the reset to false below.
					App.IsListEmpty = true;
					return;
				}
				App.IsListEmpty = false;
			}
		}

		/// <summary>
		/// Empty-state handling for the online tab. Unlike the full list, the setup prompt is never
		/// shown here, and EmptyList is collapsed as soon as the tab has entries.
		/// </summary>
		private void OnlineListCheck()
		{
			SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
			if (OnlineList != null)
			{
				if (OnlineList.Count <= 0)
				{
					EmptyList.Visibility = Visibility.Visible;
					SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
					if (isSearch)
					{
						NoListContent = strings.String_NoSearchResult;
					}
					else if (noInternet)
					{
						NoListContent = strings.String_NoInternetAvailable;
					}
					else if (NoHostForUser)
					{
						NoListContent = strings.String_NoRemoteComputer;
						// When the service runs in type "2" or "3" mode and has started, an empty
						// online list is reported as no internet rather than "no remote computer".
						if (ini.Read("ServiceType", "General Settings") == "2" || ini.Read("ServiceType", "General Settings") == "3")
						{
							if (ini.Read("ServiceStarted", "General Settings") == "1")
							{
								NoListContent = strings.String_NoInternetAvailable;
							}
						}
					}
					else
					{
						NoListContent = strings.NO_COMPUTERS;
					}
				}
				else
				{
					EmptyList.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Empty-state handling for the in-session tab. It follows the online tab, except that the
		/// setup prompts can appear. That happens only when the whole host list is also empty and
		/// the service-started case above does not apply.
		/// </summary>
		private void InsessionListCheck()
		{
			SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
			if (InsessionList != null)
			{
				if (InsessionList.Count <= 0)
				{
					EmptyList.Visibility = Visibility.Visible;
					if (isSearch)
					{
						NoListContent = strings.String_NoSearchResult;
					}
					else if (noInternet)
					{
						NoListContent = strings.String_NoInternetAvailable;
					}
					else if (NoHostForUser)
					{
						NoListContent = strings.String_NoRemoteComputer;
						// The service-mode test runs first, so the setup prompts are never offered
						// while the service reports it has started in type "2" or "3" mode.
						if ((ini.Read("ServiceType", "General Settings") == "2" || ini.Read("ServiceType", "General Settings") == "3") && ini.Read("ServiceStarted", "General Settings") == "1")
						{
							NoListContent = strings.String_NoInternetAvailable;
						}
						else if ((App.IsUser || App.IsSuperAdmin) && CompleteHostList.Count <= 0 && ini.Read("ShowDefaultGroup", ini.Read("Username", "DesktopIconClick")) != "True" && "CalvaBex" == App.ProductName)
						{
							string accountStatus = string.Empty;
							accountStatus = ini.Read("AccountStatus", "General Settings");
							string freeTrailDays = string.Empty;
							freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
							// Same gate as the full-list check: account status not "S", trial days
							// not "0" and no groups defined.
							if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0" && GroupNamesList.Count == 0)
							{
								if ("CalvaBex" == App.ProductName)
								{
									if (App.IsUser || App.IsSuperAdmin)
									{
										SetupUAccessForNoHost.Visibility = Visibility.Visible;
										SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
									}
								}
								else
								{
									SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
									SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
								}
							}
						}
					}
					else
					{
						NoListContent = strings.NO_COMPUTERS;
					}
				}
				else
				{
					EmptyList.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Empty-state handling for the offline tab; it matches the online tab's messages and never
		/// shows the setup prompts.
		/// </summary>
		private void OfflineListCheck()
		{
			SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
			if (OfflineList != null)
			{
				if (OfflineList.Count <= 0)
				{
					EmptyList.Visibility = Visibility.Visible;
					if (isSearch)
					{
						NoListContent = strings.String_NoSearchResult;
					}
					else if (noInternet)
					{
						NoListContent = strings.String_NoInternetAvailable;
					}
					else if (NoHostForUser)
					{
						NoListContent = strings.String_NoRemoteComputer;
						if ((ini.Read("ServiceType", "General Settings") == "2" || ini.Read("ServiceType", "General Settings") == "3") && ini.Read("ServiceStarted", "General Settings") == "1")
						{
							NoListContent = strings.String_NoInternetAvailable;
						}
					}
					else
					{
						NoListContent = strings.NO_COMPUTERS;
					}
				}
				else
				{
					EmptyList.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Reboots the computer behind ContextMenuClickedItem after the user confirms. Accounts
		/// with status "S" get the upgrade dialog instead. Any exception other than
		/// UnauthorizedAccessException leads to a second prompt and a retry through a simpler
		/// fallback message.
		/// </summary>
		private void ContextMenuRemoteReboot_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				bool isEncoded = false;
				if (ini.Read("AccountStatus", "General Settings") != "S")
				{
					string shortName = string.Empty;
					try
					{
						if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineName))
						{
							// Shortens long names for the prompt: a 25-character name becomes its
							// first 19 characters plus "...", 22 in all. Names of 21 characters or
							// fewer stay whole.
							if (ContextMenuClickedItem.MachineName.Length > 21)
							{
								shortName = ContextMenuClickedItem.MachineName.Substring(0, 19) + "...";
							}
							else
							{
								shortName = ContextMenuClickedItem.MachineName;
							}
						}
					}
					catch (Exception)
					{
					}
					if (CommonUtilityFunctions.ShowMsgBox(this, strings.String_DoYouWishToRestart + shortName + "? " + Environment.NewLine + strings.String_YourComputerWillGoOfflineBriefly, DialogType.YesNo, strings.String_RestartComputer))
					{
						if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineName))
						{
							string message = string.Empty;
							Convert.ToInt32(ContextMenuClickedItem.HostVersion.Replace(".", ""));
							// The {0}–{3} tokens are filled with string.Replace rather than
							// string.Format, because the JSON's own braces would be taken as
							// format items by Format.
							message = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"RemoteReboot\",\"hostdesc\":\"{0}\",\"rtype\":\"{1}\"}}";
							message = message.Replace("{2}", ContextMenuClickedItem.UserTopic);
							message = message.Replace("{3}", ContextMenuClickedItem.MachineID);
							// For MachineOS 1 the host description goes through
							// Utilities.ConvertToBase64; other hosts get the raw name.
							if (ContextMenuClickedItem.MachineOS == 1)
							{
								message = message.Replace("{0}", Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref isEncoded));
							}
							else
							{
								message = message.Replace("{0}", ContextMenuClickedItem.MachineName);
							}
							// The clicked menu item picks the reboot type: the safe-mode items
							// (context menu or down-arrow menu) give rtype "2", the normal ones
							// give "1".
							if (((MenuItem)sender).Name == "ContextMenuRemoteRebootSafe" || ((MenuItem)sender).Name == "DownArrowContextMenuRemoteRebootSafe")
							{
								message = message.Replace("{1}", "2");
							}
							if (((MenuItem)sender).Name == "ContextMenuRemoteReboot" || ((MenuItem)sender).Name == "DownArrowContextMenuRemoteReboot")
							{
								message = message.Replace("{1}", "1");
							}
							RPCSuiteLog.WriteLogFile(message + "sender name " + ((MenuItem)sender).Name);
							// For MachineOS 1 the message is first stored in the ini under the
							// username. In started type "2"/"3" service mode, the named global
							// event is then set for another process to act on; otherwise the
							// message goes over the host-list socket.
							if (ContextMenuClickedItem.MachineOS == 1)
							{
								ini.Write(ini.Read("Username", "DesktopIconClick"), message, "RemoteReboot Broadcast");
								if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
								{
									EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
									eventWaitHandle.Set();
								}
								else if (webSockForHostList != null)
								{
									webSockForHostList.SendData(message);
									RPCSuiteLog.WriteLogFile("RemoteReboot send  success: msg - " + message);
								}
								else
								{
									RPCSuiteLog.WriteLogFile("RemoteReboot send Unsuccessful as Socket was null");
								}
							}
							else
							{
								try
								{
									// Other hosts get a throwaway socket. The 500 ms pause gives
									// the send time to go out before the connection is closed.
									RPCWebSocketClient tempSocket = CommonUtilityFunctions.CreateTempWebSocket("_remotereboot");
									if (tempSocket != null && tempSocket.isConnected)
									{
										tempSocket.SendData(message);
										Thread.Sleep(500);
										tempSocket.CloseConnection();
										tempSocket = null;
									}
								}
								catch (Exception)
								{
									// If the temporary socket throws, the global reboot event is
									// set as the route of last resort.
									EventWaitHandle eventWaitHandle2 = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
									eventWaitHandle2.Set();
								}
							}
							RPCSuiteLog.WriteLogFile("RemoteReboot event set");
							// Clears the item's arrow tooltip and end-session button, since the
							// host is about to go offline.
							ContextMenuClickedItem.ArrowToolTip = "";
							ContextMenuClickedItem.ShowEndSession = Visibility.Collapsed;
						}
						else
						{
							RPCSuiteLog.WriteLogFile("RemoteReboot event was unsuccessful as machine name couldn't be found");
						}
					}
				}
				else
				{
					// Restores the normal cursor before the modal upgrade dialog. bPopupOpned
					// stops a second popup from opening on top of one already open.
					Mouse.OverrideCursor = Cursors.Arrow;
					if (!bPopupOpned)
					{
						UpgradeBox upgradeBox = new UpgradeBox(this);
						upgradeBox.Owner = this;
						upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						// Dims this window while the modal dialog is up and restores full opacity
						// once it closes.
						base.Opacity = 0.3;
						upgradeBox.ShowDialog();
						upgradeBox.Opacity = 1.0;
						base.Opacity = 1.0;
					}
				}
			}
			catch (UnauthorizedAccessException ex)
			{
				RPCSuiteLog.WriteLogFile("RemoteReboot  UnauthorizedAccessException Exception: " + ex.Message);
			}
			catch (Exception ex2)
			{
				RPCSuiteLog.WriteLogFile("RemoteReboot Exception: " + ex2.Message);
				try
				{
					// Fallback route after an error: on confirmation it rebuilds the message
					// without rtype, using string.Format with doubled braces to produce the
					// literal JSON braces.
					if (CommonUtilityFunctions.ShowMsgBox(this, strings.String_DoYouError2, DialogType.YesNo, "CalvaBex") && !string.IsNullOrEmpty(ContextMenuClickedItem.MachineID))
					{
						string fallbackMessage = string.Empty;
						Convert.ToInt32(ContextMenuClickedItem.HostVersion.Replace(".", ""));
						bool machineNameWasEncoded = false;
						fallbackMessage = ((ContextMenuClickedItem.MachineOS != 1) ? string.Format("{{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"to_username\":\"{1}\",message_details:{{\"type\":\"RemoteReboot\",\"hostdesc\":\"{2}\"}}}}", ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, ContextMenuClickedItem.MachineName) : string.Format("{{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"to_username\":\"{1}\",message_details:{{\"type\":\"RemoteReboot\",\"hostdesc\":\"{2}\"}}}}", ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref machineNameWasEncoded)));
						if (ContextMenuClickedItem.MachineOS == 1)
						{
							// Unlike the first attempt, the fallback for MachineOS 1 always sets
							// the global event, whatever the service mode.
							ini.Write(ini.Read("Username", "DesktopIconClick"), fallbackMessage, "RemoteReboot Broadcast");
							EventWaitHandle eventWaitHandle3 = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
							eventWaitHandle3.Set();
						}
						else
						{
							try
							{
								RPCWebSocketClient tempSocket2 = CommonUtilityFunctions.CreateTempWebSocket("_remotereboot");
								if (tempSocket2 != null && tempSocket2.isConnected)
								{
									tempSocket2.SendData(fallbackMessage);
									// Waits a longer 1000 ms before closing the temporary socket
									// on this retry.
									Thread.Sleep(1000);
									tempSocket2.CloseConnection();
									tempSocket2 = null;
								}
							}
							catch (Exception)
							{
								EventWaitHandle eventWaitHandle4 = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
								eventWaitHandle4.Set();
							}
						}
						RPCSuiteLog.WriteLogFile("Remote reboot event set");
						ContextMenuClickedItem.ArrowToolTip = "";
						ContextMenuClickedItem.ShowEndSession = Visibility.Collapsed;
					}
				}
				catch (Exception ex3)
				{
					// Any failure in the fallback is shown to the user and logged with the full
					// exception.
					CommonUtilityFunctions.ShowMsgBox(this, strings.String_TessOutError, DialogType.Ok, "");
					RPCSuiteLog.WriteLogFile("error: " + ex3.ToString());
				}
			}
		}

		/// <summary>
		/// Removes the clicked host. Status "S" or zero trial days show the upgrade dialog instead.
		/// Otherwise, after confirmation, it starts the server delete, queues ini messages and
		/// signals, and sends an email alert. Afterwards the tray upgrade menu is refreshed whether
		/// or not the user confirmed.
		/// </summary>
		private void ContextMenuRemove_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string freeTrailDays = string.Empty;
				string accountStatus = string.Empty;
				accountStatus = ini.Read("AccountStatus", "General Settings");
				freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
				// Blocks removal when the account status is "S" or the trial day count is exactly
				// "0".
				if ((accountStatus == "S" && !string.IsNullOrEmpty(accountStatus)) || freeTrailDays == "0")
				{
					try
					{
						if (!bPopupOpned)
						{
							UpgradeBox upgradeBox = new UpgradeBox(this);
							upgradeBox.Owner = this;
							upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
							base.Opacity = 0.3;
							upgradeBox.ShowDialog();
							upgradeBox.Opacity = 1.0;
							base.Opacity = 1.0;
						}
					}
					catch (Exception ex)
					{
						RPCSuiteLog.WriteLogFile("Exception @ Remove Click showing UpgradeBox [" + ex.ToString() + "]");
					}
				}
				else
				{
					if (CommonUtilityFunctions.ShowMsgBox(this, strings.String_DoYouWishToRemove + ContextMenuClickedItem.MachineName + "?", DialogType.YesNo, ""))
					{
						// Each worker thread reads ContextMenuClickedItem when it runs rather than
						// taking a copy here, so that field must not change while they are still
						// working.
						Thread thread = new Thread(CallDeleteHostScript);
						thread.SetApartmentState(ApartmentState.STA);
						thread.Start();
						if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineID))
						{
							// Two messages are prepared: a REMOVE_HOST request, and a HostRemoved
							// broadcast to the host. The broadcast always base64-encodes the name,
							// whatever the OS.
							string removeMessage = "{\"message_type\":\"REMOVE_HOST\",details: {\"machine_id\":\"" + ContextMenuClickedItem.MachineID + "\"}}";
							string broadcastMessage = string.Empty;
							Convert.ToInt32(ContextMenuClickedItem.HostVersion.Replace(".", ""));
							broadcastMessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{2}\",\"to_username\":\"{3}\",message_details:{\"type\":\"HostRemoved\",\"hostdesc\":\"{0}\",\"machine_id\":\"{1}\"}}";
							broadcastMessage = broadcastMessage.Replace("{2}", ContextMenuClickedItem.MachineID);
							broadcastMessage = broadcastMessage.Replace("{3}", ContextMenuClickedItem.UserTopic);
							bool machineNameWasEncoded = false;
							broadcastMessage = broadcastMessage.Replace("{0}", Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref machineNameWasEncoded));
							broadcastMessage = broadcastMessage.Replace("{1}", ContextMenuClickedItem.MachineID);
							// All three ini entries are keyed by the current username. They are
							// written before the thread that sets the remove-host event starts, so
							// they are in place when the event is signalled.
							ini.Write(ini.Read("Username", "DesktopIconClick"), removeMessage, "Remove Host");
							ini.Write(ini.Read("Username", "DesktopIconClick"), broadcastMessage, "Remove Host Broadcast");
							// Only sub-admins record the host's user topic; other roles write an
							// empty topic.
							if (App.IsSubAdmin)
							{
								ini.Write(ini.Read("Username", "DesktopIconClick"), ContextMenuClickedItem.UserTopic, "Remove Host Topic");
							}
							else
							{
								ini.Write(ini.Read("Username", "DesktopIconClick"), "", "Remove Host Topic");
							}
							Thread thread2 = new Thread(RemoveLastAccessInf);
							thread2.SetApartmentState(ApartmentState.STA);
							thread2.Start();
							Thread thread3 = new Thread(DeleteComments);
							thread3.SetApartmentState(ApartmentState.STA);
							thread3.Start();
							Thread thread4 = new Thread(SetRemoveHostEvent);
							thread4.SetApartmentState(ApartmentState.STA);
							thread4.Start();
							try
							{
								SendRemoveEmailAlert(ContextMenuClickedItem.MachineName);
							}
							catch (Exception ex2)
							{
								RPCSuiteLog.WriteLogFile("Exception @ SendRemoveEmail [" + ex2.ToString() + "]");
							}
							// Removing this very machine (its MachineID equals MACID) while the
							// service runs in started type "2"/"3" mode also turns off unattended
							// access.
							if (ContextMenuClickedItem.MachineID == MACID && (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
							{
								DisableUnAttendedAccess(true, true);
							}
						}
					}
					// The upgrade menu is shown only for the "Free User" plan with account type
					// "1" while logged in. Every other case hides both the upgrade item and its
					// separator.
					if (!(ini.Read("PlanType", "General Settings") == "Free User") || !(App.LAccountType() == "1"))
					{
						HideUpgradeMenu();
						HideSeparatorMenu();
					}
					else if (ini.Read("Login", "DesktopIconClick") == "true")
					{
						ShowUpgradeMenu();
					}
					else
					{
						HideUpgradeMenu();
						HideSeparatorMenu();
					}
				}
			}
			catch (UnauthorizedAccessException ex3)
			{
				RPCSuiteLog.WriteLogFile("REMOVE Exception: [" + ex3.ToString() + "]");
			}
			catch (Exception ex4)
			{
				RPCSuiteLog.WriteLogFile(" Exception @ RemoveHost: [" + ex4.ToString() + "]");
			}
		}

		/// <summary>
		/// Runs on its own STA thread and asks the server to delete the host. On success it drops
		/// the item from the online or offline collection (status 1 or 0, and only when
		/// SelfComputer is Collapsed). It also ends any viewer process for that host and clears its
		/// pending connection entry. On failure it shows an error on the UI thread.
		/// </summary>
		private void CallDeleteHostScript()
		{
			try
			{
				ServerCommunicator serverCommunicator = new ServerCommunicator();
				if (serverCommunicator != null)
				{
					string val = "";
					if (serverCommunicator.DeleteHostInfo(MACID, m_viewerUsername, m_viewerPassword, ContextMenuClickedItem.MachineName, ref val))
					{
						if (ContextMenuClickedItem.SelfComputer == Visibility.Collapsed)
						{
							if (ContextMenuClickedItem.MachineStatus == 1)
							{
								OnlineList.Remove(ContextMenuClickedItem);
							}
							else if (ContextMenuClickedItem.MachineStatus == 0)
							{
								OfflineList.Remove(ContextMenuClickedItem);
							}
						}
						int value = 0;
						// TryGetValue leaves value at 0 when the name is absent, so 0 means no
						// viewer process is recorded for this host.
						ViewerProcessIdForHostsDictionary.TryGetValue(ContextMenuClickedItem.MachineName, out value);
						if (value != 0)
						{
							try
							{
								ViewerProcessIdForHostsDictionary.Remove(ContextMenuClickedItem.MachineName);
								KillProcessByID(value, false);
							}
							catch (Exception)
							{
							}
						}
						if (OnlineHoststryingConnection.ContainsKey(ContextMenuClickedItem.MachineName))
						{
							OnlineHoststryingConnection.Remove(ContextMenuClickedItem.MachineName);
						}
						// Once no hosts are left trying to connect, updatingConnectionStatus is
						// cleared.
						if (OnlineHoststryingConnection.Count == 0)
						{
							updatingConnectionStatus = false;
						}
					}
					else
					{
						Application.Current?.Dispatcher.Invoke(delegate
						{
							CommonUtilityFunctions.ShowMsgBox(this, strings.String_UnableToError, DialogType.Ok, "");
						});
					}
					RPCSuiteLog.WriteLogFile("REMOVE result: " + val);
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ CallDeleteHostScript [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Opens or creates the machine-wide named event and sets it. As a manual-reset event it
		/// stays signalled until something resets it. The Global\ prefix makes it visible across
		/// sessions.
		/// </summary>
		private static void SetRemoveHostEvent()
		{
			try
			{
				EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoveHost");
				eventWaitHandle.Set();
				RPCSuiteLog.WriteLogFile("Remove Host event set");
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception @ SetRemoveHostEvent [" + ex.ToString() + "]");
			}
		}

		/// <summary>
		/// Asks the web service to delete the removed host's comments. The request carries the
		/// viewer token from the ini plus the URL-encoded username and machine id. The result is
		/// only logged.
		/// </summary>
		private void DeleteComments()
		{
			try
			{
				string value = ini.Read("ViewerAT", "AT");
				string uri = "https://web1.hostservice.example/rpcnew/api/computer/comment/delete";
				string result = string.Empty;
				string urlData = "token=" + value + "&username=" + HttpUtility.UrlEncode(ini.Read("Username", "DesktopIconClick")) + "&machineId=" + HttpUtility.UrlEncode(ContextMenuClickedItem.MachineID);
				if (ExecuteURL(uri, ref result, urlData))
				{
					RPCSuiteLog.WriteLogFile("web update for Comments delete (remove host) success: " + result);
				}
				else
				{
					RPCSuiteLog.WriteLogFile("web update for Comments delete (remove host) failed: " + result);
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("exception in computer comments remove: " + ex.ToString());
			}
		}

		/// <summary>
		/// Tells the web service to drop the last-access record for the removed host, using the
		/// URL-encoded username and machine id, and logs the outcome.
		/// </summary>
		private void RemoveLastAccessInf()
		{
			try
			{
				string uri = "https://web1.hostservice.example/rpcnew/api/removeLastAccessInfo";
				string result = string.Empty;
				string urlData = "username=" + HttpUtility.UrlEncode(ini.Read("Username", "DesktopIconClick")) + "&machine_id=" + HttpUtility.UrlEncode(ContextMenuClickedItem.MachineID);
				if (ExecuteURL(uri, ref result, urlData))
				{
					RPCSuiteLog.WriteLogFile("web update for remove host success: " + result);
				}
				else
				{
					RPCSuiteLog.WriteLogFile("web update for remove host failed: " + result);
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("exception updating web with remove host: " + ex.ToString());
			}
		}

		/// <summary>
		/// Any key clears the error text, but only Enter acts, and only while SessionBtn is
		/// visible. If focusKeydown is set, that Enter is swallowed and the flag cleared. Otherwise
		/// the button is swapped for the connecting message and instantConnect_Click runs with null
		/// arguments.
		/// </summary>
		private void SessionBtn_KeyDown(object sender, KeyEventArgs e)
		{
			ErrorText.Visibility = Visibility.Collapsed;
			ErrorText.Text = "";
			if (e.Key != Key.Return && e.Key != Key.Return)
			{
				return;
			}
			if (SessionBtn.Visibility == Visibility.Visible)
			{
				if (!focusKeydown)
				{
					e.Handled = true;
					DisableConnect.Visibility = Visibility.Collapsed;
					SessionBtn.Visibility = Visibility.Collapsed;
					ConnectingMsg.Content = strings.String_ConnectingInProgress;
					StartConnectStack.Visibility = Visibility.Visible;
					instantConnect_Click(null, null);
					Mouse.OverrideCursor = Cursors.Arrow;
				}
				else
				{
					focusKeydown = false;
				}
			}
		}

		public void ShowUpgradeMenu()
		{
			notifyIcon.ShowUpgradeMenu();
		}

		/// <summary>
		/// Does nothing until the tray icon exists.
		/// </summary>
		public void HideUpgradeMenu()
		{
			if (notifyIcon != null)
			{
				notifyIcon.HideUpgradeMenu();
			}
		}

		/// <summary>
		/// Does nothing without a tray icon; any error from the tray is only logged.
		/// </summary>
		public void HideSeparatorMenu()
		{
			try
			{
				notifyIcon?.HideSeparator();
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception in HideSeprator:" + ex.ToString());
			}
		}

		/// <summary>
		/// Creates the tray icon the first time it is called; later calls only show its open button
		/// again. The icon type depends on whether the service is running and on session or login
		/// state. The add-computers item is set only in the service-running branch.
		/// </summary>
		public void LaunchNotifyIconForTray(RemotePCSuit rpcsuite = null)
		{
			if (IsRPCServiceRunning())
			{
				if (notifyIcon == null)
				{
					// An active session that was not started as an instant session gets the
					// open-access variant of the running-service icon.
					if (ini.Read("InSession", "General Settings") == "1" && ini.Read("InstantInSession", "General Settings") != "1")
					{
						notifyIcon = new NotifyIcon(NotifyIcon.IconType.eServiceRunningOpenAccessOption, rpcsuite, "");
					}
					else
					{
						notifyIcon = new NotifyIcon(NotifyIcon.IconType.eServiceRunningGenericOption, rpcsuite, "");
					}
					// Handlers are attached only when the icon is created, so repeated calls never
					// subscribe twice.
					notifyIcon.openEvent += OpenCalvaBexFromTray;
					notifyIcon.enableDisableRPCEvent += EnableDisableRPCFromTray;
					notifyIcon.PreferenceRPCEvent += PreferenceFromTray;
					notifyIcon.SendErrorRPCEvent += FeedbackFromTray;
					notifyIcon.closeEvent += CloseApplication;
					notifyIcon.UpdateEvent += UpgradeRemotePC;
					notifyIcon.OpenHostUIEvent += OpenHostUI;
					notifyIcon.OpenStatusUIEvent += OpenStatusWindow;
					notifyIcon.RenameEvent += RenameThisComputer;
					notifyIcon.SetPersonalKeyEvent += SetPersonalKeyFromTray;
					WireSessionMenuItems();
				}
				else
				{
					notifyIcon.ShowOpenCalvaBexButton();
				}
				if (ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
				{
					// Free accounts of type "1" see add-computers only when more than one host is
					// allowed.
					if (App.nAllowedHostCount > 1)
					{
						notifyIcon.ShowAddComputers();
					}
					else
					{
						notifyIcon.HideAddComputers();
					}
				}
				else
				{
					notifyIcon.HideAddComputers();
				}
			}
			else if (notifyIcon == null)
			{
				// With the service stopped, the icon variant follows whether a viewer is logged
				// in; this window is passed as the owner.
				if (ViewerLoggedIn)
				{
					notifyIcon = new NotifyIcon(NotifyIcon.IconType.eServiceStoppedLoggedIn, this, "");
				}
				else
				{
					notifyIcon = new NotifyIcon(NotifyIcon.IconType.eServiceStoppedNotLoggedIn, this, "");
				}
				notifyIcon.openEvent += OpenCalvaBexFromTray;
				notifyIcon.enableDisableRPCEvent += EnableDisableRPCFromTray;
				notifyIcon.PreferenceRPCEvent += PreferenceFromTray;
				notifyIcon.SendErrorRPCEvent += FeedbackFromTray;
				notifyIcon.closeEvent += CloseApplication;
				notifyIcon.UpdateEvent += UpgradeRemotePC;
				notifyIcon.OpenHostUIEvent += OpenHostUI;
				notifyIcon.OpenStatusUIEvent += OpenStatusWindow;
				notifyIcon.RenameEvent += RenameThisComputer;
				notifyIcon.SetPersonalKeyEvent += SetPersonalKeyFromTray;
				WireSessionMenuItems();
			}
			else
			{
				notifyIcon.ShowOpenCalvaBexButton();
			}
		}

		/// <summary>
		/// Opens the rename flow from the tray. It first checks the network through a lazily
		/// created HostCompactView and stops if there is none; an exception in that check lets it
		/// carry on. With no rename window yet, it reads the stored host description and calls
		/// TrayChangeComputerName, retrying once if that throws. Otherwise it restores and shows
		/// the existing window.
		/// </summary>
		private void RenameThisComputer(object sender, EventArgs args)
		{
			try
			{
				try
				{
					if (hostCompactView == null)
					{
						hostCompactView = new HostCompactView(this);
						RPCSuiteLog.WriteLogFile("24");
					}
					if (!hostCompactView.IsNetWorkAvailable())
					{
						RPCSuiteLog.WriteLogFile("No network, rename not allowing");
						return;
					}
				}
				catch (Exception)
				{
				}
				if (RenameComputer == null)
				{
					// The current description comes from HostDesc.ini through the Unicode-aware
					// reader, so non-ASCII names survive.
					IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
					string hostDesc = iniFileForUnicode.ReadUnicodeData("Host Description", "RegSettings");
					string curHostDesc = string.Empty;
					try
					{
						Window owner = null;
						TrayChangeComputerName(owner, hostDesc, "", ref curHostDesc);
					}
					catch (Exception)
					{
						TrayChangeComputerName(null, hostDesc, "", ref curHostDesc);
					}
					return;
				}
				try
				{
					RenameComputer.Visibility = Visibility.Visible;
					if (RenameComputer.WindowState == WindowState.Minimized)
					{
						RenameComputer.WindowState = WindowState.Normal;
					}
					// A hidden window is shown again, and one that is already visible is brought
					// to the front.
					if (!RenameComputer.IsVisible)
					{
						RenameComputer.Show();
					}
					else
					{
						RenameComputer.Activate();
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Exception @ RenameThisComputer Method [" + ex.ToString() + "]");
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
