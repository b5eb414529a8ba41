/*
 * A bindable row of the host list tree; each instance is either a computer or a group whose
 * Children hold further rows. Nearly every property stores its value in a backing field through
 * Set, which raises PropertyChanged with the property's name so bound controls refresh. IsGroup,
 * Children and HostRecentAccessTime are plain auto-properties and raise nothing. DeepCopy and
 * DeepCopyForRecentlyAccessedGroup build detached copies, so the same hosts can appear in a second
 * place without sharing listeners, children or selection state.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// One row of the host list: a computer, or a group (IsGroup) holding its computers in
    /// Children. The tree views bind to its properties, which raise PropertyChanged.
    /// </summary>
    public class RemoteHostModel : INotifyPropertyChanged
    {
        /// <summary>
        /// ToRemoteHostModel passes false here for computer rows; IsGroup can still be changed
        /// afterwards through its setter.
        /// </summary>
        public RemoteHostModel(bool isGroup)
        {
            IsGroup = isGroup;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// There is no equality check, so assigning a property its current value still raises
        /// PropertyChanged. CallerMemberName supplies the calling property's name; setting
        /// HostName, for example, raises "HostName".
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Setting IsGroup, Children or HostRecentAccessTime raises no PropertyChanged, so bindings
        /// do not see a new value or a replaced Children collection. Adding to or removing from
        /// Children is still reported through the ObservableCollection's own CollectionChanged.
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Each instance starts with its own empty collection, which DeepCopy relies on when it
        /// replaces the shared reference.
        /// </summary>
        public ObservableCollection<RemoteHostModel> Children { get; set; } = new ObservableCollection<RemoteHostModel>();

        /// <summary>
        /// Stays at the DateTime default unless ToRemoteHostModel parses a time from the broker.
        /// </summary>
        public DateTime HostRecentAccessTime { get; set; }

        /// <summary>The host's build number, from Version; 0 when Version is not a number.</summary>
        public int iHostVersion => int.TryParse(Version, out int version) ? version : 0;

        /// <summary>
        /// Every string backing field starts empty, so bindings see an empty string until code
        /// assigns something else.
        /// </summary>
        private string _machineID = string.Empty;
        public string MachineID { get { return _machineID; } set { Set(ref _machineID, value); } }
        private string _hostName = string.Empty;
        public string HostName { get { return _hostName; } set { Set(ref _hostName, value); } }
        private string _userName = string.Empty;
        public string UserName { get { return _userName; } set { Set(ref _userName, value); } }
        private string _groupInfo = string.Empty;
        public string GroupInfo { get { return _groupInfo; } set { Set(ref _groupInfo, value); } }
        private string _currentGroupName = string.Empty;
        public string CurrentGroupName { get { return _currentGroupName; } set { Set(ref _currentGroupName, value); } }
        private string _groupName = string.Empty;
        public string GroupName { get { return _groupName; } set { Set(ref _groupName, value); } }
        private string _resourceSchedulerUid = string.Empty;
        public string ResourceSchedulerUid { get { return _resourceSchedulerUid; } set { Set(ref _resourceSchedulerUid, value); } }
        private string _resourceUid = string.Empty;
        public string ResourceUid { get { return _resourceUid; } set { Set(ref _resourceUid, value); } }
        private string _schedulerUid = string.Empty;
        public string SchedulerUid { get { return _schedulerUid; } set { Set(ref _schedulerUid, value); } }
        private string _resourceSchedID = string.Empty;
        public string ResourceSchedID { get { return _resourceSchedID; } set { Set(ref _resourceSchedID, value); } }
        private string _hostMachineID = string.Empty;
        public string HostMachineID { get { return _hostMachineID; } set { Set(ref _hostMachineID, value); } }
        private string _hostOSUser = string.Empty;
        public string HostOSUser { get { return _hostOSUser; } set { Set(ref _hostOSUser, value); } }
        private string _hostOSPass = string.Empty;
        public string HostOSPass { get { return _hostOSPass; } set { Set(ref _hostOSPass, value); } }
        private string _hostKey = string.Empty;
        public string HostKey { get { return _hostKey; } set { Set(ref _hostKey, value); } }
        private string _hostOSVersion = string.Empty;
        public string HostOSVersion { get { return _hostOSVersion; } set { Set(ref _hostOSVersion, value); } }
        private string _hostIPAddress = string.Empty;
        public string HostIPAddress { get { return _hostIPAddress; } set { Set(ref _hostIPAddress, value); } }
        private string _proxy = string.Empty;
        public string Proxy { get { return _proxy; } set { Set(ref _proxy, value); } }
        private string _version = string.Empty;
        public string Version { get { return _version; } set { Set(ref _version, value); } }
        private string _flag1 = string.Empty;
        public string Flag1 { get { return _flag1; } set { Set(ref _flag1, value); } }
        private string _flag2 = string.Empty;
        public string Flag2 { get { return _flag2; } set { Set(ref _flag2, value); } }
        private string _flag3 = string.Empty;
        public string Flag3 { get { return _flag3; } set { Set(ref _flag3, value); } }
        private string _flag4 = string.Empty;
        public string Flag4 { get { return _flag4; } set { Set(ref _flag4, value); } }
        private string _flag5 = string.Empty;
        public string Flag5 { get { return _flag5; } set { Set(ref _flag5, value); } }
        private string _flag6 = string.Empty;
        public string Flag6 { get { return _flag6; } set { Set(ref _flag6, value); } }
        private string _flag7 = string.Empty;
        public string Flag7 { get { return _flag7; } set { Set(ref _flag7, value); } }
        private string _flag8 = string.Empty;
        public string Flag8 { get { return _flag8; } set { Set(ref _flag8, value); } }
        private string _flag9 = string.Empty;
        public string Flag9 { get { return _flag9; } set { Set(ref _flag9, value); } }
        private string _flag10 = string.Empty;
        public string Flag10 { get { return _flag10; } set { Set(ref _flag10, value); } }
        private string _flag12 = string.Empty;
        public string Flag12 { get { return _flag12; } set { Set(ref _flag12, value); } }
        private string _sHFlag1 = string.Empty;
        public string SHFlag1 { get { return _sHFlag1; } set { Set(ref _sHFlag1, value); } }
        private string _remotedataStatus = string.Empty;
        public string RemotedataStatus { get { return _remotedataStatus; } set { Set(ref _remotedataStatus, value); } }
        private string _wakeOnLan = string.Empty;
        public string WakeOnLan { get { return _wakeOnLan; } set { Set(ref _wakeOnLan, value); } }
        private string _blockMessage = string.Empty;
        public string BlockMessage { get { return _blockMessage; } set { Set(ref _blockMessage, value); } }
        private string _displayMessage = string.Empty;
        public string DisplayMessage { get { return _displayMessage; } set { Set(ref _displayMessage, value); } }
        private string _errorMessage = string.Empty;
        public string ErrorMessage { get { return _errorMessage; } set { Set(ref _errorMessage, value); } }
        private string _machineIcon = string.Empty;
        public string MachineIcon { get { return _machineIcon; } set { Set(ref _machineIcon, value); } }
        private string _hostListCount = string.Empty;
        public string HostListCount { get { return _hostListCount; } set { Set(ref _hostListCount, value); } }
        private string _poolHostListCount = string.Empty;
        public string PoolHostListCount { get { return _poolHostListCount; } set { Set(ref _poolHostListCount, value); } }
        private string _connectedViewersCount = string.Empty;
        public string ConnectedViewersCount { get { return _connectedViewersCount; } set { Set(ref _connectedViewersCount, value); } }
        private string _connectedViewer1Name = string.Empty;
        public string ConnectedViewer1Name { get { return _connectedViewer1Name; } set { Set(ref _connectedViewer1Name, value); } }
        private string _connectedViewer1MACID = string.Empty;
        public string ConnectedViewer1MACID { get { return _connectedViewer1MACID; } set { Set(ref _connectedViewer1MACID, value); } }
        private string _connectedViewer2Name = string.Empty;
        public string ConnectedViewer2Name { get { return _connectedViewer2Name; } set { Set(ref _connectedViewer2Name, value); } }
        private string _connectedViewer2MACID = string.Empty;
        public string ConnectedViewer2MACID { get { return _connectedViewer2MACID; } set { Set(ref _connectedViewer2MACID, value); } }
        /// <summary>
        /// HostOS and HostStatus hold the numeric codes read by PopulateListItems. Changing them
        /// does not update MachineIcon, which has to be set again from GetMachineIcon.
        /// </summary>
        private int _hostOS;
        public int HostOS { get { return _hostOS; } set { Set(ref _hostOS, value); } }
        private int _hostStatus;
        public int HostStatus { get { return _hostStatus; } set { Set(ref _hostStatus, value); } }
        /// <summary>
        /// Notifications use the property's own name, so bindings must name this property
        /// "groupIndex", in lower case, not the backing field.
        /// </summary>
        private int _groupIndexValue;
        public int groupIndex { get { return _groupIndexValue; } set { Set(ref _groupIndexValue, value); } }
        private int _blockTimeValue;
        public int BlockTimeValue { get { return _blockTimeValue; } set { Set(ref _blockTimeValue, value); } }
        private double _gridHeight;
        public double GridHeight { get { return _gridHeight; } set { Set(ref _gridHeight, value); } }
        private double _groupFontSize;
        public double GroupFontSize { get { return _groupFontSize; } set { Set(ref _groupFontSize, value); } }
        private bool _isGroupExpanded;
        public bool IsGroupExpanded { get { return _isGroupExpanded; } set { Set(ref _isGroupExpanded, value); } }
        private bool _isSelected;
        public bool IsSelected { get { return _isSelected; } set { Set(ref _isSelected, value); } }
        private bool _isMouseOver;
        public bool IsMouseOver { get { return _isMouseOver; } set { Set(ref _isMouseOver, value); } }
        private bool _isSchedulerItem;
        public bool IsSchedulerItem { get { return _isSchedulerItem; } set { Set(ref _isSchedulerItem, value); } }
        private bool _disableInsessionIndicator;
        public bool DisableInsessionIndicator { get { return _disableInsessionIndicator; } set { Set(ref _disableInsessionIndicator, value); } }
        /// <summary>
        /// Likewise, the name raised here is "isScheduledAndBlocked", with its lower-case first
        /// letter.
        /// </summary>
        private bool _isScheduledAndBlockedValue;
        public bool isScheduledAndBlocked { get { return _isScheduledAndBlockedValue; } set { Set(ref _isScheduledAndBlockedValue, value); } }
        /// <summary>
        /// Every Visibility field starts Collapsed, so each indicator and button stays hidden until
        /// code shows it.
        /// </summary>
        private Visibility _showSelfComputer = Visibility.Collapsed;
        public Visibility ShowSelfComputer { get { return _showSelfComputer; } set { Set(ref _showSelfComputer, value); } }
        private Visibility _showDisplayMessage = Visibility.Collapsed;
        public Visibility ShowDisplayMessage { get { return _showDisplayMessage; } set { Set(ref _showDisplayMessage, value); } }
        private Visibility _showCancelButton = Visibility.Collapsed;
        public Visibility ShowCancelButton { get { return _showCancelButton; } set { Set(ref _showCancelButton, value); } }
        private Visibility _showError = Visibility.Collapsed;
        public Visibility ShowError { get { return _showError; } set { Set(ref _showError, value); } }
        private Visibility _showEndSession = Visibility.Collapsed;
        public Visibility ShowEndSession { get { return _showEndSession; } set { Set(ref _showEndSession, value); } }
        private Visibility _showAnimation = Visibility.Collapsed;
        public Visibility ShowAnimation { get { return _showAnimation; } set { Set(ref _showAnimation, value); } }
        private Visibility _showInsessionSpinIcon = Visibility.Collapsed;
        public Visibility ShowInsessionSpinIcon { get { return _showInsessionSpinIcon; } set { Set(ref _showInsessionSpinIcon, value); } }
        private Visibility _showConnectedViewer1 = Visibility.Collapsed;
        public Visibility ShowConnectedViewer1 { get { return _showConnectedViewer1; } set { Set(ref _showConnectedViewer1, value); } }
        private Visibility _showConnectedViewer2 = Visibility.Collapsed;
        public Visibility ShowConnectedViewer2 { get { return _showConnectedViewer2; } set { Set(ref _showConnectedViewer2, value); } }
        private Visibility _showAllConnectedViewers = Visibility.Collapsed;
        public Visibility ShowAllConnectedViewers { get { return _showAllConnectedViewers; } set { Set(ref _showAllConnectedViewers, value); } }
        private Visibility _showClassicConnectButton = Visibility.Collapsed;
        public Visibility ShowClassicConnectButton { get { return _showClassicConnectButton; } set { Set(ref _showClassicConnectButton, value); } }
        private Visibility _showPerfConnectButton = Visibility.Collapsed;
        public Visibility ShowPerfConnectButton { get { return _showPerfConnectButton; } set { Set(ref _showPerfConnectButton, value); } }
        private Visibility _showFTButton = Visibility.Collapsed;
        public Visibility ShowFTButton { get { return _showFTButton; } set { Set(ref _showFTButton, value); } }
        private Visibility _showChatButton = Visibility.Collapsed;
        public Visibility ShowChatButton { get { return _showChatButton; } set { Set(ref _showChatButton, value); } }
        private Visibility _showContextMenuMoreButton = Visibility.Collapsed;
        public Visibility ShowContextMenuMoreButton { get { return _showContextMenuMoreButton; } set { Set(ref _showContextMenuMoreButton, value); } }
        private Visibility _showConnectSeperator = Visibility.Collapsed;
        public Visibility ShowConnectSeperator { get { return _showConnectSeperator; } set { Set(ref _showConnectSeperator, value); } }

        /// <summary>A copy with its own children and no listeners.</summary>
        public RemoteHostModel DeepCopy()
        {
            // MemberwiseClone also copies the event's delegate field and the Children reference,
            // so both are reset below. Otherwise, changes to the copy would notify the original's
            // listeners, and the two rows would share one child collection. Every other field is a
            // value type or a string, so a shallow copy of them is enough.
            RemoteHostModel copy = (RemoteHostModel)MemberwiseClone();
            copy.PropertyChanged = null;
            copy.Children = new ObservableCollection<RemoteHostModel>();
            // The recursion copies the whole subtree; a group holding two hosts becomes a new
            // group holding two new host copies.
            foreach (RemoteHostModel child in Children)
                copy.Children.Add(child.DeepCopy());
            return copy;
        }

        /// <summary>A copy for the recently accessed group, whose row is not selected.</summary>
        public RemoteHostModel DeepCopyForRecentlyAccessedGroup()
        {
            RemoteHostModel copy = DeepCopy();
            // Assigning the backing fields directly raises no PropertyChanged. Only the top row is
            // reset; its children come from DeepCopy and keep their own IsSelected and IsMouseOver
            // values.
            copy._isSelected = false;
            copy._isMouseOver = false;
            return copy;
        }
    }
}
