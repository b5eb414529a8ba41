/*
 * Drives the toolbar above the host list: the search box, the Online/Insession/Offline filter
 * chip, the switch between the regular and the schedule listing, the more-options actions and the
 * attended-access menu. Search, filter and listing switches run on worker threads that remap
 * groups through MappingElements or SchedulerMappingElements, set each group's IsGroupExpanded,
 * then use Dispatcher.Invoke to replace RemotePCMainUI's collection and re-layout the toolbar. The
 * class keeps, for each listing, a snapshot of the groups expanded in the no-search, no-filter
 * state, plus the filter, search and expanded sets recorded at the last switch. A snapshot must be
 * taken before a remap, because the remap replaces the collection it reads. Width-based layout
 * runs on SizeChanged and after every remap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for UpperGrid.xaml
    /// </summary>
    public partial class UpperGrid : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Guard for Dispose(bool); it turns true on the first call and stays true, so later calls
        /// return at once.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Whether it is reached from Dispose() or from the finalizer, the first call only sets
        /// disposedValue; the disposing argument does not change what happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
            {
                return;
            }

            disposedValue = true;
        }

        /// <summary>
        /// Passes false, following the standard dispose pattern, so that finalizer-time cleanup
        /// does not touch other managed objects.
        /// </summary>
        ~UpperGrid()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            // After an explicit Dispose the runtime no longer needs to run the finalizer for this
            // instance.
            GC.SuppressFinalize(this);
        }

        #region Private Declarations
        /// <summary>
        /// Minimum gap between two accepted Refresh actions in MoreOptionsOperation, for example:
        /// refresh at t=0 s runs, at t=7 s is skipped because 7 &lt; 10, at t=11 s runs again.
        /// </summary>
        private static readonly TimeSpan _refreshDebouncInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// txtSearch_TextChanged passes the search-thread start through this with a 100 ms interval
        /// at ApplicationIdle priority, instead of starting the thread straight from each
        /// keystroke.
        /// </summary>
        private DebounceDispatcher DebounceTimer = new DebounceDispatcher();
        /// <summary>
        /// Starting at MinValue makes DateTime.Now minus this value far larger than 10 s, so the
        /// first Refresh is never skipped.
        /// </summary>
        private DateTime _lastRefreshTime = DateTime.MinValue;
        /// <summary>
        /// Set by ClearFilter and read once by the schedule branch of
        /// SwitchMapElementsAndExpandGroups, which expands the first group and then sets it back to
        /// false.
        /// </summary>
        private bool IsFreshLogin;
        /// <summary>
        /// Trimmed, lower-cased search text; written on the UI thread by txtSearch_TextChanged and
        /// read by the search, filter and switch worker threads.
        /// </summary>
        string Searchtext = string.Empty;
        /// <summary>
        /// True while the regular listing has no search and no filter;
        /// FetchDefaultStateExpandedGroups reads it to take the snapshot only on the first step
        /// away from that state, and the remap methods read it to restore the snapshot on return.
        /// </summary>
        bool IsListingDeafultState = true;
        /// <summary>
        /// Same meaning as IsListingDeafultState, for the schedule listing.
        /// </summary>
        bool IsScheduleListingDeafultState = true;
        /// <summary>
        /// Snapshot of expanded groups from the default state, keyed by GroupInfo; the schedule set
        /// below is keyed by ResourceSchedulerUid instead.
        /// </summary>
        HashSet<string> ExpandedGroupsDuringDefaultState = new HashSet<string>();
        HashSet<string> ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
        /// <summary>
        /// Filter and search recorded at the last switch between listings;
        /// RegularToScheduleSwitchThread compares the current values with them to decide whether
        /// the saved expanded sets may be reapplied.
        /// </summary>
        ComputerFilter PreviousFilter = ComputerFilter.Default;
        string PreviousSearch = string.Empty;
        /// <summary>
        /// Groups that were expanded in a listing when it was left by a switch; reapplied when
        /// switching back with the same non-default filter and search.
        /// </summary>
        HashSet<string> PrevioussExpandedGroups = new HashSet<string>();
        HashSet<string> PrevioussExpandedScheduleGroups = new HashSet<string>();
        /// <summary>
        /// Backing field for IsDiaplsyAttendedOption, which raises PropertyChanged whenever it is
        /// set.
        /// </summary>
        bool _isDisplayAttendedOption = true;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for XAML bindings; the constructor sets DataContext to this
        /// control, so bindings resolve against these properties.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        bool _isGroupsExists = false;

        #endregion

        #region Public Members

        /// <summary>
        /// Recomputed by imgMoreOption_MouseDown and UpdateExpandCollapseBtn only when ObjUt.User
        /// is false; for other users it keeps its last value. Each set raises PropertyChanged, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsGroupsExists
        {
            get { return _isGroupsExists; }
            set
            {
                _isGroupsExists = value;
                OnPropertyChanged("IsGroupsExists");
            }
        }

        RelayCommand moreOptionsOperationCmd;
        /// <summary>
        /// Created on first access and then reused; the command parameter is handed unchanged to
        /// MoreOptionsOperation, which casts it to MoreOptions.
        /// </summary>
        public RelayCommand MoreOptionsOperationCommand
        {
            get
            {
                if (moreOptionsOperationCmd == null)
                {
                    moreOptionsOperationCmd = new RelayCommand((param) =>
                    {
                        MoreOptionsOperation(param);
                    }, null);
                }

                return moreOptionsOperationCmd;
            }
        }

        public bool IsDiaplsyAttendedOption
        {
            get
            {
                return _isDisplayAttendedOption;
            }
            set
            {
                _isDisplayAttendedOption = value;
                OnPropertyChanged("IsDiaplsyAttendedOption");
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Sets software rendering, loads the XAML, binds the control to itself and hides the
        /// attended-access menu unless ProductInfo.ProductType is Corporate.
        /// </summary>
        public UpperGrid()
        {
            // RenderOptions.ProcessRenderMode applies to the whole process, not only to this
            // control.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            this.DataContext = this;

            // For Attended access hide in personal and classroom
            if (ProductInfo.ProductType != ProductType.Corporate)
            {
                menuAttendedAccess.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// To connect  attended  user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectAttendedUser_Click(object sender, RoutedEventArgs e)
        {
            // Exceptions are logged and not rethrown, so a failure in this click handler does not
            // reach the dispatcher.
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConnectAttendedUser, null, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : Exception @ ConnectAttendedUser_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// To Invite  user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InviteAttendedUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                // The invite dialog is owned by the main window; if opening it throws, the handler
                // sets the main window's Opacity back to 1 so that it is not left at any other
                // value.
                var obj = new InviteUser
                {
                    Owner = RemotePCMainUI.GetInstance
                };
                obj.ShowDialogExtention();
            }
            catch (Exception ex)
            {
                RemotePCMainUI.GetInstance.Opacity = 1;
                Log.WriteLogFile("UpperGrid : Exception @ Invite_User_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Handle triggered when text in search box change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Added to handle the case that when the search text contains only space.
            try
            {
                // Text made only of spaces returns before Searchtext is updated, so the previous
                // search stays in effect; for example, replacing "ab" with "   " leaves Searchtext
                // as "ab" and no new search starts.
                if (string.IsNullOrEmpty(txtSearch.Text.Trim()) && txtSearch.Text.Length > 0)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    return;
                }
                // A null sender means the handler was called directly rather than by the TextBox,
                // and the event is then marked handled.
                if (sender == null)
                {
                    e.Handled = true;
                }

                // Stored trimmed and lower-cased; ProcessSearchInThread later copies this value
                // into RemotePCMainUI.SearchText.
                Searchtext = txtSearch.Text.Trim().ToLower();

                // A non-empty search shows the clear button in place of the search icon; an empty
                // search shows the icon again.
                if (!string.IsNullOrEmpty(Searchtext))
                {
                    btnSearchClear.Visibility = Visibility.Visible;
                    imgSearch.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnSearchClear.Visibility = Visibility.Collapsed;
                    imgSearch.Visibility = Visibility.Visible;
                }

                // When the Login/DesktopIconClick setting reads "false", only the box's icons are
                // updated and no search runs.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false")
                {
                    return;
                }

                Log.WriteLogFile("UpperGrid : search : " + Searchtext);

                // Before searching, the expansion state of the visible listing is settled: with no
                // search and no filter the listing is marked default so the remap restores its
                // snapshot; otherwise the snapshot is taken, and this happens only on the first
                // step away from the default state.
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    if (string.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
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
                    //Logic to check is it for Non-Filter - Non-Search - state
                    if (string.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                    {
                        IsListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedGroups();
                    }
                }

                // The thread slot is passed by reference so that ThreadFunctions.CreateThread can
                // store the new thread in RemotePCMainUI's thread list.
                DebounceTimer.Debounce(100, parm =>
                {
                    ThreadFunctions.CreateThread(ProcessSearchInThread, 
                        ref RemotePCMainUI.GetInstance.objListOfThreads.SearchThread);

                }, null, DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ txtSearch_TextChanged [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// When clicking on the Search clear button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearchClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting Text raises TextChanged, so txtSearch_TextChanged runs with empty text,
                // restores the icons and starts a search that returns the listing to its default
                // state.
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

        /// <summary>
        /// If the user  clicks on All computers option
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllComputerList_Click(object sender, RoutedEventArgs e)
        {
            // Only writes a log line; the filter is left as it is.
            Log.WriteLogFile("UpperGrid : All Computers");
        }

        /// <summary>
        /// When the user clicks on Online Filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnlineComputerList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Filter Online Computers");
                // Hides the filter menu and shows the filter chip with its label and colours; the
                // Online and Insession handlers use the same three colours and Offline uses
                // another set. Then the list is refiltered.
                menuFilter.Visibility = Visibility.Collapsed;
                brdFiltered.Visibility = Visibility.Visible;
                lblFiltered.Content = Properties.strings.String_Online;
                brdFiltered.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#91C5F0");
                brdFiltered.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E3F2FF");
                lblFiltered.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#0071bc");
                UpdateFilterUIList(ComputerFilter.Online);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ OnlineComputerList_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// When the user clicks on InSession Filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InsessionComputerList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Filter Insession Computers");
                menuFilter.Visibility = Visibility.Collapsed;
                brdFiltered.Visibility = Visibility.Visible;
                lblFiltered.Content = Properties.strings.String_InSession;
                brdFiltered.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#91C5F0");
                brdFiltered.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E3F2FF");
                lblFiltered.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#0071bc");
                UpdateFilterUIList(ComputerFilter.Insession);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ InsessionComputerList_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// When the user clicks on Offline Filter 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OfflineComputerList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Filter Offline Computers");
                menuFilter.Visibility = Visibility.Collapsed;
                brdFiltered.Visibility = Visibility.Visible;
                lblFiltered.Content = Properties.strings.String_Offline;
                brdFiltered.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#A4A6A9");
                brdFiltered.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#EFF0F1");
                lblFiltered.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#686E77");
                UpdateFilterUIList(ComputerFilter.Offline);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ OfflineComputerList_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Close Filter (To remove filters applied)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterCloseSvg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Clear Filter");
                // ClearFilter restores the filter menu and sets IsFreshLogin; refiltering with
                // Default then maps the list with no filter.
                ClearFilter();
                UpdateFilterUIList(ComputerFilter.Default);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ FilterCloseSvg_MouseLeftButtonDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Switch the more options menu according to availibile Groups
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgMoreOption_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Decides which Expand/Collapse entries the more-options menu shows, based on the
            // visible listing. When ObjUt.User is true, IsGroupsExists is not recomputed and
            // isGroupsInExpandedState stays false.
            try
            {
                bool isGroupsInExpandedState = false;
                if (!RemotePCMainUI.GetInstance.ObjUt.User)
                {
                    if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                    {
                        IsGroupsExists = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0;
                        isGroupsInExpandedState = RemotePCMainUI.GetInstance.IsSchedulerGroupsInExpandedState();
                    }
                    else
                    {
                        IsGroupsExists = RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0;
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
                    // When Create Group is hidden in the menu (MoreOptionsSwitch hides it for
                    // narrow non-admin layouts), IsGroupsExists is forced to false after the
                    // Expand/Collapse entries have already been chosen.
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
                // Share My Desktop is hidden when the AccountStatus setting reads "S";
                // MoreOptionsSwitch uses the same test for IsPersonalUser.
                miShareMyDesktop.Visibility = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings") == "S" ? Visibility.Collapsed : Visibility.Visible;
                // The separator is shown only together with the Create Group entry.
                MoreOptionsSeparator.Visibility = miCreateGroup.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ imgMoreOption_MouseDown : " + ex.ToString());
            }

        }

        /// <summary>
        /// To switch to Schedule Access view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScheduleAccessDropDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The drop-down label is changed on the UI thread first; the listing then switches
                // to schedule on a worker thread, with false meaning "not switching to remote".
                SwitchMenuFromRemoteToScheduleAccess();
                LaunchRegularToScheduleSwitchThread(false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ScheduleAccessDropDown_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To switch to Remote Access view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoteAccessDropDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ApplyTemplate makes sure the menu's template is built, so FindName can locate
                // the label inside it.
                MenuItem menu = menuRemoteAccess;
                menu.ApplyTemplate();

                TextBlock tbInstantLabelContent = menu.Template.
                                                FindName("AccessInstantLabelContent", menu) as TextBlock;
                if (tbInstantLabelContent != null)
                {
                    // When the label already reads Remote Access the click does nothing, so no
                    // switch thread starts. If the label cannot be found, the switch thread still
                    // starts.
                    if (tbInstantLabelContent.Text == Properties.strings.String_RemoteAccess)
                    {
                        return;
                    }

                    tbInstantLabelContent.Text = Properties.strings.String_RemoteAccess; ;
                    miScheduleAccess.Visibility = Visibility.Visible;
                    miRemoteAccess.Visibility = Visibility.Collapsed;
                }
                LaunchRegularToScheduleSwitchThread(true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ RemoteAccessDropDown_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Resize the uppergrid if the screen size is too small
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpperGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Runs both width-based layout adjustments; LoadMoreMenu also calls this handler
                // directly with null arguments, which neither adjustment reads.
                MoreOptionsSwitch();
                AttendedAccessSwitch();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ UpperGrid_SizeChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// To search keyword in thread
        /// </summary>
        void ProcessSearchInThread()
        {
            // Runs on the search thread. A ThreadAbortException is caught without logging; the
            // runtime raises it again at the end of that catch block, so an aborted run still
            // ends.
            try
            {
                // SearchText is published to the main UI before the remap, so the mapping reads
                // the new search.
                RemotePCMainUI.GetInstance.SearchText = Searchtext;
                Log.WriteLogFile("UpperGrid : Run Search : " + Searchtext);
                // Groups open when there is a search or a filter: search "" with the Online filter
                // gives true, and search "" with the Default filter gives false.
                bool isExpandGroups = (string.IsNullOrEmpty(Searchtext) ? false : true);
                if (RemotePCMainUI.GetInstance.FilteredType != ComputerFilter.Default)
                {
                    isExpandGroups = true;
                }
                MapElementsAndExpandGroups(isExpandGroups);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ProcessSearchInThread [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Invoke Apply Filter 
        /// </summary>
        /// <param name="filterType"></param>
        private void UpdateFilterUIList(ComputerFilter filterType)
        {
            try
            {
                // FilteredType is set before the worker starts, so the worker and any later search
                // read the new filter.
                RemotePCMainUI.GetInstance.FilteredType = filterType;

                try
                {
                    // A filter run that is still working is aborted, so only the latest filter
                    // choice remaps the list; any exception from the abort is ignored.
                    if (RemotePCMainUI.GetInstance.FilterThread != null && RemotePCMainUI.GetInstance.FilterThread.IsAlive)
                    {
                        RemotePCMainUI.GetInstance.FilterThread.Abort();
                    }
                }
                catch (Exception) { }
                RemotePCMainUI.GetInstance.FilterThread = new System.Threading.Thread(() =>
                {
                    ProccessFilterInThread();
                });
                // The apartment state has to be set before Start; calling SetApartmentState on a
                // thread that has already started throws.
                RemotePCMainUI.GetInstance.FilterThread.SetApartmentState(System.Threading.ApartmentState.STA);
                RemotePCMainUI.GetInstance.FilterThread.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ UpdateFilterUIList : " + ex.ToString());
            }
        }

        /// <summary>
        /// Process Filter in thread 
        /// </summary>
        void ProccessFilterInThread()
        {
            try
            {
                // False only when the filter is Default and the search is empty; for example, the
                // Offline filter with an empty search gives true, which opens every mapped group.
                bool isExpandGroups = ((RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default 
                    && string.IsNullOrEmpty(Searchtext)) ? false : true);

                //Logic to check is it for Non-Filter - Non-Search - state
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    // Repeats the snapshot step from txtSearch_TextChanged, because a filter
                    // change can also leave or return to the default state.
                    if (string.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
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
                    if (string.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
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
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ ProccessFilterInThread [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// To map Grid Elements
        /// </summary>
        /// <param name="isExpandGroups"></param>
        void MapElementsAndExpandGroups(bool isExpandGroups)
        {
            try
            {
                // Host selection in the main UI is cleared before the collection is rebuilt.
                RemotePCMainUI.GetInstance.DeselectAllHostItems();
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    // Mapping runs on the calling worker thread; only the collection swap and UI
                    // updates go through Dispatcher.Invoke, which waits for the UI thread. If
                    // Application.Current is null, nothing is assigned.
                    var mapppedGroups = SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup();
                    if (isExpandGroups)
                    {
                        // Expand-all comes first, then the default snapshot adds its groups. For
                        // example, with snapshot {A, C}, mapped groups A, B, C and no search or
                        // filter, A and C are expanded and B keeps whatever state the mapper gave
                        // it.
                        mapppedGroups.ForEach(x => { x.IsGroupExpanded = true; });
                    }

                    // The snapshot is reapplied only when the listing is back in its default
                    // state, meaning search and filter were both cleared.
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
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        // The whole collection is replaced rather than edited. UpdateMoreOptions
                        // runs inside the same Invoke because MoreOptionsSwitch touches UI
                        // elements.
                        RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler = new System.Collections.ObjectModel.ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                    }));
                }
                else
                {
                    // The regular listing follows the same steps, with groups matched by GroupInfo
                    // instead of ResourceSchedulerUid.
                    var mapppedGroups = GalviRio.Listing.MappingElements.GetInstance.MapComputersToGroups();
                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => { x.IsGroupExpanded = true; });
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
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColData = new System.Collections.ObjectModel.ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ MapElementsAndExpandGroups [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Fetch the Expanded Groups at Default State
        /// </summary>
        private void FetchDefaultStateExpandedGroups()
        {
            // The snapshot is taken only on the first departure from the default state, and the
            // flag is always cleared. Example: A and C are expanded; typing "x" saves {A, C};
            // typing "xy" keeps {A, C}; clearing the text sets the flag again, and the remap
            // expands A and C.
            if (IsListingDeafultState)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColData != null)
                {
                    // Reads IsGroupExpanded from the current collection; a null collection gives
                    // an empty set, and duplicate GroupInfo values collapse into one entry.
                    ExpandedGroupsDuringDefaultState = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColData.
                                                            Where(x => x.IsGroupExpanded).Select(y => y.GroupInfo)); ;
                }
                else
                {
                    ExpandedGroupsDuringDefaultState = new HashSet<string>();
                }

            }
            IsListingDeafultState = false;
        }

        private void FetchDefaultStateExpandedScheduleGroups()
        {
            // Schedule-listing version of FetchDefaultStateExpandedGroups, keyed by
            // ResourceSchedulerUid.
            if (IsScheduleListingDeafultState)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                {
                    ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.
                                                                    Where(x => x.IsGroupExpanded)?.Select(y => y.ResourceSchedulerUid));
                }
                else
                {
                    ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
                }
            }
            IsScheduleListingDeafultState = false;
        }
        /// <summary>
        /// Thread function 
        /// </summary>
        /// <param name="isSwitchToRemote"></param>
        public void LaunchRegularToScheduleSwitchThread(bool isSwitchToRemote)
        {
            try
            {
                // A switch thread that is still running is aborted so that only the latest switch
                // remaps; errors from the abort are ignored. Called with true by
                // RemoteAccessDropDown_Click and with false by ScheduleAccessDropDown_Click.
                if (RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread != null && RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.IsAlive)
                {
                    RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.Abort();
                }
            }
            catch (Exception) { }
            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread = new System.Threading.Thread(() =>
            {
                RegularToScheduleSwitchThread(isSwitchToRemote);
            });
            // Set before Start, which SetApartmentState requires.
            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.SetApartmentState(System.Threading.ApartmentState.STA);
            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.Start();
        }

        /// <summary>
        /// Switch from Remote Access to Schedule Access
        /// Retain the Filter applied and Search results also the expand state of Groups
        /// </summary>
        private void RegularToScheduleSwitchThread(bool isSwitchToRemote)
        {
            try
            {
                if (isSwitchToRemote)
                {
                    // Leaving the schedule listing: its default snapshot is secured first, in case
                    // the schedule listing is still in its default state.
                    FetchDefaultStateExpandedScheduleGroups();
                    bool retainsExpandingGroups = false;
                    bool retainsExpandingPrevGroups = false;

                    // When filter and search are the same as at the last switch and not default,
                    // the target's saved expanded set is reapplied. When they changed, every group
                    // expands. When both are default, the target's default snapshot is restored.
                    // Example: switch away with search "lab" and return with "lab" still set, and
                    // the groups open before are reopened.
                    if (PreviousFilter == RemotePCMainUI.GetInstance.FilteredType && PreviousSearch == RemotePCMainUI.GetInstance.SearchText)
                    {
                        if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                        {
                            IsListingDeafultState = true;
                        }
                        else
                        {
                            retainsExpandingPrevGroups = true;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                        {
                            IsListingDeafultState = true;
                        }
                        else
                        {
                            retainsExpandingGroups = true;
                        }
                    }

                    // Recorded for comparison at the next switch.
                    PreviousFilter = RemotePCMainUI.GetInstance.FilteredType;
                    PreviousSearch = RemotePCMainUI.GetInstance.SearchText;

                    // Saves the expanded set of the listing being left; it is reapplied when
                    // switching back to it. A null collection leaves the earlier set in place.
                    if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                    {
                        PrevioussExpandedScheduleGroups = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.
                                                                                    Where(x => x.IsGroupExpanded)?.Select(y => y.ResourceSchedulerUid));
                    }

                    // The flag must flip before the remap, because
                    // SwitchMapElementsAndExpandGroups picks its branch from IsSchedulerUIVisible.
                    RemotePCMainUI.GetInstance.IsSchedulerUIVisible = false;
                    SwitchMapElementsAndExpandGroups(retainsExpandingGroups, retainsExpandingPrevGroups);
                }
                else
                {
                    // Mirror of the branch above, used when leaving the regular listing for the
                    // schedule listing.
                    FetchDefaultStateExpandedGroups();
                    bool retainsExpandingGroups = false;
                    bool retainsExpandingPrevGroups = false;

                    if (PreviousFilter == RemotePCMainUI.GetInstance.FilteredType && PreviousSearch == RemotePCMainUI.GetInstance.SearchText)
                    {
                        if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                        {
                            IsScheduleListingDeafultState = true;
                        }
                        else
                        {
                            retainsExpandingPrevGroups = true;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                        {
                            IsScheduleListingDeafultState = true;
                        }
                        else
                        {
                            retainsExpandingGroups = true;
                        }
                    }

                    PreviousFilter = RemotePCMainUI.GetInstance.FilteredType;
                    PreviousSearch = RemotePCMainUI.GetInstance.SearchText;

                    if (RemotePCMainUI.GetInstance.RemoteHostObsColData != null)
                    {
                        PrevioussExpandedGroups = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColData.Where(x => x.IsGroupExpanded).Select(y => y.GroupInfo));
                    }

                    RemotePCMainUI.GetInstance.IsSchedulerUIVisible = true;
                    SwitchMapElementsAndExpandGroups(retainsExpandingGroups, retainsExpandingPrevGroups);
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ RegularToScheduleSwitchThread : " + ex.ToString());
            }
        }
        /// <summary>
        /// Switch the Elements from Remote Host View to Schedule View
        /// </summary>
        /// <param name="isExpandGroups"></param>
        /// <param name="isRetainsExpandGroups"></param>
        void SwitchMapElementsAndExpandGroups(bool isExpandGroups, bool isRetainsExpandGroups)
        {
            // Same remap as MapElementsAndExpandGroups, with two additions: a saved expanded set
            // can be reapplied, and the schedule branch handles IsFreshLogin. Because of the
            // else-if, the default snapshot takes precedence over the saved set.
            try
            {
                RemotePCMainUI.GetInstance.DeselectAllHostItems();
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    var mapppedGroups = SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup();
                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => { x.IsGroupExpanded = true; });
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
                    else if (isRetainsExpandGroups)
                    {
                        foreach (var item in mapppedGroups)
                        {
                            // Reapplies the set captured when this listing was last left.
                            if (PrevioussExpandedScheduleGroups.Contains(item.ResourceSchedulerUid))
                            {
                                item.IsGroupExpanded = true;
                            }
                        }
                    }

                    // Expand the first group after the filter was cleared
                    if (IsFreshLogin)
                    {
                        // The flag is cleared even when the list is empty, so the first-group
                        // expansion happens at most once per ClearFilter; the regular branch does
                        // not read this flag.
                        IsFreshLogin = false;
                        var firstGroup = mapppedGroups.FirstOrDefault();
                        if (firstGroup != null)
                        {
                            firstGroup.IsGroupExpanded = true;
                        }
                    }
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler = new System.Collections.ObjectModel.ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                    }));
                }
                else
                {
                    var mapppedGroups = GalviRio.Listing.MappingElements.GetInstance.MapComputersToGroups();
                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => { x.IsGroupExpanded = true; });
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
                    else if (isRetainsExpandGroups)
                    {
                        foreach (var item in mapppedGroups)
                        {
                            if (PrevioussExpandedGroups.Contains(item.GroupInfo))
                            {
                                item.IsGroupExpanded = true;
                            }
                        }
                    }
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColData = new System.Collections.ObjectModel.ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ SwitchMapElementsAndExpandGroups [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// To adjust the Attended Access menu alignment
        /// </summary>
        void AttendedAccessSwitch()
        {
            try
            {
                // Runs the alignment check on the UI thread; SizeChanged and LoadMoreMenu already
                // run there.
                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    var window = Window.GetWindow(this);

                    // A width of 0, such as before layout or while the column is collapsed, leaves
                    // the alignment unchanged.
                    if (colAttendedAccess.ActualWidth > 0)
                    {
                        // Two thresholds stop the menu from flipping back and forth near a single
                        // width. A right-aligned menu moves left below 220 and a left-aligned one
                        // moves right at 240 or more, so at 230 it keeps its side; at 210 Right
                        // becomes Left, and at 245 Left becomes Right.
                        bool isWindowExpanded = menuAttendedAccess.HorizontalAlignment == HorizontalAlignment.Right;
                        double thresholdWidthToSwitchToLeft = 220.0;
                        double thresholdWidthToSwitchToRight = 240.0;

                        if (isWindowExpanded)
                        {
                            if (colAttendedAccess.ActualWidth < thresholdWidthToSwitchToLeft)
                            {
                                menuAttendedAccess.HorizontalAlignment = HorizontalAlignment.Left;
                            }
                        }
                        else
                        {
                            if (colAttendedAccess.ActualWidth >= thresholdWidthToSwitchToRight)
                            {
                                menuAttendedAccess.HorizontalAlignment = HorizontalAlignment.Right;
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ AttendedAccessSwitch : " + ex.ToString());
            }
        }

        /// <summary>
        /// To adjust tbe More Options Icon 
        /// </summary>
        void MoreOptionsSwitch()
        {
            try
            {
                // "S" in the AccountStatus setting hides Share My Desktop in the wide layouts
                // below.
                var IsPersonalUser = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings") == "S";
               
                // Three tiers. Non-User SuperAdmin, or a SubAdmin who is not GroupUser, gets the
                // full toolbar with Create. Another non-User with at least one group gets the
                // toolbar without Create. Everyone else gets Refresh only. In each tier a wide
                // window shows inline buttons and a narrow one moves them into menuMoreOptions.
                if (!RemotePCMainUI.GetInstance.ObjUt.User && (RemotePCMainUI.GetInstance.ObjUt.SuperAdmin || (RemotePCMainUI.GetInstance.ObjUt.SubAdmin && !RemotePCMainUI.GetInstance.ObjUt.GroupUser)))
                {
                    var window = Window.GetWindow(this);
                    // Wide means the main window's Width is at least 525 or the window is
                    // maximized; for example, 600 is wide, while 500 and not maximized is narrow.
                    if (RemotePCMainUI.GetInstance.Width >= 525 || window.WindowState == WindowState.Maximized)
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
                        spShareMyDesktop.Visibility = IsPersonalUser == true ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else
                    {
                        menuMoreOptions.Visibility = Visibility.Visible;
                        // Only in this narrow admin layout does the menu keep Create Group; the
                        // other narrow layouts hide it, which imgMoreOption_MouseDown then uses to
                        // force IsGroupsExists to false and hide the separator.
                        miCreateGroup.Visibility = Visibility.Visible;
                        btnRefresh.Visibility = Visibility.Collapsed;
                        spButton.Visibility = Visibility.Collapsed;
                        spShareMyDesktop.Visibility = Visibility.Collapsed;
                    }
                }
                else if (!RemotePCMainUI.GetInstance.ObjUt.User && GroupCountCheck())
                {
                    var window = Window.GetWindow(this);
                    if (RemotePCMainUI.GetInstance.Width >= 525 || window.WindowState == WindowState.Maximized)
                    {
                        menuMoreOptions.Visibility = Visibility.Collapsed;
                        spButton.Visibility = Visibility.Visible;
                        btnRefresh.Visibility = Visibility.Visible;
                        spCreate.Visibility = Visibility.Collapsed;
                        spShareMyDesktop.Visibility = IsPersonalUser == true ? Visibility.Collapsed : Visibility.Visible;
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
                    var window = Window.GetWindow(this);
                    if (RemotePCMainUI.GetInstance.Width >= 525 || window.WindowState == WindowState.Maximized)
                    {
                        menuMoreOptions.Visibility = Visibility.Collapsed;
                        btnRefresh.Visibility = Visibility.Visible;
                        spButton.Visibility = Visibility.Collapsed;
                        spShareMyDesktop.Visibility = IsPersonalUser == true ? Visibility.Collapsed : Visibility.Visible;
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
        /// True when the visible listing's collection has at least one group; for a null
        /// collection, Count &gt; 0 on a null value evaluates to false.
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
            else
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Actions to be executed on more options click
        /// </summary>
        /// <param name="actionType"></param>
        public void MoreOptionsOperation(object actionType)
        {
            try
            {
                // The parameter must be a boxed MoreOptions value. Null or another type throws
                // when unboxed and is logged by the outer catch; values not listed in the switch
                // do nothing.
                switch ((MoreOptions)actionType)
                {
                    case MoreOptions.Refresh:
                        try
                        {
                            // Prevent refresh if last one was within debounce interval
                            if (DateTime.Now - _lastRefreshTime < _refreshDebouncInterval)
                            {
                                Log.WriteLogFile("Refresh skipped – debounce active (within 10 s)");
                                break;
                            }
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
                            // Create Group needs the network check and the
                            // IsAccountNeedsToUpgrade(true) check to pass; either failure returns
                            // from the whole method.
                            if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                            {
                                return;
                            }
                            if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                            {
                                return;
                            }
                            RemotePCMainUI.GetInstance.GroupContextMenuOperationCommand(ContextMenuGroupOperation.CreateGroup);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ MoreOptions.CreateGroup : " + ex.ToString());
                        }

                        break;
                    case MoreOptions.Expand:
                        ExpandGroups();
                        break;
                    case MoreOptions.ShareMyDesktop:
                        // Unlike the cases above, this case has no inner try, so its exceptions
                        // reach the outer catch.
                        if (!InternetConnectivityMonitor.GetInstance.ShowNetWorkErrorWindow())
                        {
                            return;
                        }
                        RemotePCMainUI.GetInstance.OpenShareMyDesktopWindow(false);
                        break;
                    case MoreOptions.Collapse:
                        CollapseGroups();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ MoreOptionsOperation : " + ex.ToString());
            }
        }

        /// <summary>
        /// Collapse Groups
        /// </summary>
        public void CollapseGroups()
        {
            try
            {
                // Changes IsGroupExpanded on the existing items without remapping; ToList iterates
                // over a copy of the collection. The inline buttons then show Expand and hide
                // Collapse.
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.ToList().ForEach(x => { x.IsGroupExpanded = false; });
                }
                else
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColData?.ToList().ForEach(x => { x.IsGroupExpanded = false; });
                }
                BtnExpand.Visibility = Visibility.Visible;
                BtnCollapse.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CollapseGroups [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Expand Groups
        /// </summary>
        public void ExpandGroups()
        {
            try
            {
                // Mirror of CollapseGroups that sets every group to expanded.
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.ToList().ForEach(x => { x.IsGroupExpanded = true; });
                }
                else
                {
                    RemotePCMainUI.GetInstance.RemoteHostObsColData?.ToList().ForEach(x => { x.IsGroupExpanded = true; });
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
        /// To update the Expand/Collapse button state 
        /// </summary>
        public void UpdateExpandCollapseBtn()
        {
            // Same decision as imgMoreOption_MouseDown, but for the inline BtnExpand/BtnCollapse
            // buttons and without the Create Group override. It has no try/catch, so exceptions
            // reach the caller.
            bool isGroupsInExpandedState = false;
            if (!RemotePCMainUI.GetInstance.ObjUt.User)
            {
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    IsGroupsExists = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0;
                    isGroupsInExpandedState = RemotePCMainUI.GetInstance.IsSchedulerGroupsInExpandedState();
                }
                else
                {
                    IsGroupsExists = RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0;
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
        /// Clear the search and Default Expanded related variables
        /// </summary>
        void ResetSearchAndFilterVariables()
        {
            // Clears all remembered search, snapshot and switch state and returns to the regular
            // listing; FilteredType on the main UI is left as it is.
            Searchtext = string.Empty;
            IsListingDeafultState = true;
            IsScheduleListingDeafultState = true;
            ExpandedGroupsDuringDefaultState = new HashSet<string>();
            ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
            PreviousFilter = ComputerFilter.Default;
            PreviousSearch = string.Empty;
            PrevioussExpandedGroups = new HashSet<string>();
            PrevioussExpandedScheduleGroups = new HashSet<string>();
            RemotePCMainUI.GetInstance.IsSchedulerUIVisible = false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Show Remote Access Menu in remote host login
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LoadRemoteAccessMenu(object sender, RoutedEventArgs e)
        {
            try
            {
                // The access-type drop-down appears only when schedule access is enabled for the
                // user; otherwise a plain Remote Access label is shown.
                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    if (!RemotePCMainUI.GetInstance.IsScheduleAccessForUserEnabled())
                    {
                        menuAccessTypeOptions.Visibility = Visibility.Collapsed;
                        tbRemoteAccess.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        menuAccessTypeOptions.Visibility = Visibility.Visible;
                        tbRemoteAccess.Visibility = Visibility.Collapsed;
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ LoadRemoteAccessMenu : " + ex.ToString());
            }
        }

        /// <summary>
        /// To switch from Remote to Schedule Access view
        /// </summary>
        public void SwitchMenuFromRemoteToScheduleAccess()
        {
            try
            {
                // Changes only the label and menu entries and starts no thread. If the label
                // already reads Schedule Access, this return skips the label change only;
                // ScheduleAccessDropDown_Click still starts the switch thread afterwards.
                MenuItem menu = menuRemoteAccess;
                menu.ApplyTemplate();

                TextBlock tbInstantLabelContent = menu.Template.
                                                FindName("AccessInstantLabelContent", menu) as TextBlock;
                if (tbInstantLabelContent != null)
                {
                    if (tbInstantLabelContent.Text == Properties.strings.String_ScheduleAccess)
                    {
                        return;
                    }

                    tbInstantLabelContent.Text = Properties.strings.String_ScheduleAccess;
                    miScheduleAccess.Visibility = Visibility.Collapsed;
                    miRemoteAccess.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ SwitchMenuFromRemoteToScheduleAccess : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function triggered when the more options menu loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void LoadMoreMenu(object sender, RoutedEventArgs e)
        {
            // Clearing the box raises TextChanged on the UI thread. The reset then runs after
            // Invoke returns, so its values replace those set by the handler, while the debounced
            // search may still run later with empty text.
            try
            {
                // Added invoke to handle remote commands issue
                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    //To clear the search text box state
                    txtSearch.Text = string.Empty;
                    // Re-runs the width-based layout; the handler does not read its arguments.
                    UpperGrid_SizeChanged(null, null);
                }));
                

                //To clear search and Default Expand variables
                ResetSearchAndFilterVariables();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ LoadMoreMenu : " + ex.ToString());
            }
        }

        /// <summary>
        /// To clear Filter state to Default
        /// </summary>
        public void ClearFilter()
        {
            // Set before the UI change, so the next schedule remap expands its first group.
            IsFreshLogin = true;
            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                menuFilter.Visibility = Visibility.Visible;
                brdFiltered.Visibility = Visibility.Collapsed;
                lblFiltered.Content = "";
            }));
        }

        /// <summary>
        /// To reset more access menu
        /// </summary>
        public void ResetAccessDropDown()
        {
            try
            {
                // Resets the drop-down to Remote Access every time; it neither changes
                // IsSchedulerUIVisible nor starts a switch thread.
                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    MenuItem menu = menuRemoteAccess;
                    menu.ApplyTemplate();

                    TextBlock tbInstantLabelContent =
                    menu.Template.FindName("AccessInstantLabelContent", menu) as TextBlock;
                    if (tbInstantLabelContent != null)
                    {
                        tbInstantLabelContent.Text = Properties.strings.String_RemoteAccess;
                    }
                    miRemoteAccess.Visibility = Visibility.Collapsed;
                    miScheduleAccess.Visibility = Visibility.Visible;
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpperGrid : E @ RemoteAccessDropDown_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// To update more options
        /// </summary>
        public void UpdateMoreOptions()
        {
            // Called inside the dispatcher callbacks after each remap, so the layout reflects the
            // new group count.
            MoreOptionsSwitch();
        }

        /// <summary>
        /// To refresh More options menu state
        /// </summary>
        public void RefreshMoreOptionsMenuState()
        {
            // Reuses the menu's mouse-down logic with null arguments, which that handler does not
            // read.
            imgMoreOption_MouseDown(null, null);
        }
        #endregion

        /// <summary>
        /// UIElement.IsVisible is true only while an element and its ancestors are displayed, so
        /// entries inside a closed drop-down count as not visible; the result is true when any
        /// listed entry is on screen.
        /// </summary>
        public bool IsMenuItemOpenedState()
        {
            return miRemoteAccess.IsVisible || miScheduleAccess.IsVisible
                || miConnectAttendedUser.IsVisible || miOnlineComputerList.IsVisible
                || miInsessionComputerList.IsVisible || miOfflineComputerList.IsVisible
                || miRefresh.IsVisible || miCreateGroup.IsVisible || miExpand.IsVisible || miCollapse.IsVisible || miShareMyDesktop.IsVisible;
        }
    }
}
