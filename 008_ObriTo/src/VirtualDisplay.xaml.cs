/*
 * A WPF window for installing or uninstalling a virtual display driver and for adding or removing
 * up to two virtual monitors. Its state lives in the "Virtual Monitor" section of an INI file: the
 * driver install state, a JSON "Added List" of monitor records, and a "Monitor List" index string.
 * To add or remove a monitor, the window serializes a request to JSON, base64-encodes it and runs
 * VMDriver.exe from the assembly's folder, which counts as success only on exit code 1. It then
 * rewrites the INI entries and rebuilds the list view through LoadVirtualMonitorData. Driver
 * changes, the first monitor added and the last one removed also write INI flags and set a named
 * system event for another process to act on.
 */
#region

using System;
using GalviRio;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Reflection;
using Newtonsoft.Json;
using ObriTo.Common;

#endregion

namespace ObriTo
{
/// <summary>
/// Interaction logic for VirtualDisplay.xaml
/// </summary>
public partial class VirtualDisplay : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Backing store for ResolutionData; LoadVirtualMonitorData fills it with at most two rows, one
    /// per stored monitor slot.
    /// </summary>
    ObservableCollection<ResolutionClass> _resolutionData;
    /// <summary>
    /// Each choice is "WIDTHxHEIGHT", which AddDisplayDriver_Click splits on 'x'; the constructor
    /// selects index 5, which is "1920x1080".
    /// </summary>
    List<string> MonitorList = new List<string>() { "3840x2160" , "3840x1600", "2560x1440", "2560x1080", "1920x1200", "1920x1080",
        "1600x1200", "1600x900", "1440x900", "1400x1050", "1280x1024", "1280x960", "1280x800", "1280x720", "1024x768", "800x600"};

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
        // The handler is copied to a local first so that an unsubscription between the null check
        // and the call cannot cause a null invocation.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The setter raises change notification, but LoadVirtualMonitorData also assigns the
    /// collection to the list's ItemsSource directly.
    /// </summary>
    public ObservableCollection<ResolutionClass> ResolutionData
    {
        set
        {
            _resolutionData = value;
            OnPropertyChanged("ResolutionData");
        }
        get
        {
            return _resolutionData;
        }
    }

    public VirtualDisplay()
    {
        try
        {
            // ProcessRenderMode applies to every window in the process, and it is set here before
            // any visual content of this window is created.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            DisplayDriverCombo.ItemsSource = MonitorList;
            DisplayDriverCombo.SelectedIndex = 5;
            // Order matters: UpdateAddDisplayDriver sets the defaults for the driver state, then
            // LoadVirtualMonitorData may re-enable the step-2 panel and the settings button when
            // monitors exist.
            UpdateAddDisplayDriver();
            LoadVirtualMonitorData();
        }
        catch (Exception ex)
        {
            // A failure anywhere above is only logged, so the window can still open with whatever
            // parts were set up before the exception.
            RPCSuiteLog.WriteLogFile("E @ VirtualDisplay : " + ex.ToString());
        }
    }

