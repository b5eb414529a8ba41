/*
 * Holds the bindable state of one entry in a grouped host list. An entry can be a group or a
 * machine, and entries nest into a tree through the Children collection. Most properties are plain
 * UI values: visibilities, widths, margins, colour strings, icon paths and text. Their setters
 * store the value and raise PropertyChanged, through either NotifyPropertyChanged or
 * OnPropertyChanged; both fire the same event. A few setters do more work. The MachineName and
 * viewer-name setters shorten long text and fill tooltips. The ConnectionStatus setter rewrites
 * status text. The setters of the Show*Button pairs read the CompactView setting from
 * RPCSettings.ini to decide which button variant is shown. Ent_DeepCopy produces a detached copy
 * of an entry for another group.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;

namespace ObriTo
    {
    public partial class GroupListDataModel : INotifyPropertyChanged
        {
        /// <summary>
        /// Backing field for EditButtonVisibility, which starts Collapsed until a caller sets it.
        /// </summary>
        private Visibility editButtonVisibility = Visibility.Collapsed;
        public Visibility EditButtonVisibility
        {
            get { return this.editButtonVisibility; }
            set
            {
                // Unlike most setters in this class, this one raises PropertyChanged only when the
                // value really changes, so assigning the current value again notifies nobody.
                if (value != this.editButtonVisibility)
                {
                    this.editButtonVisibility = value;
                    this.NotifyPropertyChanged("EditButtonVisibility");
                }
            }
        }

        /// <summary>
        /// Defaults to 13. The setter raises a notification on every assignment, including an
        /// unchanged value, and does no range check, so zero or negative sizes are stored as given.
        /// </summary>
        private double _groupFontSize = 13;
        public double GroupFontSize
        {
            get
            {
                return _groupFontSize;
            }
            set
            {
                _groupFontSize = value;
                this.NotifyPropertyChanged("GroupFontSize");
            }
        }
        /// <summary>
        /// Creates Children up front so a new entry always has an empty, non-null collection.
        /// Ent_DeepCopy passes Children to the ObservableCollection constructor, which throws
        /// ArgumentNullException if it is null. Replacing Children with null later would therefore
        /// make copying fail.
        /// </summary>
        public GroupListDataModel()
        {
            this.Children = new ObservableCollection<GroupListDataModel>();
        }

        /// <summary>
        /// Single event shared by NotifyPropertyChanged and OnPropertyChanged; subscribers cannot
        /// tell which helper raised a given notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so code outside the class can raise a notification for any name. The name is not
        /// checked against the real properties; a misspelt name simply raises an event that no
        /// binding matches.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            // With no subscribers the call does nothing, so setters are free to notify before any
            // view has bound to the entry.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Public field behind group_name. Writes through either the field or the property raise no
        /// notification, so a view already bound to group_name keeps showing the old text until it
        /// rebinds.
        /// </summary>
        public string _group_name;
        public string group_name
        {
            get
            {
                return _group_name;
            }
            set
            {
                _group_name = value;
            }
        }

        /// <summary>
        /// Backing field for IsGroup; false by default, so a new entry counts as a non-group until
        /// a caller sets it.
        /// </summary>
        private bool _isGroup;

        public bool IsGroup
        {
            get
            {
                return _isGroup;
            }
            set
            {
                _isGroup = value;
                this.NotifyPropertyChanged("IsGroup");
            }
        }

        /// <summary>
        /// Held as a string rather than a number, starting empty; the setter stores whatever text
        /// it is given and notifies.
        /// </summary>
        private string _hostListCount = string.Empty;
        public string HostListCount
        {
            get
            {
                return _hostListCount;
            }
            set
            {
                _hostListCount = value;
                this.NotifyPropertyChanged("HostListCount");
            }
        }

        /// <summary>
        /// Starts at -1 until assigned; the setter stores any integer without checking its range.
        /// </summary>
        private int _groupinfonumber = -1;
        public int Groupinfonumber
        {
            get
            {
                return _groupinfonumber;
            }
            set
            {
                _groupinfonumber = value;
                this.NotifyPropertyChanged("Groupinfonumber");
            }
        }

        /// <summary>
        /// The rename, delete and create group menu flags below each start Collapsed. They are
        /// independent, so showing one changes none of the others.
        /// </summary>
        private Visibility _showRenameGroupContextMenu = Visibility.Collapsed;
        public Visibility ShowRenameGroupContextMenu
        {
            get
            {
                return _showRenameGroupContextMenu;
            }
            set
            {
                _showRenameGroupContextMenu = value;
                this.NotifyPropertyChanged("ShowRenameGroupContextMenu");
            }
        }

        private Visibility _showDeleteGroupContextMenu = Visibility.Collapsed;
        public Visibility ShowDeleteGroupContextMenu
        {
            get
            {
                return _showDeleteGroupContextMenu;
            }
            set
            {
                _showDeleteGroupContextMenu = value;
                this.NotifyPropertyChanged("ShowDeleteGroupContextMenu");
            }
        }

        private Visibility _showCreateGroupContextMenu = Visibility.Collapsed;
        public Visibility ShowCreateGroupContextMenu
        {
            get
            {
                return _showCreateGroupContextMenu;
            }
            set
            {
                _showCreateGroupContextMenu = value;
                this.NotifyPropertyChanged("ShowCreateGroupContextMenu");
            }
        }

        /// <summary>
        /// Default width of 415. This setter notifies through OnPropertyChanged; the result for
        /// subscribers is the same as NotifyPropertyChanged.
        /// </summary>
        private double _HostKeyValidationWidth = 415;
        public double HostKeyValidationWidth
        {
            get
            {
                return _HostKeyValidationWidth;

            }
            set
            {
                _HostKeyValidationWidth = value;
                OnPropertyChanged("HostKeyValidationWidth");
            }
        }

        /// <summary>
        /// Selection flag; the setter notifies on every assignment, even when the value is
        /// unchanged. Ent_DeepCopy resets it to false on the copy.
        /// </summary>
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                this.NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Expansion flag for the entry; the setter notifies on every assignment without comparing
        /// against the old value.
        /// </summary>
        private bool isExpanded;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                this.NotifyPropertyChanged("IsExpanded");
            }
        }
        /// <summary>
        /// Nested entries of this entry. Adding or removing items raises the collection's own
        /// change events. Replacing the whole collection through this auto-property raises no
        /// PropertyChanged, so bindings to the old collection stay attached to it.
        /// </summary>
        public ObservableCollection<GroupListDataModel> Children { get; set; }

        /// <summary>
        /// Separate from EditButtonVisibility; the two hold their own values and neither setter
        /// updates the other.
        /// </summary>
        private Visibility _showEditButton = Visibility.Collapsed;
        public Visibility ShowEditButton
        {
            get
            {
                return _showEditButton;
            }

            set
            {
                _showEditButton = value;
                this.NotifyPropertyChanged("ShowEditButton");
            }
        }

        /// <summary>
        /// Returns a copy of this entry tagged with CurrentGroupName and deselected. All value-type
        /// and string fields are carried over by the clone, so the copy starts with the same
        /// machine name, icons, visibilities and colours as the source. Later changes to either
        /// object's own properties do not reach the other. Changes to a shared child entry,
        /// however, are seen through both Children collections.
        /// </summary>
        public GroupListDataModel Ent_DeepCopy(string CurrentGroupName)
        {
            // MemberwiseClone is shallow, so the copy is given its own Children collection
            // (holding the same entries) and none of this entry's PropertyChanged subscribers.
            GroupListDataModel retEntity = (GroupListDataModel)this.MemberwiseClone();
            retEntity.PropertyChanged = null;
            retEntity.Children = new ObservableCollection<GroupListDataModel>(this.Children);
            // The copy's own CurrentGroupName and IsSelected are set after cloning; no
            // PropertyChanged handlers are attached to the copy at this point.
            retEntity.CurrentGroupName = CurrentGroupName;
            retEntity.IsSelected = false;
            return retEntity;
        }

        /// <summary>
        /// Copies the event delegate into a local before testing it, so the null check and the call
        /// use the same delegate value.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Full machine name. Its setter also derives the display text MachineName20, the ToolTip
        /// and the rename text.
        /// </summary>
        private string _machineName = string.Empty;
        public string MachineName
        {
            get
            {
                return _machineName;
            }
            set
            {
                // Writes the rename field directly rather than through RenameMachine. That skips
                // the RenameMachine notification at this point, which is raised at the end of the
                // setter instead. Any earlier rename text is replaced by the new name.
                _machineName = value;
                _renameMachine = _machineName;
                bool bFlagToChangeHeight = false;
                string str = _machineName;
                // Counts upper-case letters because such names render wider. Enumerable.Count
                // throws ArgumentNullException on a null value, and by then _machineName and
                // _renameMachine already hold null. The precondition is therefore a non-null name.
                if (_machineName.Count(c => char.IsUpper(c)) > 25)
                {
                    bFlagToChangeHeight = true;
                }

                string strTemp = string.Empty;

                // Long names are cut and given an ellipsis. For example, a 30-character name with
                // 3 capitals keeps its first 25 characters plus "...", 28 characters in all. With
                // more than 25 capitals it keeps only its first 20 characters, for 23 in all.
                if (_machineName.Length > 25)
                {
                    if (bFlagToChangeHeight)
                    {
                        strTemp = _machineName.Substring(0, 20);
                    }
                    else
                    {
                        strTemp = _machineName.Substring(0, 25);
                    }
                    // Both the MachineName20 and ToolTip setters raise their own notifications,
                    // and the calls below raise them again, so each of those two properties
                    // notifies twice per assignment.
                    MachineName20 = strTemp + "...";
                    // The tooltip always receives the uncut name whenever the display text was
                    // shortened, so the full name stays reachable from the view.
                    ToolTip = str;
                }
                else if (bFlagToChangeHeight)
                {
                    strTemp = _machineName.Substring(0, 20);
                    MachineName20 = strTemp + "...";
                    ToolTip = str;
                }
                else
                {
                    // Names of at most 25 characters are shown whole, and the tooltip is cleared
                    // so no stale text from an earlier, longer name remains.
                    MachineName20 = _machineName;
                    ToolTip = string.Empty;
                }

                // Notifies all four properties the setter touched, including RenameMachine, whose
                // field was written directly above without notification.
                OnPropertyChanged("ToolTip");
                OnPropertyChanged("MachineName");
                OnPropertyChanged("MachineName20");
                OnPropertyChanged("RenameMachine");
            }
        }

        /// <summary>
        /// Free-form text about the host's operating system; stored as given and notified.
        /// </summary>
        private string _hostOSDetail = string.Empty;
        public string HostOSDetail
        {
            get
            {
                return _hostOSDetail;
            }
            set
            {
                _hostOSDetail = value;
                OnPropertyChanged("HostOSDetail");
            }
        }

        /// <summary>
        /// Its default carries leading spaces, unlike the default of
        /// SelfComputerPerSonalKeyContextMenuHeader below. The two headers are independent and
        /// neither setter changes the other.
        /// </summary>
        private string _contextMenuHeader = "    Set Personal Key";
        public string ContextMenuHeader
        {
            get
            {
                return _contextMenuHeader;
            }
            set
            {
                _contextMenuHeader = value;
                OnPropertyChanged("ContextMenuHeader");
            }
        }

        /// <summary>
        /// The context-menu width properties below start at their listed defaults and store any
        /// double without checks. Their setters notify on every assignment.
        /// </summary>
        private double _contextMenuPersonalKeyWidth = 260;
        public double ContextMenuPersonalKeyWidth
        {
            get
            {
                return _contextMenuPersonalKeyWidth;
            }
            set
            {
                _contextMenuPersonalKeyWidth = value;
                OnPropertyChanged("ContextMenuPersonalKeyWidth");
            }
        }

        private double _contextMenuRenameWidth = 200;
        public double ContextMenuRenameWidth
        {
            get
            {
                return _contextMenuRenameWidth;
            }
            set
            {
                _contextMenuRenameWidth = value;
                OnPropertyChanged("ContextMenuRenameWidth");
            }
        }

        private double _contextMenuRemoveWidth = 200;
        public double ContextMenuRemoveWidth
        {
            get
            {
                return _contextMenuRemoveWidth;
            }
            set
            {
                _contextMenuRemoveWidth = value;
                OnPropertyChanged("ContextMenuRemoveWidth");
            }
        }

        private double _contextMenuDeleteCredWidth = 220;
        public double ContextMenuDeleteCredWidth
        {
            get
            {
                return _contextMenuDeleteCredWidth;
            }
            set
            {
                _contextMenuDeleteCredWidth = value;
                OnPropertyChanged("ContextMenuDeleteCredWidth");
            }
        }

        private double _contextMenuRemoteRebootWidth = 200;
        public double ContextMenuRemoteRebootWidth
        {
            get
            {
                return _contextMenuRemoteRebootWidth;
            }
            set
            {
                _contextMenuRemoteRebootWidth = value;
                OnPropertyChanged("ContextMenuRemoteRebootWidth");
            }
        }

        private double _contextMenuRemoteRebootSafeWidth = 200;
        public double ContextMenuRemoteRebootSafeWidth
        {
            get
            {
                return _contextMenuRemoteRebootSafeWidth;
            }
            set
            {
                _contextMenuRemoteRebootSafeWidth = value;
                OnPropertyChanged("ContextMenuRemoteRebootSafeWidth");
            }
        }

        private double _contextMenuAssignGroupWidth = 200;
        public double ContextMenuAssignGroupWidth
        {
            get
            {
                return _contextMenuAssignGroupWidth;
            }
            set
            {
                _contextMenuAssignGroupWidth = value;
                OnPropertyChanged("ContextMenuAssignGroupWidth");
            }
        }

        /// <summary>
        /// Header text kept separately from ContextMenuHeader, starting without leading spaces; its
        /// setter only stores and notifies.
        /// </summary>
        private string _selfComputerPerSonalKeyContextMenuHeader = "Set Personal Key";
        public string SelfComputerPerSonalKeyContextMenuHeader
        {
            get
            {
                return _selfComputerPerSonalKeyContextMenuHeader;
            }
            set
            {
                _selfComputerPerSonalKeyContextMenuHeader = value;
                OnPropertyChanged("SelfComputerPerSonalKeyContextMenuHeader");
            }
        }

        /// <summary>
        /// The two grid heights start at 32, the same default as GridHeight. Each is set
        /// independently and notified on every assignment.
        /// </summary>
        private double _selfComputerGridHeight = 32;
        public double SelfComputerGridHeight
        {
            get
            {
                return _selfComputerGridHeight;
            }
            set
            {
                _selfComputerGridHeight = value;
                OnPropertyChanged("SelfComputerGridHeight");
            }
        }

        private double _renameComputerGridHeight = 32;
        public double RenameComputerGridHeight
        {
            get
            {
                return _renameComputerGridHeight;
            }
            set
            {
                _renameComputerGridHeight = value;
                OnPropertyChanged("RenameComputerGridHeight");
            }
        }


        /// <summary>
        /// The context-menu item visibilities below all start Collapsed, and each setter only
        /// stores and notifies. Showing a menu item therefore needs its own flag set; nothing here
        /// derives one flag from another.
        /// </summary>
        private Visibility _showPersonalkeyContextMenu = Visibility.Collapsed;
        public Visibility ShowPersonalkeyContextMenu
        {
            get
            {
                return _showPersonalkeyContextMenu;
            }
            set
            {
                _showPersonalkeyContextMenu = value;
                OnPropertyChanged("ShowPersonalkeyContextMenu");
            }
        }

        private Visibility _showContextMenuRename = Visibility.Collapsed;
        public Visibility ShowContextMenuRename
        {
            get
            {
                return _showContextMenuRename;
            }
            set
            {
                _showContextMenuRename = value;
                OnPropertyChanged("ShowContextMenuRename");
            }
        }

        private Visibility _showContextMenuRemove = Visibility.Collapsed;
        public Visibility ShowContextMenuRemove
        {
            get
            {
                return _showContextMenuRemove;
            }
            set
            {
                _showContextMenuRemove = value;
                OnPropertyChanged("ShowContextMenuRemove");
            }
        }

        private Visibility _showContextMenuDeleteCred = Visibility.Collapsed;
        public Visibility ShowContextMenuDeleteCred
        {
            get
            {
                return _showContextMenuDeleteCred;
            }
            set
            {
                _showContextMenuDeleteCred = value;
                OnPropertyChanged("ShowContextMenuDeleteCred");
            }
        }

        private Visibility _showContextMenuRemoteReboot = Visibility.Collapsed;
        public Visibility ShowContextMenuRemoteReboot
        {
            get
            {
                return _showContextMenuRemoteReboot;
            }
            set
            {
                _showContextMenuRemoteReboot = value;
                OnPropertyChanged("ShowContextMenuRemoteReboot");
            }
        }

        private Visibility _showContextMenuRemoteRebootSafe = Visibility.Collapsed;
        public Visibility ShowContextMenuRemoteRebootSafe
        {
            get
            {
                return _showContextMenuRemoteRebootSafe;
            }
            set
            {
                _showContextMenuRemoteRebootSafe = value;
                OnPropertyChanged("ShowContextMenuRemoteRebootSafe");
            }
        }

        private Visibility _showContextMenuLineSeparator = Visibility.Collapsed;
        public Visibility ShowContextMenuLineSeparator
        {
            get
            {
                return _showContextMenuLineSeparator;
            }
            set
            {
                _showContextMenuLineSeparator = value;
                OnPropertyChanged("ShowContextMenuLineSeparator");
            }
        }

        private Visibility _showContextMenuAssignGroup = Visibility.Collapsed;
        public Visibility ShowContextMenuAssignGroup
        {
            get
            {
                return _showContextMenuAssignGroup;
            }
            set
            {
                _showContextMenuAssignGroup = value;
                OnPropertyChanged("ShowContextMenuAssignGroup");
            }
        }

        private Visibility _showContextMenu = Visibility.Collapsed;
        public Visibility ShowContextMenu
        {
            get
            {
                return _showContextMenu;
            }
            set
            {
                _showContextMenu = value;
                OnPropertyChanged("ShowContextMenu");
            }
        }

        /// <summary>
        /// The backing field name differs from the property name. Notifications use the property
        /// name ContextMenuArrowButton, which is what bindings must refer to.
        /// </summary>
        private Visibility _showContextMenuArrowButton = Visibility.Collapsed;
        public Visibility ContextMenuArrowButton
        {
            get
            {
                return _showContextMenuArrowButton;
            }
            set
            {
                _showContextMenuArrowButton = value;
                OnPropertyChanged("ContextMenuArrowButton");
            }
        }

        /// <summary>
        /// Kept as a string, not a bool, and starting empty; the setter stores the text unchanged,
        /// with no parsing or check.
        /// </summary>
        private string _allowPasswordChange = "";
        public string AllowPasswordChange
        {
            get
            {
                return _allowPasswordChange;
            }
            set
            {
                _allowPasswordChange = value;
                OnPropertyChanged("AllowPasswordChange");
            }
        }

        /// <summary>
        /// Same pattern as AllowPasswordChange: a string defaulting to empty, stored and notified
        /// without interpretation.
        /// </summary>
        private string _allowWindowsLogin = "";
        public string AllowWindowsLogin
        {
            get
            {
                return _allowWindowsLogin;
            }
            set
            {
                _allowWindowsLogin = value;
                OnPropertyChanged("AllowWindowsLogin");
            }
        }

        /// <summary>
        /// Stored as plain text, with no address format check, and notified on every assignment.
        /// </summary>
        private string _HostPublicIP = "";
        public string HostPublicIP
        {
            get
            {
                return _HostPublicIP;
            }
            set
            {
                _HostPublicIP = value;
                OnPropertyChanged("HostPublicIP");
            }
        }

        /// <summary>
        /// Starts as default(DateTime) until assigned; the setter stores any value and notifies.
        /// </summary>
        private DateTime _hostRecentAccessTime;
        public DateTime HostRecentAccessTime
        {
            get
            {
                return _hostRecentAccessTime;
            }
            set
            {
                _hostRecentAccessTime = value;
                OnPropertyChanged("HostRecentAccessTime");
            }
        }

        // Start Host LastAccess time

        private string _hostLastAccessStartTime = "00000000000000";
        /// <summary>
        /// Stored as a string; the setter applies no format or length check to what it is given.
        /// The end time below follows the same rule.
        /// </summary>
        public string HostLastAccessStartTime
        {
            get
            {
                return _hostLastAccessStartTime;
            }
            set
            {
                _hostLastAccessStartTime = value;
                OnPropertyChanged("HostLastAccessStartTime");
            }
        }

        private string _hostLastAccessEndTime = "00000000000000";
        public string HostLastAccessEndTime
        {
            get
            {
                return _hostLastAccessEndTime;
            }
            set
            {
                _hostLastAccessEndTime = value;
                OnPropertyChanged("HostLastAccessEndTime");
            }
        }

        //End Host LastAccess time

        private string _renameMachine = string.Empty;
        /// <summary>
        /// Editable rename text. Every MachineName assignment overwrites it with the new name, so
        /// edits made here are lost if MachineName is set again.
        /// </summary>
        public string RenameMachine
        {
            get
            {
                return _renameMachine;
            }
            set
            {
                _renameMachine = value;
                OnPropertyChanged("RenameMachine");
            }
        }

        /// <summary>
        /// Written by the MachineName setter: it holds the full name when the display text was
        /// shortened and is empty otherwise. A direct assignment is overwritten by the next
        /// MachineName assignment.
        /// </summary>
        private string _toolTip = "";
        public string ToolTip
        {
            get
            {
                return _toolTip;
            }
            set
            {
                _toolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// The text properties below, UserTopic, HostVersion and ArrowToolTip, store and notify
        /// without any derivation.
        /// </summary>
        private string _userTopic = "";
        public string UserTopic
        {
            get
            {
                return _userTopic;
            }
            set
            {
                _userTopic = value;
                OnPropertyChanged("UserTopic");
            }
        }

        private string _hostVersion = "";
        public string HostVersion
        {
            get
            {
                return _hostVersion;
            }
            set
            {
                _hostVersion = value;
                OnPropertyChanged("HostVersion");
            }
        }

        private string _arrowToolTip = "";
        public string ArrowToolTip
        {
            get
            {
                return _arrowToolTip;
            }
            set
            {
                _arrowToolTip = value;
                OnPropertyChanged("ArrowToolTip");
            }
        }

        /// <summary>
        /// Display form of MachineName, filled by its setter. A direct assignment here is not
        /// checked against MachineName and lasts only until MachineName is next set.
        /// </summary>
        private string _machineName20 = string.Empty;
        public string MachineName20
        {
            get
            {
                return _machineName20;
            }
            set
            {
                _machineName20 = value;
                OnPropertyChanged("MachineName20");
            }
        }

        /// <summary>
        /// Thickness arguments are left, top, right and bottom. The negative top of -25 pulls the
        /// name up by 25 units relative to its layout slot.
        /// </summary>
        private Thickness _machineNameMargin = new Thickness(64, -25, 0, 0);
        public Thickness MachineNameMargin
        {
            get
            {
                return _machineNameMargin;
            }
            set
            {
                _machineNameMargin = value;
                OnPropertyChanged("MachineNameMargin");
            }
        }

        /// <summary>
        /// Auto-property with no notification; a bound view does not refresh when it changes.
        /// </summary>
        public string HostIPAddress { get; set; }

        /// <summary>
        /// Starts with a zero margin on all four sides; set and notified like the other margins.
        /// </summary>
        private Thickness _selfMachineImageMargin = new Thickness(0, 0, 0, 0);
        public Thickness SelfMachineImageMargin
        {
            get
            {
                return _selfMachineImageMargin;
            }
            set
            {
                _selfMachineImageMargin = value;
                OnPropertyChanged("SelfMachineImageMargin");
            }
        }

        /// <summary>
        /// Starts at 1. ShowFTButton and ShowFTButtonCompact compare it, together with
        /// MachineStatus, at the moment they are set. Both should therefore be assigned before
        /// those buttons, because later changes here do not recompute the buttons.
        /// </summary>
        private int _machineOS = 1;
        public int MachineOS
        {
            get
            {
                return _machineOS;
            }
            set
            {
                _machineOS = value;
                OnPropertyChanged("MachineOS");
            }
        }

        /// <summary>
        /// Starts at 0. It is read by the two file-transfer button setters in the same way as
        /// MachineOS.
        /// </summary>
        private int _machineStatus = 0;
        public int MachineStatus
        {
            get
            {
                return _machineStatus;
            }
            set
            {
                _machineStatus = value;
                OnPropertyChanged("MachineStatus");
            }
        }

        private string _machineID = string.Empty;
        public string MachineID
        {
            get
            {
                return _machineID;
            }
            set
            {
                _machineID = value;
                OnPropertyChanged("MachineID");
            }
        }

        private string _machineEthernetID = string.Empty;
        public string MachineEthernetID
        {
            get
            {
                return _machineEthernetID;
            }
            set
            {
                _machineEthernetID = value;
                OnPropertyChanged("MachineEthernetID");
            }
        }

        /// <summary>
        /// The colour properties below hold colour text in "#RRGGBB" form. Setters store any string
        /// without validating it.
        /// </summary>
        private string _hDColour = "#363636";
        public string HDColour
        {
            get
            {
                return _hDColour;
            }
            set
            {
                _hDColour = value;
                OnPropertyChanged("HDColour");
            }
        }

        private string _backGroundColour = "#75aad0";
        public string BackGroundColour
        {
            get
            {
                return _backGroundColour;
            }
            set
            {
                _backGroundColour = value;
                OnPropertyChanged("BackGroundColour");
            }
        }

        private string _displayState = string.Empty;
        public string DisplayState
        {
            get
            {
                return _displayState;
            }
            set
            {
                _displayState = value;
                OnPropertyChanged("DisplayState");
            }
        }

        private string _stateColour = "#35ac19";
        public string StateColour
        {
            get
            {
                return _stateColour;
            }
            set
            {
                _stateColour = value;
                OnPropertyChanged("StateColour");
            }
        }

        /// <summary>
        /// A requested visibility is kept except for sub-users, for whom it is always forced to
        /// Collapsed.
        /// </summary>
        private Visibility _showEndSession = Visibility.Collapsed;
        public Visibility ShowEndSession
        {
            get
            {
                return _showEndSession;
            }
            set
            {
                _showEndSession = value;

                if (App.IsSubUser)
                {
                    _showEndSession = Visibility.Collapsed;
                }

                // Tests the requested value, not the stored one. Asking for Visible therefore
                // hides the arrow icon even when a sub-user's end-session control stays Collapsed.
                // Setting Collapsed here never restores the arrow icon; only ShowArrowIcon can do
                // that.
                if (value == Visibility.Visible)
                {
                    // Writes the field and raises the notification itself rather than calling the
                    // ShowArrowIcon setter; the visible effect is the same.
                    _showArrowIcon = Visibility.Collapsed;
                    OnPropertyChanged("ShowArrowIcon");
                }

                OnPropertyChanged("ShowEndSession");
            }
        }

        /// <summary>
        /// The rename panel's visibility and its error text below are plain stored values; nothing
        /// in this class sets one when the other changes.
        /// </summary>
        private Visibility _renameGrid = Visibility.Collapsed;
        public Visibility RenameGrid
        {
            get
            {
                return _renameGrid;
            }
            set
            {
                _renameGrid = value;
                OnPropertyChanged("RenameGrid");
            }
        }

        private string _renameError = "";
        public string RenameError
        {
            get
            {
                return _renameError;
            }
            set
            {
                _renameError = value;
                OnPropertyChanged("RenameError");
            }
        }

        /// <summary>
        /// The two flags below start false and are set only by callers; no setter in this class
        /// derives them.
        /// </summary>
        private bool _supportsIntegratedSound;
        public bool SupportsIntegratedSound
        {
            get
            {
                return _supportsIntegratedSound;
            }
            set
            {
                _supportsIntegratedSound = value;
                OnPropertyChanged("SupportsIntegratedSound");
            }
        }

        private bool _allowRename;
        public bool AllowRename
        {
            get
            {
                return _allowRename;
            }
            set
            {
                _allowRename = value;
                OnPropertyChanged("AllowRename");
            }
        }

        /// <summary>
        /// The state, self-computer and viewer panel visibilities below start Collapsed and are
        /// independent of one another.
        /// </summary>
        private Visibility _showState = Visibility.Collapsed;
        public Visibility ShowState
        {
            get
            {
                return _showState;
            }
            set
            {
                _showState = value;
                OnPropertyChanged("ShowState");
            }
        }

        private Visibility _selfComputer = Visibility.Collapsed;
        public Visibility SelfComputer
        {
            get
            {
                return _selfComputer;
            }
            set
            {
                _selfComputer = value;
                OnPropertyChanged("SelfComputer");
            }
        }

        private Visibility _viewerComputerPanel1 = Visibility.Collapsed;
        public Visibility ViewerComputerPanel1
        {
            get
            {
                return _viewerComputerPanel1;
            }
            set
            {
                _viewerComputerPanel1 = value;
                OnPropertyChanged("ViewerComputerPanel1");
            }
        }

        private Visibility _viewerComputerPanel2 = Visibility.Collapsed;
        public Visibility ViewerComputerPanel2
        {
            get
            {
                return _viewerComputerPanel2;
            }
            set
            {
                _viewerComputerPanel2 = value;
                OnPropertyChanged("ViewerComputerPanel2");
            }
        }

        private Visibility _viewerComputerPanel3 = Visibility.Collapsed;
        public Visibility ViewerComputerPanel3
        {
            get
            {
                return _viewerComputerPanel3;
            }
            set
            {
                _viewerComputerPanel3 = value;
                OnPropertyChanged("ViewerComputerPanel3");
            }
        }

        /// <summary>
        /// Unlike MachineName, this setter stores the shortened text in the field itself. The
        /// getter then returns the display form, and the full name survives only in
        /// ToolTipViewerMachine1.
        /// </summary>
        private string _viewerMachine1 = string.Empty;
        public string ViewerMachine1
        {
            get
            {
                return _viewerMachine1;
            }
            set
            {
                _viewerMachine1 = value;
                // A null value throws ArgumentNullException from Count after the field has already
                // been set to null, and no notification is raised.
                bool bFlagToChangeHeight = false;
                string str = _viewerMachine1;
                if (_viewerMachine1.Count(c => char.IsUpper(c)) > 25)
                {
                    bFlagToChangeHeight = true;
                }

                string strTemp = string.Empty;
                strTemp = _viewerMachine1;
                // Cut-off here is 25 characters or more, one character earlier than MachineName's.
                // Such names keep their first 20 characters plus "...". For example, a
                // 25-character name becomes 23 characters and its full text goes to the tooltip.
                if (_viewerMachine1.Length >= 25)
                {
                    if (bFlagToChangeHeight)
                    {
                        strTemp = _viewerMachine1.Substring(0, 20) + "...";
                    }
                    else
                    {
                        strTemp = _viewerMachine1.Substring(0, 20) + "...";
                    }
                    ToolTipViewerMachine1 = str;
                }
                else if (bFlagToChangeHeight)
                {
                    strTemp = _viewerMachine1.Substring(0, 20) + "...";
                    ToolTipViewerMachine1 = str;
                }
                else
                {
                    // Names under 25 characters stay whole and clear the tooltip. Assigning the
                    // property its own read-back value therefore keeps the shortened text but
                    // empties the tooltip.
                    ToolTipViewerMachine1 = string.Empty;
                }

                // Overwrites the just-stored input with the display text, so the field never keeps
                // the full name when it was shortened.
                _viewerMachine1 = strTemp;

                // ToolTipViewerMachine1's own setter has already notified, so its name is raised
                // twice per assignment.
                OnPropertyChanged("ToolTipViewerMachine1");
                OnPropertyChanged("ViewerMachine1");
            }
        }

        /// <summary>
        /// Same shortening rules as ViewerMachine1, writing its full text to ToolTipViewerMachine2
        /// instead.
        /// </summary>
        private string _viewerMachine2 = string.Empty;
        public string ViewerMachine2
        {
            get
            {
                return _viewerMachine2;
            }
            set
            {
                _viewerMachine2 = value;
                bool bFlagToChangeHeight = false;
                string str = _viewerMachine2;
                if (_viewerMachine2.Count(c => char.IsUpper(c)) > 25)
                {
                    bFlagToChangeHeight = true;
                }

                string strTemp = string.Empty;
                strTemp = _viewerMachine2;
                if (_viewerMachine2.Length >= 25)
                {
                    if (bFlagToChangeHeight)
                    {
                        strTemp = _viewerMachine2.Substring(0, 20) + "...";
                    }
                    else
                    {
                        strTemp = _viewerMachine2.Substring(0, 20) + "...";
                    }
                    ToolTipViewerMachine2 = str;
                }
                else if (bFlagToChangeHeight)
                {
                    strTemp = _viewerMachine2.Substring(0, 20) + "...";
                    ToolTipViewerMachine2 = str;
                }
                else
                {
                    ToolTipViewerMachine2 = string.Empty;
                }

                _viewerMachine2 = strTemp;

                OnPropertyChanged("ToolTipViewerMachine2");
                OnPropertyChanged("ViewerMachine2");
            }
        }

        /// <summary>
        /// Unlike the first two viewer names, this one is stored as given with no shortening and
        /// does not touch ToolTipViewerMachine3.
        /// </summary>
        private string _viewerMachine3 = string.Empty;
        public string ViewerMachine3
        {
            get
            {
                return _viewerMachine3;
            }
            set
            {
                _viewerMachine3 = value;

                OnPropertyChanged("ViewerMachine3");
            }
        }

        /// <summary>
        /// The three viewer tooltips are written by the setters of ViewerMachine1 and
        /// ViewerMachine2; the third is changed only by direct assignment.
        /// </summary>
        private string _toolTipViewerMachine1 = "";
        public string ToolTipViewerMachine1
        {
            get
            {
                return _toolTipViewerMachine1;
            }
            set
            {
                _toolTipViewerMachine1 = value;
                OnPropertyChanged("ToolTipViewerMachine1");
            }
        }

        private string _toolTipViewerMachine2 = "";
        public string ToolTipViewerMachine2
        {
            get
            {
                return _toolTipViewerMachine2;
            }
            set
            {
                _toolTipViewerMachine2 = value;
                OnPropertyChanged("ToolTipViewerMachine2");
            }
        }

        private string _toolTipViewerMachine3 = "";
        public string ToolTipViewerMachine3
        {
            get
            {
                return _toolTipViewerMachine3;
            }
            set
            {
                _toolTipViewerMachine3 = value;
                OnPropertyChanged("ToolTipViewerMachine3");
            }
        }

        /// <summary>
        /// Online flag. Going offline also hides the connect button; going online leaves the button
        /// as it was.
        /// </summary>
        private bool _isOnline;
        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                _isOnline = value;
                if (value == false)
                {
                    // Goes through the ShowConnectButton setter, which reads the settings file and
                    // collapses the compact variant too, so both connect buttons end up hidden.
                    ShowConnectButton = Visibility.Collapsed;
                }
                OnPropertyChanged("IsOnline");
                // ShowConnectButton was already notified by its own setter. This repeats it, so
                // one assignment can raise that name twice.
                OnPropertyChanged("ShowConnectButton");
            }
        }

        private double _gridHeight = 32;
        public double GridHeight
        {
            get
            {
                return _gridHeight;
            }
            set
            {
                _gridHeight = value;
                OnPropertyChanged("GridHeight");
            }
        }

        /// <summary>
        /// The property name is spelt ConnectMachineNameMargiin, and bindings must use that exact
        /// name. It defaults to left 30, top -30, right 0, bottom 10.
        /// </summary>
        private Thickness _connectMachineNameMargin = new Thickness(30, -30, 0, 10);
        public Thickness ConnectMachineNameMargiin
        {
            get
            {
                return _connectMachineNameMargin;
            }
            set
            {
                _connectMachineNameMargin = value;
                OnPropertyChanged("ConnectMachineNameMargiin");
            }
        }

        /// <summary>
        /// Starts at 240; set and notified without checks.
        /// </summary>
        private double _gridWidth = 240;
        public double GridWidth
        {
            get
            {
                return _gridWidth;
            }
            set
            {
                _gridWidth = value;
                OnPropertyChanged("GridWidth");
            }
        }

        /// <summary>
        /// The key and OS credential strings below are held as plain strings, start empty and are
        /// notified like every other property.
        /// </summary>
        private string _hostKey = string.Empty;
        public string HostKey
        {
            get
            {
                return _hostKey;
            }
            set
            {
                _hostKey = value;
                OnPropertyChanged("HostKey");
            }
        }

        private string _hostOSUser = string.Empty;
        public string HostOSUser
        {
            get
            {
                return _hostOSUser;
            }
            set
            {
                _hostOSUser = value;
                OnPropertyChanged("HostOSUser");
            }
        }

        private string _hostOSPass = string.Empty;
        public string HostOSPass
        {
            get
            {
                return _hostOSPass;
            }
            set
            {
                _hostOSPass = value;
                OnPropertyChanged("HostOSPass");
            }
        }

        /// <summary>
        /// The two host key error texts below are separate: setting one leaves the other and
        /// ShowErrorHostKey unchanged.
        /// </summary>
        private string _errorHostKeyTP = "";
        public string ErrorHostKeyTP
        {
            get
            {
                return _errorHostKeyTP;
            }
            set
            {
                _errorHostKeyTP = value;
                OnPropertyChanged("ErrorHostKeyTP");
            }
        }

        private string _errorHostKey = "";
        public string ErrorHostKey
        {
            get
            {
                return _errorHostKey;
            }
            set
            {
                _errorHostKey = value;
                OnPropertyChanged("ErrorHostKey");
            }
        }

        private Visibility _showErrorHostKey = Visibility.Collapsed;
        public Visibility ShowErrorHostKey
        {
            get
            {
                return _showErrorHostKey;
            }
            set
            {
                _showErrorHostKey = value;
                OnPropertyChanged("ShowErrorHostKey");
            }
        }

        /// <summary>
        /// Path text stored as given; nothing here checks that the path exists.
        /// </summary>
        private string imagePath = string.Empty;
        public string ImagePath
        {
            get
            {
                return imagePath;
            }
            set
            {
                imagePath = value;
                OnPropertyChanged("ImagePath");
            }


        }

        private string _flag5 = string.Empty;
        public string Flag5
        {
            get
            {
                return _flag5;
            }
            set
            {
                _flag5 = value;
                OnPropertyChanged("Flag5");
            }
        }

        /// <summary>
        /// Kept separately from ConnectionStatus and stored unchanged, without the rewriting that
        /// ConnectionStatus applies.
        /// </summary>
        private string _connectionStatusTP = string.Empty;
        public string ConnectionStatusTP
        {
            get
            {
                return _connectionStatusTP;
            }
            set
            {
                _connectionStatusTP = value;
                OnPropertyChanged("ConnectionStatusTP");
            }
        }

        private string _connectionStatus = string.Empty;
        public string ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            set
            {
                _connectionStatus = value;
                // Null or empty input skips all rewriting and is stored as is. Otherwise each test
                // below runs, in order, on the result of the previous one, so a later test sees
                // any replacement text rather than the original input.
                if (!string.IsNullOrEmpty(_connectionStatus))
                {
                    // Matching is case-insensitive through ToLower and looks for the phrase
                    // anywhere in the text. For example, "Connecting to host" becomes the
                    // localized in-progress text.
                    if (_connectionStatus.ToLower().Contains("connecting"))
                    {
                        _connectionStatus = Properties.strings.String_ConnectingInProgress;
                    }
                    // A retry is shown to the user as the same in-progress text as a first
                    // attempt; only the log line records that a retry happened.
                    if (_connectionStatus.ToLower().Contains("retrying connection"))
                    {
                        _connectionStatus = Properties.strings.String_ConnectingInProgress;
                        RPCSuiteLog.WriteLogFile("Connection went Retrying........");
                    }
                    if (_connectionStatus.ToLower().Contains("authenticating"))
                    {
                        _connectionStatus = Properties.strings.String_Authenticating;
                    }
                    // "Unable to connect" messages become an empty status, so nothing is displayed
                    // for that case.
                    if (_connectionStatus.ToLower().Contains("unable to connect"))
                    {
                        _connectionStatus = string.Empty;
                    }
                }
                OnPropertyChanged("ConnectionStatus");
            }
        }

        private string _connectionStatusColor = "#f65a5a";
        public string ConnectionStatusColor
        {
            get
            {
                return _connectionStatusColor;
            }
            set
            {
                _connectionStatusColor = value;
                OnPropertyChanged("ConnectionStatusColor");
            }
        }

        /// <summary>
        /// Has no initializer, so it starts as default(Visibility), which is Visible. Every other
        /// visibility in this class defaults to Collapsed.
        /// </summary>
        private Visibility _showConnectionStatus;
        public Visibility ShowConnectionStatus
        {
            get
            {
                return _showConnectionStatus;
            }
            set
            {
                _showConnectionStatus = value;
                OnPropertyChanged("ShowConnectionStatus");
            }
        }

        private Visibility _showTextBox = Visibility.Collapsed;
        public Visibility ShowTextBox
        {
            get
            {
                return _showTextBox;
            }
            set
            {
                _showTextBox = value;
                OnPropertyChanged("ShowTextBox");
            }
        }

        private Visibility _showSelfKeyButton = Visibility.Collapsed;
        public Visibility ShowSelfKeyButton
        {
            get
            {
                return _showSelfKeyButton;
            }
            set
            {
                _showSelfKeyButton = value;
                OnPropertyChanged("ShowSelfKeyButton");
            }
        }

        /// <summary>
        /// The requested visibility is redirected between this button and its compact variant,
        /// according to the CompactView setting.
        /// </summary>
        private Visibility _showKeyButton = Visibility.Collapsed;
        public Visibility ShowKeyButton
        {
            get
            {
                return _showKeyButton;
            }
            set
            {
                _showKeyButton = value;

                // The settings file is opened and read on every assignment, so each set reflects
                // the setting's current value.
                IniFile ini = new IniFile("RPCSettings.ini");
                string IsEnabled = ini.Read("IsEnabled", "CompactView");
                // Only a request for Visible together with a non-empty setting shows any key
                // button. A request for Collapsed or Hidden, or an empty or missing setting, hides
                // both variants; Hidden itself is never stored.
                if (!string.IsNullOrEmpty(IsEnabled) && _showKeyButton == Visibility.Visible)
                {
                    // "1" selects the compact button and hides the normal one. Any other non-empty
                    // value, for example "0", shows the normal button and hides the compact one.
                    if (IsEnabled == "1")
                    {
                        ShowKeyButtonCompact = Visibility.Visible;
                        _showKeyButton = Visibility.Collapsed;
                    }
                    else
                    {
                        ShowKeyButtonCompact = Visibility.Collapsed;
                        _showKeyButton = Visibility.Visible;
                    }
                }
                else
                {
                    ShowKeyButtonCompact = Visibility.Collapsed;
                    _showKeyButton = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowKeyButton");
                OnPropertyChanged("ShowKeyButtonCompact");
            }
        }

        /// <summary>
        /// Plain setter without the settings check; assigning it directly can show both key buttons
        /// at once.
        /// </summary>
        private Visibility _showKeyButtonCompact = Visibility.Collapsed;
        public Visibility ShowKeyButtonCompact
        {
            get
            {
                return _showKeyButtonCompact;
            }
            set
            {
                _showKeyButtonCompact = value;
                OnPropertyChanged("ShowKeyButtonCompact");
            }
        }

        /// <summary>
        /// Follows the same settings rules as ShowKeyButton. IsOnline going false also calls this
        /// setter with Collapsed.
        /// </summary>
        private Visibility _showConnectButton = Visibility.Collapsed;
        public Visibility ShowConnectButton
        {
            get
            {
                return _showConnectButton;
            }
            set
            {
                _showConnectButton = value;

                IniFile ini = new IniFile("RPCSettings.ini");
                string IsEnabled = ini.Read("IsEnabled", "CompactView");
                // Only a Visible request with a non-empty CompactView value shows a connect
                // button, and "1" chooses the compact one. Every other case hides both.
                if (!string.IsNullOrEmpty(IsEnabled) && _showConnectButton == Visibility.Visible)
                {
                    if (IsEnabled == "1")
                    {
                        ShowConnectButtonCompact = Visibility.Visible;
                        _showConnectButton = Visibility.Collapsed;
                    }
                    else
                    {
                        ShowConnectButtonCompact = Visibility.Collapsed;
                        _showConnectButton = Visibility.Visible;
                    }
                }
                else
                {
                    ShowConnectButtonCompact = Visibility.Collapsed;
                    _showConnectButton = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowConnectButton");
                OnPropertyChanged("ShowConnectButtonCompact");
            }
        }

        /// <summary>
        /// Stores any value without consulting the settings file; the ShowConnectButton setter is
        /// what keeps the pair consistent.
        /// </summary>
        private Visibility _showConnectButtonCompact = Visibility.Collapsed;
        public Visibility ShowConnectButtonCompact
        {
            get
            {
                return _showConnectButtonCompact;
            }
            set
            {
                _showConnectButtonCompact = value;
                OnPropertyChanged("ShowConnectButtonCompact");
            }
        }

        /// <summary>
        /// The two enable flags below start true, so a new entry's connect and close-viewer buttons
        /// are enabled.
        /// </summary>
        private bool _connectButtonEnable = true;
        public bool ConnectButtonEnable
        {
            get
            {
                return _connectButtonEnable;
            }
            set
            {
                _connectButtonEnable = value;
                OnPropertyChanged("ConnectButtonEnable");
            }
        }

        /// <summary>
        /// Starts at 427, but every assignment may replace the given width.
        /// </summary>
        private double _FeedbackGridUserTextBoxWidth = 427;
        public double FeedbackGridUserTextBoxWidth
        {
            get
            {
                return _FeedbackGridUserTextBoxWidth;
            }
            set
            {
                _FeedbackGridUserTextBoxWidth = value;

                IniFile ini = new IniFile("rpcsettings.ini");
                string IsEnabled = ini.Read("isenabled", "compactview");
                // Any non-empty CompactView value, even "0", forces the width to 350 and ignores
                // the assigned value. Only an empty or missing value keeps what the caller set.
                if (!string.IsNullOrEmpty(IsEnabled))
                {
                    _FeedbackGridUserTextBoxWidth = 350;
                }
                OnPropertyChanged("FeedbackGridUserTextBoxWidth");
            }
        }

        private Visibility _showFTButton = Visibility.Collapsed;
        /// <summary>
        /// Applies two filters in turn. First, MachineOS 6 together with MachineStatus 2 always
        /// hides the button. Then the CompactView setting chooses between this button and its
        /// compact variant, as for the key and connect buttons.
        /// </summary>
        public Visibility ShowFTButton
        {
            get
            {
                return _showFTButton;
            }
            set
            {
                _showFTButton = value;

                // Uses the MachineOS and MachineStatus values current at assignment time, so those
                // must be set first for the check to take effect.
                if (MachineOS == 6 && MachineStatus == 2)
                {
                    _showFTButton = Visibility.Collapsed;
                }
                IniFile ini = new IniFile("RPCSettings.ini");
                string IsEnabled = ini.Read("IsEnabled", "CompactView");
                if (!string.IsNullOrEmpty(IsEnabled) && _showFTButton == Visibility.Visible)
                {
                    if (IsEnabled == "1")
                    {
                        // The compact setter runs the same MachineOS and MachineStatus check. For
                        // MachineOS 6 and MachineStatus 2, however, this branch is not reached,
                        // because the field was already collapsed above.
                        ShowFTButtonCompact = Visibility.Visible;
                        _showFTButton = Visibility.Collapsed;
                    }
                    else
                    {
                        ShowFTButtonCompact = Visibility.Collapsed;
                        _showFTButton = Visibility.Visible;
                    }
                }
                else
                {
                    ShowFTButtonCompact = Visibility.Collapsed;
                    _showFTButton = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowFTButton");
                OnPropertyChanged("ShowFTButtonCompact");
            }
        }

        private Visibility _showFTButtonCompact = Visibility.Collapsed;
        /// <summary>
        /// Unlike the other compact setters, this one applies the MachineOS and MachineStatus check
        /// itself, so a direct assignment still hides the button for that combination.
        /// </summary>
        public Visibility ShowFTButtonCompact
        {
            get
            {
                return _showFTButtonCompact;
            }
            set
            {
                _showFTButtonCompact = value;
                if (MachineOS == 6 && MachineStatus == 2)
                {
                    _showFTButtonCompact = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowFTButtonCompact");
            }
        }

        private bool _closeViewerButtonEnable = true;
        public bool CloseViewerButtonEnable
        {
            get
            {
                return _closeViewerButtonEnable;
            }
            set
            {
                _closeViewerButtonEnable = value;
                OnPropertyChanged("CloseViewerButtonEnable");
            }
        }

        /// <summary>
        /// Also changed by ShowEndSession, which hides the arrow by writing this field when the
        /// end-session control is requested Visible.
        /// </summary>
        private Visibility _showArrowIcon = Visibility.Collapsed;
        public Visibility ShowArrowIcon
        {
            get
            {
                return _showArrowIcon;
            }
            set
            {
                _showArrowIcon = value;
                OnPropertyChanged("ShowArrowIcon");
            }
        }

        /// <summary>
        /// Kept as a Visibility rather than a bool; it starts Collapsed and only stores and
        /// notifies, with WOLString alongside as plain text.
        /// </summary>
        private Visibility _wOLEnabled = Visibility.Collapsed;
        public Visibility WOLEnabled
        {
            get
            {
                return _wOLEnabled;
            }
            set
            {
                _wOLEnabled = value;
                OnPropertyChanged("WOLEnabled");
            }
        }

        private string _wOLString = string.Empty;
        public string WOLString
        {
            get
            {
                return _wOLString;
            }
            set
            {
                _wOLString = value;
                OnPropertyChanged("WOLString");
            }
        }

        private string _blockmessage = string.Empty;
        public string BlockMessage
        {
            get
            {
                return _blockmessage;
            }
            set
            {
                _blockmessage = value;
                OnPropertyChanged("BlockMessage");
            }
        }

        /// <summary>
        /// Starts Collapsed; nothing in this class sets it in response to other properties.
        /// </summary>
        private Visibility _showAnimation = Visibility.Collapsed;
        public Visibility ShowAnimation
        {
            get
            {
                return _showAnimation;
            }
            set
            {
                _showAnimation = value;
                OnPropertyChanged("ShowAnimation");
            }
        }

        /// <summary>
        /// The icon properties below hold resource path text, defaulting to the listed paths;
        /// setters store any text without checking it.
        /// </summary>
        private string _arrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
        public string ArrowIcon
        {
            get
            {
                return _arrowIcon;
            }
            set
            {
                _arrowIcon = value;
                OnPropertyChanged("ArrowIcon");
            }
        }

        private string _endSessionIcon = "/Resources/endsession.png";
        public string EndSessionIcon
        {
            get
            {
                return _endSessionIcon;
            }
            set
            {
                _endSessionIcon = value;
                OnPropertyChanged("EndSessionIcon");
            }
        }

        /// <summary>
        /// Backs GridBgColour, a colour string defaulting to "#FFFFFF"; the field name differs from
        /// the property name used in notifications.
        /// </summary>
        private string _gridColour = "#FFFFFF";
        public string GridBgColour
        {
            get
            {
                return _gridColour;
            }
            set
            {
                _gridColour = value;
                OnPropertyChanged("GridBgColour");
            }
        }

        private string _machineIcon = "/Resources/Windows_offline_1.png";
        public string MachineIcon
        {
            get
            {
                return _machineIcon;
            }
            set
            {
                _machineIcon = value;
                OnPropertyChanged("MachineIcon");
            }
        }

        private string _hostProxyAddr = "";
        public string HostProxyAddress
        {
            get
            {
                return _hostProxyAddr;
            }
            set
            {
                _hostProxyAddr = value;
                OnPropertyChanged("HostProxyAddress");
            }
        }

        private string _loadingIcon = "/Resources/loding.png";
        public string LoadingIcon
        {
            get
            {
                return _loadingIcon;
            }
            set
            {
                _loadingIcon = value;
                OnPropertyChanged("LoadingIcon");
            }
        }

        /// <summary>
        /// Independent of IsSelected: setting either flag leaves the other unchanged, and
        /// Ent_DeepCopy resets only IsSelected.
        /// </summary>
        private bool _isItemSelected = false;
        public bool IsItemSelected
        {
            get
            {
                return _isItemSelected;
            }
            set
            {
                _isItemSelected = value;
                OnPropertyChanged("IsItemSelected");
            }
        }
        /// <summary>
        /// Auto-properties with no notification, so bound views do not refresh when they change.
        /// Ent_DeepCopy sets CurrentGroupName on each copy it returns.
        /// </summary>
        public string group_info { get; set; }
        public bool SomeItemSelected { get; set; }
        public string CurrentGroupName { get; set; }
    }
}
