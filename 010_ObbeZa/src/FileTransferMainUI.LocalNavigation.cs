/*
 * Drives the local (left) pane of the file transfer window. It opens folders and files on
 * double-click, navigates from the header path box and its drop-down, and handles the up, back,
 * home and refresh buttons. It also builds shell icons for drives and special folders, sizes the
 * grid columns and rename boxes, and decides which grid takes keyboard focus. Every folder change
 * goes through LocalFilesFolderListing, with "Computer" as the root view, and is followed by
 * re-applying _lastSortedColumn when one is set. The handlers share RPCConstants.LeftSourcePath,
 * the LeftHeader text, the back-history stack PreviousLocalFolderPaths with its current entry
 * sPreviousLocalQueuePath, and two icon caches keyed by display name.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Newtonsoft.Json;
using Etier.IconHelper;
using System.Windows.Interop;
using System.Drawing.Printing;
using System.Printing;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using ObbeZa;
using Newtonsoft.Json.Linq;
using System.Security;
using System.Timers;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Builds a WPF image of the small default icon for a drive, using the icon helper with the
        /// drive's name and type.
        /// </summary>
        private ImageSource GetDriveIconImageSource(string driveName, string driveType)
        {
            // Get small Icons
            IntPtr handle = IconReader.GetDefaultDriveIcon(IconReader.IconSize.Small, driveName, driveType).ToBitmap().GetHbitmap();

            // Copies the GDI bitmap into a WPF BitmapSource, so the GDI handle is no longer needed
            // once this returns.
            var imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                     handle,
                                     IntPtr.Zero,
                                     Int32Rect.Empty,
                                     BitmapSizeOptions.FromEmptyOptions());

            // Releases the GDI bitmap made by GetHbitmap. GDI objects are not collected by .NET,
            // so each call would otherwise keep one alive.
            DeleteObject(handle);

            return imageSource;
        }


        /// <summary>
        /// Filters mouse double-clicks on the left grid before any navigation happens. A
        /// right-button double-click never navigates, and it is swallowed only in the root
        /// "Computer" view. A double-click on blank space or on a column header drops keyboard
        /// focus. Only a double-click on a row, when no edit is in progress, goes on to
        /// LeftFolderListing_MouseDoubleClick.
        /// </summary>
        private void LeftList_MoseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Right)
                {
                    // Compares against the literal "Computer", the header text used for the root
                    // view throughout this pane.
                    if (LeftHeader.Text.ToString() == "Computer")
                    {
                        e.Handled = true;
                    }
                    return;
                }
                
                // Hit-tests at the click point to find which part of the grid lies under the
                // pointer.
                Point mousePosition = e.GetPosition((IInputElement)sender);
                HitTestResult hitTestResult = VisualTreeHelper.HitTest(LeftFolderListing, mousePosition);

                // Walks up the visual tree from the hit element. A null row means the click was
                // not on an item; a non-null header means the click was on a column title.
                DataGridRow dataGridRow = VisualHelperClass.GetParentOfType<DataGridRow>(hitTestResult.VisualHit);
                DataGridColumnHeader dataGridColumnHeader = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(hitTestResult.VisualHit);

                // Marks a double-click on any cell as handled, so the DataGrid's own double-click
                // handling does not also act on it.
                if (VisualHelperClass.GetParentOfType<DataGridCell>(hitTestResult.VisualHit) != null)
                {
                    e.Handled = true;
                }

                // The click hit neither a row nor a header, so the selection is cleared as well as
                // the focus.
                if (dataGridRow == null && dataGridColumnHeader == null)
                {
                    ////Exception: No item was double-clicked (probably clicked on a blank space)
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    LeftFolderListing.SelectedItem = null;
                  
                }
                else if (dataGridRow == null && dataGridColumnHeader != null)
                {
                    // On a header, focus is dropped but the current selection is kept.
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                }
                else
                {
                    // Leaves the double-click alone while a rename or edit is active, so the edit
                    // box is not replaced by a new listing.
                    if (IsFolderAndFileInEditMode)
                        return;

                    // A row double-click ends any pending folder-rename state before opening the
                    // item.
                    if (_isFolderInRename)
                        _isFolderInRename = false;

                    LeftFolderListing_MouseDoubleClick(sender, e);
                }
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("E @ LeftList_MoseDoubleClick : " + exp.ToString());
            }
        }

        /// <summary>
        /// Opens the selected left-grid item. It first probes the path to tell whether it is a
        /// folder, a file or unreachable. A folder is listed. A file is handed to the shell through
        /// Process.Start. A BitLocker-locked drive or an unreachable path produces a message box
        /// instead. The wait cursor is set on entry, and each return path in the probe resets it to
        /// the arrow.
        /// </summary>
        private void LeftFolderListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                LeftEdit = false;

                Mouse.OverrideCursor = Cursors.Wait;
                if (LeftFolderListing.SelectedItem != null)
                {
                    // The new instance is replaced on the next line by the selected item, or by
                    // null if the selection is not a FolderItem.
                    FolderItem item = new FolderItem();

                    item = LeftFolderListing.SelectedItem as FolderItem;

                    bool isFolderExists = false;
                    RPCFTLog.WriteLogFile("LocalDoubleClick path check : " + item.Path);

                    //PC2PD-906 : Error message not shown in client, while unlocking Path shortcut
                    try
                    {
                        // The path is copied into a local for the probe lambda. The lambda reports
                        // back only through the captured locals below.
                        string itemPath = item.Path;
                        IOException attrException = null;
                        string errorMessage = string.Empty;
                        // Starts as DirectoryExists. It is overwritten only if File.GetAttributes
                        // succeeds, and is not consulted when attrException is set.
                        PathStatus status = PathStatus.DirectoryExists;

                        // The probe runs through RunLocalNetworkWorkResponsive, which is also used
                        // for the drop-down probe further down.
                        RunLocalNetworkWorkResponsive(itemPath, () =>
                        {
                            try
                            {
                                // Touching the attributes is what raises an IOException for locked
                                // or unavailable drives. Catching it here keeps that case apart
                                // from the LongPathFileStatus result.
                                File.GetAttributes(itemPath);
                            }
                            catch (IOException ioEx)
                            {
                                attrException = ioEx;
                                return;
                            }
                            status = LongFilePathHandler.LongPathFileStatus(itemPath, out string Error);
                            errorMessage = Error;
                        });

                        if (attrException != null)
                        {
                            IOException ex = attrException;
                            Mouse.OverrideCursor = Cursors.Arrow;

                            // A locked BitLocker volume gets its own message box, and then the
                            // pane is refreshed so the listing reflects the drive's current state.
                            // Any other IOException shows its own message text.
                            if (ex.Message.Contains("locked by BitLocker") || ex.Message.Contains("BitLocker"))
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_BitlockerLockMsg, 1, Properties.strings.String_EncryptedDrive);
                                LocalRefresh_Click(null, null);
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, ex.Message, 1, "Error");
                            }

                            return;
                        }

                        // Any status other than an existing folder or file, for example a missing
                        // path, is reported as inaccessible, and the listing stays where it was.
                        if (status != PathStatus.DirectoryExists && status != PathStatus.FileExists)
                        {
                            RPCFTLog.WriteLogFile("Unable to access local path " + item.Path + ": " + errorMessage);
                            Mouse.OverrideCursor = Cursors.Arrow;
                            CommonUtilityFunctions.ShowMsgBox(this, "Unable to access the path. It may be unavailable or you may not have permission.", 1, "Error");

                            return;
                        }
                        else 
                            isFolderExists = true;

                        // The isFolder flag is reset from the probe result rather than trusted
                        // from the listing, because the item may have changed since the listing
                        // was built.
                        if (status == PathStatus.DirectoryExists)
                        {
                            //PC2PD-3255: Cannot get inside the target directory
                           item.isFolder = true;
                        }
                        else
                        {
                            item.isFolder = false;
                        }
                    }
                    catch (Exception exp)
                    {
                        // Exceptions escaping the probe, other than the IOException handled above,
                        // end here and are shown with the same generic access message.
                        RPCFTLog.WriteLogFile("Unable to access local path " + item.Path + ": " + exp.ToString());
                        Mouse.OverrideCursor = Cursors.Arrow;
                        CommonUtilityFunctions.ShowMsgBox(this, "Unable to access the path. It may be unavailable or you may not have permission.", 1, "Error");

                        return;
                    }

                    if (isFolderExists)
                    {
                        if (item.isFolder)
                        {
                            // Records the folder as the pane's source path before listing it, so
                            // refresh and the path box work from the new folder.
                            string folderpath = (LeftFolderListing.SelectedItem as FolderItem).Path;
                            RPCConstants.LeftSourcePath = folderpath;
                            LocalFilesFolderListing(folderpath, true, true);
                        }
                        else
                        {
                            try
                            {
                                // Hands the file path to Process.Start. Failures are swallowed, so
                                // a file with no handler neither shows an error nor adds the
                                // "Opened file path" log line.
                                string sSourcefilepath = (LeftFolderListing.SelectedItem as FolderItem).Path;
                                System.Diagnostics.Process.Start(sSourcefilepath);
                                UpdateMultipleTransferLogsUI("Opened file path " + sSourcefilepath);
                            }
                            catch (System.Exception)
                            {
                            }

                            RPCFTLog.WriteLogFile(item.Path + " is a file");
                        }
                    }
                    else
                    {
                        // Logs the missing item and returns the pane to the root "Computer" view.
                        RPCFTLog.WriteLogFile(item.Path + " : doesn't exists so navigating to Home");
                        if (item != null)
                        {
                            if (item.isFolder)
                            {
                                UpdateMultipleTransferLogsUI("Folder path " + item.Path + " does not exist");
                            }
                            else
                            {
                                UpdateMultipleTransferLogsUI("File path " + item.Path + " does not exist");
                            }
                        }
                        LocalFilesFolderListing("Computer", true, true);
                    }

                    // Re-applies the user's last column sort only after entering a folder, because
                    // a new listing arrives unsorted.
                    if (_lastSortedColumn != null && item._isFolder)
                    {
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                }
                // Restores the normal cursor after a successful open. Early returns reset it
                // before their message boxes.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_MouseDoubleClick : " + exp.ToString());
            }
        }

        // This function returns Drive/Special folder icons.
        ///On each drive icon extraction, this function will store it in a local dictionary and retrieve the same from dictionary if needed
        public ImageSource GetSpecialFolderIcon(string foldername, string folderpath, bool Local = true)
        {
            // The cache is keyed by display name, not by path, so two folders with the same name
            // share the first icon cached.
            if (SpecialIconCollection.ContainsKey(foldername))
            {
                return SpecialIconCollection[foldername];
            }
            else if (Local)
            {
                ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                  ExtractIconsFromPath(folderpath).ToBitmap().GetHbitmap(),
                  IntPtr.Zero,
                  Int32Rect.Empty,
                  BitmapSizeOptions.FromEmptyOptions());

                // Freezing makes the cached image read-only, so it can be shared by every row and
                // used from other threads.
                SpecialIconCollection.Add(foldername, imageSource);
                imageSource.Freeze();
                return imageSource;
            }

            // If Record is not in dictionary, Send the Default Folder Icon
            return GetDefaulrFolderImageSourceIcon();
        }

        /// <summary>
        /// Same caching scheme as GetSpecialFolderIcon, but with its own cache for the local
        /// drop-down. Each name is extracted only once.
        /// </summary>
        public ImageSource GetLocalSpecialFolderIcon(string foldername, string folderpath)
        {
            if (LocalSpecialIconCollection.ContainsKey(foldername))
            {
                return LocalSpecialIconCollection[foldername];
            }
            else
            {
                // Records the name-to-path pair the first time a name is seen. A later path under
                // the same name does not replace it.
                if (!LocaltoRemoteSpecialIconPathsMapping.ContainsKey(foldername))
                {
                    LocaltoRemoteSpecialIconPathsMapping.Add(foldername, folderpath);
                }

                ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                  ExtractIconsFromPath(folderpath).ToBitmap().GetHbitmap(),
                  IntPtr.Zero,
                  Int32Rect.Empty,
                  BitmapSizeOptions.FromEmptyOptions());

                // The cache entry is added before the freeze; it is the same object, so the frozen
                // image is what later calls return.
                LocalSpecialIconCollection.Add(foldername, imageSource);
                imageSource.Freeze();
                return imageSource;
            }
        }

        /// <summary>
        /// Asks the shell for the small icon it shows for a path. Returns null when the shell gives
        /// no icon handle or the call throws; GetDefaulrFolderImageSourceIcon checks for that null.
        /// </summary>
        public System.Drawing.Icon ExtractIconsFromPath(string path)
        {
            /* Extract the small icon for the path */
            try
            {
                // Starts from a zeroed SHFILEINFO, so hIcon stays zero if the shell fills nothing
                // in.
                SHFILEINFO info = default;
                // SHGFI_ICON | SHGFI_SMALLICON
                SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), 0x101u);
                if (info.hIcon == IntPtr.Zero)
                    return null;

                System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(info.hIcon);
                return icon;
            }
            catch (Exception)
            {
                // On any failure, indicate "no icon available"
                return null;
            }
        }






        /// <summary>
        /// Sets the small icon beside the left path box to match the path being shown. The root
        /// view, in either its literal or its localized name, or "\\", gets the PC icon. A
        /// drop-down entry gets its special-folder icon, and any other path gets the default folder
        /// icon.
        /// </summary>
        private void UpdateLeftComboboxIcon(string sFolderPath)
        {
            try
            {
                ImageSource sImgForComboBox = null;
                if (sFolderPath == "Computer" || sFolderPath == global::ObbeZa.Properties.strings.Header_Computer || sFolderPath == "\\")
                {
                    sImgForComboBox = LocalRemotePCImage;
                }
                else
                {
                    // PC2PD-439: trim trailing "\" on both sides so "C:\foo\" matches "C:\foo" (and vice versa).
                    string sDisplayName = localDropDownDict.FirstOrDefault(x =>
                        x.Value == sFolderPath
                        || x.Value == sFolderPath + "\\"
                        || (!string.IsNullOrEmpty(sFolderPath) && x.Value == sFolderPath.TrimEnd('\\'))).Key;
                    // No matching entry leaves the name empty or null, which sends the path to the
                    // default folder icon.
                    if (string.IsNullOrEmpty(sDisplayName))
                        sImgForComboBox = GetDefaulrFolderImageSourceIcon();
                    else
                        sImgForComboBox = GetLocalSpecialFolderIcon(sDisplayName, sFolderPath);
                }
                // A null image, when the default icon could not be built, leaves the current icon
                // unchanged.
                if (sImgForComboBox != null)
                {
                    // Dispatcher.Invoke runs synchronously on the UI thread, so this method can be
                    // called from any thread and the icon is set before it returns.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        LeftComboBoxImage = sImgForComboBox;
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateLeftComboboxIcon : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the pane's default folder image from the small icon of explorer.exe in the
        /// Windows directory. Nothing is cached, so each call extracts the icon again.
        /// </summary>
        private ImageSource GetDefaulrFolderImageSourceIcon()
        {
            try
            {
                // Environment.GetFolderPath resolves the Windows directory, so the path holds
                // whatever drive Windows is installed on.
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
                System.Drawing.Icon sIcon = ExtractIconsFromPath(path);
                if (sIcon == null)
                {
                    return (ImageSource)null;
                }
                IntPtr bitmapHandle = sIcon.ToBitmap().GetHbitmap();
                System.Windows.Media.ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bitmapHandle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                imageSource.Freeze();
                // The WPF image holds its own copy of the pixels, so the GDI bitmap is deleted
                // once the frozen image exists.
                DeleteObject(bitmapHandle);
                return imageSource;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetDefaulrFolderImageSourceIcon : " + ex.ToString());
                return null;
            }           
        }

        /// <summary>
        /// Builds the desktop-PC stock image used for the root "Computer" view. It is frozen so it
        /// can be shared like the cached icons.
        /// </summary>
        private ImageSource GetLocalAndRemotePCIcon()
        {
            System.Drawing.Icon icon = GetStockIcon(SIID_DESKTOPPC, 1);
            ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                     icon.ToBitmap().GetHbitmap(),
                                    IntPtr.Zero,
                                    Int32Rect.Empty,
                                    BitmapSizeOptions.FromEmptyOptions());
            imageSource.Freeze();

            return imageSource;
        }

        //PC2PD-1031 get stock icon using API
        private System.Drawing.Icon GetStockIcon(uint type, uint size)
        {
            // The shell reads cbSize to know which structure layout the caller passes, so it must
            // be set before the call.
            SHSTOCKICONINFO iconInfo = new SHSTOCKICONINFO();
            iconInfo.cbSize = (uint)Marshal.SizeOf(iconInfo);
            // SHGSI_ICON
            SHGetStockIconInfo(type, 0x100u | size, ref iconInfo);
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(iconInfo.hIcon);
            return icon;
        }

        

        /// <summary>
        /// Re-lists whatever the path box shows. The root view also resets LeftSourcePath to "\\";
        /// any other text becomes the new LeftSourcePath and is listed as a path. After listing,
        /// the last sort is re-applied and the selection is cleared.
        /// </summary>
        private void LocalRefresh_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (LeftHeader.Text.ToString() == "Computer")
                {
                    RPCConstants.LeftSourcePath = "\\";
                    LocalFilesFolderListing("Computer", true, true);
                }
                else
                {
                    RPCConstants.LeftSourcePath = LeftHeader.Text.ToString();
                    LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                }
                if (_lastSortedColumn != null)
                {

                    DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                }
                LeftFolderListing.UnselectAll();

                RPCFTLog.WriteLogFile("Local Refreshed...Path :[" + RPCConstants.LeftSourcePath + "]");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LocalRefresh_Click : " + ex.ToString());
            }

            // Runs after the try and catch, so the wait cursor is cleared even when listing
            // throws.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void LocalRefresh_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void LocalRefresh_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows a hand over the button unless the window's own Cursor is the wait cursor.
        /// </summary>
        private void LocalRefresh_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LocalRefresh_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns the pane to the root "Computer" view and re-applies the last sort. Unlike
        /// refresh, it neither touches LeftSourcePath nor changes the cursor.
        /// </summary>
        private void LocalHome_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                LocalFilesFolderListing("Computer", true, true);
                if (_lastSortedColumn != null)
                {

                    DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LocalHome_Click : " + ex.ToString());
            }
        }

        private void LocalHome_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LocalHome_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LocalHome_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void LocalHome_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }





        /// <summary>
        /// Goes back one step in the local history. UpdateProgress("", 0) first clears the progress
        /// display. The popped path is listed if the probe finds it, and a missing one is reported.
        /// It is popped either way, so a path that no longer exists leaves the history.
        /// </summary>
        private void LocalFolderPrevious_Click(object sender, RoutedEventArgs e)
        {
            UpdateProgress("", 0);
            try
            {
                string sLocalFolderPath = string.Empty;
                if (PreviousLocalFolderPaths.Count > 0)
                {
                    sLocalFolderPath = PreviousLocalFolderPaths.Pop();
                    if (!string.IsNullOrEmpty(sLocalFolderPath))
                    {
                        bool isValidPath = false;
                        // The root view has no file-system path to probe, so it is always treated
                        // as valid.
                        if (sLocalFolderPath == "Computer")
                        {
                            isValidPath = true;
                        }
                        else //PC2PD-700 - for network shared folder
                        {
                            try
                            {
                                // GetAttributes succeeds for reachable folders and network shares
                                // alike. Any exception marks the path unavailable.
                                File.GetAttributes(sLocalFolderPath);
                                isValidPath = true;
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (isValidPath)
                        {
                            // Passes false as the third argument, unlike the forward navigations
                            // here, which pass true.
                            LocalFilesFolderListing(sLocalFolderPath, true, false);
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("Folder path " + sLocalFolderPath + " does not exist");
                            CommonUtilityFunctions.ShowMsgBox(this, "'" + sLocalFolderPath + "' is unavaiable", 1, System.Environment.MachineName);
                        }

                        if (_lastSortedColumn != null)
                        {

                            DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                        }
                    }
                }

                // The popped path becomes the current history entry. Example: with "C:\\A" on the
                // stack and "C:\\B" shown, going back makes "C:\\A" current. A later jump to
                // "C:\\C" then pushes "C:\\A", and "C:\\B" is not restored. With an empty stack
                // the current entry becomes the empty string.
                sPreviousLocalQueuePath = sLocalFolderPath;
                UpdatePreviousLocalFolderButtonUI();
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("Exception in LocalFolderPrevious_Click " + exp.ToString());
            }
        }

        private void LocalFolderPrevious_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LocalFolderPrevious_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LocalFolderPrevious_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LocalFolderPrevious_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Records a navigation in the back history by pushing the previous current path, then
        /// making sFolderpath current. Example: current "C:\\A", call with "C:\\B" pushes "C:\\A";
        /// a second call with "C:\\B" pushes nothing. On the first call, when the current entry is
        /// empty, nothing is pushed. Null or empty input changes nothing, but the button state is
        /// still refreshed.
        /// </summary>
        private void UpdatePreviousPathToLocalQueue(string sFolderpath)
        {
            try
            {
                if (!string.IsNullOrEmpty(sFolderpath))
                {
                    if (sFolderpath != sPreviousLocalQueuePath)
                    {
                        if (!string.IsNullOrEmpty(sPreviousLocalQueuePath))
                        {
                            PreviousLocalFolderPaths.Push(sPreviousLocalQueuePath);
                        }
                        sPreviousLocalQueuePath = sFolderpath;
                    }
                }

                UpdatePreviousLocalFolderButtonUI();
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousPathToLocalQueue " + exp.ToString());
            }

        }

        /// <summary>
        /// Refreshing next and previous button based on list updated
        /// Here if count becomes greater than 0, we proceed to enable the button
        /// if count becomes 0, we disable the same.
        /// </summary>
        private void UpdatePreviousLocalFolderButtonUI()
        {
            try
            {
                // Invoke marshals the button update onto the UI thread, so history can be updated
                // from background work too.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Writes IsEnabled and Opacity only when the enabled state actually flips.
                    // Half opacity is the disabled look.
                    if (PreviousLocalFolderPaths.Count > 0)
                    {
                        if (!LocalFolderPrevious.IsEnabled)
                        {
                            LocalFolderPrevious.IsEnabled = true;
                            LocalFolderPrevious.Opacity = 1;
                        }
                    }
                    else
                    {
                        if (LocalFolderPrevious.IsEnabled)
                        {
                            LocalFolderPrevious.IsEnabled = false;
                            LocalFolderPrevious.Opacity = 0.5;
                        }
                    }
                }));
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousLocalFolderButtonUI " + exp.ToString());
            }
        }
        /// <summary>
        /// Navigates UP the local folder path.
        /// Here if we reach root folder, we send local device
        /// </summary>
        private void LocalFolderUp_Click(object sender, RoutedEventArgs e)
        {
            // UpdateProgress("", 0) clears the progress display before moving up.
            Mouse.OverrideCursor = Cursors.Wait;

            UpdateProgress("", 0);
            try
            {
                // In the root view there is no parent, so the button does nothing there.
                if (LeftHeader.Text != "Computer")
                {
                    // Trailing backslashes are trimmed before the cut. "C:\\Users\\Bob\\" becomes
                    // "C:\\Users\\Bob", then "C:\\Users", then "C:\\Users\\" after the separator
                    // is added back. "C:\\Users" becomes "C:\\". "C:\\" trims to "C:", length 2,
                    // so it goes to "\\" and the root view. A UNC "\\\\server\\share" goes up to
                    // "\\\\server\\".
                    string sSourceFolderPath = LeftHeader.Text.TrimEnd('\\');
                    string sLocalSourcePath = string.Empty;

                    if (sSourceFolderPath.Length > 2)
                    {
                        // A last backslash at index 0 or missing, such as "\\foo" or a bare name,
                        // has no parent folder, so it goes to the root marker.
                        if (sSourceFolderPath.LastIndexOf("\\") > 0)
                        {
                            sLocalSourcePath = sSourceFolderPath.Substring(0, sSourceFolderPath.LastIndexOf("\\"));
                        }
                        else
                        {
                            sLocalSourcePath = "\\";
                        }
                    }
                    else
                        sLocalSourcePath = "\\";


                    string sNewFolderPath = string.Empty;
                    if (!sLocalSourcePath.EndsWith("\\"))
                    {
                        sNewFolderPath = sLocalSourcePath + "\\";
                    }
                    else
                    {
                        sNewFolderPath = sLocalSourcePath;
                    }
                    // The "\\" marker is turned into the "Computer" view rather than being listed
                    // as a path.
                    if (sNewFolderPath == "\\")
                    {
                        LocalFilesFolderListing("Computer", true, true);
                    }
                    else
                    {
                        LocalFilesFolderListing(sNewFolderPath, true, true);
                    }

                    if (_lastSortedColumn != null)
                    {
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                }
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("Exception in LocalFolderUp_Click " + exp.ToString());
            }
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void LocalFolderUp_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LocalFolderUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LocalFolderUp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LocalFolderUp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Navigates when Enter is pressed in the path box. Root text, compared case-insensitively
        /// and trimmed, or "\\" goes to the "Computer" view. An existing folder is listed. An
        /// existing file leaves the view unchanged. Anything else shows a message and puts the last
        /// good path back in the box.
        /// </summary>
        private void LeftHeader_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if ((e.Key == System.Windows.Input.Key.Return))
                {
                    if (LeftHeader.Text.ToString().ToLower().Trim() != "computer" && LeftHeader.Text.ToString().Trim() != "\\")
                    {
                        string sSourcePath = string.Empty;
                        // The out value is not used here; only the returned status decides the
                        // branch.
                        PathStatus status = LongFilePathHandler.LongPathFileStatus(LeftHeader.Text.ToString(), out sSourcePath);
                        //PC2PD-3299 : If we enter file path , it should not navigate end user to root page
                        if (status != PathStatus.FileExists)
                        {
                            if (status == PathStatus.DirectoryExists)
                            {
                                //PC2PD-875 : Restrict navigation within groups
                                LocalFilesFolderListing(LeftHeader.Text.ToString(), true, true);
                            }
                            else
                            {
                                UpdateMultipleTransferLogsUI("Folder path " + LeftHeader.Text.ToString() + " does not exist");
                                CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_SpecifiedLocalPathdoesnotexist, 1, "");

                                // The box is restored to the last listed folder, or to the
                                // localized root header when no real folder has been listed. The
                                // icon is updated to match.
                                if (!string.IsNullOrEmpty(RPCConstants.LeftSourcePath) && RPCConstants.LeftSourcePath != "\\")
                                {
                                    LeftHeader.Text = RPCConstants.LeftSourcePath;
                                    UpdateLeftComboboxIcon(RPCConstants.LeftSourcePath);
                                }
                                else
                                {
                                    LeftHeader.Text = global::ObbeZa.Properties.strings.Header_Computer;
                                    UpdateLeftComboboxIcon(global::ObbeZa.Properties.strings.Header_Computer);
                                }
                            }
                        }
                    }

                    else
                    {
                        //PC2PD-875 : Restrict navigation within groups
                        LocalFilesFolderListing("Computer", true, true);
                    }
                }
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("E @ LeftHeader_KeyDown : " + exp.ToString());
            }
        }

        /// <summary>
        /// Lists the folder chosen from the drop-down. It acts only while the drop-down is open and
        /// bLocalHeaderChangeFromListing is false, so selection changes made in code do not start a
        /// second listing.
        /// </summary>
        private void LeftHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!bLocalHeaderChangeFromListing && (sender as System.Windows.Controls.ComboBox).IsDropDownOpen)
                {
                    FolderItem folderItem = (FolderItem)LeftHeader.SelectedValue;
                    if (folderItem == null)
                    {
                        return;
                    }
                    string sSelectedItem = folderItem.DisplayName;
                    string sFolderpath = string.Empty;

                    // Maps the display name back to its folder path. A name that is not in
                    // localDropDownDict leaves sFolderpath null, and that null is passed on.
                    localDropDownDict.TryGetValue(sSelectedItem, out sFolderpath);

                    LocalFilesFolderListing(sFolderpath, false, true);
                    UpdateLeftComboboxIcon(sFolderpath);
                }
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("E @ LeftHeader_SelectionChanged : " + exp.ToString());
            }
        }

        /// <summary>
        /// Probes a drop-down entry's path as the mouse goes down on it, before the selection
        /// changes. A locked or unreachable drive is reported immediately. The event is not marked
        /// handled, so the selection itself still goes ahead.
        /// </summary>
        private void LeftHeaderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var comboBoxItem = (ComboBoxItem)sender;
            var selected = (FolderItem)comboBoxItem.DataContext;
            try
            {
                // File.GetAttributes can throw if the drive becomes disconnected/locked after the listing was taken.
                // PC2PD-907: Routed through the responsive wrapper so unreachable drives don't freeze the click.
                RunLocalNetworkWorkResponsive(selected.Path, () => File.GetAttributes(selected.Path));
            }
            catch (IOException ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                if (ex.Message.Contains("locked by BitLocker"))
                {
                    CommonUtilityFunctions.ShowMsgBox(this, "This drive is locked by BitLocker encryption. Please unlock it before accessing.", 1, "Encrypted Drive");
                    LocalRefresh_Click(null, null);
                }
                else
                {
                    CommonUtilityFunctions.ShowMsgBox(this, ex.Message, 1, System.Environment.MachineName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sizes the name, size and modified columns, which must be at indices 0, 1 and 2, from the
        /// grid's actual width. Example with a 1920-pixel primary screen, where the threshold is
        /// 1056: a grid 800 wide gets 607, 70 and 123. A grid 1200 wide gives the 144 pixels over
        /// the threshold to both size and modified (214 and 267), leaving name 719. A grid 300 wide
        /// keeps name at its 200 minimum, so the three columns total 393, more than the grid's
        /// width.
        /// </summary>
        private void AdjustColumnwidth(DataGrid dataGrid)
        {
            double totalWidth = dataGrid.ActualWidth;

            double sizeColumnWidth = 70;
            double modifiedColumnWidth = 123; //Column header and cell widgth ~123

            double scrollBarThreshold = 0.55;
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            // The threshold follows the primary screen width, not the grid's own width, so the
            // same grid can land on either side of it on different monitors.
            double thresholdWidth = screenWidth * scrollBarThreshold;

            double namePercentage = 0.4;
            double nameColumnWidth = totalWidth * namePercentage;
            double minNameColumnWidth = 200;

            nameColumnWidth = Math.Max(nameColumnWidth, minNameColumnWidth);
            double minRequiredNameWidth;

            if (totalWidth > thresholdWidth)
            {
                // we have a scrollbar, so using remaining space for sizeColumnWidth and modifiedColumnWidth
                double remainingSpace = totalWidth - thresholdWidth;

                sizeColumnWidth += remainingSpace;
                modifiedColumnWidth += remainingSpace;
            }
            // The name column takes whatever the other two leave. It never drops below 40% of the
            // grid, 200 pixels, or zero.
            minRequiredNameWidth = Math.Max(totalWidth - sizeColumnWidth - modifiedColumnWidth, 0);
            nameColumnWidth = Math.Max(nameColumnWidth, minRequiredNameWidth);

            dataGrid.Columns[0].Width = new DataGridLength(Math.Max(nameColumnWidth, minRequiredNameWidth));
            dataGrid.Columns[1].Width = new DataGridLength(sizeColumnWidth);
            dataGrid.Columns[2].Width = new DataGridLength(modifiedColumnWidth);
        }

        /// <summary>
        /// Puts the caret in the rename box as soon as it appears and selects all its text, so
        /// typing replaces the whole old name.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            //init focus to text box 
            textBox.Focus();
            //make all text selected
            textBox.SelectAll();
        }

        /// <summary>
        /// Keeps the left rename box inside the name column. The typed text is measured in the
        /// box's own font. When it is wider than the column less 45, the box width is capped;
        /// otherwise Width is set to NaN so the box sizes to its content. Example: a 300-wide
        /// column caps the box at 255.
        /// </summary>
        private void EditTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                if (textBox == null) return;
                // getting the current dpi..
                double dpiX = 96;

                // Ensure PresentationSource is not null
                PresentationSource source = PresentationSource.FromVisual(textBox);
                if (source != null)
                {
                    // M11 of the device transform is the horizontal DPI scale, so 1.5 gives 144
                    // DPI.
                    dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
                }

                double pixelsPerDip = dpiX / 96.0;
                FormattedText formattedText = new FormattedText(
                    textBox.Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch),
                    textBox.FontSize,
                    Brushes.Black
                );

                if (formattedText.Width > LeftNamecoulmwidth - 45)// subtracting 45 here to keep the box within the name column
                {
                    textBox.Width = LeftNamecoulmwidth - 45;
                }
                else
                {
                    textBox.Width = double.NaN;
                }
            }
            catch (Exception)
            {
                //resizing the edit box is not mandatory, so failures are ignored
            }
        }
        /// <summary>
        /// Right-pane twin of EditTextBox_TextChanged, capped by RightNamecoulmnwidth instead.
        /// </summary>
        private void Right_EdittableBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            try
            {
                if (textBox == null) return;
                double dpiX = 96;
                PresentationSource source = PresentationSource.FromVisual(textBox);
                if (source != null)
                {
                    dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
                }

                double pixelsPerDip = dpiX / 96.0;
                FormattedText formattedText = new FormattedText(
                    textBox.Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch),
                    textBox.FontSize,
                    Brushes.Black
                );

                if (formattedText.Width > RightNamecoulmnwidth - 45)// subtracting 45 here to keep the box within the name column
                {
                    textBox.Width = RightNamecoulmnwidth - 45;
                }
                else
                {
                    textBox.Width = double.NaN;
                }
            }
            catch (Exception)
            {
                //resizing the edit box is not mandatory, so failures are ignored
            }
        }



        /// <summary>
        /// The four edit handlers track whether each grid has a cell in edit mode. They set the
        /// flag when an editor is being prepared and clear it when editing ends. The MouseEnter
        /// focus handlers read these flags so that moving the pointer never takes focus from an
        /// active edit.
        /// </summary>
        private void LeftFolderListing_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            LeftCurrentCellEditMode = true;
        }
        private void LeftFolderListing_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            LeftCurrentCellEditMode = false;
        }
        private void RightFolderListing_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            RightCurrentCellEditMode = true;
        }
        private void RightFolderListing_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            RightCurrentCellEditMode = false;
        }

        /// <summary>
        /// The columns are recomputed on every resize, so user-set widths do not survive a window
        /// resize.
        /// </summary>
        private void LeftDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnwidth(LeftFolderListing);
        }

        private void RightFolderListing_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnwidth(RightFolderListing);
        }

        /// <summary>
        /// Stores the name columns' current rendered widths, through DisplayValue, in LeftNamecol
        /// and RightNamecol.
        /// </summary>
        private void CalculateColumnwidth()
        {
            LeftNamecol = (double)LeftFolderListing.Columns[0].Width.DisplayValue;
            RightNamecol = (double)RightFolderListing.Columns[0].Width.DisplayValue;

        }

        /// <summary>
        /// Marking the press handled stops it from bubbling to parent elements.
        /// </summary>
        private void ObbeZa_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Updates the focus on click within left folder listing , Restricts the focus on
        /// right side grid when the access is left.
        /// </summary>
        private void LeftFolderListing_MouseEnter(object sender, MouseEventArgs e)
        {
            // The left grid takes focus in two cases. First, when the focused element is a grid
            // other than the right one and the left grid is not editing. Second, when no grid has
            // focus and neither grid is editing. So while the right grid holds keyboard focus,
            // passing over the left grid does not take it.
            if (Keyboard.FocusedElement is DataGrid dataGrid && dataGrid.Name != "RightFolderListing" && LeftCurrentCellEditMode == false)
            {
                LeftFolderListing.Focus();
            }
            //if the focus is not in any grids
            else if ((Keyboard.FocusedElement is DataGrid dataGrid1) == false && LeftCurrentCellEditMode == false && RightCurrentCellEditMode == false)
            {
                LeftFolderListing.Focus();
            }
        }
        private void LeftFolderListing_MouseLeave(object sender, MouseEventArgs e)
        {
        }


        /// <summary>
        /// Updates the focus on click within right folder listing , Restricts the focus on
        /// left side grid when the access is right.
        /// </summary>
        private void RightFolderListing_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mirrors LeftFolderListing_MouseEnter: the right grid gets focus unless the left grid
            // holds it or either grid is editing.
            if (Keyboard.FocusedElement is DataGrid dataGrid && dataGrid.Name != "LeftFolderListing" && RightCurrentCellEditMode == false)
            {
                RightFolderListing.Focus();
            }
            //when the focus is not in any grid the focus will be updated
            else if ((Keyboard.FocusedElement is DataGrid dataGrid1) == false && RightCurrentCellEditMode == false && LeftCurrentCellEditMode == false)
            {
                RightFolderListing.Focus();
            }
        }
        private void RightFolderListing_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press inside the right grid focuses it at once, whatever the edit flags
            // say, before the grid handles the press itself.
            RightFolderListing.Focus();
        }
    }
}
