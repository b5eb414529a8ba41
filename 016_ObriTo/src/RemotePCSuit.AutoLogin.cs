/*
 * Runs the automatic sign-in for the main window and rebuilds the signed-in view from the result.
 * StartLogin first restarts its background listener threads and checks stored settings. It then
 * settles a machine ID, calls the viewer's login routine and branches on the returned code. A
 * success code reads role flags from the settings file, loads hosts and groups into the tree,
 * starts event threads and shows change toasts. Other codes show a matching error. An exception
 * falls back to SimulateLoggedIn. The `ini` field, `App` static flags, the thread fields and the
 * host lists passed by ref are shared with the rest of the class. Role flags must be read before
 * groups are fetched and before event threads are chosen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Clipboard = System.Windows.Clipboard;
using DataFormat = System.Windows.DataFormat;
using FontFamily = System.Windows.Media.FontFamily;
using ListBox = System.Windows.Controls.ListBox;
using Mouse = System.Windows.Input.Mouse;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Path = System.IO.Path;
using PixelFormat = System.Windows.Media.PixelFormat;
using Size = System.Drawing.Size;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using Window = System.Windows.Window;

namespace ObriTo
{
	public partial class RemotePCSuit : INotifyPropertyChanged
	{
		/// <summary>
		/// When bFromDesktopClick is false, a successful login also records the username and writes
		/// StoredValues.xml. The wait cursor set next is reset to Arrow in the last lines, or
		/// earlier in the exception and inner-catch paths.
		/// </summary>
		public void StartLogin(bool bFromDesktopClick)
		{
			RPCSuiteLog.WriteLogFile("^^ AutoLogin Start");
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			try
			{
				// Every tracked background thread uses this pattern: a thread still alive in the
				// field is aborted before a new one replaces it, so repeated calls keep at most
				// one listener per field.
				if (LogoutEventThread != null && LogoutEventThread.IsAlive)
				{
					LogoutEventThread.Abort();
				}
				LogoutEventThread = new Thread(WaitForLogoutEvent);
				LogoutEventThread.SetApartmentState(ApartmentState.STA);
				LogoutEventThread.Start();
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("exception while AutoLogin - LogoutEventThread [" + ex.ToString() + "]");
			}
			try
			{
				RPCSuiteLog.WriteLogFile("calling - GetFreeTrailDays Thread");
				// This thread is not kept in a field, so each call starts another GetFreeTrailDays
				// run with nothing to abort it.
				Thread thread = new Thread(GetFreeTrailDays);
				if (thread != null)
				{
					thread.SetApartmentState(ApartmentState.STA);
					thread.Start();
				}
			}
			catch (Exception ex2)
			{
				RPCSuiteLog.WriteLogFile("exception while Start AutoLogin- GetFreeTrailDays [" + ex2.ToString() + "]");
			}
			try
			{
				// GetUserType runs before any UI change. The LogoutRequired key is read from the
				// section named after the stored username. A value of "1" ends the method here,
				// before the view is reset.
				GetUserType();
				if (ini.Read("LogoutRequired", ini.Read("Username", "DesktopIconClick")) == "1")
				{
					return;
				}
				// A stored PlanType of "Sub User" is cleared to an empty string.
				if (ini.Read("PlanType", "General Settings") == "Sub User")
				{
					ini.Write("PlanType", string.Empty, "General Settings");
				}
			}
			catch (Exception ex3)
			{
				RPCSuiteLog.WriteLogFile("exception while AutoLogin time - GetUserType [" + ex3.ToString() + "]");
			}
			// Resets search text, the no-host flag and the panels so the login starts from a blank
			// view. App.isFreshLogin stays true until the last line of the method.
			Searchtext = string.Empty;
			App.isFreshLogin = true;
			bool freeTrialExFlag = false;
			NoHostForUser = false;
			ConfigureNowGrid.Visibility = Visibility.Hidden;
			SetupUAccessForNoHost.Visibility = Visibility.Hidden;
			UsernameIntellisense.Visibility = Visibility.Hidden;
			LoggedInGrid.Visibility = Visibility.Hidden;
			// The grid shown here follows bSSOLogin as it was before this call. A successful login
			// recomputes bSSOLogin from the settings file further down.
			if (bSSOLogin)
			{
				LoginGrid.Visibility = Visibility.Hidden;
				SSOLoginGrid.Visibility = Visibility.Visible;
			}
			else
			{
				LoginGrid.Visibility = Visibility.Visible;
				SSOLoginGrid.Visibility = Visibility.Hidden;
			}
			OneTimeRPCGrid.Visibility = Visibility.Hidden;
			ConnectOneTimeRPCGrid.Visibility = Visibility.Hidden;
			// Span 3 is the default. The product checks after the main try block narrow it to 1 or
			// 2 when one-time grids are shown.
			Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
			App.LastReadHostList = string.Empty;
			try
			{
				OldUserLoginText.Visibility = Visibility.Hidden;
				OnlineHoststryingConnection.Clear();
				updatingConnectionStatus = false;
				if (m_rpcViewer == null)
				{
					m_rpcViewer = new RPC_Components.RPCViewer(this);
				}
				RPCSuiteLog.WriteLogFile("RPCSuite : Auto Login : Start");
				string loginUsername = ini.Read("Username", "DesktopIconClick");
				// Long names are cut for the label. A 25-character name shows its first 17
				// characters lowercased plus "...", 20 characters in all. Names of 20 or fewer
				// characters are shown whole, lowercased.
				if (loginUsername.Length > 20)
				{
					string usernameStart = loginUsername.Substring(0, 17);
					UsernameForDisplayLabel.Text = usernameStart.ToLower() + "...";
				}
				else
				{
					UsernameForDisplayLabel.Text = loginUsername.ToLower();
				}
				if (m_rpcViewer != null)
				{
					try
					{
						ClearHostsInTree();
						ServerCommunicator serverCommunicator = new ServerCommunicator(this);
						// MACID is resolved in this order: the field if already set, then the
						// stored "ID" setting, then SetupProductTypeMapping.GetMACAddress, then a
						// random 12-character upper-case string. Each newly derived value is
						// written back as "ID", so later runs reuse it.
						if (string.IsNullOrEmpty(MACID))
						{
							if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
							{
								MACID = SetupProductTypeMapping.GetMACAddress(MACID);
								if (!string.IsNullOrEmpty(MACID))
								{
									ini.Write("ID", MACID, "General Settings");
								}
							}
							else
							{
								MACID = ini.Read("ID", "General Settings").Trim();
							}
						}
						if (string.IsNullOrEmpty(MACID))
						{
							MACID = App.RandomString(12).ToUpper();
							if (!string.IsNullOrEmpty(MACID))
							{
								ini.Write("ID", MACID, "General Settings");
							}
							RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " MACID API failed ..creating 12 digits random number");
						}
						// LoadPoxyDict runs before the login call.
						LoadPoxyDict();
						string strComputerName = string.Empty;
						string viewerListType = string.Empty;
						// Codes 1 and -3 are handled as success. Codes -1, -2, -5, -10, -4, -7,
						// -13 and -14 get their own branches, and any other code is treated as an
						// invalid credential.
						int loginResult = 0;
						if (!bSSOLogin)
						{
							// The non-SSO call passes App.m_LoginPassword, while the SSO variant
							// takes no password. Both fill the online, in-session and offline
							// lists, m_isNewAccount and m_currentHostList by ref.
							loginResult = m_rpcViewer.LoginAndDisplayHostList(MACID, loginUsername, App.m_LoginPassword, ref OnlineList, ref InsessionList, ref OfflineList, ref m_isNewAccount, ref m_currentHostList, strComputerName, viewerListType, freeTrialExFlag, bSSOLogin);
						}
						else
						{
							loginResult = m_rpcViewer.LoginAndDisplayHostListWithSSO(MACID, loginUsername, ref OnlineList, ref InsessionList, ref OfflineList, ref m_isNewAccount, ref m_currentHostList, strComputerName, viewerListType, freeTrialExFlag, bSSOLogin);
						}
						// This first success block handles menu items and OS-dependent worker
						// threads. The next block, with the same condition, does the rest of the
						// signed-in setup.
						if (loginResult == 1 || loginResult == -3)
						{
							Username = ini.Read("Username", "DesktopIconClick");
							try
							{
								optionsToolStripMenuItem.Visibility = Visibility.Visible;
								if (notifyIcon != null)
								{
									notifyIcon.ShowPreferenceMenuItem();
								}
							}
							catch (Exception)
							{
							}
							// A Free User plan is only logged here.
							if (ini.Read("PlanType", "General Settings") == "Free User")
							{
								RPCSuiteLog.WriteLogFile("AutoLogin called plan type : Free User ::  Calling GetUserType to get latest user plan.");
							}
							// These two calls run right before the checks on
							// App.IsWindows10orAbove and App.IsWindows7orAbove that decide whether
							// BHSThread and PrinterInstallThread are restarted.
							IsWindows7andAbove();
							IsWindows10andAbove();
							if (App.IsWindows10orAbove)
							{
								try
								{
									if (BHSThread != null && BHSThread.IsAlive)
									{
										BHSThread.Abort();
									}
									BHSThread = new Thread(DoWork);
									BHSThread.SetApartmentState(ApartmentState.STA);
									BHSThread.Start();
								}
								catch (Exception ex4)
								{
									RPCSuiteLog.WriteLogFile("exception while StartLogin - DoWork [" + ex4.ToString() + "]");
								}
							}
							if (App.IsWindows7orAbove)
							{
								try
								{
									if (PrinterInstallThread != null && PrinterInstallThread.IsAlive)
									{
										PrinterInstallThread.Abort();
									}
									PrinterInstallThread = new Thread(DoPrintDriverWork);
									PrinterInstallThread.SetApartmentState(ApartmentState.STA);
									PrinterInstallThread.Start();
								}
								catch (Exception ex5)
								{
									RPCSuiteLog.WriteLogFile("exception while StartLogin - DoWork [" + ex5.ToString() + "]");
								}
							}
						}
						if (loginResult == 1 || loginResult == -3)
						{
							// The rest of the success path reads and writes through this separate
							// IniFile on "RPCSettings.ini", not through the `ini` field.
							IniFile iniFile = new IniFile("RPCSettings.ini");
							string storedUsername = iniFile.Read("Username", "DesktopIconClick");
							// Each role flag is read from the section named after the stored
							// username and trimmed. Only an exact "1" sets it true; any other
							// value, including empty, sets it false. The four flags are
							// independent, so more than one can be true.
							string settingValue = iniFile.Read("SubUser", storedUsername).Trim();
							if (settingValue == "1")
							{
								App.IsSubUser = true;
							}
							else
							{
								App.IsSubUser = false;
							}
							settingValue = iniFile.Read("SuperAdmin", storedUsername).Trim();
							if (settingValue == "1")
							{
								App.IsSuperAdmin = true;
							}
							else
							{
								App.IsSuperAdmin = false;
							}
							settingValue = iniFile.Read("User", storedUsername).Trim();
							if (settingValue == "1")
							{
								App.IsUser = true;
							}
							else
							{
								App.IsUser = false;
							}
							settingValue = iniFile.Read("SubAdmin", storedUsername).Trim();
							if (settingValue == "1")
							{
								App.IsSubAdmin = true;
							}
							else
							{
								App.IsSubAdmin = false;
							}
							// Login is written as "true" and read back on the next check, so the
							// service-type test below normally runs. RememberAutoLogin is reset to
							// "0".
							iniFile.Write("Login", "true", "DesktopIconClick");
							iniFile.Write("RememberAutoLogin", "0", "General Settings");
							ViewerLoggedIn = true;
							if (iniFile.Read("Login", "DesktopIconClick") == "true")
							{
								settingValue = iniFile.Read("ServiceType", "General Settings").Trim();
								// ServiceType "2" or "3" with ServiceStarted "1" is the
								// service-running test that recurs below. Here it also needs a
								// Free User plan and App.LAccountType() equal to "1" before the
								// AutoLoginEnableAuthentication thread starts.
								if (settingValue == "2" || settingValue == "3")
								{
									if (iniFile.Read("ServiceStarted", "General Settings").Trim() == "1" && iniFile.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
									{
										Thread action = new Thread(AutoLoginEnableAuthentication);
										action.SetApartmentState(ApartmentState.STA);
										action.Start();
									}
								}
							}
							// bSSOLogin is recomputed from the "SSOLOgin" key under the login
							// username's section. Only an exact "1" sets it true.
							if (iniFile.Read("SSOLOgin", loginUsername) == "1")
							{
								bSSOLogin = true;
							}
							else
							{
								bSSOLogin = false;
							}
							try
							{
								// Writing List "0" makes the empty-list text below read "No
								// computers added yet" unless this write fails.
								iniFile.Write("List", "0", "General Settings");
							}
							catch (Exception)
							{
								RPCSuiteLog.WriteLogFile("Unable to Set \"online\" as default tab.");
							}
							// The configure grid is shown only to User or SuperAdmin accounts
							// whose App.ProductName matches the compared name. Other products show
							// the free-trial panel instead. Every other role hides both grids and
							// zeroes the group list margin.
							if (App.IsUser || App.IsSuperAdmin)
							{
								if ("RemotePC" == App.ProductName)
								{
									ConfigureNowGrid.Visibility = Visibility.Visible;
								}
								else
								{
									ConfigureNowGrid.Visibility = Visibility.Hidden;
									ShowFreeTrialWithoutConfigureGrid();
									RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid13");
								}
							}
							else
							{
								ConfigureNowGrid.Visibility = Visibility.Hidden;
								SignUpNowGrid.Visibility = Visibility.Hidden;
								GroupHostListView.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
							}
							string accountStatus = iniFile.Read("AccountStatus", "General Settings");
							// Status "S" shows the upgrade grid, and the ecomflag value picks the
							// text. "Y" offers Reactivate. "S" tells the user to contact the admin
							// and hides the button. "FT", "N" or empty offer Upgrade Now. Any
							// other ecomflag leaves the text unchanged. The free-trial and
							// configure grids are hidden in every case.
							if (accountStatus == "S")
							{
								UpgradeGrid.Visibility = Visibility.Visible;
								iniFile = new IniFile("RPCSettings.ini");
								accountStatus = iniFile.Read("AccountStatus", "General Settings");
								string ecomFlag = iniFile.Read("ecomflag", storedUsername);
								if (ecomFlag == "Y" && accountStatus == "S")
								{
									UpgradeMsg.Text = "Your account has been suspended. In order to continue using the services, reactivate your account.";
									Upgrade.Content = "Reactivate";
								}
								else if (ecomFlag == "FT" || ecomFlag == "S" || string.IsNullOrEmpty(ecomFlag) || ecomFlag == "N")
								{
									if (accountStatus == "S")
									{
										if (ecomFlag == "S" && accountStatus == "S")
										{
											UpgradeMsg.Text = "Your account has been suspended. In order to reactivate your account contact your admin.";
											Upgrade.Visibility = Visibility.Hidden;
										}
										else
										{
											UpgradeMsg.Text = "Your account has been suspended. In order to reactivate and continue using the services, upgrade now.";
											Upgrade.Visibility = Visibility.Visible;
											Upgrade.Content = "Upgrade Now";
										}
									}
								}
								FreeTrialWithoutConfigureGrid.Visibility = Visibility.Hidden;
								FreeTrialGrid.Visibility = Visibility.Hidden;
								ConfigureNowGrid.Visibility = Visibility.Hidden;
							}
							Dictionary<string, string> dictionary = new Dictionary<string, string>();
							string newAccessToken = string.Empty;
							string hostListResponse = string.Empty;
							string b_addressList = string.Empty;
							// The value in key "ViewerAT" of section "AT" is passed to
							// GetHostList. GetHostList fills newAccessToken, hostListResponse and
							// b_addressList by ref. It uses the text in the password box, not
							// App.m_LoginPassword.
							string at = iniFile.Read("ViewerAT", "AT");
							serverCommunicator.GetHostList(at, loginUsername, password.Password, ref newAccessToken, ref hostListResponse, ref b_addressList);
							bool isHostAvailable = false;
							// Parses the host list response into the three status lists and
							// CompleteHostList. It sets isHostAvailable and the two self-computer
							// flags, and fills dictionary with per-host entries that feed the
							// toasts further down.
							m_rpcViewer.PopulateAndDisplayHostList(hostListResponse, ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostList, b_addressList, ref isHostAvailable, ref dictionary, ref bSelfCompterOnline, ref bSelfComputerInsession);
							RPCSuiteLog.WriteLogFile("After PopulateAndDisplayHostList");
							RefreshIcon.Visibility = Visibility.Hidden;
							m_viewerUsername = loginUsername;
							m_viewerPassword = password.Password;
							InitHostTree();
							string subUserSetting = iniFile.Read("SubUser", loginUsername);
							string superAdminSetting = iniFile.Read("SuperAdmin", loginUsername);
							string userSetting = iniFile.Read("User", loginUsername);
							string subAdminSetting = iniFile.Read("SubAdmin", loginUsername);
							// Groups are fetched only when the User setting is exactly "0". An
							// empty value skips the fetch, so lstGroupNameID keeps whatever it
							// held before getGroups2 runs.
							if (userSetting == "0")
							{
								RPCSuiteLog.WriteLogFile("Before FetchGroupsWithHostList");
								lstGroupNameID = FetchGroupsWithHostList(loginUsername);
								RPCSuiteLog.WriteLogFile("After FetchGroupsWithHostList");
							}
							RPCSuiteLog.WriteLogFile("Before getGroups2");
							// The group collection becomes the list view's source. An empty result
							// switches to the flat list panel with the no-computers text.
							Ent_ObsColGrpHostListData = getGroups2(lstGroupNameID, "", "");
							GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
							RPCSuiteLog.WriteLogFile("After getGroups2");
							CheckForExpandTreeViewItem("");
							GroupGrid.Visibility = Visibility.Visible;
							ListGrid.Visibility = Visibility.Hidden;
							LoggedInGrid.Visibility = Visibility.Visible;
							ComputersLoadGrid.Visibility = Visibility.Hidden;
							GroupHostListView.Visibility = Visibility.Visible;
							GroupHostListView.Items.Refresh();
							Refresh(GroupHostListView);
							if (Ent_ObsColGrpHostListData.Count == 0)
							{
								EmptyList.Visibility = Visibility.Visible;
								HostListView.Visibility = Visibility.Hidden;
								GroupHostListView.Visibility = Visibility.Hidden;
								ListGrid.Visibility = Visibility.Visible;
								GroupGrid.Visibility = Visibility.Hidden;
								if (iniFile.Read("List", "General Settings") == "0")
								{
									NoListContent = "No computers added yet";
								}
								else
								{
									NoListContent = "No computers";
								}
							}
							settingValue = iniFile.Read("ServiceType", "General Settings").Trim();
							// These listener threads start only when the service-running test
							// fails. SuperAdmin accounts also get the personal-key listener.
							// Accounts that are not User also get the group delete, add and rename
							// listeners.
							if ((settingValue != "2" && settingValue != "3") || iniFile.Read("ServiceStarted", "General Settings").Trim() != "1")
							{
								if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
								{
									SuiteWebsocketForRefreshThread.Abort();
								}
								SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
								SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
								SuiteWebsocketForRefreshThread.Start();
								if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
								{
									AccessTokenCheckThread.Abort();
								}
								AccessTokenCheckThread = new Thread(CheckIfATValidThread);
								AccessTokenCheckThread.SetApartmentState(ApartmentState.STA);
								AccessTokenCheckThread.Start();
								if (SuitePingThread != null && SuitePingThread.IsAlive)
								{
									SuitePingThread.Abort();
								}
								SuitePingThread = new Thread(StartPingForProxies);
								SuitePingThread.SetApartmentState(ApartmentState.STA);
								SuitePingThread.Start();
								if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
								{
									RemoveHostReceiveEventthread.Abort();
								}
								RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
								RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
								RemoveHostReceiveEventthread.Start();
								if (App.IsSuperAdmin)
								{
									if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
									{
										ChangePersonalKeyEventThread.Abort();
									}
									ChangePersonalKeyEventThread = new Thread(WaitForPersonalKeyChangeEvent);
									ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
									ChangePersonalKeyEventThread.Start();
								}
								if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
								{
									EndSessionReceiveEventthread.Abort();
								}
								EndSessionReceiveEventthread = new Thread(EndSessionReceiveEvent);
								EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
								EndSessionReceiveEventthread.Start();
								if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
								{
									RenameReceiveEventthread.Abort();
								}
								RenameReceiveEventthread = new Thread(RenameHostReceiveEvent);
								RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
								RenameReceiveEventthread.Start();
								if (!App.IsUser)
								{
									if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
									{
										DeleteGroupEventThread.Abort();
									}
									DeleteGroupEventThread = new Thread(DeleteGroupBroadcastEvent);
									DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
									DeleteGroupEventThread.Start();
									if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
									{
										AddGroupEventThread.Abort();
									}
									AddGroupEventThread = new Thread(AddGroupBroadcastEvent);
									AddGroupEventThread.SetApartmentState(ApartmentState.STA);
									AddGroupEventThread.Start();
									if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
									{
										RenameGroupEventThread.Abort();
									}
									RenameGroupEventThread = new Thread(RenameGroupBroadcastEvent);
									RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
									RenameGroupEventThread.Start();
								}
								if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
								{
									SendMessageToHostEventthread.Abort();
								}
								SendMessageToHostEventthread = new Thread(SendMessageToHostEvent);
								SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
								SendMessageToHostEventthread.Start();
							}
							// The email rename and remove listeners and the account-status
							// listener start on every success, whatever the service state.
							if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
							{
								RenameEmailEventthread.Abort();
							}
							RenameEmailEventthread = new Thread(RenameMailEvent);
							RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
							RenameEmailEventthread.Start();
							if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
							{
								RemoveEmailEventthread.Abort();
							}
							RemoveEmailEventthread = new Thread(RemoveMailEvent);
							RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
							RemoveEmailEventthread.Start();
							try
							{
								if (AccountStatusChangeEventThread != null && AccountStatusChangeEventThread.IsAlive)
								{
									AccountStatusChangeEventThread.Abort();
								}
								AccountStatusChangeEventThread = new Thread(WaitForAccountStatusChangeEvent);
								AccountStatusChangeEventThread.SetApartmentState(ApartmentState.STA);
								AccountStatusChangeEventThread.Start();
							}
							catch (Exception ex6)
							{
								RPCSuiteLog.WriteLogFile("exception while AutoLogin - AccountStatusChangeEventThread [" + ex6.ToString() + "]");
							}
							// Resets the selected list caption and runs CompleteListCheck on the
							// loaded hosts.
							SelectedListName.Text = "Always-ON Remote Access";
							CompleteListCheck();
							// The tray icon gets state 2 when the service is running and InSession
							// is "1", state 1 when it is running otherwise, and state 0 when the
							// service-running test fails.
							if (notifyIcon != null)
							{
								settingValue = iniFile.Read("ServiceType", "General Settings").Trim();
								if ((settingValue == "2" || settingValue == "3") && iniFile.Read("ServiceStarted", "General Settings").Trim() == "1")
								{
									GroupHostListView.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
									if (iniFile.Read("InSession", "General Settings") == "1")
									{
										notifyIcon.UpdateNotifyIcon(2);
									}
									else
									{
										notifyIcon.UpdateNotifyIcon(1);
									}
								}
								else
								{
									notifyIcon.UpdateNotifyIcon(0);
								}
							}
							// Toasts are shown only when Notify is "1". At most two entries are
							// shown, because the counter is raised before the test and the third
							// pass breaks. A key over 10 characters is cut to 9 plus "...": a
							// 12-character name shows 9 characters then "...".
							if (dictionary.Count > 0 && iniFile.Read("Notify", "General Settings") == "1")
							{
								ChangeListQueue.Clear();
								int shownCount = 0;
								foreach (KeyValuePair<string, string> item in dictionary)
								{
									shownCount++;
									if (shownCount > 2)
									{
										break;
									}
									string shownName = string.Empty;
									shownName = ((item.Key.Length <= 10) ? item.Key : (item.Key.Substring(0, 9) + "..."));
									string changeNotice = shownName + " is " + item.Value;
									ChangeListQueue.Enqueue(changeNotice);
								}
								while (ChangeListQueue.Count > 0)
								{
									// msg is declared inside the loop, so each toast thread
									// captures its own text. Each thread shows its popup through
									// the Dispatcher, sleeps 5000 ms off the UI thread, then
									// closes it through the Dispatcher.
									string msg = ChangeListQueue.Dequeue();
									new Thread((ThreadStart)delegate
									{
										ToastPopUp_New toastPopUp = null;
										base.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
										{
											toastPopUp = new ToastPopUp_New("", msg, NotificationType.Information, true, false);
											toastPopUp.Show();
										}));
										Thread.Sleep(5000);
										base.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
										{
											toastPopUp.Close();
											toastPopUp = null;
										}));
									}).Start();
								}
								Thread.Sleep(10);
							}
							try
							{
								// The Contains check keeps each username in the list once. The
								// file written holds a Data root with SessionIDs and Usernames
								// children and is saved under App.dataPath. Any failure here is
								// swallowed.
								if (!bFromDesktopClick)
								{
									if (!StoredUsernameCompleteList.Contains(loginUsername))
									{
										StoredUsernameCompleteList.Add(loginUsername);
									}
									string xmlfile = AppDomain.CurrentDomain.BaseDirectory;
									xmlfile = App.dataPath;
									XElement xelement = new XElement("Data", new XElement("SessionIDs", from emp in StoredSessionIDCompleteList
																										select new XElement("sessionID", emp)));
									xelement.Add(new XElement("Usernames", from emp in StoredUsernameCompleteList
																			select new XElement("Username", emp)));
									xelement.Save(xmlfile + "StoredValues.xml");
								}
							}
							catch (Exception)
							{
							}
							LoggedInLabel.Visibility = Visibility.Visible;
							LoginLabel.Visibility = Visibility.Hidden;
							UsernameIntellisense.Visibility = Visibility.Hidden;
							LogoutMenu.Visibility = Visibility.Visible;
							RPCSuiteLog.WriteLogFile("RPCSuite : AutoLogin : Success");
							// Accounts that are neither User nor SubUser get the add-group icon,
							// the groups header and an expand-icon margin of 415. SubUser accounts
							// get 360 in the next block. User accounts hide the expand icon and
							// move the refresh icon margin to 50.
							if (!App.IsUser && !App.IsSubUser)
							{
								AddGroupIcon.Visibility = Visibility.Visible;
								TBLine.Visibility = Visibility.Visible;
								AllComputerList.Header = "All Computers / Groups";
								ExpandCollapseIcon.Margin = new Thickness(415.0, -3.0, 0.0, 11.0);
							}
							else
							{
								AddGroupIcon.Visibility = Visibility.Hidden;
								TBLine.Visibility = Visibility.Hidden;
								AllComputerList.Header = "All Computers";
							}
							if (!App.IsUser)
							{
								ExpandCollapseIcon.Visibility = Visibility.Visible;
								RefreshIcon.Margin = new Thickness(0.0, 0.0, 20.0, 12.0);
								if (App.IsSubUser)
								{
									ExpandCollapseIcon.Margin = new Thickness(360.0, -3.0, 0.0, 11.0);
								}
							}
							else
							{
								ExpandCollapseIcon.Visibility = Visibility.Hidden;
								RefreshIcon.Margin = new Thickness(0.0, 0.0, 50.0, 12.0);
							}
						}
						else if (loginResult == -1)
						{
							LoginErrorText.Text = "Make sure you are connected to the internet";
							LoginErrorText.Visibility = Visibility.Visible;
							RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " No Internet Connection");
						}
						else if (loginResult == -2)
						{
							LoginErrorText.Text = "Please download an older version of RemotePC for using this account.";
							LoginErrorText.Visibility = Visibility.Visible;
							RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Please download an older version of RemotePC for using this account.");
						}
						else if (loginResult == -5)
						{
							LoginErrorText.Text = "";
							LoginErrorText.Visibility = Visibility.Hidden;
							OldUserLoginText.Visibility = Visibility.Visible;
							RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Old User Account");
						}
						else
						{
							if (loginResult == -10)
							{
								// Code -10 starts HandleAccountCancelMsg on its own thread and
								// returns at once. The product-grid block, GeneralRefreshForXaml,
								// UpdateAllowWindowsLogin and the cursor reset at the end are not
								// reached.
								new Thread(HandleAccountCancelMsg).Start();
								return;
							}
							if (loginResult == -4)
							{
								// Code -4 swaps a visible configure grid for the sign-up grid and
								// writes Login "false", so a later run does not treat the user as
								// logged in. It also clears App.HasPasswordChanged.
								if (ConfigureNowGrid.Visibility == Visibility.Visible)
								{
									ConfigureNowGrid.Visibility = Visibility.Hidden;
									SignUpNowGrid.Visibility = Visibility.Visible;
								}
								LoginErrorText.Text = "Invalid email address or password";
								LoginErrorText.Visibility = Visibility.Visible;
								RPCSuiteLog.WriteLogFile("RemotePCSuite : AUTHENTICATION FAILED Show login page.");
								ini.Write("Login", "false", "DesktopIconClick");
								App.HasPasswordChanged = false;
							}
							else if (loginResult == -7)
							{
								RPCSuiteLog.WriteLogFile("2FA : 2Factor authentication popup win closed.");
							}
							else if (loginResult == -13)
							{
								RPCSuiteLog.WriteLogFile("2FA : 2Factor authentication was disabled.");
								LoginErrorText.Visibility = Visibility.Visible;
								LoginErrorText.Text = "Two-step verification has been disabled for this account. Try logging in again.";
							}
							else if (loginResult == -14)
							{
								RPCSuiteLog.WriteLogFile("parent account free trail expired");
								LoginErrorText.Visibility = Visibility.Visible;
								// Code -14 sets the same message on both the normal and the SSO
								// error labels, because either login grid may be the one on
								// screen.
								SSOLoginErrorText.Visibility = Visibility.Visible;
								LoginErrorText.Text = "Parent account free trial expired.";
								SSOLoginErrorText.Text = "Parent account free trial expired.";
							}
							else if (App.HasPasswordChanged)
							{
								InitHostTree();
								LogoutMenu.Visibility = Visibility.Visible;
								GeneralRefreshForXaml();
								RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Invalid Email or password - Auto login - password changed");
							}
							else
							{
								if (ConfigureNowGrid.Visibility == Visibility.Visible)
								{
									ConfigureNowGrid.Visibility = Visibility.Hidden;
									SignUpNowGrid.Visibility = Visibility.Visible;
								}
								LoginErrorText.Text = "Invalid email address or password";
								LoginErrorText.Visibility = Visibility.Visible;
								RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " Invalid Email or password");
							}
						}
					}
					catch (Exception ex8)
					{
						// When login throws, SimulateLoggedIn is tried. If it also throws, the
						// stored Login flag is cleared and the fields for the active mode are
						// emptied. A server error is then shown and the SSO button re-enabled.
						// Both outcomes return before the product-grid block and the final
						// refresh.
						Mouse.OverrideCursor = null;
						string exceptionText = string.Empty;
						exceptionText = ex8.ToString();
						RPCSuiteLog.WriteLogFile("RPCSuite : Login : Failed : Simulating Login due to: " + exceptionText);
						try
						{
							SimulateLoggedIn();
						}
						catch (Exception ex9)
						{
							ini.Write("Login", "false", "DesktopIconClick");
							if (!bSSOLogin)
							{
								password.Password = "";
								username.Text = "";
								username.Focus();
							}
							else
							{
								ssousername.Text = "";
								ssousername.Focus();
							}
							Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
							App.isFreshLogin = false;
							GeneralRefreshForXaml();
							string logMessage = "RPCSuite : Login : Failed : Exception {0}";
							logMessage = string.Format(logMessage, ex9.ToString());
							RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " " + logMessage);
							LoginErrorText.Visibility = Visibility.Visible;
							LoginErrorText.Text = "Unable to connect to RemotePC server. Try again.";
							EnableSSOLoginButton();
						}
						return;
					}
				}
			}
			catch (Exception ex10)
			{
				// The finally block hides the username suggestions whether the login block
				// finished, returned or threw.
				RPCSuiteLog.WriteLogFile("ERROR in Start Login : " + ex10.Message + Environment.NewLine + ex10.StackTrace);
			}
			finally
			{
				UsernameIntellisense.Visibility = Visibility.Hidden;
			}
			try
			{
				// Lays out the one-time grids from App.ProductName, ecomflag and AccountStatus,
				// read through the `ini` field. A span of 1 leaves room for both one-time grids; a
				// span of 2 leaves room for the connect grid only.
				string xxAccountStatus = ini.Read("AccountStatus", "General Settings");
				string xxEmail = ini.Read("Username", "DesktopIconClick");
				string ecomFlag = ini.Read("ecomflag", xxEmail);
				if ("RemotePC" == App.ProductName)
				{
					if (ecomFlag == "Y" && LoginGrid.Visibility == Visibility.Collapsed)
					{
						if ("RemotePC" == App.ProductName)
						{
							OneTimeRPCGrid.Visibility = Visibility.Visible;
							ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
							Grid.SetColumnSpan(AlwaysOnRPCGrid, 1);
						}
						else if ("RPCViewer" == App.ProductName)
						{
							OneTimeRPCGrid.Visibility = Visibility.Hidden;
							ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
							Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
						}
					}
					else if (ecomFlag == "S" && xxAccountStatus == "Y" && LoginGrid.Visibility == Visibility.Collapsed)
					{
						if ("RemotePC" == App.ProductName)
						{
							OneTimeRPCGrid.Visibility = Visibility.Visible;
							ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
							Grid.SetColumnSpan(AlwaysOnRPCGrid, 1);
						}
						else if ("RPCViewer" == App.ProductName)
						{
							OneTimeRPCGrid.Visibility = Visibility.Hidden;
							ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
							Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
						}
					}
				}
				else if ("RPCViewer" == App.ProductName)
				{
					// The second product branch makes the same grid changes through
					// Dispatcher.Invoke.
					if (ecomFlag == "Y" && LoginGrid.Visibility == Visibility.Collapsed)
					{
						Dispatcher.Invoke(delegate
						{
							OneTimeRPCGrid.Visibility = Visibility.Hidden;
							ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
							Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
						});
					}
					else if (ecomFlag == "S" && xxAccountStatus == "Y" && LoginGrid.Visibility == Visibility.Collapsed)
					{
						Dispatcher.Invoke(delegate
						{
							OneTimeRPCGrid.Visibility = Visibility.Hidden;
							ConnectOneTimeRPCGrid.Visibility = Visibility.Visible;
							Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
						});
					}
				}
			}
			catch (Exception)
			{
				// A failure in the layout block only resets the cursor, so the closing steps below
				// still run.
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
			// Closing steps on every path that gets this far: refresh the bindings, apply the
			// Windows-login setting for auto-login, restore the arrow cursor and end the
			// fresh-login phase.
			GeneralRefreshForXaml();
			UpdateAllowWindowsLogin(autoLogin: true);
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			App.isFreshLogin = false;
		}
	}
}
