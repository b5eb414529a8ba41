/*
 * Starts an instant remote session from a session code the user typed, and opens the preferences
 * panel or an upgrade dialog from the settings button. StartConnection queues all its work on the
 * window's dispatcher. It checks the code, posts it with this machine's ID to a web service to get
 * an access token and broker address, then runs GetInstantID on a worker thread to get the host's
 * details. It then writes settings to the ini file, builds an encrypted argument line and starts
 * the viewer process, recording the process ID under the session code. ShowConnectionPanel
 * switches the UI to the connecting state, and settingsToolStripMenuItem_Click chooses between
 * ShowPreferenceWindow and the upgrade dialog from the account status and trial days stored in the
 * ini file.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using System.Threading;
using System.Windows.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using ObriTo.Common;
using System.Windows.Input;
using System.Xml.Linq;
using System.IO.Compression;
namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
		/// <summary>
		/// Returns at once: the body runs later on the dispatcher thread, so the caller gets no
		/// result and all UI changes happen inside the queued delegate. Each early return below
		/// shows the session button again and resets the override cursor before leaving.
		/// </summary>
		public void StartConnection()
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
			{
				Mouse.OverrideCursor = Cursors.Wait;
				RPCSuiteLog.WriteLogFile("Before id validation");
				string enteredSessionCode = string.Empty;
				try
				{
					// Dashes and spaces are removed, so a code typed as "123-456-789" becomes
					// "123456789" before its length is compared with the two allowed session-code
					// lengths.
					enteredSessionCode = SessionIdBox.Text.Trim().Replace("-", string.Empty).Replace(" ", string.Empty);
				}
				catch(Exception)
				{
					// If the cleanup throws, the trimmed text is used as typed, separators
					// included, and the length check below decides on it.
					enteredSessionCode = SessionIdBox.Text.Trim();
				}
				// A code of any other length is rejected here, before any network call is made.
				if (enteredSessionCode.Length != ObriTo.Common.RemotePCSuiteConstants.SESSIONCODE_12_CHAR_LENGTH && enteredSessionCode.Length != ObriTo.Common.RemotePCSuiteConstants.SESSIONCODE_9_CHAR_LENGTH)
				{
					SessionIdBox.Focus();
					ErrorText.Text = ObriTo.Properties.strings.String_ErrorValidSessionCode;
					ErrorText.Visibility = Visibility.Visible;
					SessionBtn.Visibility = Visibility.Visible;
					DisableConnect.Visibility = Visibility.Collapsed;
					StartConnectStack.Visibility = Visibility.Collapsed;
					ConnectingMsg.Content = "";
					SessionIDIntellisense.Visibility = System.Windows.Visibility.Collapsed;
					Mouse.OverrideCursor = Cursors.Arrow;
					return;
				}
				// storedSessionIDText is a field, and later steps, the ini sections and the
				// session lists all key on it. generatedSessionID comes from sessionIDBox, which
				// is a different control from SessionIdBox and holds this machine's own code.
				storedSessionIDText = enteredSessionCode;
				generatedSessionID = sessionIDBox.Text;
				ErrorText.Visibility = Visibility.Collapsed;
				if (storedSessionIDText == "")
				{
					SessionIdBox.Focus();
					ErrorText.Text = "Enter the session code shared by your partner";
					ErrorText.Visibility = Visibility.Visible;
					SessionBtn.Visibility = Visibility.Visible;
					DisableConnect.Visibility = Visibility.Collapsed;
					StartConnectStack.Visibility = Visibility.Collapsed;
					ConnectingMsg.Content = "";
					SessionIDIntellisense.Visibility = System.Windows.Visibility.Collapsed;
					Mouse.OverrideCursor = Cursors.Arrow;
					return;
				}
				// Entering this machine's own displayed code would connect the computer to itself,
				// so the request stops here.
				if (storedSessionIDText == generatedSessionID.Trim())
				{
					SessionIdBox.Focus();
					ErrorText.Text = "Cannot connect to your own computer.";
					ErrorText.Visibility = Visibility.Visible;
					SessionBtn.Visibility = Visibility.Visible;
					DisableConnect.Visibility = Visibility.Collapsed;
					StartConnectStack.Visibility = Visibility.Collapsed;
					ConnectingMsg.Content = "";
					SessionIDIntellisense.Visibility = System.Windows.Visibility.Collapsed;
					Mouse.OverrideCursor = Cursors.Arrow;
					return;
				}

				// The machine ID is read from the ini file. Only when it is empty is it computed
				// from GetMACAddress, and it is written back only if that returns something.
				string macId = (ini.Read("ID", "General Settings").Trim());
				if (string.IsNullOrEmpty(macId))
				{
					MACID = SetupProductTypeMapping.GetMACAddress(MACID);
					if (!string.IsNullOrEmpty(MACID))
					{
						ini.Write("ID", MACID, "General Settings");
					}
				}
				RPCSuiteLog.WriteLogFile("After id validation");
				// The posted id is always taken from the MACID field, whatever value the ini file
				// held.
				macId = MACID;
				string postData = "";
				string url = "https://web1.service.example/rpcnew/api/ota/v2/details";
				string at = ini.Read("ViewerAT", "AT");
				string ProductVersion = ini.Read("ProductVersion", "General Settings");
				string User_name = ini.Read("Username", "DesktopIconClick");
				string result2 = string.Empty;
				// A form-encoded body with four fields, each value URL-encoded so that spaces or
				// ampersands in the OS name or version cannot split a field.
				postData = "host_client_id=" + HttpUtility.UrlEncode(storedSessionIDText) +
										"&id=" + HttpUtility.UrlEncode(macId) +
										"&os=" + HttpUtility.UrlEncode(GetCustomOSName()) +
										"&version=" + HttpUtility.UrlEncode(ProductVersion);
				RPCSuiteLog.WriteLogFile("Before calling script");
				// ExecuteURL returns the reply through the ref parameter. An empty reply ends the
				// attempt in the block below.
				ExecuteURL(url, ref result2, postData);

				try
				{
					if (String.IsNullOrEmpty(result2))
					{
						Mouse.OverrideCursor = Cursors.Arrow;
						SessionBtn.Visibility = Visibility.Visible;
						StartConnectStack.Visibility = Visibility.Collapsed;
						DisableConnect.Visibility = Visibility.Collapsed;
						SessionIdBox.IsEnabled = true;
						RPCSuiteLog.WriteLogFile("ota/v2/details result is null");
						return;
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Exception @ StartConnection [" + ex.ToString() + "]");
				}
				RPCSuiteLog.WriteLogFile("After calling script  result length : [" + result2.Length + "]");
				JavaScriptSerializer jsonDeserializer1 = new JavaScriptSerializer();
				jsonDeserializer1.MaxJsonLength = int.MaxValue;
				
				JavaScriptSerializer js = new JavaScriptSerializer();
				js.MaxJsonLength = int.MaxValue;
				// The reply is read as a dictionary. A JSON array, a non-object or an unreadable
				// reply is logged and leaves the token, broker and description empty.
				ICollection d1 = null;
				try
				{
					d1 = js.DeserializeObject(result2) as ICollection;
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Exception @ StartConnection [" + ex.ToString() + "]");
				}
				object STATUS = new object();
				String Access_token = String.Empty;
				String Broker_server = String.Empty;
				string Message = string.Empty;
				try
				{
					// The reply is converted to AttendedJsonDetails only when it has a "status"
					// key. Token, broker and description are taken only when status is "OK" and
					// code is 200. Otherwise they stay empty, and the flow still goes on to ask
					// for host details.
					if (d1 is Dictionary<string, object> && ((Dictionary<string, object>)d1).TryGetValue("status", out STATUS))
					{
						ObriTo.Common.AttendedJsonDetails jdata = js.Deserialize<ObriTo.Common.AttendedJsonDetails>(result2.ToString());
						if (jdata.status == "OK" && jdata.code == 200)
						{
							Access_token = jdata.message.access_token.Trim();
							Broker_server = jdata.message.broker_server.Trim();
							Message = jdata.message.host_desc.Trim();
							RPCSuiteLog.WriteLogFile("Recieved Borker Address [" + Broker_server + "]");
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure while reading the message, such as a missing message object,
					// clears all three values together so none is left half set.
					Access_token = String.Empty;
					Broker_server = String.Empty;
					Message = string.Empty;
					RPCSuiteLog.WriteLogFile("Exception @ StartConnection [" + ex.ToString() + "]");
				}
				try
				{
					// Writes the session code as both key and value in the "AT" section of the ini
					// file.
					ini.Write(storedSessionIDText.Trim(), storedSessionIDText.Trim(), "AT");
					string hostIP = string.Empty, instantHostMacID = string.Empty, HostStatus = string.Empty, InstantVersion = string.Empty;
					string InstantStatus = string.Empty;
					string HostOSDetail = string.Empty;
					string HostPublicIP = string.Empty;
					String HostProxyList = string.Empty;
					string HostOS = string.Empty;
					// GetInstantID runs on its own STA thread. Its outputs go to the captured
					// locals above, and the event tells the dispatcher thread when they are
					// filled.
					System.Threading.EventWaitHandle NewEventForInstant = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
					Thread InstantThread = new Thread(delegate ()
					{
						RPCSuiteLog.WriteLogFile("Before websocket creation");
						instantHostMacID = GetInstantID(storedSessionIDText, Access_token.Trim(), out InstantVersion, out hostIP, out InstantStatus, out HostOSDetail,out HostOS, out HostStatus, out HostPublicIP, out HostProxyList, Broker_server);
						NewEventForInstant.Set();
					});
					InstantThread.TrySetApartmentState(ApartmentState.STA);
					InstantThread.Start();
					// Blocks the dispatcher thread, and so the UI, for up to 20000 ms. After a
					// timeout the outputs may still be empty, and an empty instantHostMacID stops
					// the connection further down.
					NewEventForInstant.WaitOne(20000);
					RPCSuiteLog.WriteLogFile("After websocket creation result");
					// The host name is read from the ini section named after the session code. The
					// proxy list is saved under both the code and that name.
					string HostName = ini.Read("Connected_Instant_HostMACID", storedSessionIDText);
					if (!String.IsNullOrEmpty(HostProxyList))
					{
						SaveBestProxy(HostProxyList, storedSessionIDText, HostName);
					}
					else
					{
						RPCSuiteLog.WriteLogFile("For instant access - No proxies received ");
					}
					RPCSuiteLog.WriteLogFile("MACID for instant host - " + instantHostMacID);
					// A worker still running after the wait is aborted so that no late result
					// arrives.
					if (InstantThread != null && InstantThread.IsAlive)
					{
						InstantThread.Abort();
					}
					RPCSuiteLog.WriteLogFile("Before websocket params validation");
					// Status values are checked in order: HostStatus "0" means an invalid code,
					// InstantStatus "2" means the host is busy, and InstantStatus "0" means it is
					// offline. An empty status passes all three checks.
					if (HostStatus == "0")
					{
						ErrorText.Text = "The session code is invalid.";
						ErrorText.Visibility = Visibility.Visible;
						SessionIdBox.IsEnabled = true;
						DisableConnect.Visibility = Visibility.Collapsed;
						SessionBtn.Visibility = Visibility.Visible;
						StartConnectStack.Visibility = Visibility.Collapsed;
						ConnectingMsg.Content = "";
						Mouse.OverrideCursor = Cursors.Arrow;
						return;
					}
					if (InstantStatus == "2")
					{
						RPCSuiteLog.WriteLogFile("System is in In-Session state. Aborting Instant Connection");
						ErrorText.Visibility = Visibility.Collapsed;
						ErrorText.Text = "This computer is currently being accessed. Try again later.";
						ErrorText.Visibility = Visibility.Visible;
						SessionBtn.Visibility = Visibility.Visible;
						StartConnectStack.Visibility = Visibility.Collapsed;
						ConnectingMsg.Content = "";
						SessionIDIntellisense.Visibility = System.Windows.Visibility.Collapsed;
						SessionIdBox.IsEnabled = true;
						DisableConnect.Visibility = Visibility.Collapsed;
						ViewerUnableToConnect.Text = string.Empty;
						ViewerUnableToConnect.Visibility = Visibility.Collapsed;
						this.Cursor = Cursors.Arrow;
						Mouse.OverrideCursor = Cursors.Arrow;
						return;
					}
					if (InstantStatus == "0")
					{
						RPCSuiteLog.WriteLogFile("System is in offline state. Aborting Instant Connection");
						ErrorText.Visibility = Visibility.Collapsed;
						ErrorText.Text = "The remote computer is offline at the moment";
						ErrorText.Visibility = Visibility.Visible;
						SessionBtn.Visibility = Visibility.Visible;
						StartConnectStack.Visibility = Visibility.Collapsed;
						ConnectingMsg.Content = "";
						SessionIDIntellisense.Visibility = System.Windows.Visibility.Collapsed;
						SessionIdBox.IsEnabled = true;
						DisableConnect.Visibility = Visibility.Collapsed;
						this.Cursor = Cursors.Arrow;
						Mouse.OverrideCursor = Cursors.Arrow;
						return;
					}
					
					// When the host reports no IP, version or OS detail, fixed defaults fill them
					// so that each of these fields still gives a value to encrypt for the argument
					// line.
					if (string.IsNullOrEmpty(hostIP))
					{
						RPCSuiteLog.WriteLogFile("hostIP - InstantRC- so setting [1.1.1.1]");
						hostIP = "1.1.1.1";
					}
					if (string.IsNullOrEmpty(InstantVersion))
					{
						// The version falls back first to this app's own version, then to a
						// hard-coded string.
						InstantVersion = App.Version;
						if (string.IsNullOrEmpty(InstantVersion))
						{
							InstantVersion = "7.5.1";
						}
					}
					if (string.IsNullOrEmpty(HostOSDetail.Trim()))
					{
						HostOSDetail = "0.0";
					}

					// No host ID, which includes the case where the 20-second wait timed out,
					// means the viewer cannot be launched.
					if (string.IsNullOrEmpty(instantHostMacID))
					{
						ErrorText.Visibility = Visibility.Collapsed;
						ErrorText.Text = "Unable to get Instant RemotePC Host Details";
						ErrorText.Visibility = Visibility.Visible;
						SessionBtn.Visibility = Visibility.Visible;
						StartConnectStack.Visibility = Visibility.Collapsed;
						ConnectingMsg.Content = "";
						RPCSuiteLog.WriteLogFile("Unable to fetch macid of host. Aborting Instant Connection");
						SessionIDIntellisense.Visibility = System.Windows.Visibility.Collapsed;
						SessionIdBox.IsEnabled = true;
						DisableConnect.Visibility = Visibility.Collapsed;
						this.Cursor = Cursors.Arrow;
						Mouse.OverrideCursor = Cursors.Arrow;
						return;
					}
					// Without both public IPs the type stays plain "GO_TCP" with no suffix. When
					// both are known, any port is cut from the host's value, so "X:5000" becomes
					// "X". A match with the viewer's stored IP gives "GO_LAN:INSTANT", and any
					// other value gives "GO_TCP:INSTANT".
					string viewerType = "GO_TCP";
					if (!string.IsNullOrEmpty(HostPublicIP))
					{
						string HPIP = string.Empty;
						if (HostPublicIP.Contains(":"))
						{
							HPIP = HostPublicIP.Substring(0, HostPublicIP.IndexOf(':'));
						}
						else
						{
							HPIP = HostPublicIP;
						}
						string ViewerPublicIP = string.Empty;
						ViewerPublicIP = ini.Read("IP", "General Settings");
						if (!string.IsNullOrEmpty(ViewerPublicIP) && !string.IsNullOrEmpty(HPIP))
						{
							if (ViewerPublicIP == HPIP)
							{
								viewerType = "GO_LAN";
							}
							else
							{
								viewerType = "GO_TCP";
							}
							viewerType += ":INSTANT";
						}
						else
						{
							RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
						}
					}
					RPCSuiteLog.WriteLogFile("After websocket params validation");
					RPCSuiteLog.WriteLogFile("Before commandline preparation");
					// The host OS and Attended flag are stored under both the session-code section
					// and the host-name section, so lookups by either key find them.
					ini.Write("HostOS", HostOS.ToString(), storedSessionIDText.ToString());
					ini.Write("HostOS", HostOS.ToString(), HostName);
					ini.Write("Attended", "1", HostName);
					ini.Write("Attended", "1", storedSessionIDText.ToString());
					// All three keys are the same trimmed session code.
					string hostKey = storedSessionIDText.Trim();
					string viewerKey = storedSessionIDText.Trim();
					string streamKey = storedSessionIDText.Trim();
					string enc_launchMode = string.Empty;
					string enc_hostkey = string.Empty;
					string enc_instantHostKey = string.Empty;
					string enc_streamKey = string.Empty;
					string enc_captureAudio = string.Empty;
					string enc_CursorSelection = string.Empty;
					string enc_sendWebsocketIP = string.Empty;
					string enc_Message = string.Empty;
					string enc_sendHostip = string.Empty;
					string enc_hostMacId = string.Empty;
					string enc_version = string.Empty;
					string enc_os_detail = string.Empty;

					// EncryptPasswords writes each encrypted value into its ref argument. The
					// session code is encrypted into both enc_launchMode and enc_hostkey.
					EncryptPasswords(hostKey, ref enc_launchMode);
					EncryptPasswords(viewerKey, ref enc_hostkey);
					// The instant host key is the first four characters of the code, e.g. "ABCD"
					// from "ABCD12345", and is also kept in HostKeyForInstant.
					this.HostKeyForInstant.Password = storedSessionIDText.Trim().Substring(0, 4);
					EncryptPasswords(this.HostKeyForInstant.Password, ref enc_instantHostKey);
					EncryptPasswords(streamKey, ref enc_streamKey);
					// The encrypted "1" and "0" are reused below both as flags and as the sound
					// setting.
					EncryptPasswords("1", ref enc_captureAudio);
					EncryptPasswords("0", ref enc_CursorSelection);
					EncryptPasswords(Broker_server, ref enc_sendWebsocketIP);
					EncryptPasswords(Message, ref enc_Message);
					EncryptPasswords(hostIP, ref enc_sendHostip);
					EncryptPasswords(instantHostMacID, ref enc_hostMacId);
					EncryptPasswords(InstantVersion, ref enc_version);
					EncryptPasswords(HostOSDetail, ref enc_os_detail);

				// The arguments are separated only by spaces and carry no names, so their order
				// matters: launch mode, host ID, instant key, host key, the flags, broker, host
				// IP, description, sound, version, OS detail on Windows 7 or later, token, viewer
				// type, then the fixed word LAUNCH_INSTANT.
				string Data = string.Copy(enc_launchMode);
					Data += " ";
					Data += enc_hostMacId;
					Data += " ";
					Data += enc_instantHostKey;
					Data += " ";
					Data += enc_hostkey;
					Data += " ";
					Data += enc_captureAudio;
					Data += " ";
					Data += enc_CursorSelection;
					Data += " ";
					Data += enc_sendWebsocketIP;
					Data += " ";
					Data += enc_sendHostip;
					Data += " ";
					Data += enc_Message;
					Data += " ";
					// The sound argument reuses the encrypted "1" when ReceiveSound is "1" and the
					// encrypted "0" for any other value, empty included.
					if (ini.Read("ReceiveSound", "General Settings") != "1")
					{
						Data += enc_CursorSelection;
					}
					else
					{
						Data += enc_captureAudio;
					}
					Data += " ";
					Data += enc_version;
					// The OS detail is added only on Windows 7 or later. On older systems every
					// argument after it moves back one position.
					if (App.IsWindows7orAbove)
					{
						Data += " ";
						Data += enc_os_detail;
					}
					Data += " ";
					// The access token is added as received, without encryption.
					Data += Access_token.ToString();
					Data += " ";
					Data += viewerType;
					Data += " ";
					Data += "LAUNCH_INSTANT";
					RPCSuiteLog.WriteLogFile("After commandline preparation");
					RPCSuiteLog.WriteLogFile("Before coreviewer launch");
					try
					{
						// The install path is joined directly to the executable name, so it must
						// end with a path separator. On success the code is added once to the
						// stored list, and its process ID replaces any earlier entry for the same
						// code.
						Process InstantSession = Process.Start(new ProcessStartInfo((App.InstallPath + "RPCCoreViewer.exe"), Data));
						if (!StoredSessionIDCompleteList.Contains(storedSessionIDText.ToString()))
						{
							StoredSessionIDCompleteList.Add(storedSessionIDText.ToString());
						}
						if(instantSessionIds.ContainsKey(storedSessionIDText))
						{
							instantSessionIds.Remove(storedSessionIDText);
						}
						instantSessionIds.Add(storedSessionIDText, InstantSession.Id);
					}
					catch (Exception ex)
					{
						try
						{
							RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer [" + ex.ToString() + "], so going with Impersonation method  ");
							// If Process.Start throws, the viewer is started through the
							// current-user launch helper with the same arguments, and the same
							// bookkeeping follows. If that also fails, the error is only logged.
							int instantProcessIdImpersonation = ObriTo.Common.ImpersonationUtils.LaunchAsCurrentUser("RPCCoreViewer.exe " + Data, "RPCCoreViewer.exe");
							if (!StoredSessionIDCompleteList.Contains(storedSessionIDText.ToString()))
							{
								StoredSessionIDCompleteList.Add(storedSessionIDText.ToString());
							}
							if (instantSessionIds.ContainsKey(storedSessionIDText))
							{
								instantSessionIds.Remove(storedSessionIDText);
							}
							instantSessionIds.Add(storedSessionIDText, instantProcessIdImpersonation);
						}
						catch (Exception ex1)
						{
							RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer with Impersonation method  [" + ex1.ToString() + "]");
						}
					}
					RPCSuiteLog.WriteLogFile("After coreviewer launch");
					try
					{
						// The session-code and username lists are written as a Data element with
						// SessionIDs and Usernames children. The file in App.dataPath is
						// overwritten each time, so that path must also end with a separator.
						string SharedTest = AppDomain.CurrentDomain.BaseDirectory;
						SharedTest = App.dataPath;
						XElement xelem = new XElement("Data",
									   new XElement("SessionIDs",
									   from emp in StoredSessionIDCompleteList
									   select new XElement("sessionID", emp)));
						xelem.Add(new XElement("Usernames",
									from emp in StoredUsernameCompleteList
									select new XElement("Username", emp)));
						xelem.Save(SharedTest + @"StoredValues.xml");
					}
					catch
					{
						RPCSuiteLog.WriteLogFile("error reading \"StoredValues.xml\".");
					}
				}
				catch (Exception ex)
				{
					RPCSuiteLog.WriteLogFile("Exception @ InstallRemoteControl [" + ex.ToString() + "]");
				}
				// This cursor reset runs only on paths that reach the end. The early returns reset
				// the cursor themselves through Mouse.OverrideCursor.
				Mouse.OverrideCursor = Cursors.Arrow;
			}));
		}
        /// <summary>
        /// Posted at Background priority, which is below Normal, so a StartConnection delegate
        /// already waiting in the queue runs before this panel is shown.
        /// </summary>
        private void ShowConnectionPanel()
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
			{
				ErrorText.Visibility = Visibility.Collapsed;
				ErrorText.Text = "";
				ViewerUnableToConnect.Text = string.Empty;
				ViewerUnableToConnect.Visibility = Visibility.Collapsed;
				SessionBtn.Visibility = Visibility.Collapsed;
				ConnectingMsg.Content = "Connecting ...";
				ProgessRing1.Visibility = Visibility.Visible;
				CancelInstantSessionBtn.Visibility = Visibility.Visible;
				StartConnectStack.Visibility = Visibility.Visible;
			}));
		}
        /// <summary>
        /// Opens the page with the shell's default handler for web links.
        /// </summary>
        internal void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://www.service.example/rpcnew/forgotPassword");
		}
		
		/// <summary>
		/// Preferences open only when the account status is not "S" and the trial days for the
		/// stored username are not "0". For example, status "" with days "14" opens preferences,
		/// but status "S", or days "0", leads to the upgrade dialog. The dialog is skipped if
		/// bPopupOpned is set.
		/// </summary>
		private void settingsToolStripMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ComputersLoadGrid.Visibility = Visibility.Collapsed;
			TobeRenamedList.Clear();
			string AccountStatus = string.Empty;
			AccountStatus = ini.Read("AccountStatus", "General Settings");
			string trialdays = string.Empty;
			// Trial days are read from the ini section named after the stored username.
			trialdays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
			if ((AccountStatus != "S") || string.IsNullOrEmpty(AccountStatus))
			{
				if (trialdays != "0")
				{
					ShowPreferenceWindow();
					SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting-icon-hover.png", UriKind.Relative));
					return;
				}
			}
			if (!bPopupOpned)
			{
				UpgradeBox newupgradebox = new UpgradeBox(this)
				{
					Owner = this,
					WindowStartupLocation = WindowStartupLocation.CenterOwner
				};
				// The main window is dimmed while the modal dialog is open, and restored when
				// ShowDialog returns.
				this.Opacity = 0.3;
				newupgradebox.ShowDialog();
				newupgradebox.Opacity = 1;
				this.Opacity = 1;
			}
		}

		/// <summary>
		/// Rebuilds the panel only when PreferenceGrid is not already visible, but always moves
		/// focus to the first checkbox at the end.
		/// </summary>
		private void ShowPreferenceWindow()
		{
			ShowUpperGrid = Visibility.Collapsed;
			if (PreferenceGrid.Visibility != Visibility.Visible)
			{
				Preferences_Loaded();
				// A label longer than 46 characters is cut to its first 42 plus "...", so a
				// 50-character label becomes 45 characters. Its tooltip is then set to the
				// matching resource string. Since 45 is not over 46, a second call leaves the
				// label as it is.
				if (removeWPCheck.Content.ToString().Length > 46)
				{
					string stringdate = removeWPCheck.Content.ToString().Substring(0, 42);
					removeWPCheck.Content = stringdate.ToString() + "...";
					removeWPCheck.ToolTip = ObriTo.Properties.strings.String157;
				}
				else
				{
					removeWPCheck.Content = removeWPCheck.Content;
				}
				if (aeroCheck.Content.ToString().Length > 46)
				{
					string stringdate = aeroCheck.Content.ToString().Substring(0, 42);
					aeroCheck.Content = stringdate.ToString() + "...";
					aeroCheck.ToolTip = ObriTo.Properties.strings.String158;
				}
				else
				{
					aeroCheck.Content = aeroCheck.Content;
				}
				if (checkBoxFont.Content.ToString().Length > 46)
				{
					string stringdate = checkBoxFont.Content.ToString().Substring(0, 42);
					checkBoxFont.Content = stringdate.ToString() + "...";
					checkBoxFont.ToolTip = ObriTo.Properties.strings.String159;
				}
				else
				{
					checkBoxFont.Content = checkBoxFont.Content;
				}
				if (enableAutoUpdate.Content.ToString().Length > 46)
				{
					string stringdate = enableAutoUpdate.Content.ToString().Substring(0, 42);
					enableAutoUpdate.Content = stringdate.ToString() + "...";
					enableAutoUpdate.ToolTip = ObriTo.Properties.strings.String161;
				}
				else
				{
					enableAutoUpdate.Content = enableAutoUpdate.Content;
				}
				if (Hibernate.Content.ToString().Length > 46)
				{
					string stringdate = Hibernate.Content.ToString().Substring(0, 42);
					Hibernate.Content = stringdate.ToString() + "...";
					Hibernate.ToolTip = ObriTo.Properties.strings.String162;
				}
				else
				{
					Hibernate.Content = Hibernate.Content;
				}
				if (ShowHidechkBox.Content.ToString().Length > 46)
				{
					string stringdate = ShowHidechkBox.Content.ToString().Substring(0, 42);
					ShowHidechkBox.Content = stringdate.ToString() + "...";
					ShowHidechkBox.ToolTip = ObriTo.Properties.strings.MINIMIZE_TO_SYSTEM_TRAY;
				}
				else
				{
					ShowHidechkBox.Content = ShowHidechkBox.Content;
				}
				if (ShowNotifications.Content.ToString().Length > 46)
				{
					string stringdate = ShowNotifications.Content.ToString().Substring(0, 42);
					ShowNotifications.Content = stringdate.ToString() + "...";
					ShowNotifications.ToolTip = ObriTo.Properties.strings.SHOW_DESKTOP_NOTIFICATIONS;
				}
				else
				{
					ShowNotifications.Content = ShowNotifications.Content;
				}
				if (ShowRemoteaccessNotificationschkBox.Content.ToString().Length > 46)
				{
					string stringdate = ShowRemoteaccessNotificationschkBox.Content.ToString().Substring(0, 42);
					ShowRemoteaccessNotificationschkBox.Content = stringdate.ToString() + "...";
					ShowRemoteaccessNotificationschkBox.ToolTip = ObriTo.Properties.strings.String168;
				}
				else
				{
					ShowRemoteaccessNotificationschkBox.Content = ShowRemoteaccessNotificationschkBox.Content;
				}
				if (KeyCombination.Content.ToString().Length > 46)
				{
					string stringdate = KeyCombination.Content.ToString().Substring(0, 42);
					KeyCombination.Content = stringdate.ToString() + "...";
					KeyCombination.ToolTip = ObriTo.Properties.strings.String_SettingsKeyCombinations;
				}
				else
				{
					KeyCombination.Content = KeyCombination.Content;
				}
				if (enableLanCombo.Content.ToString().Length > 46)
				{
					string stringdate = enableLanCombo.Content.ToString().Substring(0, 42);
					enableLanCombo.Content = stringdate.ToString() + "...";
					enableLanCombo.ToolTip = ObriTo.Properties.strings.String160;
				}
				else
				{
					enableLanCombo.Content = enableLanCombo.Content;
				}
				if (SetCursor.Content.ToString().Length > 46)
				{
					string stringdate = SetCursor.Content.ToString().Substring(0, 42);
					SetCursor.Content = stringdate.ToString() + "...";
					SetCursor.ToolTip = ObriTo.Properties.strings.String_SettingsCursor;
				}
				else
				{
					SetCursor.Content = SetCursor.Content;
				}
				if (RemberHostKey.Content.ToString().Length > 46)
				{
					string stringdate = RemberHostKey.Content.ToString().Substring(0, 42);
					RemberHostKey.Content = stringdate.ToString() + "...";
					RemberHostKey.ToolTip = ObriTo.Properties.strings.String_SettingsPersonalKey;
				}
				else
				{
					RemberHostKey.Content = RemberHostKey.Content;
				}
				if (HWAcclr.Content.ToString().Length > 46)
				{
					string stringdate = HWAcclr.Content.ToString().Substring(0, 42);
					HWAcclr.Content = stringdate.ToString() + "...";
					HWAcclr.ToolTip = ObriTo.Properties.strings.String163;
				}
				else
				{
					HWAcclr.Content = HWAcclr.Content;
				}
				if (ConnectViaRDP.Content.ToString().Length > 46)
				{
					string stringdate = ConnectViaRDP.Content.ToString().Substring(0, 42);
					ConnectViaRDP.Content = stringdate.ToString() + "...";
					ConnectViaRDP.ToolTip = ObriTo.Properties.strings.String164;
				}
				else
				{
					ConnectViaRDP.Content = ConnectViaRDP.Content;
				}
				if (AllowWindowsLoginCB.Content.ToString().Length > 46)
				{
					string stringdate = AllowWindowsLoginCB.Content.ToString().Substring(0, 42);
					AllowWindowsLoginCB.Content = stringdate.ToString() + "...";
					AllowWindowsLoginCB.ToolTip = ObriTo.Properties.strings.String167;
				}
				else
				{
					AllowWindowsLoginCB.Content = AllowWindowsLoginCB.Content;
				}

				// What follows depends on whether the ini file records a desktop login: the
				// tooltip on the back button, the login labels and the sign-up and configure
				// banners all change with it.
				PreferenceGrid.Visibility = Visibility.Visible;
				if (ini.Read("Login", "DesktopIconClick") == "true")
				{
					BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToAlwaysON;
					ShowLoggedInLabel = Visibility.Visible;
					ShowLoginLabel = Visibility.Collapsed;
					SignUpNowGrid.Visibility = Visibility.Collapsed;
					// For this product name, the configure banner is swapped for the free-trial
					// grid only for users or super admins whose service type is "2" or "3" and
					// whose service has started. Other roles just hide the banner.
					if("RemotePC" == App.ProductName)
                    {
						if(App.IsUser || App.IsSuperAdmin)
                        {
							#region check service status
							if((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim()=="1")
                            {
								ConfigureNowGrid.Visibility = Visibility.Collapsed;
								ShowFreeTrialWithoutConfigureGrid();
								RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid6");

							}
							#endregion
						}
						else
                        {
							ConfigureNowGrid.Visibility = Visibility.Collapsed;
						}
                    }
					else
                    {
						ConfigureNowGrid.Visibility = Visibility.Collapsed;
						ShowFreeTrialWithoutConfigureGrid();
						RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid7");
					}
				}
				else
				{
					BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToLogin;
					ShowLoggedInLabel = Visibility.Collapsed;
					ShowLoginLabel = Visibility.Visible;
					SignUpNowGrid.Visibility = Visibility.Visible;
					ConfigureNowGrid.Visibility = Visibility.Collapsed;
					// When logged out, an open trusted-device prompt is closed so it does not stay
					// over the preferences.
					if (Trustedwindow_Grid.Visibility == Visibility.Visible)
					{
						CollapseTrustedPrompt();
					}
				}
				// The list gets a 34-unit bottom margin when either banner is still visible. This
				// is worked out before ConfigureNowGrid is collapsed below, so it reflects the
				// state left by the branches above.
				if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
				{
					GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
				}
				else
				{
					GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
				}
				// Every other main grid is collapsed so that only the preferences panel shows, and
				// the window is made visible in case it was hidden.
				ConfigureNowGrid.Visibility = Visibility.Collapsed;
				ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
				LoginGrid.Visibility = Visibility.Collapsed;
				SSOLoginGrid.Visibility = Visibility.Collapsed;
				LoggedInGrid.Visibility = Visibility.Collapsed;
				AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
				ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
				EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
				FeedbackGrid.Visibility = Visibility.Collapsed;
				this.Visibility = Visibility.Visible;
			}
			removeWPCheck.Focus();
		}
    }
}