    /// <summary>
    /// Maps the stored DriverInstallState string to button text, styles and enabled controls: "1"
    /// is installed, "2" and "3" are in progress, and any other value, including a missing or empty
    /// entry, is treated as not installed.
    /// </summary>
    public void UpdateAddDisplayDriver()
    {
        try
        {
            IniFile JALVERASettings = new IniFile("RPCSettings.ini");
            string DriverInstallState = JALVERASettings.Read("DriverInstallState", "Virtual Monitor");
            // Installed: adding is allowed, and Remove stays disabled until a row is selected in
            // VirtualDisplayList_SelectionChanged.
            if (DriverInstallState == "1")
            {
                ModifyVirtualDriver.Content = ObriTo.Properties.strings.VM_Uninstall_Driver;
                ModifyVirtualDriver.IsEnabled = true;
                InstallUninstallText.Text = ObriTo.Properties.strings.VM_Click_Uninstall_Driver;
                DisplayDriverCombo.IsEnabled = true;
                AddDisplayDriver.IsEnabled = true;
                AddDisplayDriver.Style = (Style)Resources["AddMonitorButtonStyle"];
                RemoveDisplayDriver.IsEnabled = false;
                RemoveDisplayDriver.Style = (Style)Resources["DeleteButtonDisableStyle"];
                VirtualDisplayList.IsEnabled = true;
                IndexBoxBroder1.IsEnabled = true;
                BoxBroder1.IsEnabled = true;
                IndexBoxBroder2.IsEnabled = true;
                BoxBroder2.IsEnabled = false;
                IndexBoxBroder3.IsEnabled = false;
                WindowsDisplaySettingsButton.Style = (Style)Resources["PopupWindowOKDisableButtonStyle"];
            }
            else if (DriverInstallState == "2")
            {
                ModifyVirtualDriver.Content = ObriTo.Properties.strings.VM_Installing_Driver;
                ModifyVirtualDriver.IsEnabled = false;
                DisplayDriverCombo.IsEnabled = false;
                AddDisplayDriver.IsEnabled = false;
                RemoveDisplayDriver.IsEnabled = false;
                VirtualDisplayList.IsEnabled = false;
            }
            else if(DriverInstallState == "3")
            {
                ModifyVirtualDriver.Content = ObriTo.Properties.strings.VM_Uninstalling_Driver;
                ModifyVirtualDriver.IsEnabled = false;
                DisplayDriverCombo.IsEnabled = false;
                AddDisplayDriver.IsEnabled = false;
                RemoveDisplayDriver.IsEnabled = false;
                VirtualDisplayList.IsEnabled = false;
            }
            else
            {
                ModifyVirtualDriver.Content = ObriTo.Properties.strings.VM_Install_Driver;
                ModifyVirtualDriver.IsEnabled = true;
                InstallUninstallText.Text = ObriTo.Properties.strings.VM_Click_Install_Driver;
                DisplayDriverCombo.IsEnabled = false;
                AddDisplayDriver.IsEnabled = false;
                AddDisplayDriver.Style = (Style)Resources["AddMonitorDisableButtonStyle"];
                RemoveDisplayDriver.IsEnabled = false;
                RemoveDisplayDriver.Style = (Style)Resources["DeleteButtonDisableStyle"];
                VirtualDisplayList.IsEnabled = false;

                IndexBoxBroder1.IsEnabled = true;
                BoxBroder1.IsEnabled = false;
                IndexBoxBroder2.IsEnabled = false;
                BoxBroder2.IsEnabled = false;
                IndexBoxBroder3.IsEnabled = false;
                WindowsDisplaySettingsButton.Style = (Style)Resources["PopupWindowOKDisableButtonStyle"];
            }
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ UpdateAddDisplayDriver : " + ex.ToString());
        }
    }

    /// <summary>
    /// Rebuilds the list rows from the stored JSON. Only the first two entries are read. An entry
    /// with index 0 goes to the first row and any other index goes to the second, so a later entry
    /// with the same slot overwrites an earlier one. For example, [{index 1, "1920x1080"}, {index
    /// 0, "2560x1440"}] yields row "1" 2560x1440 and row "2" 1920x1080.
    /// </summary>
    public void LoadVirtualMonitorData()
    {
        try
        {
            string resData = GetVirtualMonitorList();
            List<ResolutionClass> resolution_data = new List<ResolutionClass>();
            // A missing or empty list leaves zero rows; invalid JSON throws, which skips the whole
            // refresh and is only logged.
            if (!string.IsNullOrEmpty(resData))
            {
                var resResult = JsonConvert.DeserializeObject<List<VirtualMonitorClass>>(resData);
                if (resResult != null)
                {
                    ResolutionClass res1 = new ResolutionClass();
                    ResolutionClass res2 = new ResolutionClass();
                    if (resResult.Count > 0)
                    {
                        VirtualMonitorClass virtualMonitorObj = resResult[0];
                        if (virtualMonitorObj.index == 0)
                        {
                            res1.Resolution = virtualMonitorObj.MonitorRes;
                        }
                        else
                        {
                            res2.Resolution = virtualMonitorObj.MonitorRes;
                        }

                        if (resResult.Count > 1)
                        {
                            VirtualMonitorClass virtualMonitorObj2 = resResult[1];
                            if (virtualMonitorObj2.index == 0)
                            {
                                res1.Resolution = virtualMonitorObj2.MonitorRes;
                            }
                            else
                            {
                                res2.Resolution = virtualMonitorObj2.MonitorRes;
                            }
                        }
                    }
                    // Rows whose slot received no resolution are dropped, and the rest are
                    // numbered from 1 in display order.
                    if (!string.IsNullOrEmpty(res1.Resolution)) resolution_data.Add(res1);
                    if (!string.IsNullOrEmpty(res2.Resolution)) resolution_data.Add(res2);
                    for (int i = 0; i < resolution_data.Count; i++)
                    {
                        resolution_data[i].Index = (i + 1).ToString();
                    }
                }
            }
            // The selection is cleared before the source is replaced, and Remove is disabled at
            // the end, so after every reload the user must pick a row again.
            VirtualDisplayList.SelectedItem = null;
            ResolutionData = new ObservableCollection<ResolutionClass>(resolution_data);
            VirtualDisplayList.ItemsSource = ResolutionData;
            VirtualDisplayList.UpdateLayout();
            // The step-2 panel and the display settings button are active only while at least one
            // virtual monitor exists.
            if (resolution_data.Count > 0) { BoxBroder2.IsEnabled = true; IndexBoxBroder3.IsEnabled = true; WindowsDisplaySettingsButton.Style = (Style)Resources["PopupWindowOKButtonStyle"]; }
            else { BoxBroder2.IsEnabled = false; IndexBoxBroder3.IsEnabled = false; WindowsDisplaySettingsButton.Style = (Style)Resources["PopupWindowOKDisableButtonStyle"]; }

            RemoveDisplayDriver.IsEnabled = false;
            RemoveDisplayDriver.Style = (Style)Resources["DeleteButtonDisableStyle"];
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ LoadVirtualMonitorData : " + ex.ToString());
        }
    }

