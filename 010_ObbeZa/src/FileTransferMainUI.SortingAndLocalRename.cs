/*
 * Handles the two file panels of the transfer window. It sizes each panel's first column, sorts
 * rows with folders and files kept in separate groups, creates new folders in the left panel and
 * renames left-panel items in place. The new-folder handlers call CreateNewDirectory, re-run
 * DataGrid_Sorting with the column's SortDirection cleared so the last direction is reapplied,
 * then select the new row and start editing it. Enter in the edit box, or loss of focus, calls
 * LocalRename, which moves the item on disk, reloads the listing and reselects the row by path.
 * The steps share state: LeftCurrentContextItem, the last sorted column and direction per panel,
 * isEnterpressed and anyWhereClick.
 */
using GongSolutions.Wpf.DragDrop;

using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Keeps the first (name) column of the left grid at a fixed share of the grid width
        /// whenever the grid resizes: 40 percent normally, 60 percent when the window is maximized.
        /// For a grid 1000 pixels wide that is 400 or 600 pixels. The computed width is also stored
        /// in LeftNamecoulmwidth, which the cell-size handler below also writes.
        /// </summary>
        private void LeftFolderListing_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            double datagridactualwidth = LeftFolderListing.ActualWidth;

            double firstcoulmwidth = datagridactualwidth * 0.4;
            if (this.WindowState == WindowState.Maximized)
            {
                firstcoulmwidth = datagridactualwidth * 0.6;
            }
            // The width is applied only once the grid has at least three columns, so a resize
            // before the columns exist changes nothing.
            if (LeftFolderListing.Columns.Count >= 3)
            {
                LeftFolderListing.Columns[(0)].Width = new DataGridLength(firstcoulmwidth);
                LeftNamecoulmwidth = firstcoulmwidth;

            }
        }


        /// <summary>
        /// Same sizing rule as the left grid, applied to the right grid and recorded in
        /// RightNamecoulmnwidth.
        /// </summary>
        private void RightFolderListing_SizeChanged_1(object sender, System.Windows.SizeChangedEventArgs e)
        {
            double datagridactualwidth = RightFolderListing.ActualWidth;
            double firstcoulmwidth = datagridactualwidth * 0.4;
            if (this.WindowState == WindowState.Maximized)
            {
                firstcoulmwidth = datagridactualwidth * 0.6;
            }

            if (RightFolderListing.Columns.Count >= 3)
            {
                RightFolderListing.Columns[0].Width = new DataGridLength(firstcoulmwidth);

                RightNamecoulmnwidth = firstcoulmwidth;
            }

        }

        /// <summary>
        /// Custom sort handler for the left listing that replaces the DataGrid's built-in sort.
        /// Folders and files are sorted separately by the clicked column and then joined, so the
        /// two groups never interleave. The result is a new ObservableCollection assigned to
        /// LeftFolderList and to the sender's ItemsSource. The column arrow and the last-sort
        /// fields are updated so that a later programmatic re-sort can repeat this sort.
        /// </summary>
        public void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                // A column that is currently Ascending flips to Descending; one that is Descending
                // or unsorted becomes Ascending.
                ListSortDirection direction = (e.Column.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;

                // The new-folder and rename code sets SortDirection to null before calling this
                // method directly. In that case the stored last direction is reused instead of
                // toggled, so the list is re-sorted the way the user last saw it.
                if (e.Column.SortDirection == null)
                {
                    direction = _lastSortDirection;
                }

                // Marking the event handled stops the DataGrid from applying its own sort on top
                // of the collection built here.
                e.Handled = true;

                var folders = LeftFolderList.Where(item => item._isFolder);
                var files = LeftFolderList.Where(item => !item._isFolder);
                // The trimmed header text selects the sort key, so the cases must match the column
                // headers exactly; any other header returns before anything changes.
                string columnname = e.Column.Header.ToString().Trim();
                IOrderedEnumerable<FolderItem> sortedFolders;
                IOrderedEnumerable<FolderItem> sortedFiles;
                switch (columnname)
                {
                    case "Size":

                        // Size strings go through ParseFileSize, so entries without a plain
                        // numeric size sort as 0.
                        sortedFolders = (direction == ListSortDirection.Ascending) ? folders.OrderBy(item => ParseFileSize(item.Size)) : folders.OrderByDescending(item => ParseFileSize(item.Size));
                        sortedFiles = (direction == ListSortDirection.Ascending) ? files.OrderBy(item => ParseFileSize(item.Size)) : files.OrderByDescending(item => ParseFileSize(item.Size));

                        break;
                    case "Name":
                        sortedFolders = (direction == ListSortDirection.Ascending) ? folders.OrderBy(item => item._displayName) : folders.OrderByDescending(item => item._displayName);
                        sortedFiles = (direction == ListSortDirection.Ascending) ? files.OrderBy(item => item._displayName) : files.OrderByDescending(item => item._displayName);
                        break;
                    case "Date Modified":
                        sortedFolders = (direction == ListSortDirection.Ascending) ? folders.OrderBy(item => item.ModifiedDateSort) : folders.OrderByDescending(item => item.ModifiedDateSort);
                        sortedFiles = (direction == ListSortDirection.Ascending) ? files.OrderBy(item => item.ModifiedDateSort) : files.OrderByDescending(item => item.ModifiedDateSort);
                        break;
                    default:
                        return;
                }

                // Ascending puts folders first; descending reverses the whole order, so files come
                // first. For example, folders A and B with files x and y sorted by name give A B x
                // y ascending and y x B A descending.
                var sortedList = (direction == ListSortDirection.Ascending) ? sortedFolders.Concat(sortedFiles) : sortedFiles.Concat(sortedFolders);

                LeftFolderList = new ObservableCollection<FolderItem>(sortedList);
                var STC = LeftFolderListing.SelectedItems;
                (sender as System.Windows.Controls.DataGrid).ItemsSource = LeftFolderList;

                e.Column.SortDirection = direction;
                // The column and direction are remembered so the new-folder and rename paths can
                // re-sort without a header click.
                _lastSortedColumn = e.Column;
                _lastSortDirection = direction;
                // The selection is cleared and rebuilt from
                // SharedResources.GlobalDragSelectHistory, because the rebound collection no
                // longer carries the old selection.
                LeftFolderListing.UnselectAll();
                foreach (object item in SharedResources.GlobalDragSelectHistory)
                    LeftFolderListing.SelectedItems.Add(item);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Converts a Size string to a number for sorting; any text that long.TryParse rejects,
        /// including null or empty, becomes 0. "2048" gives 2048, while "2 KB" gives 0.
        /// </summary>
        private long ParseFileSize(string size)
        {
            if (long.TryParse(size, out long result))
            {
                return result;
            }
            return 0;
        }
        /// <summary>
        /// Right-grid counterpart of DataGrid_Sorting, working on RightFolderList. It keeps its own
        /// last column and direction in _RightlastSortedColumn and _RightlastSortDirection, so each
        /// panel remembers its sort separately.
        /// </summary>
        private void RightFolderListing_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                ListSortDirection direction = (e.Column.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                // As on the left, a null direction marks a programmatic re-sort that reuses the
                // stored right-panel direction.
                if (e.Column.SortDirection == null)
                {
                    direction = _RightlastSortDirection;
                }
                e.Handled = true;

                var folders = RightFolderList.Where(item => item._isFolder);
                var files = RightFolderList.Where(item => !item._isFolder);
                string columnname = e.Column.Header.ToString().Trim();
                IOrderedEnumerable<FolderItem> sortedFolders;
                IOrderedEnumerable<FolderItem> sortedFiles;
                switch (columnname)
                {
                    case "Size":
                        sortedFolders = (direction == ListSortDirection.Ascending) ? folders.OrderBy(item => ParseFileSize(item.Size)) : folders.OrderByDescending(item => ParseFileSize(item.Size));
                        sortedFiles = (direction == ListSortDirection.Ascending) ? files.OrderBy(item => ParseFileSize(item.Size)) : files.OrderByDescending(item => ParseFileSize(item.Size));
                        break;
                    case "Name":
                        sortedFolders = (direction == ListSortDirection.Ascending) ? folders.OrderBy(item => item._displayName) : folders.OrderByDescending(item => item._displayName);
                        sortedFiles = (direction == ListSortDirection.Ascending) ? files.OrderBy(item => item._displayName) : files.OrderByDescending(item => item._displayName);
                        break;
                    case "Date Modified":
                        sortedFolders = (direction == ListSortDirection.Ascending) ? folders.OrderBy(item => item.ModifiedDateSort) : folders.OrderByDescending(item => item.ModifiedDateSort);
                        sortedFiles = (direction == ListSortDirection.Ascending) ? files.OrderBy(item => item.ModifiedDateSort) : files.OrderByDescending(item => item.ModifiedDateSort);
                        break;
                    default:
                        return;
                }

                // Folders lead when ascending and files lead when descending, matching the left
                // panel.
                var sortedList = (direction == ListSortDirection.Ascending) ? sortedFolders.Concat(sortedFiles) : sortedFiles.Concat(sortedFolders);

                RightFolderList = new ObservableCollection<FolderItem>(sortedList);

                (sender as System.Windows.Controls.DataGrid).ItemsSource = RightFolderList;

                e.Column.SortDirection = direction;

                _RightlastSortedColumn = e.Column;
                _RightlastSortDirection = direction;
                // The selection is rebuilt from the same shared drag-select history as on the
                // left.
                RightFolderListing.UnselectAll();
                foreach (object item in SharedResources.GlobalDragSelectHistory)
                    RightFolderListing.SelectedItems.Add(item);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// When a left-grid cell is resized, its actual width replaces the stored name-column
        /// width, and iscellSizechanged records that a cell-driven width is now in effect.
        /// </summary>
        private void LeftCell_SizedChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGridCell)
            {
                LeftNamecoulmwidth = ((System.Windows.Controls.DataGridCell)sender).ActualWidth;
                iscellSizechanged = true;
            }
        }

        /// <summary>
        /// Right-grid counterpart of LeftCell_SizedChanged, writing RightNamecoulmnwidth and the
        /// same shared flag.
        /// </summary>
        private void RightCell_SizedChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGridCell)
            {
                RightNamecoulmnwidth = ((System.Windows.Controls.DataGridCell)sender).ActualWidth;
                iscellSizechanged = true;
            }
        }


        /// <summary>
        /// Context-menu handler for creating a folder in the left panel. It chooses a parent path,
        /// creates a uniquely named folder through CreateNewDirectory, re-sorts with the last sort,
        /// then selects the new row and opens it for editing so the user can type its name at once.
        /// The wait cursor shown at the start is reset to the arrow at the end, also after an
        /// exception.
        /// </summary>
        private void LeftNewFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {

                string leftpath = string.Empty;
                LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                if (LeftCurrentContextItem != null)
                {
                    // For a selected folder, the parent is its Path up to and including the last
                    // separator, so the new folder is created beside it: a selected C:\data\docs
                    // gives C:\data\. For a selected file, or with nothing selected, the path
                    // shown in LeftHeader is used.
                    if (LeftCurrentContextItem.isFolder)
                    {
                        string str = LeftCurrentContextItem.Path;
                        string path = LeftCurrentContextItem.Path.Substring(0, LeftCurrentContextItem.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        leftpath = path;
                    }
                    else
                    {
                        leftpath = LeftHeader.Text.ToString();
                    }
                }
                else
                {
                    leftpath = LeftHeader.Text.ToString();
                }
                // An empty path leaves nowhere to create the folder, so the handler stops without
                // a message.
                if (String.IsNullOrEmpty(leftpath))
                {
                    return;
                }
                FolderItem newItem = CreateNewDirectory(leftpath);
                if (newItem != null)
                {
                    // Clearing SortDirection makes DataGrid_Sorting reapply _lastSortDirection
                    // instead of toggling it, so the new folder lands where the current sort
                    // places it.
                    if (_lastSortedColumn != null)
                    {
                        _lastSortedColumn.SortDirection = null;
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                    // The selection is set after the re-sort, because the sort replaces the
                    // collection and rebuilds the selection.
                    this.LeftFolderListing.SelectedItem = LeftCurrentContextItem = newItem;

                    LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                    // UpdateLayout realizes the row so that BeginEdit inside
                    // SetCurrentItemInEditMode has a cell to edit.
                    this.LeftFolderListing.UpdateLayout();
                    // If no cell could be put into edit mode, the left listing is reloaded instead
                    // so that the new folder still appears.
                    if (SetCurrentItemInEditMode(true, sender) == false)
                    {
                        LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                    }
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + newItem.Path, 0);
                }
            }
            catch (Exception ex)
            {
                // Any exception shows the folder-creation-failed text in the progress area and is
                // written to the log.
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreationfailed, 0);
                RPCFTLog.WriteLogFile("Exeception in LeftNewFolder_Click  " + ex.ToString());
            }
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }


        /// <summary>
        /// Creates a folder under parentFolder, using a name no existing directory has taken, and
        /// adds it to the left listing. It returns the new FolderItem, or null when the parent does
        /// not exist or creation fails. Failures are logged, shown in the progress text and the
        /// transfer log, and reported in a small message box.
        /// </summary>
        private FolderItem CreateNewDirectory(string parentFolder)
        {

            string NewFolderName = global::ObbeZa.Properties.strings.String_NewFolder;
            //create a unique directory name
            string proposedNewFolderName = NewFolderName;
            string proposedCleanNewFolder = proposedNewFolderName;
            string sPath = "";
            PathStatus path;
            try
            {
                sPath = string.Empty;
                // The parent is checked first through LongFilePathHandler, so no folder is
                // attempted under a path that is gone.
                path = LongFilePathHandler.LongPathFileStatus(parentFolder, out sPath);
                if (path == PathStatus.DoesNotExist)
                {
                    return null;
                }

                proposedCleanNewFolder = Path.Combine(parentFolder, NewFolderName);

                path = LongFilePathHandler.LongPathFileStatus(proposedCleanNewFolder, out sPath);
                // The counter starts at 1. While the base name is taken, the candidates are the
                // base name followed by " 1", " 2" and so on, each checked until the status is no
                // longer DirectoryExists. If the base name and " 1" both exist, the folder gets
                // the " 2" suffix.
                int j = 1;
                while (path == PathStatus.DirectoryExists)
                {
                    proposedNewFolderName = string.Format("{0} {1}", NewFolderName, j);
                    proposedCleanNewFolder = Path.Combine(parentFolder, proposedNewFolderName);
                    path = LongFilePathHandler.LongPathFileStatus(proposedCleanNewFolder, out sPath);
                    ++j;
                }

                // On failure, sPath holds the handler's output, and that output is what gets
                // logged.
                bool result = LongFilePathHandler.CreateLongPathDirectories(proposedCleanNewFolder, out sPath);
                if (result == false)
                {
                    RPCFTLog.WriteLogFile("Exeception in CreateNewDirectory  " + sPath);
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_Thefolder + "  \"" + proposedCleanNewFolder + "\" " + global::ObbeZa.Properties.strings.Text_couldnotbecreatedAccessisdenied, 0);
                    UpdateMultipleTransferLogsUI("Folder path " + proposedCleanNewFolder + " could not be created");

                    CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not create the folder", 1, "");
                    return null;
                }
                // The FolderItem is built by hand instead of by re-reading the directory; its
                // modified date is the current local time as text.
                FolderItem newFolderItem = new FolderItem();
                newFolderItem.Folder = proposedNewFolderName;
                newFolderItem.isFolder = true;
                newFolderItem.Path = proposedCleanNewFolder;
                newFolderItem.Image = Etier.IconHelper.IconReader.GetFolderIcon(newFolderItem.Path, Etier.IconHelper.IconReader.IconSize.Small, Etier.IconHelper.IconReader.FolderType.Closed);
                newFolderItem.ModifiedDate = DateTime.Now.ToString();

                // The grid's current Items are copied into a new collection with the new item
                // added, and that collection becomes the ItemsSource. The item is also appended to
                // LeftFolderList, so that the next DataGrid_Sorting, which reads LeftFolderList,
                // includes it.
                ObservableCollection<FolderItem> oCollection = new ObservableCollection<FolderItem>();
                foreach (object item in LeftFolderListing.Items)
                {
                    oCollection.Add(item as FolderItem);
                }
                oCollection.Add(newFolderItem);
                LeftFolderList.Add(newFolderItem);
                LeftFolderListing.ItemsSource = oCollection;
                UpdateMultipleTransferLogsUI("Folder path " + proposedCleanNewFolder + " created");
                return newFolderItem;


            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exeception in CreateNewDirectory  " + ex.ToString());
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Thefolder + "  \"" + proposedCleanNewFolder + "\" " + global::ObbeZa.Properties.strings.Text_couldnotbecreatedAccessisdenied, 0);
                UpdateMultipleTransferLogsUI("Folder path " + proposedCleanNewFolder + " could not be created");
                CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not create the folder", 1, "");

                return null;
            }
        }

        /// <summary>
        /// Left Panel Create New Folder Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftTopPanelCreateNewFolderClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {

                // Toolbar version of the new-folder handler. The folder is created in the path
                // shown in LeftHeader, whatever is selected; the remaining steps follow
                // LeftNewFolder_Click.
                string leftpath = LeftHeader.Text;

                if (string.IsNullOrEmpty(leftpath))
                {
                    return;
                }
                FolderItem newItem = CreateNewDirectory(leftpath);
                if (newItem != null)
                {
                    // Same re-sort with a cleared direction as in LeftNewFolder_Click, so the new
                    // item sits where the current order places it.
                    if (_lastSortedColumn != null)
                    {
                        _lastSortedColumn.SortDirection = null;
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                    LeftFolderListing.SelectedItem = newItem;
                    LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                    this.LeftFolderListing.UpdateLayout();
                    if (SetCurrentItemInEditMode(true, sender) == false)
                    {
                        LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                    }
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + newItem.Path, 0);
                }

            }
            catch (Exception ex)
            {
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreationfailed, 0);
                RPCFTLog.WriteLogFile("Exeception in new folder creation  " + ex.ToString());
            }
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }


        /// <summary>
        /// Starts editing the first selected cell of the left grid and returns true, or returns
        /// false when no cell is selected. It also refreshes LeftCurrentContextItem, which
        /// LocalRename reads as the item being renamed, and sets _isFolderInRename.
        /// </summary>
        private Boolean SetCurrentItemInEditMode(bool EditMode, Object sender)
        {
            Boolean result = false;
            if (LeftFolderListing.SelectedCells.Count > 0)
            {
                LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                DataGridCellInfo selectedCell = LeftFolderListing.SelectedCells[0];
                // The row is found again by its item in Items and the column by its display index,
                // so that CurrentCell points at the selected cell before BeginEdit.
                int beginRowIndex = LeftFolderListing.Items.IndexOf(selectedCell.Item);
                int beginColumnIndex = selectedCell.Column.DisplayIndex;
                LeftFolderListing.CurrentCell = new DataGridCellInfo(LeftFolderListing.Items[beginRowIndex], LeftFolderListing.Columns[beginColumnIndex]);
                LeftFolderListing.BeginEdit();
                result = true;
                _isFolderInRename = true;
            }

            return result;
        }

        private void LeftTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LeftTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows a hand cursor over the toolbar button, except while the window's cursor is the
        /// wait cursor.
        /// </summary>
        private void LeftTopPanelCreateNewFolderBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Restores the arrow when the pointer leaves the button, with the same wait-cursor guard.
        /// </summary>
        private void LeftTopPanelCreateNewFolderBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Key handler of the edit text box in the left grid. Any key marks a left edit as in
        /// progress. Enter performs the rename, ends edit mode, commits the grid edit, returns
        /// focus to the grid and re-sorts with the last direction, so the renamed item moves to its
        /// sorted place.
        /// </summary>
        private void EditableTextBlock_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                LeftEdit = true;
                IsManualKeyBoardFocus = true;
                if (e.Key == Key.Return)
                {
                    // isEnterpressed tells the lost-focus handler that Enter has already renamed,
                    // so committing the edit and moving focus do not start a second rename.
                    isEnterpressed = true;
                    LeftEdit = false;
                    LocalRename(sender);
                    IsManualKeyBoardFocus = false;
                    LeftCurrentCellEditMode = false;
                    _isFolderInRename = false;
                    LeftFolderListing.CommitEdit();
                    LeftFolderListing.Focus();
                    if (_lastSortedColumn != null)
                    {
                        _lastSortedColumn.SortDirection = null;
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                }
                else
                {
                    // Any other key clears the flag, so a later loss of focus does the rename.
                    isEnterpressed = false;
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EditableTextBlock_KeyDown : " + ex.ToString());
            }
        }
        /// <summary>
        /// Renames when the edit box loses focus without Enter, as when the user clicks elsewhere.
        /// anyWhereClick is true only during that call, which makes LocalRename skip the empty-name
        /// message. A set IsRenameCallMultipletime skips the rename; edit mode is cleared either
        /// way.
        /// </summary>
        private void EditableTextBlock_LostKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (!IsRenameCallMultipletime)
                {
                    if (isEnterpressed == false)
                    {
                        anyWhereClick = true;
                        LocalRename(sender);
                        anyWhereClick = false;
                    }
                }
                LeftCurrentCellEditMode = false;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EditableTextBlock_LostKeyboardFocus_1 : " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies the typed name to LeftCurrentContextItem on disk. The new path is the item's
        /// parent path plus the trimmed name; folders are moved with MoveLongPathDirectory and
        /// files with MoveLongPathFile. The left listing is then reloaded and the row reselected by
        /// path: the new path when the move succeeded, otherwise the old one. Errors are logged and
        /// reported to the user rather than thrown.
        /// </summary>
        private void LocalRename(Object sender)
        {
            try
            {
                IsFolderAndFileInEditMode = false;
                bool setFocus = false;
                string sourceDirectory = string.Empty;
                string destinationDirectory = string.Empty;
                bool isRename = false;

                string newName = "";
                // The typed text is read from the first TextBox named EditTextBox in the left
                // grid's visual tree; if there is none, the name stays empty.
                foreach (var child in FindVisualChildren<TextBox>(LeftFolderListing))
                {
                    if (child.Name == "EditTextBox")
                    {
                        newName = child.Text;
                        break;
                    }
                }

                // After trimming, a name made only of spaces counts as empty and takes the
                // empty-name branch.
                newName = newName.Trim();

                if (LeftCurrentContextItem == null)
                {
                    RPCFTLog.WriteLogFile("LeftCurrentContextItem is null @ LocalRename");
                    return;
                }

                // isRename only decides whether the success message is shown at the end; whether a
                // move happens depends on comparing the full paths.
                if (LeftCurrentContextItem.DisplayName != newName)
                {
                    isRename = true;
                }
                //Rename Folder code
                if (LeftCurrentContextItem.isFolder)
                {
                    sourceDirectory = LeftCurrentContextItem.Path;
                    sourceDirectory = sourceDirectory.Trim();

                    // Keeps everything up to and including the last separator, so C:\data\old
                    // renamed to new gives C:\data\new.
                    string path = LeftCurrentContextItem.Path.Substring(0, LeftCurrentContextItem.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = path + newName;
                    destinationDirectory = destinationDirectory.Trim();
                    try
                    {
                        if (!string.IsNullOrEmpty(newName))
                        {

                            // An unchanged path needs no move; setFocus stays false and the
                            // original item is reselected.
                            if (sourceDirectory != destinationDirectory)
                            {
                                string result = string.Empty;
                                if (LongFilePathHandler.MoveLongPathDirectory(sourceDirectory, destinationDirectory, out result))
                                {
                                    setFocus = true;
                                    UpdateMultipleTransferLogsUI("Folder path " + sourceDirectory + " renamed to " + destinationDirectory);
                                }
                                else
                                {
                                    // When the move fails, the message depends on whether
                                    // something already occupies the target. An existing file or
                                    // directory there gives the already-exists message; otherwise
                                    // the generic could-not-rename message is shown.
                                    if (File.Exists(destinationDirectory) || Directory.Exists(destinationDirectory))
                                    {
                                        RPCFTLog.WriteLogFile("LocalRename Folder Exists : " + destinationDirectory);
                                        UpdateMultipleTransferLogsUI("File path " + destinationDirectory + " already exists");
                                        CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + destinationDirectory + "'", 1, "");
                                    }
                                    else
                                    {
                                        RPCFTLog.WriteLogFile("LocalRename Folder Failed : " + destinationDirectory);
                                        UpdateMultipleTransferLogsUI("Folder path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Couldnotrenamethefolder, 1, "");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty name after a click elsewhere is dropped without a message;
                            // only the Enter path reports it.
                            if (!anyWhereClick)
                            {
                                RPCFTLog.WriteLogFile("Local Rename Folder Name is Empty");
                                UpdateMultipleTransferLogsUI("Folder path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                                CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Couldnotrenamethefolder, 1, "");
                            }
                        }

                        IsFolderAndFileInEditMode = false;
                    }
                    catch (Exception ex)
                    {
                        IsFolderAndFileInEditMode = false;
                        RPCFTLog.WriteLogFile("Exception in LocalRename Folder" + ex.ToString());
                        UpdateMultipleTransferLogsUI("Folder path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Couldnotrenamethefolder, 1, "");
                    }
                }

                //Rename File code
                else
                {
                    // The file branch builds its target path the same way as the folder branch.
                    sourceDirectory = LeftCurrentContextItem.Path;
                    sourceDirectory = sourceDirectory.Trim();

                    string path = LeftCurrentContextItem.Path.Substring(0, LeftCurrentContextItem.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = path + newName;
                    destinationDirectory = destinationDirectory.Trim();
                    try
                    {
                        if (!string.IsNullOrEmpty(newName))
                        {

                            if (sourceDirectory != destinationDirectory)
                            {
                                string result = string.Empty;
                                if (LongFilePathHandler.MoveLongPathFile(sourceDirectory, destinationDirectory, out result))
                                {
                                    (LeftFolderListing.SelectedItem as FolderItem).Folder = newName;
                                    setFocus = true;
                                    UpdateMultipleTransferLogsUI("File path " + sourceDirectory + " renamed to " + destinationDirectory);
                                }
                                else
                                {
                                    if (File.Exists(destinationDirectory) || Directory.Exists(destinationDirectory))
                                    {
                                        RPCFTLog.WriteLogFile("LocalRename Folder Exists : " + destinationDirectory);
                                        UpdateMultipleTransferLogsUI("File path " + destinationDirectory + " already exists");
                                        CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + destinationDirectory + "'", 1, "");
                                    }
                                    else
                                    {
                                        RPCFTLog.WriteLogFile("LocalRename Folder Failed : " + destinationDirectory);
                                        UpdateMultipleTransferLogsUI("File path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Couldnotrenamethefile, 1, "");
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!anyWhereClick)
                            {
                                RPCFTLog.WriteLogFile("Local Rename File Name is Empty");
                                UpdateMultipleTransferLogsUI("File path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                                CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Couldnotrenamethefile, 1, "");
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exeception in LocalRename File  " + ex.ToString());
                        UpdateMultipleTransferLogsUI("File path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Couldnotrenamethefile, 1, "");
                    }
                }

                // The listing is reloaded after every attempt that reaches this point, successful
                // or not, so the grid matches the disk before the row is reselected.
                LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                try
                {
                    // setFocus is true only after a successful move. Without it the row is found
                    // by its old path, with it by its new path. If no row matches, First throws
                    // and the catch below ends the reselection.
                    if (!setFocus)
                    {
                        var ItemNotFound = new FolderItem();
                        ItemNotFound = LeftFolderList.Cast<FolderItem>().ToList().Where(x => x.Path == sourceDirectory).First();
                        this.LeftFolderListing.SelectedItem = LeftCurrentContextItem = ItemNotFound;
                        this.LeftFolderListing.UpdateLayout();
                        LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                    }
                    else
                    {
                        var item = new FolderItem();
                        item = LeftFolderList.Cast<FolderItem>().ToList().Where(x => x.Path == destinationDirectory).First();
                        this.LeftFolderListing.SelectedItem = LeftCurrentContextItem = item;
                        this.LeftFolderListing.UpdateLayout();
                        LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                        // The success message appears only when the name actually changed.
                        if (isRename)
                        {
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_Successfullyrenamedthefilefolder, 0);
                        }

                        IsFolderAndFileInEditMode = false;
                    }
                }
                catch (Exception)
                {

                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LocalRename : " + ex.ToString());
            }
            // The arrow cursor is restored once the rename attempt is over.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Starts an in-place rename of the selected left item. It focuses the item's first cell,
        /// the column the sizing code treats as the name column, then begins editing.
        /// LeftCurrentContextItem is set so LocalRename knows which item to rename, and the wait
        /// cursor shows only while this handler runs.
        /// </summary>
        private void LeftRename_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (LeftFolderListing.SelectedItem != null)
                {
                    LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;

                    // IndexOf gives -1 when the item is not in Items. SetFocusOnCell then does
                    // nothing, and BeginEdit works on whatever cell is current.
                    int rowIndex = LeftFolderListing.Items.IndexOf(LeftCurrentContextItem);

                    var columnIndex = 0;
                    SetFocusOnCell(LeftFolderListing, rowIndex, columnIndex);

                    LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                    LeftFolderListing.BeginEdit();
                    _isFolderInRename = true;

                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftRename_Click : " + ex.ToString());
            }
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Moves keyboard focus to one cell of a grid. An empty grid or an out-of-range row or
        /// column index returns with no change.
        /// </summary>
        private void SetFocusOnCell(DataGrid dataGrid, int rowIndex, int columnIndex)
        {
            if (dataGrid.Items.Count == 0 ||
                rowIndex < 0 || rowIndex >= dataGrid.Items.Count ||
                columnIndex < 0 || columnIndex >= dataGrid.Columns.Count)
            {
                return;
            }

            // Ensure the row is visible
            dataGrid.ScrollIntoView(dataGrid.Items[rowIndex]);

            // Get the DataGridRow
            DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
            // ContainerFromIndex returns null when the row has not been generated, which can still
            // happen with virtualized rows after ScrollIntoView; then no focus is set.
            if (row == null)
            {
                return;
            }

            // Get the cell
            DataGridCell cell = GetCell(dataGrid, row, columnIndex);
            // GetCell resolves the cell within the row; a null result also leaves focus unchanged.
            if (cell != null)
            {
                cell.Focus();
            }
        }

    }
}
