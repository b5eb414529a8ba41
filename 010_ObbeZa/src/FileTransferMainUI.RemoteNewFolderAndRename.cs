/*
 * Creates folders and renames files and folders on the remote pane of the transfer window. It
 * talks to the remote side over the shared SocketCommunication connection, sending an opcode byte
 * and length-prefixed UTF-8 paths and reading a 4-byte integer reply. The click handlers mark the
 * socket busy through App.IsWebSocketFreeDic[0], show a wait cursor and set waitBeforeClose, run
 * the exchange, then start an STA thread that reloads the listing and uses the dispatcher to
 * reselect the affected row. A rename starts when the in-place editor gets Enter or loses keyboard
 * focus; RemoteRename reads the edited text, runs the folder or file exchange on the thread pool,
 * and hands the outcome to RenameFileFolderRemoteListingAsync. The flags isEnterpressed and
 * anyWhereClick, together with RightCurrentContextItem, are shared by these handlers and decide
 * whether a rename fires, counts as cancelled, and which row it targets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.Sockets;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using ObbeZa.Properties;

namespace ObbeZa
{
    public partial class FileTransferMainUI
    {
        #region RemoteFileOperations

        /// <summary>
        /// Reloads the remote listing for the path picked in the header and updates the header
        /// icon. Any exception from either call is discarded without logging, and the icon update
        /// is skipped when the reload throws.
        /// </summary>
        private void RightHeaderSelectionChangedAsync(string selectedpath)
        {
            try
            {
                PopulateRemoteFolders(selectedpath, false, true);
                UpdateRightComboboxIcon(selectedpath);
            }
            catch (Exception) { }
        }

        private void RightNewFolder_Click(object sender, RoutedEventArgs e)
        {
            // Marks the socket as busy for the whole create-and-refresh sequence. The flag, the
            // cursor and waitBeforeClose are put back at the end of this method only when the
            // worker thread never started.
            App.IsWebSocketFreeDic[0] = false;
            Mouse.OverrideCursor = Cursors.Wait;
            waitBeforeClose = true;
            bool threadstarted = false;

            try
            {
                // The context item is null when nothing is selected or the selection is not a
                // FolderItem, which sends the code to the header-directory branch.
                this.RightCurrentContextItem = this.RightFolderListing.SelectedItem as FolderItem;

                string Path = string.Empty;
                if (this.RightCurrentContextItem != null)
                {
                    // With a folder selected, the new folder goes into that folder's parent, next
                    // to it: "C:\Data\Reports" is cut just after its last separator to "C:\Data\".
                    // A selected file or no selection falls back to the directory shown in the
                    // header.
                    if (RightCurrentContextItem.isFolder)
                    {
                        Path = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    }
                    else
                    {
                        Path = this.RightHeader.Text.ToString();
                    }
                }
                else
                {
                    Path = this.RightHeader.Text.ToString();
                }
                // The remote side receives the directory with a trailing backslash, so "C:\Data"
                // is sent as "C:\Data\".
                if (Path.EndsWith("\\") == false)
                {
                    Path = Path + "\\";
                }

                if (string.IsNullOrEmpty(Path)) return;

                // Runs the socket exchange synchronously on the UI thread. The result is the
                // created path on success, an empty string on a refused request or an unexpected
                // exception, and the directory passed in when the connection pre-check fails.
                string newName = RemoteNewFolderForAsync(Path);
                // Set once the exchange has returned, so the cleanup after the catch is skipped
                // and resetting waitBeforeClose is left to the worker.
                threadstarted = true;

                // The header text, without the added backslash, is the directory that gets
                // reloaded.
                string RemotePath = this.RightHeader.Text.ToString();
                // A separate STA thread reloads the listing so the UI thread is not held up; the
                // worker marshals its grid changes back through the dispatcher.
                System.Threading.Thread thread = new Thread(() => { CreateNewFolderRemoteListingAsync(RemotePath, newName); });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exeception in LeftNewFolder_Click  " + Ex.ToString());
            }
            if (!threadstarted)
            {
                waitBeforeClose = false;
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }

        }

        /// <summary>
        /// Runs on the worker thread started by the new-folder handlers. Dispatcher.Invoke blocks
        /// this thread until the UI thread has selected the row whose Path equals newName exactly
        /// and started in-place editing. waitBeforeClose is cleared inside the dispatched block;
        /// the cursor and the socket-busy flag are not changed here.
        /// </summary>
        private void CreateNewFolderRemoteListingAsync(string RemotePath, string newName)
        {
            try
            {
                // The reload happens on this thread before the dispatcher block, so the new folder
                // is already in RightFolderList when it is searched for.
                this.RefreshRemoteFolderListing(RemotePath, false);

                RPCFTLog.WriteLogFile("remote new folder name: " + newName);

                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    var folder = new FolderItem();
                    // FirstOrDefault returns null when no row has that exact path, as with an
                    // empty newName, which leads to the logging branch rather than an exception.
                    folder = this.RightFolderList.Cast<FolderItem>().FirstOrDefault(x => x.Path == newName);
                    if (folder != null)
                    {
                        RPCFTLog.WriteLogFile("remote new folder name: " + folder.Folder + " path: " + folder.Path + " displayName: " + folder.DisplayName);
                        RightFolderListing.SelectedItem = RightCurrentContextItem = folder;
                        RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                        RightFolderListing.UpdateLayout();
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("No folder item found with path: " + newName);
                    }

                    // Called whether or not a matching row was found, so it edits whichever row is
                    // selected at that point; the typed name is later committed through the rename
                    // path.
                    this.SetCurrentRightItemInEditMode(true, null);
                    waitBeforeClose = false;
                }));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreateNewFolderRemoteListingAsync : " + ex);
            }
        }
        /// <summary>
        /// Same flow as RightNewFolder_Click, except the target is always the header directory. An
        /// empty header aborts before any request and restores the cursor, waitBeforeClose and the
        /// socket flag right there.
        /// </summary>
        private void RightTopPanelCreateNewFolderClick(object sender, RoutedEventArgs e)
        {
            App.IsWebSocketFreeDic[0] = false;
            Mouse.OverrideCursor = Cursors.Wait;
            waitBeforeClose = true;

            bool threadstarted = false;

            try
            {
                string Path = this.RightHeader.Text;
                if (string.IsNullOrEmpty(Path))
                {
                    waitBeforeClose = false;
                    Mouse.OverrideCursor = Cursors.Arrow;
                    App.IsWebSocketFreeDic[0] = true;
                    return;
                }
                if (Path.EndsWith("\\") == false)
                {
                    Path = Path + "\\";
                }
                string newName = RemoteNewFolderForAsync(Path);
                threadstarted = true;

                string RemotePath = this.RightHeader.Text.ToString();
                System.Threading.Thread thread = new Thread(() => { CreateNewFolderRemoteListingAsync(RemotePath, newName); });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exeception in new folder creation  " + Ex.ToString());
            }
            if (!threadstarted)
            {
                waitBeforeClose = false;
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        /// <summary>
        /// Sends the create-folder request and reads the reply on the calling thread, which for
        /// both callers is the UI thread, so its message boxes are shown without the dispatcher.
        /// For connection types 2 and 4 it first checks the websocket and internet availability. If
        /// either is down, it shows the no-internet panel for 10000 ms and returns the input path
        /// unchanged without sending anything.
        /// </summary>
        private string RemoteNewFolderForAsync(string folderName)
        {
            if (App.connType == 2 || App.connType == 4)
            {
                bool websock1ConnectionCheck = SocketCommunication.GetInstance.CheckIfWebSock1Connected();

                if (websock1ConnectionCheck == false || NetworkMonitor.GetInstance.IsInternetAvailable == false)
                {
                    ShowNoInternetGridForDuration(10000);
                    RPCFTLog.WriteLogFile("RemoteNewFolderForAsync Websockcheck : " + websock1ConnectionCheck + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable);
                    UpdateMultipleTransferLogsUI("Folder path " + folderName + " could not be created at remote computer");
                    CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not Create folder");
                    return folderName;
                }
            }

            string newfoldername = string.Empty;

            bool retry = true;

            do
            {
                try
                {
                    // Request layout: one opcode byte 0x28, a 4-byte length from BitConverter in
                    // machine byte order, then the UTF-8 bytes. The length counts bytes, not
                    // characters: "C:\Temp\" gives 8, sent as 08 00 00 00 on a little-endian
                    // machine, while each "é" would add 2.
                    byte[] reqByte = new byte[1];

                    reqByte[0] = Convert.ToByte(0x28);

                    byte[] foldercreatename = System.Text.Encoding.UTF8.GetBytes(folderName);
                    int foldercreatenameLength = foldercreatename.Length;

                    SocketCommunication.GetInstance.Send(reqByte, 1, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(foldercreatenameLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(foldercreatename, foldercreatenameLength, 0, false);

                    //signal
                    Byte[] sigbuffer = new Byte[4];
                    SocketCommunication.GetInstance.Receive(ref sigbuffer, 4, 0, 0, false);
                    // A signal of 11 means success and is followed by a length-prefixed UTF-8
                    // name. Any other value is reported as a permission failure, nothing more is
                    // read, and the result stays empty.
                    int sig = BitConverter.ToInt32(sigbuffer, 0);

                    if (sig == 11)
                    {
                        int lengthInt = 0;
                        Byte[] lengthBuffer = new Byte[4];
                        SocketCommunication.GetInstance.Receive(ref lengthBuffer, 4, 0, 0, false);
                        lengthInt = BitConverter.ToInt32(lengthBuffer, 0);

                        Byte[] clientdataBuffer = new Byte[lengthInt];
                        SocketCommunication.GetInstance.Receive(ref clientdataBuffer, lengthInt, 0, 0, false);
                        // The name is decoded with the received byte count and passed through
                        // WindowsPath; this is the value later matched against row paths.
                        string responseFileName = System.Text.Encoding.UTF8.GetString(clientdataBuffer, 0, lengthInt);
                        responseFileName = WindowsPath(responseFileName);
                        newfoldername = responseFileName;
                        RPCFTLog.WriteLogFile("Remote New Folder Creation Success: " + responseFileName);
                        UpdateProgress(strings.Text_Foldercreatedsuccessfully + " : " + responseFileName);
                        UpdateMultipleTransferLogsUI("Folder path " + responseFileName + " created at remote computer");
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote New Folder Creation failed at location....." + folderName);
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + sig);
                        UpdateProgress(strings.Text_Thefolder + "  \"" + folderName + "\" " + strings.Text_couldnotbecreatedAccessisdenied);
                        UpdateMultipleTransferLogsUI("Folder path " + folderName + " could not be created at remote computer");
                        CommonUtilityFunctions.ShowSmallMsgBox(this, strings.String_FolderInsufficientPermission);
                    }
                    // Reached after success and refusal alike, so only the two exception types
                    // below cause the request to be sent again.
                    retry = false;
                }
                catch (SocketException socketEx)
                {
                    // After a socket error or a disposed socket, reconnection is started and
                    // awaited and retry stays true. The whole request is then resent from the
                    // opcode byte, and this repeats for as long as these errors recur.
                    InitiateReconnection("RemoteNewFolderForAsync SocketException", 0, socketEx.ToString());
                    CheckForReconnection("RemoteNewFolderForAsync SocketException", 0);
                }
                catch (ObjectDisposedException objDEx)
                {
                    InitiateReconnection("RemoteNewFolderForAsync ObjectDisposedException", 0, objDEx.ToString());
                    CheckForReconnection("RemoteNewFolderForAsync ObjectDisposedException", 0);
                }
                catch (Exception ex)
                {
                    // Any other exception ends the loop and leaves the result empty.
                    retry = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteNewFolderForAsync" + ex.ToString());
                }
            }
            while (retry);

            return newfoldername;
        }

        /// <summary>
        /// Starts in-place editing on the selected row. It rebuilds CurrentCell from the first
        /// selected cell's row and column so BeginEdit targets that cell, focuses the grid, and
        /// sets _isFolderInRename. Nothing happens when the selection is not a FolderItem, no cell
        /// is selected, or RightCurrentCellEditMode is already set.
        /// </summary>
        private void SetCurrentRightItemInEditMode(bool EditMode, object sender)
        {
            {
                if (this.RightFolderListing.SelectedItem is FolderItem)
                {
                    RightCurrentContextItem = RightFolderListing.SelectedItem as FolderItem;

                    if (this.RightFolderListing.SelectedCells.Count > 0 && !RightCurrentCellEditMode)
                    {
                        DataGridCellInfo prvCell = this.RightFolderListing.SelectedCells[0];
                        int rowindex = RightFolderListing.Items.IndexOf(prvCell.Item);
                        int colindex = prvCell.Column.DisplayIndex;
                        this.RightFolderListing.CurrentCell = new DataGridCellInfo(RightFolderListing.Items[rowindex], RightFolderListing.Columns[colindex]);
                        this.RightFolderListing.Focus();
                        this.RightFolderListing.BeginEdit();
                        this._isFolderInRename = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the hand cursor only while the window's own Cursor property is not Wait;
        /// MouseLeave restores the arrow under the same condition.
        /// </summary>
        private void RightTopPanelCreateNewFolderBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RightTopPanelCreateNewFolderBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void EditableTextBlockRight_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Any key in the editor sets RightEdit; only Enter commits the rename.
                RightEdit = true;
                if (e.Key == Key.Return)
                {
                    // isEnterpressed tells EditableTextBlock_LostKeyboardFocus that this commit
                    // has already happened, so the focus loss caused by the focus move below does
                    // not send a second rename.
                    isEnterpressed = true;
                    App.IsWebSocketFreeDic[0] = false;
                    RightEdit = false;
                    // RemoteRename is async void and returns at its first await, so the lines
                    // after this call run before the remote reply arrives.
                    RemoteRename(sender);
                    RightCurrentCellEditMode = false;

                    // Moving focus up ends the edit; focus is moved only if some UIElement holds
                    // keyboard focus.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                }
                else
                {
                    // Any other key clears the flag, so a later loss of focus does commit the
                    // typed name.
                    isEnterpressed = false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EditableTextBlockRight_KeyDown : " + ex);
            }
        }

        private void EditableTextBlock_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Commits the rename on focus loss unless IsRenameCallMultipletime is set or the
                // edit was just ended with Enter.
                if (IsRenameCallMultipletime == false && isEnterpressed == false)
                {
                    // anyWhereClick lets RemoteRename treat an empty name left behind by clicking
                    // away as a cancelled edit rather than an error.
                    anyWhereClick = true;
                    App.IsWebSocketFreeDic[0] = false;
                    this.RemoteRename(sender);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EditableTextBlock_LostKeyboardFocus : " + ex);
            }
        }

        /// <summary>
        /// Commits an in-place rename on the right pane. It takes the text of the first TextBox
        /// named "EditTextBox" under the listing and builds the target path as the item's parent
        /// directory plus that name. A changed path is sent through RemoteRenameFolderAsync or
        /// RemoteRenameFileAsync on the thread pool, and the await resumes on the UI thread. Every
        /// path past the null check ends by freeing the socket flag and starting
        /// RenameFileFolderRemoteListingAsync with the outcome.
        /// </summary>
        private async void RemoteRename(object sender)
        {
            bool RenameSuccess = false;
            string sourceDirectory = string.Empty;
            string destinationDirectory = string.Empty;
            this.rightRemoteRename = true;
            bool updateMsgFlag = false;
            // Edit mode is cleared up front, before any outcome is known.
            this.IsFolderAndFileInEditMode = false;

            bool bRefreshList = false;
            // This local shadows the class member RemotefolderNewName that
            // RemoteRenameFolderAsync, RemoteRenameFileAsync and
            // RenameFileFolderRemoteListingAsync read; assigning it here does not change that
            // member.
            string RemotefolderNewName = "";
            foreach (var textBox in this.FindVisualChildren<TextBox>(RightFolderListing))
            {
                if (textBox.Name == "EditTextBox")
                {
                    RemotefolderNewName = textBox.Text;
                    break;
                }
            }
            // Trim strips surrounding whitespace, so " New " is sent as "New" and a name made only
            // of spaces counts as empty.
            RemotefolderNewName = RemotefolderNewName.Trim();
            // updateMsgFlag is set only when the trimmed text differs from the displayed name, and
            // it later decides whether a success message is shown.
            if (this.RightCurrentContextItem != null && this.RightCurrentContextItem.DisplayName != RemotefolderNewName)
            {
                updateMsgFlag = true;
            }

            // With no target item the method frees the socket and returns without starting a
            // refresh thread, leaving the cursor as it was.
            if (RightCurrentContextItem == null)
            {
                RPCFTLog.WriteLogFile("RightCurrentContextItem is null @ RemoteRename");
                App.IsWebSocketFreeDic[0] = true;
                return;
            }

            if (!string.IsNullOrEmpty(RemotefolderNewName))
            {
                if (RightCurrentContextItem.isFolder)
                {
                    sourceDirectory = RightCurrentContextItem.Path;

                    // The parent is cut just after the last separator and keeps it, so renaming
                    // "D:\Music\Old" to "New" gives "D:\Music\" + "New" = "D:\Music\New".
                    string RightCurrentContextParent = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = RightCurrentContextParent + RemotefolderNewName;

                    try
                    {
                        // An unchanged path counts as success, with no request and no list reload.
                        if (sourceDirectory != destinationDirectory)
                        {
                            // Task.Run keeps the blocking socket exchange off the UI thread. The
                            // called method handles most errors itself, so these catch blocks only
                            // see what escapes it.
                            bool success = await Task.Run(() =>
                            {
                                return RemoteRenameFolderAsync(sourceDirectory, destinationDirectory);
                            });
                            RenameSuccess = success;
                            bRefreshList = true;
                        }
                        else
                        {
                            RenameSuccess = true;
                        }
                    }
                    catch (SocketException socketEx)
                    {
                        // After a socket error RenameSuccess and bRefreshList stay false, so the
                        // worker later reselects the source row without reloading the list.
                        InitiateReconnection("RemoteRename Folder SocketException", 0, socketEx.ToString());
                    }
                    catch (ObjectDisposedException objDEx)
                    {
                        InitiateReconnection("RemoteRename Folder ObjectDisposedException", 0, objDEx.ToString());
                    }
                    catch (Exception Ex)
                    {
                        // On any other failure the listing is reloaded through
                        // RemoteRefresh_Click; an error in that reload is only logged.
                        this.IsFolderAndFileInEditMode = false;
                        CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotrenametheRemotefolder);
                        RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown  " + Ex.ToString());
                        try
                        {
                            RemoteRefresh_Click(null, null);
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown refresh: " + ex.ToString());
                        }
                    }
                }
                else
                {
                    sourceDirectory = RightCurrentContextItem.Path;

                    string RightfileParentPath = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = RightfileParentPath + RemotefolderNewName;

                    try
                    {
                        if (sourceDirectory != destinationDirectory)
                        {
                            bool success = await Task.Run(() =>
                            {
                                return RemoteRenameFileAsync(sourceDirectory, destinationDirectory);
                            });
                            // Right after the call returns, the selected row's Folder text is set
                            // to the new name, whether or not the rename reported success.
                            RenameSuccess = success;
                            bRefreshList = true;

                            (this.RightFolderListing.SelectedItem as FolderItem).Folder = RemotefolderNewName;
                        }
                        else
                        {
                            RenameSuccess = true;
                        }
                    }
                    catch (SocketException socketEx)
                    {
                        InitiateReconnection("RemoteRename File SocketException", 0, socketEx.ToString());
                    }
                    catch (ObjectDisposedException objDEx)
                    {
                        InitiateReconnection("RemoteRename File ObjectDisposedException", 0, objDEx.ToString());
                    }
                    catch (Exception Ex)
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotRenametheRemoteFile);
                        RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown  " + Ex.ToString());
                    }
                }
            }

            else if (anyWhereClick)
            {
                // An empty name after a click elsewhere counts as a cancelled edit: the list is
                // reloaded and the flag cleared, with no message.
                bRefreshList = true;
                RenameSuccess = true;
                anyWhereClick = false;
            }
            else
            {
                // An empty name confirmed with Enter is reported as a failed rename, yet the list
                // is still reloaded and the outcome is passed on as success.
                if (RightCurrentContextItem.isFolder)
                {
                    RPCFTLog.WriteLogFile("Remote Rename Folder Name is Empty");
                    UpdateMultipleTransferLogsUI("Folder path : " + RightCurrentContextItem.Path + " Could not be renamed to Empty");
                    CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotrenametheRemotefolder);
                }
                else
                {
                    RPCFTLog.WriteLogFile("Remote Rename File Name is Empty");
                    UpdateMultipleTransferLogsUI("File path : " + RightCurrentContextItem.Path + " Could not be renamed to Empty");
                    CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotRenametheRemoteFile);
                }
                bRefreshList = true;
                RenameSuccess = true;
            }
            RPCFTLog.WriteLogFile("Refresh RemoteList for   [" + RPCConstants.RightSourcePath + "] - " + bRefreshList);
            // The refresh and reselection run on an STA thread after every path above, including
            // the error ones.
            // Freed before the refresh thread starts, as the refresh marks the socket busy itself.
            App.IsWebSocketFreeDic[0] = true;
            // The lambda captures these locals after their last assignment, so the worker sees the
            // final outcome of this rename.
            System.Threading.Thread thread = new Thread(() => { RenameFileFolderRemoteListingAsync(bRefreshList, RenameSuccess, updateMsgFlag, sourceDirectory, destinationDirectory); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs on the STA thread started by RemoteRename. It optionally reloads
        /// RPCConstants.RightSourcePath on this thread, then on the UI thread reselects the source
        /// path after a failure or the destination path after a success. The cursor is reset once
        /// the dispatched block runs, whichever branch was taken.
        /// </summary>
        private void RenameFileFolderRemoteListingAsync(bool bRefreshList, bool RenameSuccess, bool updateMsgFlag, string sourceDirectory, string destinationDirectory)
        {
            try
            {
                if (bRefreshList)
                {
                    // The reload finishes before the dispatcher block, so reselection searches the
                    // refreshed list.
                    this.RefreshRemoteFolderListing(RPCConstants.RightSourcePath, false);
                }

                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    try
                    {
                        if (RenameSuccess == false)
                        {
                            var folder = new FolderItem();
                            // First throws when no row has that path. The inner catch logs it and
                            // the cursor is still reset below, but on the success branch
                            // IsFolderAndFileInEditMode is then left uncleared.
                            folder = this.RightFolderList.ToList().Where(x => x.Path == sourceDirectory).First();
                            this.RightFolderListing.SelectedItem = this.RightCurrentContextItem = folder;
                            this.RightFolderListing.UpdateLayout();
                            this.RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                        }
                        else
                        {
                            var folder = new FolderItem();
                            // With an empty list no reselection is attempted.
                            if (this.RightFolderList.Count > 0)
                            {
                                folder = this.RightFolderList.ToList().Where(x => x.Path == destinationDirectory).First();
                                this.RightFolderListing.SelectedItem = this.RightCurrentContextItem = folder;
                                this.RightFolderListing.UpdateLayout();
                                this.RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                            }
                            if (updateMsgFlag)
                            {
                                // The message uses the class member RemotefolderNewName, not the
                                // text RemoteRename read from the editor.
                                UpdateProgress(strings.Text_Successfullyrenamedthefilefolder + " : " + RemotefolderNewName);
                            }
                            this.IsFolderAndFileInEditMode = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception while RenameFileFolderRemoteListingAsync RemoteRename [" + ex + "]");
                    }

                    Mouse.OverrideCursor = Cursors.Arrow;
                }));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RenameFileFolderRemoteListingAsync : " + ex);
            }
        }

        /// <summary>
        /// Opens the cell at column 0 of the selected row for editing. The wait cursor is set and
        /// cleared within this one synchronous call.
        /// </summary>
        private void RightRename_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if (this.RightFolderListing.SelectedItem != null)
            {
                this.RightCurrentContextItem = this.RightFolderListing.SelectedItem as FolderItem;

                int rowindex = RightFolderListing.Items.IndexOf(RightCurrentContextItem);
                int currentColumn = 0;
                this.SetFocusOnCell(RightFolderListing, rowindex, currentColumn);

                this.RightFolderListing.BeginEdit();
                this._isFolderInRename = true;
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Runs on a thread-pool thread from RemoteRename and returns true only when the remote
        /// side replies 7, so UI work goes through the dispatcher. The connection pre-check matches
        /// folder creation, except that it returns false and shows its messages on the UI thread.
        /// </summary>
        private bool RemoteRenameFolderAsync(string oldName, string newName)
        {
            if (App.connType == 2 || App.connType == 4)
            {
                bool websock1ConnectionCheck = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                if (websock1ConnectionCheck == false || NetworkMonitor.GetInstance.IsInternetAvailable == false)
                {
                    RPCFTLog.WriteLogFile("RemoteRenameFolderAsync Websockcheck : " + websock1ConnectionCheck + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable);
                    UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed  at remote computer to " + newName);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowNoInternetGridForDuration(10000);
                        CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotrenametheRemotefolder);
                    }));
                    return false;
                }
            }

            bool retval = false;
            // waitBeforeClose stays set for the whole exchange, retries included, and is cleared
            // after the loop; the early return above leaves it untouched.
            waitBeforeClose = true;
            bool retry = true;

            do
            {
                try
                {
                    byte[] reqByte = new byte[1];

                    //OPCODE
                    reqByte[0] = 3;

                    //oldname
                    byte[] foldername = System.Text.Encoding.UTF8.GetBytes(oldName);
                    int foldernameLength = foldername.Length;

                    // Request layout: opcode 3, then the old path and the new path, each as a
                    // 4-byte length in machine byte order followed by UTF-8 bytes. The reply is a
                    // single 4-byte integer read in machine byte order.
                    SocketCommunication.GetInstance.Send(reqByte, 1, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(foldernameLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(foldername, foldernameLength, 0, false);

                    //newname
                    byte[] newfoldername = System.Text.Encoding.UTF8.GetBytes(newName);
                    int newfolderLength = newfoldername.Length;

                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(newfolderLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(newfoldername, newfolderLength, 0, false);

                    //Acknowledgement
                    Byte[] ackbuffer = new Byte[4];
                    SocketCommunication.GetInstance.Receive(ref ackbuffer, 4, 0, 0, false);
                    int ack = BitConverter.ToInt32(ackbuffer, 0);

                    // Reply 13 is handled as a name conflict only while the member
                    // RemotefolderNewName is non-empty; otherwise it falls to the failure branch.
                    // The question box is shown synchronously on the UI thread, and its result
                    // picks the follow-up.
                    if (ack == 13 && string.IsNullOrEmpty(RemotefolderNewName) == false)
                    {
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " already exists at remote computer");
                        if (Application.Current.Dispatcher.Invoke(new Func<bool>(() => CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + newName.Trim() + "'", 1, ""))))
                        {
                            RPCFTLog.WriteLogFile("This destination already contains a folder named :'" + newName + "   Rename operation ignored.");
                        }
                        else
                        {
                            // When the box returns false the 4-byte value 15 is sent back; when it
                            // returns true nothing more is sent. Either way the result stays
                            // false.
                            byte[] sendSignal = BitConverter.GetBytes(15);
                            SocketCommunication.GetInstance.Send(sendSignal, 4, 0, false);

                        }
                    }
                    else if (ack == 7)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName + "]");
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " renamed at remote computer to " +  newName);
                        retval = true;


                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("RemoteRename Folder Failed: " + ack);
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed at remote computer to " +  newName);

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Only when App.hostOsType is "4" does a reply of -8 get the
                            // permission message naming the old path; every other failure gets the
                            // generic message.
                            if (App.hostOsType == "4")
                            {
                                if (ack == -8)
                                {
                                    CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + oldName, 1, "");
                                }
                                else
                                {
                                    CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotrenametheRemotefolder);
                                }
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotrenametheRemotefolder);
                            }
                        }));
                    }
                    // Set after any reply, so only SocketException and ObjectDisposedException
                    // lead to a full resend, after InitiateReconnection and CheckForReconnection,
                    // for as long as they recur.
                    retry = false;
                    this.IsFolderAndFileInEditMode = false;
                }

                catch (SocketException socketEx)
                {
                    this.IsFolderAndFileInEditMode = false;
                    InitiateReconnection("RemoteRenameFolderAsync SocketException", 0, socketEx.ToString());
                    CheckForReconnection("RemoteRenameFolderAsync SocketException", 0);
                }
                catch (ObjectDisposedException objDEx)
                {
                    InitiateReconnection("RemoteRenameFolderAsync ObjectDisposedException", 0, objDEx.ToString());
                    CheckForReconnection("RemoteRenameFolderAsync ObjectDisposedException", 0);
                }
                catch (Exception Ex)
                {
                    UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed at remote computer to " + newName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotrenametheRemotefolder);
                    // Any other exception ends the loop, and the method returns false.
                    retry = false;
                    this.IsFolderAndFileInEditMode = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFolderAsync: " + Ex.ToString());
                }
            }
            while (retry);
            waitBeforeClose = false;
            return retval;
        }
        /// <summary>
        /// Same exchange as RemoteRenameFolderAsync but with opcode 2, and it logs every reply. It
        /// does not change IsFolderAndFileInEditMode, and it returns true only on reply 7.
        /// </summary>
        private bool RemoteRenameFileAsync(string oldName, string newName)
        {
            if (App.connType == 2 || App.connType == 4)
            {
                bool websock1ConnectionCheck = SocketCommunication.GetInstance.CheckIfWebSock1Connected();

                if (websock1ConnectionCheck == false || NetworkMonitor.GetInstance.IsInternetAvailable == false)
                {
                    RPCFTLog.WriteLogFile("RemoteRenameFileAsync Websockcheck : " + websock1ConnectionCheck + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable);
                    UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowNoInternetGridForDuration(10000);
                        CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotRenametheRemoteFile);
                    }));
                    return false;
                }
            }

            bool retval = false;
            waitBeforeClose = true;
            bool retry = true;

            do
            {
                try
                {
                    byte[] reqByte = new byte[1];

                    //OPCODE
                    reqByte[0] = 2;

                    //oldname
                    byte[] filename = System.Text.Encoding.UTF8.GetBytes(oldName);
                    int filenameLength = filename.Length;

                    SocketCommunication.GetInstance.Send(reqByte, 1, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(filenameLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(filename, filenameLength, 0, false);

                    //newname
                    byte[] newfilename = System.Text.Encoding.UTF8.GetBytes(newName);
                    int newfilenameLength = newfilename.Length;

                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(newfilenameLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(newfilename, newfilenameLength, 0, false);

                    //Acknowledgement
                    Byte[] ackbuffer = new Byte[4];
                    SocketCommunication.GetInstance.Receive(ref ackbuffer, 4, 0, 0, false);
                    int ack = BitConverter.ToInt32(ackbuffer, 0);
                    RPCFTLog.WriteLogFile("Remote Rename ack : " + ack);

                    // As in the folder case, 13 counts as a conflict only while the member
                    // RemotefolderNewName is non-empty, and a false answer from the box sends 15
                    // back.
                    if (ack == 13 && string.IsNullOrEmpty(RemotefolderNewName) == false)
                    {
                        UpdateMultipleTransferLogsUI("File path " + oldName + " already exists at remote computer");
                        if (Application.Current.Dispatcher.Invoke(new Func<bool>(() => CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + newName.Trim() + "'", 1, ""))))
                        {
                            RPCFTLog.WriteLogFile(strings.Message_Thisdestinationalreadycontainsafilenamed + newName + "   " + strings.Message_Renameoperationignored);
                        }
                        else
                        {
                            byte[] sendSignal = BitConverter.GetBytes(15);
                            SocketCommunication.GetInstance.Send(sendSignal, 4, 0, false);
                        }
                    }
                    else if (ack == 7)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName + "]");
                        UpdateMultipleTransferLogsUI("File path " + oldName + " renamed at remote computer to " + newName);
                        retval = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Rename File failed : " + ack);

                        UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (App.hostOsType == "4")
                            {
                                if (ack == -8)
                                {
                                    CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + oldName, 1, "");
                                }
                                else
                                {
                                    CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotRenametheRemoteFile);
                                }
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotRenametheRemoteFile);
                            }
                        }));
                    }

                    retry = false;
                }

                catch (SocketException socketEx)
                {
                    // After reconnection, retry stays true and the whole request, opcode included,
                    // is sent again.
                    InitiateReconnection("RemoteRenameFileAsync SocketException", 0, socketEx.ToString());
                    CheckForReconnection("RemoteRenameFileAsync SocketException", 0);
                }
                catch (ObjectDisposedException objDEx)
                {
                    InitiateReconnection("RemoteRenameFileAsync ObjectDisposedException", 0, objDEx.ToString());
                    CheckForReconnection("RemoteRenameFileAsync ObjectDisposedException", 0);
                }
                catch (Exception Ex)
                {
                    UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_CouldnotRenametheRemoteFile);
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFile.... " + Ex.ToString());
                    // Any other exception stops retrying, and the method returns false.
                    retry = false;
                }
            }
            while (retry);
            // Cleared only after the loop; the early return above leaves it untouched.
            waitBeforeClose = false;
            return retval;
        }
        #endregion

    }

}