    /// <summary>
    /// Chooses install or uninstall by comparing the button text with the localized install string,
    /// so it depends on UpdateAddDisplayDriver having set that text. Both monitor lists are
    /// emptied, the flags are written and the event is set; nothing in this method enables the
    /// button again.
    /// </summary>
    private void ModifyVirtualDriver_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            RPCSuiteLog.WriteLogFile("ModifyVirtualDriver_Click");
            ModifyVirtualDriver.IsEnabled = false;
            IniFile JALVERASettings = new IniFile("RPCSettings.ini");
            if (ModifyVirtualDriver.Content.ToString() == ObriTo.Properties.strings.VM_Install_Driver)
            {
                JALVERASettings.Write("Install", "1", "Virtual Monitor");
                ModifyVirtualDriver.Content = ObriTo.Properties.strings.VM_Installing_Driver;
                RPCSuiteLog.WriteLogFile("ModifyVirtualDriver_Click : Installing driver");
            }
            else
            {
                JALVERASettings.Write("Install", "0", "Virtual Monitor");
                ModifyVirtualDriver.Content = ObriTo.Properties.strings.VM_Uninstalling_Driver;
                RPCSuiteLog.WriteLogFile("ModifyVirtualDriver_Click : UnInstalling driver");
            }
            WriteVirtualMonitorList("");
            WriteVirtualMonitorIndexList("");
            JALVERASettings.Write("ModifyDriver", "1", "Virtual Monitor");
            JALVERASettings.Write("RunVirtualMonitorApp", "0", "Virtual Monitor");
            SetJALVERAVirtualMonitorDriverModifyEvent();
            RPCSuiteLog.WriteLogFile("ModifyVirtualDriver_Click : Event Sent to Viewer Service");
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ ModifyVirtualDriver_Click : " + ex.ToString());
        }
    }

    /// <summary>
    /// IgnoreResoltionChange is set to "1" for the whole operation and reset to "0" after a 500 ms
    /// sleep on the UI thread. The reset also runs when the body throws, because the exception is
    /// caught before it.
    /// </summary>
    private void AddDisplayDriver_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        IniFile JALVERASettings = new IniFile("RPCSettings.ini");
        JALVERASettings.Write("IgnoreResoltionChange", "1", "Virtual Monitor");
        try
        {
            // The limit of two is enforced from the row count in the list view, not from the
            // stored JSON.
            if (VirtualDisplayList.Items.Count < 2)
            {
                if (DisplayDriverCombo.SelectedItem != null)
                {
                    AddDisplayDriver.IsEnabled = false;
                    string display_res = DisplayDriverCombo.SelectedItem.ToString();
                    string virtual_mon_list = GetVirtualMonitorList();
                    bool LaunchFlag = true;
                    bool isCreateVM = false;

                    // "1920x1080" splits into "1920" and "1080", giving width 1920 and height
                    // 1080; an unparsable part leaves its value at 0.
                    string[] res = display_res.Split('x').ToArray();

                    int width = 0;
                    int height = 0;
                    if (res.Length > 0)
                        int.TryParse(res[0], out width);

                    if (res.Length > 1)
                        int.TryParse(res[1], out height);

                    // The request defaults to monitor index 0 and keeps width and height at 0
                    // unless both parsed to positive numbers.
                    VirtualMonitorDataClass virtualMonitorDataObj = new VirtualMonitorDataClass();
                    virtualMonitorDataObj.Add = true;
                    virtualMonitorDataObj.MonitorIndex = 0;

                    if (width > 0 && height > 0)
                    {
                        virtualMonitorDataObj.MonitorWidth = width;
                        virtualMonitorDataObj.MonitorHeight = height;
                    }

                    List<VirtualMonitorClass> virtualMonitorList = new List<VirtualMonitorClass>();

                    // "0" is the Monitor List value for a first monitor; it becomes "2" when a
                    // second one is added below.
                    string MonitorIndexList = "0";
                    VirtualMonitorClass virtualDisObj = CreateVirtualMonitorClassObject(display_res, width, height);

                    // A parse error is swallowed and keeps the empty list created above; only JSON
                    // that deserializes to null skips creation entirely.
                    if (!string.IsNullOrEmpty(virtual_mon_list))
                    {
                        try
                        {
                            virtualMonitorList = JsonConvert.DeserializeObject<List<VirtualMonitorClass>>(virtual_mon_list);
                        }
                        catch (Exception) { }

                        if (virtualMonitorList != null)
                        {
                            // Any monitor added to an existing list takes list slot 1. If the
                            // first record has driverindex 1, the new record gets driverindex 2
                            // and MonitorIndex 1, and the driver request asks for monitor index 1.
                            virtualDisObj.index = 1;

                            if (virtualMonitorList.Count > 0)
                            {
                                if (virtualMonitorList[0].driverindex == 1)
                                {
                                    virtualDisObj.driverindex = 2;
                                    virtualDisObj.MonitorIndex = 1;
                                    virtualMonitorDataObj.MonitorIndex = 1;
                                }
                                MonitorIndexList = "2";
                                // A second monitor does not set LaunchFlag, so no INI launch flags
                                // are written and no event is set for it.
                                LaunchFlag = false;
                                RPCSuiteLog.WriteLogFile("AddDisplayDriver_Click : Ignore VMApp Launch for 2nd Monitor");
                            }

                            isCreateVM = true;
                        }
                    }
                    else
                    {
                        isCreateVM = true;
                    }

                    if (isCreateVM)
                    {
                        RPCSuiteLog.WriteLogFile("AddDisplayDriver_Click : Create Virtual Monitor");
                        CreateVirtualMonitorAndPopulateIniValues(virtualMonitorDataObj, virtualMonitorList, virtualDisObj, MonitorIndexList);
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("AddDisplayDriver_Click : Failed to Create Virtual Monitor");
                    }

                    // Only a first monitor sets RunVirtualMonitorApp to "1" and signals the event.
                    if (LaunchFlag)
                    {
                        JALVERASettings.Write("ModifyDriver", "0", "Virtual Monitor");
                        JALVERASettings.Write("RunVirtualMonitorApp", "1", "Virtual Monitor");
                        SetJALVERAVirtualMonitorDriverModifyEvent();
                        RPCSuiteLog.WriteLogFile("AddDisplayDriver_Click : Event Sent to Viewer Service");
                    }

                    // The Add button is enabled again after every attempt, whether or not creation
                    // succeeded.
                    AddDisplayDriver.IsEnabled = true;
                }
            }
            else
            {
                CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.VM_Only_Create_Up_To_2_Virtual_Displays, Properties.MsgBoxType.OkOnly, ObriTo.Properties.strings.VM_Virtual_Display);
            }
            RemotePCSuit.ClearFocusFromElement(AddDisplayDriver);
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ AddDisplayDriver_Click : " + ex.ToString());
        }
        Thread.Sleep(500);
        JALVERASettings.Write("IgnoreResoltionChange", "0", "Virtual Monitor");
    }

    /// <summary>
    /// Also wraps the work in the IgnoreResoltionChange "1"/"0" window with the 500 ms delay. The
    /// selected row position is matched against each record's index field. Because
    /// LoadVirtualMonitorData puts the index-0 record first, row 0 maps to index 0 and row 1 to
    /// index 1 when both records exist.
    /// </summary>
    private void RemoveDisplayDriver_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        IniFile JALVERASettings = new IniFile("RPCSettings.ini");
        JALVERASettings.Write("IgnoreResoltionChange", "1", "Virtual Monitor");
        try
        {
            if (VirtualDisplayList.SelectedItem != null)
            {
                int RemoveIndex = VirtualDisplayList.SelectedIndex;

                bool LaunchFlag = true;

                string virtual_mon_list = GetVirtualMonitorList();

                VirtualMonitorDataClass virtualMonitorDataObj = new VirtualMonitorDataClass();
                virtualMonitorDataObj.Add = false;
                
                if (!string.IsNullOrEmpty(virtual_mon_list))
                {
                    var virtualMonitorList = JsonConvert.DeserializeObject<List<VirtualMonitorClass>>(virtual_mon_list);
                    if (virtualMonitorList != null)
                    {
                        // If no record has that index, nothing is removed, but LaunchFlag stays
                        // true and the event is still set.
                        VirtualMonitorClass virtualDisObj = virtualMonitorList.FirstOrDefault(x => x.index == RemoveIndex);

                        if (virtualDisObj != null)
                        {
                            virtualMonitorDataObj.MonitorIndex = virtualDisObj.MonitorIndex;
                            // The result of the driver call is not checked; the record is dropped
                            // from the list either way.
                            RemoveVirtualMonitor(virtualMonitorDataObj);

                            virtualMonitorList.Remove(virtualDisObj);
                            string virtualMonJson = string.Empty;

                            string monitorIndexList = string.Empty;

                            // The surviving record is moved to slot 0 and its MonitorIndex becomes
                            // the Monitor List. For example, removing row 0 while the other record
                            // has MonitorIndex 1 stores one record with index 0 and the Monitor
                            // List "1".
                            if (virtualMonitorList.Count > 0)
                            {
                                virtualMonitorList[0].index = 0;
                                monitorIndexList = virtualMonitorList[0].MonitorIndex.ToString();
                                virtualMonJson = JsonConvert.SerializeObject(virtualMonitorList);
                                LaunchFlag = false;
                                RPCSuiteLog.WriteLogFile("RemoveDisplayDriver_Click : Ignore VMApp Launch for 2nd Monitor");
                            }

                            // When no record remains, both INI entries are written as empty
                            // strings.
                            WriteVirtualMonitorList(virtualMonJson);
                            WriteVirtualMonitorIndexList(monitorIndexList);

                            LoadVirtualMonitorData();
                        }
                    }
                }

                // Runs when the last monitor was removed or no record matched:
                // RunVirtualMonitorApp is set to "0" and the event is signaled.
                if (LaunchFlag)
                {
                    JALVERASettings.Write("ModifyDriver", "0", "Virtual Monitor");
                    JALVERASettings.Write("RunVirtualMonitorApp", "0", "Virtual Monitor");
                    SetJALVERAVirtualMonitorDriverModifyEvent();
                    RPCSuiteLog.WriteLogFile("RemoveDisplayDriver_Click : Event Sent to Viewer Service");
                }
            }

            RemotePCSuit.ClearFocusFromElement(RemoveDisplayDriver);

        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ RemoveDisplayDriver_Click : " + ex.ToString());
        }
        Thread.Sleep(500);
        JALVERASettings.Write("IgnoreResoltionChange", "0", "Virtual Monitor");
    }

    /// <summary>
    /// Only enables Remove; clearing the selection does not disable it here, and
    /// LoadVirtualMonitorData does that instead.
    /// </summary>
    private void VirtualDisplayList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        try
        {
            if (VirtualDisplayList.SelectedItem != null)
            {
                RemoveDisplayDriver.IsEnabled = true;
                RemoveDisplayDriver.Style = (Style)Resources["DeleteButtonStyle"];
            }
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ VirtualDisplayList_SelectionChanged : " + ex.ToString());
        }
    }

    private void btnVirtualDisplayClose_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Close();
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("JALVERA VMD : E @ btnVirtualDisplayClose_Click : " + ex.ToString());
        }
    }

    private void WindowsDisplaySettingsButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            RPCSuiteLog.WriteLogFile("Open Windows Display Settings");
            // UseShellExecute is needed so that the ms-settings URI is opened by the shell and not
            // treated as an executable path.
            Process.Start(new ProcessStartInfo("ms-settings:display") { UseShellExecute = true });
            RPCSuiteLog.WriteLogFile("Launched Windows Display Settings");
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ WindowsDisplaySettingsButton_Click : " + ex.ToString());
        }
    }

    #region Private Functions

    /// <summary>
    /// A mouse move with the left button held is marked handled, so dragging on the header does not
    /// reach the header's own handling.
    /// </summary>
    private void GridViewHeader_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Lets the tooltip open only when the text is wider than the block, which is when it is
    /// visibly cut. The text is measured with the block's own font. Both widths are rounded to two
    /// decimals, so a measured 118.004 against an actual 118.00 compares as equal and the tooltip
    /// is suppressed. A sender that is not a TextBlock throws and is logged.
    /// </summary>
    private void VirtualDisplayTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
        try
        {
            TextBlock block = sender as TextBlock;

            Typeface typeface = new Typeface(
                block.FontFamily, block.FontStyle, block.FontWeight, block.FontStretch);
            FormattedText formattedText = new FormattedText(block.Text,
                System.Threading.Thread.CurrentThread.CurrentCulture,
                block.FlowDirection,
                typeface,
                block.FontSize,
                block.Foreground);
            var textWidth = Math.Round(formattedText.Width, 2);
            var actualWidth = Math.Round(block.ActualWidth, 2);

            if (textWidth <= actualWidth) e.Handled = true;
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ VirtualDisplayTextBlock_ToolTipOpening : " + ex.ToString());
        }
    }

    /// <summary>
    /// Returns the raw JSON array of VirtualMonitorClass records; the result can be empty when
    /// nothing is stored.
    /// </summary>
    private string GetVirtualMonitorList()
    {
        IniFile JALVERASettings = new IniFile("RPCSettings.ini");
        return JALVERASettings.Read("Added List", "Virtual Monitor");
    }

    private void WriteVirtualMonitorList(string displayMonitorList)
    {
        RPCSuiteLog.WriteLogFile("WriteVirtualMonitorList : " + displayMonitorList);
        IniFile JALVERASettings = new IniFile("RPCSettings.ini");
        JALVERASettings.Write("Added List", displayMonitorList, "Virtual Monitor");
    }

    /// <summary>
    /// The Monitor List holds only an index string such as "0", "1" or "2", or an empty string.
    /// </summary>
    private void WriteVirtualMonitorIndexList(string indexList)
    {
        RPCSuiteLog.WriteLogFile("WriteVirtualMonitorIndexList : " + indexList);
        IniFile JALVERASettings = new IniFile("RPCSettings.ini");
        JALVERASettings.Write("Monitor List", indexList, "Virtual Monitor");
    }

    /// <summary>
    /// Opens an existing named event and sets it. If no process has created the event, OpenExisting
    /// throws, and the error is only logged, so callers cannot tell whether the signal was
    /// delivered.
    /// </summary>
    private void SetJALVERAVirtualMonitorDriverModifyEvent()
    {
        try
        {
            EventWaitHandle.OpenExisting(PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIY_TO_VIEWERSERVICE).Set();
            RPCSuiteLog.WriteLogFile("SetJALVERAVirtualMonitorDriverModifyEvent : " + PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIY_TO_VIEWERSERVICE);
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ SetJALVERAVirtualMonitorDriverModifyEvent " + PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIY_TO_VIEWERSERVICE + " : " + ex.ToString());
        }
    }

    #endregion

    #region VirtualMonitorDriver Functions

    /// <summary>
    /// Defaults for a first monitor: slot 0, driverindex 1 and MonitorIndex 0.
    /// AddDisplayDriver_Click adjusts these for a second monitor.
    /// </summary>
    private VirtualMonitorClass CreateVirtualMonitorClassObject(string selectedRes, int width, int height)
    {
        return new VirtualMonitorClass { index = 0, driverindex = 1, MonitorIndex = 0, MonitorRes = selectedRes, MonitorWidth = width, MonitorHeight = height };
    }

    /// <summary>
    /// The record is added and both INI entries are written only when VMDriver.exe reports success.
    /// On failure the stored data is unchanged. The view is reloaded in both cases.
    /// </summary>
    private void CreateVirtualMonitorAndPopulateIniValues(VirtualMonitorDataClass vmdcObj, List<VirtualMonitorClass> vmList, VirtualMonitorClass virtualDisObj, string monitorIndexList)
    {
        string deviceName = string.Empty;
        if (CreateVirtualMonitor(vmdcObj, ref deviceName))
        {
            virtualDisObj.DeviceName = deviceName;

            vmList.Add(virtualDisObj);

            string virtualMonJson = JsonConvert.SerializeObject(vmList);
            WriteVirtualMonitorList(virtualMonJson);
            WriteVirtualMonitorIndexList(monitorIndexList);
        }
        else
        {
            RPCSuiteLog.WriteLogFile("CreateVirtualMonitorAndPopulateIniValues : Failed to Create Virtual Monitor");
        }

        LoadVirtualMonitorData();
    }

    private bool CreateVirtualMonitor(VirtualMonitorDataClass vmdcObj, ref string deviceName)
    {
        string virtualMonitorJson = JsonConvert.SerializeObject(vmdcObj);
        RPCSuiteLog.WriteLogFile("CreateVirtualMonitorDriver json : " + virtualMonitorJson);

        bool isLaunched = LaunchVMDriverExe(virtualMonitorJson);
        IniFile JALVERASettings = new IniFile("RPCSettings.ini");
        // CurrentDeviceName is read after the process has finished, even on failure; the caller
        // uses the value only when the launch succeeded.
        deviceName = JALVERASettings.Read("CurrentDeviceName", "Virtual Monitor");

        RPCSuiteLog.WriteLogFile("CreateVirtualMonitorDriver deviceName : " + deviceName);

        return isLaunched;
    }

    private void RemoveVirtualMonitor(VirtualMonitorDataClass vmdcObj)
    {
        string virtualMonitorJson = JsonConvert.SerializeObject(vmdcObj);
        RPCSuiteLog.WriteLogFile("RemoveVirtualMonitor json : " + virtualMonitorJson);

        LaunchVMDriverExe(virtualMonitorJson);
    }

    /// <summary>
    /// Runs VMDriver.exe with "virtualmonitordriver" followed by the base64 of the UTF-8 JSON, so
    /// the payload is one argument with no spaces or quotes. It waits up to 30 seconds on the
    /// calling thread. If the process is still running then, reading ExitCode throws, and the catch
    /// returns false.
    /// </summary>
    private bool LaunchVMDriverExe(string virtualMonitorJson)
    {
        try
        {
            string CurrentDirectory = Assembly.GetExecutingAssembly().Location.ToString();
            // The path is cut after the last backslash, so a location such as C:\App\Main.dll
            // gives the folder C:\App\ with the trailing separator kept.
            string CurrentDirPath = CurrentDirectory.Substring(0, (CurrentDirectory.LastIndexOf('\\')) + 1);
            string FilePath = (CurrentDirPath + "VMDriver.exe");
            string base64JsonStr = Convert.ToBase64String(Encoding.UTF8.GetBytes(virtualMonitorJson));
            string argument = "virtualmonitordriver " + base64JsonStr;

            Process process = Process.Start(new ProcessStartInfo(FilePath, argument));

            RPCSuiteLog.WriteLogFile("JALVERA VMD : VMDriver Launched with Cmd : " + argument);

            if (process != null)
            {
                // Wait for the VMDriver.exe process to complete
                process.WaitForExit(30000);

                // Check the exit code to determine if it executed successfully
                int exitCode = process.ExitCode;
                RPCSuiteLog.WriteLogFile("JALVERA VMD : VMDriver exited with code: " + exitCode);
                // Only exit code 1 counts as success; 0 and every other code return false.
                if (exitCode == 1)
                {
                    // VMDriver.exe executed successfully
                    RPCSuiteLog.WriteLogFile("JALVERA VMD : VMDriver executed successfully.");

                    return true;
                }
                else
                {
                    // VMDriver.exe failed to execute or encountered an error
                    RPCSuiteLog.WriteLogFile("JALVERA VMD : VMDriver failed with exit code: " + exitCode);
                }
            }
            else
            {
                // Failed to start the VMDriver.exe process
                RPCSuiteLog.WriteLogFile("JALVERA VMD : VMDriver failed to start.");
            }
        }
        catch (Exception ex)
        {
            RPCSuiteLog.WriteLogFile("E @ LaunchVMDriverExe : " + ex.ToString());
        }
        return false;
    }

    #endregion
}

