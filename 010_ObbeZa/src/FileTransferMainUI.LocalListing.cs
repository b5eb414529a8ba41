/*
 * Builds and maintains the left-hand local file pane. PopulateLocalListing restores the last saved
 * folder from HostDesc.ini, walking up to an existing parent or falling back to the "Computer"
 * root. LocalFilesFolderListing fills LeftFolderList either with special-folder shortcuts and
 * drives or with a directory's entries read through FindFirstFileW. On a network path the
 * directory read runs on a background STA thread while a nested dispatcher frame keeps the window
 * pumping and the pane's controls ignore input. Each listing updates the header, item counts,
 * navigation history and the saved path, and the root listing also rebuilds the location
 * drop-down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using System.Drawing;
using System.Runtime.InteropServices;
using BitConverter = System.BitConverter;
using System.Management;
using System.Text.RegularExpressions;
using Point = System.Windows.Point;
using GongSolutions.Wpf.DragDrop;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Clipboard = System.Windows.Clipboard;
using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using DataGrid = System.Windows.Controls.DataGrid;
using IDropTarget = GongSolutions.Wpf.DragDrop.IDropTarget;


namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>

    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Preview handler, so it runs before the bubbling right-click handlers. It hit-tests the
        /// click to record in IsRightClickOnheader whether it landed on a column header rather than
        /// a row, which LeftFolderListing_ContextMenuOpening reads later. It also clears the rename
        /// flag and decides whether the grid keeps its context menu for this click.
        /// </summary>
        private void LeftFolderListing_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The position is taken relative to the sender, and the same point is used both
                // for the hit test and for the scrollbar band checks in HandleContextMenuOpening.
                Point clickPosition = e.GetPosition((IInputElement)sender);
                System.Windows.Media.HitTestResult hitTestResult = VisualTreeHelper.HitTest(LeftFolderListing, clickPosition);

                // Walking up from the visual hit finds the enclosing row or header; a click on a
                // header has a header ancestor but no row ancestor, while a click on empty grid
                // space has neither.
                var dataGridRow = VisualHelperClass.GetParentOfType<DataGridRow>(hitTestResult.VisualHit);
                var dataGridColumnHeader = VisualHelperClass.GetParentOfType<System.Windows.Controls.Primitives.DataGridColumnHeader>(hitTestResult.VisualHit);

                // Reset on every right-click so that an earlier header click does not carry over
                // to a click on a row.
                IsRightClickOnheader = false;

                if (dataGridRow == null && dataGridColumnHeader != null)
                {
                    IsRightClickOnheader = true; 
                }

                if (_isFolderInRename)
                {
                    _isFolderInRename = false;
                }

                DataGrid originalDataGrid = sender as DataGrid;
                // Find the DataGrid under the cursor
                DataGrid dataGrid = sender as DataGrid;

                // Scrollbar filtering runs only when both bars are visible. In every other case
                // the stored original menu, once one has been captured, is put back so that a menu
                // removed on an earlier click does not stay removed.
                if (dataGrid != null)
                {
                    // Find the ScrollViewer within the DataGrid
                    ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(dataGrid);

                    // Check if both scrollbars are visible
                    if (scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible && scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                    {
                        HandleContextMenuOpening(dataGrid, clickPosition);
                    }
                    else
                    {
                        if (originalContextMenu != null)
                        {
                            originalDataGrid.ContextMenu = originalContextMenu;
                        }
                    }
                }
                // Commits any pending cell edit so that an edit in progress is finished before the
                // menu acts on the selection.
                LeftFolderListing.CommitEdit();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_PreviewMouseRightButtonDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Captures the grid's menu the first time it runs, then removes the menu when the click
        /// falls in the band along the right or bottom edge where the scrollbars sit, and restores
        /// it otherwise. The band widths come from the system scrollbar sizes and the grid's actual
        /// size: with ActualWidth 400 and a bar width of 17, any click with X &gt;= 383 counts as
        /// over the vertical bar.
        /// </summary>
        private void HandleContextMenuOpening(DataGrid dataGrid, Point clickPosition)
        {
            // Find the ScrollViewer within the DataGrid
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(dataGrid);

            // Store the original ContextMenu if not already stored
            if (originalContextMenu == null)
            {
                // Kept in a field so it can be restored later, after this method or the caller has
                // set the grid's menu to null.
                originalContextMenu = dataGrid.ContextMenu;
            }

            if (scrollViewer != null)
            {
                // Get the width of the vertical scrollbar and the height of the horizontal scrollbar
                double verticalScrollBarWidth = SystemParameters.VerticalScrollBarWidth;
                double horizontalScrollBarHeight = SystemParameters.HorizontalScrollBarHeight;

                // Get the dimensions of the DataGrid
                double dataGridWidth = dataGrid.ActualWidth;
                double dataGridHeight = dataGrid.ActualHeight;

                // Check if the click is over the vertical scrollbar, horizontal scrollbar, or the corner
                bool isOverVerticalScrollBar = clickPosition.X >= (dataGridWidth - verticalScrollBarWidth);
                bool isOverHorizontalScrollBar = clickPosition.Y >= (dataGridHeight - horizontalScrollBarHeight);

                bool isOverCorner = clickPosition.X >= (dataGridWidth - verticalScrollBarWidth) && clickPosition.Y >= (dataGridHeight - horizontalScrollBarHeight);
                bool isOverScrollbar = clickPosition.X >= (dataGridWidth - verticalScrollBarWidth) && clickPosition.Y < (dataGridHeight - horizontalScrollBarHeight);
                bool isOverScrollbar1 = clickPosition.Y >= (dataGridHeight - horizontalScrollBarHeight) && clickPosition.X < (dataGridWidth - verticalScrollBarWidth);

                // If the click is over any scrollbar or the corner, disable the ContextMenu
                if (isOverVerticalScrollBar || isOverHorizontalScrollBar || isOverCorner || isOverScrollbar || isOverScrollbar1)
                {
                    // Setting the menu to null stops it from opening for this click. The condition
                    // is true whenever the click is in the right band or the bottom band, the
                    // shared corner included.
                    dataGrid.ContextMenu = null;
                }
                else
                {
                    // Restore the ContextMenu if the click is not over the scrollbars
                    dataGrid.ContextMenu = originalContextMenu;
                }
            }
        }

        /// <summary>
        /// Clears the left edit flag on a right-click, so a right-click does not leave the grid in
        /// edit mode.
        /// </summary>
        private void LeftFolderListing_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            LeftEdit = false;
        }

        /// <summary>
        /// Shapes the menu just before it opens. The menu is cancelled on the Computer root and on
        /// header clicks. Rename is shown only when exactly one item is selected, and Delete with
        /// its separator only when at least one item is selected.
        /// </summary>
        private void LeftFolderListing_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            try
            {
                // Marking the event handled cancels the opening of the menu while the header shows
                // the root view.
                if (LeftHeader.Text.ToString() == "Computer")
                {
                    e.Handled = true;
                }

                // Set by LeftFolderListing_PreviewMouseRightButtonDown for clicks that hit a
                // header but no row.
                if (IsRightClickOnheader)
                {
                    RightNewFolder.Visibility = Visibility.Collapsed;
                    e.Handled = true;
                }
                else
                {
                    if (LeftFolderListing.SelectedItems.Count != 1)
                    {
                        LeftRename.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        LeftRename.Visibility = Visibility.Visible;
                    }
                }

                // This check runs for header clicks too, so item visibility stays in step with the
                // selection. For example, two selected items show Delete and the separator but
                // hide Rename.
                if (LeftFolderListing.SelectedItems.Count < 1)
                {
                    LeftDelete.Visibility = Visibility.Collapsed;
                    LeftSeparator.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LeftDelete.Visibility = Visibility.Visible;
                    LeftSeparator.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_ContextMenuOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so the hover cursor is changed
        /// only while the window is not showing the wait cursor.
        /// </summary>
        private void viewerToHost_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Shows the hand cursor while over the transfer button, unless the window is showing the
        /// wait cursor.
        /// </summary>
        private void viewerToHost_MouseEnter_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void viewerToHost_MouseLeave_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #region Local

        /// <summary>
        /// Items shown in the location drop-down. They are rebuilt from the root listing by
        /// AddLocalRootFoldersToComboBox.
        /// </summary>
        public ObservableCollection<FolderItem> LocalDropDownList
        {
            get
            {
                return localDropDownList;
            }
            set
            {
                localDropDownList = value;
                NotifyPropertyChanged("localDropDownList");
            }
        }

        /// <summary>
        /// Replaced with a new collection on each listing. The setter raises PropertyChanged so
        /// bindings switch to the new instance.
        /// </summary>
        public ObservableCollection<FolderItem> LeftFolderList
        {
            get
            {
                return _folderList;
            }
            set
            {
                _folderList = value;
                NotifyPropertyChanged("LeftFolderList");
            }
        }

        public ImageSource LeftComboBoxImage
        {
            get
            {
                return _leftComboBoxImage;
            }
            set
            {
                _leftComboBoxImage = value;
                NotifyPropertyChanged("LeftComboBoxImage");
            }
        }

        /// <summary>
        /// Text for the pane's item-count line.
        /// </summary>
        public string LocalItemsCountMsg
        {
            get
            {
                return _localItemsCount;
            }
            set
            {
                _localItemsCount = value;
                NotifyPropertyChanged("LocalItemsCountMsg");
            }
        }

        public string LocalItemsSelectedCountMsg
        {
            get
            {
                return _localItemsSelectedCount;
            }
            set
            {
                _localItemsSelectedCount = value;
                NotifyPropertyChanged("LocalItemsSelectedCountMsg");
            }
        }

        public string LocalItemsSelectedSizeMsg
        {
            get
            {
                return _localItemsSelectedSize;
            }
            set
            {
                _localItemsSelectedSize = value;
                NotifyPropertyChanged("LocalItemsSelectedSizeMsg");
            }
        }

        /// <summary>
        /// Restores the pane at start-up. It reads the saved path and hidden-items state for this
        /// host, trims the path back to a folder that still exists, and lists either that folder or
        /// the Computer root. The hidden-items state then decides which count is shown.
        /// </summary>
        private void PopulateLocalListing()
        {
            try
            {
                IniFileForUnicode ini = new IniFileForUnicode("HostDesc.ini");

                // Both values are stored under the section App.hostMacID; SaveLocalDirectory
                // writes the path back after each listing.
                string sPath = ini.ReadUnicodeData("FTLocalPath", App.hostMacID);
                string sHiddenItemState = ini.ReadUnicodeData("FTLocalHiddenItemState", App.hostMacID);

                // A bare backslash stands for the root view.
                if (sPath == "\\")
                {
                    sPath = "Computer";
                }

                bool bworkfolder = false;
                if (sPath.Equals("Computer") || string.IsNullOrEmpty(sPath))
                {
                    //do nothing
                }
                else
                {
                    string s = string.Empty;
                    // Strips one trailing segment per pass until the path exists or has no
                    // separator left. For example, a missing "D:\A\B" becomes "D:\A", then "D:" if
                    // that is missing too, and the loop stops there.
                    while (LongFilePathHandler.LongPathFileStatus(sPath, out s) == PathStatus.DoesNotExist)
                    {
                        //keep searching parent path until path availability in back
                        if (!sPath.Contains('\\')) break;
                        sPath = sPath.Substring(0, sPath.LastIndexOf('\\'));
                    }
                    // Only a path that still contains a separator is listed as a folder; text such
                    // as "D:" falls back to the root view.
                    if (sPath.Contains('\\')) bworkfolder = true;
                }

                // The root is listed first without being pushed onto history, which fills the
                // drop-down from the drives and shortcuts. The saved folder then replaces the grid
                // contents and is recorded in history.
                if (bworkfolder)
                {
                    PopulateComputerLocalPath(false);
                    LocalFilesFolderListing(sPath, true, true);
                }
                else
                {
                    PopulateComputerLocalPath(true);
                }

                // When hidden items were shown last time, the toggle is checked asynchronously on
                // the dispatcher. Otherwise the count line is set to the non-hidden totals
                // directly.
                if (sHiddenItemState == "1")
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LeftTopPanelHideViewBtn.IsChecked = true;
                    }));
                }
                else
                {
                    UpdateFileFolderCount(false, LeftFolderList);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PopulateLocalListing : " + ex.ToString());
            }
        }

        /// <summary>
        /// Lists the root view and then refreshes the drop-down from it. This order matters because
        /// AddLocalRootFoldersToComboBox reads LeftFolderList.
        /// </summary>
        private void PopulateComputerLocalPath(bool bUpdatePreviousPath = true)
        {
            try
            {
                LocalFilesFolderListing("Computer", true, bUpdatePreviousPath);

                AddLocalRootFoldersToComboBox();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PopulateComputerLocalPath : " + ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the drop-down and the display-name-to-path map from whatever LeftFolderList
        /// currently holds, so it gives the intended result only while the grid shows the root
        /// listing. ToList takes a snapshot, and for duplicate display names the first path stays
        /// in the map.
        /// </summary>
        private void AddLocalRootFoldersToComboBox()
        {
            try
            {
                LocalDropDownList.Clear();
                localDropDownDict.Clear();

                foreach (var localfile in LeftFolderList.ToList())
                {
                    if (!localDropDownDict.ContainsKey(localfile.DisplayName))
                    {
                        localDropDownDict.Add(localfile.DisplayName, localfile.Path); ;
                    }

                    // An item already in the drop-down is not added a second time.
                    if (!LocalDropDownList.Contains(localfile))
                    {
                        LocalDropDownList.Add(localfile);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PopulateComputerLocalPath : " + ex.ToString());
            }
        }

        /// <summary>
        /// Lists one location into the grid. It sets the wait cursor, gathers items for the root or
        /// a directory, then updates the header, the grid, the counts, history and the saved path,
        /// in that order. UI updates go through Dispatcher.Invoke, so the method can be called from
        /// the UI thread or from another thread.
        /// </summary>
        private void LocalFilesFolderListing(string path, bool bUpdateHeader = true, bool bUpdatePreviousPath = true)
        {
            // A second request on the UI thread is dropped while the local side is busy; this
            // covers clicks pumped by the nested frame of a network listing. Calls from other
            // threads skip this check.
            if (this.Dispatcher.CheckAccess() && IsLocalBusy)
            {
                RPCFTLog.WriteLogFile("LocalListing ignored while previous local listing in progress : " + path);
                return;
            }

            try
            {
                RPCFTLog.WriteLogFile("LocalListing path : " + path);

                // Invoke runs synchronously on the UI thread, so the wait cursor is in place
                // before enumeration starts, whichever thread calls this.
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate ()
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                });

                // Converts a pending manual keyboard focus into the rename-guard flag for the
                // duration of the listing; the flag is cleared again after the counts are updated.
                if (IsManualKeyBoardFocus)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }

                List<FolderItem> LocalFileFoldersDetails = new List<FolderItem>();
                // Recorded before enumeration, so other code reading the left source path sees the
                // target of this listing even while it is still being read.
                RPCConstants.LeftSourcePath = path;

                // Root view: the navigation and folder-editing buttons are disabled and dimmed,
                // the progress text is cleared, and the items come from special folders and drives
                // rather than a directory read.
                if (path == "Computer")
                {
                    IsLocalNotInRoot = false;

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        hostToViewer.IsEnabled = false;
                        LocalHome.IsEnabled = false;
                        LocalHome.Opacity = 0.5;
                        LocalFolderUp.IsEnabled = false;
                        LocalFolderUp.Opacity = 0.5;
                        LeftTopPanelCreateNewFolderBtn.Opacity = 0.5;
                        LeftTopPanelDeleteBtn.Opacity = 0.5;
                        LeftTopPanelCreateNewFolderBtn.IsEnabled = false;
                        LeftTopPanelDeleteBtn.IsEnabled = false;

                        UpdateProgress("", 0);
                    }));

                    List<FolderItem> LocalDrivers = new List<FolderItem>();
                    List<FolderItem> LocalShortcuts = new List<FolderItem>();

                    EnumerateLocalDrives(ref LocalDrivers);
                    EnumerateLocalShortcuts(ref LocalShortcuts);

                    // Shortcuts are added before drives, so they appear first in the grid.
                    LocalFileFoldersDetails.AddRange(LocalShortcuts);
                    LocalFileFoldersDetails.AddRange(LocalDrivers);

                    SystemDrivers = GetSystemDrives();
                }
                else
                {
                    IsLocalNotInRoot = true;
                    // Directory paths end with a backslash from here on, e.g. "D:\Data" becomes
                    // "D:\Data\". This is the form passed to history and the ini file.
                    if (!path.EndsWith("\\"))
                    {
                        path += "\\";
                    }

                    // For a network path requested on the UI thread, this runs on a worker thread
                    // while the window stays responsive; otherwise it runs inline.
                    // EnumerateLocalFolder may replace the list through its ref parameter, and
                    // because the local is captured, the replaced list is the one used below.
                    RunLocalNetworkWorkResponsive(path, () =>
                    {
                        EnumerateLocalFolder(path, ref LocalFileFoldersDetails);
                    });

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The host-to-viewer button is enabled only when the other pane has a
                        // selection. Delete starts disabled because the new listing has no
                        // selection.
                        if (RightFolderListing?.SelectedItems.Count > 0)
                        {
                            hostToViewer.IsEnabled = true;
                        }
                        LocalHome.IsEnabled = true;
                        LocalHome.Opacity = 1;
                        LocalFolderUp.IsEnabled = true;
                        LocalFolderUp.Opacity = 1;
                        LeftTopPanelCreateNewFolderBtn.IsEnabled = true;
                        LeftTopPanelCreateNewFolderBtn.Opacity = 1;
                        LeftTopPanelDeleteBtn.IsEnabled = false;
                        LeftTopPanelDeleteBtn.Opacity = 0.5;
                    }));
                }

                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate ()
                {
                    // Header example: "D:\Data\" is shown as "D:\Data". If SystemDrivers contains
                    // the trimmed text, e.g. "C:", the path is shown as "C:\" with its backslash.
                    if (bUpdateHeader)
                    {
                        string sHeaderText = path;
                        if (sHeaderText != "Computer" && sHeaderText.EndsWith("\\"))
                        {
                            sHeaderText = sHeaderText.TrimEnd('\\');
                            if (SystemDrivers.Contains(sHeaderText))
                            {
                                sHeaderText = path;
                            }
                        }

                        // The flag is true only while the header text and combo icon are being set
                        // by this listing.
                        bLocalHeaderChangeFromListing = true;
                        LeftHeader.Text = sHeaderText;
                        UpdateLeftComboboxIcon(sHeaderText);
                        bLocalHeaderChangeFromListing = false;
                    }

                    LeftFolderList.Clear();
                    // Assigning a new collection through the property raises PropertyChanged, so
                    // the grid binds to the fresh items.
                    LeftFolderList = new ObservableCollection<FolderItem>(LocalFileFoldersDetails);

                    // Clears any selection carried over from the previous location.
                    LeftFolderListing.SelectedItem = null;

                    // The cursor is reset only if it is still the wait cursor set above.
                    if (System.Windows.Input.Mouse.OverrideCursor == System.Windows.Input.Cursors.Wait)
                    {
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    }
                });

                // Right after a listing, the count line includes hidden items.
                UpdateFileFolderCount(true, LeftFolderList);

                IsRenameCallMultipletime = false;

                // PopulateLocalListing passes false for its root pass, so only the folder it
                // restores is recorded in history.
                if (bUpdatePreviousPath)
                {
                    UpdatePreviousPathToLocalQueue(path);
                }

                // Persists the path under the same key and section that PopulateLocalListing reads
                // at start-up.
                SaveLocalDirectory(path);

                // Root listing also refreshes the drop-down, now that LeftFolderList holds the
                // drives and shortcuts.
                if (path == "Computer")
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                    {
                        AddLocalRootFoldersToComboBox();
                    });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LocalFilesFolderListing : " + ex.ToString());
            }
        }

        /// <summary>
        /// Counts folders and files in one pass, both in total and excluding hidden items, and
        /// builds a message for each. Both messages are stored in fields; the flag only chooses
        /// which one is shown. For example, three folders (one hidden) and two files give totals of
        /// 3/2 and non-hidden counts of 2/2.
        /// </summary>
        private void UpdateFileFolderCount(bool ShowHiddenItems, ObservableCollection<FolderItem> LocalFileFoldersDetails)
        {
            int iTotalFolders = 0;
            int iTotalFiles = 0;
            int iNonHiddenFolders = 0;
            int iNonHiddenFiles = 0;

            foreach (FolderItem Obj in LocalFileFoldersDetails)
            {
                if (Obj.isFolder)
                {
                    iTotalFolders++;

                    if (!Obj.isHidden)
                        iNonHiddenFolders++;
                }
                else
                {
                    iTotalFiles++;

                    if (!Obj.isHidden)
                        iNonHiddenFiles++;
                }
            }

            _totalLeftFileFolderCountMsg = BuildItemsCountMessage(iTotalFolders, iTotalFiles);
            _nonHiddenLeftFileFolderCountMsg = BuildItemsCountMessage(iNonHiddenFolders, iNonHiddenFiles);
            // The text block is written on the UI thread, since callers may run on other threads.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
            {
                LeftItemsCountTextblock.Text = ShowHiddenItems ? _totalLeftFileFolderCountMsg : _nonHiddenLeftFileFolderCountMsg;
            });
        }

        /// <summary>
        /// Adds every drive except CD-ROM drives, each as a folder item whose path is the drive
        /// root such as "C:\". Any exception ends the loop, but drives already added are kept.
        /// </summary>
        private void EnumerateLocalDrives(ref List<FolderItem> LocalDrivers)
        {
            try
            {
                DriveInfo[] DriveNames = DriveInfo.GetDrives();

                foreach (DriveInfo drive in DriveNames)
                {
                    if (drive.DriveType != DriveType.CDRom)
                    {
                        string Driver = drive.Name;
                        string driveType = drive.DriveType.ToString();
                        // The shell display name becomes the grid text; it can be null when the
                        // lookup throws.
                        string displayName = GetSystemDriveDisplayName(Driver);
                        FolderItem CurrentDriverFile = new FolderItem();

                        CurrentDriverFile.Folder = displayName;
                        CurrentDriverFile.Path = Driver;
                        CurrentDriverFile.isFolder = true;
                        // Drives use icon type 4, which picks an icon from the drive root and type
                        // rather than using the cached folder icon.
                        CurrentDriverFile.Image = GetLocalFileImage(Driver, 4, driveType);

                        LocalDrivers.Add(CurrentDriverFile);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EnumerateLocalDrives : " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the shell for the display name of a drive root via SHGetFileInfo and returns it, or
        /// null if the call throws.
        /// </summary>
        public static string GetSystemDriveDisplayName(string driveRoot)
        {
            try
            {
                SHFILEINFO fileInfo = new SHFILEINFO();
                // SHGFI_USEFILEATTRIBUTES makes the shell use the attribute passed in (a
                // directory) rather than reading the path.
                uint flags = SHGFI_DISPLAYNAME | SHGFI_USEFILEATTRIBUTES;

                // Name of the root directory (e.g., "C:\")
                string path = driveRoot;

                SHGetFileInfo(path, FILE_ATTRIBUTE_DIRECTORY, ref fileInfo, (uint)Marshal.SizeOf(fileInfo), flags);

                return fileInfo.szDisplayName; // This will be the display name (label) of the drive
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds Desktop, Documents, Downloads, Music, Pictures and Videos, each only if its
        /// directory exists. Each has its own try block, so a failure in one is logged with its
        /// name and path and the others are still added.
        /// </summary>
        private void EnumerateLocalShortcuts(ref List<FolderItem> LocalShortcuts)
        {
            try
            {
                string path = string.Empty;
                string name = string.Empty;

                // Desktop
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    // The name is the last path segment. For example, "C:\Users\someone\Desktop"
                    // yields "\Desktop" from Substring, and then "Desktop" after Trim. An empty
                    // path makes LastIndexOf return -1, so Substring throws and the entry is
                    // skipped.
                    name = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');
                    
                    if (System.IO.Directory.Exists(path))
                    {
                        FolderItem CurrentShortcutFile = new FolderItem();
                        CurrentShortcutFile.Folder = name;
                        var converter = new ImageSourceConverter();

                        CurrentShortcutFile.isFolder = true;
                        CurrentShortcutFile.Path = path;
                        CurrentShortcutFile.Image = GetLocalSpecialFolderIcon(name, path);
                        // File.GetLastWriteTime also accepts a directory path and returns the
                        // directory's write time.
                        CurrentShortcutFile.ModifiedDate = System.IO.File.GetLastWriteTime(CurrentShortcutFile.Path).ToString();
                        LocalShortcuts.Add(CurrentShortcutFile);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + name + " Path: " + path);
                    RPCFTLog.WriteLogFile("Desktop Shortcut exception: " + ex.Message);
                }

                // Documents
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    name = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');

                    if (System.IO.Directory.Exists(path))
                    {
                        FolderItem CurrentShortcutFile = new FolderItem();
                        CurrentShortcutFile.Folder = name;
                        var converter = new ImageSourceConverter();

                        CurrentShortcutFile.isFolder = true;
                        CurrentShortcutFile.Path = path;
                        CurrentShortcutFile.Image = GetLocalSpecialFolderIcon(name, path);
                        CurrentShortcutFile.ModifiedDate = System.IO.File.GetLastWriteTime(CurrentShortcutFile.Path).ToString();
                        LocalShortcuts.Add(CurrentShortcutFile);
                    }
                }
                catch(Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + name + " Path: " + path);
                    RPCFTLog.WriteLogFile("Documents Shortcut exception: " + ex.Message);
                }

                // Download
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    // Downloads has no SpecialFolder value here, so its path is built from the
                    // profile folder and it gets a fixed name.
                    path = System.IO.Path.Combine(path, "Downloads");
                    name = "Downloads";

                    if (System.IO.Directory.Exists(path))
                    {
                        FolderItem CurrentShortcutFile = new FolderItem();
                        CurrentShortcutFile.Folder = name;
                        var converter = new ImageSourceConverter();

                        CurrentShortcutFile.isFolder = true;
                        CurrentShortcutFile.Path = path;
                        CurrentShortcutFile.Image = GetLocalSpecialFolderIcon(name, path);
                        CurrentShortcutFile.ModifiedDate = System.IO.File.GetLastWriteTime(CurrentShortcutFile.Path).ToString();
                        LocalShortcuts.Add(CurrentShortcutFile);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + name + " Path: " + path);
                    RPCFTLog.WriteLogFile("Downloads Shortcut exception: " + ex.Message);
                }

                // Music
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    name = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');

                    if (System.IO.Directory.Exists(path))
                    {
                        FolderItem CurrentShortcutFile = new FolderItem();
                        CurrentShortcutFile.Folder = name;
                        var converter = new ImageSourceConverter();

                        CurrentShortcutFile.isFolder = true;
                        CurrentShortcutFile.Path = path;
                        CurrentShortcutFile.Image = GetLocalSpecialFolderIcon(name, path);
                        CurrentShortcutFile.ModifiedDate = System.IO.File.GetLastWriteTime(CurrentShortcutFile.Path).ToString();
                        LocalShortcuts.Add(CurrentShortcutFile);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + name + " Path: " + path);
                    RPCFTLog.WriteLogFile("Music Shortcut exception: " + ex.Message);
                }

                // Pictures
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    name = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');

                    if (System.IO.Directory.Exists(path))
                    {
                        FolderItem CurrentShortcutFile = new FolderItem();
                        CurrentShortcutFile.Folder = name;
                        var converter = new ImageSourceConverter();

                        CurrentShortcutFile.isFolder = true;
                        CurrentShortcutFile.Path = path;
                        CurrentShortcutFile.Image = GetLocalSpecialFolderIcon(name, path);
                        CurrentShortcutFile.ModifiedDate = System.IO.File.GetLastWriteTime(CurrentShortcutFile.Path).ToString();
                        LocalShortcuts.Add(CurrentShortcutFile);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + name + " Path: " + path);
                    RPCFTLog.WriteLogFile("Pictures Shortcut exception: " + ex.Message);
                }

                // Videos
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                    name = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');

                    if (System.IO.Directory.Exists(path))
                    {
                        FolderItem CurrentShortcutFile = new FolderItem();
                        CurrentShortcutFile.Folder = name;
                        var converter = new ImageSourceConverter();

                        CurrentShortcutFile.isFolder = true;
                        CurrentShortcutFile.Path = path;
                        CurrentShortcutFile.Image = GetLocalSpecialFolderIcon(name, path);
                        CurrentShortcutFile.ModifiedDate = System.IO.File.GetLastWriteTime(CurrentShortcutFile.Path).ToString();
                        LocalShortcuts.Add(CurrentShortcutFile);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + name + " Path: " + path);
                    RPCFTLog.WriteLogFile("Videos Shortcut exception: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EnumerateLocalShortcuts : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reports whether a path is on a network location. It returns true for UNC paths and for
        /// paths whose drive root is a network drive, and false for empty input, rootless paths or
        /// any error.
        /// </summary>
        private bool IsLocalNetworkPath(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                if (path.StartsWith(@"\\"))
                {
                    return true;
                }

                // For example, "Z:\Share\x" gives the root "Z:\", whose drive type is then
                // checked.
                string root = Path.GetPathRoot(path);
                if (string.IsNullOrEmpty(root))
                {
                    return false;
                }

                System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(root);
                return driveInfo.DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs work so that a slow network read does not freeze the window. Off the UI thread, or
        /// for non-network paths, the work runs inline. Otherwise it runs on a background STA
        /// thread while the UI thread pumps a nested DispatcherFrame, so the window keeps
        /// repainting, and the pane's controls ignore hit tests until the work finishes.
        /// </summary>
        private void RunLocalNetworkWorkResponsive(string path, Action work)
        {
            if (!this.Dispatcher.CheckAccess() || !IsLocalNetworkPath(path))
            {
                work.Invoke();
                return;
            }

            // These elements stop receiving mouse input during the work; their previous
            // IsHitTestVisible values are saved so that they are restored rather than forced to
            // true.
            UIElement[] ftElements = new UIElement[]
            {
                LeftFolderListing,
                LeftTopPanel,
                LeftTopTopbar,
                viewerToHost,
                hostToViewer
            };

            bool[] previousHitTestStates = new bool[ftElements.Length];
            DispatcherFrame frame = new DispatcherFrame();
            Exception workException = null;

            // The busy state is set before the frame is pushed and cleared in finally, so it is
            // lifted even if the work fails.
            SetLocalBusy(true);
            try
            {
                for (int i = 0; i < ftElements.Length; i++)
                {
                    previousHitTestStates[i] = ftElements[i].IsHitTestVisible;
                    ftElements[i].IsHitTestVisible = false;
                }

                Thread thread = new Thread(() =>
                {
                    try
                    {
                        work.Invoke();
                    }
                    catch (Exception ex)
                    {
                        workException = ex;
                    }
                    finally
                    {
                        // Ending the frame in finally lets PushFrame return even when the work
                        // throws; without it the UI thread would stay in the nested loop.
                        frame.Continue = false;
                    }
                })
                {
                    IsBackground = true
                };
                // The worker runs in a single-threaded apartment before it starts.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                // Blocks this call but keeps processing dispatcher messages until frame.Continue
                // is set to false by the worker.
                Dispatcher.PushFrame(frame);
            }
            finally
            {
                // Restored in finally, so the controls regain input even if PushFrame throws.
                for (int i = 0; i < ftElements.Length; i++)
                {
                    ftElements[i].IsHitTestVisible = previousHitTestStates[i];
                }

                SetLocalBusy(false);
            }

            if (workException != null)
            {
                // An exception from the worker is rethrown on the calling thread with its original
                // stack trace preserved.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(workException).Throw();
            }
        }

        /// <summary>
        /// Reads one directory with FindFirstFileW/FindNextFile and adds all its folders and then
        /// all its files to the list, skipping "." and "..". Names matching ".rpctemp" are then
        /// filtered out. An unreadable directory reports a permission message and adds nothing.
        /// </summary>
        private void EnumerateLocalFolder(string path, ref List<FolderItem> LocalFileFoldersDetails)
        {
            List<FolderItem> LocalFiles = new List<FolderItem>();
            List<FolderItem> LocalFolders = new List<FolderItem>();
            // -1 is INVALID_HANDLE_VALUE, the value FindFirstFileW returns on failure; it also
            // marks the handle as not opened for FindClose.
            IntPtr hFind = new IntPtr(-1);
            IntPtr ret = (IntPtr)hFind;

            try
            {
                WIN32_FIND_DATAW fiData;
                string normalizedPath = CommonEnum.GetInstance.NormalizeFilePath(path);
                 // The pattern is the normalised directory plus "\*", or just "*" when it already
                 // ends with a backslash, which matches every entry.
                 ret = FindFirstFileW(normalizedPath + (normalizedPath.EndsWith(@"\") ? "*" : @"\*"), out fiData);
                if (ret != hFind)
                {
                    do
                    {
                        if (fiData.cFileName == "." || fiData.cFileName == "..")
                            continue;
                        // Item paths are built from the path as passed in, not the normalised one,
                        // so they stay in the form the rest of the pane uses.
                        string currentPath = path + (path.EndsWith(@"\") ? "" : @"\") + fiData.cFileName;

                        FolderItem fileFolderItem = new FolderItem();
                        if ((fiData.dwFileAttributes & FileAttributes.Directory) != 0)
                        {
                            fileFolderItem.Folder = fiData.cFileName;
                            fileFolderItem.Path = currentPath;
                            fileFolderItem.isFolder = true;
                            fileFolderItem.Image = GetLocalFileImage(fileFolderItem.DisplayName, 1);
                            // FILETIME is split into two 32-bit halves: high << 32 plus the low
                            // part. The low part is cast to uint so that a value with its top bit
                            // set is not sign-extended into a negative number.
                            long FiledwLowDateTime = fiData.ftLastWriteTime.dwHighDateTime;
                            FiledwLowDateTime = FiledwLowDateTime << 32;
                            fileFolderItem.ModifiedDate = DateTime.FromFileTime(FiledwLowDateTime + (uint)fiData.ftLastWriteTime.dwLowDateTime).ToString();
                            fileFolderItem.isHidden = ((fiData.dwFileAttributes & FileAttributes.Hidden) != 0);

                            LocalFolders.Add(fileFolderItem);
                        }
                        else
                        {
                            fileFolderItem.Folder = fiData.cFileName;
                            fileFolderItem.Path = currentPath;
                            fileFolderItem.isFolder = false;
                            fileFolderItem.Image = GetLocalFileImage(fiData.cFileName, 0);
                            long FilenFileSizeLow = fiData.nFileSizeLow;
                            // nFileSizeLow is signed here, so a negative value is moved into the
                            // unsigned range: -1 becomes 4294967295.
                            if (fiData.nFileSizeLow < 0)
                            {
                                FilenFileSizeLow += (long)Math.Pow(2, 32);
                            }
                            // Each unit of the high part adds 2^32 bytes; e.g. high 1 and low 0
                            // gives 4294967296.
                            if (fiData.nFileSizeHigh > 0)
                            {
                                FilenFileSizeLow += fiData.nFileSizeHigh * (long)Math.Pow(2, 32);
                            }
                            fileFolderItem.Size = FilenFileSizeLow.ToString();
                            fileFolderItem.SizeInBytes = FilenFileSizeLow;
                            long dwLowDateTime = fiData.ftLastWriteTime.dwHighDateTime;
                            dwLowDateTime = dwLowDateTime << 32;
                            fileFolderItem.ModifiedDate = DateTime.FromFileTime(dwLowDateTime + (uint)fiData.ftLastWriteTime.dwLowDateTime).ToString();
                            fileFolderItem.isHidden = ((fiData.dwFileAttributes & FileAttributes.Hidden) != 0);

                            LocalFiles.Add(fileFolderItem);
                        }

                    } while (FindNextFile(ret, out fiData) != false);
                }
                else
                {
                    // A failed FindFirstFileW is reported to the user as missing access and logged
                    // to the transfer log.
                    UpdateProgress(Properties.strings.String_Donothavepermissiontoaccess + " : " + path, 0);
                    UpdateMultipleTransferLogsUI("Access denied for folder path " + path);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EnumerateLocalFolder : " + ex.ToString());
            }
            finally
            {
                // The find handle is closed only when it was opened, including when an exception
                // stopped the loop.
                if (ret != hFind) FindClose(ret);
            }

            // Folders are added ahead of files.
            LocalFileFoldersDetails.AddRange(LocalFolders);
            LocalFileFoldersDetails.AddRange(LocalFiles);

            // The pattern matches anywhere in the name, and the dot matches any character.
            // Reassigning the ref parameter replaces the caller's list with the filtered one.
            Regex rx = new Regex(".rpctemp", RegexOptions.Compiled);
            LocalFileFoldersDetails = LocalFileFoldersDetails.Where(x => !IsFileRPCTemp(x.Folder, rx)).ToList();
        }

        // return true, if file name matches the "rpctemp" pattern
        private bool IsFileRPCTemp(string filename, Regex rx)
        {
            if (rx.IsMatch(filename))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the listed path under the host's section, so the next PopulateLocalListing starts
        /// from this location.
        /// </summary>
        private void SaveLocalDirectory(string sLocalPath)
        {
            try
            {
                IniFileForUnicode ini = new IniFileForUnicode("HostDesc.ini");
                ini.WriteUnicode("FTLocalPath", sLocalPath, App.hostMacID);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SaveLocalDirectory : " + ex.ToString());
            }
        }

        //nType = 0 - File
        //nType = 1 - Folder
        //nType = 4 - Drive
        private ImageSource GetLocalFileImage(string m_name, int nType, string driveType = "")
        {
            // Returns a frozen icon: one shared folder icon, one icon per file extension, or a
            // drive icon looked up each time. Folder and extension icons are cached under a lock,
            // and frozen images can be used by the UI even when built on the worker thread. Any
            // failure, or an unknown type, falls through to the bundled default file image.
            ImageSource image;

            try
            {
                if (nType == 1)
                {
                    // The lock is needed because this can run on the network worker thread as well
                    // as the UI thread.
                    lock (localIconCollectionLock)
                    {
                        if (localIconCollection.ContainsKey("Folder"))
                        {
                            image = localIconCollection["Folder"];
                        }
                        else
                        {
                            image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                IntPtr.Zero,
                                System.Windows.Int32Rect.Empty,
                                BitmapSizeOptions.FromEmptyOptions());
                            // Frozen before it enters the cache; freezing it again below has no
                            // effect on an already frozen image.
                            image.Freeze();

                            localIconCollection.Add("Folder", image);
                        }
                    }

                    image.Freeze();
                    return image;
                }
                else if (nType == 4)
                {
                    // Drive icons are not cached, since they depend on both the root and the drive
                    // type.
                    image = GetDriveIconImageSource(m_name, driveType);
                    image.Freeze();
                    return image;
                }
                else if (nType == 0)
                {
                    // The key starts at the first dot: "archive.tar.gz" gives ".tar.gz". A name
                    // with no dot makes IndexOf return -1, Substring throws, and the default image
                    // below is used.
                    string FileExtn = m_name.Substring(m_name.IndexOf("."));

                    lock (localIconCollectionLock)
                    {
                        if (localIconCollection.ContainsKey(FileExtn))
                        {
                            image = localIconCollection[FileExtn];
                        }
                        else
                        {
                            image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                    Etier.IconHelper.IconReader.IconFromExtension(FileExtn, Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                                    IntPtr.Zero,
                                                    System.Windows.Int32Rect.Empty,
                                                    BitmapSizeOptions.FromEmptyOptions());
                            image.Freeze();

                            localIconCollection.Add(FileExtn, image);
                        }
                    }

                    image.Freeze();
                    return image;
                }
            }
            catch (Exception ex)
            {
            }

            // Fallback image loaded from the application's resources.
            image = BitmapFrame.Create(Application.GetResourceStream(
                        new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
            image.Freeze();

            return image;
        }
        #endregion
    }
}
