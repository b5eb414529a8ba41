/*
 * Handles the click that launches an unattended file-transfer session, plus the small sign-up,
 * suggestion-list and hover handlers of the main window. The launch handler reads account, trial
 * and per-machine lockout values from the shared `ini` store. It takes the clicked row's
 * `GroupListDataModel` from the element's DataContext and collects a host key and/or Windows
 * login, prompting through `EnterHostKey` when needed. It then writes per-machine settings back to
 * `ini` and starts the transfer executable with one space-separated string of positional, mostly
 * encrypted arguments. The hover handlers only swap the override cursor or icon images, and they
 * leave the cursor alone while the window shows the wait cursor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObriTo.Common;
using ObriTo.Properties;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace ObriTo
{
	public partial class RemotePCSuit : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Checks account, trial, suspension and lockout state, gathers a key or Windows login,
		/// then starts ObbeZa.exe with positional encrypted arguments. Any exception is logged
		/// and the cursor restored.
		/// </summary>
		private void UnAttendedFT_Click(object sender, RoutedEventArgs e)
		{
			// Passed as the ref flag of the last `ConvertToBase64` calls, including the one that
			// builds the final timestamp key.
			bool bres = false;
			try
			{
				RPCSuiteLog.WriteLogFile("Unattend FT started");
				Cursor = Cursors.Wait;
				// Stays empty unless a session is actually launched, so the timestamp written at
				// the end is keyed to the launched machine's name only after a launch.
				string fncHostName = string.Empty;
				string acStatus = string.Empty;
				string FreeTrail = string.Empty;
				acStatus = ini.Read("AccountStatus", "General Settings");
				fncHostName = string.Empty;

				// The trial-days value is read from a section whose name is the username stored
				// under the DesktopIconClick key; "0" sends the user to the upgrade dialog.
				FreeTrail = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
				if (acStatus != "S" || string.IsNullOrEmpty(acStatus))
				{
					if (FreeTrail != "0")
					{
						if (ini.Read("AccountStatus", "General Settings") != "S")
						{
							OnlineGridExpanded = false;
							GroupListDataModel Group;
							// Both the lockout check and the launch work on the row model bound to
							// the clicked element, not on a lookup by name.
							Group = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
							if (Group.BlockMessage != "1")
							{
								try
								{
									// Check whether connecting to the machine is still blocked after failed attempts
									string failedAttempts = ini.Read("ConnectAllowTime", Group.MachineName);
									if (!string.IsNullOrEmpty(failedAttempts))
									{
										// The stored value is split on '|' and only its first
										// field, a date-time string, is used.
										string[] failedAttemptsParts = failedAttempts.Split(new char[]
										{
									'|'
										});
										if (!string.IsNullOrEmpty(failedAttemptsParts[0]))
										{
											DateTime failedCountTime = Convert.ToDateTime(failedAttemptsParts[0]);
											// `Compare` returns -1 when now is earlier than the
											// stored time, so the machine is still locked out.
											if (DateTime.Compare(DateTime.Now, failedCountTime) == -1)
											{
												// For example, an unlock time 90.4 seconds ahead
												// gives `Diff` 90.4, and `Convert.ToInt32` rounds it
												// to 90 for `BlockTime` to turn into the message
												// text.
												double Diff = (failedCountTime - DateTime.Now).TotalSeconds;
												string Remaining = BlockTime(Convert.ToInt32(Diff), Group.MachineName);
												Group.ErrorHostKey = Remaining;
												Group.ShowErrorHostKey = Visibility.Visible;
												// Height 48 and the negative top margin make room in
												// the row for the error line; a successful launch
												// later puts them back to 32 and -30.
												Group.GridHeight = 48;
												Group.ConnectMachineNameMargiin = new Thickness(30, -38, 0, 10);
												Group.ConnectionStatus = string.Empty;

												// Fields are zero-padded to a fixed width, e.g. 9:05
												// contributes "0905", as the connect click reads it.
												string connectNotAllow = System.DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
												bool bComp2 = false;
												ini.Write("UnattendedFTLaunch", connectNotAllow, Utilities.ConvertToBase64(fncHostName, ref bComp2));
											}
											else
											{
												bool rs234 = false;
												// An expired lockout is cleared under the Base64
												// form of the machine name, the same section name
												// the lockout is read from.
												ini.Write("ConnectAllowTime", string.Empty, Utilities.ConvertToBase64(Group.MachineName, ref rs234));
											}
											// Once a timestamp is present this returns either way,
											// so a lockout click never launches, even after the
											// entry has just expired. A parse failure goes to the
											// catch below and continues to the launch path
											// instead.
											return;
										}
									}
								}
								catch (Exception ex)
								{
									RPCSuiteLog.WriteLogFile("Exception @ UnAttened FT, showing many attempts failed case [" + ex.ToString() + "]");
								}
								OnlineGridExpanded = false;
								if (ini.Read("VPN", "General Settings") != "1")
								{
									GroupListDataModel Group1;
									// This is the same DataContext cast as `Group`, so `Group1`
									// and `Group` refer to one row object.
									Group1 = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;

									// The typed key is taken from the visual tree: the first
									// `PasswordBox` named HostKeyBox whose row has the same
									// machine name supplies the password.
									foreach (PasswordBox pp in FindVisualChildren<PasswordBox>(this))
									{
										if (pp.Name == "HostKeyBox" && ((GroupListDataModel)pp.DataContext).MachineName == Group1.MachineName)
										{
											Group1.HostKey = pp.Password;
											break;
										}
									}
									bool bRes = false;

									bool bOSPass = false;
									// The loop runs at most twice. A failed length check continues
									// only while `bOSPass` is false and sets it true first, so a
									// second failure, or a failure after any prompt, returns.
									while (true)
									{
										// If OS credentials are valid, clear the stored ones so the new ones are used
										if (ini.Read("FTOSCred Valid", "General Settings") == "1")
										{
											Group1.HostKey = string.Empty;
											Group1.HostOSUser = string.Empty;
											Group1.HostOSPass = string.Empty;
											string hostname = Group1.MachineName;
											// The description entry is reset on a separate thread,
											// so the click handler does not wait for it.
											System.Threading.Thread t2 = new System.Threading.Thread(() =>
											{
												ObriTo.Common.CommonUtilityFunctions.AddToHostDescriptionXML(hostname, "", "", "");
											});
											t2.Start();
										}
										VerifyStoredCred(Group1);
										// A prompt is needed when the app runs as a user, when key
										// changes are allowed but no key is set, or when Windows
										// login is allowed and both OS fields are empty.
										if (App.IsUser || (Group1.AllowPasswordChange == "1" && (Group1.HostKey == null || Group1.HostKey.Trim() == "") || (Group1.AllowWindowsLogin == "1" && string.IsNullOrEmpty(Group1.HostOSUser) && string.IsNullOrEmpty(Group1.HostOSPass))))
										{
											RPCSuiteLog.WriteLogFile("User / Super Admin, Set the personal key, asking personal key for connect");
											Mouse.OverrideCursor = Cursors.Arrow;
											bConnectClick = true;
											// `EnterHostKey` returns key, OS user and OS password
											// in slots 0 to 2, and "true" in slot 3 when the entry
											// was accepted.
											string[] str = new string[4];
											bool bKeyAsked = false;
											if (string.IsNullOrEmpty(Group1.HostKey))
											{
												if (Group1.AllowPasswordChange == "1" || App.IsUser)
												{
													if ((Group1.AllowWindowsLogin == "1") && string.IsNullOrEmpty(Group1.HostOSUser) && string.IsNullOrEmpty(Group1.HostOSPass))
													{
														bOSPass = true;
														bKeyAsked = true;
														// Mode "2" asks for both a key and a Windows login.
														// It is used when key changes and Windows login are
														// both allowed and nothing is stored.
														string j0 = "2";
														str = EnterHostKey(Group1.MachineName, "", ref bRes, j0, Group1.MachineOS);
														if (str[3] == "true")
														{
															Group1.HostKey = str[0];
															Group1.HostOSUser = str[1];
															Group1.HostOSPass = str[2];
														}
													}
												}
											}

											// Mode "1" runs only if mode "2" was not shown, and
											// asks for the key when no OS credentials are stored.
											if (!bKeyAsked && string.IsNullOrEmpty(Group1.HostKey))
											{
												if (Group1.AllowPasswordChange == "1" || App.IsUser)
												{
													if (string.IsNullOrEmpty(Group1.HostOSUser) && string.IsNullOrEmpty(Group1.HostOSPass))
													{
														bOSPass = true;
														string j0 = "1";
														str = EnterHostKey(Group1.MachineName, "", ref bRes, j0, Group1.MachineOS);
														if (str[3] == "true")
														{
															Group1.HostKey = str[0];
															Group1.HostOSUser = str[1];
															Group1.HostOSPass = str[2];
														}
													}
												}
											}
											if (!App.IsUser)
											{
												if (Group1.AllowPasswordChange == "0" || string.IsNullOrEmpty(Group1.AllowPasswordChange))
												{

													// Without permission to change keys, an admin's key
													// is always discarded here, and mode "0" only asks
													// for a Windows login when that is allowed.
													Group1.HostKey = string.Empty;
													if ((string.IsNullOrEmpty(Group1.HostOSUser) && string.IsNullOrEmpty(Group1.HostOSPass) && Group1.AllowWindowsLogin == "1" && string.IsNullOrEmpty(Group1.HostKey)))
													{
														bOSPass = true;
														string j0 = "0";
														str = EnterHostKey(Group1.MachineName, "", ref bRes, j0, Group1.MachineOS);
														if (str[3] == "true")
														{
															Group1.HostKey = str[0];
															Group1.HostOSUser = str[1];
															Group1.HostOSPass = str[2];
														}
													}
												}
											}
										}
										// `bRes` is set through the ref parameter of
										// `EnterHostKey`; when it is true, the handler ends
										// without launching.
										if (bRes)
										{
											Cursor = Cursors.Arrow;
											return;
										}

										// A blank key, or an admin without key-change permission,
										// falls back to "0000". The ispkdefault flag under the
										// machine ID records whether the default key was used.
										if (Group1.HostKey == null || Group1.HostKey.Trim() == "" || ((!App.IsUser) && (Group1.AllowPasswordChange == "0")))
										{
											Group1.HostKey = "0000";
											bool bcomp = false;
											ini.Write("ispkdefault", @"true", Group1.MachineID);
										}
										else
										{
											bool bcomp = false;
											ini.Write("ispkdefault", "false", Group1.MachineID);
										}

										// Accepted keys are 2 to 25 characters long, so the "0000"
										// default always passes.
										if (Group1.HostKey.Length <= 25 && Group1.HostKey.Length >= 2)
										{
											break;
										}
										else
										{
											Group1.ErrorHostKey = ObriTo.Properties.strings.String_EnterValidKey;
											Group1.ShowErrorHostKey = Visibility.Visible;
											// The stored description entry is reset before the
											// retry or exit.
											ObriTo.Common.CommonUtilityFunctions.AddToHostDescriptionXML(Group1.MachineName, "", "", "");
											if (!bOSPass)
											{
												bOSPass = true;
												continue;
											}
											Cursor = Cursors.Arrow;
											return;
										}
									}

									string UnattendedUsername = Group1.UserTopic;
									string AccessControlPanel = string.Empty;
									string Temp1 = string.Empty;
									string Temp2 = string.Empty;
									string Temp3 = string.Empty;
									string ENCRYPTED_MACHINE_ID = string.Empty;
									string ENCRYPTED_FIXED_PORT3 = string.Empty;
									string ENCRYPTED_FIXED_PORT4 = string.Empty;
									string FT_MACHINE_NAME = string.Empty;
									string ENCRYPT_FIXED_PORT0 = string.Empty;
									string ENCRYPT_FIXED_PORT1 = string.Empty;
									string encryptedWebBrokerUrl = string.Empty;
									string encryptedHostIpAddress = string.Empty;
									string encryptedHostVersion = string.Empty;
									string encryptedHostOsUser = string.Empty;
									string encryptedHostOsPass = string.Empty;

									if (string.IsNullOrEmpty(Group1.HostIPAddress))
									{
										RPCSuiteLog.WriteLogFile("hostIP null - UnattendFT - so setting [1.1.1.1]");
										// A placeholder address keeps the first positional
										// argument from being empty.
										Group1.HostIPAddress = "1.1.1.1";
									}

									SaveBestProxy(Group1.HostProxyAddress, Group1.MachineName, Group1.MachineID);
									try
									{

										if (!String.IsNullOrEmpty(Group1.HostPublicIP))
										{
											// Only the part before the first ':' is kept, so a
											// "host:port" value is stored as "host" under both the
											// Base64 name section and the machine-ID section.
											String temppublicip = Group1.HostPublicIP.Split(':')[0];
											bool bres1234 = false;
											ini.Write("hostpublicIP", temppublicip, Utilities.ConvertToBase64(Group1.MachineName, ref bres1234));
											ini.Write("hostpublicIP", temppublicip, Group1.MachineID);
										}
										else
											RPCSuiteLog.WriteLogFile("Host public ip empty");
									}
									catch (Exception Ex)
									{
										RPCSuiteLog.WriteLogFile("Exception @ hostgetting public ip [" + Ex.ToString() + "]");
									}

									bool bComp = false;

									EncryptPasswords(UnattendedUsername, ref Temp2);

									EncryptPasswords(Group1.MachineID, ref ENCRYPTED_MACHINE_ID);

									int hostVer = Convert.ToInt32(Group1.HostVersion.Replace(".", ""));
									// Hosts at or above the per-OS-code thresholds get the key
									// through `Utilities.EncryptHostKey`; older hosts get the
									// general `EncryptPasswords` form.
									if ((Group1.MachineOS.ToString() == "1" && hostVer >= 7649) || (Group1.MachineOS.ToString() == "2" && hostVer >= 7634) || (Group1.MachineOS.ToString() == "6" && hostVer >= 440))
									{
										Utilities.EncryptHostKey(Group1.HostKey, ref AccessControlPanel);
									}
									else
										EncryptPasswords(Group1.HostKey, ref AccessControlPanel);

									string MachineNameCheck = string.Empty;
									// With `Flag5` "1", the settings are stored only under the
									// Base64 machine name, and the name argument is the encrypted
									// Base64 form.
									if (Group1.Flag5 == "1")
									{
										ini.Write("HostOSDetails", Group1.HostOSDetail, Utilities.ConvertToBase64(Group1.MachineName, ref bComp));
										ini.Write("flag5", Group1.Flag5, Utilities.ConvertToBase64(Group1.MachineName, ref bComp));
										ini.Write("HostOS", Group1.MachineOS.ToString(), Utilities.ConvertToBase64(Group1.MachineName, ref bres));
										MachineNameCheck = Utilities.ConvertToBase64(Group1.MachineName, ref bres);

										ini.Write("UnicodeHD", "1", Group1.MachineID);
										EncryptPasswords(MachineNameCheck, ref Temp3);
									}
									else if (Utilities.IsSpecialCharacter(Group1.MachineName, ref bres))
									{
										ini.Write("HostOS", Group1.MachineOS.ToString(), Utilities.ConvertToBase64(Group1.MachineName, ref bres));
										ini.Write("UnicodeHD", "1", Group1.MachineID);
										ini.Write("HostOSDetails", Group1.HostOSDetail, Utilities.ConvertToBase64(Group1.MachineName, ref bres));
										ini.Write("flag5", Group1.Flag5, Utilities.ConvertToBase64(Group1.MachineName, ref bres));
										ini.Write("HostOS", Group1.MachineOS.ToString(), Group1.MachineID);
										ini.Write("UnicodeHD", "1", Group1.MachineID);
										ini.Write("HostOSDetails", Group1.HostOSDetail, Group1.MachineID);
										ini.Write("flag5", Group1.Flag5, Group1.MachineID);
										MachineNameCheck = Group1.MachineName;
										EncryptPasswords(Group1.MachineName, ref Temp3);
									}
									else
									{
										// Plain names get their settings under the name itself and
										// under the machine ID, with UnicodeHD "0".
										ini.Write("HostOS", Group1.MachineOS.ToString(), Group1.MachineName);
										ini.Write("HostOSDetails", Group1.HostOSDetail, Group1.MachineName);
										ini.Write("flag5", Group1.Flag5, Group1.MachineName);
										ini.Write("UnicodeHD", "0", Group1.MachineID);
										ini.Write("HostOS", Group1.MachineOS.ToString(), Group1.MachineID);
										ini.Write("UnicodeHD", "0", Group1.MachineID);
										ini.Write("HostOSDetails", Group1.HostOSDetail, Group1.MachineID);
										ini.Write("flag5", Group1.Flag5, Group1.MachineID);
										MachineNameCheck = Group1.MachineName;
										EncryptPasswords(Group1.MachineName, ref Temp3);
									}

									EncryptPasswords("3", ref ENCRYPTED_FIXED_PORT3);


									EncryptPasswords("4", ref ENCRYPTED_FIXED_PORT4);

									bool requestGetwayWorking = false;
									// The ref flag reports whether the Base64 conversion
									// succeeded. Only then is the Base64 form encrypted as the
									// last name argument; otherwise the plain name is used.
									string machineMacAddress = Utilities.ConvertToBase64(Group1.MachineName, ref requestGetwayWorking);
									if (requestGetwayWorking)
									{
										EncryptPasswords(machineMacAddress, ref FT_MACHINE_NAME);
									}
									else
									{
										EncryptPasswords(Group1.MachineName, ref FT_MACHINE_NAME);
									}
									EncryptPasswords("0", ref ENCRYPT_FIXED_PORT0);
									EncryptPasswords("1", ref ENCRYPT_FIXED_PORT1);
									EncryptPasswords(ini.Read("WB", "Broker"), ref encryptedWebBrokerUrl);
									EncryptPasswords(Group1.HostIPAddress, ref encryptedHostIpAddress);
									EncryptPasswords(Group1.HostVersion, ref encryptedHostVersion);
									EncryptPasswords(Group1.HostOSUser, ref encryptedHostOsUser);
									EncryptPasswords(Group1.HostOSPass, ref encryptedHostOsPass);

									// The argument order is: host IP, "0", the LAN pair, username,
									// machine ID, machine name, key, host version, broker URL,
									// Base64-or-plain name, the ViewerAT value, OS user and OS
									// password, 14 positions in all. The receiver reads them by
									// position.
									Temp1 += encryptedHostIpAddress;//encrypted hostip
									Temp1 += " ";
									Temp1 += ENCRYPT_FIXED_PORT0;//port 0
									Temp1 += " ";
									// With LAN enabled, the pair is the encrypted "1" and "3";
									// otherwise it is the encrypted "0" and "4".
									if (ini.Read("EnableLan", "Network Settings") == "1")
									{
										Temp1 += ENCRYPT_FIXED_PORT1;//ENCRYPTED_LAN_PORT
										Temp1 += " ";
										Temp1 += ENCRYPTED_FIXED_PORT3;//port 3
										Temp1 += " ";
									}
									else
									{
										Temp1 += ENCRYPT_FIXED_PORT0;//ENCRYPTED_LAN_PORT
										Temp1 += " ";
										Temp1 += ENCRYPTED_FIXED_PORT4;//port 4
										Temp1 += " ";
									}
									Temp1 += Temp2;// encrypted username
									Temp1 += " ";
									Temp1 += ENCRYPTED_MACHINE_ID;// encrypted machine id
									Temp1 += " ";
									Temp1 += Temp3;// machinename
									Temp1 += " ";
									// If the key is blank, the encrypted "0" takes its place so
									// the key position is still filled.
									if (Group1.HostKey.Trim() != string.Empty)
										Temp1 += AccessControlPanel;
									else
										Temp1 += ENCRYPT_FIXED_PORT0;
									Temp1 += " ";
									Temp1 += encryptedHostVersion;// version
									Temp1 += " ";
									Temp1 += encryptedWebBrokerUrl;// Broker URL
									Temp1 += " ";
									Temp1 += FT_MACHINE_NAME;
									Temp1 += " ";
									ServerCommunicator Communicator = new ServerCommunicator();
									string viewerAppdata = string.Empty;
									viewerAppdata = ini.Read("ViewerAT", "AT");
									// This is the only argument passed without encryption, trimmed
									// as read from the AT section.
									Temp1 += viewerAppdata.Trim();
									Temp1 += " ";
									Temp1 += encryptedHostOsUser;
									Temp1 += " ";
									Temp1 += encryptedHostOsPass;
									// `App.InstallPath` is concatenated directly with the file
									// name, so it must end with a path separator.
									ProcessStartInfo pinfo = new ProcessStartInfo(App.InstallPath + "ObbeZa.exe", Temp1);
									Process.Start(pinfo);

									try
									{
										// This is recorded only after the process has started, so
										// the final launch timestamp names this machine.
										fncHostName = Group1.MachineName;
										Group1.ConnectionStatus = @"";
										Group1.ShowAnimation = Visibility.Collapsed;
										Group1.GridBgColour = @"#FFFFFF";
										Group1.ArrowIcon = @"/Resources/ExpandCollapseIcon/computer-dropdown.png";
										Group1.ShowArrowIcon = Visibility.Collapsed;
										// These steps put the row back into its compact online
										// state (height 32, error text cleared, green state
										// colour), undoing the error layout.
										Group1.GridHeight = 32;
										Group1.ErrorHostKey = string.Empty;
										Group1.ConnectMachineNameMargiin = new Thickness(30, -30, 0, 10);
										Group1.ShowConnectionStatus = Visibility.Collapsed;
										Group1.ShowTextBox = Visibility.Collapsed;
										if (Group1.AllowPasswordChange != "1")
											Group1.ShowKeyButton = Visibility.Collapsed;
										Group1.StateColour = @"#35ac19";
										Group1.DisplayState = ObriTo.Properties.strings.String_Online;
									}
									catch (Exception)
									{
									}
								}

								// Remove host key and windows login credentials unless they are to be remembered
								if (ini.Read("RememberKey", "Advanced Settings") != "1")
								{
									// This runs whether or not the VPN setting skipped the launch,
									// and clears the same row object used for the launch.
									Group.HostKey = "";
								}
								if (ini.Read("SaveWinCred", "Advanced Settings") != "1")
								{
									Group.HostOSUser = "";
									Group.HostOSPass = "";
								}
							}
							else
							{
								// `BlockMessage` "1" blocks the connection and shows the
								// suspension text in the row instead.
								Group.ShowErrorHostKey = Visibility.Visible;
								Group.ErrorHostKey = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage;
							}
						}
						else
						{
							Cursor = Cursors.Arrow;
							// The upgrade dialog is skipped while `bPopupOpned` is set.
							// `ShowDialog` blocks until the dialog closes, and the main window is
							// dimmed to 0.3 opacity for that time.
							if (!bPopupOpned)
							{
								UpgradeBox upgrade = new UpgradeBox((ObriTo.RemotePCSuit)this);
								upgrade.Owner = (Window)this;
								upgrade.WindowStartupLocation = WindowStartupLocation.CenterOwner;
								this.Opacity = 0.3;
								upgrade.ShowDialog();
								this.Opacity = 1;
							}
						}
					}
					else
					{
						Cursor = Cursors.Arrow;
						if (!bPopupOpned)
						{
							UpgradeBox upgrade = new UpgradeBox((ObriTo.RemotePCSuit)this);
							upgrade.Owner = (Window)this;
							upgrade.WindowStartupLocation = WindowStartupLocation.CenterOwner;
							this.Opacity = 0.3;
							upgrade.ShowDialog();
							upgrade.Opacity = 1;
							this.Opacity = 1;
						}
					}
				}
				else
				{
					Cursor = Cursors.Arrow;
					if (!bPopupOpned)
					{
						UpgradeBox upgrade = new UpgradeBox((ObriTo.RemotePCSuit)this);
						upgrade.Owner = (Window)this;
						upgrade.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						this.Opacity = 0.3;
						upgrade.ShowDialog();
						upgrade.Opacity = 1;
						this.Opacity = 1;
					}
				}

				Cursor = Cursors.Arrow;
				RPCSuiteLog.WriteLogFile("Unattend FT end");
				// The timestamp uses the invariant culture, so its digits and order do not depend
				// on the user's locale.
				string unattendConnect = System.DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
				ini.Write("UnattendedFTLaunch", unattendConnect, Utilities.ConvertToBase64(fncHostName, ref bres));
			}
			catch (Exception ex)
			{
				// Any failure restores the normal cursor so the window is not left showing the
				// wait cursor.
				Cursor = Cursors.Arrow;
				RPCSuiteLog.WriteLogFile("Exception @ UnAttendedFT_Click [" + ex.ToString() + "]");
			}
		}

		private void SessionBtn_MouseEnter(object sender, MouseEventArgs e)
		{
			// The wait cursor is checked first so a hover does not hide a busy state.
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Hand;
		}


		internal void SignUpButton_Click(object sender, RoutedEventArgs e)
		{
			// The pending list is emptied before the browser opens, so it is cleared even if
			// starting the browser fails.
			TobeRenamedList.Clear();
			try
			{

				Process.Start(@"https://www.vendor.example/rpcnew/signup");
			}
			catch (Exception ex777)
			{
				RPCSuiteLog.WriteLogFile("Exception for Signup for old users: " + ex777.Message);
			}
		}

		internal void KnowMore_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(@"https://www.vendor.example/faq_security#sec8");
		}

		/// <summary>
		/// Rebuilds the session-ID suggestion list. An empty box shows every stored ID, and typed
		/// text shows only IDs that start with the trimmed text; for example, "12" keeps "1234" but
		/// drops "3124".
		/// </summary>
		private void IntellisenseForInstant()
		{
			ErrorText.Visibility = Visibility.Collapsed;

			if (SessionIdBox.Text.Trim() == string.Empty)
			{
				StoredSessionIDSearchList.Clear();
				// `Items.Refresh` makes the list control re-read its source after the in-place
				// Clear and Add calls.
				SessionIDIntellisense.Items.Refresh();

				// When nothing is stored, or nothing matches, the list is collapsed rather than
				// shown empty.
				if (StoredSessionIDCompleteList.Count > 0)
				{
					SessionIDIntellisense.ItemsSource = StoredSessionIDCompleteList;
					SessionIDIntellisense.Items.Refresh();
					SessionIDIntellisense.Visibility = Visibility.Visible;
					SessionIDIntellisense.Opacity = 1;
				}
				else
				{
					SessionIDIntellisense.Items.Refresh();
					SessionIDIntellisense.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				ErrorText.Visibility = Visibility.Collapsed;
				StoredSessionIDSearchList.Clear();
				SessionIDIntellisense.Items.Refresh();
				foreach (string item in StoredSessionIDCompleteList)
				{
					// `StartsWith` here is case- and culture-sensitive, with no trimming of the
					// stored items.
					if (item.StartsWith(SessionIdBox.Text.Trim()))
						StoredSessionIDSearchList.Add(item);
				}

				if (StoredSessionIDSearchList.Count > 0)
				{
					SessionIDIntellisense.ItemsSource = StoredSessionIDSearchList;
					SessionIDIntellisense.Items.Refresh();
					SessionIDIntellisense.Visibility = Visibility.Visible;
					SessionIDIntellisense.Opacity = 1;
				}
				else
				{
					SessionIDIntellisense.Items.Refresh();
					SessionIDIntellisense.Visibility = Visibility.Collapsed;
				}
			}
		}

		private void OldUserLoginTextBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{

				// Both downloads open through the shell's default handler; a failure of either is
				// logged and skips the rest.
				Process.Start(@"https://www.vendor.example/downloads/RemoteAccessHost.exe");
				Process.Start(@"https://www.vendor.example/downloads/RemoteAccessViewer.exe");
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("Exception for old user download: " + ex.Message);
			}
		}

		private void Label_MouseEnter_1(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Hand;
		}


		private void Label_MouseLeave_1(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Arrow;
		}


		internal void username_GotFocus(object sender, RoutedEventArgs e)
		{
			IntellisenseForUsername();
			// The flag is set after the list is built, marking the username suggestions as active.
			Intellisense = true;
		}

		internal void username_LostFocus(object sender, RoutedEventArgs e)
		{
			UsernameIntellisense.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Toggles the username suggestion list. A visible list is hidden; otherwise the list is
		/// filled and shown.
		/// </summary>
		private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (UsernameIntellisense.Visibility == Visibility.Visible)
				UsernameIntellisense.Visibility = Visibility.Collapsed;
			else
			{
				StoredUsernameSearchList.Clear();
				// The text checked comes from `ssousername` when `bSSOLogin` is set, otherwise
				// from `username`.
				if (!bSSOLogin)
				{
					// With text present, every stored username is copied into the search list
					// unfiltered; with an empty box, the complete list is bound directly.
					if (!(string.IsNullOrEmpty(username.Text.Trim())))
					{
						foreach (string user in StoredUsernameCompleteList)
						{
							StoredUsernameSearchList.Add(user);
						}
						UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
					}
					else
						UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;

				}
				else
				{
					if (!(string.IsNullOrEmpty(ssousername.Text.Trim())))
					{
						foreach (string user in StoredUsernameCompleteList)
						{
							StoredUsernameSearchList.Add(user);
						}
						UsernameIntellisense.ItemsSource = StoredUsernameSearchList;

					}
					else
						UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
				}

				UsernameIntellisense.Items.Refresh();

				// The count comes from whichever list was just bound, and the dropdown opens only
				// when it has at least one entry.
				if ((UsernameIntellisense.ItemsSource as List<string>).Count > 0)
				{
					Intellisense = true;
					UsernameIntellisense.Visibility = Visibility.Visible;
				}
			}

			// Marking the event handled stops the mouse-down from routing further up the element
			// tree.
			e.Handled = true;
		}






		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			// The flag is set before the call, so it is already in place while
			// `DisableUnAttendedAccess` runs.
			AutoCloseunattendedDisable = true;
			DisableUnAttendedAccess(false, true);
			// Both the driver-install prompt and the blank-screen border are hidden, and the
			// cursor override is reset to the arrow.
			InstallDisplayDriver.Visibility = Visibility.Collapsed;
			BlankHostScreenBorder.Visibility = Visibility.Collapsed;
			Mouse.OverrideCursor = Cursors.Arrow;
		}


		private void MainScreen_Activated(object sender, EventArgs e)
		{

		}

		private void optionsToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Hand;
			SettingsIcon.Source = new BitmapImage(new Uri(@"/Resources/setting-icon-hover.png", UriKind.Relative));
		}

		private void optionsToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Arrow;

			SettingsIcon.Source = new BitmapImage(new Uri(@"/Resources/setting-icon.png", UriKind.Relative));
		}

		private void helpToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Hand;
			// The settings icon is reset here too, so it does not stay highlighted when the
			// pointer moves straight from settings to help.
			SettingsIcon.Source = new BitmapImage(new Uri(@"/Resources/setting-icon.png", UriKind.Relative));
			HelpIcon.Source = new BitmapImage(new Uri(@"/Resources/help-icon-hover.png", UriKind.Relative));
		}

		private void helpToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Arrow;
			HelpIcon.Source = new BitmapImage(new Uri(@"/Resources/help-icon.png", UriKind.Relative));
		}

		private void toolStripMenuItem3_MouseEnter(object sender, MouseEventArgs e)
		{
			// The minimize and close icons swap images only and leave the cursor unchanged.
			MinimizeIcon.Source = new BitmapImage(new Uri(@"/Resources/windowsminimize_button-hvr.png", UriKind.Relative));
		}

		private void toolStripMenuItem3_MouseLeave(object sender, MouseEventArgs e)
		{
			MinimizeIcon.Source = new BitmapImage(new Uri(@"/Resources/windowsminimize_button.png", UriKind.Relative));
		}

		private void xToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
		{
			CloseIcon.Source = new BitmapImage(new Uri(@"/Resources/windows_close-btn-hvr.png", UriKind.Relative));
		}

		private void xToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
		{
			CloseIcon.Source = new BitmapImage(new Uri(@"/Resources/windows_close-btn.png", UriKind.Relative));
		}

		private void RefreshIcon_MouseEnter(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Hand;
			// The type test guards the cast, so the handler changes only an `Image` sender's
			// source and otherwise touches just the cursor.
			if (sender is Image)
				((Image)sender).Source = new BitmapImage(new Uri(@"/Resources/refresh_hover.png", UriKind.Relative));

		}

		private void RefreshIcon_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Arrow;
			if (sender is Image)
				((Image)sender).Source = new BitmapImage(new Uri(@"/Resources/refresh.png", UriKind.Relative));

		}


		private void SessionIdBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// `PreviewMouseDown` tunnels, so the Tag is cleared before the box itself handles the
			// click.
			SessionIdBox.Tag = string.Empty;
		}
	}
}