/// <summary>
/// Per-monitor record stored in the "Added List" JSON. The field names are the JSON keys. index is
/// the list slot (0 or 1), and MonitorRes is the "WxH" text shown in the list.
/// </summary>
public class VirtualMonitorClass
{
    public int index = 0;
    public int driverindex = 0;
    public int MonitorIndex = 0;
    public string MonitorRes = string.Empty;
    public int MonitorWidth = 0;
    public int MonitorHeight = 0;
    public string DeviceName = string.Empty;
}

/// <summary>
/// Request serialized and passed to VMDriver.exe: Add is true to create and false to remove, and
/// MonitorIndex selects the monitor.
/// </summary>
public class VirtualMonitorDataClass
{
    public bool Add = false;
    public int MonitorIndex = 0;
    public int MonitorWidth = 0;
    public int MonitorHeight = 0;
}

/// <summary>
/// Row bound to the list view; Index is the 1-based display number as text, not the stored slot.
/// </summary>
public class ResolutionClass
{
    public string Index { get; set; }
    public string Resolution { get; set; }
}

/// <summary>
/// Json.NET maps JSON keys to properties by name, so these names must match the keys as they stand.
/// </summary>
public class JALVERAMirrorJson
{
    public string jalvera_proxy_topic { get; set; }
    public string jalvera_deployment_id { get; set; }
    public string macID { get; set; }
}

