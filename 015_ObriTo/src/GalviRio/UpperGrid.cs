/*
 * Drives the toolbar above the computer list: a search box, a filter menu with status, OS, device
 * and group checkboxes, a switch between the regular and scheduler listings, and the more-options
 * commands. A search or an applied filter stores its criteria on the main UI singleton, then a
 * background thread rebuilds the grouped list through a mapping singleton and hands the new
 * collection back to the UI thread. The expanded groups are saved when the view first leaves its
 * unfiltered default state and are restored when it returns to it. Other handlers choose between
 * inline buttons and an overflow menu from the window width and the user's role flags.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalviRio.Listing;
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace GalviRio
{
    public partial class UpperGrid : UserControl, System.IDisposable, INotifyPropertyChanged
    {
        #region "IDisposable Support "         
        /// <summary>
        /// Sets disposedValue on the first call, and every later call returns at once whatever the
        /// disposing argument is. Both Dispose() and the finalizer come through here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
                return;
            disposedValue = true;
        }
        /// <summary>
        /// Runs only when Dispose() was not called, because Dispose() suppresses finalization. It
        /// passes false to mark this as the finalizer path.
        /// </summary>
        ~UpperGrid()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Takes this instance off the finalization queue, so the finalizer does not make a
            // second Dispose pass after an explicit Dispose().
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Raised by each bindable property setter below. The constructor sets DataContext to this
        /// control, so the XAML binds straight to these properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Recomputed from the row count of the visible listing by imgMoreOption_MouseDown and
        /// UpdateExpandCollapseBtn. The setter raises the notification even when the value has not
        /// changed.
        /// </summary>
        public bool IsGroupsExists
        {
            get => _isGroupsExists;
            set
            {
                _isGroupsExists = value;
                OnPropertyChanged("IsGroupsExists");
            }
        }

        /// <summary>
        /// Builds the choices for the groups sub-popup again on every read. In the scheduler view
        /// it returns SchedulerGroupsList instead. Every path returns a list and never null.
        /// </summary>
        public List<GroupModel> GroupsList
        {
            get
            {
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    return SchedulerGroupsList;
                }

                var groupsList = RemotePCMainUI.GetInstance.GroupsList;
                if (groupsList == null)
                {
                    return new List<GroupModel>();
                }

                // Keeps one entry per TeamId, the last one seen, in the order each key first
                // appears. For example A(TeamId 5), B(TeamId 7), C(TeamId 5) becomes [C, B]. The
                // entries are the source's own GroupModel objects, so renaming here and setting
                // IsSelected later change the main UI's group objects too.
                var deDuplicatedGroups = (groupsList
                        .GroupBy(item => item.TeamId)
                        .Select(group => group.Last()))
                        .ToList();

                // A sub-user who is not a group user sees only groups that have at least one host
                // in the complete host list, matched by host GroupInfo against group TeamId. If
                // the host list is null, every group is removed.
                if (RemotePCMainUI.GetInstance.ObjUt.SubUser && !RemotePCMainUI.GetInstance.ObjUt.GroupUser)
                {
                    var groupInfosWithHosts = new HashSet<string>(RemotePCMainUI.GetInstance.CompleteHostList?.Select(x => x.GroupInfo) ?? Enumerable.Empty<string>());
                    deDuplicatedGroups = deDuplicatedGroups.Where(x => groupInfosWithHosts.Contains(x.TeamId)).ToList();
                }

                var myComputersGroup = deDuplicatedGroups.FirstOrDefault(x => x.TeamId == "-1");
                if (myComputersGroup != null)
                {
                    // The "-1" group is removed for group users or when IsEmptyDefaultWithNoGroups
                    // returns true. Otherwise, for users flagged User, its name is set to the
                    // singular or plural resource string, picked by IsMyComputerGroup.
                    if (RemotePCMainUI.GetInstance.ObjUt.GroupUser || RemotePCMainUI.GetInstance.IsEmptyDefaultWithNoGroups())
                    {
                        deDuplicatedGroups.Remove(myComputersGroup);
                        // Set to null so that the move-to-front step at the end skips the removed
                        // group.
                        myComputersGroup = null;
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        myComputersGroup.TeamName = RemotePCMainUI.GetInstance.IsMyComputerGroup() ?
                            $"{GalviRio.Properties.strings.String_MyComputer}" : $"{GalviRio.Properties.strings.String_MyComputers}";
                    }
                }

                var unassignedComputersGroup = deDuplicatedGroups.FirstOrDefault(x => x.TeamId == "-3");
                // The "-3" group stays only while at least one host has GroupInfo "-3". When the
                // host list is null, the ?? false treats the group as having no hosts, so it is
                // removed.
                if (unassignedComputersGroup != null && !(RemotePCMainUI.GetInstance.CompleteHostList?.Any(x => x.GroupInfo == "-3") ?? false))
                {
                    deDuplicatedGroups.Remove(unassignedComputersGroup);
                }

                // Remove followed by Insert(0) moves the "-1" group to the front. For example [G2,
                // -1, G5] becomes [-1, G2, G5].
                if (myComputersGroup != null)
                {
                    deDuplicatedGroups.Remove(myComputersGroup);
                    deDuplicatedGroups.Insert(0, myComputersGroup);
                }

                return deDuplicatedGroups;
            }
        }

        /// <summary>
        /// Builds the scheduler groups under a composite key, resource id + "_" + scheduler id.
        /// Hosts carry the same form as ResourceUid + "_" + SchedulerUid, so hosts and groups match
        /// by plain string equality.
        /// </summary>
        private List<GroupModel> SchedulerGroupsList
        {
            get
            {
                var resourceGroups = RemotePCMainUI.GetInstance.ResourceSchedulerGroupList;
                if (resourceGroups == null)
                {
                    return new List<GroupModel>();
                }

                // Holds the composite keys that have at least one scheduler host. A null host list
                // gives an empty set, and then every group is filtered out.
                var resourceSchedulerKeysWithHosts = new HashSet<string>(RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Select(x => x.ResourceUid + "_" + x.SchedulerUid) ?? Enumerable.Empty<string>());
                // For each composite key the last entry wins and groups without hosts are dropped.
                // Each remaining entry becomes a new GroupModel whose TeamId is the composite key,
                // so in this view SelectedGroupFilters holds composite keys. Unlike GroupsList,
                // the items are new objects on each read.
                var deDuplicatedGroups = (resourceGroups
                        .GroupBy(item => item.resource_unique_id + "_" + item.scheduler_unique_id)
                        .Select(group => group.Last()))
                        .Where(item => resourceSchedulerKeysWithHosts.Contains(item.resource_unique_id + "_" + item.scheduler_unique_id))
                        .Select(item => new GroupModel { TeamId = item.resource_unique_id + "_" + item.scheduler_unique_id, TeamName = SchedulerMappingElements.GetInstance.GetSchedulerGroupName(item), Index = item.index })
                        .ToList();

                return deDuplicatedGroups;
            }
        }

        /// <summary>
        /// Starts as the plain label. UpdateGroupsRowHeaderText replaces it with a counted form
        /// such as "Groups (3)" while any groups are selected.
        /// </summary>
        string _groupsRowHeaderText = "Groups";
        public string GroupsRowHeaderText
        {
            get => _groupsRowHeaderText;
            set
            {
                _groupsRowHeaderText = value;
                OnPropertyChanged("GroupsRowHeaderText");
            }
        }

        /// <summary>
        /// True while SelectedGroupFilters has entries. It is set by UpdateGroupsRowHeaderText and
        /// RemoveGroupFromAppliedFilter, and cleared in ClearGroupFilterData.
        /// </summary>
        public bool IsGroupFilterApplied
        {
            get => _isGroupFilterApplied;
            set
            {
                _isGroupFilterApplied = value;
                OnPropertyChanged("IsGroupFilterApplied");
            }
        }

        /// <summary>
        /// Reflects whether any checkbox in the filter popup or any group is ticked now, applied or
        /// not. The setter also raises IsFilterActionEnabled, because that computed property reads
        /// this value.
        /// </summary>
        public bool IsAnyFilterOptionSelected
        {
            get => _isAnyFilterOptionSelected;
            set
            {
                _isAnyFilterOptionSelected = value;
                OnPropertyChanged("IsAnyFilterOptionSelected");
                OnPropertyChanged("IsFilterActionEnabled");
            }
        }
        /// <summary>
        /// The filter action is enabled when something is ticked, when a filter is in force and can
        /// be removed, or when Clear All was pressed and not yet applied. This property has no
        /// setter, so each input's writer must raise its change notification by hand.
        /// </summary>
        public bool IsFilterActionEnabled => IsAnyFilterOptionSelected || IsFilterApplied || _isClearAllPending;

        /// <summary>
        /// Created on first read and reused afterwards. MoreOptionsOperation casts the parameter to
        /// MoreOptions, so a bound CommandParameter must be a value of that enum.
        /// </summary>
        public RelayCommand MoreOptionsOperationCommand
        {
            get
            {
                return moreOptionsOperationCmd ?? (moreOptionsOperationCmd = new RelayCommand(param => MoreOptionsOperation(param)));
            }
        }


        /// <summary>
        /// Its backing field starts true. The setter raises a notification under this exact
        /// property name, which is the name the bindings must use.
        /// </summary>
        public bool IsDiaplsyAttendedOption
        {
            get => _isDisplayAttendedOption;
            set
            {
                _isDisplayAttendedOption = value;
                OnPropertyChanged("IsDiaplsyAttendedOption");
            }
        }

        /// <summary>
        /// Says whether the visible listing has a filter in force. UpdateIsFilterAppliedForListing
        /// recomputes it on each listing switch. The setter also raises IsFilterActionEnabled.
        /// </summary>
        public bool IsFilterApplied
        {
            get => _isFilterApplied;
            set
            {
                _isFilterApplied = value;
                OnPropertyChanged("IsFilterApplied");
                OnPropertyChanged("IsFilterActionEnabled");
            }
        }
        #endregion
        /// <summary>
        /// Used by txtSearch_TextChanged, with 100 as the interval, to put off starting the search
        /// thread.
        /// </summary>
        DebounceDispatcher DebounceTimer = new DebounceDispatcher();
        /// <summary>
        /// Minimum gap between two Refresh commands that actually run. MoreOptionsOperation skips a
        /// request that comes sooner than this after the last refresh that ran.
        /// </summary>
        static readonly TimeSpan _refreshDebouncInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// MinValue lets the very first Refresh pass the gap check.
        /// </summary>
        DateTime _lastRefreshTime = DateTime.MinValue;

        /// <summary>
        /// Trimmed, lower-cased search text. It is written on the UI thread and read by the search,
        /// filter and rebuild threads.
        /// </summary>
        string Searchtext = string.Empty;
        /// <summary>
        /// True while the regular listing shows no search and default filters.
        /// FetchDefaultStateExpandedGroups saves the expansion only when the listing moves out of
        /// this state, and then clears the flag.
        /// </summary>
        bool IsListingDeafultState = true;
        bool IsScheduleListingDeafultState = true;
        /// <summary>
        /// Groups expanded in each listing's default state, keyed by GroupInfo and by
        /// ResourceSchedulerUid. The rebuild methods expand these again while that listing's
        /// default flag is set.
        /// </summary>
        HashSet<string> ExpandedGroupsDuringDefaultState = new HashSet<string>();
        HashSet<string> ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
        /// <summary>
        /// Criteria and search text in force at the last listing switch.
        /// RegularToScheduleSwitchThread compares them with the current values to decide whether
        /// the earlier expansion is kept.
        /// </summary>
        HashSet<ComputerFilter> PreviousFilter = new HashSet<ComputerFilter>();
        HashSet<OSFilter> PreviousOSFilters = new HashSet<OSFilter>();
        HashSet<DeviceFilter> PreviousDeviceFilters = new HashSet<DeviceFilter>();
        HashSet<string> PreviousGroupFilters = new HashSet<string>();
        string PreviousSearch = string.Empty;
        /// <summary>
        /// Expanded groups of each listing, saved just before switching away from it.
        /// SwitchMapElementsAndExpandGroups reuses them when switching back with unchanged
        /// non-default criteria.
        /// </summary>
        HashSet<string> PrevioussExpandedGroups = new HashSet<string>();
        HashSet<string> PrevioussExpandedScheduleGroups = new HashSet<string>();
        /// <summary>
        /// Group TeamIds ticked in the popup, which are pending and not yet applied.
        /// ApplyFilter_Click copies them into the stored group filter.
        /// </summary>
        HashSet<string> SelectedGroupFilters = new HashSet<string>();
        /// <summary>
        /// The items bound to the groups sub-popup. Their IsSelected flags are made to match
        /// SelectedGroupFilters each time the list is rebuilt.
        /// </summary>
        List<GroupModel> _cachedGroupsListWithSelection = new List<GroupModel>();
        bool disposedValue;
        bool _isGroupsExists;
        bool _isGroupFilterApplied;
        bool _isAnyFilterOptionSelected;
        RelayCommand moreOptionsOperationCmd;
        bool _isDisplayAttendedOption = true;
        /// <summary>
        /// Set by ClearFilter and used once by SwitchMapElementsAndExpandGroups, which clears it
        /// and expands the first scheduler group.
        /// </summary>
        bool IsFreshLogin;
        bool _isFilterApplied;
        /// <summary>
        /// Set by Clear All. It keeps the action button enabled when nothing is ticked, so that the
        /// cleared state can still be applied.
        /// </summary>
        bool _isClearAllPending;
        /// <summary>
        /// When the filter popup last closed. MiFilter_Click ignores an open request within 200 ms
        /// of this time.
        /// </summary>
        DateTime _lastFilterPopupAutoCloseTime = DateTime.MinValue;
        /// <summary>
        /// Guard flags. MiFilter_Click runs on every click, and these make sure the template popup
        /// gets its Closed and Opened handlers only once.
        /// </summary>
        bool _filterPopupClosedHandlerAttached;
        bool _filterPopupOpenedHandlerAttached;

        public UpperGrid()
        {
            // Sets software rendering for the whole process, not just this control, because
            // RenderOptions.ProcessRenderMode is a process-wide setting.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            InitializeComponent();
            // Binding to itself gives the XAML direct access to the notifying properties above,
            // with no separate view model.
            this.DataContext = this;

            // The attended-access menu stays visible only for the product type named in this
            // check. For any other type it is collapsed when the control is built.
            if (ProductInfo.ProductType != ProductTypeEnum.RemotePC)
            {
                menuAttendedAccess.Visibility = Visibility.Collapsed;
            }
        }

        private void ConnectAttendedUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If ShowNetWorkErrorWindow returns false, the action stops. The same check guards
                // inviting, group creation and desktop sharing below.
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow()) return;
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConnectAttendedUser, null);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : Exception @ ConnectAttendedUser_Click [" + ex.ToString() + "]");
            }
        }

        private void InviteAttendedUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow()) return;
                // The main window is set as the dialog's owner.
                var invite_UserWindow = new InviteUser() { Owner = RemotePCMainUI.GetInstance };
                invite_UserWindow.ShowDialogExtention();
            }
            catch (Exception ex)
            {
                // If showing the dialog throws, the main window's opacity is set back to fully
                // opaque before the error is logged.
                RemotePCMainUI.GetInstance.Opacity = 1;
                Log.WriteLogFile("UpperGrid : Exception @ Invite_User_Click [" + ex.ToString() + "]");
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Whitespace-only input is ignored and the listing is left alone. For example "
                // " trims to empty while Length is 3, so the method returns. A truly empty box
                // falls through, so clearing the search runs it again.
                if (String.IsNullOrEmpty(txtSearch.Text.Trim()) && txtSearch.Text.Length > 0)
                {
                    Mouse.OverrideCursor = null;
                    return;
                }
                // A null sender can only come from a direct call in code, and then the event is
                // marked handled. The event args must still be non-null in that case.
                if (sender == null)
                {
                    e.Handled = true;
                }
                // ProcessSearchInThread later copies this trimmed, lower-cased value into the main
                // UI's SearchText.
                Searchtext = txtSearch.Text.Trim().ToLower();
                
                if (!String.IsNullOrEmpty(Searchtext))
                {
                    // While text is present the clear button replaces the magnifier icon, and the
                    // two swap back when the text is emptied.
                    btnSearchClear.Visibility = Visibility.Visible;
                    imgSearch.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnSearchClear.Visibility = Visibility.Collapsed;
                    imgSearch.Visibility = Visibility.Visible;
                }

                // When the Login/DesktopIconClick setting reads "false", the buttons still update
                // but no search runs.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false") return;
                Log.WriteLogFile("UpperGrid : search : " + Searchtext);

                // Leaving the default state saves its expanded groups first. Only the first step
                // away saves, because the Fetch methods clear the flag. Going back to empty text
                // with default filters sets the flag again, so the rebuild restores the saved
                // groups.
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    if (String.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter())
                    {
                        IsScheduleListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedScheduleGroups();
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter())
                    {
                        IsListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedGroups();
                    }
                }

                // ThreadFunctions receives a ref to the main UI's SearchThread field, so that
                // field holds the thread started for this search.
                DebounceTimer.Debounce(100, parm =>
                {
                    ThreadFunctions.CreateThread(ProcessSearchInThread, ref RemotePCMainUI.GetInstance.objListOfThreads.SearchThread);
                });

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ txtSearch_TextChanged [" + ex.ToString() + "]");
            }
        }

        private void btnSearchClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting the text to empty raises txtSearch_TextChanged, which runs the listing
                // again with no search text.
                txtSearch.Text = string.Empty;
                txtSearch.Focus();
                e.Handled = true;
                Log.WriteLogFile("UpperGrid : Clear Search");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ btnSearchClear_Click [" + ex.ToString() + "]");
            }
        }

        private void MiFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ApplyTemplate makes the named parts of the menu template, such as SubMenuPopup,
                // exist before FindName looks them up, even before the menu has been shown.
                miFilter.ApplyTemplate();
                var popup = miFilter.Template?.FindName("SubMenuPopup", miFilter) as Popup;
                if (popup != null)
                {
                    if (!_filterPopupClosedHandlerAttached)
                    {
                        // Records when the popup closed and releases mouse capture and keyboard
                        // focus. MiFilter_Click uses the time to ignore an immediate reopen.
                        popup.Closed += (s, args) =>
                        {
                            _lastFilterPopupAutoCloseTime = DateTime.Now;
                            ReleaseFilterMenuCapture();
                        };
                        _filterPopupClosedHandlerAttached = true;
                    }

                    // Configure normal popup placement (below the parent) while allowing
                    // alternate up/left/right placements when the main menu
                    // would fall outside the visible parent window.
                    popup.CustomPopupPlacementCallback = (popupSize, targetSize, offset) =>
                    {
                        // With a Custom placement, WPF tries these offsets, taken from the
                        // target's top-left, in order and uses the first that fits on screen. For
                        // a 40x30 target and a 210x300 popup: below (-90, 36), above (-90, -306),
                        // right-aligned below (-170, 36), right-aligned above (-170, -306), right
                        // side (44, -20), left side (-214, -20).
                        double normalX = -90.0;     // centered-ish relative to parent
                        double reversedX = targetSize.Width - popupSize.Width;
                        double bottomY = targetSize.Height + 6.0;
                        double overlapY = -popupSize.Height - 6.0;
                        double sideY = -20.0;       // slightly above parent top
                        double rightX = targetSize.Width + 4.0;
                        double leftX = -popupSize.Width - 4.0;

                        return new CustomPopupPlacement[]
                        {
                            // Normal downward popup
                            new CustomPopupPlacement(new Point(normalX, bottomY), PopupPrimaryAxis.None),
                            // Upward fallback (overlap downward)
                            new CustomPopupPlacement(new Point(normalX, overlapY), PopupPrimaryAxis.None),
                            // Alternate side for downward when main divset is cut horizontally
                            new CustomPopupPlacement(new Point(reversedX, bottomY), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(reversedX, overlapY), PopupPrimaryAxis.None),
                            // Side fallbacks when main divset is cut vertically
                            new CustomPopupPlacement(new Point(rightX, sideY), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(leftX, sideY), PopupPrimaryAxis.None)
                        };
                    };

                    // Update anchor/pointer once the popup has been measured/placed.
                    if (!_filterPopupOpenedHandlerAttached)
                    {
                        // Opened fires after the popup has been placed, so FilterPopup_Opened can
                        // read real screen positions.
                        popup.Opened += FilterPopup_Opened;
                        _filterPopupOpenedHandlerAttached = true;
                    }
                }

                // The click works as a toggle: if the menu is already open, the click closes it.
                if (miFilter.IsSubmenuOpen)
                {
                    miFilter.IsSubmenuOpen = false;
                }
                else
                {
                    // Ignore an open request that follows an automatic close too closely
                    // so the first click collapses the menu as expected.
                    if ((DateTime.Now - _lastFilterPopupAutoCloseTime).TotalMilliseconds < 200)
                    {
                        // For example, if the popup closed at t=0 ms, a click handled at t=150 ms
                        // returns here, while a click at t=250 ms opens the menu.
                        return;
                    }

                    // The checkboxes are reset to the applied filter before opening, so ticks left
                    // from an earlier opening that ended without Apply are thrown away.
                    RestoreFilterCheckBoxesFromAppliedState();
                    miFilter.IsSubmenuOpen = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ MiFilter_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Finds where the popup landed relative to the menu root (gridFilterRoot), using screen
        /// coordinates, and shows the single pointer arrow that faces the menu: top, bottom, left
        /// or right. It also sets the content margin to match.
        /// </summary>
        private void FilterPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                var popup = sender as Popup;
                if (!(popup?.Child is FrameworkElement popupChild))
                    return;

                // Defaults used when gridFilterRoot is missing: the top pointer is shown at x=95,
                // and the side pointers would sit at y=20.
                bool openedAbove = false;
                bool openedLeft = false;
                bool openedRight = false;
                double anchorX = 95.0;
                double pointerY = 20.0;
                var mainDivsetBounds = miFilter.Template?.FindName("gridFilterRoot", miFilter) as FrameworkElement;
                if (mainDivsetBounds != null)
                {
                    // Positions go to screen space and back into popup coordinates, because the
                    // popup is rendered in its own window and does not share a coordinate space
                    // with the menu.
                    Point popupOrigin = popupChild.PointToScreen(new Point(0, 0));
                    Point mainDivsetOrigin = mainDivsetBounds.PointToScreen(new Point(0, 0));

                    Point mainDivsetLocal = popupChild.PointFromScreen(mainDivsetOrigin);
                    Point mainDivsetBottomRight = popupChild.PointFromScreen(
                        mainDivsetBounds.PointToScreen(new Point(mainDivsetBounds.ActualWidth,
                                                                 mainDivsetBounds.ActualHeight)));

                    // The popup opened to the left if the menu's right edge lies at or left of the
                    // popup's x=0. It opened to the right if the menu's left edge lies at or past
                    // the popup's width. For example, a 210-wide popup with the menu spanning
                    // x=214..254 in popup space counts as opened to the right.
                    openedLeft = mainDivsetBottomRight.X <= 0;
                    openedRight = !openedLeft &&
                                  mainDivsetLocal.X >= popupChild.ActualWidth;

                    // Vertical center of the main menu, used for the pointer Y
                    // in the side-open cases.
                    double menuCenterY = (mainDivsetLocal.Y + mainDivsetBottomRight.Y) / 2.0;

                    // Clamped to the range [8, height-28]. For example, a menu centre of 150 in a
                    // 120-high popup gives min(140, 92) = 92, and max(8, 92) = 92. If the popup is
                    // under 36 high, the result is 8.
                    pointerY = Math.Max(8.0, Math.Min(menuCenterY - 10.0, popupChild.ActualHeight - 28.0));

                    // Opening above is only tested when the popup did not open to a side. It holds
                    // when the popup's top edge is higher on screen than the menu's.
                    openedAbove = !openedLeft && !openedRight &&
                                  popupOrigin.Y < mainDivsetOrigin.Y;

                    // Adjust anchor so it stays over the main menu center when the
                    // filter panel gets moved horizontally to keep it inside the window.
                    Point mainDivsetCenterPointToScreen = mainDivsetBounds.PointToScreen(new Point(mainDivsetBounds.ActualWidth / 2.0, 0));
                    // The anchor sits at the menu's horizontal centre in popup coordinates minus
                    // 10, clamped to [4, width-24]. For example, centre 120 in a 210-wide popup
                    // gives 110, while centre 250 gives 240, clamped to 186. An unmeasured width
                    // of zero falls back to 210.
                    double mainDivsetCenterLocal = popupChild.PointFromScreen(mainDivsetCenterPointToScreen).X;
                    double contentWidth = popupChild.ActualWidth > 0 ? popupChild.ActualWidth : 210.0;
                    anchorX = mainDivsetCenterLocal - 10;
                    anchorX = Math.Max(4.0, Math.Min(anchorX, contentWidth - 24.0));
                }

                bool openedSide = openedLeft || openedRight;

                var anchorPath = miFilter.Template?.FindName("AnchorPath", miFilter) as FrameworkElement;
                if (anchorPath != null)
                {
                    // The top pointer is Hidden for side openings, so it keeps its layout space,
                    // Collapsed when the popup opened above, and Visible otherwise.
                    anchorPath.Visibility = openedSide
                        ? Visibility.Hidden
                        : (openedAbove ? Visibility.Collapsed : Visibility.Visible);
                    anchorPath.Margin = new Thickness(anchorX, 0, 0, -2);
                }

                var bottomAnchorPath = miFilter.Template?.FindName("BottomAnchorPath", miFilter) as FrameworkElement;
                if (bottomAnchorPath != null)
                {
                    // The bottom pointer shows only when the popup opened above and not to a side.
                    // It shares the top pointer's horizontal anchor.
                    bottomAnchorPath.Visibility = (!openedSide && openedAbove) ? Visibility.Visible : Visibility.Collapsed;
                    bottomAnchorPath.Margin = new Thickness(anchorX, -2, 0, 0);
                }

                var leftAnchorPath = miFilter.Template?.FindName("LeftAnchorPath", miFilter) as FrameworkElement;
                if (leftAnchorPath != null)
                {
                    // The left and right pointers take the clamped vertical position, so they line
                    // up with the menu's centre.
                    leftAnchorPath.Visibility = openedLeft ? Visibility.Visible : Visibility.Collapsed;
                    leftAnchorPath.Margin = new Thickness(0, pointerY, -2, 0);
                }

                var rightAnchorPath = miFilter.Template?.FindName("RightAnchorPath", miFilter) as FrameworkElement;
                if (rightAnchorPath != null)
                {
                    rightAnchorPath.Visibility = openedRight ? Visibility.Visible : Visibility.Collapsed;
                    rightAnchorPath.Margin = new Thickness(-2, pointerY, 0, 0);
                }

                var popupContentBorder = miFilter.Template?.FindName("PopupContentBorder", miFilter) as FrameworkElement;
                if (popupContentBorder != null)
                {
                    // When the popup opened above, the content gets an 8-unit top margin. Every
                    // other case gets an 8-unit bottom margin.
                    popupContentBorder.Margin = openedSide
                        ? new Thickness(0, 0, 0, 8)
                        : (openedAbove ? new Thickness(0, 8, 0, 0) : new Thickness(0, 0, 0, 8));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ FilterPopup_Opened : " + ex.ToString());
            }
        }

        /// <summary>
        /// Matches each checkbox and the group selection to the stored filter sets of the visible
        /// listing, then resets the Clear All flag and recomputes the flags derived from the
        /// selection.
        /// </summary>
        private void RestoreFilterCheckBoxesFromAppliedState()
        {
            var chkOnline = GetFilterCheckBox("chkOnline");
            var chkInSession = GetFilterCheckBox("chkInSession");
            var chkOffline = GetFilterCheckBox("chkOffline");
            var chkWindows = GetFilterCheckBox("chkWindows");
            var chkMacOS = GetFilterCheckBox("chkMacOS");
            var chkLinux = GetFilterCheckBox("chkLinux");
            var chkAndroid = GetFilterCheckBox("chkAndroid");
            var chkComputer = GetFilterCheckBox("chkComputer");
            var chkMobile = GetFilterCheckBox("chkMobile");

            GetAppliedStatusOSDeviceGroupFilters(
                out HashSet<ComputerFilter> statusFilters,
                out HashSet<OSFilter> osFilters,
                out HashSet<DeviceFilter> deviceFilters,
                out HashSet<string> groupFilters);

            // A checkbox missing from the template is skipped rather than failing.
            if (chkOnline != null) chkOnline.IsChecked = statusFilters.Contains(ComputerFilter.Online);
            if (chkInSession != null) chkInSession.IsChecked = statusFilters.Contains(ComputerFilter.Insession);
            if (chkOffline != null) chkOffline.IsChecked = statusFilters.Contains(ComputerFilter.Offline);
            if (chkWindows != null) chkWindows.IsChecked = osFilters.Contains(OSFilter.Windows);
            if (chkMacOS != null) chkMacOS.IsChecked = osFilters.Contains(OSFilter.macOS);
            if (chkLinux != null) chkLinux.IsChecked = osFilters.Contains(OSFilter.Linux);
            if (chkAndroid != null) chkAndroid.IsChecked = osFilters.Contains(OSFilter.Android);
            if (chkComputer != null) chkComputer.IsChecked = deviceFilters.Contains(DeviceFilter.Computer);
            if (chkMobile != null) chkMobile.IsChecked = deviceFilters.Contains(DeviceFilter.Mobile);

            // Taken as a new set, so ticking groups in the popup changes only this pending copy
            // until Apply.
            SelectedGroupFilters = new HashSet<string>(groupFilters);
            UpdateGroupsRowHeaderText();
            _isClearAllPending = false;
            // Rebuilds the bound group items so that their ticks match the restored selection.
            RefreshCachedGroupsListWithSelection();
            UpdateIsAnyFilterOptionSelected();
        }

        /// <summary>
        /// Only writes a log line.
        /// </summary>
        private void AllComputerList_Click(object sender, RoutedEventArgs e)
        {
            Log.WriteLogFile("UpperGrid : All Computers");
        }

        /// <summary>
        /// Removes the filter at once, unlike Clear All, which waits for Apply. It unticks
        /// everything, turns off the indicator through ClearFilter, saves the current expansion as
        /// the default, and stores empty sets (the group set too, through the three-argument
        /// overload) before the list is rebuilt.
        /// </summary>
        private void FilterCloseSvg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Clear Filter");
                UncheckAllFilterCheckBoxes();
                ClearFilter();

                // Capture the current expand/collapse state as the new default state
                // BEFORE calling MapElementsAndExpandGroups(false) so the subsequent
                // FetchDefaultState call reads the updated values rather than the old ones.
                CaptureCurrentExpandedGroupsAsDefaultState();
                UpdateFilterUIList(new HashSet<ComputerFilter>(), new HashSet<OSFilter>(), new HashSet<DeviceFilter>()); // Reset global filter state and refresh view
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ FilterCloseSvg_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// The status, OS and device clicks only refresh the enable state. Nothing is applied until
        /// ApplyFilter_Click.
        /// </summary>
        private void StatusFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : StatusFilter_Click");
                UpdateIsAnyFilterOptionSelected();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ StatusFilter_Click : " + ex.ToString());
            }
        }

        private void OSFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : OSFilter_Click");
                UpdateIsAnyFilterOptionSelected();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ OSFilter_Click : " + ex.ToString());
            }
        }

        private void DeviceFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : DeviceFilter_Click");
                UpdateIsAnyFilterOptionSelected();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ DeviceFilter_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Applying the template first lets the lookup work before the menu has ever been shown.
        /// The result is null when the part is missing or is not a CheckBox.
        /// </summary>
        private CheckBox GetFilterCheckBox(string name)
        {
            miFilter.ApplyTemplate();
            return miFilter.Template?.FindName(name, miFilter) as CheckBox;
        }

        /// <summary>
        /// Picks the scheduler or the regular listing's four stored sets according to
        /// IsSchedulerUIVisible, and puts a new empty set in place of any that is null.
        /// </summary>
        private void GetAppliedStatusOSDeviceGroupFilters(
            out HashSet<ComputerFilter> statusFilters,
            out HashSet<OSFilter> osFilters,
            out HashSet<DeviceFilter> deviceFilters,
            out HashSet<string> groupFilters)
        {
            if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
            {
                statusFilters = RemotePCMainUI.GetInstance.SchedulerFilteredTypes ?? new HashSet<ComputerFilter>();
                osFilters = RemotePCMainUI.GetInstance.SchedulerOSFilteredTypes ?? new HashSet<OSFilter>();
                deviceFilters = RemotePCMainUI.GetInstance.SchedulerDeviceFilteredTypes ?? new HashSet<DeviceFilter>();
                groupFilters = RemotePCMainUI.GetInstance.SchedulerGroupFilteredTypes ?? new HashSet<string>();
            }
            else
            {
                statusFilters = RemotePCMainUI.GetInstance.FilteredTypes ?? new HashSet<ComputerFilter>();
                osFilters = RemotePCMainUI.GetInstance.OSFilteredTypes ?? new HashSet<OSFilter>();
                deviceFilters = RemotePCMainUI.GetInstance.DeviceFilteredTypes ?? new HashSet<DeviceFilter>();
                groupFilters = RemotePCMainUI.GetInstance.GroupFilteredTypes ?? new HashSet<string>();
            }
        }

        /// <summary>
        /// Any ticked checkbox or any selected group makes the result true. A checkbox that cannot
        /// be found counts as unticked.
        /// </summary>
        private void UpdateIsAnyFilterOptionSelected()
        {
            bool chkOnlineChecked = GetFilterCheckBox("chkOnline")?.IsChecked ?? false;
            bool chkInSessionChecked = GetFilterCheckBox("chkInSession")?.IsChecked ?? false;
            bool chkOfflineChecked = GetFilterCheckBox("chkOffline")?.IsChecked ?? false;
            bool chkWindowsChecked = GetFilterCheckBox("chkWindows")?.IsChecked ?? false;
            bool chkMacOSChecked = GetFilterCheckBox("chkMacOS")?.IsChecked ?? false;
            bool chkLinuxChecked = GetFilterCheckBox("chkLinux")?.IsChecked ?? false;
            bool chkAndroidChecked = GetFilterCheckBox("chkAndroid")?.IsChecked ?? false;
            bool chkComputerChecked = GetFilterCheckBox("chkComputer")?.IsChecked ?? false;
            bool chkMobileChecked = GetFilterCheckBox("chkMobile")?.IsChecked ?? false;

            bool isAnyFilterSelected = chkOnlineChecked || chkInSessionChecked || chkOfflineChecked ||
                chkWindowsChecked || chkMacOSChecked || chkLinuxChecked || chkAndroidChecked ||
                chkComputerChecked || chkMobileChecked || SelectedGroupFilters.Count > 0;

            IsAnyFilterOptionSelected = isAnyFilterSelected;
        }

        /// <summary>
        /// Takes a newly built GroupsList and marks each item selected when its TeamId is in
        /// SelectedGroupFilters. Items whose ids are not selected are unticked.
        /// </summary>
        private void RefreshCachedGroupsListWithSelection()
        {
            _cachedGroupsListWithSelection = GroupsList ?? new List<GroupModel>();
            foreach (var group in _cachedGroupsListWithSelection)
            {
                group.IsSelected = SelectedGroupFilters.Contains(group.TeamId);
            }
        }

        /// <summary>
        /// Toggles the groups sub-popup. Only when opening does it rebuild the items, clear the
        /// group search and rebind, so the list follows the current hosts each time it opens.
        /// </summary>
        private void GroupsRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                miFilter.ApplyTemplate();
                var popup = miFilter.Template?.FindName("GroupsSubPopup", miFilter) as Popup;
                if (popup != null)
                {
                    // Removing the handler before adding it leaves exactly one subscription, even
                    // though this runs on every click.
                    popup.Closed -= GroupsSubPopup_Closed;
                    popup.Closed += GroupsSubPopup_Closed;

                    if (!popup.IsOpen)
                    {
                        RefreshCachedGroupsListWithSelection();
                        var txtGroupSearch = miFilter.Template?.FindName("txtGroupSearch", miFilter) as TextBox;
                        if (txtGroupSearch != null)
                        {
                            txtGroupSearch.Text = string.Empty;
                        }

                        var icGroups = miFilter.Template?.FindName("icGroups", miFilter) as ItemsControl;
                        if (icGroups != null)
                        {
                            icGroups.ItemsSource = _cachedGroupsListWithSelection;
                            UpdateNoGroupsFoundVisibility(icGroups);
                        }
                    }
                    popup.IsOpen = !popup.IsOpen;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ GroupsRow_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Mouse.GetPosition is relative to the main popup's child, so the hit test is a rectangle
        /// at (0,0) with that child's size. For example, a point at (230, 40) against a 210x300
        /// child is outside, and the main menu closes.
        /// </summary>
        private void GroupsSubPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                // When the submenu closes, check if the mouse is hovering over the main menu.
                // If not, collapse the main menu as well to reflect correct hover/open state.
                var popupMain = miFilter.Template?.FindName("SubMenuPopup", miFilter) as Popup;
                if (popupMain != null && popupMain.IsOpen)
                {
                    if (popupMain.Child is FrameworkElement mainPopupChild)
                    {
                        // Get the mouse position relative to the popup
                        Point mousePosition = Mouse.GetPosition(mainPopupChild);
                        Rect popupMainRect = new Rect(0, 0, mainPopupChild.ActualWidth, mainPopupChild.ActualHeight);

                        bool isMouseOverPopupDivset = popupMainRect.Contains(mousePosition);

                        // If the mouse is not over the content panel, close the main menu
                        if (!isMouseOverPopupDivset)
                        {
                            miFilter.IsSubmenuOpen = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ GroupsSubPopup_Closed : " + ex.ToString());
            }
        }

        /// <summary>
        /// Narrows the cached group items to those whose TeamName contains the search text,
        /// ignoring case. The ticks live on the items themselves, so they survive narrowing and
        /// then widening the search.
        /// </summary>
        private void GroupSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Whitespace-only input is ignored, following the same rule as the main search
                // box.
                if (sender is TextBox tbSearch && String.IsNullOrEmpty(tbSearch.Text.Trim()) && tbSearch.Text.Length > 0)
                {
                    Mouse.OverrideCursor = null;
                    return;
                }

                if (sender == null)
                {
                    e.Handled = true;
                }

                miFilter.ApplyTemplate();
                var txtGroupSearch = miFilter.Template?.FindName("txtGroupSearch", miFilter) as TextBox;
                if (txtGroupSearch == null) return;

                var icGroups = miFilter.Template?.FindName("icGroups", miFilter) as ItemsControl;
                if (icGroups == null) return;

                string groupSearchText = txtGroupSearch.Text.Trim().ToLower();
                Log.WriteLogFile("UpperGrid : GroupSearch : " + groupSearchText);

                if (string.IsNullOrEmpty(groupSearchText))
                {
                    icGroups.ItemsSource = _cachedGroupsListWithSelection;
                }
                else
                {
                    // A group with a null or empty TeamName never matches a non-empty search. For
                    // example, "eng" matches "Engineering" and "Sales Engineering".
                    icGroups.ItemsSource = _cachedGroupsListWithSelection?.Where(x =>
                        !string.IsNullOrEmpty(x.TeamName) && x.TeamName.ToLower().Contains(groupSearchText)).ToList();
                }

                // Shows the clear button while search text exists and the magnifier image
                // otherwise. Nothing changes if either part cannot be found.
                var imgGroupSearch = miFilter.Template?.FindName("imgGroupSearch", miFilter) as Image;
                if (imgGroupSearch != null)
                {
                    var btnGroupSearchClear = miFilter.Template?.FindName("btnGroupSearchClear", miFilter) as Button;
                    if (btnGroupSearchClear != null)
                    {
                        if (!String.IsNullOrEmpty(groupSearchText))
                        {
                            btnGroupSearchClear.Visibility = Visibility.Visible;
                            imgGroupSearch.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            btnGroupSearchClear.Visibility = Visibility.Collapsed;
                            imgGroupSearch.Visibility = Visibility.Visible;
                        }
                    }
                }
                // Runs after ItemsSource has been replaced, so the empty-result text matches the
                // new item count.
                UpdateNoGroupsFoundVisibility(icGroups);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ GroupSearch_TextChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Measures the text with FormattedText in the block's own font, so the width matches what
        /// is drawn, and shows a tooltip only when it exceeds MaxWidth. Both values are rounded to
        /// 2 decimals: 180.456 against 150 shows the tooltip. An infinite MaxWidth never triggers
        /// it.
        /// </summary>
        private void GroupNameTextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (sender is TextBlock element)
                {
                    Typeface typeface = new Typeface(element.FontFamily, element.FontStyle, element.FontWeight, element.FontStretch);
                    var formattedText = new FormattedText(element.Text, System.Threading.Thread.CurrentThread.CurrentCulture, element.FlowDirection, typeface, element.FontSize, element.Foreground);
                    double actualWidth = System.Math.Round(formattedText.Width, 2);
                    double maxWidth = System.Math.Round(element.MaxWidth, 2);

                    if (actualWidth > maxWidth)
                    {
                        // The tooltip is opened right away instead of after the normal hover
                        // delay. MouseLeave closes it and removes it.
                        element.ToolTip = new ToolTip
                        {
                            Content = element.Text,
                            PlacementTarget = element,
                            IsOpen = true
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ GroupNameTextBlock_MouseEnter : " + ex.ToString());
            }
        }

        private void GroupNameTextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (sender is TextBlock element)
                {
                    // Only a ToolTip object is closed and cleared here, and any other tooltip
                    // content is left as it is.
                    if (element.ToolTip is ToolTip toolTip)
                    {
                        toolTip.IsOpen = false;
                        element.ToolTip = null;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ GroupNameTextBlock_MouseLeave : " + ex.ToString());
            }
        }

        /// <summary>
        /// Emptying the text raises GroupSearch_TextChanged, which puts the full cached list back.
        /// </summary>
        private void btnGroupSearchClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var txtGroupSearch = miFilter.Template?.FindName("txtGroupSearch", miFilter) as TextBox;
                if (txtGroupSearch != null)
                {
                    txtGroupSearch.Text = string.Empty;
                    txtGroupSearch.Focus();
                }
                e.Handled = true;
                Log.WriteLogFile("UpperGrid : Clear Group Search");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ btnGroupSearchClear_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// When the items control has no items, txtNoGroupsFound is shown and the control is
        /// hidden, and the reverse when it has items. Nothing changes when txtNoGroupsFound is
        /// missing.
        /// </summary>
        private void UpdateNoGroupsFoundVisibility(ItemsControl icGroups)
        {
            var txtNoGroupsFound = miFilter.Template?.FindName("txtNoGroupsFound", miFilter) as TextBlock;
            if (txtNoGroupsFound != null)
            {
                bool hasVisibleGroups = (icGroups?.Items != null) && icGroups.Items.Count > 0;
                txtNoGroupsFound.Visibility = hasVisibleGroups ? Visibility.Collapsed : Visibility.Visible;
                icGroups.Visibility = hasVisibleGroups ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The checkbox's DataContext is its GroupModel row, so its TeamId (a composite key in the
        /// scheduler view) is added to or removed from the pending selection. Being a HashSet, the
        /// selection ignores a repeated add.
        /// </summary>
        private void GroupFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : GroupFilter_Click");
                var cb = sender as CheckBox;
                if (cb != null)
                {
                    var groupModel = cb.DataContext as GroupModel;
                    if (groupModel != null)
                    {
                        if (cb.IsChecked == true)
                        {
                            SelectedGroupFilters.Add(groupModel.TeamId);
                        }
                        else
                        {
                            SelectedGroupFilters.Remove(groupModel.TeamId);
                        }

                        UpdateGroupsRowHeaderText();
                        UpdateIsAnyFilterOptionSelected();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ GroupFilter_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// For example, 3 selected gives "Groups (3)" and IsGroupFilterApplied true, while 0
        /// selected gives "Groups" and false.
        /// </summary>
        private void UpdateGroupsRowHeaderText()
        {
            GroupsRowHeaderText = SelectedGroupFilters.Count > 0
                ? $"Groups ({SelectedGroupFilters.Count})"
                : "Groups";
            IsGroupFilterApplied = SelectedGroupFilters.Count > 0;
        }


        /// <summary>
        /// Removes a specific group from the applied filter and refreshes the view.
        /// Called from the main grid when a group header is clicked while a filter is applied.
        /// </summary>
        /// <param name="teamId">The team ID of the group to remove from filters</param>
        public void RemoveGroupFromAppliedFilter(string teamId)
        {
            try
            {
                if (string.IsNullOrEmpty(teamId))
                    return;

                // Remove from local selected state
                bool wasSelected = SelectedGroupFilters.Remove(teamId);

                // Remove from the global filter state of the listing shown
                GetAppliedStatusOSDeviceGroupFilters(out var statusFilters, out var osFilters, out var deviceFilters, out var groupFilters);
                // The set is handed back to UpdateFilterUIList below, so the removal reaches the
                // stored group filter.
                bool wasInGlobalFilter = groupFilters.Remove(teamId);

                // Remove the group from the cached groups list
                var groupToRemove = _cachedGroupsListWithSelection?.FirstOrDefault(x => x.TeamId == teamId);
                if (groupToRemove != null)
                {
                    // The group also leaves the popup's item list, not just the selection.
                    _cachedGroupsListWithSelection.Remove(groupToRemove);
                }

                // Refresh the UI if group filter state changed
                if (wasSelected || groupToRemove != null)
                {
                    UpdateGroupsRowHeaderText();
                    UpdateIsAnyFilterOptionSelected();

                    // Refresh the popup content if it's open
                    miFilter.ApplyTemplate();
                    var icGroups = miFilter.Template?.FindName("icGroups", miFilter) as ItemsControl;
                    if (icGroups != null)
                    {
                        // Assigning null first makes the control rebuild its items even though the
                        // same list instance is assigned again. Reassigning the same reference
                        // alone does not refresh a plain List.
                        icGroups.ItemsSource = null; // Force refresh
                        icGroups.ItemsSource = _cachedGroupsListWithSelection;
                        UpdateNoGroupsFoundVisibility(icGroups);
                    }
                }

                // Apply the filter to update the view
                if (wasInGlobalFilter)
                {
                    // Recomputed from the selection that is left, because the removed group may
                    // have been the last one.
                    IsGroupFilterApplied = SelectedGroupFilters.Count > 0;

                    // Re-apply filter state and refresh view once.
                    UpdateFilterUIList(statusFilters, osFilters, deviceFilters, groupFilters);

                    // If removing the group leaves default filters and no search, the filter
                    // indicator turns off. Otherwise it keeps its value.
                    if (RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter() && string.IsNullOrEmpty(Searchtext))
                    {
                        IsFilterApplied = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ RemoveGroupFromAppliedFilter : " + ex.ToString());
            }
        }

        // Clear all filters in one action
        private void ClearAllFilters_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : ClearAllFilters_MouseLeftButtonDown");
                // Clears only the popup's ticks and the pending group selection. The stored filter
                // and the listing stay as they are.
                UncheckAllFilterCheckBoxes();

                // Flag that Clear All was executed — do NOT call ClearFilter() or
                // CaptureCurrentExpandedGroupsAsDefaultState() here.
                // State reset + re-render will happen on Apply Changes.
                _isClearAllPending = true;
                // Raised by hand because _isClearAllPending is a plain field. Without this,
                // IsFilterActionEnabled would keep its old value and Apply could stay disabled
                // while nothing is ticked.
                OnPropertyChanged("IsFilterActionEnabled");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ClearAllFilters_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Unticks every filter checkbox, empties the pending group selection and clears IsSelected
        /// on each bound group item. The final recompute leaves IsAnyFilterOptionSelected false.
        /// </summary>
        private void UncheckAllFilterCheckBoxes()
        {
            var chkOnline = GetFilterCheckBox("chkOnline");
            var chkInSession = GetFilterCheckBox("chkInSession");
            var chkOffline = GetFilterCheckBox("chkOffline");
            var chkWindows = GetFilterCheckBox("chkWindows");
            var chkMacOS = GetFilterCheckBox("chkMacOS");
            var chkLinux = GetFilterCheckBox("chkLinux");
            var chkAndroid = GetFilterCheckBox("chkAndroid");
            var chkComputer = GetFilterCheckBox("chkComputer");
            var chkMobile = GetFilterCheckBox("chkMobile");

            if (chkOnline != null) chkOnline.IsChecked = false;
            if (chkInSession != null) chkInSession.IsChecked = false;
            if (chkOffline != null) chkOffline.IsChecked = false;
            if (chkWindows != null) chkWindows.IsChecked = false;
            if (chkMacOS != null) chkMacOS.IsChecked = false;
            if (chkLinux != null) chkLinux.IsChecked = false;
            if (chkAndroid != null) chkAndroid.IsChecked = false;
            if (chkComputer != null) chkComputer.IsChecked = false;
            if (chkMobile != null) chkMobile.IsChecked = false;

            SelectedGroupFilters.Clear();
            UpdateGroupsRowHeaderText();

            // Uncheck all Group checkboxes
            foreach (var group in _cachedGroupsListWithSelection)
            {
                group.IsSelected = false;
            }

            UpdateIsAnyFilterOptionSelected();
        }

        /// <summary>
        /// Captures the current IsGroupExpanded state as the new default/base state.
        /// Must be called BEFORE MapElementsAndExpandGroups(false) on all reset paths
        /// so that FetchDefaultState* reads the freshly updated values.
        /// </summary>
        private void CaptureCurrentExpandedGroupsAsDefaultState()
        {
            if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                {
                    foreach (var item in RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler)
                    {
                        // Adding and removing row by row changes the saved set in place, so groups
                        // missing from the current rows keep their earlier saved state.
                        if (item.IsGroupExpanded)
                            ExpandedScheduleGroupsDuringDefaultState.Add(item.ResourceSchedulerUid);
                        else
                            ExpandedScheduleGroupsDuringDefaultState.Remove(item.ResourceSchedulerUid);
                    }
                }
                // Setting the default flag makes the next rebuild restore this set instead of
                // saving over it.
                IsScheduleListingDeafultState = true;
            }
            else
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColData != null)
                {
                    foreach (var item in RemotePCMainUI.GetInstance.RemoteHostObsColData)
                    {
                        if (item.IsGroupExpanded)
                            ExpandedGroupsDuringDefaultState.Add(item.GroupInfo);
                        else
                            ExpandedGroupsDuringDefaultState.Remove(item.GroupInfo);
                    }
                }
                IsListingDeafultState = true;
            }
        }

        /// <summary>
        /// Turns the popup's ticks into the applied filter of the visible listing. It builds the
        /// three enum sets and a copy of the group selection, sets or clears IsFilterApplied,
        /// stores everything through UpdateFilterUIList (which rebuilds the list on a thread), and
        /// closes the menu.
        /// </summary>
        private void ApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : ApplyFilter_Click");
                HashSet<ComputerFilter> filterTypes = new HashSet<ComputerFilter>();
                HashSet<OSFilter> osFilterTypes = new HashSet<OSFilter>();
                HashSet<DeviceFilter> deviceFilterTypes = new HashSet<DeviceFilter>();

                // Collect all checked status filters
                var chkOnline = GetFilterCheckBox("chkOnline");
                var chkInSession = GetFilterCheckBox("chkInSession");
                var chkOffline = GetFilterCheckBox("chkOffline");
                var chkWindows = GetFilterCheckBox("chkWindows");
                var chkMacOS = GetFilterCheckBox("chkMacOS");
                var chkLinux = GetFilterCheckBox("chkLinux");
                var chkAndroid = GetFilterCheckBox("chkAndroid");
                var chkComputer = GetFilterCheckBox("chkComputer");
                var chkMobile = GetFilterCheckBox("chkMobile");

                if (chkOnline?.IsChecked == true)
                    filterTypes.Add(ComputerFilter.Online);
                if (chkInSession?.IsChecked == true)
                    filterTypes.Add(ComputerFilter.Insession);
                if (chkOffline?.IsChecked == true)
                    filterTypes.Add(ComputerFilter.Offline);
                if (chkWindows?.IsChecked == true)
                    osFilterTypes.Add(OSFilter.Windows);
                if (chkMacOS?.IsChecked == true)
                    osFilterTypes.Add(OSFilter.macOS);
                if (chkLinux?.IsChecked == true)
                    osFilterTypes.Add(OSFilter.Linux);
                if (chkAndroid?.IsChecked == true)
                    osFilterTypes.Add(OSFilter.Android);
                if (chkComputer?.IsChecked == true)
                    deviceFilterTypes.Add(DeviceFilter.Computer);
                if (chkMobile?.IsChecked == true)
                    deviceFilterTypes.Add(DeviceFilter.Mobile);

                // Get selected group filters
                var groupFilterTypes = new HashSet<string>(SelectedGroupFilters);

                // Clear Clear All pending state since Apply was pressed
                _isClearAllPending = false;

                // Check if all filter options are unchecked
                bool isDefaultFilter = filterTypes.Count == 0 && osFilterTypes.Count == 0 && deviceFilterTypes.Count == 0 && groupFilterTypes.Count == 0;

                // With nothing ticked, ClearFilter turns off the indicator and sets IsFreshLogin,
                // so the next switch into the scheduler listing expands its first group.
                if (isDefaultFilter)
                {
                    ClearFilter();
                }
                else
                {
                    // Filters are applied
                    IsFilterApplied = true;
                }

                // Update the global filter state and UI
                UpdateFilterUIList(filterTypes, osFilterTypes, deviceFilterTypes, groupFilterTypes);

                // Closing the submenu raises the popup's Closed handler, which records the close
                // time used by MiFilter_Click.
                miFilter.IsSubmenuOpen = false;

                // Ensure keyboard navigation/focus is released, so a subsequent
                // click on the menu does not just highlight the "Filter" item
                ReleaseFilterMenuCapture();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ApplyFilter_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Queued at Input priority instead of run at once, so it runs after the current input
        /// event has been handled. Errors inside the queued work are logged on their own.
        /// </summary>
        private void ReleaseFilterMenuCapture()
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Capture is released only when some element holds it, and keyboard focus
                        // is cleared only when it sits inside the filter menu.
                        if (Mouse.Captured != null)
                        {
                            Mouse.Capture(null);
                        }

                        if (menuFilter.IsKeyboardFocusWithin)
                        {
                            Keyboard.ClearFocus();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("UpperGrid : E @ ReleaseFilterMenuCapture (dispatcher) : " + ex.ToString());
                    }
                }), DispatcherPriority.Input);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ReleaseFilterMenuCapture : " + ex.ToString());
            }
        }

        /// <summary>
        /// Prepares the overflow menu before it shows: Expand or Collapse according to the current
        /// expansion, desktop sharing according to the account setting, and the separator only when
        /// group creation is visible. RefreshMoreOptionsMenuState also calls this with null
        /// arguments.
        /// </summary>
        private void imgMoreOption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool isGroupsInExpandedState = false;
                // For users flagged User, IsGroupsExists is not recomputed and keeps its last
                // value, and the expansion test stays false.
                if (!RemotePCMainUI.GetInstance.ObjUt.User)
                {
                    if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                    {
                        IsGroupsExists = (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0);
                        isGroupsInExpandedState = RemotePCMainUI.GetInstance.IsSchedulerGroupsInExpandedState();
                    }
                    else
                    {
                        IsGroupsExists = (RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0);
                        isGroupsInExpandedState = RemotePCMainUI.GetInstance.IsGroupsInExpandedState();
                    }
                }
                if (IsGroupsExists)
                {
                    if (isGroupsInExpandedState)
                    {
                        miExpand.Visibility = Visibility.Collapsed;
                        miCollapse.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        miCollapse.Visibility = Visibility.Collapsed;
                        miExpand.Visibility = Visibility.Visible;
                    }

                    // When group creation is hidden, the flag is forced to false after the Expand
                    // and Collapse items have been set.
                    if (miCreateGroup.Visibility == Visibility.Collapsed)
                    {
                        IsGroupsExists = false;
                    }
                }
                else
                {
                    miCollapse.Visibility = Visibility.Collapsed;
                    miExpand.Visibility = Visibility.Collapsed;
                }

                // Hidden when the configuration read of "AccountStatus" and "General Settings"
                // returns "S". MoreOptionsSwitch uses the same test for spShareMyDesktop.
                miShareMyDesktop.Visibility = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings") == "S" ? Visibility.Collapsed : Visibility.Visible;

                // The separator follows only the Create Group item's visibility.
                MoreOptionsSeparator.Visibility = miCreateGroup.Visibility == Visibility.Visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ imgMoreOption_MouseDown : " + ex.ToString());
            }
        }

        private void ScheduleAccessDropDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Order of steps: the label flips first, IsFilterApplied is taken from the
                // scheduler's stored sets, and then the switch thread flips IsSchedulerUIVisible
                // and rebuilds. The early return inside SwitchMenuFromRemoteToScheduleAccess does
                // not stop the two later steps.
                SwitchMenuFromRemoteToScheduleAccess();
                UpdateIsFilterAppliedForListing(isSchedulerListing: true);
                LaunchRegularToScheduleSwitchThread(isSwitchToRemote: false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ScheduleAccessDropDown_Click : " + ex.ToString());
            }
        }

        private void RemoteAccessDropDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var menu = menuRemoteAccess;
                menu.ApplyTemplate();
                var labelContent = menu.Template.FindName("AccessInstantLabelContent", menu) as TextBlock;
                if (labelContent != null)
                {
                    // Already on remote access, so the handler returns without starting a switch.
                    if (labelContent.Text == GalviRio.Properties.strings.String_RemoteAccess)
                    {
                        return;
                    }
                    else
                    {
                        labelContent.Text = GalviRio.Properties.strings.String_RemoteAccess;
                        miScheduleAccess.Visibility = Visibility.Visible;
                        miRemoteAccess.Visibility = Visibility.Collapsed;
                    }
                }
                UpdateIsFilterAppliedForListing(isSchedulerListing: false);
                LaunchRegularToScheduleSwitchThread(isSwitchToRemote: true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ RemoteAccessDropDown_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// True when any of the chosen listing's four stored sets has items. A null set counts as
        /// empty, because null?.Count &gt; 0 is false.
        /// </summary>
        private void UpdateIsFilterAppliedForListing(bool isSchedulerListing)
        {
            IsFilterApplied = isSchedulerListing
                ? (RemotePCMainUI.GetInstance.SchedulerFilteredTypes?.Count > 0 ||
                   RemotePCMainUI.GetInstance.SchedulerOSFilteredTypes?.Count > 0 ||
                   RemotePCMainUI.GetInstance.SchedulerDeviceFilteredTypes?.Count > 0 ||
                   RemotePCMainUI.GetInstance.SchedulerGroupFilteredTypes?.Count > 0)
                : (RemotePCMainUI.GetInstance.FilteredTypes?.Count > 0 ||
                   RemotePCMainUI.GetInstance.OSFilteredTypes?.Count > 0 ||
                   RemotePCMainUI.GetInstance.DeviceFilteredTypes?.Count > 0 ||
                   RemotePCMainUI.GetInstance.GroupFilteredTypes?.Count > 0);
        }


        /// <summary>
        /// Re-evaluates both width-dependent layouts. LoadMoreMenu also calls this with null
        /// arguments.
        /// </summary>
        private void UpperGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                MoreOptionsSwitch();
                AttendedAccessSwitch();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ UpperGrid_SizeChanged : " + ex.ToString());
            }
        }

        #region "Thread Functions"
        /// <summary>
        /// Runs on the search thread. It publishes Searchtext to the main UI, then rebuilds the
        /// listing and expands every group whenever a search or a non-default filter is in force.
        /// An aborted search ends without a log entry.
        /// </summary>
        private void ProcessSearchInThread()
        {
            try
            {
                RemotePCMainUI.GetInstance.SearchText = Searchtext;
                Log.WriteLogFile("UpperGrid : Run Search : " + Searchtext);
                bool isExpandGroups = !String.IsNullOrEmpty(Searchtext) || !RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter();
                MapElementsAndExpandGroups(isExpandGroups);
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ProcessSearchInThread [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// This overload stores an empty group set, so calling it also removes any group filter.
        /// </summary>
        private void UpdateFilterUIList(HashSet<ComputerFilter> filterTypes, HashSet<OSFilter> osFilterTypes, HashSet<DeviceFilter> deviceFilterTypes)
        {
            UpdateFilterUIList(filterTypes, osFilterTypes, deviceFilterTypes, new HashSet<string>());
        }

        /// <summary>
        /// Stores the four sets in the visible listing's fields, putting empty sets in place of
        /// nulls. It then aborts any live FilterThread, ignoring failures, and starts a new STA
        /// thread running ProccessFilterInThread.
        /// </summary>
        private void UpdateFilterUIList(HashSet<ComputerFilter> filterTypes, HashSet<OSFilter> osFilterTypes, HashSet<DeviceFilter> deviceFilterTypes, HashSet<string> groupFilterTypes)
        {
            try
            {
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    RemotePCMainUI.GetInstance.SchedulerFilteredTypes = filterTypes ?? new HashSet<ComputerFilter>();
                    RemotePCMainUI.GetInstance.SchedulerOSFilteredTypes = osFilterTypes ?? new HashSet<OSFilter>();
                    RemotePCMainUI.GetInstance.SchedulerDeviceFilteredTypes = deviceFilterTypes ?? new HashSet<DeviceFilter>();
                    RemotePCMainUI.GetInstance.SchedulerGroupFilteredTypes = groupFilterTypes ?? new HashSet<string>();
                }
                else
                {
                    RemotePCMainUI.GetInstance.FilteredTypes = filterTypes ?? new HashSet<ComputerFilter>();
                    RemotePCMainUI.GetInstance.OSFilteredTypes = osFilterTypes ?? new HashSet<OSFilter>();
                    RemotePCMainUI.GetInstance.DeviceFilteredTypes = deviceFilterTypes ?? new HashSet<DeviceFilter>();
                    RemotePCMainUI.GetInstance.GroupFilteredTypes = groupFilterTypes ?? new HashSet<string>();
                }

                // Launch filter thread
                try { if (RemotePCMainUI.GetInstance.FilterThread != null && RemotePCMainUI.GetInstance.FilterThread.IsAlive) RemotePCMainUI.GetInstance.FilterThread.Abort(); }
                catch (Exception) { }
                // Create the thread and provide the thread procedure
                RemotePCMainUI.GetInstance.FilterThread = new Thread(() => { ProccessFilterInThread(); });
                // Start the thread
                RemotePCMainUI.GetInstance.FilterThread.SetApartmentState(ApartmentState.STA);
                // The apartment state is set before Start, because it cannot be changed once the
                // thread is running.
                RemotePCMainUI.GetInstance.FilterThread.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ UpdateFilterUIList : " + ex.ToString());
            }
        }

        /// <summary>
        /// Does the same default-state bookkeeping as txtSearch_TextChanged, here after a filter
        /// change. Leaving the default state saves the expansion, returning to it restores the
        /// saved groups, and any active search or filter expands all groups.
        /// </summary>
        private void ProccessFilterInThread()
        {
            try
            {
                // By De Morgan this is the search thread's test: groups expand unless the filter
                // is default and the search is empty.
                bool isExpandGroups = !(RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter() && String.IsNullOrEmpty(Searchtext));
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    if (String.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter())
                    {
                        IsScheduleListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedScheduleGroups();
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter())
                    {
                        IsListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedGroups();
                    }
                }

                MapElementsAndExpandGroups(isExpandGroups);
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ProccessFilterInThread [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Rebuilds the visible listing from its mapping singleton off the UI thread and sets the
        /// expansion. It then swaps in a new ObservableCollection on the UI thread and refreshes
        /// the toolbar buttons.
        /// </summary>
        private void MapElementsAndExpandGroups(bool isExpandGroups)
        {
            try
            {
                // Host selection is cleared on the calling thread before each rebuild.
                RemotePCMainUI.GetInstance.DeselectAllHostItems();
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    var mapppedGroups = SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup();
                    if (isExpandGroups)
                    {
                        // Expansion is only ever switched on here. A group that neither rule
                        // expands keeps the IsGroupExpanded value the mapping returned.
                        mapppedGroups.ForEach(x => x.IsGroupExpanded = true);
                    }
                    // In the default state, saved groups are expanded again. For example, saved
                    // {A, C} with rows A, B and C expands A and C.
                    if (IsScheduleListingDeafultState)
                    {
                        foreach (var item in mapppedGroups)
                        {
                            if (ExpandedScheduleGroupsDuringDefaultState.Contains(item.ResourceSchedulerUid))
                            {
                                item.IsGroupExpanded = true;
                            }
                        }
                    }

                    // Ensure UI thread execution
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // Dispatcher.Invoke blocks this worker until the UI thread has applied the
                        // collection. When Application.Current is null, nothing is published.
                        RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler = new ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                        UpdateExpandCollapseBtn();
                    });
                }
                else
                {
                    var mapppedGroups = MappingElements.GetInstance.MapComputersToGroups();
                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => x.IsGroupExpanded = true);
                    }
                    if (IsListingDeafultState)
                    {
                        foreach (var item in mapppedGroups)
                        {
                            if (ExpandedGroupsDuringDefaultState.Contains(item.GroupInfo))
                            {
                                item.IsGroupExpanded = true;
                            }
                        }
                    }

                    // Ensure UI thread execution
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColData = new ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                        UpdateExpandCollapseBtn();
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ MapElementsAndExpandGroups [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Saves the expansion only while the default flag is still set, then clears the flag.
        /// Repeated calls during a search therefore keep the first save and do not capture the
        /// all-expanded search view.
        /// </summary>
        private void FetchDefaultStateExpandedGroups()
        {
            if (IsListingDeafultState)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColData != null)
                {
                    ExpandedGroupsDuringDefaultState = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColData.Where(x => x.IsGroupExpanded).Select(y => y.GroupInfo));
                }
                else
                {
                    ExpandedGroupsDuringDefaultState = new HashSet<string>();
                }
            }
            IsListingDeafultState = false;
        }


        /// <summary>
        /// The scheduler counterpart of FetchDefaultStateExpandedGroups, keyed by
        /// ResourceSchedulerUid. It follows the same save-once rule.
        /// </summary>
        private void FetchDefaultStateExpandedScheduleGroups()
        {
            if (IsScheduleListingDeafultState)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                {
                    ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Where(x => x.IsGroupExpanded)?.Select(y => y.ResourceSchedulerUid));
                }
                else
                {
                    ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
                }
            }
            IsScheduleListingDeafultState = false;
        }

        /// <summary>
        /// Restarts the switch thread in the main UI's RemoteToScheduleSwitchThread field. A failed
        /// abort is ignored, and a new STA thread is started either way.
        /// </summary>
        public void LaunchRegularToScheduleSwitchThread(bool isSwitchToRemote)
        {
            try
            {
                if (RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread != null && RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.IsAlive) 
                    RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.Abort();
            }
            catch (Exception) { }
            // Create the thread and provide the thread procedure
            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread = new Thread(() => { RegularToScheduleSwitchThread(isSwitchToRemote); });
            // Start the thread
            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.SetApartmentState(ApartmentState.STA);
            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.Start();
        }

        /// <summary>
        /// Flips the visible listing and decides how the listing being entered is expanded. Default
        /// criteria restore its default save. Criteria unchanged since the last switch keep the
        /// groups it had expanded before. Changed non-default criteria expand all groups.
        /// </summary>
        private void RegularToScheduleSwitchThread(bool isSwitchToRemote)
        {
            try
            {
                if (isSwitchToRemote)
                {
                    // Saves the listing being left, if it was in its default state, before
                    // IsSchedulerUIVisible flips.
                    FetchDefaultStateExpandedScheduleGroups();

                    bool isExpandGroups = false;
                    bool isRetainsExpandGroups = false;

                    RemotePCMainUI.GetInstance.IsSchedulerUIVisible = false;

                    // Compares the criteria recorded at the last switch with the regular listing's
                    // stored sets and SearchText. SetEquals throws on a null argument, and the
                    // catch then ends the switch without a rebuild.
                    if (PreviousFilter.SetEquals(RemotePCMainUI.GetInstance.FilteredTypes) && PreviousOSFilters.SetEquals(RemotePCMainUI.GetInstance.OSFilteredTypes) && PreviousDeviceFilters.SetEquals(RemotePCMainUI.GetInstance.DeviceFilteredTypes) && PreviousGroupFilters.SetEquals(RemotePCMainUI.GetInstance.GroupFilteredTypes) && PreviousSearch == RemotePCMainUI.GetInstance.SearchText)
                    {
                        if (String.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter())
                        {
                            IsListingDeafultState = true;
                        }
                        else
                        {
                            // Same non-default criteria as last time, so
                            // SwitchMapElementsAndExpandGroups restores the groups saved when this
                            // listing was left.
                            isRetainsExpandGroups = true;
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter())
                        {
                            IsListingDeafultState = true;
                        }
                        else
                        {
                            isExpandGroups = true;
                        }
                    }

                    // Records the current criteria for the next switch's comparison.
                    PreviousFilter = new HashSet<ComputerFilter>(RemotePCMainUI.GetInstance.FilteredTypes);
                    PreviousOSFilters = new HashSet<OSFilter>(RemotePCMainUI.GetInstance.OSFilteredTypes);
                    PreviousDeviceFilters = new HashSet<DeviceFilter>(RemotePCMainUI.GetInstance.DeviceFilteredTypes);
                    PreviousGroupFilters = new HashSet<string>(RemotePCMainUI.GetInstance.GroupFilteredTypes);
                    PreviousSearch = RemotePCMainUI.GetInstance.SearchText;
                    // Saves the expansion of the listing being left, so it can be restored when
                    // this view is entered again.
                    if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                    {
                        PrevioussExpandedScheduleGroups = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler.Where(x => x.IsGroupExpanded).Select(x => x.ResourceSchedulerUid));
                    }

                    SwitchMapElementsAndExpandGroups(isExpandGroups, isRetainsExpandGroups);
                }
                else
                {
                    // Same flow in the other direction: the regular listing is saved and the
                    // scheduler listing is entered.
                    FetchDefaultStateExpandedGroups();
                    bool isExpandGroups = false;
                    bool isRetainsExpandGroups = false;

                    RemotePCMainUI.GetInstance.IsSchedulerUIVisible = true;

                    if (PreviousFilter.SetEquals(RemotePCMainUI.GetInstance.FilteredTypes) && PreviousOSFilters.SetEquals(RemotePCMainUI.GetInstance.OSFilteredTypes) && PreviousDeviceFilters.SetEquals(RemotePCMainUI.GetInstance.DeviceFilteredTypes) && PreviousGroupFilters.SetEquals(RemotePCMainUI.GetInstance.GroupFilteredTypes) && PreviousSearch == RemotePCMainUI.GetInstance.SearchText)
                    {
                        if (String.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter())
                        {
                            IsScheduleListingDeafultState = true;
                        }
                        else
                        {
                            isRetainsExpandGroups = true;
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.GetSearchPatternAndType().IsDefaultFilter())
                        {
                            IsScheduleListingDeafultState = true;
                        }
                        else
                        {
                            isExpandGroups = true;
                        }
                    }

                    PreviousFilter = new HashSet<ComputerFilter>(RemotePCMainUI.GetInstance.FilteredTypes);
                    PreviousOSFilters = new HashSet<OSFilter>(RemotePCMainUI.GetInstance.OSFilteredTypes);
                    PreviousDeviceFilters = new HashSet<DeviceFilter>(RemotePCMainUI.GetInstance.DeviceFilteredTypes);
                    PreviousGroupFilters = new HashSet<string>(RemotePCMainUI.GetInstance.GroupFilteredTypes);
                    PreviousSearch = RemotePCMainUI.GetInstance.SearchText;
                    if (RemotePCMainUI.GetInstance.RemoteHostObsColData != null)
                    {
                        PrevioussExpandedGroups = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColData.Where(x => x.IsGroupExpanded).Select(x => x.GroupInfo));
                    }

                    SwitchMapElementsAndExpandGroups(isExpandGroups, isRetainsExpandGroups);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ RegularToScheduleSwitchThread : " + ex.ToString());
            }
        }

        /// <summary>
        /// Works like MapElementsAndExpandGroups with one more rule: outside the default state,
        /// isRetainsExpandGroups re-expands the groups saved when this listing was last left. Only
        /// the scheduler branch reads IsFreshLogin.
        /// </summary>
        private void SwitchMapElementsAndExpandGroups(bool isExpandGroups, bool isRetainsExpandGroups)
        {
            try
            {
                RemotePCMainUI.GetInstance.DeselectAllHostItems();
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    var mapppedGroups = SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup();

                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => x.IsGroupExpanded = true);
                    }

                    if (IsScheduleListingDeafultState)
                    {
                        foreach (var item in mapppedGroups)
                        {
                            if (ExpandedScheduleGroupsDuringDefaultState.Contains(item.ResourceSchedulerUid))
                            {
                                item.IsGroupExpanded = true;
                            }
                        }
                    }
                    else
                    {
                        if (isRetainsExpandGroups)
                        {
                            foreach (var item in mapppedGroups)
                            {
                                if (PrevioussExpandedScheduleGroups.Contains(item.ResourceSchedulerUid))
                                {
                                    item.IsGroupExpanded = true;
                                }
                            }
                        }
                    }

                    // A pending IsFreshLogin is used up here: it is cleared and the first
                    // scheduler group is expanded. A regular-branch rebuild leaves it set.
                    if (IsFreshLogin)
                    {
                        IsFreshLogin = false;
                        var firstGroup = mapppedGroups.FirstOrDefault();
                        if (firstGroup != null)
                        {
                            firstGroup.IsGroupExpanded = true;
                        }
                    }

                    // Ensure UI thread execution
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler = new ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                        UpdateExpandCollapseBtn();
                    });
                }
                else
                {
                    var mapppedGroups = MappingElements.GetInstance.MapComputersToGroups();

                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => x.IsGroupExpanded = true);
                    }

                    if (IsListingDeafultState)
                    {
                        foreach (var item in mapppedGroups)
                        {
                            if (ExpandedGroupsDuringDefaultState.Contains(item.GroupInfo))
                            {
                                item.IsGroupExpanded = true;
                            }
                        }
                    }
                    else
                    {
                        if (isRetainsExpandGroups)
                        {
                            foreach (var item in mapppedGroups)
                            {
                                if (PrevioussExpandedGroups.Contains(item.GroupInfo))
                                {
                                    item.IsGroupExpanded = true;
                                }
                            }
                        }
                    }

                    // Ensure UI thread execution
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColData = new ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                        UpdateExpandCollapseBtn();
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ SwitchMapElementsAndExpandGroups [" + ex.ToString() + "]");
            }
        }
        #endregion
        /// <summary>
        /// Moves the attended-access menu between right and left alignment with hysteresis. It goes
        /// left when the column is under 220 wide and returns right only at 240 or more. A width of
        /// 230 keeps whichever side is current, so small resizes do not flip it back and forth.
        /// </summary>
        void AttendedAccessSwitch()
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Window currentWindow = Window.GetWindow(this);

                    //  If column width is 0, then skip the handling
                    if (colAttendedAccess.ActualWidth <= 0) return;
                    bool Isright = menuAttendedAccess.HorizontalAlignment == HorizontalAlignment.Right;
                    double minwidth = 220.0;
                    double maxWidth = 240;

                    if (Isright)
                    {
                        if (colAttendedAccess.ActualWidth < minwidth)
                        {
                            menuAttendedAccess.HorizontalAlignment = HorizontalAlignment.Left;
                        }
                    }
                    else
                    {
                        if (colAttendedAccess.ActualWidth >= maxWidth)
                        {
                            menuAttendedAccess.HorizontalAlignment = HorizontalAlignment.Right;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ AttendedAccessSwitch : " + ex.ToString());
            }
        }

        /// <summary>
        /// Chooses between inline toolbar buttons and the menuMoreOptions overflow. At a
        /// main-window width of 525 or more, or when the hosting window is maximised, the buttons
        /// show inline. Below that they collapse into the menu. Three role cases differ in whether
        /// group creation and expand/collapse appear.
        /// </summary>
        void MoreOptionsSwitch()
        {
            try
            {
                bool isStartProcessEnabled = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings") == "S";

                if (!RemotePCMainUI.GetInstance.ObjUt.User)
                {
                    // Super admins, and sub admins who are not group users, get group creation,
                    // plus Expand/Collapse when the listing has rows. The method returns after
                    // this case.
                    if (RemotePCMainUI.GetInstance.ObjUt.SuperAdmin || (RemotePCMainUI.GetInstance.ObjUt.SubAdmin && !RemotePCMainUI.GetInstance.ObjUt.GroupUser))
                    {
                        var currentWindow = Window.GetWindow(this);
                        if ((RemotePCMainUI.GetInstance.Width >= 525) || currentWindow.WindowState == WindowState.Maximized)
                        {
                            if (GroupCountCheck())
                            {
                                spExpandCollapse.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                spExpandCollapse.Visibility = Visibility.Collapsed;
                            }
                            spButton.Visibility = Visibility.Visible;
                            btnRefresh.Visibility = Visibility.Visible;
                            spCreate.Visibility = Visibility.Visible;
                            menuMoreOptions.Visibility = Visibility.Collapsed;
                            spShareMyDesktop.Visibility = isStartProcessEnabled ? Visibility.Collapsed : Visibility.Visible;
                        }
                        else
                        {
                            menuMoreOptions.Visibility = Visibility.Visible;
                            miCreateGroup.Visibility = Visibility.Visible;
                            btnRefresh.Visibility = Visibility.Collapsed;
                            spButton.Visibility = Visibility.Collapsed;
                            spShareMyDesktop.Visibility = Visibility.Collapsed;
                        }
                        return;
                    }
                }
                // Other roles not flagged User, with rows present: refresh and the button panel
                // show inline, and the creation button is hidden.
                if (!RemotePCMainUI.GetInstance.ObjUt.User && GroupCountCheck())
                {
                    var currentWindow = Window.GetWindow(this);
                    if ((RemotePCMainUI.GetInstance.Width >= 525) || currentWindow.WindowState == WindowState.Maximized)
                    {
                        menuMoreOptions.Visibility = Visibility.Collapsed;
                        spButton.Visibility = Visibility.Visible;
                        btnRefresh.Visibility = Visibility.Visible;
                        spCreate.Visibility = Visibility.Collapsed;
                        spShareMyDesktop.Visibility = isStartProcessEnabled ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        menuMoreOptions.Visibility = Visibility.Visible;
                        miCreateGroup.Visibility = Visibility.Collapsed;
                        btnRefresh.Visibility = Visibility.Collapsed;
                        spButton.Visibility = Visibility.Collapsed;
                        spShareMyDesktop.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Users flagged User, or no rows: only refresh and desktop sharing show
                    // inline. In the wide layout spCreate keeps whatever visibility it had.
                    var currentWindow = Window.GetWindow(this);
                    if ((RemotePCMainUI.GetInstance.Width >= 525) || currentWindow.WindowState == WindowState.Maximized)
                    {
                        menuMoreOptions.Visibility = Visibility.Collapsed;
                        btnRefresh.Visibility = Visibility.Visible;
                        spButton.Visibility = Visibility.Collapsed;
                        spShareMyDesktop.Visibility = isStartProcessEnabled ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        menuMoreOptions.Visibility = Visibility.Visible;
                        miCreateGroup.Visibility = Visibility.Collapsed;
                        btnRefresh.Visibility = Visibility.Collapsed;
                        spButton.Visibility = Visibility.Collapsed;
                        spShareMyDesktop.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ MoreOptionsSwitch : " + ex.ToString());
            }
        }

        /// <summary>
        /// True when the visible listing has at least one row. A null collection counts as none.
        /// </summary>
        bool GroupCountCheck()
        {
            if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0)
                {
                    return true;
                }
            }
            else if (RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0)
            {
                return true;
            }
            return false;
        }

        #region More Options

        /// <summary>
        /// Handles a MoreOptions value. An argument of another type throws InvalidCastException,
        /// which the outer catch logs. Enum values with no case do nothing.
        /// </summary>
        public void MoreOptionsOperation(object actionType)
        {
            try
            {
                switch ((MoreOptions)actionType)
                {
                    case MoreOptions.Refresh:
                        
                        try
                        {
                            // For example, with the last refresh at t=0 s, a request at t=7 s is
                            // skipped. At t=10 s the difference is not below 10 s, so the refresh
                            // runs.
                            if (DateTime.Now - _lastRefreshTime < _refreshDebouncInterval)
                            {
                                Log.WriteLogFile("Refresh skipped – debounce active (within 10 s)");
                                break;
                            }

                            // The time is recorded before RefreshList runs, so a refresh that
                            // throws still starts the 10 s gap.
                            _lastRefreshTime = DateTime.Now;
                            Log.WriteLogFile("MoreOptionsOperation, Refreshing the list");

                            RemotePCMainUI.GetInstance.RefreshList();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ MoreOptions.Refresh : " + ex.ToString());
                        }
                        break;
                    case MoreOptions.CreateGroup:
                        try
                        {
                            // return leaves the whole method, but nothing follows the switch, so
                            // it behaves like break.
                            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow()) return;
                            if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true)) return;
                            RemotePCMainUI.GetInstance.GroupContextMenuOperationCommand(ContextMenuGroupOperation.CreateGroup);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ MoreOptions.CreateGroup : " + ex.ToString());
                        }
                        break;
                    case MoreOptions.Expand:
                        {
                            ExpandGroups();
                        }
                        break;
                    case MoreOptions.ShareMyDesktop:
                        if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow()) return;
                        RemotePCMainUI.GetInstance.OpenShareMyDesktopWindow();
                        break;
                    case MoreOptions.Collapse:
                        {
                            CollapseGroups();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ MoreOptionsOperation : " + ex.ToString());
            }
        }

        /// <summary>
        /// ToList copies the row references so the ForEach helper can be used. Setting the flag on
        /// the shared row objects changes the bound listing without replacing the collection.
        /// </summary>
        public void CollapseGroups()
        {
            try
            {
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.ToList()?.ForEach(x => x.IsGroupExpanded = false);
                }
                else
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColData?.ToList()?.ForEach(x => x.IsGroupExpanded = false);
                }
                // Sets the inline buttons directly instead of going through
                // UpdateExpandCollapseBtn.
                BtnExpand.Visibility = Visibility.Visible;
                BtnCollapse.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CollapseGroups [" + ex.ToString() + "]");
            }
        }

        public void ExpandGroups()
        {
            try
            {
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.ToList()?.ForEach(x => x.IsGroupExpanded = true);
                }
                else
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColData?.ToList()?.ForEach(x => x.IsGroupExpanded = true);
                }
                BtnExpand.Visibility = Visibility.Collapsed;
                BtnCollapse.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ ExpandGroups [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Makes the same decision as imgMoreOption_MouseDown, but for the inline BtnExpand and
        /// BtnCollapse. It runs after every listing rebuild. For users flagged User it reuses the
        /// last IsGroupsExists and treats the groups as collapsed.
        /// </summary>
        public void UpdateExpandCollapseBtn()
        {
            bool isGroupsInExpandedState = false;
            if (!RemotePCMainUI.GetInstance.ObjUt.User)
            {
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    IsGroupsExists = (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0);
                    isGroupsInExpandedState = RemotePCMainUI.GetInstance.IsSchedulerGroupsInExpandedState();
                }
                else
                {
                    IsGroupsExists = (RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0);
                    isGroupsInExpandedState = RemotePCMainUI.GetInstance.IsGroupsInExpandedState();
                }
            }
            if (IsGroupsExists)
            {
                if (isGroupsInExpandedState)
                {
                    BtnExpand.Visibility = Visibility.Collapsed;
                    BtnCollapse.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnCollapse.Visibility = Visibility.Collapsed;
                    BtnExpand.Visibility = Visibility.Visible;
                }
            }
            else
            {
                BtnCollapse.Visibility = Visibility.Collapsed;
                BtnExpand.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the control to its starting state: empty search, both listings in the default
        /// state with nothing saved, no recorded criteria, no pending Clear All, the regular
        /// listing visible and the group filters cleared. The main UI's stored filter sets are left
        /// as they are.
        /// </summary>
        void ResetSearchAndFilterVariables()
        {
            Searchtext = String.Empty;
            IsListingDeafultState = true;
            IsScheduleListingDeafultState = true;
            ExpandedGroupsDuringDefaultState = new HashSet<string>();
            ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
            PreviousFilter = new HashSet<ComputerFilter>();
            PreviousOSFilters = new HashSet<OSFilter>();
            PreviousDeviceFilters = new HashSet<DeviceFilter>();
            PreviousGroupFilters = new HashSet<string>();
            PreviousSearch = String.Empty;
            PrevioussExpandedGroups = new HashSet<string>();
            PrevioussExpandedScheduleGroups = new HashSet<string>();

            // Reset UI filter/group selection
            IsFilterApplied = false;
            _isClearAllPending = false;
            // Switches back to the regular listing by the flag alone, without a rebuild.
            RemotePCMainUI.GetInstance.IsSchedulerUIVisible = false;
            ClearGroupFilterData();
        }

        /// <summary>
        /// Drops the pending group selection and the cached items, so the sub-popup stays empty
        /// until GroupsRow_Click rebuilds it.
        /// </summary>
        public void ClearGroupFilterData()
        {
            try
            {
                // Clear selected group filters
                SelectedGroupFilters = new HashSet<string>();

                // Clear cached groups list
                _cachedGroupsListWithSelection = new List<GroupModel>();

                // Reset group header text
                UpdateGroupsRowHeaderText();
                IsGroupFilterApplied = false;
                UpdateIsAnyFilterOptionSelected();

                // If popup is open, refresh it
                miFilter.ApplyTemplate();
                var icGroups = miFilter.Template?.FindName("icGroups", miFilter) as ItemsControl;
                if (icGroups != null)
                {
                    // With ItemsSource null the item count is zero, so the no-groups text shows.
                    icGroups.ItemsSource = null;
                    UpdateNoGroupsFoundVisibility(icGroups);
                }

                // Clear search text
                var txtGroupSearch = miFilter.Template?.FindName("txtGroupSearch", miFilter) as TextBox;
                if (txtGroupSearch != null)
                {
                    txtGroupSearch.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ClearGroupFilterData : " + ex.ToString());
            }
        }
        #endregion
        #region "UI Loading"



        /// <summary>
        /// Shows the access-type dropdown when schedule access is enabled for the user, and a plain
        /// label otherwise. Dispatcher.Invoke makes it safe to call from any thread.
        /// </summary>
        public void LoadRemoteAccessMenu(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    bool Isscehduleavailable = RemotePCMainUI.GetInstance.IsScheduleAccessForUserEnabled();
                    if (Isscehduleavailable)
                    {
                        menuAccessTypeOptions.Visibility = Visibility.Visible;
                        tbRemoteAccess.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        menuAccessTypeOptions.Visibility = Visibility.Collapsed;
                        tbRemoteAccess.Visibility = Visibility.Visible;
                    }
                }); 
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ LoadRemoteAccessMenu : " + ex.ToString());
            }
        }

        /// <summary>
        /// Switches the dropdown's label and menu items to the scheduler state, returning early
        /// when the label already shows it.
        /// </summary>
        public void SwitchMenuFromRemoteToScheduleAccess()
        {
            try
            {
                var menu = menuRemoteAccess;
                menu.ApplyTemplate();
                var labelContent = menu.Template.FindName("AccessInstantLabelContent", menu) as TextBlock;
                if (labelContent != null)
                {
                    if (labelContent.Text == GalviRio.Properties.strings.String_ScheduleAccess)
                    {
                        return;
                    }
                    else
                    {
                        labelContent.Text = GalviRio.Properties.strings.String_ScheduleAccess;
                        miScheduleAccess.Visibility = Visibility.Collapsed;
                        miRemoteAccess.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ SwitchMenuFromRemoteToScheduleAccess : " + ex.ToString());
            }
        }

        /// <summary>
        /// Clearing txtSearch raises txtSearch_TextChanged, which hands a search to DebounceTimer.
        /// ResetSearchAndFilterVariables runs after the invoked block has returned.
        /// </summary>
        public void LoadMoreMenu(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    txtSearch.Text = string.Empty;
                    UpperGrid_SizeChanged(null, null);
                });
                ResetSearchAndFilterVariables();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ LoadMoreMenu : " + ex.ToString());
            }
        }

        /// <summary>
        /// Leaves the stored filter sets alone, since callers change those through
        /// UpdateFilterUIList. IsFreshLogin makes the next switch rebuild into the scheduler
        /// listing expand its first group.
        /// </summary>
        public void ClearFilter()
        {
            IsFreshLogin = true;
            // Ensure UI thread execution
            Application.Current?.Dispatcher.Invoke(() =>
            {
                IsFilterApplied = false;
            });
        }

        /// <summary>
        /// Puts the dropdown back in the regular state without any condition. Unlike
        /// RemoteAccessDropDown_Click, it starts no listing switch.
        /// </summary>
        public void ResetAccessDropDown()
        {
            try
            {
                // Ensure UI thread execution
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    var menu = menuRemoteAccess;
                    menu.ApplyTemplate();
                    var labelContent = menu.Template.FindName("AccessInstantLabelContent", menu) as TextBlock;
                    if (labelContent != null)
                    {
                        labelContent.Text = GalviRio.Properties.strings.String_RemoteAccess;
                    }
                    miRemoteAccess.Visibility = Visibility.Collapsed;
                    miScheduleAccess.Visibility = Visibility.Visible;
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ RemoteAccessDropDown_Click : " + ex.ToString());
            }
        }

        public void UpdateMoreOptions()
        {
            MoreOptionsSwitch();
        }
        
        /// <summary>
        /// Reuses imgMoreOption_MouseDown with null arguments, which that handler never reads.
        /// </summary>
        public void RefreshMoreOptionsMenuState()
        {
            imgMoreOption_MouseDown(null, null);
        }

        /// <summary>
        /// True when any listed menu item is visible. WPF's IsVisible also requires every ancestor
        /// to be visible and the element to be in a shown window.
        /// </summary>
        public bool IsMenuItemOpenedState()
        {
            return miRemoteAccess.IsVisible || miScheduleAccess.IsVisible || miConnectAttendedUser.IsVisible ||
                   miFilter.IsVisible || miRefresh.IsVisible || miCreateGroup.IsVisible ||
                   miExpand.IsVisible || miCollapse.IsVisible || miShareMyDesktop.IsVisible;
        }


        #endregion
    }
}
