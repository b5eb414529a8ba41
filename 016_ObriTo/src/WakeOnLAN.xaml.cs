/*
 * A WPF dialog that sets up Wake-on-LAN in one of three ways: off, through up to five mediator
 * computers taken from the user's current online host list, or through a public IP or domain and a
 * port. The constructor first loads the online hosts into the candidate list, then restores the
 * saved choice from the INI file, preferring WOLMID and otherwise migrating the older WOL key. The
 * add and remove buttons move hosts between the candidate list shown in MediatorComp and the
 * selected list bound to LocalMachineList. On OK the choice is saved as a pipe-separated string, a
 * JSON update message is stored under "WOL Updated", and the global named event RPCWolUpdate is
 * signalled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObriTo.Common;
using System.Net;
using System.Threading;
using System.IO;
using System.Text;
using System.Threading.Tasks;



namespace ObriTo
{
    /// <summary>
    /// WOL add mediator list view
    /// </summary>
    public partial class WakeOnLAN : Window
    {

        /// <summary>
        /// Mediators chosen so far. The constructor binds this as the ItemsSource of
        /// LocalMachineList. Because it is a plain List, the view shows changes only after
        /// Items.Refresh. Its size is held to MAXAllOWEDMEDIATORS by AddMediator_Click and
        /// WOLAdd_Click.
        /// </summary>
        List<WolMachineDetails> SelectedMachineDetailsList = new List<WolMachineDetails>(); //move to WOL add list
        /// <summary>
        /// Online hosts read from the latest host list and shown in MediatorComp while adding.
        /// PopulateOnlineList clears and refills it, leaving out hosts that are already selected.
        /// </summary>
        List<WolMachineDetails> PotentialMachineDetailsList = new List<WolMachineDetails>(); //latest online machines for the user can be filtered 

        /// <summary>
        /// Most per-user keys are read and written with a section argument that is the user name
        /// stored under Username in DesktopIconClick.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// The limit is checked both before the add view opens and while items are added.
        /// </summary>
        int MAXAllOWEDMEDIATORS = 5;
        bool _hideRequest;
        private UIElement _parent;
        /// <summary>
        /// The local adapter MAC address, read once in the constructor. It becomes the second field
        /// of every non-empty WOLMID string written by WOLOK_Click.
        /// </summary>
        string SystemEtherNetMacID = string.Empty;
        public WakeOnLAN()
        {
            // This sets software rendering for the whole process, and it does so before the
            // window's components are created.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();

            SourceInitialized += Common.WindowIconHelper.RemoveIcon;
            this.SelectedMachineDetailsList.Clear();
            this.ConfigureWOL.Visibility = Visibility.Visible;
            this.PotentialMachineDetailsList.Clear();
            // The binding is made while the list is still empty, so the Items.Refresh calls
            // further on display whatever is added later.
            this.LocalMachineList.ItemsSource = SelectedMachineDetailsList;
            SystemEtherNetMacID = ini.Read("AllAdapterMacAddress", "General Settings");

            // The candidate list must be filled before the saved setting is parsed. Mediators
            // saved under a "1|" string are restored only if they are found in this online list;
            // any that are missing are logged and dropped.
            PopulateOnlineList();
            // An empty string here means WOLMID holds nothing for this user.
            string WOLString = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim();

            // The legacy WOL key is used only when WOLMID is empty and WOL has a value. Legacy
            // strings name mediators by MachineName, while WOLMID strings list them by MachineID.
            if (String.IsNullOrEmpty(WOLString) && !string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim())) //older wol
            {
                WOLString = ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim();
                // Example: "1|<mac>|PC-A|PC-B" splits into four fields, and fields 2 and 3 are the
                // mediator names.
                string[] WOLValues = WOLString.Split('|'); //format - iftype|macid|mediator1|mediator2|...
                try
                {
                    if (WOLString.StartsWith("2|"))
                    {
                        // The public-IP form needs exactly four fields: type, MAC, address and
                        // port. Any other count selects the local-network option with no fields
                        // filled in.
                        if (WOLValues.Length == 4)
                        {
                            this.PublicIpAddress.Text = WOLValues[2];
                            this.Port.Text = WOLValues[3];
                            // Combo indexes are 0 for off, 1 for local mediators and 2 for public
                            // IP. ComboBox_SelectionChanged and WOLOK_Click use the same meaning.
                            WOLCombo.SelectedIndex = 2;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = 1;
                        }
                    }
                    else if (WOLString.StartsWith("1|"))
                    {
                        // Index 2 skips the type and MAC fields. Any name not found among the
                        // online candidates is logged and skipped.
                        int index = 2;
                        while (index < WOLValues.Length)
                        {
                            if (this.PotentialMachineDetailsList.Any((a) => a.MachineName == WOLValues[index]))
                            {
                                try
                                {
                                    var existingDetail = this.PotentialMachineDetailsList.Find((m) => m.MachineName == WOLValues[index]);
                                    if (existingDetail != null)
                                    {
                                        this.SelectedMachineDetailsList.Add(existingDetail);
                                    }
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[index] + " in latest online list");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[index] + " in latest online list");
                            }
                            index++;
                        }
                        // The selected list is a plain List, so the bound view must be refreshed
                        // to show the restored entries.
                        this.LocalMachineList.Items.Refresh();
                        WOLCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        WOLCombo.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception loading old WOL details " + ex.ToString());
                    WOLCombo.SelectedIndex = 0;
                }
                // The legacy key is deleted after the parse attempt whatever its outcome. WOLMID
                // itself is written only by WOLOK_Click.
                ini.DeleteKey("WOL", ini.Read("Username", "DesktopIconClick"));
            }
            else
            {
                // Same layout as the legacy form, but mediators are matched by MachineID. An empty
                // WOLMID splits into one empty field, matches neither prefix, and selects index 0.
                string[] WOLValues = WOLString.Split('|'); //format - iftype|macid|mediatorIds
                try
                {
                    if (WOLString.StartsWith("2|"))
                    {
                        if (WOLValues.Length == 4)
                        {
                            this.PublicIpAddress.Text = WOLValues[2];
                            this.Port.Text = WOLValues[3];
                            WOLCombo.SelectedIndex = 2;
                        }
                        else
                        {
                            WOLCombo.SelectedIndex = 1;
                        }
                    }
                    else if (WOLString.StartsWith("1|"))
                    {
                        int index = 2;
                        while (index < WOLValues.Length)
                        {
                            // Each ID is looked up in the current online candidates. A saved
                            // mediator that is offline now is logged rather than restored.
                            if (this.PotentialMachineDetailsList.Any((a) => a.MachineID == WOLValues[index]))
                            {
                                try
                                {
                                    var existingDetail = this.PotentialMachineDetailsList.Find((m) => m.MachineID == WOLValues[index]);
                                    if (existingDetail != null)
                                    {
                                        this.SelectedMachineDetailsList.Add(existingDetail);
                                    }
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't get " + WOLValues[index] + " in latest online list");
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't find " + WOLValues[index] + " in latest online list");
                            }
                            index++;
                        }
                        this.LocalMachineList.Items.Refresh();
                        WOLCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        WOLCombo.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception loading WOL details " + ex.ToString());
                    WOLCombo.SelectedIndex = 0;
                }
            }
        }
        /// <summary>
        /// This closes with a false result, the same as WOLCancel_Click.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Switches to the add view by collapsing ConfigureWOL, then reloads the candidates so that
        /// the hosts already selected are left out. At the limit, only a message is shown.
        /// </summary>
        private void AddMediator_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedMachineDetailsList.Count < this.MAXAllOWEDMEDIATORS)
            {
                this.MediatorComp.UnselectAll();
                this.ConfigureWOL.Visibility = Visibility.Collapsed;
                this.headingLabel.Content = "Add mediator computers";
                this.PotentialMachineDetailsList.Clear();
                // The list is cleared and rebound here, and PopulateOnlineList clears it again
                // before refilling it.
                this.MediatorComp.ItemsSource = PotentialMachineDetailsList;
                PopulateOnlineList();
                this.MediatorComp.Items.Refresh();
                // When it fails, PopulateOnlineList shows its own message and makes ConfigureWOL
                // visible again. The Visibility test keeps this second message from also appearing
                // in that case.
                if (PotentialMachineDetailsList.Count == 0 && ConfigureWOL.Visibility == Visibility.Collapsed)
                {
                    RPCSuiteLog.WriteLogFile("No More Computers Available as mediator for WOL");
                    CommonUtilityFunctions.ShowMsgBox(this, "No computers available", MessageDialogType.General, "Add mediator computers");
                    this.ConfigureWOL.Visibility = Visibility.Visible;
                    this.headingLabel.Content = "Configure Wake-on-LAN";
                }
            }
            else
            {
                LocalMachineList.Items.Refresh();
                // The text gives the figure 5 directly, which is the same as MAXAllOWEDMEDIATORS.
                CommonUtilityFunctions.ShowMsgBox(this, "You can add a maximum of 5 mediator computers", MessageDialogType.General, "Add mediator computers");
            }
        }

        /// <summary>
        /// Each item highlighted in LocalMachineList is removed from the selected list, matched
        /// first by EthernetMacID and then by MachineID. Its name is then taken out of the "WOL
        /// Local" key so that ComboBox_SelectionChanged will not restore it.
        /// </summary>
        private void RemoveMediator_Click(object sender, RoutedEventArgs e)
        {
            //remove
            try
            {
                if (LocalMachineList.SelectedItems.Count > 0)
                {
                    foreach (WolMachineDetails item in LocalMachineList.SelectedItems)
                    {
                        try
                        {
                            // Matching by MAC first means two entries with the same MAC are
                            // treated as the same machine, whatever their IDs.
                            if (this.SelectedMachineDetailsList.Any((a) => a.EthernetMacID == item.EthernetMacID)) //selectedItem
                            {
                                try
                                {
                                    var existingDetail = this.SelectedMachineDetailsList.Find((m) => m.EthernetMacID == item.EthernetMacID);
                                    if (existingDetail != null)
                                    {
                                        this.SelectedMachineDetailsList.Remove(existingDetail);
                                        //write to ini
                                        string WOLString = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(WOLString.Trim()))
                                            {
                                                string[] MediatorString1 = WOLString.Split('|');
                                                if (MediatorString1.Length > 0)
                                                {
                                                    for (int i = 0; i < MediatorString1.Length; i++)
                                                    {
                                                        if (MediatorString1[i] == existingDetail.MachineName)
                                                        {
                                                            MediatorString1 = MediatorString1.Where(w => w != MediatorString1[i]).ToArray();
                                                        }
                                                    }
                                                }

                                                // The kept fields are joined with a pipe after each
                                                // one. Removing PC-B from ["", "PC-A", "PC-B"]
                                                // leaves ["", "PC-A"], which is written as "|PC-A|".
                                                if (MediatorString1.Length > 0)
                                                {
                                                    WOLString = string.Empty;
                                                    foreach (string mdt in MediatorString1)
                                                    {
                                                        WOLString += mdt + "|";
                                                    }
                                                    ini.Write("WOL Local", WOLString, ini.Read("Username", "DesktopIconClick"));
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
                                    RPCSuiteLog.WriteLogFile("Couldn't remove " + item + " from machine list");
                                }
                            }
                            else if (this.SelectedMachineDetailsList.Any((a) => a.MachineID == item.MachineID))
                            {
                                try
                                {
                                    var existingDetail = this.SelectedMachineDetailsList.Find((m) => m.MachineID == item.MachineID);
                                    if (existingDetail != null)
                                    {
                                        this.SelectedMachineDetailsList.Remove(existingDetail);
                                        //write to ini
                                        string WOLString = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(WOLString.Trim()))
                                            {
                                                string[] MediatorString1 = WOLString.Split('|');
                                                if (MediatorString1.Length > 0)
                                                {
                                                    for (int i = 0; i < MediatorString1.Length; i++)
                                                    {
                                                        if (MediatorString1[i] == existingDetail.MachineName)
                                                        {
                                                            MediatorString1 = MediatorString1.Where(w => w != MediatorString1[i]).ToArray();
                                                        }
                                                    }
                                                }

                                                if (MediatorString1.Length > 0)
                                                {
                                                    WOLString = string.Empty;
                                                    foreach (string mdt in MediatorString1)
                                                    {
                                                        WOLString += mdt + "|";
                                                    }

                                                    ini.Write("WOL Local", WOLString, ini.Read("Username", "DesktopIconClick"));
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
                                    RPCSuiteLog.WriteLogFile("Couldn't remove " + item + " from machine list");
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                this.LocalMachineList.Items.Refresh();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Remove Mediator [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Shows the panel for the chosen mode and, when its inputs are blank, fills them from the
        /// saved per-user keys. Index 0 or any other value hides both panels.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (WOLCombo.SelectedIndex == 1)
            {
                this.LocalMachineList.Items.Refresh();
                WOLLocalNetwork.Visibility = Visibility.Visible;
                WOLPublicIP.Visibility = Visibility.Collapsed;
                // The selected list is restored from "WOL Local" only when it is empty, so
                // restored names never overwrite choices already made in this dialog.
                if (this.SelectedMachineDetailsList.Count == 0)
                {
                    string localMachines = ini.Read("WOL Local", ini.Read("Username", "DesktopIconClick"));
                    if (!String.IsNullOrEmpty(localMachines.Trim()))
                    {
                        string[] MediatorString = localMachines.Split('|');
                        if (MediatorString.Length > 1)
                        {
                            // The loop starts at 1 because the stored string begins with a pipe,
                            // which leaves field 0 empty.
                            for (int index = 1; index < MediatorString.Length; index++)
                            {
                                if (this.PotentialMachineDetailsList.Any((a) => a.MachineName == MediatorString[index]))
                                {
                                    try
                                    {
                                        var existingDetail = this.PotentialMachineDetailsList.Find((m) => m.MachineName == MediatorString[index]);
                                        if (existingDetail != null)
                                        {
                                            // Duplicates are checked by MachineID, so a name that
                                            // appears twice in the key is added only once.
                                            if (!this.SelectedMachineDetailsList.Any((m) => m.MachineID == existingDetail.MachineID))
                                            {
                                                this.SelectedMachineDetailsList.Add(existingDetail);
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldn't get " + MediatorString[index] + " in latest online list");
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Couldn't find " + MediatorString[index] + " in latest online list");
                                }
                            }
                        }
                    }
                }
            }
            else if (WOLCombo.SelectedIndex == 2)
            {
                WOLLocalNetwork.Visibility = Visibility.Collapsed;
                WOLPublicIP.Visibility = Visibility.Visible;
                // The saved values are loaded only if either box is blank, so text already typed
                // or restored from WOLMID is kept.
                if (string.IsNullOrEmpty(this.Port.Text.Trim()) || string.IsNullOrEmpty(this.PublicIpAddress.Text.Trim()))
                {
                    string publicIP = ini.Read("WOL Public", ini.Read("Username", "DesktopIconClick"));
                    if (!String.IsNullOrEmpty(publicIP.Trim()))
                    {
                        string[] ipsPorts = publicIP.Split('|');
                        // "WOL Public" stores "address|port". For example, "host.example|9" gives
                        // the address and the port. Any other shape keeps the address box as it
                        // was and sets port 9.
                        if (ipsPorts.Length == 2)
                        {
                            this.PublicIpAddress.Text = ipsPorts[0];
                            this.Port.Text = ipsPorts[1];
                        }
                        else
                        {
                            this.Port.Text = "9";
                        }
                    }
                    else
                    {
                        this.Port.Text = "9";
                    }
                }
            }
            else
            {
                WOLPublicIP.Visibility = Visibility.Collapsed;
                WOLLocalNetwork.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Saves the choice for the current combo index and closes the dialog. Validation failures
        /// show a message and return with the dialog still open.
        /// </summary>
        private void WOLOK_Click(object sender, RoutedEventArgs e)
        {
            
            if (this.WOLCombo.SelectedIndex == 1)
            {
                if (this.SelectedMachineDetailsList.Count > 0)
                {
                    string WOLString = string.Empty;
                    string WOLString1 = string.Empty;
                    // For two mediators this builds the WOLMID value "1|<mac>|id1|id2" and the
                    // parallel names string "|name1|name2", which is what "WOL Local" holds.
                    WOLString = "1|" + SystemEtherNetMacID;
                    foreach (WolMachineDetails wolMachine in this.SelectedMachineDetailsList)
                    {
                        WOLString1 = WOLString1 + "|" + wolMachine.MachineName;
                        WOLString = WOLString + "|" + wolMachine.MachineID;
                    }
                    RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + WOLString + "]");
                    ini.Write("WOLMID", WOLString, ini.Read("Username", "DesktopIconClick"));
                    ini.Write("WOL Local", WOLString1, ini.Read("Username", "DesktopIconClick"));

                    // The JSON is built by joining strings, so WOLString is inserted without any
                    // escaping.
                    string MessageData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WOLString + "\"}}";
                    ini.Write("WOL Updated", MessageData, ini.Read("Username", "DesktopIconClick"));

                    // The event is manual-reset and named in the Global namespace. The INI keys
                    // are written before it is set, so anything woken by the event finds the new
                    // values already in place.
                    EventWaitHandle wolUpdateHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                    wolUpdateHandle.Set();

                    RPCSuiteLog.WriteLogFile("WOL Update for mentioned mediators : [" + WOLString1 + "]");
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    CommonUtilityFunctions.ShowMsgBox(this, "Select computers to act as mediators", MessageDialogType.General, "Add mediator computers");
                }
            }
            else if (this.WOLCombo.SelectedIndex == 2)
            {
                
                
                // This starts as the typed text and is replaced by the resolved address when
                // resolution gives one.
                string publicIp = this.PublicIpAddress.Text;
                if (string.IsNullOrEmpty(this.PublicIpAddress.Text))
                {
                    CommonUtilityFunctions.ShowMsgBox(this, "Enter a Public IP / Domain", MessageDialogType.General, "Information missing");
                    this.PublicIpAddress.Focus();
                    return;
                }

                string ipOutput = string.Empty;
                // CheckIsValidDomain resolves the host name or address with a two-second limit and
                // passes back the first address found.
                if (!CheckIsValidDomain(this.PublicIpAddress.Text.ToString(), out ipOutput))
                {
                    CommonUtilityFunctions.ShowMsgBox(this, "Enter a valid Public IP / Domain ", MessageDialogType.General, "Incorrect information");
                    this.PublicIpAddress.Focus();
                    return;
                }

                if (!string.IsNullOrEmpty(ipOutput))
                {
                    publicIp = ipOutput;
                }

                // Only a dotted four-part address passes here, so a name that resolves first to an
                // IPv6 address is rejected with the public-IP message.
                if (ValidateIPv4(publicIp))
                {
                    // An empty port becomes 9 and is saved at once. In this branch WOLMID carries
                    // the typed text, while "WOL Public" prefers the resolved address.
                    if (string.IsNullOrEmpty(this.Port.Text.Trim()))
                    {
                        this.Port.Text = "9";
                        string WOLString = string.Empty;
                        WOLString = "2|" + SystemEtherNetMacID + "|" + this.PublicIpAddress.Text.Trim() + "|" + this.Port.Text.Trim();
                        RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + WOLString + "]");
                        string WOLString1 = string.Empty;
                        if (!string.IsNullOrEmpty(ipOutput))
                        {
                            WOLString1 = ipOutput.Trim() + "|" + this.Port.Text.Trim();
                        }
                        else
                        {
                            WOLString1 = this.PublicIpAddress.Text.Trim() + "|" + this.Port.Text.Trim();
                        }
                        ini.Write("WOLMID", WOLString, ini.Read("Username", "DesktopIconClick"));
                        ini.Write("WOL Public", WOLString1, ini.Read("Username", "DesktopIconClick"));

                        string MessageData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WOLString + "\"}}";
                        ini.Write("WOL Updated", MessageData, ini.Read("Username", "DesktopIconClick"));

                        EventWaitHandle wolUpdateHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                        wolUpdateHandle.Set();

                        RPCSuiteLog.WriteLogFile("WOL Update");
                        this.DialogResult = true;
                        this.Close();
                    }
                    else if (ValidatePort(this.Port.Text.Trim()))
                    {
                        string WOLString = string.Empty;
                        string WOLString1 = string.Empty;
                        if (!string.IsNullOrEmpty(ipOutput))
                        {

                            // When an address was resolved, both "WOL Public" and WOLMID store
                            // that address rather than the typed name.
                            WOLString1 = ipOutput.Trim() + "|" + this.Port.Text.Trim();
                            WOLString = "2|" + SystemEtherNetMacID + "|" + ipOutput.Trim() + "|" + this.Port.Text.Trim();
                        }
                        else
                        {
                            WOLString1 = this.PublicIpAddress.Text.Trim() + "|" + this.Port.Text.Trim();
                            WOLString = "2|" + SystemEtherNetMacID + "|" + ipOutput.Trim() + "|" + this.Port.Text.Trim();
                        }

                        RPCSuiteLog.WriteLogFile("WOLOK_Click EthernetMacID's [" + WOLString + "]");

                        ini.Write("WOLMID", WOLString, ini.Read("Username", "DesktopIconClick"));
                        ini.Write("WOL Public", WOLString1, ini.Read("Username", "DesktopIconClick"));

                        string MessageData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + WOLString + "\"}}";
                        ini.Write("WOL Updated", MessageData, ini.Read("Username", "DesktopIconClick"));

                        EventWaitHandle wolUpdateHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                        wolUpdateHandle.Set();

                        RPCSuiteLog.WriteLogFile("WOL Update");
                        this.DialogResult = true;
                        this.Close();

                    }
                    else
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, "Enter a valid port number", MessageDialogType.General, "Incorrect information");
                        this.Port.Focus();
                        return;
                    }
                }
                else
                {
                    CommonUtilityFunctions.ShowMsgBox(this, "Enter a valid Public IP", MessageDialogType.General, "Incorrect information");
                    this.PublicIpAddress.Focus();
                    return;
                }

            }
            else if (this.WOLCombo.SelectedIndex == 0)
            {
                // Turning the feature off clears WOLMID and "WOL Local", sends a message with an
                // empty wol value, and signals the event. The dialog still returns false.
                ini.Write("WOLMID", "", ini.Read("Username", "DesktopIconClick"));
                string MessageData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
                ini.Write("WOL Updated", MessageData, ini.Read("Username", "DesktopIconClick"));
                EventWaitHandle wolUpdateHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                wolUpdateHandle.Set();
                RPCSuiteLog.WriteLogFile("WOL Update");
                ini.Write("WOL Local", string.Empty, ini.Read("Username", "DesktopIconClick"));
                this.DialogResult = false;
                this.Close();
            }
        }

        private void WOLCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Adds the highlighted candidates to the selected list and returns to the configure view.
        /// Candidates whose MachineID is already selected are skipped.
        /// </summary>
        private void WOLAdd_Click(object sender, RoutedEventArgs e)
        {
            //add
            if (this.MediatorComp.SelectedItems.Count > 0)
            {
                // This counts the free slots. With three mediators already selected it is 2, so if
                // four are highlighted only the first two new ones are added before the loop
                // breaks.
                int limitMediator = this.MAXAllOWEDMEDIATORS;
                limitMediator -= this.SelectedMachineDetailsList.Count;
                foreach (WolMachineDetails machine in this.MediatorComp.SelectedItems)
                {
                    if (!this.SelectedMachineDetailsList.Any((m) => m.MachineID == machine.MachineID))
                    {
                        this.SelectedMachineDetailsList.Add(machine);
                        limitMediator--;
                    }
                    if (limitMediator < 1)
                        break;
                }
                this.ConfigureWOL.Visibility = Visibility.Visible;
                this.headingLabel.Content = "Configure Wake-on-LAN";
                this.LocalMachineList.Items.Refresh();
            }
            else
            {
                CommonUtilityFunctions.ShowMsgBox(this, "Select a computer to add as mediator", MessageDialogType.General, "");
            }
        }

        /// <summary>
        /// Leaves the add view without changing the selected list.
        /// </summary>
        private void WOLClose_Click(object sender, RoutedEventArgs e)
        {
            this.LocalMachineList.Items.Refresh();
            this.ConfigureWOL.Visibility = Visibility.Visible;
            this.headingLabel.Content = "Configure Wake-on-LAN";
        }


        private bool ValidateIPv4(string ipString)
        {
            Byte tempForParsing;

            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            // byte.TryParse rejects values above 255. It also accepts forms such as "01" and
            // surrounding whitespace.
            var r = splitValues.All(value => byte.TryParse(value, out tempForParsing));
            return r;
        }

        /// <summary>
        /// Convert.ToInt32 throws on text that is not numeric or that overflows, and that case
        /// returns false. A null string converts to 0 and therefore passes, as does port 0.
        /// </summary>
        private bool ValidatePort(string portString)
        {
            try
            {
                int Port = Convert.ToInt32(portString);
                if (Port >= 0 && Port <= 65535)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Reads the user's cached host list from a .rpc file in App.dataPath and returns true with
        /// the JSON in ListOfHosts. The markers "removed host", "No Hosts" and an empty
        /// host_details array are handled as special cases. Exceptions are retried three times, 10
        /// ms apart, giving four attempts in total before the method returns false.
        /// </summary>
        private bool GetLatestHostList(ref string ListOfHosts)
        {
            int ReadRetry = 0;
            string userName = string.Empty;
            userName = ini.Read("Username", "DesktopIconClick");
            ListOfHosts = string.Empty;
            while (true)
            {
                try
                {
                    if (!string.IsNullOrEmpty(userName))
                    {
                        // The file name is the Base64 of the UTF-8 user name; for example, "ab"
                        // becomes "YWI=.rpc".
                        string EncryptedUserName = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));

                        RPCSuiteLog.WriteLogFile("Reading file for user - " + userName);
                        if (File.Exists(App.dataPath + EncryptedUserName + ".rpc"))
                        {
                            string readHostList = string.Empty;
                            // The read is made under the shared lock object from
                            // CommonUtilityFunctions, so it is serialised with any other code that
                            // takes the same lock.
                            lock (CommonUtilityFunctions._lockObject)
                            {
                                readHostList = File.ReadAllText(App.dataPath + EncryptedUserName + ".rpc");
                            }
                            if (string.IsNullOrEmpty(readHostList))
                            {
                                RPCSuiteLog.WriteLogFile("No hostlist to read from (empty) file");
                                return false;
                            }
                            else if (readHostList.Trim() == "removed host")
                            {
                                // For the "removed host" marker, the previously cached
                                // App.LastReadHostList is used, but only if it is non-empty and
                                // does not contain an empty host_details array.
                                if (!String.IsNullOrEmpty(App.LastReadHostList) && !App.LastReadHostList.Contains("host_details\":[]"))
                                {
                                    ListOfHosts = App.LastReadHostList;
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else if (readHostList.Trim() == "No Hosts" || readHostList.Contains("host_details\":[]"))
                            {
                                return false;
                            }
                            else
                            {
                                ListOfHosts = readHostList;
                                return true;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile(".rpc file not found for user [" + userName + "]");
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    if (ReadRetry < 3)
                    {
                        Thread.Sleep(10);
                        ReadRetry++;
                        continue;
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + ex.Message);
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the candidate list from the host-list JSON. It keeps only online hosts, leaves
        /// out the local machine, and either skips or refreshes hosts that are already selected. On
        /// failure it shows a message and returns to the configure view.
        /// </summary>
        private void PopulateOnlineList()
        {
            this.PotentialMachineDetailsList.Clear();
            string onlineList = string.Empty;
            if (GetLatestHostList(ref onlineList))
            {
                if (!String.IsNullOrEmpty(onlineList))
                {
                    string propertyLoginName = "";
                    string propertyHostDesc = "";
                    propertyLoginName = ini.Read("Username", "RegSettings");
                    propertyHostDesc = ini.Read("Host Description", "RegSettings");
                    string userNameActual = ini.Read("Username", "DesktopIconClick");
                    try
                    {
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        var serializedResult = js.DeserializeObject(onlineList) as System.Collections.ICollection;
                        var lastReadHostResult = js.DeserializeObject(App.LastReadHostList) as System.Collections.ICollection;
                        object host_details = new object();
                        int LenHostArr = 0;

                        // The top-level JSON object is enumerated as key/value pairs, and its keys
                        // are compared in lowercase.
                        foreach (KeyValuePair<string, object> kep in serializedResult)
                        {
                            if (kep.Key.ToLower() == "host_details")
                            {
                                host_details = kep.Value;
                                LenHostArr = ((object[])kep.Value).Length;
                            }
                            else if (kep.Key.ToLower() == "requested_user")
                            {
                                string broker_user = kep.Value.ToString();
                                IniFile rpcIni = new IniFile("RPCSettings.ini");
                                string currentUser = rpcIni?.Read("Username", "DesktopIconClick");
                                string localTSUserName = rpcIni?.Read(currentUser, "AT");
                                // For App.IsUser or App.IsSuperAdmin, a requested_user that
                                // differs from the AT entry for the current user stops the method,
                                // leaving the candidate list empty.
                                if (App.IsUser || App.IsSuperAdmin)
                                {
                                    if (string.Compare(broker_user.Trim(), localTSUserName.Trim()) != 0)
                                    {
                                        RPCSuiteLog.WriteLogFile("Logged in user and broker response user different");
                                        return;
                                    }
                                }
                            }
                        }

                        if (host_details != null && LenHostArr > 0)
                        {
                            for (int i = 0; i < LenHostArr; i++)
                            {
                                try
                                {
                                    // Each host is a dictionary. A missing key leaves its value
                                    // null, so the ToString call throws and the empty catch below
                                    // skips that host.
                                    var HostDetailsArr = (((object[])host_details)[i]);

                                    object HD_name = new object(); string HD = string.Empty;
                                    ((System.Collections.Generic.Dictionary<string, object>)HostDetailsArr).TryGetValue("host_name", out HD_name);
                                    HD = HD_name.ToString();

                                    object MID_val = new object(); string MID = string.Empty;
                                    ((System.Collections.Generic.Dictionary<string, object>)HostDetailsArr).TryGetValue("machine_id", out MID_val);
                                    MID = MID_val.ToString();

                                    object ethernetMacIdValue = new object(); string s_EhternetMacId = string.Empty;
                                    ((System.Collections.Generic.Dictionary<string, object>)HostDetailsArr).TryGetValue("flag4", out ethernetMacIdValue);
                                    s_EhternetMacId = ethernetMacIdValue.ToString();

                                    object HD_Status = new object();
                                    ((System.Collections.Generic.Dictionary<string, object>)HostDetailsArr).TryGetValue("host_status", out HD_Status);

                                    //inserting only online machine to the new list
                                    if (HD_Status.ToString().Trim().Equals("1") && !((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && propertyLoginName.Trim() == userNameActual.Trim() && propertyHostDesc.Trim() == HD.Trim())) //not adding self machine
                                    {
                                        // A host becomes a candidate if its MAC is not selected,
                                        // or if its MAC is selected but its MachineID is not.
                                        if (!this.SelectedMachineDetailsList.Any((a) => a.EthernetMacID == s_EhternetMacId))
                                        {
                                            WolMachineDetails w = new WolMachineDetails();
                                            w.MachineID = MID;
                                            w.MachineName = HD;
                                            w.EthernetMacID = s_EhternetMacId;
                                            this.PotentialMachineDetailsList.Add(w);
                                        }
                                        else if (!this.SelectedMachineDetailsList.Any((a) => a.MachineID == MID))
                                        {
                                            WolMachineDetails w = new WolMachineDetails();
                                            w.MachineID = MID;
                                            w.MachineName = HD;
                                            w.EthernetMacID = s_EhternetMacId;
                                            this.PotentialMachineDetailsList.Add(w);
                                        }
                                        else if (!this.SelectedMachineDetailsList.Any((a) => a.MachineName == HD && a.MachineID == MID))
                                        {
                                            try
                                            {
                                                var existingDetail = this.SelectedMachineDetailsList.SingleOrDefault((r) => r.MachineID == MID);
                                                if (existingDetail != null)
                                                {
                                                    SelectedMachineDetailsList.Remove(existingDetail);
                                                }
                                                WolMachineDetails w = new WolMachineDetails();
                                                w.MachineID = MID;
                                                w.MachineName = HD;
                                                w.EthernetMacID = s_EhternetMacId;
                                                this.SelectedMachineDetailsList.Add(w);
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception updating host name for UI - WOL: " + ex.ToString());
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception for WOL: " + ex.ToString());
                        CommonUtilityFunctions.ShowMsgBox(this, "Unable to fetch Latest Online List. Try again later.", MessageDialogType.General, "");
                        this.ConfigureWOL.Visibility = Visibility.Visible;
                        this.headingLabel.Content = "Configure Wake-on-LAN";
                    }
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("No hosts found for WOL");
                CommonUtilityFunctions.ShowMsgBox(this, "Unable to fetch Online Computers List. Try again later.", MessageDialogType.General, "Add mediator computers");
                this.ConfigureWOL.Visibility = Visibility.Visible;
                this.headingLabel.Content = "Configure Wake-on-LAN";
            }
        }


        private void Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            CheckIsNumeric(e);
        }

        /// <summary>
        /// Cancels any typed text that does not parse as an int, so digits are accepted and letters
        /// or "." are blocked.
        /// </summary>
        private void CheckIsNumeric(TextCompositionEventArgs e)
        {
            int temp;
            bool isInt = int.TryParse(e.Text, out temp);
            if (!(isInt))
                e.Handled = true;
        }

        /// <summary>
        /// Runs Dns.GetHostAddresses on a task and waits up to 2000 ms. An IP literal is returned
        /// as it is, without a lookup. It returns false on timeout, and on any exception, including
        /// an empty result.
        /// </summary>
        private bool CheckIsValidDomain(string domainName, out string outIPAddress)
        {
            bool isValid = false;
            string IPAddress = string.Empty;
            try
            {
                if (Task<string>.Factory.StartNew(() =>
                {
                    System.Net.IPAddress hostEntry = Dns.GetHostAddresses(domainName)[0];
                    IPAddress = hostEntry.ToString();
                    return hostEntry.ToString();
                }).Wait(2000))
                {
                    isValid = true;
                    // After a completed lookup the first address is checked by
                    // CheckIsValidIPAddress. An IPv4 address passes; an IPv6 text such as "::1"
                    // does not.
                    if (!string.IsNullOrEmpty(IPAddress.ToString()))
                    {
                        isValid = CheckIsValidIPAddress(IPAddress.ToString());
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

            return isValid;
        }

        /// <summary>
        /// Returns true for text that parses as an int, a dotted four-part byte address, or a
        /// single ".".
        /// </summary>
        private bool CheckIsValidIPAddress(string IpAddress)
        {
            bool isValid = true;
            int temp;
            bool isInt = int.TryParse(IpAddress, out temp);
            if (!isInt && !ValidateIPv4(IpAddress) && IpAddress.ToString() != ".")
                isValid = false;

            return isValid;
        }

        /// <summary>
        /// Keystroke filter for the address box. It lets through digits, ".", letters and "-", and
        /// blocks text such as "_" or a space.
        /// </summary>
        private void CheckIsValidIP(TextCompositionEventArgs e)
        {
            int temp;
            bool isInt = int.TryParse(e.Text, out temp);
            if (!isInt && !ValidateIPv4(e.Text) && e.Text != "." && !e.Text.All(c => char.IsLetterOrDigit(c) || c == '-'))
                e.Handled = true;
        }
        private void PublicIpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            CheckIsValidIP(e);
        }
        /// <summary>
        /// OverrideCursor applies to the whole application. It is changed only while this window's
        /// own cursor is not the wait cursor; the matching MouseLeave handler below sets it back to
        /// the arrow.
        /// </summary>
        private void AddMediator_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void AddMediator_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Uses the same hand-cursor rule as the add mediator button.
        /// </summary>
        private void RemoveMediator_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void RemoveMediator_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// Uses the same hand-cursor rule for the OK button.
        /// </summary>
        private void WOLOK_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void WOLOK_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }


        /// <summary>
        /// Uses the same hand-cursor rule for the Cancel button.
        /// </summary>
        private void WOLCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void WOLCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Uses the same hand-cursor rule for the button that confirms the chosen candidates.
        /// </summary>
        private void WOLAdd_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void WOLAdd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// Uses the same hand-cursor rule for the button that leaves the add view.
        /// </summary>
        private void WOLClose_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void WOLClose_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs when the Closed event fires. A null DialogResult means no handler in this window
        /// set a result before the close.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (this.DialogResult == null)
            {
                this.DialogResult = false;
                this.Close();
            }
        }
    }
}