/// <summary>
/// DeploymentComputerSettings
/// </summary>
public class DeploymentComputerSettings
{
    /// <summary>
    /// Flags are bool and the timeout and permission values are int, so the matching JSON values
    /// must convert to those types.
    /// </summary>
    public bool blank_host_screen_insession { get; set; }
    public bool idle_timeout_status { get; set; }
    public int idle_timeout_minutes { get; set; }
    public bool con_req_permission_status { get; set; }
    public int con_req_permission { get; set; }
    public string deployment_id { get; set; }
    public bool remote_sound { get; set; }
    public bool hide_tray { get; set; }
    public bool lock_host_screen_onsession_end { get; set; }
    public bool block_remote_input { get; set; }
    public bool lock_settings_admin_only { get; set; }
}

/// <summary>
/// DefaultDeploymentComputerSettings
/// </summary>
public class DefaultDeploymentComputerSettings
{
    /// <summary>
    /// Unlike the bool settings above, these values are strings; remote_print is object, so any
    /// JSON value type is accepted for it.
    /// </summary>
    public string show_tray_option { get; set; }
    public string file_transfer { get; set; }
    public string block_remote_input { get; set; }
    public string blank_host_screen { get; set; }
    public string remote_reboot { get; set; }
    public string sys_auth { get; set; }
    public object remote_print { get; set; }
}

/// <summary>
/// DeploymentInfo
/// </summary>
public class DeploymentInfo
{
    /// <summary>
    /// Groups the settings and policy sections of one response; any section absent from the JSON
    /// stays null.
    /// </summary>
    public UserDeploymentInfo userDeploymentInfo { get; set; }
    public DeploymentComputerSettings deploymentComputerSettings { get; set; }
    public DefaultDeploymentComputerSettings defaultDeploymentComputerSettings { get; set; }
    public JalveraCompPolicyInfo jalveraCompPolicyInfo { get; set; }
    public PolicySettings policySettings { get; set; }
}

/// <summary>
/// JalveraCompPolicyInfo
/// </summary>
public class JalveraCompPolicyInfo
{
    public string policy_unique_id { get; set; }
    public string policy_name { get; set; }
    public string policy_description { get; set; }
    /// <summary>
    /// Dates are kept as strings and are not parsed here.
    /// </summary>
    public string created_date { get; set; }
    public string modified_date { get; set; }
}

/// <summary>
/// Root
/// </summary>
public class Root
{
    /// <summary>
    /// Response wrapper: status is text and code is an integer, next to the message payload.
    /// </summary>
    public string status { get; set; }
    public int code { get; set; }
    public Message message { get; set; }
}
}
