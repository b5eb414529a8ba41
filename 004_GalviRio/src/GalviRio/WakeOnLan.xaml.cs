/*
 * Builds the list of online account computers, restores the saved WOLMID choice into the form, and
 * on OK checks the chosen mode, writes the ini keys under the user's section and notifies the
 * service. The combo's index picks the mode: 0 is none, 1 is local mediators and 2 is a public
 * address. Its selection-changed handler shows the matching panel. Cancel closes without writing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Chooses how this computer can be woken: by up to five online computers of the account on
    /// the same network, or by a magic packet sent to a public address and port. The choice is
    /// stored as WOLMID ("1|ownMac|id1|id2..." or "2|ownMac|address|port", empty for none) in the
    /// user's section, and handed to the service with the host details update.
    /// </summary>
    public partial class WakeOnLan : Window
    {
        private const int MaxAllowedMediators = 5;

        /// <summary>
        /// Section name for every value this window reads and writes, taken from the Username key
        /// of DesktopIconClick.
        /// </summary>
        private readonly string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

        /// <summary>
        /// Placed second in every non-empty WOLMID this window writes.
        /// </summary>
        private readonly string systemEtherNetMacID = ConfigurationIniFile.GetInstance.Read("AllAdapterMacAddress", "General Settings");

        public WakeOnLan()
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            // Keeps hosts with status 1 or 2 that are not shown as this computer, and only one
            // entry per MachineID. A null host list gives an empty list.
            List<RemoteHostModel> onlineHosts = RemotePCMainUI.GetInstance.CompleteHostList?
                .Where(h => (h.HostStatus == 1 || h.HostStatus == 2) && h.ShowSelfComputer != Visibility.Visible)
                .GroupBy(h => h.MachineID).Select(g => g.First()).ToList() ?? new List<RemoteHostModel>();
            LocalMachineList.ItemsSource = onlineHosts;

            // A missing or empty value splits to a single empty string, which matches neither
            // branch and leaves the combo index unchanged.
            string[] wolValues = ConfigurationIniFile.GetInstance.Read(Strings.WOLMID, userName).Trim().Split('|');
            if (wolValues[0] == "1")
            {
                WOLCombo.SelectedIndex = 1;
                // Skip(2) drops the mode and own MAC, so "1|mac|m1|m2" reselects m1 and m2. Saved
                // ids that are no longer in the online list are not selected.
                foreach (RemoteHostModel host in onlineHosts.Where(h => wolValues.Skip(2).Contains(h.MachineID)))
                    LocalMachineList.SelectedItems.Add(host);
            }
            else if (wolValues[0] == "2" && wolValues.Length == 4)
            {
                WOLCombo.SelectedIndex = 2;
                PublicIpAddress.Text = wolValues[2];
                Port.Text = wolValues[3];
            }
        }

        private void WOLCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still creating elements,
            // before the panels exist.
            if (WOLLocalNetwork == null)
                return;
            WOLLocalNetwork.Visibility = WOLCombo.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
            WOLPublicIP.Visibility = WOLCombo.SelectedIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
            txtError.Visibility = Visibility.Collapsed;
        }

        private void Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that contains a non-digit; the port range is checked on OK.
            e.Handled = !e.Text.All(char.IsDigit);
        }

        private void WOLOK_Click(object sender, RoutedEventArgs e)
        {
            // Stays empty when mode 0 is chosen, so WOLMID is cleared.
            string wolmid = string.Empty;
            if (WOLCombo.SelectedIndex == 1)
            {
                List<RemoteHostModel> mediators = LocalMachineList.SelectedItems.Cast<RemoteHostModel>().ToList();
                // Allows 1 to MaxAllowedMediators selections; choosing 0 or 6 shows the error and
                // keeps the window open.
                if (mediators.Count == 0 || mediators.Count > MaxAllowedMediators)
                {
                    ShowError("Select one to " + MaxAllowedMediators + " computers.");
                    return;
                }
                wolmid = "1|" + systemEtherNetMacID + "|" + string.Join("|", mediators.Select(m => m.MachineID));
                // Stores the host names joined with a leading '|', e.g. "|PC1|PC2".
                ConfigurationIniFile.GetInstance.Write("WOL Local", "|" + string.Join("|", mediators.Select(m => m.HostName)), userName);
            }
            else if (WOLCombo.SelectedIndex == 2)
            {
                string address = PublicIpAddress.Text.Trim();
                if (!IsValidAddress(address))
                {
                    ShowError("Enter a valid public IP address or domain.");
                    return;
                }
                // The port must parse as an integer from 1 to 65535, so "0" or "70000" is refused.
                if (!int.TryParse(Port.Text.Trim(), out int port) || port < 1 || port > 65535)
                {
                    ShowError("Enter a port from 1 to 65535.");
                    return;
                }
                wolmid = "2|" + systemEtherNetMacID + "|" + address + "|" + port;
                ConfigurationIniFile.GetInstance.Write("WOL Public", address + "|" + port, userName);
            }
            else
            {
                // Mode 0 clears WOL Local only; WOL Public keeps its last value.
                ConfigurationIniFile.GetInstance.Write("WOL Local", string.Empty, userName);
            }
            ConfigurationIniFile.GetInstance.Write(Strings.WOLMID, wolmid, userName);
            // After WOLMID itself is written, the same value is stored inside a
            // HOST_DETAILS_UPDATE JSON text and then sent to the service.
            ConfigurationIniFile.GetInstance.Write("WOL Updated", "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + wolmid + "\"}}", userName);
            EventsToService.GetInstance.NotifyWOLUpdateToService(wolmid);
            Log.WriteLogFile("WakeOnLan : WOLMID [" + wolmid + "]");
            // Tells the caller of ShowDialog that a choice was saved; Cancel leaves it unset.
            DialogResult = true;
            Close();
        }

        private void WOLCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowError(string errorMsg)
        {
            txtError.Text = errorMsg;
            txtError.Visibility = Visibility.Visible;
        }

        /// <summary>An IPv4 address, or a domain name that resolves to one.</summary>
        private static bool IsValidAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
                return false;
            // A literal IPv4 address passes; a literal IPv6 address fails without a lookup.
            if (IPAddress.TryParse(address, out IPAddress ip))
                return ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
            try
            {
                // Otherwise a DNS lookup must return at least one IPv4 address, and any lookup
                // failure counts as invalid.
                return Dns.GetHostAddresses(address).Any(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
