/*
 * Reads the remote computer's directory listing into the right-hand file grid and sends delete
 * requests for remote files and folders over the shared SocketCommunication connection. It also
 * provides two visual-tree helpers for reaching DataGrid cells. ListFiles writes a request made of
 * a type byte, a 4-byte length and a UTF-8 path, then reads the reply in chunks. Each chunk is cut
 * into 792-byte records that DeSerialize turns into HtoVStruct values, and these fill
 * RFoldersList, RFilesList and RightFolderList until a chunk ends with type 3;
 * RefreshRemoteListview then rebuilds the bound list with folders ahead of files. The delete
 * methods send the same framing, read a 4-byte acknowledgement and retry after reconnection on any
 * exception. ListFiles and the delete methods change controls only through Dispatcher.Invoke, so
 * they can run on a worker thread.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Input.StylusPlugIns;
using System.Management;
using System.Web;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using GongSolutions.Wpf.DragDrop;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;
using IDropTarget = GongSolutions.Wpf.DragDrop.IDropTarget;
using System.Windows.Forms;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.Forms.MessageBox;
using Size = System.Windows.Size;
using Cursors = System.Windows.Input.Cursors;
using Application = System.Windows.Application;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Interop;
using System.Net.WebSockets;
using static System.Windows.Forms.AxHost;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Returns the cell at columnIndex in row, or null when row is null. Cells that are
        /// virtualized may have no container yet, so a null first lookup makes the grid scroll that
        /// row and column into view, which realizes the container, and the lookup is tried once
        /// more. The result can still be null.
        /// </summary>
        private DataGridCell GetCell(DataGrid dataGrid, DataGridRow row, int columnIndex)
        {
            if (row == null)
            {
                return null;
            }

            // The row's cells sit in a DataGridCellsPresenter inside its template, and
            // GetVisualChild returns the first one found, so the row must already have its visual
            // tree built.
            var presenter = GetVisualChild<DataGridCellsPresenter>(row);
            var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            if ((cell == null))
            {
                // ScrollIntoView takes the column object rather than its index, so columnIndex
                // must be a valid index into dataGrid.Columns.
                dataGrid.ScrollIntoView(row, dataGrid.Columns[columnIndex]);
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            }
            return cell;
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested for type T before its own subtree is
        /// searched, and the first match in that order wins. The parent itself is never tested.
        /// Returns null when no descendant is a T, including when parent has no children.
        /// </summary>
        private T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            var vc = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < vc; ++i)
            {
                var visual = (Visual)VisualTreeHelper.GetChild(parent, i);
                if ((visual != null) && (visual is T))
                {
                    return (T)visual;
                }

                var childItem = GetVisualChild<T>(visual);
                if (childItem != null)
                {
                    return childItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Requests the listing of filePath and fills the right-hand panel with it. Returns true
        /// once a reply ending in type 3 has been read, and false when an exception other than
        /// SocketException or ObjectDisposedException stops it. wait selects the Receive overloads
        /// that take an extra argument. con is handed to the reconnection helpers. After a socket
        /// fault the whole request is sent again from scratch, so the call stays blocked as long as
        /// those faults repeat.
        /// </summary>
        private bool ListFiles(string filePath, bool wait = false, int con = 0, bool bUDPtransfer = false)
        {
            // exit_status is the return value. loop_flag keeps the outer retry loop going and is
            // cleared on success or on any exception other than the two socket-related ones.
            bool exit_status = false;
            bool loop_flag = true;
            // Counts of entries that pass the name filter. They are reset on each retry,
            // accumulate across every chunk of one reply and feed the item count text.
            int Foldercount = 0, FileCount = 0;

            // The top panel and its toolbar stay disabled for the whole call, retries included,
            // and are re-enabled at the end whatever the outcome.
            Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
            delegate
            {
                RightTopPanel.IsEnabled = false;
                RightTopTopbar.IsEnabled = false;
            }));

            do
            {
                // New staging collections for each attempt, so entries from a failed attempt are
                // not carried into the retry. RefreshRemoteListview later merges them into
                // RightFolderList.
                RFilesList = new System.Collections.ObjectModel.ObservableCollection<FolderItem>();
                RFoldersList = new System.Collections.ObjectModel.ObservableCollection<FolderItem>();
                Foldercount = 0;
                FileCount = 0;
                Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                delegate
                {
                    // The wait cursor is set only when the override is exactly Arrow, and the end
                    // of the method resets it only when it is Wait. An override of null, or any
                    // other cursor, is left alone, so no wait cursor appears in that case.
                    if (Mouse.OverrideCursor == Cursors.Arrow)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                    RightFolderListing.IsHitTestVisible = false;
                }));

                try
                {
                    // response holds the type of the last record parsed, and the chunk loop below
                    // keeps reading until it is 3.
                    int response = 3;
                    // The path sent always ends in a backslash, so "C:\Users" is sent as
                    // "C:\Users\". An empty path becomes "\", the root case that the drive-name
                    // rule below checks for.
                    if (!filePath.EndsWith("\\")) { filePath += "\\"; }
                    // Request framing: one type byte (6 for a listing), the UTF-8 byte count as a
                    // 4-byte BitConverter integer in machine byte order, then the path bytes. The
                    // delete requests below use the same layout with types 5 and 4.
                    byte[] type = { 6 };
                    byte[] pathname = Encoding.UTF8.GetBytes(filePath);
                    byte[] pathnamelength = BitConverter.GetBytes(pathname.Length);
                    SocketCommunication.GetInstance.Send(type, 1);
                    SocketCommunication.GetInstance.Send(pathnamelength, 4);
                    SocketCommunication.GetInstance.Send(pathname, pathname.Length);

                    Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                    delegate
                    {
                        // The up-folder button and hostToViewer are locked, and the bound list is
                        // emptied before any reply data is read, so old entries never mix with the
                        // new listing.
                        RemoteFolderUp.IsHitTestVisible = false;
                        hostToViewer.IsEnabled = false;
                        RightFolderList.Clear();
                    }));

                    // Each pass reads one chunk and parses every record in it. One listing can
                    // span many chunks, and the counts and lists keep growing across them.
                    do
                    {
                        HtoVStruct FI = new HtoVStruct();

                        byte[] length = new byte[4];
                        int structlength = 0;
                        byte[] res;
                        if (wait)
                        {
                            // For connType 1 or 3, or a Mac host, each chunk carries its own
                            // 4-byte length prefix and its body is read through
                            // ReceiveListingData. Otherwise every chunk has a fixed size of 59400
                            // bytes, which is exactly 75 records of 792 bytes.
                            if (App.connType == 1 || App.connType == 3 || App.ISHostMAC)
                            {
                                SocketCommunication.GetInstance.Receive(ref length, 4, -1);
                                structlength = BitConverter.ToInt32(length, 0);
                                if (App.TestingLogEnable) { RPCFTLog.WriteLogFile("wait length RECEIVED: " + structlength.ToString()); }
                                // A length equal to Acknowledgement.NoAccessOnMac is a signal
                                // rather than a size, and it makes the user be told to grant
                                // folder access. The value is still passed on as a length; if it
                                // is negative, ReceiveListingData throws InvalidDataException and
                                // the general catch ends the call with false.
                                if (structlength == ((int)Acknowledgement.NoAccessOnMac))
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                                    delegate
                                    {
                                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1,"");
                                    }));
                                }
                                
                                res = ReceiveListingData(structlength, true);

                            }
                            else
                            {
                                // Fixed-size chunk, read whole by one Receive call with the extra
                                // -1 argument; no length prefix is read on this path.
                                structlength = 59400;

                                res = new byte[structlength];
                                SocketCommunication.GetInstance.Receive(ref res, structlength, -1);
                            }
                        }
                        else
                        {
                            // Same framing as the wait branch, using the Receive overloads without
                            // the extra argument.
                            if (App.connType == 1 || App.connType == 3 || App.ISHostMAC)
                            {
                                SocketCommunication.GetInstance.Receive(ref length, 4);
                                structlength = BitConverter.ToInt32(length, 0);
                                if (App.TestingLogEnable) { RPCFTLog.WriteLogFile("nowait length RECEIVED: " + structlength.ToString()); }
                                if (structlength == ((int)Acknowledgement.NoAccessOnMac))
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                                    delegate
                                    {
                                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1, "");
                                    }));
                                }
                                res = ReceiveListingData(structlength, false);
                            }
                            else
                            {
                                structlength = 59400;
                                res = new byte[structlength];
                                SocketCommunication.GetInstance.Receive(ref res, structlength);
                            }
                        }
                        
                        try
                        {
                            // incomingOffset steps through the chunk one 792-byte record at a
                            // time. A final partial record is copied into a fresh zero-filled
                            // buffer, so its missing tail reads as zeros.
                            int incomingOffset = 0;
                            do
                            {
                                byte[] buffer;
                                try
                                {
                                    buffer = new byte[792];
                                    // Example: with structlength 1600, reads are 792, 792 and 16
                                    // bytes at offsets 0, 792 and 1584. With structlength 0, the
                                    // single pass copies 0 bytes.
                                    var incomingBytesToRead = Math.Min(buffer.Length, structlength - incomingOffset);
                                    Buffer.BlockCopy(res, incomingOffset, buffer, 0, incomingBytesToRead);

                                    DeSerialize(buffer, ref FI);
                                    // Only a zero-length chunk reaches this, on the loop's only
                                    // pass. Its all-zero record is forced to type 3, so a length
                                    // prefix of 0 ends the chunk loop.
                                    if (incomingBytesToRead == 0)
                                    {
                                        FI.nType = 3;
                                    }
                                    incomingOffset += incomingBytesToRead;
                                    if (incomingOffset > structlength)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A record that fails to copy or parse is logged with the
                                    // offset and chunk length, and the type checks below still run
                                    // on FI.
                                    RPCFTLog.WriteLogFile("incomingOffset " + incomingOffset.ToString() + " length: " + structlength.ToString());
                                    RPCFTLog.WriteLogFile("Exception while struct parsing " + ex.ToString());
                                }

                                response = FI.nType;

                                // Drives and folders are accepted only when the name has no
                                // control characters and none of \ / * ? " < > |. Rejected names
                                // are neither shown nor counted.
                                if (FI.nType == (int)hv_node_type.hv_mac_drive || FI.nType == (int)hv_node_type.hv_mac_folder)
                                {
                                    if (!FI.m_name.ToString().Contains('\u0007') &&
                                        !FI.m_name.ToString().Contains('\u0008') &&
                                        !FI.m_name.ToString().Contains('\u000C') &&
                                        !FI.m_name.ToString().Contains('\n') &&
                                        !FI.m_name.ToString().Contains('\r') &&
                                        !FI.m_name.ToString().Contains('\t') &&
                                        !FI.m_name.ToString().Contains('\u000B') &&
                                        !FI.m_name.ToString().Contains('\0') &&
                                        !FI.m_name.ToString().Contains('\\') &&
                                        !FI.m_name.ToString().Contains('/') &&
                                        !FI.m_name.ToString().Contains('*') &&
                                        !FI.m_name.ToString().Contains('?') &&
                                        !FI.m_name.ToString().Contains('\"') &&
                                        !FI.m_name.ToString().Contains('<') &&
                                        !FI.m_name.ToString().Contains('>') &&
                                        !FI.m_name.ToString().Contains('|'))
                                    {
                                        FolderItem fi = new FolderItem();
                                        // Path holds the full remote path run through WindowsPath,
                                        // while Folder, set below, holds the display name.
                                        fi.Path = WindowsPath(FI.m_FullPath.ToString());
                                        fi.isFolder = true;
                                        // The icon choice depends on the host version. From
                                        // version 1 the record type tells a folder from a drive.
                                        // Older hosts are judged by path length: a path shorter
                                        // than 3 characters, such as "C:", gets the drive icon.
                                        if (App.m_iFTHostVersion >= 1)
                                        {
                                            if (FI.nType == (int)hv_node_type.hv_mac_folder)
                                            {
                                                ImageSource wpfBitmap;
                                                // Icons are built once per key ("Folder", "Drive" or
                                                // a file extension) and cached in
                                                // localIconCollection. Freezing makes each
                                                // ImageSource read-only, which lets the UI thread
                                                // use it although it was created on this thread.
                                                if (!localIconCollection.ContainsKey("Folder"))
                                                {
                                                    wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                                    wpfBitmap.Freeze();
                                                    localIconCollection.Add("Folder", wpfBitmap);
                                                }
                                                else
                                                {
                                                    wpfBitmap = localIconCollection["Folder"];
                                                }
                                                wpfBitmap.Freeze();
                                                fi.Image = wpfBitmap;
                                            }
                                            else
                                            {
                                                ImageSource wpfBitmap;

                                                if (!localIconCollection.ContainsKey("Drive"))
                                                {
                                                    // The shell icon is converted to a GDI bitmap handle
                                                    // and then to a WPF BitmapSource, the same path used
                                                    // for every icon here.
                                                    var hBitmap = Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap();
                                                    wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                                    localIconCollection.Add("Drive", wpfBitmap);
                                                }
                                                else
                                                {
                                                    wpfBitmap = localIconCollection["Drive"];
                                                }
                                                
                                                try
                                                {
                                                    wpfBitmap.Freeze();
                                                    fi.Image = wpfBitmap;
                                                }
                                                catch (Exception ex)
                                                {
                                                    // If freezing or assigning the cached drive icon
                                                    // throws, both steps are retried on the application
                                                    // dispatcher's thread.
                                                    Application.Current.Dispatcher.Invoke(delegate
                                                    {
                                                        wpfBitmap.Freeze();
                                                        fi.Image = wpfBitmap;
                                                    });
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Path-length rule for older hosts: "C:" (2
                                            // characters) gets the drive icon, while "C:\Data"
                                            // gets the folder icon.
                                            if (fi.Path.ToString().Length < 3)
                                            {
                                                ImageSource _wpfBitmap;
                                                if (!localIconCollection.ContainsKey("Drive"))
                                                {
                                                    _wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                                    localIconCollection.Add("Drive", _wpfBitmap);
                                                }
                                                else
                                                {
                                                    _wpfBitmap = localIconCollection["Drive"];
                                                }
                                                _wpfBitmap.Freeze();
                                                fi.Image = _wpfBitmap;
                                            }
                                            else
                                            {
                                                ImageSource _wpfBitmap;
                                                if (!localIconCollection.ContainsKey("Folder"))
                                                {
                                                    _wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                                    _wpfBitmap.Freeze();
                                                    localIconCollection.Add("Folder", _wpfBitmap);
                                                }
                                                else
                                                {
                                                    _wpfBitmap = localIconCollection["Folder"];
                                                }
                                                _wpfBitmap.Freeze();
                                                fi.Image = _wpfBitmap;

                                            }
                                        }
                                        // In the root listing the names are drive letters, and a
                                        // missing colon is appended, so "C" is shown as "C:".
                                        // Names that already contain ':' stay as they are.
                                        if (filePath == "\\" && !FI.m_name.Contains(':'))
                                        {
                                            FI.m_name = FI.m_name + ":";
                                        }
                                        fi.Folder = FI.m_name.ToString();
                                        fi.ModifiedDate = FI.m_lmd;
                                        // Paths that IsSpecialCharacter flags are measured in
                                        // URL-encoded form, where one character can grow into
                                        // several. Entries whose measured length is 248 or more
                                        // are left out of both lists but are still counted in
                                        // Foldercount.
                                        bool spChar = false;
                                        string urlencodevalue = fi.Path;
                                        if (IsSpecialCharacter(fi.Path,ref spChar))
                                        {
                                            urlencodevalue = HttpUtility.UrlEncode(fi.Path);
                                        }
                                        // Added on the UI thread to both the staging list and the
                                        // bound list, so the grid fills while data is still
                                        // arriving.
                                        Application.Current.Dispatcher.Invoke(delegate
                                        {
                                            if (urlencodevalue.Length < 248)
                                            {
                                                RFoldersList.Add(fi);
                                                RightFolderList.Add(fi);
                                            }
                                        });
                                        Foldercount++;

                                    }
                                }
                                else if (FI.nType == (int)hv_node_type.hv_mac_file)
                                {
                                    // Files go through the same name filter as folders. Rejected
                                    // names are neither shown nor counted.
                                    if (!FI.m_name.ToString().Contains('\u0007') &&
                                       !FI.m_name.ToString().Contains('\u0008') &&
                                       !FI.m_name.ToString().Contains('\u000C') &&
                                       !FI.m_name.ToString().Contains('\n') &&
                                       !FI.m_name.ToString().Contains('\r') &&
                                       !FI.m_name.ToString().Contains('\t') &&
                                       !FI.m_name.ToString().Contains('\u000B') &&
                                       !FI.m_name.ToString().Contains('\0') &&
                                       !FI.m_name.ToString().Contains('\\') &&
                                       !FI.m_name.ToString().Contains('/') &&
                                       !FI.m_name.ToString().Contains('*') &&
                                       !FI.m_name.ToString().Contains('?') &&
                                       !FI.m_name.ToString().Contains('\"') &&
                                       !FI.m_name.ToString().Contains('<') &&
                                       !FI.m_name.ToString().Contains('>') &&
                                       !FI.m_name.ToString().Contains('|'))
                                    {
                                        FolderItem newEntry = new FolderItem();

                                        // getting icons

                                        try
                                        {
                                            // The icon key is everything from the first dot, so
                                            // "notes.tar.gz" gives ".tar.gz" and ".bashrc" gives
                                            // the whole name. A name with no dot makes IndexOf
                                            // return -1 and Substring throw, and the catch falls
                                            // back to the bundled rpcfile.png image.
                                            string format = FI.m_name.Substring((FI.m_name).IndexOf("."));
                                            
                                            ImageSource _wpfBitmap;
                                            if (!localIconCollection.ContainsKey(format))
                                            {
                                                _wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.IconFromExtension(format, Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                                localIconCollection.Add(format, _wpfBitmap);
                                            }
                                            else
                                            {
                                                _wpfBitmap = localIconCollection[format];
                                            }
                                            _wpfBitmap.Freeze();
                                            newEntry.Image = _wpfBitmap;

                                        }
                                        catch (Exception ex)
                                        {
                                            ImageSource wpfBitmap = BitmapFrame.Create(Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
                                            wpfBitmap.Freeze();
                                            newEntry.Image = wpfBitmap;
                                        }
                                      
                                        try
                                        {
                                            // lsize is the size as text. A negative value shows
                                            // "NA" with SizeInBytes 0. A non-numeric value makes
                                            // Convert.ToInt64 throw, which is logged and leaves
                                            // both size fields unset. An empty value is only
                                            // logged.
                                            if (!String.IsNullOrEmpty(FI.lsize))
                                            {
                                                if (Convert.ToInt64(FI.lsize) < 0)
                                                {
                                                    newEntry.Size = "NA";
                                                    newEntry.SizeInBytes = 0;
                                                }
                                                else
                                                {
                                                    newEntry.Size = FI.lsize.ToString();
                                                    try
                                                    {
                                                        newEntry.SizeInBytes = Convert.ToInt64(FI.lsize);
                                                    }
                                                    catch (Exception ex) { }
                                                }
                                            }
                                            else
                                            {
                                                RPCFTLog.WriteLogFile("hv.lsize is null or empty");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            RPCFTLog.WriteLogFile("Unable to get size: " + FI.lsize.ToString() + "Error: " + e.ToString());
                                        }

                                        // The root-listing colon rule and the 248-character gate
                                        // below work as for folders. Files dropped by the gate
                                        // still count toward FileCount.
                                        newEntry.Path = WindowsPath(FI.m_FullPath.ToString());
                                        newEntry.isFolder = false;
                                        if (filePath == "\\" && !FI.m_name.Contains(':'))
                                        {
                                            FI.m_name = FI.m_name + ":";
                                        }
                                        newEntry.Folder = FI.m_name.ToString();
                                        // The modified date is copied as received, with no parsing
                                        // or reformatting.
                                        newEntry.ModifiedDate = FI.m_lmd.ToString();
                                        bool spChar = false;
                                        string urlencodevalue = newEntry.Path;
                                        if (IsSpecialCharacter(newEntry.Path,ref spChar))
                                        {
                                            urlencodevalue = HttpUtility.UrlEncode(newEntry.Path);
                                        }
                                        Application.Current.Dispatcher.Invoke(delegate
                                        {
                                            if (urlencodevalue.Length < 248)
                                            {
                                                RightFolderList.Add(newEntry);
                                                RFilesList.Add(newEntry);
                                            }
                                        });
                                        FileCount++;
                                        
                                    }
                                }
                                else if (FI.nType == (int)hv_node_type.end_of_data)
                                {
                                    // end_of_data stops parsing the rest of this chunk, so any
                                    // bytes after that record are ignored.
                                    break;
                                }
                            } while (incomingOffset < structlength);

                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Exception while receiving: " + ex.ToString());
                        }

                        // Only a chunk whose last parsed record is end_of_data triggers the merge
                        // into the bound list and unlocks the grid.
                        if (FI.nType == (int)hv_node_type.end_of_data)
                        {
                            RefreshRemoteListview(FI.nType);
                            Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                            delegate
                            {
                                if (Mouse.OverrideCursor == Cursors.Wait)
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                RightFolderListing.IsHitTestVisible = true;
                            }));
                        }
                        // The count text is refreshed after every chunk, so it climbs while a long
                        // listing loads. Example: 2 folders and 1 file give "2 " + Text_Folders +
                        // ", 1 " + Text_File. When no entry is accepted, the text is
                        // Text_NoFilesorFolders.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                        delegate
                        {
                            if (Foldercount > 0)
                            {
                                string folderlabelname = Foldercount > 1? global::ObbeZa.Properties.strings.Text_Folders : global::ObbeZa.Properties.strings.Text_Folder;
                                if (FileCount > 0)
                                {
                                    string filelabelname = FileCount > 1 ? global::ObbeZa.Properties.strings.Text_Files : global::ObbeZa.Properties.strings.Text_File;
                                    RemoteItemsCountMsg = Foldercount.ToString() + " " + folderlabelname + ", " + FileCount.ToString() + " " + filelabelname;
                                }
                                else
                                {
                                    RemoteItemsCountMsg = Foldercount.ToString() + " " + folderlabelname;
                                }
                            }
                            else if (FileCount > 0)
                            {
                                string filelabelname = FileCount > 1 ? global::ObbeZa.Properties.strings.Text_Files : global::ObbeZa.Properties.strings.Text_File;
                                RemoteItemsCountMsg = FileCount.ToString() + " " + filelabelname;
                            }
                            else
                            {
                                RemoteItemsCountMsg = global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
                            }
                        }));
                    }
                    while (response != 3);
                    // Reached only after the chunk loop has seen type 3. Both flags end the outer
                    // retry loop with success.
                    exit_status = true;
                    loop_flag = false;
                }
                catch (SocketException sc)
                {
                    // Connection faults call InitiateReconnection and then CheckForReconnection.
                    // loop_flag stays true, so the outer loop repeats the request with new staging
                    // lists.
                    InitiateReconnection("ListFiles SocketException", con, sc.ToString());
                    CheckForReconnection("ListFiles SocketException", con);
                }
                catch (ObjectDisposedException ode)
                {
                    InitiateReconnection("ListFiles ObjectDisposedException", con, ode.ToString());
                    CheckForReconnection("ListFiles ObjectDisposedException", con);
                }
                catch (Exception e)
                {
                    // Any other exception ends the method with false and no retry.
                    loop_flag = false;
                    RPCFTLog.WriteLogFile("Exception in ListFiles.... " + e.ToString());
                    exit_status = false;
                }
            }
            while (loop_flag);

            // The first call only marks the remote side as loaded. Every later call, successful or
            // not, calls SaveDirectory.
            if (!IsRemoteLoadedFirstTime)
            {
                IsRemoteLoadedFirstTime = true;
            }
            else
            {
                SaveDirectory();
            }

            // This final unlock runs after success and failure alike, so the panel never stays
            // disabled once the method returns.
            Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
            delegate
            {
                RightTopPanel.IsEnabled = true;
                RightTopTopbar.IsEnabled = true;
                if (Mouse.OverrideCursor == Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
                RemoteFolderUp.IsHitTestVisible = true;
                RightFolderListing.IsHitTestVisible = true;
            }));
            return exit_status;
        }
        /// <summary>
        /// Reads exactly structlength bytes through consecutive Receive calls of at most 59400
        /// bytes and returns them joined in one array. Example: 130000 bytes are read as 59400,
        /// 59400 and 11200. A length of 0 returns an empty array without reading, and a negative
        /// length throws InvalidDataException before anything is read. withTimeout selects the
        /// Receive overload that takes an extra argument of 0.
        /// </summary>
        private byte[] ReceiveListingData(int structlength, bool withTimeout)
        {
            if (structlength < 0)
            {
                throw new InvalidDataException("Invalid listing length: " + structlength.ToString());
            }
            using (MemoryStream received = new MemoryStream())
            {
                int remaining = structlength;
                while (remaining > 0)
                {
                    int chunkLength = Math.Min(remaining, 59400);
                    byte[] chunk = new byte[chunkLength];
                    if (withTimeout)
                    {
                        SocketCommunication.GetInstance.Receive(ref chunk, chunkLength, 0);
                    }
                    else
                    {
                        SocketCommunication.GetInstance.Receive(ref chunk, chunkLength);
                    }
                    // The full chunkLength is written and subtracted, so Receive is relied on to
                    // fill chunk completely.
                    received.Write(chunk, 0, chunkLength);
                    remaining -= chunkLength;
                }
                return received.ToArray();
            }
        }
        /// <summary>
        /// Runs on the UI thread at DataBind priority and blocks the caller until it finishes. With
        /// type end_of_data it replaces RightFolderList with a new collection of staged folders
        /// followed by staged files, then empties the staging lists. With any other type it only
        /// refreshes the grid. The selection is always cleared, and exceptions are logged instead
        /// of thrown.
        /// </summary>
        void RefreshRemoteListview(int type = 0)
        {
            try
            {
                Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(
                delegate
                {
                    if (type == (int)hv_node_type.end_of_data)
                    {
                        RightFolderList.Clear();
                        // Union keeps folders ahead of files and drops any entry that FolderItem's
                        // equality treats as a duplicate of an earlier one.
                        RightFolderList = new System.Collections.ObjectModel.ObservableCollection<FolderItem>(RFoldersList.Union(RFilesList).ToList<FolderItem>());
                        RFoldersList.Clear();
                        RFilesList.Clear();
                    }
                    RightFolderListing.Items.Refresh();
                    // Clearing the selection keeps a selection from the previous folder from
                    // applying to the new listing.
                    RightFolderListing.SelectedItem = null;
                }));
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ RefreshRemoteListview : " + e.ToString());
            }
            

        }
        /// <summary>
        /// Fills obj from one listing record. The raw bytes are first marshalled into the struct
        /// through unmanaged memory sized by Marshal.SizeOf(HtoVStruct), so buffer must be at least
        /// that long. The three text fields are then re-read from fixed offsets as UTF-8 with NUL
        /// characters trimmed from both ends: the name at byte 4, the size text at byte 260 (right
        /// after a 256-byte name field) and the full path at byte 536. An exception is logged and
        /// can leave obj partly or wholly unchanged.
        /// </summary>
        public static void DeSerialize(byte[] buffer, ref HtoVStruct obj)
        {
            try
            {
                int rawsize = Marshal.SizeOf(typeof(HtoVStruct));
                IntPtr buffera = Marshal.AllocHGlobal(rawsize);
                Marshal.Copy(buffer, 0, buffera, rawsize);
                obj = (HtoVStruct)Marshal.PtrToStructure(buffera, obj.GetType());
                byte[] name = new byte[256];
                byte[] fp = new byte[256];
                byte[] lsize = new byte[256];
                // The number of bytes copied comes from the length of the string the marshaller
                // produced for the field. The rest of the zeroed 256-byte buffer becomes NULs,
                // which Trim removes.
                Buffer.BlockCopy(buffer, 4, name, 0, obj.m_name.Length);
                obj.m_name = Encoding.UTF8.GetString(name).Trim('\0');

                Buffer.BlockCopy(buffer, 536, fp, 0, obj.m_FullPath.Length);
                obj.m_FullPath = Encoding.UTF8.GetString(fp).Trim('\0');

                Buffer.BlockCopy(buffer, 260, lsize, 0, obj.lsize.Length);
                obj.lsize = Encoding.UTF8.GetString(lsize).Trim('\0');

                Marshal.FreeHGlobal(buffera);
            }
            catch (Exception ex)
            {

                RPCFTLog.WriteLogFile("FT-Initiator : exception  " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the remote side to delete the folder at name and blocks for a 4-byte
        /// acknowledgement. A value of 9 returns 1. Any other value is logged, shown to the user
        /// and returns 0. An exception while sending or receiving starts a reconnection, and the
        /// request is sent again, with no limit on the number of attempts.
        /// </summary>
        private int RemoteDeleteFolderAsync(string name)
        {

            bool Loopflag = false;
            int _ack = 0;
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Remote Delete Folder Name Send : " + name);
            }
            do
            {
                // CheckForReconnection runs before every attempt, including the first, so a retry
                // after InitiateReconnection passes through it before resending.
                CheckForReconnection("RemoteDeleteFolderAsync", 0);
                try
                {
                    // Type 5 marks a folder delete. The length prefix is the UTF-8 byte count of
                    // name, not its character count.
                    byte[] type = { 5 };
                    byte[] content = Encoding.UTF8.GetBytes(name);
                    int length = content.Length;
                    SocketCommunication.GetInstance.Send(type, 1);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(length), 4);
                    SocketCommunication.GetInstance.Send(content, length);

                    byte[] ack = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref ack, 4, -1);

                    int _ack2 = BitConverter.ToInt32(ack, 0);
                    if (_ack2 == 9)
                    {
                        _ack = 1;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Folder Deletion failed");
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + _ack2.ToString());
                        Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                                delegate
                                {
                                    // On hosts whose hostOsType is "4", an acknowledgement of -8
                                    // gets a permissions message. Every other failure shows the
                                    // generic failed-to-delete text followed by the name.
                                    if (App.hostOsType == "4")
                                    {
                                        if(_ack2 == -8)
                                        {
                                            CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + name, 1, "");
                                        }
                                        else
                                        {
                                            CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefolder + name, 1, "");
                                        }
                                    }
                                    else
                                    {
                                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefolder + name, 1, "");
                                    }
                                }));
                        _ack = 0;
                    }
                    Loopflag = false;
                }
                catch (Exception e)
                {
                    // Any exception, not only socket faults, keeps the loop running, so the same
                    // request is repeated after reconnection.
                    Loopflag = true;
                    InitiateReconnection("RemoteDeleteFolderAsync", 0, e.ToString());
                }
            }
            while (Loopflag);
            return _ack;
        }
        /// <summary>
        /// Same exchange as RemoteDeleteFolderAsync, with type byte 4 for a file. Acknowledgement 9
        /// returns 1 and anything else returns 0. The failure log line also records the name.
        /// </summary>
        private int RemoteDeleteFileAsync(string name)
        {
            bool Loopflag = false;
            int _ack = 0;
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Remote Delete File Name Send : " + name);
            }
            do
            {
                CheckForReconnection("RemoteDeleteFileAsync", 0);
                try
                {
                    byte[] type = { 4 };
                    byte[] content = Encoding.UTF8.GetBytes(name);
                    int length = content.Length;
                    SocketCommunication.GetInstance.Send(type, 1);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(length), 4);
                    SocketCommunication.GetInstance.Send(content, length);

                    byte[] ack = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref ack, 4, -1);

                    int _ack2 = BitConverter.ToInt32(ack, 0);
                    if (_ack2 == 9)
                    {
                        _ack = 1;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Delete File failed : " + name);
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + _ack2.ToString());
                        Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                                delegate
                                {
                                    if (App.hostOsType == "4")
                                    {
                                        if (_ack2 == -8)
                                        {
                                            // The -8 permission message applies only when
                                            // hostOsType is "4". Other hosts always get the
                                            // generic file message.
                                            CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + name, 1, "");
                                        }
                                        else
                                        {
                                            CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefile + " " + name, 1, "");
                                        }
                                    }
                                    else
                                    {
                                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefile + " " + name, 1, "");
                                    }
                                }));
                        _ack = 0;
                    }
                    Loopflag = false;
                }
                catch (Exception e)
                {
                    // As for folders, every exception leads to a reconnection attempt and a
                    // resend, with no retry limit.
                    Loopflag = true;

                    InitiateReconnection("RemoteDeleteFileAsync", 0, e.ToString());
                }
            }
            while (Loopflag);
            return _ack;
        }

        /// <summary>
        /// Click handler that forwards to RightClickDelete.
        /// </summary>
        private void RightDelete_Click(object sender, RoutedEventArgs e)
        {
            RightClickDelete();
        }
        /// <summary>
        /// Checks connectivity for connType 2 or 4 and the presence of a context item. It then
        /// passes a copy of the current grid selection to DeleteRemoteItems on a new thread and
        /// returns without waiting. Exceptions raised here are logged only.
        /// </summary>
        private void RightClickDelete()
        {
            try
            {
                if (App.connType == 2 || App.connType == 4)
                {
                    // When the first websocket is down or no internet is available, the method
                    // stops before anything is sent. It shows the no-internet banner, adds a
                    // transfer log entry and shows a small message box.
                    bool _websockcheck = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                    if (!_websockcheck || !NetworkMonitor.GetInstance.IsInternetAvailable)
                    {
                        ShowNoInternetGridForDuration();
                        RPCFTLog.WriteLogFile("RightClickDelete Websockcheck : " + _websockcheck.ToString() + " and IsInternet Available: " + NetworkMonitor.GetInstance.IsInternetAvailable.ToString());
                        UpdateMultipleTransferLogsUI("Items could not be deleted from remote computer");
                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Text_Couldnotdeletefoldersfiles, 1, "");
                        return;
                    }
                }

                // RightCurrentContextItem must be set, but the deletion uses the whole selection,
                // not only that item.
                if (RightCurrentContextItem == null)
                {
                    RPCFTLog.WriteLogFile("RightCurrentContextItem is null @ RightClickDelete");
                    return;
                }

                List<FolderItem> SelectedItemForDelete = new List<FolderItem>();
                System.Collections.IList items = RightFolderListing.SelectedItems;
                // ToList copies the selection, so later selection changes do not reach the worker.
                // A selected item that is not a FolderItem makes Cast throw, and the catch logs
                // it.
                SelectedItemForDelete = items.Cast<FolderItem>().ToList();
                if (SelectedItemForDelete != null && SelectedItemForDelete.Count > 0)
                {
                    Thread deleteRemoteItemsThread = new Thread(() => DeleteRemoteItems(SelectedItemForDelete));
                    // The apartment state must be set before Start. The thread is never joined, so
                    // this method returns at once.
                    deleteRemoteItemsThread.SetApartmentState(ApartmentState.STA);
                    deleteRemoteItemsThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightClickDelete : " + ex.ToString());
            }
        }
    }
}
