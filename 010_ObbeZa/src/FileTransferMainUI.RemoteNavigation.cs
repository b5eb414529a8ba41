/*
 * Runs the remote (right-hand) pane of the transfer window: listing remote folders, opening them,
 * going up, back and home, and checking typed paths. Click and key handlers mostly start a new STA
 * thread that calls PopulateRemoteFolders or RefreshRemoteFolderListing. Those choose
 * ListFilesJson or ListFiles through VersionCheckForListJson, then send header, button and cursor
 * updates back through the Dispatcher. While a listing or socket exchange runs,
 * App.IsWebSocketFreeDic[0] is false and SetRemoteBusy is on. RPCConstants.RightSourcePath holds
 * the current remote path, and PreviousRemoteFolderPaths with sPreviousRemoteQueuePath holds the
 * back history.
 */
#region NameSpaces

using GongSolutions.Wpf.DragDrop;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion NameSpaces

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, System.ComponentModel.INotifyPropertyChanged, IDropTarget
    {
        #region Remote/Server

        /// <summary>
        /// Lists one remote folder, then updates the header, toolbar, back history and cursor.
        /// Callers run it on a worker thread, so every UI change goes through Dispatcher.Invoke.
        /// The exact string "Computer" is the root: it lists "\\" and rebuilds the header
        /// drop-down. Any other string is listed as a folder. bUpdateHeader writes the path into
        /// RightHeader, bUpdatePreviousPath records it for the back button, and bUpdateFocus puts
        /// the caret at the end of the header's text box.
        /// </summary>
        private void PopulateRemoteFolders(string path, bool bUpdateHeader = true, bool bUpdatePreviousPath = true, bool bUpdateFocus = false)
        {
            // The socket-in-use flag and busy state are set here and cleared at the end, or in the
            // early return below. Exceptions in the try block are caught, so the reset at the end
            // still runs after a failure.
            App.IsWebSocketFreeDic[0] = false;
            SetRemoteBusy(true);
            try
            {
                // For connection types 2 and 4, the websocket and the internet link are checked
                // before anything is sent. If either is down, the no-internet grid shows for 10000
                // ms (10 seconds), both flags are restored and the method returns. It does not
                // record history or change the header.
                if (App.connType == 2 || App.connType == 4)
                {
                    bool isConnected = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                    if (!isConnected || !NetworkMonitor.GetInstance.IsInternetAvailable)
                    {
                        RPCFTLog.WriteLogFile("PopulateRemoteFolders Websockcheck : " + isConnected.ToString() + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable.ToString());
                        this.Dispatcher.Invoke(() =>
                        {
                            ShowNoInternetGridForDuration(10000);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });
                        App.IsWebSocketFreeDic[0] = true;
                        SetRemoteBusy(false);
                        return;
                    }
                }
                if (path.Equals("Computer"))
                {
                    IsRemoteNotInRoot = false;
                    // In the root case the listing result is not checked. The drop-down below is
                    // rebuilt from whatever RightFolderListing holds after the call.
                    if (VersionCheckForListJson())
                    {
                        ListFilesJson("\\", bUpdateHeader);
                    }
                    else
                    {
                        ListFiles("\\");
                    }

                    // Rebuilds the header drop-down from the root listing and keeps only folder
                    // items. RemoteDropDownDict is keyed by DisplayName, so when two items share a
                    // name the first one's path is kept. Items with nType 4 are also recorded in
                    // RemoteDropDownDrivesDict, keyed by Path. ToList gives a snapshot, so the
                    // loop iterates over a copy of RightFolderListing.
                    this.Dispatcher.Invoke(() =>
                    {
                        RemoteDropDownDict.Clear();
                        RemoteDropDownList.Clear();
                        RemoteDropDownDrivesDict.Clear();
                        foreach (var item in RightFolderList.ToList())
                        {
                            if (item.isFolder)
                            {
                                if (!RemoteDropDownDict.ContainsKey(item.DisplayName))
                                    RemoteDropDownDict.Add(item.DisplayName, item.Path);
                                if (!RemoteDropDownList.Contains(item))
                                    RemoteDropDownList.Add(item);
                                if (item.nType == 4)
                                    if (!RemoteDropDownDrivesDict.ContainsKey(item.Path))
                                        RemoteDropDownDrivesDict.Add(item.Path, true);
                            }
                        }
                        // At the root there is no parent folder and nothing to create or delete
                        // in. Up, home, new folder and delete are disabled and dimmed to 0.5, and
                        // viewerToHost is disabled.
                        viewerToHost.IsEnabled = false;
                        RemoteHome.IsEnabled = false;
                        RemoteHome.Opacity = 0.5;
                        RemoteFolderUp.IsEnabled = false;
                        RemoteFolderUp.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.Opacity = 0.5;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.IsEnabled = false;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                    });

                    // bRemoteHeaderChangeFromListing is true while code sets the header text, so
                    // RightHeader_SelectionChanged ignores that change. When hostOsType is "6",
                    // the header text and RightSourcePath are left as they were at the root.
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        if (bUpdateHeader)
                        {
                            bRemoteHeaderChangeFromListing = true;
                            if (App.hostOsType != "6")
                            {
                                RightHeader.Text = path;
                            }

                            bRemoteHeaderChangeFromListing = false;
                            UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                        }
                        if (App.hostOsType != "6")
                            RPCConstants.RightSourcePath = path.Trim();
                    }));
                }
                else
                {
                    // Outside the root, the header and RightSourcePath change only when the
                    // listing reports success. On failure they keep the previous path, but the
                    // navigation buttons below are still enabled.
                    IsRemoteNotInRoot = true;
                    bool bSuccess = false;

                    if (VersionCheckForListJson())
                    {
                        bSuccess = ListFilesJson(path, bUpdateHeader);
                    }
                    else
                    {
                        bSuccess = ListFiles(path);
                    }

                    if (bSuccess)
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            if (bUpdateHeader)
                            {
                                bRemoteHeaderChangeFromListing = true;
                                RightHeader.Text = path;
                                UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                                bRemoteHeaderChangeFromListing = false;
                            }
                            if (App.hostOsType != "6")
                                RPCConstants.RightSourcePath = path.Trim();
                        }));
                    }
                    // viewerToHost is enabled only when the left pane has a selection. Delete is
                    // left disabled and dimmed here in every case.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (LeftFolderListing?.SelectedItems.Count > 0)
                        {
                            viewerToHost.IsEnabled = true;
                        }
                        RemoteHome.IsEnabled = true;
                        RemoteHome.Opacity = 1;
                        RemoteFolderUp.IsEnabled = true;
                        RemoteFolderUp.Opacity = 1;
                        RightTopPanelCreateNewFolderBtn.Opacity = 1;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.IsEnabled = true;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                    });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(string.Format(@"E@ try 1 PopulateRemoteFolders: {0}", ex));
            }

            // History is recorded even if the listing failed or threw, as long as the connectivity
            // check passed. The early return above skips this step.
            if (bUpdatePreviousPath)
            {
                UpdatePreviousPathToRemoteQueue(path);
            }
            // The header is a ComboBox, so focusing it means finding PART_EditableTextBox in its
            // template. Setting CaretIndex to Text.Length puts the caret after the last character.
            this.Dispatcher.Invoke(() =>
            {
                if (bUpdateFocus)
                {
                    try
                    {
                        TextBox templateText = (TextBox)RightHeader.Template.FindName("PART_EditableTextBox", RightHeader);
                        if (templateText != null)
                        {
                            templateText.Focus();
                            templateText.CaretIndex = templateText.Text.Length;
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(string.Format(@"E@ try 2 PopulateRemoteFolders: {0}", ex));
                    }
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            });
            App.IsWebSocketFreeDic[0] = true;
            SetRemoteBusy(false);
        }
        /// <summary>
        /// Populate ListView Control with folders and files
        /// </summary>
        private void RefreshRemoteFolderListing(string path, bool wait = false, int con = 0, bool bUDPtransfer = false)
        {
            App.IsWebSocketFreeDic[0] = false;
            SetRemoteBusy(true);
            try
            {
                if (App.connType == 2 || App.connType == 4)
                {
                    bool isConnected = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                    if (!isConnected || !NetworkMonitor.GetInstance.IsInternetAvailable)
                    {
                        RPCFTLog.WriteLogFile("RefreshRemoteFolderListing Websockcheck : " + isConnected.ToString() + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable.ToString());
                        this.Dispatcher.Invoke(() =>
                        {
                            ShowNoInternetGridForDuration(10000);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });
                        App.IsWebSocketFreeDic[0] = true;
                        SetRemoteBusy(false);
                        return;
                    }
                }
                // A pending manual keyboard focus is turned into IsRenameCallMultipletime for the
                // length of the listing. That flag is cleared again after the listing returns.
                if (IsManualKeyBoardFocus)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }
                if (!path.EndsWith("\\"))
                    path += "\\";
                if (VersionCheckForListJson())
                {
                    ListFilesJson(path, false, con, bUDPtransfer);
                }
                else
                {
                    ListFiles(path, wait, con, bUDPtransfer);
                }
                // Scrolls the grid back to the first row after new items load. Any exception here
                // is swallowed, so a scroll failure cannot stop the flags from being cleared.
                try
                {
                    if (RightFolderListing != null && RightFolderListing.Items.Count > 0)
                    {
                        RightFolderListing.ScrollIntoView(RightFolderListing.Items[0]);
                    }
                }
                catch (Exception)
                {
                }

                IsRenameCallMultipletime = false;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                InitiateReconnection("RefreshRemoteFolderListing SocketException", con, ex.ToString());
            }
            catch (ObjectDisposedException ex)
            {
                InitiateReconnection("RefreshRemoteFolderListing ObjectDisposedException", con, ex.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RefreshRemoteFolderListing  " + ex.ToString());
            }

            App.IsWebSocketFreeDic[0] = true;
            SetRemoteBusy(false);
        }

        /// <summary>
        /// Filters double-clicks before opening a folder. A right-button double-click is only
        /// swallowed at the root. A hit-test under the pointer finds the row and cell. A click on
        /// empty space, or while a cell is being edited, just refocuses the grid. Edit mode blocks
        /// navigation, and a pending rename flag is cleared. The socket flag is released right
        /// after the delegate returns. The delegate only starts a thread, and PopulateRemoteFolders
        /// sets the flag again itself.
        /// </summary>
        private void RightList_MoseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Right)
                {
                    if (RightHeader.Text.ToString() == "Computer")
                    {
                        e.Handled = true;
                    }
                    return;
                }

                System.Windows.Point pt = e.GetPosition((UIElement)sender);
                System.Windows.Media.HitTestResult hit = System.Windows.Media.VisualTreeHelper.HitTest(RightFolderListing, pt);
                DataGridRow row = VisualHelperClass.GetParentOfType<DataGridRow>(hit.VisualHit);
                DataGridCell cell = VisualHelperClass.GetParentOfType<DataGridCell>(hit.VisualHit);

                if (RightCurrentCellEditMode || row == null)
                {
                    RightFolderListing.Focus();
                    return;
                }
                if (cell != null)
                {
                    e.Handled = true;
                }

                if (IsFolderAndFileInEditMode)
                {
                    return;
                }
                if (_isFolderInRename)
                {
                    _isFolderInRename = false;
                }
                App.IsWebSocketFreeDic[0] = false;
                RightFolderListing_MouseDoubleClick(sender, e);
                App.IsWebSocketFreeDic[0] = true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightList_MoseDoubleClick : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the selected remote folder. A BitLocker-locked drive shows a message and refreshes
        /// the pane instead. The previous path is saved and RightSourcePath is set before listing
        /// starts. With no internet, the grid is shown. If the socket is connected, the folder is
        /// listed on an STA thread. Otherwise one reconnection is started and waited for on a pool
        /// thread, and listing follows only if that brings the connection back. Selecting a file
        /// only logs it.
        /// </summary>
        private void RightFolderListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string path;
            try
            {
                RightEdit = false;
                Mouse.OverrideCursor = Cursors.Wait;
                if (RightFolderListing.SelectedItem != null)
                {
                    FolderItem itemSelected = new FolderItem();
                    itemSelected = RightFolderListing.SelectedItem as FolderItem;
                    if (itemSelected.isFolder)
                    {
                        //fix for bitlocker drive 
                        if (itemSelected.IsEncryptedDrive)
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            CommonUtilityFunctions.ShowMsgBox(this, "This drive is locked by BitLocker encryption. Please unlock it before accessing.", 1, "Encrypted Drive");
                            RemoteRefresh_Click(null, null);
                            return;
                        }

                        path = (RightFolderListing.SelectedItem as FolderItem).Path;
                        previouspath = RPCConstants.RightSourcePath;
                        RPCConstants.RightSourcePath = path;

                        if (!NetworkMonitor.GetInstance.IsInternetAvailable)
                        {
                            ShowNoInternetGridForDuration(10000);
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                        else if (SocketCommunication.GetInstance.CheckIfConnected())
                        {
                            // A new Thread is a foreground thread by default, so the process waits
                            // for the listing to finish. STA apartment state is set before Start,
                            // as the runtime requires.
                            Thread t = new Thread(() =>
                             {
                                 PopulateRemoteFolders(path, true, true);
                                 Mouse.OverrideCursor = Cursors.Arrow;
                             });
                            t.SetApartmentState(ApartmentState.STA);
                            t.Start();
                        }
                        else
                        {
                            // _isRightFolderReconnecting lets only one reconnection run at a time.
                            // Another double-click during that time returns here. The flag is
                            // cleared after CheckForReconnection returns, and also in the catch
                            // block.
                            if (_isRightFolderReconnecting) return;
                            _isRightFolderReconnecting = true;
                            InitiateReconnection("RightFolderListing_MouseDoubleClick", 0, "RightFolderListing_MouseDoubleClick is not connected");
                            System.Threading.ThreadPool.QueueUserWorkItem((_) =>
                            {
                                CheckForReconnection("RightFolderListing_MouseDoubleClick", 0);
                                _isRightFolderReconnecting = false;
                                // BeginInvoke checks the connection again on the UI thread after
                                // reconnecting. Listing is started only if that check succeeds, so
                                // a failed reconnect shows nothing new.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (SocketCommunication.GetInstance.CheckIfConnected())
                                    {
                                        Thread t = new Thread(() =>
                                        {
                                            PopulateRemoteFolders(path, true, true);
                                            Mouse.OverrideCursor = Cursors.Arrow;
                                        });
                                        t.SetApartmentState(ApartmentState.STA);
                                        t.Start();
                                    }
                                }));
                            });
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(itemSelected.Path + " is a file");
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_MouseDoubleClick : " + ex.ToString());
                Mouse.OverrideCursor = Cursors.Arrow; //handled infinite busy cursor issue
                _isRightFolderReconnecting = false;
            }
        }

        /// <summary>
        /// Refreshes the pane from the header text. At the root, RightSourcePath becomes "\" and
        /// "Computer" is listed again, with the header and history flags set. Elsewhere the header
        /// text becomes RightSourcePath and the folder is re-listed without history. In both cases
        /// cell edit mode and the selection are cleared at once, without waiting for the worker
        /// thread.
        /// </summary>
        private void RemoteRefresh_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (RightHeader.Text.ToString() == "Computer")
                {
                    RPCConstants.RightSourcePath = @"\";
                    string RemotePath = RightHeader.Text.ToString();
                    Thread t = new Thread(() =>
                    {
                        PopulateRemoteFolders(RemotePath, true, true);
                    });
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
                else
                {
                    RPCConstants.RightSourcePath = RightHeader.Text.ToString();

                    Thread t = new Thread(() =>
                    {
                        // The lambda reads RPCConstants.RightSourcePath when the thread runs, not
                        // when the button was clicked. A change made in between would be the one
                        // listed.
                        RefreshRemoteFolderListing(RPCConstants.RightSourcePath);
                    });
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
                if (RightCurrentCellEditMode)
                {

                    RightCurrentCellEditMode = false;
                }
                RightFolderListing.UnselectAll();
                // This log line is written as soon as the thread starts, before the refresh has
                // finished.
                RPCFTLog.WriteLogFile("Remote Refreshed...Path :[" + RPCConstants.RightSourcePath + "]");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemoteRefresh_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// The hand cursor is set only when neither the window nor the override cursor shows Wait.
        /// That way hovering cannot hide the busy indicator.
        /// </summary>
        private void RemoteRefresh_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait && Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteRefresh_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait && Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteRefresh_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void RemoteRefresh_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The home listing runs on its own STA thread, so the socket exchange does not block the
        /// UI thread.
        /// </summary>
        private void RemoteHome_Click(object sender, RoutedEventArgs e)
        {

            Thread t = new Thread(() =>
            {
                RemoteHomeClickAsync();
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        /// <summary>
        /// Lists the root, then disables and dims the navigation buttons again on the UI thread,
        /// and resets the progress display to an empty message at 0.
        /// </summary>
        private void RemoteHomeClickAsync()
        {
            try
            {
                PopulateRemoteFolders("Computer");
                this.Dispatcher.Invoke(() =>
                {
                    RemoteHome.IsEnabled = false;
                    RemoteHome.Opacity = 0.5;
                    RemoteFolderUp.IsEnabled = false;
                    RemoteFolderUp.Opacity = 0.5;
                    RightTopPanelCreateNewFolderBtn.Opacity = 0.5;
                    RightTopPanelDeleteBtn.Opacity = 0.5;
                    RightTopPanelCreateNewFolderBtn.IsEnabled = false;
                    RightTopPanelDeleteBtn.IsEnabled = false;
                    UpdateProgress("", 0);
                });
            }
            catch (Exception RHEX)
            {
                RPCFTLog.WriteLogFile("E @ RemoteHomeClickAsync : " + RHEX.ToString());
            }
        }

        private void RemoteHome_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteHome_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteHome_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void RemoteHome_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Goes back one step in the remote history. The top path is popped from
        /// PreviousRemoteFolderPaths. "Computer" is accepted without asking the remote. Any other
        /// path is checked on the remote first, and listed only if the reply is 57. The listing
        /// passes bUpdatePreviousPath false, so going back does not push anything onto the stack.
        /// </summary>
        private void RemoteFolderPrevious_Click(object sender, RoutedEventArgs e)
        {
            string sPreviousPath;
            App.IsWebSocketFreeDic[0] = false;
            bool IsicallasynToMakeBusy = false;
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateProgress("", 0);
            try
            {
                sPreviousPath = string.Empty;
                if (PreviousRemoteFolderPaths.Count > 0)
                {
                    sPreviousPath = PreviousRemoteFolderPaths.Pop();
                    if (!string.IsNullOrEmpty(sPreviousPath))
                    {
                        bool IsFolderExists = false;
                        if (sPreviousPath == "Computer")
                        {
                            IsFolderExists = true;
                        }
                        else
                        {
                            // Request: one byte 56, then the UTF-8 byte length as a 4-byte int in
                            // host byte order, then the UTF-8 bytes. For "C:\Data" that is 7 bytes
                            // of path. The reply is read as one 4-byte int.
                            SocketCommunication.GetInstance.Send(new byte[1] { 56 }, 1);
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(System.Text.Encoding.UTF8.GetBytes(sPreviousPath).Length), 4);
                            SocketCommunication.GetInstance.Send(System.Text.Encoding.UTF8.GetBytes(sPreviousPath), (System.Text.Encoding.UTF8.GetBytes(sPreviousPath).Length));
                            byte[] sizearrdata = new byte[4];
                            SocketCommunication.GetInstance.Receive(ref sizearrdata, 4);
                            int sizedata = BitConverter.ToInt32(sizearrdata, 0);
                            RPCFTLog.WriteLogFile("previous folder Receive : " + sizedata.ToString());
                            if (sizedata == 57)
                            {
                                IsFolderExists = true;
                            }
                        }
                        if (IsFolderExists)
                        {
                            IsicallasynToMakeBusy = true;
                            Thread t = new Thread(() =>
                             {
                                 PopulateRemoteFolders(sPreviousPath, true, false);
                             });
                            t.SetApartmentState(ApartmentState.STA);
                            t.Start();
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("Folder path " + sPreviousPath + " does not exist at remote computer");
                            CommonUtilityFunctions.ShowMsgBox(this, "'" + sPreviousPath + "' is unavaiable", 1, App.decodedhostdesc);
                        }
                    }
                }
                // The popped path becomes the current queue path, so the next forward navigation
                // pushes it back. If the stack was empty, this is the empty string, and the next
                // forward move then pushes nothing.
                sPreviousRemoteQueuePath = sPreviousPath;
                UpdatePreviousRemoteFolderButtonUI();
                if (RightCurrentCellEditMode)
                {
                    RightCurrentCellEditMode = false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RemoteFolderPrevious_Click " + ex.ToString());
            }
            // If no listing thread was started, the cursor and socket flag are restored here. When
            // a thread was started, PopulateRemoteFolders restores them when it finishes.
            if (!IsicallasynToMakeBusy)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        private void RemoteFolderPrevious_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteFolderPrevious_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteFolderPrevious_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void RemoteFolderPrevious_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Keeps the back stack one step behind the current folder. A null or empty path is
        /// ignored, and so is a path equal to the current one, so refreshing does not grow the
        /// stack. For example, opening "Computer", then "C:\", then "C:\A" pushes "Computer" and
        /// then "C:\", and leaves "C:\A" as current. Back then pops "C:\".
        /// </summary>
        private void UpdatePreviousPathToRemoteQueue(string sFolderpath)
        {
            try
            {
                if (!string.IsNullOrEmpty(sFolderpath) && (sFolderpath != sPreviousRemoteQueuePath))
                {
                    if (!string.IsNullOrEmpty(sPreviousRemoteQueuePath))
                    {
                        PreviousRemoteFolderPaths.Push(sPreviousRemoteQueuePath);
                    }
                    sPreviousRemoteQueuePath = sFolderpath;
                }
                UpdatePreviousRemoteFolderButtonUI();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousPathToRemoteQueue " + ex.ToString());
            }
        }

        /// <summary>
        /// The back button is enabled at full opacity only while the stack holds entries, and
        /// dimmed to 0.5 otherwise. Dispatcher.Invoke makes this callable from worker threads.
        /// </summary>
        private void UpdatePreviousRemoteFolderButtonUI()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (PreviousRemoteFolderPaths.Count > 0)
                    {
                        if (!RemoteFoldePrevious.IsEnabled)
                        {
                            RemoteFoldePrevious.IsEnabled = true;
                            RemoteFoldePrevious.Opacity = 1;
                        }
                    }
                    else
                    {
                        if (RemoteFoldePrevious.IsEnabled)
                        {
                            RemoteFoldePrevious.IsEnabled = false;
                            RemoteFoldePrevious.Opacity = 0.5;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousRemoteFolderButtonUI " + ex.ToString());
            }
        }

        /// <summary>
        /// Works out the parent of the header path and lists it on an STA thread. Nothing happens
        /// when the header already shows the root name. Trailing backslashes are trimmed first.
        /// </summary>
        private void RemoteFolderUp_Click(object sender, RoutedEventArgs e)
        {
            string strRequiredPath;
            App.IsWebSocketFreeDic[0] = false;
            bool bIsAyncCallMadeToMakeBusy = false;
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateProgress("", 0);
            try
            {
                if (RightHeader.Text.ToString() != global::ObbeZa.Properties.strings.Header_Computer)
                {
                    string sFolderPath = RightHeader.Text.ToString().TrimEnd('\\');
                    string strRequiredPathdir = string.Empty;
                    // Examples: "C:\Data\Sub\" trims to "C:\Data\Sub", giving "C:\Data" and then
                    // "C:\Data\". "C:\" trims to "C:", which is 2 characters, giving "\" (the
                    // root). "\storage" has its last backslash at index 0, giving "\". A longer
                    // path with no backslash leaves the string empty, and the step below turns
                    // that into "\".
                    if (sFolderPath.Length > 2)
                    {
                        if (sFolderPath.LastIndexOf("\\") > 0)
                        {
                            strRequiredPathdir = sFolderPath.Substring(0, sFolderPath.LastIndexOf("\\"));
                        }
                        else if (sFolderPath.LastIndexOf("\\") == 0)
                        {
                            strRequiredPathdir = @"\";
                        }
                    }
                    else
                    {
                        strRequiredPathdir = @"\";
                    }
                    strRequiredPath = string.Empty;
                    if (!strRequiredPathdir.EndsWith(@"\"))
                        strRequiredPath = strRequiredPathdir + @"\";
                    else
                        strRequiredPath = strRequiredPathdir;
                    //if default folder is unavaialble
                    if ((App.hostOsType == "4") && strRequiredPath == @"storage\emulated\") //i.e /storage/emulated/sdf/
                    {
                        strRequiredPath = @"\"; //to listdrives
                    }
                    // The flag shows a listing thread now owns the cursor and socket flag, so the
                    // end of this handler leaves them alone.
                    bIsAyncCallMadeToMakeBusy = true;
                    Thread t = new Thread(() =>
                    {
                        RemoteFolderUpClickAsync(strRequiredPath);
                    });
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RemoteFolderUp_Click " + ex.ToString());
            }
            if (!bIsAyncCallMadeToMakeBusy)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        /// <summary>
        /// Maps "\" to the localized root header name. Any other path is listed as a folder.
        /// Exceptions from the listing are swallowed here.
        /// </summary>
        private void RemoteFolderUpClickAsync(string strRequiredPath)
        {
            try
            {
                if (strRequiredPath == @"\")
                {
                    PopulateRemoteFolders(global::ObbeZa.Properties.strings.Header_Computer);
                }
                else
                {
                    PopulateRemoteFolders(strRequiredPath);
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoteFolderUp_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteFolderUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteFolderUp_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void RemoteFolderUp_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// On Return, checks the path typed into the header before listing it. "\" or "computer"
        /// (case ignored, spaces trimmed) lists the root directly. Any other text goes through the
        /// same request as the back button, run on the UI thread. Reply 57 lists the text as typed.
        /// Reply 58 lists its Path.GetDirectoryName, so "C:\Data\report.txt" becomes "C:\Data", and
        /// puts that into the header. Any other reply shows a message and puts back
        /// RightSourcePath, or the root name when RightSourcePath is empty or "\".
        /// </summary>
        private void RightHeader_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                App.IsWebSocketFreeDic[0] = false;
                bool isAysnCalledToMakebusy = false;
                try
                {
                    if (RightHeader.Text.ToString().Trim() != @"\" && RightHeader.Text.ToString().ToLower().Trim() != "computer")
                    {
                        RPCFTLog.WriteLogFile("Send 56");
                        SocketCommunication.GetInstance.Send(new byte[1] { 56 }, 1);
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(System.Text.Encoding.UTF8.GetBytes(RightHeader.Text.ToString()).Length), 4);
                        SocketCommunication.GetInstance.Send(System.Text.Encoding.UTF8.GetBytes(RightHeader.Text.ToString()), (System.Text.Encoding.UTF8.GetBytes(RightHeader.Text.ToString()).Length));
                        byte[] sizearrdata = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref sizearrdata, 4);
                        int sizedata = BitConverter.ToInt32(sizearrdata, 0);
                        RPCFTLog.WriteLogFile("Receive : " + sizedata.ToString());
                        if (sizedata == 57)
                        {
                            isAysnCalledToMakebusy = true;
                            string RemotePath = RightHeader.Text.ToString();
                            Thread t = new Thread(() =>
                            {
                                PopulateRemoteFolders(RemotePath, true, true, true);
                            });
                            t.SetApartmentState(ApartmentState.STA);
                            t.Start();
                        }
                        else if (sizedata == 58)
                        {
                            string dirPath = Path.GetDirectoryName(RightHeader.Text.ToString());
                            // The flag is true while code writes the header, so
                            // RightHeader_SelectionChanged does not treat this as a user choice.
                            bRemoteHeaderChangeFromListing = true;
                            RightHeader.Text = dirPath;
                            bRemoteHeaderChangeFromListing = false;
                            isAysnCalledToMakebusy = true;
                            Thread t = new Thread(() =>
                            {
                                PopulateRemoteFolders(dirPath, true, true, true);
                            });
                            t.SetApartmentState(ApartmentState.STA);
                            t.Start();
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("Folder path " + RightHeader.Text.ToString() + " does not exist at remote computer");

                            CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_SpecifiedRemotePathdoesnotexist, 1, "");
                            if (!string.IsNullOrEmpty(RPCConstants.RightSourcePath) && RPCConstants.RightSourcePath != @"\")
                            {
                                RightHeader.Text = RPCConstants.RightSourcePath;
                                UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                            }
                            else
                            {
                                RightHeader.Text = global::ObbeZa.Properties.strings.Header_Computer;
                                UpdateRightComboboxIcon(global::ObbeZa.Properties.strings.Header_Computer);
                            }
                        }
                    }
                    else
                    {
                        isAysnCalledToMakebusy = true;
                        Thread t = new Thread(() =>
                        {
                            PopulateRemoteFolders("Computer", true, true, true);
                        });
                        t.SetApartmentState(ApartmentState.STA);
                        t.Start();
                    }
                }
                catch (System.Net.Sockets.SocketException se)
                {
                    RPCFTLog.WriteLogFile("Error on remote path validation: " + se.Message);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception on remote path validation: " + ex.Message);
                }
                // The socket flag is released here only when no listing thread was started. A
                // started thread releases it through PopulateRemoteFolders.
                if (!isAysnCalledToMakebusy)
                {
                    App.IsWebSocketFreeDic[0] = true;
                }
            }
        }

        /// <summary>
        /// Acts only on choices the user makes from the open drop-down. Changes made by code while
        /// bRemoteHeaderChangeFromListing is true are ignored. The chosen item's DisplayName is
        /// looked up in RemoteDropDownDict. If it is missing, TryGetValue leaves selectedpath null,
        /// and null is what reaches RightHeaderSelectionChangedAsync on the new STA thread.
        /// </summary>
        private void RightHeader_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string selectedpath;
            try
            {
                if (!bRemoteHeaderChangeFromListing && (sender as ComboBox).IsDropDownOpen)
                {
                    FolderItem selectedItem = (FolderItem)RightHeader.SelectedValue;
                    if (selectedItem == null) { return; } //happens when one remote is disconnected and showed connected using 'ok' option
                    string strFolderName = selectedItem.DisplayName;
                    selectedpath = string.Empty;
                    RemoteDropDownDict.TryGetValue(strFolderName, out selectedpath);
                    Thread t = new Thread(() =>
                    {
                        RightHeaderSelectionChangedAsync(selectedpath);
                    });
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightHeader_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Stops a BitLocker-locked drive from being selected in the header drop-down. It shows a
        /// message and marks the mouse-down as handled, before the ComboBoxItem can act on it.
        /// </summary>
        private void RightHeaderItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (((FolderItem)((ComboBoxItem)sender).DataContext).IsEncryptedDrive)
            {
                CommonUtilityFunctions.ShowMsgBox(this, "This drive is locked by BitLocker encryption. Please unlock it before accessing.", 1, "Encrypted Drive");
                e.Handled = true;
            }
        }

        #endregion Remote/Server
    }
}
