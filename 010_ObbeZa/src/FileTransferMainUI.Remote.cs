/*
 * Handles the remote-computer side of a two-pane file transfer window: deleting remote items over
 * the shared socket connection, the keyboard and mouse handlers of the remote listing grid, and
 * the bound properties that feed its status text. A delete asks for confirmation on the UI thread,
 * then sends one request per folder and either one request per file or batched file requests,
 * depending on a version check. It then reports the outcome and refreshes the listing on a new STA
 * thread. Keyboard navigation relies on IsCtlPressed, which is set and cleared by the key handlers
 * here. Remote requests go through SocketCommunication and retry after reconnecting when the
 * socket is lost.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.ComponentModel;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Windows.Documents;
using System.Printing;
using GongSolutions.Wpf.DragDrop;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region Remote Delete function

        /// <summary>
        /// To delete remote items
        /// </summary>
        /// <param name="SelectedItemForDelete"></param>
        void DeleteRemoteItems(List<FolderItem> SelectedItemForDelete)
        {
            // Marks the first websocket slot as busy for the whole delete. The end of this method
            // sets it back to true only when no delete actually ran, such as an empty list or a
            // "No" answer. After a real delete this method leaves it false.
            App.IsWebSocketFreeDic[0] = false;

            // Becomes true only after the delete loop and its result messages finish. It decides
            // whether the busy flag is released at the end.
            bool bDeleteTriggred = false;
            try
            {
                // A null or empty list skips everything except the cursor reset and the release of
                // the busy flag.
                if (SelectedItemForDelete != null)
                {

                    if (SelectedItemForDelete.Count > 0)
                    {
                        bool bDeleteItems = false;
                        // The confirmation dialog must run on the dispatcher thread.
                        // Dispatcher.Invoke is synchronous, so bDeleteItems holds the user's
                        // answer before the next line reads it.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                 new System.Windows.Forms.MethodInvoker(delegate
                                                 {
                                                     bDeleteItems = CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders, (int)global::ObbeZa.DialogBox.MsgType.YesNo, String.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                                                 }
                                               ));

                        if (bDeleteItems == true)
                        {
                            // Switches to the wait cursor through the dispatcher, since this
                            // method may run off the UI thread. The cursor is reset to Arrow after
                            // the loop and again before the method returns.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                                               new System.Windows.Forms.MethodInvoker(delegate
                                               {
                                                   Mouse.OverrideCursor = Cursors.Wait;

                                               }
                                             ));

                            // Set only when exactly one item is selected. It lets the final log
                            // lines name the item's path and say whether it was a file or a
                            // folder, instead of using the generic plural text.
                            FolderItem SelectedItem = null;

                            if (SelectedItemForDelete.Count == 1)
                            {
                                SelectedItem = SelectedItemForDelete[0];
                            }

                            // Counts failed remote calls, not failed items. A failed batch adds
                            // one no matter how many paths it carried.
                            int errorcount = 0;
                            bool VerisonDelete = false;
                            string DelItems = string.Empty;
                            // Upper limit, in UTF-8 bytes, on the pipe-joined path string sent in
                            // one batched file delete request.
                            int StringSizeinBytes = 59400;
                            try
                            {
                                // Decides whether files are batched. If the check throws, the
                                // exception is logged and VerisonDelete stays false, so every file
                                // is deleted with its own request.
                                VerisonDelete = VersionCheckForOptimizedDeleteSupport();
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile("Exception in RightDelete_Click - OptimizedDelete: " + ex.ToString());
                            }
                            // Items are handled in selection order. An exception on one item is
                            // logged and the loop goes on with the next, without counting that
                            // item in errorcount.
                            foreach (FolderItem item in SelectedItemForDelete)
                            {
                                try
                                {
                                    if (item.isFolder)
                                    {
                                        // Folders always get their own request, even when batching
                                        // is on. Any return value other than 1 counts as a
                                        // failure.
                                        int iReturn = RemoteDeleteFolderAsync(item.Path);
                                        if (iReturn != 1)
                                        {
                                            errorcount++;
                                        }
                                    }
                                    else
                                    {
                                        if (VerisonDelete)
                                        {
                                            string TempPath = item.Path.ToString();

                                            string ConcatenatedValue = String.Empty;
                                            // Every path is stored with a leading '|', so a batch
                                            // looks like "|pathA|pathB". This trial string only
                                            // checks whether adding the path would overflow the
                                            // limit.
                                            ConcatenatedValue = DelItems + '|' + TempPath;

                                            int messageSizeInBytes = System.Text.Encoding.UTF8.GetBytes(ConcatenatedValue).Length;
                                            // Worked case: a batch of 59,390 bytes plus "|" and a
                                            // 20-byte path gives 59,411 bytes, which is over
                                            // 59,400. The current batch is sent without the new
                                            // path, and a new batch starts as "|" plus that path.
                                            if (messageSizeInBytes > StringSizeinBytes)
                                            {
                                                int return_value = RemoteDeleteFileAsyncOptimized(DelItems);
                                                DelItems = string.Empty;
                                                DelItems = DelItems + '|' + TempPath;

                                                if (return_value != 1)
                                                {
                                                    errorcount++;
                                                }
                                            }
                                            else
                                            {
                                                // Still under the limit, so the path is only added
                                                // to the pending batch and nothing is sent yet.
                                                DelItems = DelItems + '|' + TempPath;
                                            }
                                        }
                                        else
                                        {
                                            // Older remote versions without batched delete get one
                                            // request per file.
                                            int iReturn = RemoteDeleteFileAsync(item.Path);
                                            if (iReturn != 1)
                                            {
                                                errorcount++;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("Exception in RightDelete_Click  " + ex.ToString());
                                }
                            }
                            // Sends any paths still in the last partial batch. Without this step,
                            // files after the last overflow would never be deleted.
                            if (VerisonDelete)
                            {
                                if (!string.IsNullOrEmpty(DelItems))
                                {
                                    int return_value = RemoteDeleteFileAsyncOptimized(DelItems);
                                    DelItems = string.Empty;
                                    if (return_value != 1)
                                        errorcount++;
                                }
                            }

                            // Resets the cursor at ContextIdle priority, so the reset runs after
                            // pending UI work. It is done before the messages and log entries
                            // below are posted.
                            this.Dispatcher.Invoke(new System.Action(() =>
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;

                            }), System.Windows.Threading.DispatcherPriority.ContextIdle);


                            // Exactly one failure gets the singular message, and the path is
                            // logged only if a single item was selected. With several items
                            // selected and one failure, the generic "Item" text is used.
                            if (errorcount > 0)
                            {
                                if (errorcount == 1)
                                {

                                    UpdateProgress(Properties.strings.Text_Couldnotdeletefolderfile, 0);

                                    if (SelectedItem != null)
                                    {
                                        if (SelectedItem.isFolder)
                                            UpdateMultipleTransferLogsUI("Folder path " + SelectedItem.Path + " could not be deleted from remote computer");
                                        else
                                            UpdateMultipleTransferLogsUI("File path " + SelectedItem.Path + " could not be deleted from remote computer");
                                    }
                                    else
                                    {
                                        UpdateMultipleTransferLogsUI("Item could not be deleted from remote computer");
                                    }
                                }
                                else
                                {
                                    UpdateProgress(Properties.strings.Text_Couldnotdeletefoldersfiles, 0);
                                    UpdateMultipleTransferLogsUI("Items could not be deleted from remote computer");

                                }
                            }
                            else
                            {
                                // On full success, the singular or plural status text depends on
                                // how many items were selected, not on how many requests were
                                // sent.
                                if (SelectedItemForDelete.Count > 1)
                                {

                                    UpdateProgress(Properties.strings.Text_foldersfilesdeletedsucessfully, 0);
                                }
                                else
                                {

                                    UpdateProgress(Properties.strings.Text_folderfiledeletedsucessfully, 0);
                                }
                                if (SelectedItem != null)
                                {
                                    if (SelectedItem.isFolder)
                                        UpdateMultipleTransferLogsUI("Folder path " + SelectedItem.Path + " deleted from remote computer");
                                    else
                                        UpdateMultipleTransferLogsUI("File path " + SelectedItem.Path + " deleted from remote computer");
                                }
                                else
                                {
                                    UpdateMultipleTransferLogsUI("Items deleted from remote computer");
                                }

                            }

                            bDeleteTriggred = true;

                            // Reloads the current remote folder on a new STA thread so the deleted
                            // entries disappear. The method does not wait for this thread.
                            Thread worketsThread_remote_delete =
                       new Thread(() =>
                       {
                           RefreshRemoteFolderListing(RPCConstants.RightSourcePath, false);
                       });
                            worketsThread_remote_delete.SetApartmentState(ApartmentState.STA);
                            worketsThread_remote_delete.Start();

                        }
                    }
                }

                // Cursor reset on every path through the try block, including a cancelled
                // confirmation and an empty selection.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);

            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RightClickDelete " + ex.ToString());
            }

            if (bDeleteTriggred == false)
            {
                // Releases the websocket slot only when nothing was deleted, as explained at the
                // flag's first assignment.
                App.IsWebSocketFreeDic[0] = true;
            }

        }

        /// <summary>
        /// Method to delete remote files from user computer
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private int RemoteDeleteFileAsyncOptimized(string name)
        {
            // Stays true only when the last attempt threw. That keeps the do-while loop retrying
            // with no attempt limit until one attempt completes a send and receive.
            bool connectionfailure = false;
            int retryCount = 0;
            int returnStatus = 0;
            if (App.TestingLogEnable)
                RPCFTLog.WriteLogFile("Remote Delete File Name Send : " + name);
            do
            {
                // Runs before every attempt, including the first, so a reconnection already in
                // progress is handled before any bytes are written.
                CheckForReconnection("RemoteDeleteFileAsyncOptimized", 0);
                try
                {
                    // Request framing: one command byte with the value 4, then the UTF-8 byte
                    // length as a 4-byte BitConverter integer, then the UTF-8 bytes of the
                    // pipe-joined path list. The three sends must go in this order.
                    byte[] msg = new byte[1];
                    msg[0] = 4;
                    // The length is counted in encoded bytes, not characters, so non-ASCII path
                    // characters are counted correctly. This is the same UTF-8 size the caller
                    // checks against its batch limit.
                    byte[] namebufsize = Encoding.UTF8.GetBytes(name);

                    int iNameSize = namebufsize.Length;

                    SocketCommunication.GetInstance.Send(msg, 1);

                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(iNameSize), 4);
                    SocketCommunication.GetInstance.Send(namebufsize, iNameSize);

                    byte[] bufSize = new byte[4];

                    // Waits for a single 4-byte integer reply. Any reply other than 9 is treated
                    // as a failure.
                    SocketCommunication.GetInstance.Receive(ref bufSize, 4);

                    int Filenamesize = BitConverter.ToInt32(bufSize, 0);

                    if (Filenamesize == 9)// Filesdeletedsuccessfully
                    {
                        returnStatus = 1;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Delete File failed RemoteDeleteFileAsyncOptimized ");
                        // A failed reply shows an OK-only dialog on the UI thread, and the method
                        // returns 0. The caller then adds one to its error count for the whole
                        // batch.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                new System.Windows.Forms.MethodInvoker(delegate
                                                {
                                                    CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefile, (int)global::ObbeZa.DialogBox.MsgType.OkOnly, "");

                                                }
                                              ));
                        returnStatus = 0;
                    }
                    // A completed exchange ends the loop, whether the reply was success or
                    // failure. Only exceptions cause a retry.
                    connectionfailure = false;
                }
                catch (Exception ex)
                {
                    connectionfailure = true;
                    // After InitiateReconnection, the loop repeats and sends the whole batch again
                    // from the command byte.
                    InitiateReconnection("RemoteDeleteFileAsyncOptimized", 0, ex.ToString());
                }
            } while (connectionfailure);
            return returnStatus;

        }

        /// <summary>
        /// Method to show hand cursor when mouse enters the remote delete button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightTopPanelDeleteBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Compares the window's own Cursor with Wait before showing the hand, so the hand
            // cursor does not replace a busy indicator set on the window.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Method to restore arrow cursor when mouse leaves the remote delete button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightTopPanelDeleteBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the arrow on leave under the same Wait condition as the mouse-enter handler
            // above.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #endregion

        #region KeyDown Events

        /// <summary>
        /// For remote crawler search text input
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Type-to-search is active only while no item is being edited, so typed characters
                // go to the editor and not the search.
                if (!RightEdit)
                {
                    string text = e.Text;
                    // A single space is ignored. Any other typed text is passed to the shared
                    // search with the "right" pane tag.
                    if (text != " ")
                    {
                        FolderListingSearch(text, "right");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_OnPreviewTextInput : " + ex.ToString());
                // Clears the shared search text if searching fails, so the next keystroke starts a
                // new search instead of extending a broken one.
                searchtext = string.Empty;
            }
        }

        /// <summary>
        /// Method to handle keydown for remote treeview grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                string path = string.Empty;
                if (e.Key == Key.Delete)
                {
                    // Deleting is refused at the "Computer" root, which lists drives and not
                    // deletable items. The user gets a message and no delete starts.
                    if (RPCConstants.RightSourcePath == "Computer")
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Text_Couldnotdeletefolderfile, (int)global::ObbeZa.DialogBox.MsgType.OkOnly, String.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                        return;
                    }

                    RightClickDelete();
                }
                else if (e.Key == Key.F5)
                {
                    // Handle F5 Key For Refresh
                    RemoteRefresh_Click(sender, e);
                }
                // This check starts a second if/else chain after the Delete/F5 chain. Only one key
                // is tested per event, so at most one branch in each chain matches.
                if (e.Key == Key.F2)
                {
                    // Rename by F2 is allowed only when the header does not show the Computer
                    // root.
                    if (RightHeader.Text != Properties.strings.Header_Computer)
                    {
                        SetCurrentRightItemInEditMode(true, sender);
                    }
                }
                else if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    // If a rename was in progress, Return only clears the rename flag in the else
                    // branch, so the Enter that commits a rename does not also open a folder.
                    if (!rightRemoteRename)
                    {
                        if (RightFolderListing.SelectedItems.Count == 1)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;

                            if (RightFolderListing.SelectedItem != null)
                            {
                                // Return opens the selection only when exactly one folder is
                                // selected. A file selection only logs the path and leaves the
                                // current folder unchanged.
                                FolderItem item = new FolderItem();
                                item = RightFolderListing.SelectedItem as FolderItem;
                                if (item.isFolder)
                                {
                                    path = (RightFolderListing.SelectedItem as FolderItem).Path;
                                    // The shared current remote path is updated before
                                    // connectivity is checked. Each retry of the loop below reuses
                                    // the same path.
                                    RPCConstants.RightSourcePath = path;

                                    bool bconnectionlost = false;
                                    // Repeats until CheckIfConnected is true. Each failed pass
                                    // starts and then checks a reconnection before testing the
                                    // socket again. There is no attempt limit.
                                    do
                                    {
                                        if (SocketCommunication.GetInstance.CheckIfConnected())
                                        {
                                            bconnectionlost = false;
                                            // The flag is true only while the header text is
                                            // assigned, which marks the header change as coming
                                            // from the listing.
                                            bRemoteHeaderChangeFromListing = true;
                                            RightHeader.Text = path;
                                            bRemoteHeaderChangeFromListing = false;

                                            // The listing is filled on a separate STA thread. The
                                            // key handler returns without waiting, so the cursor
                                            // is reset before the new folder's contents arrive.
                                            Thread worketsThread =
                                                new Thread(() =>
                                                {
                                                    PopulateRemoteFolders(path, true);
                                                });
                                            worketsThread.SetApartmentState(ApartmentState.STA);
                                            worketsThread.Start();
                                        }
                                        else
                                        {
                                            bconnectionlost = true;
                                            InitiateReconnection("RightFolderListing_KeyDown", 0, "Return and Enter socket is not connected");
                                            CheckForReconnection("RightFolderListing_KeyDown", 0);
                                        }
                                    } while (bconnectionlost);

                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile(item.Path + " is a file");
                                }
                            }
                            // Resets the cursor even when the selected item was a file or was not
                            // a FolderItem-backed row.
                            Mouse.OverrideCursor = Cursors.Arrow;

                        }
                    }
                    else
                    {
                        rightRemoteRename = false;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_KeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Method to handle keypest for remote treeview grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void RightFolderListing_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Runs in the tunnelling phase, before RightFolderListing_KeyDown. Setting e.Handled
            // here keeps the bubbling KeyDown handler from acting on the same key press again.
            try
            {
                string path = string.Empty;
                if (e.Key == Key.Delete)
                {

                    if (RPCConstants.RightSourcePath == "Computer")
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Text_Couldnotdeletefolderfile, (int)global::ObbeZa.DialogBox.MsgType.OkOnly, String.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                        // At the Computer root, the websocket slot is released along with the
                        // refusal message, since no delete will claim it.
                        App.IsWebSocketFreeDic[0] = true;
                        return;
                    }

                    RightClickDelete();
                    // Marked handled so the grid's default Delete handling and the bubbling
                    // KeyDown handler do not run a second delete for the same press.
                    e.Handled = true;
                }

                // Ctrl is tracked as a flag, because the Ctrl combinations below are acted on in
                // the key-up handler and not here. RightFolderListing_KeyUp clears the flag.
                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    IsCtlPressed = true;
                }

                // Ctrl+Up and Ctrl+Left are swallowed here so the grid does not move its
                // selection. RightFolderListing_PreviewKeyUp then runs "folder up" or "previous
                // folder" for these keys.
                if (e.Key == Key.Up && IsCtlPressed == true)
                {
                    e.Handled = true;
                    return;
                }

                if (e.Key == Key.Left && IsCtlPressed == true)
                {
                    e.Handled = true;
                    return;
                }

                // Code to Handle F2 Key
                if (e.Key == Key.F2)
                {
                    // F2 is swallowed at the Computer root and when more than one row is selected,
                    // because a rename can target only one item.
                    if (RightHeader.Text.ToString() == global::ObbeZa.Properties.strings.Header_Computer
                        || RightFolderListing.SelectedItems.Count > 1)
                    {
                        e.Handled = true;
                        return;
                    }
                    if (RightHeader.Text != Properties.strings.Header_Computer)
                    {
                        SetCurrentRightItemInEditMode(true, sender);
                    }
                }
                else if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    // Return opens a folder only when the pane is neither in rename mode nor
                    // editing a cell. Otherwise the else branch clears rightRemoteRename.
                    if (!RightEdit && !RightCurrentCellEditMode)
                    {
                        if (RightFolderListing.SelectedItems.Count == 1)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            if (RightFolderListing.SelectedItem != null)
                            {
                                FolderItem item = new FolderItem();
                                item = RightFolderListing.SelectedItem as FolderItem;
                                if (item.isFolder)
                                {
                                    path = (RightFolderListing.SelectedItem as FolderItem).Path;
                                    RPCConstants.RightSourcePath = path;
                                    // Retry budget passed to ExecuteWithDelay. The updated value
                                    // it returns is carried into the next pass of the loop.
                                    int Limit = 0;
                                    bool bconnectionlost = false;
                                    do
                                    {
                                        if (SocketCommunication.GetInstance.CheckIfConnected())
                                        {
                                            bconnectionlost = false;
                                            bRemoteHeaderChangeFromListing = true;
                                            RightHeader.Text = path;
                                            bRemoteHeaderChangeFromListing = false;

                                            Thread worketsThread =
                                                new Thread(() =>
                                                {
                                                    PopulateRemoteFolders(path, true);
                                                });
                                            worketsThread.SetApartmentState(ApartmentState.STA);
                                            worketsThread.Start();
                                        }
                                        else
                                        {
                                            bconnectionlost = true;

                                            // Outside a suite launch, the broken network is
                                            // reported through the client pipe with a "105|"
                                            // prefixed message.
                                            if (!App.suiteLaunch)
                                            {
                                                ClientPipe.WriteMessage("105|network break down");
                                                RPCFTLog.WriteLogFile("network break down.....");
                                            }

                                            // Closes whichever transport is active before
                                            // reconnecting. Tunnel socket connection types close
                                            // the LAN main socket, and websocket types close
                                            // webSock if it exists.
                                            if (App.connType == (int)App.LANWANCONNTYPE.WANTUNNELSOCKET ||
                                                App.connType == (int)App.LANWANCONNTYPE.LANTUNNELSOCKET)
                                            {

                                                CloseLanMainSocketIfRunning();
                                            }
                                            else if (App.connType == (int)App.LANWANCONNTYPE.WANNINJAWEBSOCKET ||
                                                App.connType == (int)App.LANWANCONNTYPE.LANNINJAWEBSOCKET)
                                            {
                                                if (webSock != null)
                                                {
                                                    webSock.CloseConnection();
                                                }
                                            }
                                            Connectionestablished = false;

                                            UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                                            bool bsockconnected = SocketCommunication.GetInstance.CheckIfConnected();

                                            if (App.TestingLogEnable)
                                            {
                                                RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bsockconnected.ToString());
                                            }
                                            // Under a suite launch, with no suite reconnect
                                            // running and the socket still down, a reconnection
                                            // thread is started. A new one is created only when
                                            // none exists or the previous one has finished, so two
                                            // never run at once.
                                            if (App.suiteLaunch && !App.SuiteReconnect && !bsockconnected)
                                            {
                                                if (SuiteReconnectionThread == null)
                                                {
                                                    RPCFTLog.WriteLogFile("Suite Reconnection...");
                                                    SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                                                    if (SuiteReconnectionThread != null)
                                                        SuiteReconnectionThread.Start();
                                                }
                                                else if (!SuiteReconnectionThread.IsAlive)
                                                {
                                                    RPCFTLog.WriteLogFile("Suite reconnection...");
                                                    SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                                                    if (SuiteReconnectionThread != null)
                                                        SuiteReconnectionThread.Start();
                                                }
                                                else
                                                {
                                                    RPCFTLog.WriteLogFile("Suite reconnection - Active");
                                                }
                                            }

                                            // Awaits the delay helper so the UI thread is not
                                            // blocked while waiting. The tuple gives back a
                                            // give-up flag, whether the connection is still lost,
                                            // and the updated Limit. A give-up ends the loop
                                            // through the break.
                                            var result = await ExecuteWithDelay(bconnectionlost, Limit, 0);
                                            bool Connectionfailure = result.Item1;
                                            bconnectionlost = result.Item2;
                                            Limit = result.Item3;
                                            if (Connectionfailure)
                                            {
                                                RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");
                                                break;
                                            }
                                        }

                                    } while (bconnectionlost);
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile(item.Path + " is a file");
                                }
                            }
                            Mouse.OverrideCursor = Cursors.Arrow;

                            // Return is marked handled only in the single-selection case, so the
                            // grid's default Enter behaviour, such as moving to the next row, does
                            // not also run.
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        rightRemoteRename = false;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_PreviewKeyDown : " + ex.ToString());
            }
        }


        /// <summary>
        /// Method to handle key up for remote treeview for next operations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Each navigation shortcut needs the Ctrl flag set in the preview key-down
                // handler: Ctrl+Back goes home, Ctrl+Up goes to the parent folder, and Ctrl+Left
                // goes back.
                if (e.Key == Key.Back)
                {
                    if (IsCtlPressed == true)
                    {
                        RemoteHome_Click(sender, e);
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (IsCtlPressed == true)
                    {
                        RemoteFolderUp_Click(sender, e);
                    }
                }
                else if (e.Key == Key.Left && IsCtlPressed == true)
                {
                    {
                        // Going back runs only when there is a previous path in the history.
                        if (PreviousRemoteFolderPaths.Count > 0)
                        {
                            RemoteFolderPrevious_Click(sender, e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_PreviewKeyUp : " + ex.ToString());
            }
        }

        #endregion

        #region Key Up

        /// <summary>
        /// Method to handle key up for remote treeview for key operations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_KeyUp(object sender, KeyEventArgs e)
        {

            // Clears the Ctrl flag when either Ctrl key is released, so later plain Up, Left or
            // Back presses do not trigger the shortcuts.
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = false;
            }

        }

        /// <summary>
        /// Handles Key Down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hostToViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallows Return and Space on this control, so neither key activates it from the
            // keyboard.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                // Do not load your files.
                e.Handled = true;
            }
        }

        #endregion

        #region MouseDown Events

            /// <summary>
            /// Method to handle mouse click for remote treeview to right click operations
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
        private void RightFolderListing_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Get the mouse position relative to the DataGrid
            System.Windows.Point mousePos = e.GetPosition((IInputElement)sender);

            // Determine what part of the DataGrid was clicked
            HitTestResult result = VisualTreeHelper.HitTest(RightFolderListing, mousePos);

            // Determine whether the right-click occurred on the column header area
            DataGridRow row = VisualHelperClass.GetParentOfType<DataGridRow>(result.VisualHit);
            // A hit inside a column header with no containing row marks the click as a header
            // click. RightFolderListing_ContextMenuOpening reads this flag to hide New Folder and
            // suppress the menu.
            DataGridColumnHeader header = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(result.VisualHit);

            // Reset on every right click, so a previous header click never carries over to a click
            // on a row.
            IsRightClickOnheader = false;
            if (row == null && header != null)
            {
                IsRightClickOnheader = true;
            }

            // Handle folder in rename
            if (_isFolderInRename == true)
            {
                // Any right click clears the folder-rename marker.
                _isFolderInRename = false;
            }

            // Handle custom context menu
            DataGrid dataGrid = sender as DataGrid;
            DataGrid targetDataGrid = sender as DataGrid;
            // Looks up the grid's ScrollViewer to see whether both scroll bars are showing.
            ScrollViewer scrollViewer = targetDataGrid != null ? FindVisualChild<ScrollViewer>(targetDataGrid) : null;
            // With both scroll bars visible, menu placement goes through HandleContextMenuOpening
            // at the click position. In every other case, the saved originalContextMenu is put
            // back, if one was saved.
            if (scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible &&
                scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                // Custom logic for right-click
                HandleContextMenuOpening(targetDataGrid, mousePos);
            }
            else
            {
                if(originalContextMenu != null)
                {
                    dataGrid.ContextMenu = originalContextMenu;
                }
            }

            // Handle current RightCellEditMode
            if (RightCurrentCellEditMode)
            {
                // Commits a cell edit that is still open, so the typed name is not left pending
                // when the context menu opens.
                RightFolderListing.CommitEdit();
            }
        }

        #endregion
        #region ConextMenu Popup Events

        /// <summary>
        /// Method to handle context menu opening for remote treeview for right click operations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // At the Computer root, marking the event handled cancels the context menu. The
                // visibility updates below still run.
                if (RightHeader.Text.ToString() == "Computer")
                {
                    e.Handled = true;
                }

                // A header right click hides New Folder and cancels the menu. A row or blank-area
                // click shows New Folder again.
                if (IsRightClickOnheader == true)
                {
                    RightNewFolder.Visibility = Visibility.Collapsed;
                    e.Handled = true;
                }
                else
                {
                    RightNewFolder.Visibility = Visibility.Visible;
                }

                if (RightFolderListing.SelectedItems.Count != 1)
                {
                    RightRename.Visibility = Visibility.Collapsed;// it's not possible to rename more than one file
                }
                else
                {
                    RightRename.Visibility = Visibility.Visible;
                }

                // Delete and its separator show only when at least one row is selected, so the
                // menu never offers Delete with nothing to act on.
                if (RightFolderListing.SelectedItems.Count < 1)
                {
                    RightDelete.Visibility = Visibility.Collapsed;// it's not possible to delete items when they are not selected
                    Righteparator.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RightDelete.Visibility = Visibility.Visible;
                    Righteparator.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_ContextMenuOpening : " + ex.ToString());
            }
        }

        #endregion

        #region Selection Changed

        /// <summary>
        /// Method to handle selection changed for remote treeview no of items selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataGrid targetDataGrid = sender as DataGrid;
                double totalSize = 0.00;

                string totalTextSize = string.Empty;
                // Only FolderItem rows are counted in the size. Rows of any other type are skipped
                // by OfType.
                List<FolderItem> SelectedItems = targetDataGrid.SelectedItems.OfType<FolderItem>().ToList();
                bool bSelectedItemHasFolders = SelectedItems.Any(fi => fi.isFolder);
                // A size is shown only when every selected item is a file. If any folder is
                // selected, totalTextSize stays empty, since folder sizes are not summed. Example:
                // files of 100 and 250 bytes give "350", with no unit. A zero total gives "0
                // bytes".
                if (bSelectedItemHasFolders == false)
                {
                    totalSize = SelectedItems.Sum(fi => fi.SizeInBytes);
                    totalTextSize = totalSize > 0 ? totalSize.ToString() : "0 bytes";
                }

                // The count comes from the pane's own grid, even though the size was computed from
                // the sender grid.
                int SelectionCount = RightFolderListing.SelectedItems.Count;
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                                           new System.Windows.Forms.MethodInvoker(delegate
                                           {
                                               // One item uses the singular label, more than one
                                               // uses the plural, and zero clears both status
                                               // texts.
                                               if (SelectionCount == 1)
                                               {
                                                   RemoteItemsSelectedCountMsg = String.Format(" |  {0} {1} ", SelectionCount, global::ObbeZa.Properties.strings.String_item_selected);
                                                   RemoteItemsSelectedSizeMsg = totalTextSize;
                                               }
                                               else if (SelectionCount > 1)
                                               {
                                                   RemoteItemsSelectedCountMsg = String.Format(" |  {0} {1} ", SelectionCount, global::ObbeZa.Properties.strings.String_items_selected);
                                                   RemoteItemsSelectedSizeMsg = totalTextSize;
                                               }
                                               else
                                               {
                                                   RemoteItemsSelectedCountMsg = "";
                                                   RemoteItemsSelectedSizeMsg = "";
                                               }
                                           }
                                         ));

                // The remote home button being disabled is taken as the state in which nothing can
                // be sent or deleted, so both buttons are greyed out at half opacity.
                if (RemoteHome.IsEnabled == false)
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        hostToViewer.IsEnabled = false;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                        RightTopPanelDeleteBtn.Opacity = 0.5;

                    }));
                }
                else if (RightFolderListing.SelectedItems.Count == 0 || RightFolderListing.SelectedItem == null)
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        hostToViewer.IsEnabled = false;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                    }));
                }
                else
                {
                    // With a valid selection, Delete is enabled at full opacity. The
                    // send-to-viewer button follows IsLocalNotInRoot, so it stays disabled while
                    // the local pane is at its root.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        hostToViewer.IsEnabled = this.IsLocalNotInRoot;
                        RightTopPanelDeleteBtn.IsEnabled = true;
                        RightTopPanelDeleteBtn.Opacity = 1.0;
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_SelectionChanged : " + ex.ToString());
            }
        }

        #endregion
        #region Remote Folder Listing Cursor

        /// <summary>
        /// Method to handle cursur for mouse leave event for remote treeview grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_MouseLeave(object sender, MouseEventArgs e)
        {
            // Tests the global override cursor, not the window cursor. A wait cursor set during a
            // delete or a navigation is kept when the pointer leaves the grid.
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #endregion

        #region Receive Messages

        /// <summary>
        /// Method to handle mouse click for remote treeview receive text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReceiveText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Method to handle mouse enter event for remote treeview messages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReceiveText_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the hand cursor only when the window's cursor is not Wait.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Method to handle mouse leave event for remote treeview receive text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReceiveText_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the arrow unless a wait override is active, in the same way as the grid's
            // mouse-leave handler.
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #endregion

        #region Other Methods
        /// <summary>
        /// For remote folders files name and bindings
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FolderItem> RightFolderList
        {
            // Binding source for the remote grid. Assigning a new collection raises
            // RightFolderList. Adding or removing items is reported by the ObservableCollection
            // itself, not by this setter.
            get { return _RfolderList; }
            set
            {
                this._RfolderList = value;
                NotifyPropertyChanged("RightFolderList");
            }
        }

        /// <summary>
        /// For remote folders which icon to bind either computer or folder
        /// </summary>
        public ImageSource RightComboBoxImage
        {
            // Setting this property always raises the change notification, even when the new image
            // is the same.
            get { return _rightComboBoxImage; }
            set
            {
                _rightComboBoxImage = value;
                NotifyPropertyChanged("RightComboBoxImage");
            }
        }

        /// <summary>
        /// For remote folders to handle the items displayed or not
        /// </summary>
        public String RemoteItemsCountMsg
        {
            // Status text for the remote item count. The setter raises the change notification for
            // every assignment.
            get
            {
                return _remoteItemsCount;
            }
            set
            {
                _remoteItemsCount = value;
                NotifyPropertyChanged("RemoteItemsCountMsg");
            }
        }

        /// <summary>
        /// For remote folders to handle the items and count displayd if any item is selected
        /// </summary>
        public string RemoteItemsSelectedCountMsg

        {
            // Set by RightFolderListing_SelectionChanged through the dispatcher. It holds the " |
            // n item(s) selected " text, or an empty string when nothing is selected.
            get
            {
                return _remoteItemsSelectedCount;
            }
            set
            {
                _remoteItemsSelectedCount = value;
                NotifyPropertyChanged("RemoteItemsSelectedCountMsg");
            }
        }

        /// <summary>
        /// For remote folders to handle the items and size displayd if any item is selected
        /// </summary>
        public string RemoteItemsSelectedSizeMsg

        {
            // Set together with the count text. It holds the summed byte total of a files-only
            // selection, "0 bytes" for a zero total, or an empty string when folders are included
            // or nothing is selected.
            get
            {
                return _remoteItemsSelectedSize;
            }
            set
            {
                _remoteItemsSelectedSize = value;
                NotifyPropertyChanged("RemoteItemsSelectedSizeMsg");
            }
        }


        #endregion
    }
}
