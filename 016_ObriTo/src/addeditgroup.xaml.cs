/*
 * A WPF window that creates a computer group, renames or deletes it, and arranges which computers
 * it holds, working against a shared RemotePCSuit instance that owns the cached group lists. The
 * constructor chooses create or edit mode from whether a group name is passed. AddGroup,
 * Renamegroup and Deletegroup build url-encoded form bodies from settings-file values and pass
 * them to the matching *PostRequest methods. Those methods send a POST, parse the JSON reply and,
 * on an OK status with code 200, update rpcSuite.lstGroupNameID and rpcSuite.GroupNamesList and
 * signal a system-wide named event. Selection handlers for the list views, the tree and the combo
 * box fill shared host lists, which LeftMove_Click and RightMove_Click turn into machine ID lists
 * for MoveComputerToGroup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Web;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for AddEditGroup.xaml
    /// </summary>
    public partial class AddEditGroup : Window, INotifyPropertyChanged
    {
        #region Declarations
        /// <summary>
        /// Result of the most recent connectivity check. It is static, so every AddEditGroup
        /// instance shares it, and it stays true until the first timer tick writes it.
        /// </summary>
        public static bool bInternet = true;
        /// <summary>
        /// Settings file that every request body here draws from: the user name, the access token
        /// and the per-user proxy topic. AddPostRequest also writes a flag back into it.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");

        /// <summary>
        /// Windows WinINet query for whether the machine reports a connection. The flags it returns
        /// through the out parameter are not examined by the caller.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);
        /// <summary>
        /// Main window object supplied by the parameterised constructor. Its group caches are read
        /// and changed here, and Exit_Click dereferences it, so it must be set before the window
        /// closes.
        /// </summary>
        RemotePCSuit rpcSuite;
        Dictionary<string, ObservableCollection<GroupListDataModel>> groupDr = new Dictionary<string, ObservableCollection<GroupListDataModel>>();
        /// <summary>
        /// Hosts picked in the edited group's own list or in the tree. The selection handlers and
        /// SelectedNodes_CollectionChanged fill it, and LeftMove_Click reads and then clears it.
        /// </summary>
        List<GroupListDataModel> hostListForMovingToEditGroup = new List<GroupListDataModel>();
        /// <summary>
        /// Hosts currently selected in SelectedHostListView, rebuilt on every selection change
        /// there. RightMove_Click reads it, and the combo box handler uses its count to decide
        /// whether to enable the right arrow.
        /// </summary>
        List<GroupListDataModel> hostListForMovingToSelectedGroup = new List<GroupListDataModel>();
        /// <summary>
        /// Scratch list with two uses. SelectedHostListView_SelectionChanged snapshots the previous
        /// selection into it, and LeftMove_Click refills it with the right-hand hosts whose machine
        /// IDs were not already collected.
        /// </summary>
        List<GroupListDataModel> hostListForMovingToSelectedGroupCopy = new List<GroupListDataModel>();
        /// <summary>
        /// Current selection in RightSideSelectedHostListView. The combo box handler empties it
        /// whenever the shown group changes, because the items then belong to a different list.
        /// </summary>
        List<GroupListDataModel> RightSideSelectedListViewItems = new List<GroupListDataModel>();
        List<GroupListDataModel> RighthandMovedList = new List<GroupListDataModel>();
        /// <summary>
        /// Name of the group being edited. It comes from the constructor argument and is replaced
        /// by AddPostRequest and RenamePostRequest. LeftMove_Click uses it, trimmed, as the target
        /// group.
        /// </summary>
        string editGroupName = string.Empty;

        bool _hideRequest = false;
        private UIElement _parent;
        ObservableCollection<GroupListDataModel> WithoutSelectedgroup;
        ObservableCollection<GroupListDataModel> ModifiedList;
        private string _selectedGroupname = string.Empty;
        /// <summary>
        /// Records "L" or "R" for the last move arrow clicked.
        /// </summary>
        private string MoveDirection = string.Empty;
        /// <summary>
        /// Oldgroupname is captured from the name box when rename mode starts. Newgroupname follows
        /// the box while its length is 1 to 20. SaveButton_Click compares the two.
        /// </summary>
        string Oldgroupname = string.Empty;
        string Newgroupname = string.Empty;
        /// <summary>
        /// Target group for RightMove_Click. It persists between clicks, so a click with no combo
        /// box or tree choice reuses the previous target. Exit_Click resets it.
        /// </summary>
        string groupName = string.Empty;


        /// <summary>
        /// Drives the periodic connectivity check in IsConnectedtoInternet.
        /// </summary>
        DispatcherTimer Timer;
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so that bindings to SelectedGroupname and SelectedNodes refresh.
        /// It does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Name of the last group node selected in the tree, recorded by
        /// SelectedNodes_CollectionChanged. RightMove_Click falls back to it when the combo box
        /// does not name a real group.
        /// </summary>
        public string LastSelectedGroupName { get; set; }

        /// <summary>
        /// Name of the group chosen in GroupNameComboBox. The setter notifies only when the value
        /// actually changes, so assigning the same name again does not refresh bindings.
        /// </summary>
        public string SelectedGroupname
        {
            get
            {
                return _selectedGroupname;
            }
            set
            {
                if (value != _selectedGroupname)
                {
                    _selectedGroupname = value;
                    NotifyPropertyChanged("SelectedGroupname");
                }
            }
        }

        /// <summary>
        /// Timer tick handler. ResultDes is hidden first and only re-shown in red when the
        /// connection query fails, so every tick also clears any other message on that label,
        /// whether success or error.
        /// </summary>
        private void IsConnectedtoInternet(object sender, EventArgs e)
        {
            ResultDes.Visibility = Visibility.Hidden;
            int description;
            // The Windows call returns false when no connection is reported. The result lands in
            // the static flag shared by all instances.
            bInternet = InternetGetConnectedState(out description, 0);
            if (bInternet == false)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = "No Internet connection";
                ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                ResultDes.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Parameterless constructor. It starts a DispatcherTimer that runs the connectivity check
        /// every five seconds; the parameterised constructor does not set up this timer. Exceptions
        /// are logged and not rethrown.
        /// </summary>
        public AddEditGroup()
        {
            try
            {
                InitializeComponent();
                // 5 seconds between ticks; each tick calls IsConnectedtoInternet on the UI thread,
                // so touching ResultDes there needs no dispatching.
                Timer = new System.Windows.Threading.DispatcherTimer();
                Timer.Interval = TimeSpan.FromSeconds(5);
                Timer.Tick += new EventHandler(IsConnectedtoInternet);
                Timer.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AddEditGroup [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Main constructor. It wires SelectedNodes before anything else so that tree selections
        /// feed the host lists, then configures edit mode when Editgroupname is non-empty and
        /// create mode otherwise. Any exception after InitializeComponent is logged, and the window
        /// stays in whatever state it had reached.
        /// </summary>
        public AddEditGroup(Window parent, RemotePCSuit rpc, GroupListDataModel Selectedgroup, string Editgroupname)
        {
            InitializeComponent();

            // The collection is created and its CollectionChanged hooked here. Replacing
            // SelectedNodes later through the setter would not move this subscription to the new
            // collection.
            SelectedNodes = new ObservableCollection<TreeItemViewModel>();

            SelectedNodes.CollectionChanged += SelectedNodes_CollectionChanged;

            try
            {
                rpcSuite = rpc;
                var o = rpcSuite.OriginalObsColGrpHostListData.Any(x => x.Children.Count > 1000);
                // Blue text colour used for normal status messages. The error paths switch the
                // label to red.
                ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 113, 188));
                ResultDes.Visibility = Visibility.Hidden;
                ResultDes.Text = string.Empty;

                editGroupName = Editgroupname;
                this.Visibility = Visibility.Visible;

                // Each move arrow is a pair of images, an active one and a disabled one, whose
                // visibilities are toggled together throughout. Both arrows start in their
                // disabled form.
                LeftMove.Visibility = Visibility.Hidden;
                LeftDisabledMove.Visibility = Visibility.Visible;
                RightMove.Visibility = Visibility.Hidden;
                RightDisabledMove.Visibility = Visibility.Visible;
                GroupListDataModel nullist = new GroupListDataModel();
                nullist.group_name = "All groups";

                if (!string.IsNullOrEmpty(Editgroupname))
                {
                    // New UI
                    AddGroupGrid.Opacity = 1;
                    // Edit mode: the name box is locked and Save stays hidden until the edit icon
                    // starts rename mode through EditGroup_MouseDown.
                    OperationType.Text = "Edit Group";
                    EditAddInformation.Text = "Add or remove computers from the group:";
                    EditGroupNameBox.Text = Editgroupname;
                    EditGroupNameBox.IsEnabled = false;
                    SaveButton.Visibility = Visibility.Hidden;
                    EditGroupNameBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(214, 222, 228));
                    EditGroupNameBox.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(203, 220, 232));

                    EditGroupImage.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(203, 220, 232));
                    RightDisabledMove.Visibility = Visibility.Visible;
                    RightMove.Visibility = Visibility.Hidden;
                    LeftDisabledMove.Visibility = Visibility.Visible;
                    LeftMove.Visibility = Visibility.Hidden;

                    // The group literally named "Default" gets no rename or delete icons; any
                    // other group shows both and makes the edit icon the default button.
                    if (Editgroupname != "Default")
                    {
                        EditGroupImage.IsDefault = true;
                        EditGroupImage.IsEnabled = true;
                        DeleteGroupImage.IsEnabled = true;
                        EditGroupImage.Visibility = Visibility.Visible;
                        DeleteGroupImage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        EditGroupImage.IsDefault = false;
                        EditGroupImage.IsEnabled = false;
                        DeleteGroupImage.IsEnabled = false;
                        EditGroupImage.Visibility = Visibility.Hidden;
                        DeleteGroupImage.Visibility = Visibility.Hidden;
                    }

                    // The left list shows the group's current members ordered by status, with
                    // names ascending within each status, through OrderByStatusHostListData.
                    SelectedHostListView.ItemsSource = OrderByStatusHostListData(Selectedgroup.Children.ToList());
                    ModifiedList = new ObservableCollection<GroupListDataModel>(Selectedgroup.Children); // Modified List will be used for Moving to Right Hand

                    // New UI
                    AddButton.Visibility = Visibility.Hidden;
                    // DisableEnableGrid(false) enables the list areas so members can be moved at
                    // once. Setting SelectedIndex to 0 raises GroupNameComboBox_SelectionChanged,
                    // which sets up the right-hand pane.
                    DisableEnableGrid(false);
                    GroupNameComboBox.SelectedIndex = 0;
                }
                else
                {
                    // New UI
                    EditAddInformation.Text = "Select and add computers to the group:";
                    // Create mode: only Add is offered. AddGroupGrid is dimmed and the lists are
                    // disabled through DisableEnableGrid(true) until AddPostRequest succeeds and
                    // switches the window into edit mode.
                    OperationType.Text = "Create Group";
                    AddButton.Visibility = Visibility.Visible;
                    AddButton.IsDefault = true;
                    EditGroupImage.Visibility = Visibility.Hidden;
                    DeleteGroupImage.Visibility = Visibility.Hidden;
                    SaveButton.Visibility = Visibility.Hidden;
                    // Save becomes the default button, but it stays hidden in this mode, so Enter
                    // reaches AddButton, which is also marked default.
                    SaveButton.IsDefault = true;
                    EditGroupImage.IsEnabled = false;
                    EditGroupNameBox.Text = "";
                    EditGroupNameBox.IsReadOnly = false;
                    AddButton.IsEnabled = true;
                    AddGroupGrid.Opacity = 0.5;

                    List<GroupListDataModel> WithoutSelectedgroup = new List<GroupListDataModel>();
                    foreach (var grp in WithoutSelectedgroup)
                    {
                        {
                            grp.Children = new ObservableCollection<GroupListDataModel>((from p in grp.Children
                                                                                         orderby p.MachineName
                                                                                         select p).ToList()
                                                                                              );
                            grp.Children = new ObservableCollection<GroupListDataModel>((from p in grp.Children
                                                                                         orderby p.MachineStatus ascending
                                                                                         select p).ToList()
                                                                                              );
                            grp.Children = new ObservableCollection<GroupListDataModel>((from p in grp.Children
                                                                                         select p).Reverse().ToList()
                                                                                          );
                        }
                    }

                    var dDefaultDetails = (from child in WithoutSelectedgroup
                                           where child.group_name == "Default"
                                           select child).ToList() as List<GroupListDataModel>;

                    if (dDefaultDetails != null)
                    {
                        if (dDefaultDetails.Count > 0)
                        {
                            if (WithoutSelectedgroup.Contains(dDefaultDetails[0]))
                            {
                                WithoutSelectedgroup.Remove(dDefaultDetails[0]);
                            }
                            WithoutSelectedgroup.Insert(0, dDefaultDetails[0]);
                        }
                        else
                        {
                            GroupListDataModel defGL = new GroupListDataModel();
                            defGL.group_name = "Default";
                            defGL.EditButtonVisibility = Visibility.Collapsed;
                            WithoutSelectedgroup.Insert(0, defGL);
                        }
                    }

                    // The name box gets a white background and both logical and keyboard focus, so
                    // the user can type the new group's name right away.
                    EditGroupNameBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                    DisableEnableGrid(true);
                    EditGroupNameBox.IsEnabled = true;
                    EditGroupNameBox.Focus();
                    Keyboard.Focus(EditGroupNameBox);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AddEditgroup [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sorts each group's children in place and returns the same collection. For example, hosts
        /// C(status 0), A(status 2) and B(status 1) become B, A, C. A null argument makes the
        /// foreach throw; the empty catch swallows that, so null is returned.
        /// </summary>
        private ObservableCollection<GroupListDataModel> SorteByStatus(ObservableCollection<GroupListDataModel> _withoutSelectedgroup)
        {
            try
            {
                foreach (var parent in _withoutSelectedgroup != null ? _withoutSelectedgroup.ToList() : null)
                {
                    if (parent != null && (parent?.Children.Count > 0))
                    {
                        // The name sort runs first because LINQ ordering is stable. The status
                        // sort that follows keeps the alphabetical order among hosts that share a
                        // status: 1 first, then 2, then 0, then any other value.
                        parent.Children = new ObservableCollection<GroupListDataModel>(parent?.Children?.OrderBy(x => x.MachineName).ToList());
                        parent.Children = new ObservableCollection<GroupListDataModel>(parent?.Children?.OrderByDescending(x => x.MachineStatus == 1)?.ThenByDescending(x => x.MachineStatus == 2)?.ThenByDescending(x => x.MachineStatus == 0).ToList());
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return _withoutSelectedgroup;
        }

        /// <summary>
        /// Hides the window without closing it and records that a hide was requested.
        /// </summary>
        private void HideEditGroup()
        {
            _hideRequest = true;
            this.Visibility = Visibility.Hidden;
        }

        void ClearSelectedItems()
        {

        }

        /// <summary>
        /// Resets every selection list, points the main window's group combo box back at the full
        /// name list, and refreshes the main window before closing. DeletePostRequest and
        /// Window_Closed call it with null arguments, so it must not touch sender or e.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {

            groupName = string.Empty;
            SelectedHostListView.ItemsSource = null;
            hostListForMovingToSelectedGroup.Clear();
            hostListForMovingToEditGroup.Clear();
            RightSideSelectedListViewItems.Clear();
            rpcSuite.GroupCombobox.ItemsSource = rpcSuite.GroupNamesList;
            if (ModifiedList != null)
            {
                ModifiedList.Clear();
            }
            // The main window redraws using its current static search text, so any filter the user
            // typed there is kept.
            rpcSuite.UpdateFinalUI(RemotePCSuit.Searchtext);
            this.Close();
        }

        private void EditGroupIconButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void GroupNameComboBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Static helper that needs no window. It reads the stored user name, builds an encrypted
        /// request body through ServerCommunicator, and issues a GET for the group list through
        /// RemotePCSuit.HTTPHelper, which writes the reply into grp by reference. Any exception
        /// leaves the empty list, so callers receive an empty list rather than an error.
        /// </summary>
        public static List<GroupNameID> FetchGroupsWithHostList()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            var UserName = ini.Read("Username", "RegSettings");
            ServerCommunicator m_both = new ServerCommunicator();
            List<GroupNameID> HttpResonsemain_grp = new List<GroupNameID>();
            var grp = string.Empty;
            try
            {
                string Grpdata = m_both.GetAESGCMEncryption(string.Empty, UserName, string.Empty, string.Empty, "GroupDetails", string.Empty, 0, string.Empty, string.Empty); ;
                RemotePCSuit.HTTPHelper("https://web1.service.example/rpcnew/api/v1/computer/groups", "GET", Grpdata, ref grp);
                // Any reply text other than "NO INTERNET" is parsed as AuthResult JSON and
                // converted by generateGroupMessage. A parse failure is caught below, and the
                // empty list is returned.
                if (grp != "NO INTERNET")
                {
                    JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                    HttpResonsemain_grp = jsonSerializer.Deserialize<AuthResult>(grp).generateGroupMessage();
                }
            }
            catch (Exception e)
            {

            }
            return HttpResonsemain_grp;
        }

        private void GroupNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first so that a failed lookup below leaves no stale group name for
            // RightMove_Click.
            SelectedGroupname = string.Empty;
            try
            {
                if (((sender as ComboBox)?.SelectedValue as GroupListDataModel) != null)
                {
                    SelectedGroupname = ((sender as ComboBox)?.SelectedValue as GroupListDataModel)?.group_name;
                }
                else
                {
                    // Changing SelectedIndex raises this handler again. If item 0 is also not a
                    // GroupListDataModel, the index is already 0, so no further event fires.
                    GroupNameComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
            }

            // The handler runs in three separately guarded stages: read the chosen name, drop the
            // old selections, then switch the visible pane. A failure in one stage does not stop
            // the next.
            try
            {
                // Selections on the right side and in the tree belong to the previously shown
                // group, so they are dropped and the left arrow is disabled.
                RightSideSelectedListViewItems?.Clear();
                LeftMove.Visibility = Visibility.Hidden;
                LeftDisabledMove.Visibility = Visibility.Visible;
                SelectedNodes?.Clear();
            }
            catch (Exception)
            {

            }

            try
            {
                if (!string.IsNullOrEmpty(SelectedGroupname))
                {

                    // The "All groups" entry shows the tree of every group in GroupGrid. Any other
                    // group shows its members as a flat list in RightSideSelectedHostListView.
                    if ((GroupNameComboBox.SelectedValue as GroupListDataModel)?.group_name == "All groups")
                    {
                        GroupGrid.Visibility = Visibility.Visible;
                        RightSideSelectedListGrid.Visibility = Visibility.Hidden;
                        RightMove.Visibility = Visibility.Hidden;
                        RightDisabledMove.Visibility = Visibility.Visible;
                        RightSideSelectedListViewItems.Clear();
                    }
                    else
                    {
                        GroupGrid.Visibility = Visibility.Hidden;
                        RightSideSelectedListGrid.Visibility = Visibility.Visible;
                        // Members are sorted by name, passed through Distinct and then reordered
                        // by status. If the group's Children is null, OrderBy throws and the catch
                        // below falls back to the tree view.
                        RightSideSelectedHostListView.ItemsSource = OrderByStatusHostListData((((GroupNameComboBox.SelectedValue as GroupListDataModel)?.Children).OrderBy(x => x.MachineName).ToList()).Distinct().ToList());
                        // The right arrow is enabled only when hosts are already selected in the
                        // left list; otherwise it keeps its current state.
                        if (hostListForMovingToSelectedGroup.Count > 0)
                        {
                            RightMove.Visibility = Visibility.Visible;
                            RightDisabledMove.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    // With no name to show, the tree view is restored and item 0 selected. That
                    // selection re-enters this handler.
                    GroupGrid.Visibility = Visibility.Visible;
                    RightSideSelectedListGrid.Visibility = Visibility.Hidden;
                    RightSideHeader.Text = "Available Computers";
                    GroupNameComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Same fallback as the empty-name case, with the exception logged. Setting
                // SelectedIndex here can also re-enter the handler.
                GroupGrid.Visibility = Visibility.Visible;
                RightSideSelectedListGrid.Visibility = Visibility.Hidden;
                RightSideHeader.Text = "Available Computers";
                GroupNameComboBox.SelectedIndex = 0;
                RPCSuiteLog.WriteLogFile("Exception @ GroupNameComboBox_SelectionChanged [" + ex.ToString() + "]");
            }
        }

        private void GroupDeleteBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover handlers swap each icon to its hover image and back. The relative URIs
            // resolve against the application's own resources.
            DeleteGroupImage.Source = new BitmapImage(new Uri("/Resources/delete-icon@1x-hover.png", UriKind.Relative));
        }

        private void GroupDeleteBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            DeleteGroupImage.Source = new BitmapImage(new Uri("/Resources/delete-icon@1x.png", UriKind.Relative));
        }

        private void EditGroupBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // The sender's type is checked so the handler can be attached to any element; senders
            // that are not Images are ignored.
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source =
                    new BitmapImage(new Uri("/Resources/editgroup-icon-hover.png", UriKind.Relative));
        }

        private void EditGroupBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source =
                    new BitmapImage(new Uri("/Resources/editgroup-icon.png", UriKind.Relative));
        }

        private void HostListView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RightMove_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
            {
                (sender as System.Windows.Controls.Image).Source =
                    new BitmapImage(new Uri("/Resources/right-icon-hover.png", UriKind.Relative));
            }
        }

        private void RightMove_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source =
                    new BitmapImage(new Uri("/Resources/right-icon.png", UriKind.Relative));
        }

        private void LeftMove_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
            {
                (sender as System.Windows.Controls.Image).Source =
                    new BitmapImage(new Uri("/Resources/left-icon-hover.png", UriKind.Relative));
            }
        }

        private void LeftMove_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.Image)
                (sender as System.Windows.Controls.Image).Source =
                    new BitmapImage(new Uri("/Resources/left-icon.png", UriKind.Relative));
        }

        /// <summary>
        /// Moves machines into the edited group, whose name is editGroupName with its ends trimmed.
        /// Machine IDs are gathered from two sources: hosts picked in the tree or left list, and
        /// hosts selected in the right-hand list. IDs are deduplicated across both sources, each
        /// host's selection flag is reset, and the result goes to MoveComputerToGroup.
        /// </summary>
        private void LeftMove_Click(object sender, MouseButtonEventArgs e)
        {
            MoveDirection = "L";

            ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 113, 188));
            String rightSideGrpName = editGroupName;
            if (!string.IsNullOrEmpty(rightSideGrpName))
            {
                // Trimming both ends means " Sales " and "Sales" name the same target group.
                rightSideGrpName = rightSideGrpName.TrimStart();
                rightSideGrpName = rightSideGrpName.TrimEnd();
            }
            List<string> machineIDs = new List<string>();
            List<GroupListDataModel> movedBackList = new List<GroupListDataModel>();
            if (hostListForMovingToEditGroup.Count > 0)
            {

                foreach (var host in hostListForMovingToEditGroup)
                {
                    // Deduplication across both sources: if machine m1 is picked in the tree and
                    // also selected on the right, m1 enters machineIDs once and the right-hand
                    // pass skips it.
                    if (!machineIDs.Contains(host.MachineID))
                    {
                        machineIDs.Add(host.MachineID);
                    }

                    // Each collected host's IsItemSelected flag is cleared so it no longer counts
                    // as selected after the move.
                    if (host.IsItemSelected)
                    {
                        host.IsItemSelected = false;
                    }
                }
                // When both sources are non-empty, the right-hand list replaces this assignment
                // below.
                movedBackList = hostListForMovingToEditGroup;
            }

            if (RightSideSelectedListViewItems.Count > 0)
            {
                // The copy list is reused as scratch here, which discards the snapshot saved by
                // SelectedHostListView_SelectionChanged.
                hostListForMovingToSelectedGroupCopy.Clear();
                foreach (var host in RightSideSelectedListViewItems)
                {
                    if (!machineIDs.Contains(host.MachineID))
                    {
                        machineIDs.Add(host.MachineID);
                        // Only hosts whose ID was new are copied, so the copy list holds exactly
                        // the right-hand hosts that contributed an ID.
                        hostListForMovingToSelectedGroupCopy.Add(host);
                    }

                    if (host.IsItemSelected)
                    {
                        host.IsItemSelected = false;
                    }
                }
                movedBackList = hostListForMovingToSelectedGroupCopy;
            }

            // MoveComputerToGroup clears the list it receives, so the Clear that follows only
            // guarantees it ends up empty.
            MoveComputerToGroup(rightSideGrpName, machineIDs);
            machineIDs.Clear();

            hostListForMovingToEditGroup.Clear();
            // hostListForMovingToEditGroup was just emptied, so this condition is always true and
            // the left arrow always ends disabled.
            if (hostListForMovingToEditGroup.Count == 0 || RightSideSelectedListViewItems.Count == 0)
            {
                LeftMove.Visibility = Visibility.Hidden;
                LeftDisabledMove.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Toggles the host behind the event's original source in hostListForMovingToEditGroup, so
        /// selecting the same host a second time removes it. The left arrow is active exactly when
        /// the list is non-empty.
        /// </summary>
        private void HostListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GroupListDataModel host = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as GroupListDataModel;

            if (hostListForMovingToEditGroup.Contains(host))
            {
                hostListForMovingToEditGroup.Remove(host);
            }

            else
            {
                hostListForMovingToEditGroup.Add(host);
            }

            if (hostListForMovingToEditGroup.Count > 0)
            {
                LeftMove.Visibility = Visibility.Visible;
                LeftDisabledMove.Visibility = Visibility.Hidden;
            }
            else
            {
                LeftMove.Visibility = Visibility.Hidden;
                LeftDisabledMove.Visibility = Visibility.Visible;
            }
        }

        private void PreviewMouseLeftButtonUp_Event(object sender, MouseButtonEventArgs args)
        {
        }

        /// <summary>
        /// Snapshots the previous selection into the copy list, then rebuilds
        /// hostListForMovingToSelectedGroup from the ListView's current SelectedItems with
        /// duplicates skipped. The right arrow is enabled when at least one item is selected and
        /// disabled when none is.
        /// </summary>
        private void SelectedHostListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedHostListView.SelectedItems.Count == 0)
            {
                RightMove.Visibility = Visibility.Hidden;
                RightDisabledMove.Visibility = Visibility.Visible;
            }
            hostListForMovingToSelectedGroupCopy.Clear();
            foreach (var copymoveRighthost in hostListForMovingToSelectedGroup)
            {
                hostListForMovingToSelectedGroupCopy.Add(copymoveRighthost);
            }
            hostListForMovingToSelectedGroup.Clear();
            foreach (var item in SelectedHostListView.SelectedItems)
            {
                if (!hostListForMovingToSelectedGroup.Contains(item as GroupListDataModel))
                {
                    hostListForMovingToSelectedGroup.Add(item as GroupListDataModel);
                }
                RightMove.Visibility = Visibility.Visible;
                RightDisabledMove.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Builds the delete form body from token, proxy_topic and group_name, each url-encoded.
        /// For example, the group "My Team" is sent as group_name=My+Team, because UrlEncode turns
        /// spaces into plus signs.
        /// </summary>
        void Deletegroup(string Groupname)
        {
            string url = "https://www.service.example/rpcnew/api/v1/computer/deleteGroup";
            // The proxy topic is stored under the current user's name in the AT section, so the
            // user name has to be read first.
            string U_name = ini.Read("Username", "DesktopIconClick");
            string proxy_topic = ini.Read(U_name, "AT");
            string AT = ini.Read("ViewerAT", "AT");
            var errorStatus = string.Empty;
            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(AT) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" + HttpUtility.UrlEncode("group_name")
                + "=" + HttpUtility.UrlEncode(Groupname);

            DeletePostRequest(url, postData, Groupname);
        }

        /// <summary>
        /// Sends the delete POST and applies its result. On OK with code 200 the group is removed
        /// from both rpcSuite caches and the refresh event is signalled. Any reply that carries a
        /// status key then runs Exit_Click and closes the window. HTTP error codes arrive as a
        /// WebException, whose body is parsed and shown in red in ResultDes.
        /// </summary>
        void DeletePostRequest(string url, string postData, string Groupname)
        {
            // 12000 milliseconds, so the request gives up after 12 seconds.
            int timeout = 12000;
            string result = string.Empty;
            ServerCommunicator m_svr = new ServerCommunicator();
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

            webRequest.Timeout = timeout;
            webRequest.Method = "POST";

            // The request's default proxy object is kept, and only its credentials are set. When
            // ServerCommunicator finds a local proxy, PopulateLocalProxy receives the request by
            // reference and applies that proxy instead.
            IWebProxy prx = webRequest.Proxy;
            string proxyname = string.Empty;
            string proxypass = string.Empty;
            Utilities.GetProxyCredentials(ref proxyname, ref proxypass);
            RPCSuiteLog.WriteLogFile("Proxy : Addgroup  : UserName = " + proxyname);
            prx.Credentials = new NetworkCredential(proxyname, proxypass);
            webRequest.Proxy = prx;

            if (m_svr.CheckIfThereIsLocalProxy(ref m_svr.m_proxyName, ref m_svr.m_proxyPort, ref m_svr.m_proxyUsername, ref m_svr.m_proxyPwd))
            {
                m_svr.PopulateLocalProxy(ref webRequest, m_svr.m_proxyName, m_svr.m_proxyPort);
            }

            // UrlEncode output contains only ASCII characters, so ASCII encoding keeps every byte
            // and ContentLength matches the body exactly.
            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.ContentLength = byteArray.Length;
            // The request stream is opened before the try here. A connection failure at this point
            // is therefore not handled by the WebException catch; it propagates to
            // GroupDeleteBorder_MouseLeftButtonDown, which logs it and closes the window.
            Stream datastream = webRequest.GetRequestStream();
            datastream.Write(byteArray, 0, byteArray.Length);
            datastream.Close();
            try
            {
                // GetResponse throws WebException for non-success HTTP codes, which is why error
                // bodies are read in the catch below and not here.
                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = httpWebResponse.GetResponseStream();
                // Encoding.Default is the system's ANSI code page on the .NET Framework.
                StreamReader reader = new StreamReader(stream, Encoding.Default);
                result = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                httpWebResponse.Close();

                if (!string.IsNullOrEmpty(result))
                {
                    try
                    {
                        var errorMessage = string.Empty;
                        var description = string.Empty;
                        JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                        jsonSerializer.MaxJsonLength = Int32.MaxValue;
                        // DeserializeObject turns a JSON object into a Dictionary<string, object>.
                        // The cast below throws for any other JSON value, and the inner catch logs
                        // that.
                        ICollection ic = jsonSerializer.DeserializeObject(result) as ICollection;

                        object objName = new object();
                        // Only replies with a status key go further. The typed MainObject is then
                        // deserialised from the same text.
                        if (((Dictionary<string, object>)ic).TryGetValue("status", out objName))
                        {
                            var MainObj = jsonSerializer.Deserialize<MainObject>(result);
                            if (MainObj.status == "OK" && MainObj.code == 200)
                            {
                                GroupNameID ginfo = new GroupNameID();
                                ginfo.team_id = MainObj.message.group_info.team_id;
                                ginfo.team_name = MainObj.message.group_info.team_name;
                                ginfo.team_user = MainObj.message.group_info.team_user;
                                ginfo.team_computer = MainObj.message.group_info.team_computer;

                                // Only the first cached entry whose team_name exactly matches is
                                // removed; any later duplicates remain.
                                var grp = (from p in rpcSuite.lstGroupNameID
                                           where p.team_name == Groupname
                                           select p).ToList();

                                if (grp != null && grp.Count > 0 && rpcSuite.lstGroupNameID.Contains(grp[0]))
                                {
                                    rpcSuite.lstGroupNameID.Remove(grp[0]);
                                }
                                rpcSuite.GroupNamesList.Remove(Groupname);
                                RPCSuiteLog.WriteLogFile("Group deleted Successfully");
                                // Opens or creates a system-wide, manual-reset event under this
                                // name and sets it. It stays signalled until some waiter resets
                                // it, so every process waiting on the name sees the refresh
                                // request.
                                EventWaitHandle Rpc_Refresh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRefresh");
                                Rpc_Refresh.Set();
                            }
                            // Runs for any reply with a status key, not only OK/200. A 2xx reply
                            // with another status therefore closes the window without updating the
                            // caches.
                            Exit_Click(null, null);
                            Close();
                        }
                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while deleting group [" + e.ToString() + "]");
                    }
                }
            }
            catch (WebException webEx)
            {
                // If there is no response at all, as with a timeout or a name-resolution failure,
                // webEx.Response is null. The exception that follows lands in the outer catch,
                // which shows a generic retry message.
                try
                {
                    using (var errorResponse = webEx.Response.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(errorResponse))
                        {
                            var errorStatus = string.Empty;
                            var description = string.Empty;
                            try
                            {
                                string errorResult = streamReader.ReadToEnd();
                                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                                ICollection ic = jsonSerializer.DeserializeObject(errorResult) as ICollection;

                                object objName = new object();
                                if (((Dictionary<string, object>)ic).TryGetValue("status", out objName))
                                {
                                    errorStatus = objName.ToString();
                                    // Error bodies are read with the
                                    // Login2FAuthentication.RootObject shape. The description is
                                    // null when the errors array is empty.
                                    description = jsonSerializer.Deserialize<ObriTo.Login2FAuthentication.RootObject>(errorResult).errors.FirstOrDefault()?.description;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Deletegroup : Exception at WebException(Suite) " + ex);
                            }
                            // FORBIDDEN, BAD_REQUEST and UNAUTHORIZED each log the server's
                            // description and show it in red. The default branch also re-shows
                            // AddButton. A body that failed to parse leaves errorStatus empty,
                            // which takes the default branch with an empty description.
                            switch (errorStatus)
                            {
                                case ("FORBIDDEN"):
                                    RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    break;

                                case ("BAD_REQUEST"):
                                    RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    break;

                                case ("UNAUTHORIZED"):
                                    RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    break;

                                default:
                                    RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite : Unknown");
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    AddButton.Visibility = Visibility.Visible;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception rpcEx)
                {
                    RPCSuiteLog.WriteLogFile("Exception while Deletegroup group: " + rpcEx.Data.ToString());
                    ResultDes.Text = "Temporary issue, try again.";
                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    ResultDes.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Sends oldgroup_name and newgroup_name along with the usual token and proxy_topic, plus
        /// an empty mch field. RenamePostRequest does the transport and updates the caches.
        /// </summary>
        void Renamegroup(string OldGroupname, string NewGroupname)
        {
            string url = "https://web1.service.example/rpcnew/api/v1/computer/renameGroup";
            string U_name = ini.Read("Username", "DesktopIconClick");
            string proxy_topic = ini.Read(U_name, "AT");
            string AT = ini.Read("ViewerAT", "AT");
            var mch = string.Empty;

            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(AT) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" + HttpUtility.UrlEncode("oldgroup_name") + "=" + HttpUtility.UrlEncode(OldGroupname)
             + "&" + HttpUtility.UrlEncode("newgroup_name") + "=" + HttpUtility.UrlEncode(NewGroupname) + "&" + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(mch.ToString());

            var descriptionstring = string.Empty;

            RenamePostRequest(url, postData, OldGroupname, NewGroupname);
        }

        /// <summary>
        /// The create body carries token, proxy_topic and group_name, plus an empty mch field, so
        /// the group is created with no machines attached.
        /// </summary>
        void AddGroup(string groupName)
        {
            string url = "https://web1.service.example/rpcnew/api/v1/computer/addGroup";
            string U_name = ini.Read("Username", "DesktopIconClick");
            string proxy_topic = ini.Read(U_name, "AT");
            string AT = ini.Read("ViewerAT", "AT");
            var mch = string.Empty;

            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(AT) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" + HttpUtility.UrlEncode("group_name")
                    + "=" + HttpUtility.UrlEncode(groupName) + "&" + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(mch.ToString());

            var descriptionstring = string.Empty;

            AddPostRequest(url, postData, groupName);
        }

        /// <summary>
        /// Joins the distinct machine IDs with commas; for example, ["m1","m2","m1"] gives "m1,m2".
        /// It packs them with token, proxy_topic and group_name into a parameter dictionary and
        /// then clears the caller's list, so callers must not rely on machineIDs afterwards.
        /// </summary>
        private void MoveComputerToGroup(string groupName, List<string> machineIDs)
        {
            string U_name = ini.Read("Username", "DesktopIconClick");
            string proxy_topic = ini.Read(U_name, "AT");
            string AT = ini.Read("ViewerAT", "AT");
            StringBuilder sbMachineTemp = new StringBuilder();
            foreach (string machineID in machineIDs.Distinct())
            {
                sbMachineTemp.Append(machineID);
                sbMachineTemp.Append(",");
            }
            // Drops the trailing comma. With no IDs the builder is empty, nothing is removed, and
            // mch becomes an empty string.
            if (sbMachineTemp.Length > 0)
            {
                sbMachineTemp.Remove(sbMachineTemp.Length - 1, 1);
            }
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("token", AT);
            parameters.Add("proxy_topic", proxy_topic);
            parameters.Add("group_name", groupName);
            parameters.Add("mch", sbMachineTemp.ToString());

            machineIDs.Clear();

        }

        /// <summary>
        /// Same transport as DeletePostRequest, except the request stream is opened inside the try,
        /// so connection failures here reach the WebException catch. On OK/200 it caches the new
        /// group, writes the ShowDefaultGroup flag, signals the refresh event and switches the
        /// window into edit mode for the new group.
        /// </summary>
        void AddPostRequest(string url, string postData, string groupname)
        {
            int timeout = 12000;
            var descriptionstring = string.Empty;
            string result = string.Empty;
            ServerCommunicator m_svr = new ServerCommunicator();
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

            webRequest.Timeout = timeout;
            webRequest.Method = "POST";

            IWebProxy prx = webRequest.Proxy;
            string proxyname = string.Empty;
            string proxypass = string.Empty;
            Utilities.GetProxyCredentials(ref proxyname, ref proxypass);
            RPCSuiteLog.WriteLogFile("Proxy : Addgroup  : UserName = " + proxyname);
            prx.Credentials = new NetworkCredential(proxyname, proxypass);
            webRequest.Proxy = prx;

            if (m_svr.CheckIfThereIsLocalProxy(ref m_svr.m_proxyName, ref m_svr.m_proxyPort, ref m_svr.m_proxyUsername, ref m_svr.m_proxyPwd))
            {
                m_svr.PopulateLocalProxy(ref webRequest, m_svr.m_proxyName, m_svr.m_proxyPort);
            }

            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.ContentLength = byteArray.Length;
            try
            {
                Stream datastream = webRequest.GetRequestStream();
                datastream.Write(byteArray, 0, byteArray.Length);
                datastream.Close();
                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = httpWebResponse.GetResponseStream();
                StreamReader reader = new StreamReader(stream, Encoding.Default);
                result = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                httpWebResponse.Close();

                if (!string.IsNullOrEmpty(result))
                {
                    try
                    {
                        var errorStatus = string.Empty;
                        var errorMessage = string.Empty;
                        var description = string.Empty;

                        JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                        jsonSerializer.MaxJsonLength = Int32.MaxValue;

                        ICollection ic = jsonSerializer.DeserializeObject(result) as ICollection;
                        object objName = new object();
                        if (((Dictionary<string, object>)ic).TryGetValue("status", out objName))
                        {
                            var MainObj = jsonSerializer.Deserialize<MainObject>(result);
                            if (MainObj.status == "OK" && MainObj.code == 200)
                            {
                                GroupNameID ginfo = new GroupNameID();
                                ginfo.team_id = MainObj.message.group_info.team_id;
                                ginfo.team_name = MainObj.message.group_info.team_name;
                                ginfo.team_user = MainObj.message.group_info.team_user;
                                ginfo.team_computer = MainObj.message.group_info.team_computer;
                                // The new group's id, name, users and computers come from
                                // group_info in the reply, not from the typed name.
                                rpcSuite.lstGroupNameID.Add(ginfo);
                                var RG_Selected = string.Empty;
                                // Writes ShowDefaultGroup as "True", with the user name read from
                                // the DesktopIconClick section as the third argument.
                                ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));
                                EventWaitHandle Rpc_Refresh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRefresh");
                                Rpc_Refresh.Set();
                                // AddGroupGrid was dimmed to half opacity in create mode; full
                                // opacity marks the group as created.
                                AddGroupGrid.Opacity = 1;
                                // The switch to edit mode below runs only on OK/200, together
                                // with the local group cache updates above.
                                descriptionstring = "Group " + groupname + " has been created";
                                ResultDes.Text = descriptionstring;
                                ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 113, 188));
                                ResultDes.Visibility = Visibility.Visible;
                                AddButton.Visibility = Visibility.Hidden;
                                EditGroupImage.Visibility = Visibility.Visible;
                                DeleteGroupImage.Visibility = Visibility.Visible;
                                EditGroupImage.IsEnabled = true;
                                EditGroupImage.IsDefault = true;
                                EditGroupNameBox.IsEnabled = false;
                                // From here editGroupName names the new group, so LeftMove_Click
                                // moves machines into it.
                                editGroupName = groupname;
                                rpcSuite.GroupNamesList.Add(groupname);
                                OperationType.Text = "Edit Group";
                                EditAddInformation.Text = "Add or remove computers from the group:";
                                // Enabling the lists completes the switch from create mode to edit
                                // mode.
                                DisableEnableGrid(false);
                            }
                        }


                    }
                    catch (Exception e)
                    {

                    }
                }
            }
            catch (WebException webEx)
            {
                // Error handling mirrors the delete path, with two differences: every branch
                // re-shows AddButton so the user can retry, and BAD_REQUEST replaces the server's
                // duplicate-name text with a shorter message.
                var errorStatus = string.Empty;
                try
                {
                    using (var errorResponse = webEx.Response.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(errorResponse))
                        {
                            var errorMessage = string.Empty;
                            var description = string.Empty;
                            try
                            {
                                string errorResult = streamReader.ReadToEnd();
                                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                                ICollection ic = jsonSerializer.DeserializeObject(errorResult) as ICollection;

                                object objName = new object();
                                if (((Dictionary<string, object>)ic).TryGetValue("status", out objName))
                                {
                                    errorStatus = objName.ToString();
                                    description = jsonSerializer.Deserialize<ObriTo.Login2FAuthentication.RootObject>(errorResult).errors.FirstOrDefault()?.description;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Addgroup : Exception at WebException(Suite) " + ex);
                            }
                            // editGroupName takes the attempted name on every error reply that
                            // reaches this point, before the status is examined.
                            editGroupName = groupname;
                            switch (errorStatus)
                            {
                                case ("FORBIDDEN"):
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    AddButton.Visibility = Visibility.Visible;
                                    break;

                                case ("BAD_REQUEST"):
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    // Only this exact server text is replaced; any other
                                    // BAD_REQUEST description is shown as sent.
                                    if (description == "Group name already exists")
                                    {
                                        ResultDes.Text = "Group already exists";
                                    }
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    AddButton.Visibility = Visibility.Visible;
                                    break;

                                case ("UNAUTHORIZED"):
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    AddButton.Visibility = Visibility.Visible;
                                    break;

                                default:
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : Unknown");
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    AddButton.Visibility = Visibility.Visible;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception rpcEx)
                {
                    RPCSuiteLog.WriteLogFile("Exception while adding group: " + rpcEx.Data.ToString());
                }
            }
        }

        /// <summary>
        /// On OK/200 the cached entry for the old name is replaced with group_info from the reply,
        /// a confirmation is shown when desc contains the success phrase, the name box is
        /// re-locked, and GroupNamesList is updated. The final steps read the Oldgroupname and
        /// Newgroupname fields; SaveButton_Click passes those same fields as the arguments, so the
        /// two agree on that path.
        /// </summary>
        void RenamePostRequest(string url, string postData, string OldGroupname, string NewGroupname)
        {
            int timeout = 12000;
            var descriptionstring = string.Empty;
            string result = string.Empty;
            ServerCommunicator m_svr = new ServerCommunicator();
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

            webRequest.Timeout = timeout;
            webRequest.Method = "POST";

            IWebProxy prx = webRequest.Proxy;
            string proxyname = string.Empty;
            string proxypass = string.Empty;
            Utilities.GetProxyCredentials(ref proxyname, ref proxypass);
            RPCSuiteLog.WriteLogFile("Proxy : Addgroup  : UserName = " + proxyname);
            prx.Credentials = new NetworkCredential(proxyname, proxypass);
            webRequest.Proxy = prx;

            if (m_svr.CheckIfThereIsLocalProxy(ref m_svr.m_proxyName, ref m_svr.m_proxyPort, ref m_svr.m_proxyUsername, ref m_svr.m_proxyPwd))
            {
                m_svr.PopulateLocalProxy(ref webRequest, m_svr.m_proxyName, m_svr.m_proxyPort);
            }

            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.ContentLength = byteArray.Length;
            try
            {
                Stream datastream = webRequest.GetRequestStream();
                datastream.Write(byteArray, 0, byteArray.Length);
                datastream.Close();
                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = httpWebResponse.GetResponseStream();
                StreamReader reader = new StreamReader(stream, Encoding.Default);
                result = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                httpWebResponse.Close();

                if (!string.IsNullOrEmpty(result))
                {
                    try
                    {
                        var errorStatus = string.Empty;
                        var errorMessage = string.Empty;
                        var description = string.Empty;
                        JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                        jsonSerializer.MaxJsonLength = Int32.MaxValue;
                        ICollection ic = jsonSerializer.DeserializeObject(result) as ICollection;

                        object objName = new object();
                        if (((Dictionary<string, object>)ic).TryGetValue("status", out objName))
                        {
                            var MainObj = jsonSerializer.Deserialize<MainObject>(result);
                            if (MainObj.status == "OK" && MainObj.code == 200)
                            {
                                GroupNameID ginfo = new GroupNameID();
                                ginfo.team_id = MainObj.message.group_info.team_id;
                                ginfo.team_name = MainObj.message.group_info.team_name;
                                ginfo.team_user = MainObj.message.group_info.team_user;
                                ginfo.team_computer = MainObj.message.group_info.team_computer;

                                // The entry is looked up by the old name, so a rename keeps one
                                // cached entry rather than adding a second.
                                var grp = (from p in rpcSuite.lstGroupNameID
                                           where p.team_name == OldGroupname
                                           select p).ToList();

                                if (grp != null && grp.Count > 0 && rpcSuite.lstGroupNameID.Contains(grp[0]))
                                {
                                    rpcSuite.lstGroupNameID.Remove(grp[0]);
                                }
                                rpcSuite.lstGroupNameID.Add(ginfo);

                                // If desc lacks the phrase, descriptionstring stays empty and
                                // ResultDes is shown blank. The blue colour was already set by
                                // SaveButton_Click.
                                if (MainObj.message.desc.Contains("Group rename successful"))
                                {
                                    descriptionstring = "Group " + OldGroupname + " has been renamed to " + NewGroupname;

                                }

                                EventWaitHandle Rpc_Refresh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRefresh");
                                Rpc_Refresh.Set();
                                ResultDes.Text = descriptionstring;
                                ResultDes.Visibility = Visibility.Visible;
                                SaveButton.Visibility = Visibility.Hidden;
                                EditGroupImage.Visibility = Visibility.Visible;
                                DeleteGroupImage.Visibility = Visibility.Visible;
                                EditGroupNameBox.IsReadOnly = true;
                                EditGroupNameBox.IsEnabled = false;
                                EditGroupNameBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(214, 222, 228));

                                // Reads the Oldgroupname field, which equals the OldGroupname
                                // argument when the rename comes from SaveButton_Click.
                                if (rpcSuite.GroupNamesList.Contains(Oldgroupname))
                                {
                                    rpcSuite.GroupNamesList.Remove(Oldgroupname);
                                }
                                rpcSuite.GroupNamesList.Add(NewGroupname);
                                editGroupName = Newgroupname;
                            }
                        }


                    }
                    catch (Exception e)
                    {

                    }

                }
            }
            catch (WebException webEx)
            {
                // Same error parsing as the add path. No branch here re-shows AddButton, because
                // rename mode uses Save instead.
                var errorStatus = string.Empty;
                try
                {
                    using (var errorResponse = webEx.Response.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(errorResponse))
                        {
                            var errorMessage = string.Empty;
                            var description = string.Empty;
                            try
                            {
                                string errorResult = streamReader.ReadToEnd();
                                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                                ICollection ic = jsonSerializer.DeserializeObject(errorResult) as ICollection;

                                object objName = new object();
                                if (((Dictionary<string, object>)ic).TryGetValue("status", out objName))
                                {
                                    errorStatus = objName.ToString();
                                    description = jsonSerializer.Deserialize<ObriTo.Login2FAuthentication.RootObject>(errorResult).errors.FirstOrDefault()?.description;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Addgroup : Exception at WebException(Suite) " + ex);
                            }
                            switch (errorStatus)
                            {
                                case ("FORBIDDEN"):
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    break;

                                case ("BAD_REQUEST"):
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    // The server's duplicate-name text is replaced by the same
                                    // shorter message the add path uses.
                                    if (description == "New Group is exist")
                                    {
                                        description = "Group already exists";
                                    }
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    break;

                                case ("UNAUTHORIZED"):
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : " + description);
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    break;

                                default:
                                    RPCSuiteLog.WriteLogFile("Addgroup : HttpWebResponseHandler Suite : Unknown");
                                    result = string.Empty;
                                    ResultDes.Text = description;
                                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                    ResultDes.Visibility = Visibility.Visible;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception rpcEx)
                {
                    RPCSuiteLog.WriteLogFile("Exception while adding group: " + rpcEx.Data.ToString());
                }
            }
        }

        /// <summary>
        /// Flat-list version of the same ordering: name ascending, then a stable sort putting
        /// status 1 first, then 2, then 0. For example, (Zed,0), (Bob,1) and (Amy,1) become Amy,
        /// Bob, Zed. Sorting errors are swallowed, and the input is wrapped unsorted.
        /// </summary>
        private ObservableCollection<GroupListDataModel> OrderByStatusHostListData(IEnumerable<GroupListDataModel> _modifiedList)
        {
            try
            {
                _modifiedList = _modifiedList.OrderBy(x => x.MachineName).ToList();
                _modifiedList = _modifiedList.OrderByDescending(x => x.MachineStatus == 1).ThenByDescending(x => x.MachineStatus == 2).ThenByDescending(x => x.MachineStatus == 0).ToList();
            }
            catch (Exception ex)
            {
            }
            return new ObservableCollection<GroupListDataModel>(_modifiedList);
        }

        /// <summary>
        /// Picks the target group in this order: the combo box choice unless it is empty or "All
        /// groups", then the last group selected in the tree, then whatever groupName held from
        /// earlier. It collects unique machine IDs of the hosts selected in the left list for
        /// MoveComputerToGroup. When no usable group remains, it shows a red prompt instead.
        /// </summary>
        private void RightMove_Click(object sender, MouseButtonEventArgs e)
        {
            MoveDirection = "R";
            if (!string.IsNullOrEmpty(SelectedGroupname) && (SelectedGroupname != "All groups"))
            {
                groupName = SelectedGroupname;
            }
            else if (!string.IsNullOrEmpty(LastSelectedGroupName))
            {
                groupName = LastSelectedGroupName;
            }
            List<string> machineIDs = new List<string>();
            // Distinct drops repeated objects, and the Contains check also drops different objects
            // that share one MachineID.
            foreach (var l_Host in hostListForMovingToSelectedGroup.Distinct())
            {
                if (!machineIDs.Contains(l_Host.MachineID))
                {
                    machineIDs.Add(l_Host.MachineID);
                }
            }

            // "All groups" is rejected again here because groupName may still hold an earlier
            // value.
            if (!string.IsNullOrEmpty(groupName) && (groupName != "All groups"))
            {
                ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 113, 188));
                MoveComputerToGroup(groupName, machineIDs);
                machineIDs.Clear();
            }
            else
            {
                ResultDes.Foreground = System.Windows.Media.Brushes.Red;
                ResultDes.Text = "Please select a group";
            }
        }

        /// <summary>
        /// false enables the combo box, lists and tree with white backgrounds. true disables them,
        /// greys them out and hides SelectedHostListView. Cancel is visible either way, and the
        /// parameter defaults to false.
        /// </summary>
        public void DisableEnableGrid(bool value = false)
        {
            if (!value)
            {
                CancelButton.Visibility = Visibility.Visible;
                GroupNameComboBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                SelectedHostListView.Visibility = Visibility.Visible;
                AddGroupGrid.IsEnabled = true;
                SelectedListGrid.IsEnabled = true;
                SelectedListGrid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                GroupGrid.IsEnabled = true;
                GroupGrid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                GroupNameComboBox.IsEnabled = true;
                NewTreeView.IsEnabled = true;
                NewTreeView.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
            else
            {
                CancelButton.Visibility = Visibility.Visible;
                GroupNameComboBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(243, 243, 243));
                SelectedHostListView.Visibility = Visibility.Hidden;
                AddGroupGrid.IsEnabled = false;
                SelectedListGrid.IsEnabled = false;
                SelectedListGrid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(243, 243, 243));
                GroupGrid.IsEnabled = false;
                GroupGrid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(243, 243, 243));
                GroupNameComboBox.IsEnabled = false;
                NewTreeView.IsEnabled = false;
                NewTreeView.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(243, 243, 243));
            }
        }

        /// <summary>
        /// Starts rename mode. It shows Save, hides the edit and delete icons, unlocks the name box
        /// and records its current text as Oldgroupname, which SaveButton_Click later compares with
        /// Newgroupname.
        /// </summary>
        private void EditGroup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SaveButton.Visibility = Visibility.Visible;
            EditGroupImage.Visibility = Visibility.Hidden;
            DeleteGroupImage.Visibility = Visibility.Hidden;

            DisableEnableGrid(false);
            Oldgroupname = EditGroupNameBox.Text;
            EditGroupNameBox.IsReadOnly = false;
            EditGroupNameBox.IsEnabled = true;
            EditGroupNameBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

        }

        /// <summary>
        /// Accepts lengths 1 to 20. For example, "Sales" (5 characters) becomes Newgroupname and
        /// enables Add. An empty box hides the message. 21 characters disables Add and shows a red
        /// prompt. Newgroupname keeps its last in-range value while the text is out of range.
        /// </summary>
        private void EditGroup_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (EditGroupNameBox.Text.Length >= 1 && EditGroupNameBox.Text.Length <= 20)
            {
                Newgroupname = EditGroupNameBox.Text;
                AddButton.IsEnabled = true;

                ResultDes.Visibility = Visibility.Hidden;
            }
            else
            {

                AddButton.IsEnabled = false;
                if (EditGroupNameBox.Text.Length == 0)
                {
                    ResultDes.Visibility = Visibility.Hidden;
                    ResultDes.Text = string.Empty;
                }
                else
                {
                    ResultDes.Visibility = Visibility.Visible;

                    ResultDes.Foreground = Brushes.Red;
                    ResultDes.Text = "Please enter a valid group name";
                }
            }
        }

        /// <summary>
        /// Checks in this order: blank or whitespace, the reserved names "default" and "recently
        /// accessed" in any letter case, then a length over 20. Only a name passing all three goes
        /// to AddGroup. Character rules are enforced earlier, by the PreviewTextInput and
        /// PreviewKeyDown handlers.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            ResultDes.Visibility = Visibility.Hidden;
            string groupName = EditGroupNameBox.Text;
            if (string.IsNullOrEmpty(groupName) || string.IsNullOrWhiteSpace(groupName))
            {
                ResultDes.Text = "Group name cannot be blank";
                ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                ResultDes.Visibility = Visibility.Visible;
            }
            else if (groupName.ToLower() == "default" || groupName.ToLower() == "recently accessed")
            {
                ResultDes.Text = "Unable to create group with same name as system generated groups. Try a different name.";
                ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                ResultDes.Visibility = Visibility.Visible;
            }
            else if (groupName.Length > 20)
            {
                ResultDes.Text = "Group name cannot be more than 20 charcters";
                ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                ResultDes.Visibility = Visibility.Visible;
            }
            else
            {
                AddGroup(groupName);
            }
        }

        /// <summary>
        /// Rebuilds RightSideSelectedListViewItems from the current selection and enables the left
        /// arrow when anything is selected. It does not disable the arrow; LeftMove_Click and the
        /// combo box handler do that.
        /// </summary>
        private void RightSideSelectedHostListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RightSideSelectedListViewItems.Clear();
            {
                foreach (var item in RightSideSelectedHostListView.SelectedItems)
                {
                    if (!RightSideSelectedListViewItems.Contains(item as GroupListDataModel))
                    {
                        RightSideSelectedListViewItems.Add(item as GroupListDataModel);
                    }
                    LeftMove.Visibility = Visibility.Visible;
                    LeftDisabledMove.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// After trimming, both halves of this condition test the same thing: the text is not
        /// empty. Text over 20 characters is rejected. Otherwise a rename happens only when the
        /// names differ; for example, with Oldgroupname "Sales" and Newgroupname "Ops" it calls
        /// Renamegroup("Sales", "Ops").
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 113, 188));
            if (!string.IsNullOrEmpty(EditGroupNameBox.Text.Trim()) || !string.IsNullOrWhiteSpace(EditGroupNameBox.Text.Trim()))
            {
                if (EditGroupNameBox.Text.Trim().Length > 20)
                {
                    ResultDes.Text = "Group name cannot be more than 20 charcters";
                    ResultDes.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    ResultDes.Visibility = Visibility.Visible;
                }
                else
                {
                    // Leaving the text unchanged after starting rename mode keeps both names
                    // equal, which shows the same-name message instead of calling the server.
                    if (Oldgroupname != Newgroupname)
                    {
                        Renamegroup(Oldgroupname, Newgroupname);
                    }
                    else
                    {
                        ResultDes.Text = "New group name cannot be same as existing name";
                        ResultDes.Foreground = Brushes.Red;
                        ResultDes.Visibility = Visibility.Visible;
                    }
                }

            }
            else
            {
                // Reached only when the trimmed text is empty, so this check always holds.
                if ((EditGroupNameBox.Text.Trim() == ""))
                {
                    ResultDes.Text = "Group name cannot be blank";
                    ResultDes.Foreground = Brushes.Red;
                    ResultDes.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Shows the confirmation dialog modally and dims this window to 0.3 opacity while it is
        /// open. Deletegroup runs only when ShowDialog returns true. An exception is logged and
        /// closes the window, which skips restoring the opacity.
        /// </summary>
        private void GroupDeleteBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {


            try
            {
                string groupname = EditGroupNameBox.Text;
                DeleteGroupConfirmation deleteconfirmation = new DeleteGroupConfirmation(groupname);
                deleteconfirmation.Owner = this;
                deleteconfirmation.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Opacity = 0.3;

                if (deleteconfirmation.ShowDialog().Value)
                {

                    Deletegroup(groupname);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Group deleted cancel");
                }
                this.Opacity = 1;

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while Deleting group [" + ex.ToString() + "]");

                this.Close();
            }
        }

        /// <summary>
        /// The Space key is blocked at key level because a TextBox does not raise PreviewTextInput
        /// for it, so the character filter below never sees spaces.
        /// </summary>
        private void EditGroupNameBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Space;
        }

        /// <summary>
        /// Enables the right arrow when hosts are already selected in the left list; it never
        /// disables the arrow.
        /// </summary>
        private void GroupHostListView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (hostListForMovingToSelectedGroup.Count > 0)
            {
                RightMove.Visibility = Visibility.Visible;
                RightDisabledMove.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the active right arrow when SelectedHostListView has a selection and the disabled
        /// one when it has none.
        /// </summary>
        private void GroupHostListView_SelectionChanged(object sender, EventArgs e)
        {
            if (SelectedHostListView.SelectedItems.Count == 0)
            {
                RightMove.Visibility = Visibility.Hidden;
                RightDisabledMove.Visibility = Visibility.Visible;
            }
            else
            {
                RightMove.Visibility = Visibility.Visible;
                RightDisabledMove.Visibility = Visibility.Hidden;
            }
        }

        private void GroupHostListView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Marks the wheel event handled and re-raises a copy as MouseWheelEvent on the sender's
        /// logical parent, so scrolling over the inner list scrolls the enclosing container. The
        /// sender must be a Control whose Parent is a UIElement.
        /// </summary>
        private void HostListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg =
                    new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = (sender as Control).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, not just the button. The hand
        /// cursor is set only while Add is enabled and the window is not showing the wait cursor,
        /// and MouseLeave sets the arrow back under the same conditions.
        /// </summary>
        private void AddButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                if (AddButton.IsEnabled == true)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                }
            }
        }

        private void AddButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                if (AddButton.IsEnabled == true)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Same steps as the mouse-button overload above, for events raised with plain
        /// RoutedEventArgs.
        /// </summary>
        private void EditGroup_MouseDown(object sender, RoutedEventArgs e)
        {
            SaveButton.Visibility = Visibility.Visible;
            EditGroupImage.Visibility = Visibility.Hidden;
            DeleteGroupImage.Visibility = Visibility.Hidden;

            DisableEnableGrid(false);
            Oldgroupname = EditGroupNameBox.Text;
            EditGroupNameBox.IsReadOnly = false;
            EditGroupNameBox.IsEnabled = true;
            EditGroupNameBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
        }

        /// <summary>
        /// The pattern is unanchored, so input passes when it contains at least one ASCII letter or
        /// digit. For example, "a" passes, while "-" is rejected by setting e.Handled and disables
        /// Add.
        /// </summary>
        private void EditGroupNameBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex =
         new System.Text.RegularExpressions.Regex("[a-zA-Z0-9]+");

            if (regex.IsMatch(e.Text))
            {
                AddButton.IsEnabled = true;

                ResultDes.Visibility = Visibility.Hidden;
                ResultDes.Text = string.Empty;
            }
            else
            {
                e.Handled = true;
                AddButton.IsEnabled = false;
                // The character warning is skipped once the box already holds 20 characters, so
                // the length warning below wins.
                if (EditGroupNameBox.Text.Length < 20)
                {
                    ResultDes.Visibility = Visibility.Visible;

                    ResultDes.Foreground = Brushes.Red;
                    ResultDes.Text = "Group name can only contain 'a-z', 'A-Z', and '0-9'";
                }
            }

            // The box's Text does not yet include this input, so the warning appears once the box
            // already holds 20 characters. This check only warns; it does not block the character.
            if (EditGroupNameBox.Text.Length >= 20)
            {
                ResultDes.Visibility = Visibility.Visible;

                ResultDes.Foreground = Brushes.Red;
                ResultDes.Text = "Group name cannot contain more than 20 characters";
            }
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClearSelectedItems();
        }

        /// <summary>
        /// Runs the Exit_Click cleanup on every close, including closes started outside this
        /// window's own buttons.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Exit_Click(null,null);
        }

        /// <summary>
        /// Without Ctrl, earlier picks are cleared, so a click selects one host. With Ctrl, the
        /// host comes from the sender's DataContext and is toggled. For example, click A then
        /// Ctrl+click B gives [A, B], and a further Ctrl+click on A leaves [B].
        /// </summary>
        private void HostListView_SelectionChanged(object sender, MouseButtonEventArgs e)
        {
            GroupListDataModel host;
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                host = (sender as System.Windows.FrameworkElement).DataContext as GroupListDataModel;
            }
            else
            {
                {
                    hostListForMovingToEditGroup.Clear();
                }

                host = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as GroupListDataModel;
            }
            if (hostListForMovingToEditGroup.Contains(host))
            {
                hostListForMovingToEditGroup.Remove(host);
            }

            else
            {
                hostListForMovingToEditGroup.Add(host);
            }

            if (hostListForMovingToEditGroup.Count > 0)
            {
                LeftMove.Visibility = Visibility.Visible;
                LeftDisabledMove.Visibility = Visibility.Hidden;
            }
            else
            {
                LeftMove.Visibility = Visibility.Hidden;
                LeftDisabledMove.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The tooltip is refreshed from SelectedGroupname on each hover, so it shows the current
        /// choice.
        /// </summary>
        private void GroupNameComboBox_MouseEnter(object sender, MouseEventArgs e)
        {
            GroupNameComboBox.ToolTip = SelectedGroupname;
        }

        /// <summary>
        /// The setter notifies on every assignment, even the same collection. The CollectionChanged
        /// subscription stays on the collection created in the constructor.
        /// </summary>
        public ObservableCollection<TreeItemViewModel> SelectedNodes
        {
            get { return _SelectedNodes; }
            set
            {
                _SelectedNodes = value;
                NotifyPropertyChanged("SelectedNodes");
            }
        }

        private ObservableCollection<TreeItemViewModel> _SelectedNodes;

        /// <summary>
        /// Rebuilds hostListForMovingToEditGroup from the selected machine nodes. A selected group
        /// node instead records its name in LastSelectedGroupName, disables the left arrow and
        /// deselects every node. For example, nodes [PC1, GroupX] leave the list as [PC1] and make
        /// GroupX the fallback target for RightMove_Click. Exceptions are swallowed.
        /// </summary>
        private void SelectedNodes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {

                // An empty collection, as after the Clear in the combo box handler, leaves the
                // host list and arrows unchanged.
                if (SelectedNodes.Any())
                {
                    hostListForMovingToEditGroup.Clear();
                    foreach (var item in SelectedNodes.ToList())
                    {
                        if (item != null && item != null)
                        {
                            // Machine nodes enable the left arrow and group nodes disable it, so
                            // the state reflects whichever node type comes last in the selection.
                            if (!item.IsGroup)
                            {
                                var comp = item.MachineData as GroupListDataModel;
                                if (comp != null)
                                {
                                    hostListForMovingToEditGroup.Add(comp);
                                    LeftMove.Visibility = Visibility.Visible;
                                    LeftDisabledMove.Visibility = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                LeftMove.Visibility = Visibility.Hidden;
                                LeftDisabledMove.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    if (SelectedNodes != null && SelectedNodes.Count > 0)
                    {
                        // Only group nodes whose IsSelected is true count here; the first one
                        // found supplies the remembered group.
                        if (SelectedNodes.Any(x => (x != null && x.IsSelected && x.IsGroup)))
                        {
                            var grp = SelectedNodes.ToList().FirstOrDefault(x => ((x != null && x.IsGroup && x.IsSelected) ))?.GroupData;
                            if (grp != null && grp is GroupListDataModel)
                            {
                                LastSelectedGroupName = (grp as GroupListDataModel)?.group_name;
                                LeftMove.Visibility = Visibility.Hidden;
                                LeftDisabledMove.Visibility = Visibility.Visible;
                            }

                            // Every node is deselected once a group has been taken, so the tree
                            // does not keep a group node highlighted as a move source.
                            foreach (var item in SelectedNodes.ToList())
                            {
                                item.IsSelected = false;
                            }

                            // The right arrow needs both a selection in the left list and a
                            // remembered group to move into.
                            if (SelectedHostListView?.SelectedItems.Count > 0 && (!string.IsNullOrEmpty(LastSelectedGroupName)))
                            {
                                RightMove.Visibility = Visibility.Visible;
                                RightDisabledMove.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                RightMove.Visibility = Visibility.Hidden;
                                RightDisabledMove.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void NewTreeView_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Dragging the window on a left-button press. DragMove throws InvalidOperationException
        /// when the left button is not down, and that exception is swallowed.
        /// </summary>
        private void AddEditGroupWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
