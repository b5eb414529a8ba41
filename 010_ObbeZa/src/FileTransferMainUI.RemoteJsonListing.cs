#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Threading;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GongSolutions.Wpf.DragDrop;


using ObbeZa.Properties;

using Etier.IconHelper;
using Microsoft.Win32;
using System.Security.Principal;
using System.Windows.Media.Animation;
using System.Windows.Shell;

using System.IO.Compression;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;


#endregion

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {

        public bool ListFilesJson(string filePath, bool bUpdateHeader = true, int con = 0, bool transfer = false , bool bcheckreconnection = false)
        {

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
            {
                if (null != permessionErrorMessageBox)
                {
                    permessionErrorMessageBox.Close();
                    permessionErrorMessageBox = null;
                }
            });

            bool retVal = false;

            int nTotalFileAndFolder = 0, nTotalFolder = 0;
            int nNonHiddenFileAndFolder = 0, nNonHiddenFolder = 0;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait; }));

            RFilesList = new ObservableCollection<FolderItem>();
            RFoldersList = new ObservableCollection<FolderItem>();
            bool bReconnect = false;
            do
            {
                if (bcheckreconnection)
                {
                    CheckForReconnection("ListFilesJson", con);
                }
                bcheckreconnection = true;
                try
                {

                    if (!filePath.EndsWith("\\"))
                    {
                        filePath = filePath + "\\";
                    }
                    RPCFTLog.WriteLogFile(con + " -> filePath : " + filePath);
                    string Linuxfilepath = filePath;
                    if (App.hostOsType == "6" && filePath == "\\")
                    {
                        Linuxfilepath = "//";
                        RPCFTLog.WriteLogFile(con + " -> FilePath for Linux Home Directory : " + Linuxfilepath);
                    }
                    byte[] aCmd = new byte[1];
                    aCmd[0] = (0xee);
                    SocketCommunication.GetInstance.Send(aCmd, 1 , con , transfer);

                    byte[] abytes = Encoding.UTF8.GetBytes(Linuxfilepath);

                    int length = abytes.Length;
                    // Sending data to host helpr app
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(length), 4 , con , transfer);                         

                    SocketCommunication.GetInstance.Send(abytes, length, con, transfer);

                    string JsonArray = String.Empty;
                    RPCFTLog.WriteLogFile(con + " -> Wait for Json Array");

                    bool hostpathpermission = true;

                    bool bIsHostLinux = false;
                    if (App.hostOsType == "6")
                        bIsHostLinux = true;

                    byte[] FileNameBytes = RecieveJsonByteArray ( ref hostpathpermission,con,transfer); 
                    RPCFTLog.WriteLogFile(con + " -> Got Json Array");
                    if (hostpathpermission == true)
                    { 
                    JsonArray = UnZipByteArrayToString(FileNameBytes);
                    RPCFTLog.WriteLogFile(con + " -> Json Array to Json Done");
                    List<HostFileDetails> fileAndFolderDetailsList = new List<HostFileDetails>();
                    try
                    {
                        fileAndFolderDetailsList = JsonConvert.DeserializeObject<List<HostFileDetails>>(JsonArray);
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception when Deserialize json Object " + ex.ToString());
                    }

                    List<FolderItem> RemoteFoldersList = fileAndFolderDetailsList.Where(x => x.isDirectory && string.IsNullOrEmpty(x.driveType)).Select(x =>
                          new FolderItem
                          {
                              FileOrFolderName = GetFolderName(filePath, x.m_name),
                              FileSizeDesc = string.Empty,
                              Path = x.m_FullPath,
                              FileOrFolderImage = GetHostFileImage(filePath + x.m_ShortName, 1),
                              DateTimeDesc = string.Compare("01/01/1601 - 00:00", x.c_time.ToString()) != 0 ? string.Format("{0:dd/MM/yyyy hh:mm:ss tt}", Convert.ToDateTime(x.c_time.ToString())) : string.Empty,

                              isHidden = false,
                              FolderItemType = "Folder",
                              isDirectory = true
                          }).ToList();
                    if (filePath == "\\" && App.hostOsType == "1")
                    {
                        RemoteFoldersList.ForEach(x => x.FileOrFolderName = (GetSpecialFolderNameForPath(x.Path)));
                    }

                    List<FolderItem> RemoteDrivesList = fileAndFolderDetailsList.Where(x => x.isDirectory && !string.IsNullOrEmpty(x.driveType)).Select(x =>
                        new FolderItem
                        {

                            FileOrFolderName = GetFolderName(filePath, x.m_name),
                            FileSizeDesc = string.Empty,
                            Path = x.m_FullPath,
                            FileOrFolderImage = GetHostFileImage(x.m_name, 4, x.imageBytes, x.driveType),
                            DateTimeDesc = string.Empty,
                            isHidden = false,
                            driveType = x.driveType,
                            FolderItemType = "Drive",
                            AvailableFreeSpace = GetAvalibleSpacefromByte(x.availableFreeSpace),
                            TotalSpace = GetAvalibleSpacefromByte(x.totalSize),
                            FileSystem = x.driveFormat,
                            isDirectory = true,
                        }).ToList();

                    List<FolderItem> RemoteFilesList = fileAndFolderDetailsList.Where(x => !x.isDirectory && !x.isHidden).Select(x =>
                        new FolderItem
                        {

                            FileOrFolderName = GetFolderName(filePath, x.m_name),
                            FileSizeDesc =   GetHostFileSize(x.m_size),
                            FileSizeBytes = GetHostFileSizeBytes(x.m_size),
                            Path = x.m_FullPath,
                            FileOrFolderImage = GetHostFileImage(filePath + "\\" + x.m_ShortName, 0, x.imageBytes),
                            DateTimeDesc = string.Compare("01/01/1601 - 00:00", x.c_time.ToString()) != 0 ? string.Format("{0:dd/MM/yyyy hh:mm:ss tt}", Convert.ToDateTime(x.c_time.ToString())) : string.Empty,
                            isHidden = false,
                            FolderItemType = strings.String_Files,
                            isDirectory = false,
                        }).ToList();

                    List<FolderItem> RemoteFilesAndFolderList = new List<FolderItem>();

                    RemoteFilesAndFolderList.AddRange(RemoteFoldersList);
                    RemoteFilesAndFolderList.AddRange(RemoteDrivesList);
                    RemoteFilesAndFolderList.AddRange(RemoteFilesList);

                    RFoldersList = new ObservableCollection<FolderItem>(RemoteFoldersList.Concat(RemoteDrivesList));
                    RFilesList = new ObservableCollection<FolderItem>(RemoteFilesList);
                    RefreshRemoteListview((int)hv_node_type.end_of_data);

                    if (filePath == "\\")
                    {
                        StoreRemoteDriveIcons(fileAndFolderDetailsList);
                    }

                            string mainLinuxDirectory = "Computer";

                    if (bIsHostLinux && filePath == "\\")
                    {
                        try
                        {
                            mainLinuxDirectory = NormalizePath(Path.GetDirectoryName(RemoteFilesAndFolderList[0]?.Path));
                            RPCFTLog.WriteLogFile(con + " -> Root/Home Directory for Linux : " + mainLinuxDirectory);
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile(con + " -> @E Exception : in Root/Home Directory population for Linux [ mainLinuxDirectory : " + mainLinuxDirectory + " ] | Exception : " + e);
                        }
                    }

                    RPCFTLog.WriteLogFile(con + " -> Adding to List Done");

                    nTotalFileAndFolder = RemoteFoldersList.Count + RemoteDrivesList.Count;
                    nTotalFolder = RemoteFilesList.Count;
                    nNonHiddenFileAndFolder = RemoteFoldersList.Count(x => x.isHidden != true) + RemoteDrivesList.Count(x => x.isHidden != true);
                    nNonHiddenFolder = RemoteFilesList.Count(x => x.isHidden != true);
                    JsonArray = string.Empty;

                    Array.Clear(FileNameBytes,0, FileNameBytes.Length);

                    RemoteFilesList.Clear();
                    RemoteFoldersList.Clear();
                    RemoteDrivesList.Clear();
                    fileAndFolderDetailsList.Clear();   

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, (MethodInvoker)delegate ()
                    {
                        if (CB_List.Items.Count > 0)
                        {
                            OnSelectionDone("Get List of Files");
                        }
                    });

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)bUpdateFileFolderCountMessageBlock);

                    _totalRightFileFolderCountMsg = BuildItemsCountMessage(nTotalFileAndFolder, nTotalFolder);
                    _nonHiddenRightFileFolderCountMsg = BuildItemsCountMessage(nNonHiddenFileAndFolder, nNonHiddenFolder);

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)bUpdateFileFolderCountMsg);

                              this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, (MethodInvoker)delegate ()
                              {
                                  // code to restore cursor  
                                  Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                              });

                              retVal = true;
                    }
                    else
                    {
                        if (filePath == "\\")
                        {
                            RPCFTLog.WriteLogFile(con + " -> Root Path don't have Permision So Exit"); 
                            Environment.Exit(0);
                        }
                        
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, (MethodInvoker)SetNoAccessBlock);

                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)bUpdateNoFileFolderCountMsg);
                        retVal = true;
                        return false;

                    }
                bReconnect = false;
                } 
                catch (Exception E)
                {
                    bReconnect = true; 
                    InitiateReconnection("ListFilesJson", con, E.ToString());
                }
                
            }
            while (bReconnect == true);

                IniFileForUnicode ini1 = new IniFileForUnicode("HostDesc.ini");

                if (filePath == "\\")
                   ini1.WriteUnicode("FTRemotePath", "Computer", App.hostMacID);
                else
                    ini1.WriteUnicode("FTRemotePath", filePath, App.hostMacID);

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                {
                    if (bUpdateHeader)
                        RightHeader.Text = filePath;
                });

            return retVal;
        }

        private bool IsExtDoesNotContains(string m_name)
        {
            List<string> extensionFilter = new List<string> { "\a", "\b", "\f", "\n", "\r", "\t", "\v", "\0", "\\", "/", "*", "?", "\"", "<", ">", "|" };

            if (!extensionFilter.Contains(m_name))
            {
                return true;
            }
            return false;
        }
        private string GetFolderName(string filePath,string m_name)
        {
            if (filePath == "\\" && App.hostOsType != "1" && App.hostOsType != "6" && !m_name.Contains(":"))
            {
                m_name = m_name + ":";
            }
            return m_name;

        }
        private string GetHostFileSize(string lsize)
        {
            if (!string.IsNullOrEmpty(lsize) && (Convert.ToInt64(lsize) >= 0))
            {
                return lsize;
            }
            return "NA";
        }
        private long  GetHostFileSizeBytes(string lsize)
        {
            long lsize1 = 0;
            
            if (!string.IsNullOrEmpty(lsize) && !string.IsNullOrEmpty(lsize))
            {
                try
                {
                    lsize1 = Convert.ToInt64(lsize);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                lsize1 = 0;
            }
            return lsize1;
        }

        private string UnZipByteArrayToString(byte[] bytes)
        {
            string result = string.Empty;
            try
            {
                if (bytes != null && bytes.Length != 0)
                {
                    using (var msi = new MemoryStream(bytes))
                    using (var mso = new MemoryStream())
                    {
                        using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                        {
                            CopyTo(gs, mso);
                        }
                        return Encoding.UTF8.GetString(mso.ToArray());
                    }
                }
            }
            catch (Exception E)
            {
                RPCFTLog.WriteLogFile("E @ UnZipByteArrayToString : " + E.ToString()); 
            }
            return result;

        }
        private void CopyTo(Stream src, Stream dest)
        {
            byte[] arr = new byte[51200];
            int num;
            while ((num = src.Read(arr, 0, arr.Length)) != 0)
            {
                dest.Write(arr, 0, num);
            }
        }
        private  byte[] RecieveJsonByteArray1()
        {
            List<byte> FileNameBytes = new List<byte>();
                while (true)
                {
                    byte[] arrReadFileSize = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref arrReadFileSize, 4, 0, 0, false);
                    int nChunckFileSize = BitConverter.ToInt32(arrReadFileSize, 0);

                    if (nChunckFileSize <= 0)
                        {
                            break;
                        }

                        byte[] arrData = new byte[nChunckFileSize];

                            SocketCommunication.GetInstance.Receive(ref arrData, nChunckFileSize, 0, 0, false);

                        FileNameBytes.AddRange(arrData);
                    }

            return FileNameBytes.ToArray();
            }

        #region Other Methods

        /// <summary>
        /// This function recieves the array as zip and sent using recieve chunck mechanizem .
        /// </summary>
        /// <remarks></remarks>
        private byte[] RecieveJsonByteArray(ref bool hostpathpermission , int con = 0 , bool transfer = false)
        {
            List<byte> FileNameBytes = new List<byte>();
            try
            {
                byte[] arrReadFileSize = new byte[4];

                SocketCommunication.GetInstance.Receive(ref arrReadFileSize, 4, -1 , con , transfer);

                int nChunckFileSize = BitConverter.ToInt32(arrReadFileSize, 0);
                if (App.ISHostMAC)
                {
                    RPCFTLog.WriteLogFile("Length RECEIVED: " + nChunckFileSize);
                    if (nChunckFileSize == -7)
                    {
                        hostpathpermission = false;
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            CommonUtilityFunctions.ShowMsgBox(this, strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1, "");
                        });
                        return new byte[1];
                    }
                }
                if (App.hostOsType == "6" && nChunckFileSize == -7)
                {
                    hostpathpermission = false;
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                    {

                        CommonUtilityFunctions.ShowSmallMsgBox(this, "Permission to Access is denied", 1, "");
                    });
                    return new byte[1];
                }
                if (App.hostOsType == "4")
                {
                    RPCFTLog.WriteLogFile("Length RECEIVED: " + nChunckFileSize);
                    if (nChunckFileSize == -4)
                    {
                        ShowPermessionMessageBox(ref nChunckFileSize , con, transfer, this, "Waiting for permissions to read files and folders", 1, "");
                        if (nChunckFileSize == -6)
                        {
                            hostpathpermission = false;

                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {

                                CommonUtilityFunctions.ShowSmallMsgBox(this, "The Access was denied because of specified directory is not public", 1, "");
                            });


                            return new byte[1];
                        }
                        else if (nChunckFileSize == -10)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                try {
                                    CommonUtilityFunctions.ShowMsgBox(this, "Connection time out", 1, string.Format(strings.RemotePCHeader, ProductInfo.Name));
                                }
                                catch(Exception E){
                                   RPCFTLog.WriteLogFile("E @ RecieveJsonByteArray -10 case : " + E.ToString()); 
                                }
                            });
                            SendCloseFTCommandToHost();
                        }
                    }
                }

                RPCFTLog.WriteLogFile(String.Format("Chunck lenght = {0}", nChunckFileSize)); 
                if (nChunckFileSize <0)
                {
                    hostpathpermission = false;

                    if (nChunckFileSize == -6)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, strings.String_AccessDeniedCheckPermission, 1, "");
                        });
                    }
                    else if (nChunckFileSize == -8)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            CommonUtilityFunctions.ShowMsgBox(this, strings.String_PathNotFound, 1, "");
                        });
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(con+ " -> Remote listing failed for : " + nChunckFileSize);
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            CommonUtilityFunctions.ShowMsgBox(this, strings.String_DirectoryUnavailable,1, App.decodedhostdesc);
                        });
                    }
                    return new byte[1];
                }                

                while (nChunckFileSize > 0)
                {  
                    byte[] arrData = new byte[nChunckFileSize];

                    SocketCommunication.GetInstance.Receive(ref arrData, nChunckFileSize, 0, con, transfer);

                    FileNameBytes.AddRange(arrData);
                    byte[] arrReadFileSize1 = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref arrReadFileSize1, 4, 0, con, transfer);

                    nChunckFileSize = BitConverter.ToInt32(arrReadFileSize1, 0);

                }
            }
            catch (Exception E)
            {
                RPCFTLog.WriteLogFile("E @ RecieveJsonByteArray : " + E.ToString());
                throw;
            }
                return FileNameBytes.ToArray();
        }
        public void ShowPermessionMessageBox(ref int chuncklen ,int con, bool transfer, Window parent, string displayString, int displayType = 1, string header = "")
                {
                    try
                    {
                RPCSmallMessageBox msgBox = null;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                {
                    msgBox = new RPCSmallMessageBox(displayString, displayType, header, true);

                    if (parent == null || parent.WindowState == WindowState.Minimized)
                    {
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        msgBox.Owner = parent;
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        parent.Opacity = 0.7;
                    }

                     msgBox.ShowInTaskbar = false;
                      msgBox.Show();
                    if (parent != null)
                    {
                        parent.Opacity = 1;
                    }

                });                        
                byte[] arrReadFileSize = new byte[4];

                SocketCommunication.GetInstance.Receive(ref arrReadFileSize, 4, -1, con, transfer);

                chuncklen = BitConverter.ToInt32(arrReadFileSize, 0);
                RPCFTLog.WriteLogFile("Length RECEIVED: " + chuncklen);
                int loopcount = 0;
                while (msgBox == null)
                {
                    loopcount++;
                    System.Threading.Thread.Sleep(100);
                    if (loopcount > 10)//waiting 1000 msec for message box to inticiate
                        break;
                }

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                {
                    msgBox.Close();
                });
            }
            catch( Exception  E)
            {
                RPCFTLog.WriteLogFile("E @ ShowPermessionMessageBox : " + E.ToString());

            }

        }

        private void SendCloseFTCommandToHost()
        {
            RPCFTLog.WriteLogFile("Send Close FT Command To Host Start");
            try { 
                        App.IsFTUIOpen = false;
                        if (VersionCheckForSessionId() >= 0)
                        {
                            if (App.suiteLaunch)
                                UpdateSessionEndTime(false);
                        }

                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        });
                        UserClose(true);
                        }
                        catch(Exception E)
                        { 
                RPCFTLog.WriteLogFile("E @ SendCloseFTCommandToHost : " + E.ToString());
                        }
                        RPCFTLog.WriteLogFile("Send Close FT Command To Host End");
        }

        private System.Windows.Media.ImageSource GetHostFileImage(String m_name, int nType, byte[] imageBytes = null, string driveType = "")
        {
            System.Windows.Media.ImageSource imgrtn;

            try
            {
                if (nType == 1)
                {
                    if (RemoteIconCollection.ContainsKey("Folder"))
                    {
                        imgrtn = RemoteIconCollection["Folder"];
                    }
                    else
                    {
                        imgrtn = Imaging.CreateBitmapSourceFromHBitmap(IconReader.GetDefaultFolderIcon(IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        RemoteIconCollection.Add("Folder", imgrtn);
                    }

                    imgrtn.Freeze();
                    return imgrtn;

                }
                else if (nType == 4)
                {
                    imgrtn = GetRemoteDriveIcons(imageBytes);
                    imgrtn.Freeze();
                    return imgrtn;
                }
                else if (nType == 0)
                {
                    string ext = m_name.Substring(m_name.IndexOf("."));

                    if (RemoteIconCollection.ContainsKey(ext))
                    {
                        imgrtn = RemoteIconCollection[ext];
                    }
                    else
                    {
                        imgrtn = Imaging.CreateBitmapSourceFromHBitmap(IconReader.IconFromExtension(ext, IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        RemoteIconCollection.Add(ext,imgrtn);
                    }
                    imgrtn.Freeze();
                    return imgrtn;
                }
            }
            catch (Exception)
            {
            }
            imgrtn = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
            imgrtn.Freeze();
            return imgrtn;

        }

        private System.Windows.Media.ImageSource GetRemoteDriveIcons(byte[] ImageBytes)
        {
            System.Windows.Media.ImageSource imgrtn;
            if (ImageBytes == null)
            {
                imgrtn = Imaging.CreateBitmapSourceFromHBitmap(IconReader.GetDefaultDriveIcon(IconReader.IconSize.Small, "", "").ToBitmap().GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                return imgrtn;
            }

            using (var imageStream = new MemoryStream(ImageBytes))
            {
                using (var futureIconBitmap = new Bitmap(imageStream))
                {
                    IntPtr imagePointer = futureIconBitmap.GetHbitmap();

                    try
                    {
                        //Convert bitmap source to the required format
                        imgrtn = Imaging.CreateBitmapSourceFromHBitmap(imagePointer, IntPtr.Zero,
                            Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        futureIconBitmap.Dispose();
                    }
                }
            }
            imgrtn.Freeze();
            return imgrtn;
        }

        private void SaveDirectory()
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string hostconfigfilevalue = ini.Read("IsHostServerMachine", App.hostMacID);
                var ini1 = new IniFileForUnicode("HostDesc.ini");
                if (hostconfigfilevalue == "1")
                {
                    ini1.WriteUnicode("FTRemotePath", "", App.hostMacID);
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ini1.WriteUnicode("FTRemotePath", RightHeader.Text, App.hostMacID);
                     }));
                }
                
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception : SaveDirectory : " + e);
            }

        }

        public ImageSource GetRemoteSpecialFolderIcon(string foldername)
        {
            try
            {
                if (RemoteSpecialIconCollection.ContainsKey(foldername))
                    return RemoteSpecialIconCollection[foldername];
                if (LocaltoRemoteSpecialIconPathsMapping.ContainsKey(foldername))
                {
                    string sIconPath = LocaltoRemoteSpecialIconPathsMapping[foldername];
                    System.Drawing.Icon icon1 = ExtractIconsFromPath(sIconPath);
                    System.Windows.Media.ImageSource icon = Imaging.CreateBitmapSourceFromHBitmap(icon1.ToBitmap().GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                    RemoteSpecialIconCollection.Add(foldername, icon);
                    icon.Freeze();
                    return icon;
                }
                else
                    return GetDefaulrFolderImageSourceIcon();

            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ GetRemoteSpecialFolderIcon : " + e.ToString()); 
                    return GetDefaulrFolderImageSourceIcon();
                }
            }

        private void UpdateRightComboboxIcon(string sFolderPath )
        {
            try
            {
                System.Windows.Media.ImageSource ImgForComboBox = null;
                if ((sFolderPath == "Computer" || sFolderPath == strings.Header_Computer || sFolderPath == "\\"))
                {
                    ImgForComboBox = this.LocalRemotePCImage;
                }
                else if (RemoteDropDownDrivesDict.ContainsKey(sFolderPath) || RemoteDropDownDrivesDict.ContainsKey(sFolderPath + "\\") || (!String.IsNullOrEmpty(sFolderPath) && RemoteDropDownDrivesDict.ContainsKey(sFolderPath.TrimEnd('\\'))))
                {
                    string SFolderRName = "";
                    byte[] imageBytes = null;
                    foreach (KeyValuePair<string, RemoteDriveInfo> entry in RemoteComboBoxIconCollection)
                    {
                        if (entry.Value.FullPath == sFolderPath)
                        {
                            SFolderRName = entry.Key;
                            imageBytes = entry.Value.IconBytes;
                            break;
                        }
                    }
                    ImgForComboBox = GetHostFileImage(sFolderPath, 4, imageBytes, SFolderRName);

                }
                else
                {
                    var specialFolerName = RemoteDropDownDict.FirstOrDefault(x => x.Value == sFolderPath || x.Value == sFolderPath + "\\" || (!String.IsNullOrEmpty(sFolderPath) && x.Value == sFolderPath.TrimEnd('\\'))).Key;
                    if (String.IsNullOrEmpty(specialFolerName))
                        ImgForComboBox = GetDefaulrFolderImageSourceIcon();
                    else
                        ImgForComboBox = GetRemoteSpecialFolderIcon(specialFolerName);
                }
                if (ImgForComboBox != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                       RightComboBoxImage = ImgForComboBox;
                    }));
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UpdateRightComboboxIcon : " + e.ToString()); 
            }
        }
        /// <summary>
        /// Collects Remote Drive Info into Collection
        /// </summary>
        /// <param name="HostDetailsList"></param>
        public void StoreRemoteDriveIcons(List<HostFileDetails> HostDetailsList)
        {
            try
            {
                RemoteComboBoxIconCollection.Clear();
                foreach (HostFileDetails item in HostDetailsList)
                {
                    if (String.IsNullOrEmpty(item.driveType))
                        break;
                    if (!RemoteComboBoxIconCollection.ContainsKey( item.m_FullPath))
                    {
                        RemoteComboBoxIconCollection.Add(item.m_FullPath, new RemoteDriveInfo() { IconBytes = item.imageBytes, FullPath = item.m_FullPath });
                    }

                }
            }
            catch (Exception e)
                {
                RPCFTLog.WriteLogFile("E @ StoreRemoteDriveIcons : " + e.ToString());
            }
        }
        public ObservableCollection<FolderItem> RemoteDropDownList
        {
            get
            {
                return remoteDropDownList;
            }
            set
            {
                remoteDropDownList = value;
                NotifyPropertyChanged("remoteDropDownList");
            }
        }
        #endregion
    }

}
