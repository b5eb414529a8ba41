/*
 * Builds machine identifiers, keeps settings in INI files, drives the tray icon and reports
 * connected viewers. AppendSerialNumberToMacid stores the machine ID in the shared ini, the MACID
 * field and the JSON settings, while UpdateHostDesc writes a randomized host description to both
 * ini and HostDesc.ini. HardDiskSerialNumber, GetIPV6 and GetAllIPV6Address read hardware through
 * WMI and NetworkInterface data. The viewer count and list methods read HostDesc.ini first and
 * fall back to RPCSettings.ini for the classic values. Most methods catch and log exceptions,
 * returning whatever value they had built so far.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security.Principal;
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Web;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using System.Net.WebSockets;
using system = System.Windows.Forms.Application;

namespace ObriTo
{
	/// <summary>
	/// Interaction logic for RemotePCSuit.xaml
	/// </summary>
	public partial class RemotePCSuit : Window, INotifyPropertyChanged
	{
		#region AppendSerialNumberToMacid
		/// <summary>
		/// Joins the two parts with an underscore, so "AB12" and "XY9" become "AB12_XY9". The ini
		/// is written first, so if a later step throws, the file already holds the new ID.
		/// </summary>
		private void AppendSerialNumberToMacid(string SerialMACID, string SerialNumber)
		{
			try
			{
				string MACIDWithSerialNumber = SerialMACID +"_"+ SerialNumber;
				ini.Write("ID", MACIDWithSerialNumber, "General Settings");
				MACID = MACIDWithSerialNumber;
				RPCSuiteLog.WriteLogFile("MACIDWithSerialNumber: " + MACIDWithSerialNumber);
				CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACIDWithSerialNumber);
				
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ AppendSerialNumberToMacid: " + ex.ToString());
			}
		}
        #endregion

        #region SerialNumber
      
        /// <summary>
        /// Queries every Win32_DiskDrive, keeps only letters and digits of each serial and joins
        /// them with "|", so " WD-123 " and "S3 45" give "WD123|S345". A disk whose SerialNumber is
        /// null throws in ToString, which ends the loop through the outer catch and returns the
        /// serials gathered so far. The result is empty when no disk yields a serial.
        /// </summary>
        private static string HardDiskSerialNumber()
		{
			string storageSN = string.Empty;
			try
			{
				ManagementObjectSearcher mosDisks = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

				foreach (ManagementObject mo in mosDisks.Get())
				{
					string SerialNumber = mo.GetPropertyValue("SerialNumber").ToString().Trim();
					if (!string.IsNullOrEmpty(SerialNumber))
					{
						try
						{
							SerialNumber = Regex.Replace(SerialNumber, "[^A-Za-z0-9]", "");
						}
						catch (Exception ex)
						{
							RPCSuiteLog.WriteLogFile("E @ HardDiskSerialNumber 1 : " + ex.ToString());
						}
						// A serial made only of symbols is empty after stripping, so it is skipped
						// and logged.
						if (!string.IsNullOrEmpty(SerialNumber))
						{
							if (string.IsNullOrEmpty(storageSN))
							{
								storageSN = SerialNumber;
							}
							else
							{
								storageSN = storageSN + "|" + SerialNumber;

							}
						}
						else
						{
							RPCSuiteLog.WriteLogFile("one of the Hard disks serial number empty 1");
						}
					}
					else
					{
						RPCSuiteLog.WriteLogFile("one of the Hard disks serial number empty 2");
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ HardDiskSerialNumber : " + ex.ToString());
			}
			RPCSuiteLog.WriteLogFile("Full Hard Disk SerialNumber: " + storageSN);
			try
			{
				GC.Collect();
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ HardDiskSerialNumber GC Collect : [" + ex.ToString() + "]");
			}
			return storageSN;
		}
        #endregion

        #region GetIPV6

        /// <summary>
        /// Returns the first unicast address containing "fe80", taken across interfaces in array
        /// order. Colons and percent signs are removed and the text is cut to six characters, so
        /// "fe80::1a2b%12" becomes "fe801a2b12" and then "fe801a". The result is empty if no
        /// address matches.
        /// </summary>
        private string GetIPV6(NetworkInterface[] interfaces)
		{
			string IPV6 = string.Empty;
			try
			{
					foreach (NetworkInterface networkInterface in interfaces)
					{
						IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();
						foreach (UnicastIPAddressInformation unicastIPAddressInformation in iPInterfaceProperties.UnicastAddresses)
						{
							if (unicastIPAddressInformation.Address.ToString().Contains("fe80"))
							{
								IPV6 = unicastIPAddressInformation.Address.ToString().Replace(":", "").Replace("%", "");
								if (IPV6.Length > 6)
								{
									IPV6 = IPV6.Substring(0, 6);
								}
								return IPV6;
							}
						}
					}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ GetIPV6 : " + ex.ToString());
			}
			if (IPV6.Length > 6)
			{
				IPV6 = IPV6.Substring(0, 6);
			}
			return IPV6;
		}


		private NetworkInterface[] GetAllNetworkInterfaces()
		{
			return NetworkInterface.GetAllNetworkInterfaces();
		}


		/// <summary>
		/// Takes at most one matching address per interface, because each break leaves only the
		/// inner loop. Addresses are stripped like GetIPV6 but not truncated, then joined with "|".
		/// For example, two interfaces give "fe801a2b12|fe805e6f7".
		/// </summary>
		private string GetAllIPV6Address(NetworkInterface[] interfaces)
		{
			string IPV6 = string.Empty;
			try
			{
				foreach (NetworkInterface networkInterface in interfaces)
				{
					IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();
					foreach (UnicastIPAddressInformation unicastIPAddressInformation in iPInterfaceProperties.UnicastAddresses)
					{
						if (unicastIPAddressInformation.Address.ToString().Contains("fe80"))
						{
							string NextIP = unicastIPAddressInformation.Address.ToString().Replace(":", "").Replace("%", "");
							if (string.IsNullOrEmpty(IPV6))
							{
								IPV6 = NextIP;
								break;
							}
							else
							{
								IPV6 = IPV6 + "|" + NextIP;
								break;
							}							
						}
					}
				}
				
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ GetAllIPV6Address : " + ex.ToString());
			}
			return IPV6;
		}

		/// <summary>
		/// Uses the stored description, or the machine name when it is blank. The description is
		/// cut to 44 characters and given "_" plus a random number from 10000 to 99998, so
		/// "OFFICE-PC" may become "OFFICE-PC_48213". The longest result is 50 characters.
		/// </summary>
		private void UpdateHostDesc()
		{
			try
			{
				IniFileForUnicode IniFile = new IniFileForUnicode("HostDesc.ini");
				string NXTHostDesc = IniFile.Read("Host Description", "RegSettings").Trim();
				if (string.IsNullOrEmpty(NXTHostDesc))
				{
					NXTHostDesc = Environment.MachineName;
				}

				string NewNXTHostDesc = NXTHostDesc;
				if (!string.IsNullOrEmpty(NewNXTHostDesc))
				{
					string Srandom = new Random().Next(10000, 99999).ToString();
					RPCSuiteLog.WriteLogFile("srandom: " + Srandom);
					if (NXTHostDesc.Length > 44)
					{
						NewNXTHostDesc = NXTHostDesc.Substring(0, 44) + "_" + Srandom;
					}
					else
					{
						NewNXTHostDesc = NXTHostDesc + "_" + Srandom;
					}
					// The same value goes under two keys in both files, so readers of either file
					// see one description.
					ini.Write("Host Description", NewNXTHostDesc, "RegSettings");
					ini.Write("ScriptHostDesc", NewNXTHostDesc, "RegSettings");
					IniFile.WriteUnicode("Host Description", NewNXTHostDesc, "RegSettings");
					IniFile.WriteUnicode("ScriptHostDesc", NewNXTHostDesc, "RegSettings");
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ UpdateHostDesc: " + ex.ToString());
			}
		}

		#endregion



		
		/// <summary>
		/// Settings are read before dispatching, and the icon is built on the UI thread through a
		/// synchronous Invoke. The call is skipped when there is no current Application.
		/// </summary>
		public void ShowORHideTray()
		{

			try
			{
				string username1 = ini.Read("Username", "DesktopIconClick");
				// The hideTray flag is read from a section whose name is the stored Username
				// value.
				string HideTrayStatus = ini.Read("hideTray", username1);
				string strLogin = ini.Read("Login", "DesktopIconClick");
				string sServiceType = ini.Read("ServiceType", "General Settings").Trim();
				string sServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();
               
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
				{					
					// An icon is created only once. Later calls keep its type and change only its
					// visibility.
					if (notifyIcon == null)
					{
						// Not logged in gives NotLoggedIn. A live session flag gives InSession,
						// which takes priority. ServiceType "2" with ServiceStarted "1" gives
						// Online, and anything else gives Offline.
						if (strLogin == "true")
						{
							if(ini.Read("InSession", "General Settings") == "1" || ini.Read("InstantInSession", "General Settings") == "1")
							{
								RPCSuiteLog.WriteLogFile("%%%%% Showing Insession tray icon");
								notifyIcon = new NotifyIcon(NotifyIcon.NotifyIconType.InSession, null, "");
							}
							else
							{
								if(sServiceType == "2" && sServiceStarted == "1")
                                {
									RPCSuiteLog.WriteLogFile("%%%%% Showing Online tray icon");
									notifyIcon = new NotifyIcon(NotifyIcon.NotifyIconType.Online, null, "");
								}
								else
                                {
									RPCSuiteLog.WriteLogFile("%%%%% Showing Offline tray icon");
									notifyIcon = new NotifyIcon(NotifyIcon.NotifyIconType.Offline, null, "");
								}								
							}							
						}
						else
						{
							RPCSuiteLog.WriteLogFile("%%%%% Showing notLoggedin tray icon");
							notifyIcon = new NotifyIcon(NotifyIcon.NotifyIconType.NotLoggedIn, null, "");
						}								
					}
						
					// Hides on "1" or on "true" in any letter case. Any other value, empty
					// included, shows the icon.
					if ((HideTrayStatus == "1") || (HideTrayStatus.ToLower() == "true"))
					{
						notifyIcon.Visibility = Visibility.Collapsed;
						notifyIcon.HideNotifyIcon();
						RPCSuiteLog.WriteLogFile("%%%%% Hiding Tray true");
					}
					else
					{
						notifyIcon.Visibility = Visibility.Visible;
						notifyIcon.ShowNotifyIcon();
						RPCSuiteLog.WriteLogFile("%%%%% Hiding Tray false");
					}
				
				});
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ ShowORHideTray [" +ex.ToString() + "]");
			}
		}


		public void DisplayNotification(string message)
		{
			try
			{
				// A blank or null message shows nothing.
				if (string.IsNullOrWhiteSpace(message))
					return;

				NotificationContent obj = new NotificationContent();
				obj.Message = message;
				NotificationManager.GetInstance.Show(obj);
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ DisplayNotification : " + ex.ToString());
			}
		}

		#region get Machine Lists

		/// <summary>
		/// A missing or non-numeric count parses to 0, so "3" and "" give "3". An exception before
		/// the sum returns "0".
		/// </summary>
		public string GetClassicAndPerfConnectedViewersCount()
        {
			int NoOfMachines = 0;
			try
			{
				string ClassicCount = GetClassicCount();
				IniFileForUnicode IniFile = new IniFileForUnicode("HostDesc.ini");
				string perf_count = IniFile.Read("perf_count", "perf_multiple_conn");
				int loc;
				int perf;
				int.TryParse(ClassicCount, out loc);
				int.TryParse(perf_count, out perf);
				NoOfMachines = loc + perf;
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ GetClassicAndPerfConnectedViewersCount [" + ex.ToString() + "]");
			}
			return NoOfMachines.ToString();
        }

		/// <summary>
		/// The two lists are joined directly with no separator added. A blank classic list yields
		/// the perf list alone.
		/// </summary>
		public string GetClassicAndPerfConnectedViewersList()
        {
			string UserNames = string.Empty;
			try
			{
				string ClassicLst = GetClassicViewerList();
				IniFileForUnicode IniFile = new IniFileForUnicode("HostDesc.ini");
				string perf_lst = IniFile.ReadUnicodeData("perf_machine_list", "perf_multiple_conn");
				if (!string.IsNullOrWhiteSpace(ClassicLst))
                {
					UserNames = ClassicLst + perf_lst;
				}
                else
                {
					UserNames = perf_lst;
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @ GetClassicAndPerfConnectedViewersList [" + ex.ToString() + "]");
			}
			return UserNames;
		}


		/// <summary>
		/// Returns the raw string, which is empty when neither file has a value. The Unicode file
		/// is checked first.
		/// </summary>
		public string GetClassicCount()
		{
			string NoOfMachines = string.Empty;
			try
			{
				IniFileForUnicode IniFileUnicode = new IniFileForUnicode("HostDesc.ini");
				NoOfMachines = IniFileUnicode.ReadUnicodeData("count", "multiple_conn");
				if (string.IsNullOrWhiteSpace(NoOfMachines))
				{
					IniFile ini1 = new IniFile("RPCSettings.ini");
					NoOfMachines = ini1.Read("count", "multiple_conn");
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @DW- GetClassicCount [" + ex.ToString() + "]");
			}
			return NoOfMachines;
		}

		/// <summary>
		/// Falls back to RPCSettings.ini only when the HostDesc.ini value is blank or whitespace.
		/// </summary>
		public string GetClassicViewerList()
		{
			string ConvertedXML = string.Empty;
			try
			{
				IniFileForUnicode IniFileUnicode = new IniFileForUnicode("HostDesc.ini");
				ConvertedXML = IniFileUnicode.ReadUnicodeData("machine_list", "multiple_conn");
				if (string.IsNullOrWhiteSpace(ConvertedXML))
				{
					IniFile ini2 = new IniFile("RPCSettings.ini");
					ConvertedXML = ini2.Read("machine_list", "multiple_conn");
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("E @DW- GetClassicViewerList [" + ex.ToString() + "]");
			}
			return ConvertedXML;
		}
        #endregion

    }
}
