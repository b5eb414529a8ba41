/*
 * Backs a WPF dialog that chooses how this machine can be woken over the network: not at all,
 * through up to five online mediator machines on the local network, or through a public address
 * and port. On construction it fetches the current host list from a broker over a WebSocket, keeps
 * the online hosts in PotentialMachineDetailsList, and restores the saved choice from
 * RPCSettings.ini into the combo box and SelectedMachineDetailsList. The add and remove handlers
 * edit the selected list, which is bound to LocalMachineList and must be refreshed by hand after
 * each change. On OK the choice is written back to the ini as a pipe-separated WOLMID value plus a
 * HOST_DETAILS_UPDATE JSON message, and then the named event Global\RPCWolUpdate is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ServiceProcess;
using System.Threading;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;
using File = System.IO.File;
using Clipboard = System.Windows.Clipboard;
using System.Net.Sockets;
using System.Net;
using ObriTo.Common;
using System.IO;
using System.Web;
using System.Threading.Tasks;
using WebSocketClient;
using System.Security.Cryptography;
using System.Web.Caching;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI;
using System.Windows.Interop;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for WakeOnLAN.xaml
    /// </summary>
    public partial class WakeOnLAN : Window
    {
        /// <summary>
        /// WebSocket to the broker, used only while GetLatestHostList runs; each connect attempt
        /// closes and replaces whatever is held here, and the method drops it again when its read
        /// loop ends.
        /// </summary>
        private WebSocketClient.RPCWebSocketClient webSockForHostList ;
        /// <summary>
        /// Settings store shared by every handler; most WOL reads and writes pass the
        /// DesktopIconClick Username value as their second argument, so each saved WOL value is
        /// tied to that user name.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Mediators the user has chosen. It is the ItemsSource of LocalMachineList, and a
        /// List&lt;T&gt; raises no change notifications, so the code calls
        /// LocalMachineList.Items.Refresh() after changing it for the screen to catch up.
        /// </summary>
        List<WolMachineDetails> SelectedMachineDetailsList = new List<WolMachineDetails>();
        /// <summary>
        /// Online hosts from the latest broker fetch that can still be offered as mediators;
        /// PopulateOnlineList clears and refills it, and AddMediator_Click binds it to
        /// MediatorComp.
        /// </summary>
        List<WolMachineDetails> PotentialMachineDetailsList = new List<WolMachineDetails>();
        /// <summary>
        /// Upper bound on SelectedMachineDetailsList.Count: AddMediator_Click refuses to open the
        /// picker at this size, and WOLAdd_Click stops adding once it is reached.
        /// </summary>
        private int MAXAllOWEDMEDIATORS = 5;
        /// <summary>
        /// This machine's adapter MAC value from General Settings; it becomes the second pipe field
        /// of every WOLMID string that the OK handler writes for the local or public mode.
        /// </summary>
        string SystemEtherNetMacID = string.Empty;
        
        bool _hideRequest;
        UIElement _parent;

        public WakeOnLAN()
        {
            // Switches the whole process, not only this window, to software rendering for WPF.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            // SourceInitialized fires once the window handle exists, which is when the icon helper
            // can act on the window.
            this.SourceInitialized += WindowIconHelper.RemoveIcon;
            SelectedMachineDetailsList.Clear();
            ConfigureWOL.Visibility = Visibility.Visible;
            PotentialMachineDetailsList.Clear();            
            LocalMachineList.ItemsSource = SelectedMachineDetailsList;
            // Loaded once here and not changed afterwards; every save path reads it.
            SystemEtherNetMacID = ini.Read("AllAdapterMacAddress", "General Settings");
            // The broker fetch runs here on the UI thread before the saved settings are parsed,
            // because both restore branches look mediators up in PotentialMachineDetailsList. The
            // window is not shown until the fetch returns, which can take many seconds of waits
            // and retries.
            PopulateOnlineList();
            // WOLMID is the current saved value. When it is empty but the legacy WOL key holds
            // something, the first branch restores from WOL and then deletes that key, so the
            // legacy value is read only once.
            string wolmid = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim();
            if (string.IsNullOrEmpty(wolmid) && !string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
            {
                wolmid = ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim();
                // Layout shared by both stored formats: field 0 is the mode (1 local, 2 public),
                // field 1 this machine's MAC value, then either mediator entries or the public
                // address and port. For example, 1|M|a|b splits into four fields and yields
                // mediators a and b.
                string[] WOLValues = wolmid.Split('|');
                try
                {
                    // A public entry needs exactly four fields, mode, MAC, address and port; any
                    // other count still selects combo index 1 rather than the public page.
                    if (wolmid.StartsWith("2|"))//public
                    {
                        if (WOLValues.Length == 4)
                        {
                            PublicIpAddress.Text = WOLValues[2];
                            Port.Text = WOLValues[3];
                            WOLCombo.SelectedIndex = 2;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = 1;
                        }
                    }
                    else if (wolmid.StartsWith("1|"))
                    {
                        // Mediators start at index 2; in the legacy value they are machine names,
                        // so they are matched against MachineName. Entries whose host is not
                        // online now are only logged and left out of the selection.
                        for (int i = 2; i < WOLValues.Length; i++)
                        {
                            if (PotentialMachineDetailsList.Any(a => a.MachineName == WOLValues[i]))
                            {
                                try
                                {
                                    WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineName == WOLValues[i]);
                                    if (existingDetail != null)
                                    {
                                        SelectedMachineDetailsList.Add(existingDetail);
                                    }
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[i] + " in latest online list");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[i] + " in latest online list");
                            }
                        }
                        // The selected list changed without notifications, so the bound list view
                        // is refreshed before the combo switches to the local page.
                        LocalMachineList.Items.Refresh();
                        WOLCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        WOLCombo.SelectedIndex = 0; //none
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception loading old WOL details " + ex.ToString());
                    WOLCombo.SelectedIndex = 0; //none
                }
                // The legacy key is removed whether parsing worked or not; a later save writes
                // WOLMID instead.
                ini.DeleteKey("WOL", ini.Read("Username", "DesktopIconClick"));
            }
            else                
            {
                // The current WOLMID format matches mediator entries by MachineID instead of
                // MachineName. An empty value starts with neither prefix, so the combo ends on
                // index 0.
                string[] WOLValues = wolmid.Split('|');
                try
                {
                    if (wolmid.StartsWith("2|"))//public
                    {
                        if (WOLValues.Length == 4)
                        {
                            PublicIpAddress.Text = WOLValues[2];
                            Port.Text = WOLValues[3];
                            WOLCombo.SelectedIndex = 2;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = 1;
                        }
                    }
                    else if (wolmid.StartsWith("1|"))
                    {
                        for (int i = 2; i < WOLValues.Length; i++)
                        {
                            // Lookup by MachineID, the value the OK handler writes into WOLMID for
                            // each selected mediator.
                            if (PotentialMachineDetailsList.Any(a => a.MachineID == WOLValues[i]))
                            {
                                try
                                {
                                    WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineID == WOLValues[i]);
                                    if (existingDetail != null)
                                    {
                                        SelectedMachineDetailsList.Add(existingDetail);
                                    }
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[i] + " in latest online list");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[i] + " in latest online list");
                            }
                        }
                        LocalMachineList.Items.Refresh();
                        WOLCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        WOLCombo.SelectedIndex = 0; //none
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception loading WOL details " + ex.ToString());
                    WOLCombo.SelectedIndex = 0; //none
                }                
            }
        }

        #region x button
        /// <summary>
        /// Close button in the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A ShowDialog caller receives false here, meaning nothing was saved.
            DialogResult = false;
            this.Close();
        }
        #endregion

        #region AddMediator
        private void AddMediator_Click(object sender, RoutedEventArgs e)
        {
            // The picker is only opened while fewer than MAXAllOWEDMEDIATORS mediators are
            // selected; at the limit the user gets an error message instead.
            if (SelectedMachineDetailsList.Count < MAXAllOWEDMEDIATORS)
            {
                // Opening the picker hides ConfigureWOL, rebinds MediatorComp to a cleared list
                // and refetches the online hosts from the broker, so every open sees a fresh list
                // that leaves out hosts whose MAC value and MachineID both match a selected entry.
                MediatorComp.UnselectAll();
                ConfigureWOL.Visibility = Visibility.Collapsed;
                headingLabel.Content = Properties.strings.String_Addcomputers;
                PotentialMachineDetailsList.Clear();
                MediatorComp.ItemsSource = PotentialMachineDetailsList;
                PopulateOnlineList();
                MediatorComp.Items.Refresh();
                // An empty result means there is nothing to add, so the heading and ConfigureWOL
                // panel are restored after the message. When the fetch itself failed,
                // PopulateOnlineList has already shown its own message, and this one follows it.
                if (PotentialMachineDetailsList.Count == 0 &&
                    ConfigureWOL.Visibility == Visibility.Collapsed)
                {
                    RPCSuiteLog.WriteLogFile("No More Computers Available as mediator for WOL");
                    CommonUtilityFunctions.ShowMsgBox(this,
                                             Properties.strings.String_Noavailable,
                                             1, "");
                    ConfigureWOL.Visibility = Visibility.Visible;
                    headingLabel.Content = Properties.strings.String187;
                    return;
                }
            }
            else
            {
                //Populating the local machine list in UI properly for keeping in sync
                LocalMachineList.Items.Refresh();
                CommonUtilityFunctions.ShowMsgBox(this,
                                Properties.strings.String_YouCanError, 1, Properties.strings.String_Addcomputers);
                return;
            }
        }
        #endregion

        #region RemoveMediator
        private void RemoveMediator_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each highlighted row is matched first by EthernetMacID and, failing that, by
                // MachineID; the matching entry is removed from SelectedMachineDetailsList and its
                // name is also taken out of the saved WOL Local list.
                if (LocalMachineList.SelectedItems.Count > 0)
                {
                    foreach (WolMachineDetails machine in LocalMachineList.SelectedItems)
                    {
                        try
                        {
                            if (SelectedMachineDetailsList.Any(a => a.EthernetMacID == machine.EthernetMacID))
                            {
                                try
                                {
                                    WolMachineDetails Delmachine = SelectedMachineDetailsList.Find(m => m.EthernetMacID == machine.EthernetMacID);
                                    if (Delmachine != null)
                                    {
                                        SelectedMachineDetailsList.Remove(Delmachine);
                                        // WOL Local holds pipe-joined names with a leading
                                        // separator, as the OK handler writes it. For example,
                                        // removing PC2 from |PC1|PC2 splits into an empty element,
                                        // PC1 and PC2, filters PC2 out and writes back |PC1.
                                        string MediatorString = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(MediatorString.Trim()))
                                            {
                                                string[] MediatorString1 = MediatorString.Split('|');
                                                if (MediatorString1.Length > 0)
                                                {
                                                    for (int i = 0; i < MediatorString1.Length; i++)
                                                    {
                                                        if (MediatorString1[i] == Delmachine.MachineName)
                                                        {
                                                            // Filtering by value drops every element equal to
                                                            // the name, not only the one at index i.
                                                            MediatorString1 = MediatorString1.Where(w => w != MediatorString1[i]).ToArray();
                                                        }
                                                    }
                                                }
                                                // The filtered array is written back only while it
                                                // still has an element; the leading empty element
                                                // keeps it non-empty for values written by the OK
                                                // handler, so removing the last name writes an empty
                                                // string.
                                                if (MediatorString1.Length > 0)
                                                {
                                                    MediatorString = string.Join("|", MediatorString1);
                                                    ini.Write("WOL Local", MediatorString, ini.Read("Username", "DesktopIconClick"));
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Couldn't remove from machine list" + ex.ToString());
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't remove " + machine?.ToString() + " from machine list");
                                }
                            }
                            else if (SelectedMachineDetailsList.Any(a => a.MachineID == machine.MachineID))
                            {
                                try
                                {
                                    WolMachineDetails Delmachine = SelectedMachineDetailsList.Find(m => m.MachineID == machine.MachineID);
                                    if (Delmachine != null)
                                    {
                                        SelectedMachineDetailsList.Remove(Delmachine);
                                        string MediatorString = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(MediatorString.Trim()))
                                            {
                                                string[] MediatorString1 = MediatorString.Split('|');
                                                if (MediatorString1.Length > 0)
                                                {
                                                    for (int i = 0; i < MediatorString1.Length; i++)
                                                    {
                                                        if (MediatorString1[i] == Delmachine.MachineName)
                                                        {
                                                            MediatorString1 = MediatorString1.Where(w => w != MediatorString1[i]).ToArray();
                                                        }
                                                    }
                                                }
                                                if (MediatorString1.Length > 0)
                                                {
                                                    MediatorString = string.Join("|", MediatorString1);
                                                    ini.Write("WOL Local", MediatorString, ini.Read("Username", "DesktopIconClick"));
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Couldn't remove from machine list" + ex.ToString());
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't remove " + machine?.ToString() + " from machine list");
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Refresh runs once after all removals so LocalMachineList drops the removed rows.
                LocalMachineList.Items.Refresh();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Remove Mediator [" + ex.ToString() + "]");
            }
        }
        #endregion

        #region ComboBox
        /// <summary>
        /// Index 0 hides both panels, 1 shows the local mediator panel and 2 the public address
        /// panel; these indices match the values the constructor and the OK handler use.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (WOLCombo.SelectedIndex == 1)//local
            {
                LocalMachineList.Items.Refresh();
                WOLLocalNetwork.Visibility = Visibility.Visible;
                WOLPublicIP.Visibility = Visibility.Collapsed;
                //if selected machine is not available in LocalMachineList
                //read from ini and add to that list if ini has values
                if (SelectedMachineDetailsList.Count == 0)
                {
                    string MediatorString = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                    if (!string.IsNullOrEmpty(MediatorString.Trim()))
                    {
                        // Names start at index 1 because the saved value begins with a separator,
                        // so element 0 is empty. This refill only runs while nothing is selected,
                        // and each name found online is added once per MachineID.
                        string[] MediatorString1 = MediatorString.Split('|');
                        if (MediatorString1.Length > 1)
                        {
                            for (int i = 1; i < MediatorString1.Length; i++)
                            {
                                if (PotentialMachineDetailsList.Any(a => a.MachineName == MediatorString1[i]))
                                {
                                    try
                                    {
                                        WolMachineDetails existingDetail = PotentialMachineDetailsList.Find(m => m.MachineName == MediatorString1[i]);
                                        if (existingDetail != null)
                                        {
                                            if (!SelectedMachineDetailsList.Any(m => m.MachineID == existingDetail.MachineID))
                                            {
                                                SelectedMachineDetailsList.Add(existingDetail);
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldn't get " + MediatorString1[i] + " in latest online list");
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't find " + MediatorString1[i] + " in latest online list");
                                }
                            }

                        }
                    }
                }
            }
            else if (WOLCombo.SelectedIndex == 2)//public
            {
                WOLLocalNetwork.Visibility = Visibility.Collapsed;
                WOLPublicIP.Visibility = Visibility.Visible;
                // Saved public values are loaded only when either box is empty, so text already
                // filled by the constructor or typed by the user is kept. WOL Public holds
                // address|port; a value with any other field count, or an empty value, only puts
                // the default String_9 into Port.
                if (string.IsNullOrEmpty(Port.Text.Trim()) || string.IsNullOrEmpty(PublicIpAddress.Text.Trim()))
                {
                    string PublicIPandPort = ini.Read("WOL Public", ini.Read("Username", "DesktopIconClick"));
                     if (!string.IsNullOrEmpty(PublicIPandPort.Trim()))
                    {
                        string[] PublicIPPort = PublicIPandPort.Split('|');
                        if (PublicIPPort.Length == 2)
                        {
                            PublicIpAddress.Text = PublicIPPort[0];
                            Port.Text = PublicIPPort[1];
                        }
                        else
                        {
                            Port.Text = Properties.strings.String_9;
                        }
                    }
                    else
                    {
                        Port.Text = Properties.strings.String_9;
                    }
                }
            }
            else
            {
                WOLPublicIP.Visibility = Visibility.Collapsed;
                WOLLocalNetwork.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region OK button
        /// <summary>
        /// Saving depends on the combo index; each successful path writes WOLMID and a WOL Updated
        /// JSON message and sets Global\RPCWolUpdate before closing. Validation failures show a
        /// message and keep the dialog open.
        /// </summary>
        private void WOLOK_Click(object sender, RoutedEventArgs e)
        {
            if (WOLCombo.SelectedIndex == 1) //Local
            {
                if (SelectedMachineDetailsList.Count > 0)
                {
                    string EthernetMacIDs = string.Empty;
                    string MachineNames = string.Empty;
                    
                    // Local mode writes WOLMID as 1|<this MAC>|id|id... and WOL Local as
                    // |name|name.... With mediators A (id a1) and B (id b1) this gives
                    // 1|<MAC>|a1|b1 and |A|B.
                    EthernetMacIDs = "1" + "|" + SystemEtherNetMacID;
                    
                    foreach (var selMachine in SelectedMachineDetailsList)
                    {
                        MachineNames = MachineNames + "|" + selMachine.MachineName;
                        EthernetMacIDs = EthernetMacIDs + "|" + selMachine.MachineID;
                    }
                    RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + EthernetMacIDs + "]");
                    ini.Write("WOLMID", EthernetMacIDs, ini.Read("Username", "DesktopIconClick"));
                    ini.Write("WOL Local", MachineNames, ini.Read("Username", "DesktopIconClick"));
                    // The message carries the same string as WOLMID in details.wol. It is stored
                    // under WOL Updated before the event is set, so the value is already in the
                    // ini when the event is signalled.
                    string jsonmessage = "{" + "\"message_type\":\"HOST_DETAILS_UPDATE\"" + "," + "\"details\":{" + "\"wol\":\"" + EthernetMacIDs + "\"" + "}" + "}";
                    ini.Write("WOL Updated", jsonmessage, ini.Read("Username", "DesktopIconClick"));
                    // Opens or creates the named manual-reset event; the Global\ prefix places it
                    // in the machine-wide namespace so waiters in other sessions see it, and being
                    // manual-reset it stays signalled until something resets it.
                    System.Threading.EventWaitHandle eventFetch_WOL =
                    new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCWolUpdate");
                    eventFetch_WOL.Set();  
                    RPCSuiteLog.WriteLogFile("WOL Update for mentioned mediators : [" + MachineNames + "]");
                    // True tells the ShowDialog caller that a new WOL setting was saved.
                    DialogResult = true;
                    this.Close();
                }
                else
                {
                    // Local mode with no mediators cannot be saved; the dialog stays open.
                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_CompMediator, 1, Properties.strings.String_Addcomputers);
                    return;
                }
            }
            else if (WOLCombo.SelectedIndex == 2) //Public
            {
                // Starts as the typed text and is replaced by the resolved address when resolution
                // yields one; this value is the one that must pass ValidateIPv4.
                string validDomainIPAddress = PublicIpAddress.Text;
                if (string.IsNullOrEmpty(PublicIpAddress.Text))
                {
                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_EnterPublicIP, 1, Properties.strings.String_InfoMissing);
                    PublicIpAddress.Focus();
                    return;
                }
                var outIPAddress = string.Empty;
                // CheckIsValidDomain takes host names and literal addresses, resolving with a
                // two-second limit; a failure or timeout keeps the dialog open with focus on the
                // address box.
                if (!CheckIsValidDomain(PublicIpAddress.Text.ToString(), out outIPAddress))
                {
                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_PublicIPError, 1, Properties.strings.String_IncorrectInfo);
                    PublicIpAddress.Focus();
                    return;
                }
                else
                {
                    if (!string.IsNullOrEmpty(outIPAddress))
                    {
                        validDomainIPAddress = outIPAddress;
                    }
                    if (ValidateIPv4(validDomainIPAddress))
                    {
                        // An empty port is replaced by the default String_9 and saved without
                        // running ValidatePort. In this branch WOLMID keeps the address as typed,
                        // while WOL Public keeps the resolved address when there is one.
                        if (string.IsNullOrEmpty(Port.Text.Trim()))//when port no given
                        {
                            Port.Text = Properties.strings.String_9;
                            string EthernetMacIDs = string.Empty;
                            EthernetMacIDs = "2" + "|" + SystemEtherNetMacID + "|" + PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                            RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + EthernetMacIDs + "]");
                            string publicIp_PortNo = string.Empty;
                            if (!string.IsNullOrEmpty(outIPAddress))
                            {
                                publicIp_PortNo = outIPAddress.Trim() + "|" + Port.Text.Trim();
                            }
                            else
                            {
                                publicIp_PortNo = PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                            }
                            ini.Write("WOLMID", EthernetMacIDs, ini.Read("Username", "DesktopIconClick"));
                            ini.Write("WOL Public", publicIp_PortNo, ini.Read("Username", "DesktopIconClick"));
                            string jsonmessage = "{" + "\"message_type\":\"HOST_DETAILS_UPDATE\"" + "," + "\"details\":{" + "\"wol\":\"" + EthernetMacIDs + "\"" + "}" + "}";
                            ini.Write("WOL Updated", jsonmessage, ini.Read("Username", "DesktopIconClick"));
                            System.Threading.EventWaitHandle eventFetch_WOL =
                            new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCWolUpdate");
                            eventFetch_WOL.Set();  
                            RPCSuiteLog.WriteLogFile("WOL Update" );
                            DialogResult = true;
                            this.Close();
                        }
                        else//when port no. and valid ip of public are given 
                        {
                            // A typed port must parse as a whole number from 0 to 65535; otherwise
                            // the dialog stays open with focus on Port.
                            if (ValidatePort(Port.Text.Trim()))
                            {    
                                string EthernetMacIDs = string.Empty;                         
                                string publicIp_PortNo = string.Empty;
                                // WOL Public stores address|port, using the resolved address when
                                // resolution produced one.
                                if (!string.IsNullOrEmpty(outIPAddress))
                                {
                                    publicIp_PortNo = outIPAddress.Trim() + "|" + Port.Text.Trim();
                                    EthernetMacIDs = "2" + "|" + SystemEtherNetMacID + "|" + outIPAddress.Trim() + "|" + Port.Text.Trim();
                                }
                                else
                                {
                                    publicIp_PortNo = PublicIpAddress.Text.Trim() + "|" + Port.Text.Trim();
                                    EthernetMacIDs = "2" + "|" + SystemEtherNetMacID + "|" + outIPAddress.Trim() + "|" + Port.Text.Trim();
                                }

                                RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + EthernetMacIDs + "]");                                
                                ini.Write("WOLMID", EthernetMacIDs, ini.Read("Username", "DesktopIconClick"));
                                ini.Write("WOL Public", publicIp_PortNo, ini.Read("Username", "DesktopIconClick"));
                                string jsonmessage = "{" + "\"message_type\":\"HOST_DETAILS_UPDATE\"" + "," + "\"details\":{" + "\"wol\":\"" + EthernetMacIDs + "\"" + "}" + "}";
                                ini.Write("WOL Updated", jsonmessage, ini.Read("Username", "DesktopIconClick"));
                                System.Threading.EventWaitHandle eventFetch_WOL =
                                new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCWolUpdate");
                                eventFetch_WOL.Set();  
                                RPCSuiteLog.WriteLogFile("WOL Update");
                                DialogResult = true;
                                this.Close();
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_PortError, 1, Properties.strings.String_IncorrectInfo);
                                Port.Focus();
                            }
                        }
                    }
                    else
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_ValidPublicIP, 1, Properties.strings.String_IncorrectInfo);
                        PublicIpAddress.Focus();
                        return;
                    }
                }
            }
            else if (WOLCombo.SelectedIndex == 0)// None
            {
                // None clears WOLMID and WOL Local, still stores an update message with an empty
                // wol field and sets the event, so the cleared setting is announced like any
                // other. DialogResult is false on this path even though settings were written.
                ini.Write("WOLMID", string.Empty, ini.Read("Username", "DesktopIconClick"));
                string jsonmessage = "{" + "\"message_type\":\"HOST_DETAILS_UPDATE\"" + "," + "\"details\":{" + "\"wol\":\"" + string.Empty + "\"" + "}" + "}";
                ini.Write("WOL Updated", jsonmessage, ini.Read("Username", "DesktopIconClick"));
                System.Threading.EventWaitHandle eventFetch_WOL =
                new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCWolUpdate");
                eventFetch_WOL.Set();
                RPCSuiteLog.WriteLogFile("WOL Update");
                //To refresh the local machine list in settings page
                ini.Write("WOL Local", string.Empty, ini.Read("Username", "DesktopIconClick"));
                DialogResult = false;
                this.Close();
            }
        }
        #endregion

        #region Cancel
        private void WOLCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything to the ini.
            DialogResult = false;
            this.Close();
        }
        #endregion

        #region Add Button
        private void WOLAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adds the highlighted picker rows up to the remaining room. For example, with 3
            // selected and 4 new rows highlighted, the budget is 5 - 3 = 2, two rows are added and
            // the loop stops; rows already selected by MachineID are skipped without using budget.
            if (MediatorComp.SelectedItems.Count > 0)
            {
                int AllowMaxiMedAdd = MAXAllOWEDMEDIATORS;
                AllowMaxiMedAdd = AllowMaxiMedAdd - SelectedMachineDetailsList.Count;
                foreach (WolMachineDetails machine in MediatorComp.SelectedItems)
                {
                    if (!SelectedMachineDetailsList.Any(m => m.MachineID == machine.MachineID))
                    {
                        SelectedMachineDetailsList.Add(machine);
                        AllowMaxiMedAdd--;
                    }
                    if (AllowMaxiMedAdd < 1)
                        break;
                }
                // Returns to the main page and refreshes LocalMachineList so the added rows
                // appear.
                ConfigureWOL.Visibility = Visibility.Visible;
                headingLabel.Content = Properties.strings.String187;
                LocalMachineList.Items.Refresh();
            }
            else
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_SelectAError ,1, "");
            }
        }
        #endregion

        #region Close Add mediator computer
        /// <summary>
        /// Leaves the picker without adding anything and returns to the main page.
        /// </summary>
        private void WOLClose_Click(object sender, RoutedEventArgs e)
        {
            LocalMachineList.Items.Refresh();
            ConfigureWOL.Visibility = Visibility.Visible;
            headingLabel.Content = Properties.strings.String187;
        }
        #endregion Close

        #region ValidationofIP

        /// <summary>
        /// Accepts only text with exactly four dot-separated parts, each accepted by byte.TryParse,
        /// so each part lies from 0 to 255. For example, a part of 256 fails, and so does text with
        /// three parts.
        /// </summary>
        private bool ValidateIPv4(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }
            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            byte tempForParsing;

            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }
        #endregion

        #region validatePort
        /// <summary>
        /// Convert.ToInt32 throws on non-numeric or out-of-range text, which the catch turns into
        /// false; parsed numbers are then limited to 0 to 65535. For example, 70000 parses but
        /// fails the range check.
        /// </summary>
        private bool ValidatePort(string portString)
        {
            try
            {
                int resultContainer = Convert.ToInt32(portString);
                if (resultContainer >= 0 && resultContainer <= 65535)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                return false;
            }

        }
        #endregion

        #region getlatesthostlist
        /// <summary>
        /// Reads the host list from App.dataPath plus the base64 UTF-8 form of the user name plus
        /// .rpc, under the shared lock from CommonUtilityFunctions. It returns true only with a
        /// non-empty list; an exception is retried up to three times with 10 ms sleeps, so at most
        /// four reads, before it is logged and false is returned.
        /// </summary>
        private bool GetLatestHostList_old(ref string ListOfHosts)
        {
            int i = 0;
            string username = string.Empty;
            username = ini.Read("Username", "DesktopIconClick");
            ListOfHosts = string.Empty;

            while (true)
            {
                try
                {
                    if (!string.IsNullOrEmpty(username))
                    {
                        string Base64UserName = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                            
                        RPCSuiteLog.WriteLogFile("Reading file for user - " + username);
                        if (File.Exists(App.dataPath + Base64UserName + ".rpc"))
                        {
                            string HostList = string.Empty;
                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                HostList = File.ReadAllText(App.dataPath + Base64UserName + ".rpc");
                            }
                            if (string.IsNullOrEmpty(HostList))
                            {
                                RPCSuiteLog.WriteLogFile("No hostlist to read from (empty) file");
                                break;
                            }
                            // A file holding removed host falls back to App.LastReadHostList, but
                            // only when that copy is non-empty and its host_details array is not
                            // empty.
                            if (HostList.Trim() == "removed host")
                            {
                                if (!string.IsNullOrEmpty(App.LastReadHostList) && !App.LastReadHostList.Contains("host_details\":[]"))
                                {
                                    ListOfHosts = App.LastReadHostList;
                                    return true;
                                }
                                break;
                            }
                            if (HostList.Trim() == "No Hosts" || HostList.Contains("host_details\":[]"))
                            {
                                // NO Machines in his list
                                break;
                            }
                            ListOfHosts = HostList;
                            return true;
                        }
                        break;
                    }
                    // An empty username skips the file entirely and returns false.
                    RPCSuiteLog.WriteLogFile(".rpc file not found for user [" + username + "]");
                    return false;
                }
                catch (Exception ex)
                {
                    if (i < 3)
                    {
                        System.Threading.Thread.Sleep(10);
                        i++;
                        continue;
                    }
                    RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex.Message);
                    break;
                }
            }
            return false;
        }
        /// <summary>
        /// Connects to the broker WebSocket and reads messages until a non-empty host_details
        /// message arrives, returning true with that raw JSON in ListOfHosts. It blocks the calling
        /// thread through every sleep below and returns false on certificate rejection, connection
        /// give-up, cancel_info, pwd_info, an empty host list, any exception, or when the service
        /// settings end the read loop.
        /// </summary>
        private bool GetLatestHostList(ref string ListOfHosts)
        {
            bool retVal = false;
            try
            {
                // The RegSettings Username value is the second argument for the HostPT and HostAT
                // reads below.
                var regKey = ini.Read("Username", "RegSettings");

                var bid = ini.Read("ID", "General Settings");

                ListOfHosts = string.Empty;
                string Result = string.Empty;
                var connectionRetryAttemptCount = 0;
                var dataReadRetryCount = 0;
                var sendWolTokenRequest = false;

                #region Read HOST LIST from Broker
                // HostPT is read once, but HostAT and the broker name are re-read on every pass
                // through the label below, so a HostAT value changed in the ini is used at the
                // next connect.
                string HostPT = ini.Read("HostPT", regKey);
                ServerCommunicator serverCommunicator = new ServerCommunicator();
            // Each goto HostPTToken comes back here to open a new connection; the retry counters
            // and the token flag are declared above the label, so the jump does not reset them.
            HostPTToken:
                while (true)
                {
                    string TokenAT = ini.Read("HostAT", regKey);
                    var hostListBrokerUrl = ini.Read("WB", "Broker");
                    // An empty WB value in the Broker section falls back to a built-in broker
                    // host.
                    if (string.IsNullOrEmpty(hostListBrokerUrl))
                    {
                        hostListBrokerUrl = "broker1.calvabex.example";
                    }
                    string Url = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}", hostListBrokerUrl, HostPT, TokenAT);
                    RPCSuiteLog.WriteLogFile("Creating WebsockBroker WOL");
                    // A socket left from an earlier pass is closed and dropped before a new one is
                    // made.
                    if (webSockForHostList != null)
                    {
                        if (webSockForHostList.isConnected)
                        {
                            webSockForHostList.CloseConnection();
                        }
                        webSockForHostList = null;
                    }

                    CertificationValidation certValidation = new CertificationValidation();
                    // A false result from the certificate check ends the fetch with false and no
                    // retry.
                    if (!certValidation.ValidateCert(Url))
                    {
                        return retVal; // false;
                    }

                    webSockForHostList = new RPCWebSocketClient(Url);
                    if (!webSockForHostList.isConnected)
                    {
                        connectionRetryAttemptCount++;
                        // Connection retries: the first 20 failures wait 1 s each. The next
                        // failure ends the fetch with false.
                        if (connectionRetryAttemptCount < 21)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Unable to connect to broker for WOL host list");
                            return retVal; // false;
                        }
                        continue;
                    }
                    RPCSuiteLog.WriteLogFile("WebsockBroker Created WOL");
                    // A connected socket resets the connect counter, so a later reconnect gets the
                    // full 20 waits again.
                    connectionRetryAttemptCount = 0;
                    // Messages are read only while no host list has been found, ServiceType is 1,
                    // 2 or 3 and ServiceStarted is 1; these values are re-read from the ini on
                    // every pass, so changing them stops the loop, and the break below then leaves
                    // with false.
                    while (!retVal && (ini.Read("ServiceType", "General Settings").Trim() == "2"
                                                    || ini.Read("ServiceType", "General Settings").Trim() == "3"
                                                    || ini.Read("ServiceType", "General Settings").Trim() == "1")
                                                    && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        // The returned text is either a broker message or one of the status
                        // strings tested below; null is treated as an empty message.
                        string ResponseReceived_hostlist = webSockForHostList.RecieveDataAsString();

                        if (ResponseReceived_hostlist == null)
                        {
                            ResponseReceived_hostlist = string.Empty;
                        }
                        else if (ResponseReceived_hostlist == "ConnectionClosed")
                        {
                            // A closed connection is only retried, after 10 s, when ServiceType is
                            // 2 and the service is started; any other type ends the fetch with
                            // false.
                            RPCSuiteLog.WriteLogFile(ResponseReceived_hostlist);
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                webSockForHostList = null;
                                System.Threading.Thread.Sleep(10000);
                                goto HostPTToken;
                            }
                            else
                            {
                                return retVal; // false;
                            }
                        }
                        else if (ResponseReceived_hostlist == "Ping Failed...")
                        {
                            // Records error code 7 with the message through ServerCommunicator,
                            // closes the socket and retries after 10 s under the same ServiceType
                            // 2 rule.
                            serverCommunicator.UpdateErrorCodeIntoDB("7", "Ping Failed...");
                            RPCSuiteLog.WriteLogFile(ResponseReceived_hostlist);
                            webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                System.Threading.Thread.Sleep(10000);
                                goto HostPTToken;
                            }
                            else
                            {
                                return retVal; // false;
                            }
                        }
                        else if ((ResponseReceived_hostlist).Contains("\"desc\":\"invalid token\"") || (ResponseReceived_hostlist).Contains("\"desc\":\"invalid value passed for token\""))
                        {

                            // An invalid token gets one reconnect after 10 s; a second
                            // invalid-token reply before any good message ends the fetch, since
                            // sendWolTokenRequest is only cleared once a message passes these
                            // checks.
                            serverCommunicator.UpdateErrorCodeIntoDB("7", "invalid token");
                            RPCSuiteLog.WriteLogFile(ResponseReceived_hostlist);
                            webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                System.Threading.Thread.Sleep(10000);
                                if (!sendWolTokenRequest)
                                {
                                    //Setting this flag to stop fetching when token already invalid and to avoid infinite loop
                                    sendWolTokenRequest = true;
                                    goto HostPTToken;
                                }
                                RPCSuiteLog.WriteLogFile("Stopped fetching latest host list for WOL due to continuous invalid token error");
                                return retVal; // false;
                            }
                        }
                        else if ((ResponseReceived_hostlist.ToLower()).Contains("\"error\""))
                        {
                            // A generic error reply reconnects under the ServiceType 2 rule; the
                            // first 20 consecutive errors wait 1 s each and every one after that
                            // waits 120 s. The counter survives the goto.
                            RPCSuiteLog.WriteLogFile("Received error in broker: wait" + ResponseReceived_hostlist);

                            webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                dataReadRetryCount++;
                                if (dataReadRetryCount < 21)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(120000);
                                }
                                goto HostPTToken;
                            }
                        }

                        // Any message that gets here resets both error counters, so the retry
                        // limits above count only consecutive failures.
                        dataReadRetryCount = 0;
                        sendWolTokenRequest = false;
                        try
                        {
                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            // The message is parsed as a JSON object; its type value decides what
                            // happens, and only host_details can give a result.
                            var x = serializer.DeserializeObject(ResponseReceived_hostlist) as System.Collections.ICollection;
                            var hostlist_key = new object();
                            string resp_type = string.Empty;
                            string Data = string.Empty;
                            foreach (KeyValuePair<string, object> pair in x)
                            {
                                if (pair.Key.ToLower() == "type")
                                {
                                    resp_type = pair.Value.ToString();
                                }
                                else if (pair.Key.ToLower() == "host_details")
                                {
                                    hostlist_key = pair.Value;
                                }
                                else if (pair.Key.ToLower() == "woldata")
                                {
                                    Data = pair.Value.ToString();//not used
                                }
                            }

                            string resp_type_lower = string.Empty;
                            if (!string.IsNullOrEmpty(resp_type))
                            {
                                resp_type_lower = resp_type.ToLower();
                                switch (resp_type_lower)
                                {
                                    // upgrade_info, connect, bestproxy, woldetails and unknown
                                    // types are ignored and the loop reads the next message, while
                                    // cancel_info and pwd_info end the fetch with false.
                                    case "upgrade_info":
                                        //--------------UPGRADE INFORMATION from BROKER----------------
                                        break;
                                    //-------------------------------*---------------------------
                                    case "connect":
                                        //---------------------CONNECTION DETAILS from VIEWER----------------
                                        break;
                                    //---------------------------*------------------

                                    case "bestproxy":
                                        //--------------BESTPROXY INFORMATION from BROKER----------------
                                        break;
                                    //--------------------*---------------------
                                    case "woldetails":
                                        //--------------WOL DETAILS from BROKER----------------
                                        break;
                                    //--------------------*---------------------


                                    //---------------------HOST LIST CONTAINING HOST_STATUS = 1, 2 and 3 from BROKER----------------------                             
                                    case "host_details":
                                        // A non-empty host_details message sets retVal, which ends
                                        // the while loop; one whose host_details array is empty
                                        // ends the fetch with false instead.
                                        if ((!ResponseReceived_hostlist.Contains("host_details\":[]") && !string.IsNullOrEmpty(ResponseReceived_hostlist.Trim())))
                                        {
                                            ListOfHosts = ResponseReceived_hostlist;
                                            retVal = true;
                                        }
                                        else//empty host list received. no host available
                                        {
                                            return retVal; // false;
                                        }
                                        break;
                                    //---------------------*-------------------

                                    //---------------------CANCEL INFORMATION from BROKER-----------------------
                                    case "cancel_info":
                                        return retVal; // false;
                                    
                                    //--------------------*-------------------

                                    //-----------------------PASSWORD INFORMATION from BROKER--------------------
                                    case "pwd_info":
                                        return retVal; // false;
                                    //------------------------------*------------------                    
                                    default:
                                        RPCSuiteLog.WriteLogFile("Unknown type " + resp_type + " received from broker for WOL");
                                        RPCSuiteLog.WriteLogFile(ResponseReceived_hostlist);
                                        break;
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                            }
                        }
                        catch (Exception exp)
                        {
                            // A message that cannot be parsed is logged and the loop goes on to
                            // the next message.
                            RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call: " + exp.Message);
                        }
                    }
                    break;
                }
                #endregion Read HOST LIST from Broker

                // Closes and drops the socket once the read loop has ended.
                if (webSockForHostList != null)
                {
                    if (webSockForHostList.isConnected)
                    {
                        webSockForHostList.CloseConnection();
                    }
                    webSockForHostList = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged, and the method returns the retVal
                // reached so far.
                RPCSuiteLog.WriteLogFile("Exception @ GetLatestHostList [" + ex.ToString() + "]");
            }
            return retVal;
        }
        #endregion

        #region Populate Online List

        /// <summary>
        /// Rebuilds PotentialMachineDetailsList from a fresh broker fetch and also updates names in
        /// SelectedMachineDetailsList for selected hosts that were renamed. Only hosts with
        /// host_status 1 are considered, and this machine is left out when it is itself running as
        /// a host for the logged-in user.
        /// </summary>
        private void PopulateOnlineList()
        {
            // HostDesc.ini holds this machine's host description, which is compared with each
            // broker host name to recognise this machine.
            IniFileForUnicode ini_un = new IniFileForUnicode("HostDesc.ini");
            PotentialMachineDetailsList.Clear();
            string ListOfHosts = string.Empty;

            if (GetLatestHostList(ref ListOfHosts))
            {
                if (!string.IsNullOrEmpty(ListOfHosts))
                {
                    string HostName = "";
                    string serviceid = "";
                    string ListStaticHosts = string.Empty;
                    HostName = ini.Read("Username", "RegSettings");
                    serviceid = ini_un.ReadUnicodeData("Host Description", "RegSettings");
                    string Ownusername = ini.Read("Username", "DesktopIconClick");
                    try
                    {
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        var x = serializer.DeserializeObject(ListOfHosts) as System.Collections.ICollection;
                        // y is the previously stored host list from App.LastReadHostList; only its
                        // host_details entry is read below.
                        var y = serializer.DeserializeObject(App.LastReadHostList) as System.Collections.ICollection;
                        var hostlist_key = new object();
                        int hostlist_size = 0;
                        string myRegUsr = string.Empty;
                        foreach (KeyValuePair<string, object> pair in x)
                        {
                            if (pair.Key.ToLower() == "host_details")
                            {
                                hostlist_key = pair.Value;
                                // JavaScriptSerializer returns a JSON array as object[], so
                                // host_details must be an array for this cast to work.
                                hostlist_size = ((object[])pair.Value).Length;
                            }
                            else if (pair.Key.ToLower() == "requested_user")
                            {
                                // requested_user is compared with the value stored under the
                                // logged-in user name in the AT section; for App.IsUser or
                                // App.IsSuperAdmin a mismatch returns at once, leaving
                                // PotentialMachineDetailsList empty.
                                string ConnectedUsr = pair.Value.ToString();
                                // This local ini hides the field of the same name only inside this
                                // block.
                                IniFile ini = new IniFile("RPCSettings.ini");
                                string regUser = ini?.Read("Username", "DesktopIconClick");
                                string at = ini?.Read(regUser, "AT");
                                if (App.IsUser || App.IsSuperAdmin)
                                {
                                    if (string.Compare(ConnectedUsr.Trim(), at.Trim()) != 0)
                                    {
                                        RPCSuiteLog.WriteLogFile("Logged in user and broker response user different");
                                        return;
                                    }
                                }
                            }
                        }
                        var hostListOld_hostlist_key = new object();
                        if (y != null)
                        {
                            foreach (KeyValuePair<string, object> pair in y)
                            {
                                if (pair.Key.ToLower() == "host_details")
                                {
                                    hostListOld_hostlist_key = pair.Value;
                                    break;
                                }
                            }
                        }
                        #region HostList - newHostList
                        if (hostlist_key != null && hostlist_size > 0)
                        {
                            for (int i = 0; i < hostlist_size; i++)
                            {
                                try
                                {
                                    object eachHost_details = ((object[])hostlist_key)[i];
                                    int hostkeylist_size = ((Dictionary<string, object>)eachHost_details).Count;

                                    var key_encoded = new object();
                                    string encoded = string.Empty;
                                    if (((Dictionary<string, object>)eachHost_details).TryGetValue("flag5", out key_encoded) && key_encoded != null)
                                    //If encoded_flag is set to 1, then the host name of that host is encoded in base64 format.
                                    {

                                        encoded = key_encoded != null ? key_encoded.ToString() : null;
                                    }
                                    var hostname = new object();
                                    string S_NewHostName = string.Empty;

                                    ((Dictionary<string, object>)eachHost_details).TryGetValue("host_name", out hostname);
                                    //If encoded_flag is set to 1, then the machine name is encoded in base64.
                                    if (encoded == "1")
                                    {
                                        S_NewHostName = Utilities.ConvertFromBase64(hostname.ToString(), "0");
                                    }
                                    else//If the host name is received in the form of plain text.
                                    {
                                        S_NewHostName = hostname.ToString();
                                    }
                                    // machine_id and flag4 give the MachineID and the
                                    // EthernetMacID. If host_name, machine_id, flag4 or
                                    // host_status is missing, TryGetValue leaves null, ToString
                                    // throws, and the empty catch below skips that host.
                                    var machine_id = new object();
                                    string S_MachineID = string.Empty;
                                    ((Dictionary<string, object>)eachHost_details).TryGetValue("machine_id", out machine_id);
                                    S_MachineID = machine_id.ToString();

                                    var _MacID = new object();
                                    string s_EhternetMacId = string.Empty;
                                    ((Dictionary<string, object>)eachHost_details).TryGetValue("flag4", out _MacID);
                                    s_EhternetMacId = _MacID.ToString();

                                    var host_status = new object();
                                    string HOST_STATUS = string.Empty;
                                    ((Dictionary<string, object>)eachHost_details).TryGetValue("host_status", out host_status);


                                    if (host_status.ToString().Trim().Equals("1"))//only for online hosts
                                    {
                                        // This machine is skipped only when all of these hold:
                                        // ServiceType is 2 or 3, ServiceStarted is 1, the
                                        // RegSettings and DesktopIconClick user names match, and
                                        // the Host Description equals the host name.
                                        if ((ini.Read("ServiceType", "General Settings").Trim() != "2"
                                        &&
                                           ini.Read("ServiceType", "General Settings").Trim() != "3") ||
                                            ini.Read("ServiceStarted", "General Settings").Trim() != "1"
                                            || HostName.Trim() != Ownusername.Trim()
                                            || serviceid.Trim() != S_NewHostName.Trim()
                                            )
                                        //Skip the current machine when it is running as host for the logged in user.
                                        {
                                            //If the ethernet mac_id of the machine is not in the selected list, offer it as a mediator.
                                            if (!SelectedMachineDetailsList.Any(a => a.EthernetMacID == s_EhternetMacId))
                                            {
                                                WolMachineDetails model = new WolMachineDetails();
                                                model.MachineID = S_MachineID;
                                                model.MachineName = S_NewHostName;
                                                model.EthernetMacID = s_EhternetMacId;
                                                PotentialMachineDetailsList.Add(model);
                                            }
                                            else
                                            {
                                                // A host whose MAC value is selected but whose
                                                // MachineID is not is still offered, so both values
                                                // must match a selected entry before a host is
                                                // withheld.
                                                if (!SelectedMachineDetailsList.Any(a => a.MachineID == S_MachineID))
                                                {
                                                    WolMachineDetails model = new WolMachineDetails();
                                                    model.MachineID = S_MachineID;
                                                    model.MachineName = S_NewHostName;
                                                    model.EthernetMacID = s_EhternetMacId;
                                                    PotentialMachineDetailsList.Add(model);
                                                }
                                                else
                                                {
                                                    // With MAC and MachineID both selected, the entry is
                                                    // replaced only when no selected entry pairs this
                                                    // MachineID with the current name; SingleOrDefault
                                                    // throws if two entries share the MachineID, and the
                                                    // catch logs that.
                                                    if (!SelectedMachineDetailsList.Any(a => a.MachineName == S_NewHostName && a.MachineID == S_MachineID))
                                                    {
                                                        try
                                                        {
                                                            var existingDetail = SelectedMachineDetailsList.SingleOrDefault(r => r.MachineID == S_MachineID);
                                                            if (existingDetail != null)
                                                            {
                                                                SelectedMachineDetailsList.Remove(existingDetail);
                                                            }
                                                            //The host name got changed, so replace the selected entry with the latest details.
                                                            WolMachineDetails model = new WolMachineDetails();
                                                            model.MachineID = S_MachineID;
                                                            model.MachineName = S_NewHostName;
                                                            model.EthernetMacID = s_EhternetMacId;
                                                            SelectedMachineDetailsList.Add(model);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            RPCSuiteLog.WriteLogFile("Exception updating host name for UI - WOL: " + ex.ToString());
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
                            }
                        }

                        #endregion Addition to Local

                    }
                    catch (ArgumentException ex)
                    {
                        // Only ArgumentException is handled here; after logging, the dialog is put
                        // back on its main page.
                        RPCSuiteLog.WriteLogFile("Exception for WOL: " + ex.ToString());
                        ConfigureWOL.Visibility = Visibility.Visible;
                        headingLabel.Content = Properties.strings.String187;
                    }
                }

            }
            else
            {
                // A failed fetch shows a message and returns to the main page;
                // PotentialMachineDetailsList stays empty.
                RPCSuiteLog.WriteLogFile("No hosts found for WOL");
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_UnableToFetchOnlineComputersListMessage, 1, Properties.strings.String_Addcomputers);
                ConfigureWOL.Visibility = Visibility.Visible;
                headingLabel.Content = Properties.strings.String187;
            }
        }
        #endregion


        #region Port no.

        /// <summary>
        /// Typed text that int.TryParse rejects is marked handled, which stops it from reaching the
        /// Port box.
        /// </summary>
        private void Port_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            CheckIsNumeric(e);
        }

        /// <summary>
        /// For example, typing 8 passes, while a letter or a lone minus sign is blocked.
        /// </summary>
        private void CheckIsNumeric(System.Windows.Input.TextCompositionEventArgs e)
        {
            int result;
            if (!int.TryParse(e.Text, out result))
            {
                e.Handled = true;
            }

        }

        /// <summary>
        /// Resolves the name on a worker task and waits at most 2000 ms; the first address returned
        /// goes back through outIPAddress and must pass CheckIsValidIPAddress. A timeout leaves
        /// IsValid false, and a lookup error reaches the catch as an AggregateException from Wait.
        /// </summary>
        private bool CheckIsValidDomain(string domainName, out string outIPAddress)
        {
            var IsValid = false;
            var IPAddress = string.Empty;
            try
            {
                var task = Task<string>.Factory.StartNew(() =>
                {
                    // GetHostAddresses returns a literal address unchanged, so typed IPv4 text
                    // passes without a DNS query; an IPv6 first result fails the later check.
                    var ipAddress = System.Net.Dns.GetHostAddresses(domainName)[0];
                    IPAddress = ipAddress.ToString();
                    return ipAddress.ToString();
                });

                // The task writes IPAddress through the closure, so it is read only after Wait
                // reports completion.
                if (task.Wait(2000))
                {
                    IsValid = true;
                    if (!string.IsNullOrEmpty(IPAddress.ToString()))
                    {
                        IsValid = CheckIsValidIPAddress(IPAddress.ToString());
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("WOL : Not a valid domain ");
                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("WOL :Not a valid domain ");
            }
            outIPAddress = IPAddress;
            return IsValid;
        }
        /// <summary>
        /// True when the text is an integer, dotted IPv4 text or a single dot; anything else is
        /// false, for example IPv6 text with colons.
        /// </summary>
        private bool CheckIsValidIPAddress(string IpAddress)
        {
            var IsValid = true;
            int result;
            if (!int.TryParse(IpAddress, out result) && !ValidateIPv4(IpAddress) && (IpAddress.ToString() != "."))
            {
                IsValid = false;
            }
            return IsValid;
        }
        /// <summary>
        /// Filter for text typed into PublicIpAddress: digit chunks and a dot pass, while anything
        /// else, such as a letter or a colon, is marked handled and blocked.
        /// </summary>
        private void CheckIsValidIP(System.Windows.Input.TextCompositionEventArgs e)
        {
            int result;
            if (!int.TryParse(e.Text, out result) && !ValidateIPv4(e.Text) && (e.Text != "."))
            {
                e.Handled = true;
            }
        }

        private void PublicIpAddress_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            CheckIsValidIP(e);
        }
        #endregion

        #region Mouse_overs
        /// <summary>
        /// Each mouse-enter and mouse-leave pair swaps the application-wide override cursor between
        /// hand and arrow, and leaves it alone while the window's own Cursor is Wait.
        /// </summary>
        private void AddMediator_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void AddMediator_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoveMediator_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoveMediator_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void WOLOK_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void WOLOK_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void WOLCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void WOLCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void WOLAdd_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void WOLAdd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void WOLClose_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void WOLClose_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs after the window has closed; DialogResult and Close are wrapped in a try so an
        /// exception from them is logged with its stack trace and not raised further.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Closing WOL window: " + ex.StackTrace.ToString());
            }
        }
        #endregion
    }

}
