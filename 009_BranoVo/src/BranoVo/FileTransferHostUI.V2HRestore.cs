/*
 * Runs the host side of a viewer-to-host file transfer over the SocketCommunication singleton,
 * where ints and longs travel as raw BitConverter bytes and strings as an int byte count followed
 * by UTF-8 bytes. ReceiveFilePathFromViewer runs first: it reads the source and destination paths,
 * checks that the destination is writable and takes in the viewer's item list, either through
 * V2HEnum or through a length-prefixed loop. It then reports which items already exist and whether
 * there is enough free space. RestoreItem then receives one file per call into a per-connection
 * temp file, acknowledges chunks, decodes them, and moves the result into place with its
 * last-modified time. The calls share state: HostDestinationDic for each connection, resume keys
 * in the Unicode config store, and LastTempFilePathDic.
 */
using FileBrowser.cs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO.Compression;
using System.Security.Principal;

namespace BranoVo
{
    public partial class FileTransferHostUI : System.Windows.Window
    {
        /// <summary>
        /// Starts a transfer for connection con. Reads the viewer source path and the host
        /// destination, and replies with 0 or -1 for writability. Then enumerates the incoming
        /// items and answers with existing-item details and a free-space byte. Any exception is
        /// logged and swallowed, so the viewer gets no further reply.
        /// </summary>
        public void ReceiveFilePathFromViewer(int con = 0, bool transfer = false)
        {
            try
            {
                long lvReceiveTotalFileSize = 0;
                List<string> lvReceivedItemList = new List<string>();
                List<string> lvExistingItemList = new List<string>();

                string viewerSource = string.Empty;
                string hostDestination = string.Empty;

                #region receive viewerSource path

                // The viewer source arrives as a 4-byte length followed by that many UTF-8 bytes.
                // The third Receive argument is the same slot that ReadDataAsInt fills with its
                // timeout.
                byte[] dataBuffer = new byte[4];
                SocketCommunication.GetInstance.Receive(ref dataBuffer, 4, 0, con, transfer);
                int fileNameLength = BitConverter.ToInt32(dataBuffer, 0);
                byte[] fileNameBuffer = new byte[fileNameLength];
                SocketCommunication.GetInstance.Receive(ref fileNameBuffer, fileNameLength, 0, con, transfer);
                viewerSource = Encoding.UTF8.GetString(fileNameBuffer, 0, fileNameLength);
                // The source uses the override conversion, which inserts a drive colon. The
                // destination below uses WindowsPath instead.
                viewerSource = WindowsPathforoverride(viewerSource);
                RPCFTLog.WriteLogFile(con.ToString() + " -> Viewer Source path: " + viewerSource);

                #endregion

                #region receive hostDestination path

                // A destination length of zero or less means the viewer named no folder. The host
                // then falls back to the current user's Desktop.
                byte[] byDataBuffer = new byte[4];
                SocketCommunication.GetInstance.Receive(ref byDataBuffer, 4, 0, con, transfer);
                int len = BitConverter.ToInt32(byDataBuffer, 0);
                // len is kept for later: the enumeration loop checks it again to decide whether
                // incoming item paths are relative to hostDestination.
                if (len > 0)
                {
                    byte[] bufferData = new byte[len];
                    SocketCommunication.GetInstance.Receive(ref bufferData, len, 0, con, transfer);
                    hostDestination = Encoding.UTF8.GetString(bufferData, 0, len);
                    hostDestination = WindowsPath(hostDestination);
                }

                else
                {
                    // If no Desktop folder path is returned, the path is rebuilt from the
                    // ProfileName setting in RPCSettings.ini.
                    hostDestination = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    if (string.IsNullOrEmpty(hostDestination))
                    {
                        IniFile RPCSettingsFile = new IniFile("RPCSettings.ini");
                        string ProfileName = RPCSettingsFile.Read("ProfileName", "General Settings");
                        // Takes the drive of the Windows folder (for example "C:" from
                        // "C:\Windows") and appends "\Users\<ProfileName>\Desktop".
                        hostDestination = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows).Substring(0, 2) + "\\Users\\" + ProfileName + "\\" + "Desktop";
                    }

                }
                RPCFTLog.WriteLogFile(con.ToString() + " -> Host Destination path : " + hostDestination);

                #endregion


                int iRes = 0;
                // Gives the writability probe a trailing backslash. hostDestination itself stays
                // unchanged for logging, path joins and the dictionary.
                string sHostDestination = hostDestination;
                if (!sHostDestination.EndsWith("\\"))
                {
                    sHostDestination = sHostDestination + "\\";
                }

                // Creates and deletes a throwaway file. Any failure, including a missing folder,
                // counts as not writable.
                bool bWritable = IsDirectoryWritable(sHostDestination);
                if (!bWritable)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> HostDestination Doesn't have Write Permission : " + sHostDestination);
                    iRes = -1;
                    // Sends -1 so the viewer can abort, then stops. No item list is read in that
                    // case.
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(iRes), 4, con, transfer);
                    UpdateUI("Transferred aborted as " + hostDestination + " doesn't have write permission");
                    return;
                }
                else
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Host Destination have Write Permission : " + sHostDestination);
                    // Records the destination for this connection. GetFilePathFromViewer later
                    // reads it to prefix bare file names, so this must happen before RestoreItem
                    // runs on the same con.
                    UpdateHostDestinationDic(con, hostDestination);
                }


                // Sends 0 to report that the destination is writable. The viewer then starts
                // sending its item list.
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(iRes), 4, con, transfer);

                #region New Json V2H Enumeration Flow for All Versions

                // When the JSON enumeration is supported, V2HEnum reads the whole item list and
                // this method returns without running the length-prefixed loop.
                if (VersionCheckForSupportJsonEnum())
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> ###### New V2H Enumeration Starts ######");

                    V2HEnum objV2HEnum = new V2HEnum(con, transfer, this);

                    bool bResult = objV2HEnum.ReceiveEnumeratedItemJsonListFromViewer();
                    if (bResult)
                    {
                        // The free-space byte is sent only if the JSON list was received. The
                        // total comes from the size V2HEnum summed.
                        SendSpaceDetail(hostDestination, objV2HEnum.TotalV2HFileSize, con, transfer, true);
                    }

                    RPCFTLog.WriteLogFile(con.ToString() + " -> ###### Enumeration Completed - Ready To Receive Data ######");
                    return;
                }

                #endregion

                #region Viewer Destination (Host source path) enumeration inputs from Viewer
                // Existing Behavior - win to win 2.21.8 (old) or mac to win 2.21.6 (old-Wrong files transferred) or Any other old headertype
                while (true)
                {
                    // Each item starts with a 4-byte length. Two values are reserved: 0 ends the
                    // list, and -5 is the viewer's stop request.
                    dataBuffer = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref dataBuffer, 4, 0, con, transfer);
                    int filePathLength = BitConverter.ToInt32(dataBuffer, 0);

                    if (filePathLength == 0)
                        break;

                    if (filePathLength == -5)
                    {
                        // Marks this connection as stopped. The check after the loop then skips
                        // the existence report and the space check.
                        App.V2HStopFTDic[con] = true;
                        break;
                    }

                    byte[] filePathBuffer = new byte[filePathLength];
                    SocketCommunication.GetInstance.Receive(ref filePathBuffer, filePathLength, 0, con, transfer);
                    string filePath = Encoding.UTF8.GetString(filePathBuffer, 0, filePathLength);
                    // An item path ending in a backslash is a folder entry. It is recorded but
                    // never checked for existence.
                    filePath = WindowsPath(filePath);

                    // Enumerate incoming file with received path
                    if (len <= 0)
                    {
                        // Applies only when the viewer sent no destination. The item path is then
                        // relative, so it is joined under the Desktop fallback.
                        if (hostDestination.EndsWith("\\"))
                        {
                            filePath = hostDestination + filePath;
                        }
                        else
                        {
                            filePath = hostDestination + "\\" + filePath;
                        }
                    }

                    string sFilePath = string.Empty;
                    if (!filePath.EndsWith("\\"))
                    {
                        sFilePath = filePath;
                        // A copy with control and wildcard characters stripped is used for the
                        // existence test. The list keeps the unmodified path, which
                        // ItemExistsValidation cleans again later.
                        if (sFilePath.Contains("\a") ||
                            sFilePath.Contains("\b") ||
	                        sFilePath.Contains("\f") ||
	                        sFilePath.Contains("\n") ||
	                        sFilePath.Contains("\r") ||
	                        sFilePath.Contains("\t") ||
	                        sFilePath.Contains("\v") ||
                            sFilePath.Contains("\0") ||
                            sFilePath.Contains("/") ||
                            sFilePath.Contains("*") ||
                            sFilePath.Contains("?") ||
                            sFilePath.Contains("\"") ||
                            sFilePath.Contains("<") ||
                            sFilePath.Contains(">") ||
                            sFilePath.Contains("|"))
                        {
                            sFilePath = sFilePath.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
                        }

                        // A cleaned path of 248 characters or more is treated as existing without
                        // a File.Exists call. ItemExistsValidation later reports such paths with
                        // size -1.
                        if(sFilePath.Length >= 248)
                        {
                            lvExistingItemList.Add(filePath);
                        }
                        else if (System.IO.File.Exists(sFilePath))
                        {
                            lvExistingItemList.Add(filePath);
                        }
                    }

                    // Every entry, folders included, goes into the received list in arrival order.
                    lvReceivedItemList.Add(filePath);

                    //size counting for insufficient space checking
                    if (App.CheckForInsufficientSpace)
                    {
                        // With the space check on, each item is followed by an 8-byte size, which
                        // is added to the total. Then comes a length-prefixed UTF-8 last-modified
                        // string, which must be read off the stream before the next item.
                        dataBuffer = new byte[sizeof(long)];
                        SocketCommunication.GetInstance.Receive(ref dataBuffer, sizeof(long), 0, con, transfer);
                        long filelength = BitConverter.ToInt64(dataBuffer, 0);
                        lvReceiveTotalFileSize += filelength;
                        dataBuffer = new byte[sizeof(int)];
                        SocketCommunication.GetInstance.Receive(ref dataBuffer, sizeof(int), 0, con, transfer);
                        var LMDlen = BitConverter.ToInt32(dataBuffer, 0);
                        var b = new byte[LMDlen];
                        SocketCommunication.GetInstance.Receive(ref b, LMDlen, 0, con, transfer);
                        var lmd = Encoding.UTF8.GetString(b, 0, LMDlen);
                    }

                    // Under this OS type and version condition, an extra 8-byte size follows each
                    // item and is also added to the total.
                    if (RPC_FT_V_OSTYPE == 3 && App.m_iFTViewerVersion >= 7)
                    {
                        dataBuffer = new byte[sizeof(long)];
                        SocketCommunication.GetInstance.Receive(ref dataBuffer, sizeof(long), 0, con, transfer);
                        long filelength = BitConverter.ToInt64(dataBuffer, 0);
                        lvReceiveTotalFileSize += filelength;
                    }
                }
                #endregion

                //Enumeration or Receiving of incoming files from viewer
                bool bStopFT = false;
                // A connection with no entry in V2HStopFTDic counts as not stopped.
                if (App.V2HStopFTDic.ContainsKey(con))
                    bStopFT = App.V2HStopFTDic[con];

                // ItemExistsValidation writes 18, the existing-item records and a terminator. Code
                // 19 and the space byte follow only if it returns true, which means no stop was
                // flagged during validation.
                if (!bStopFT && ItemExistsValidation(lvReceivedItemList, lvExistingItemList, viewerSource, hostDestination, con, transfer))
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(19), 4, con, transfer);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Send 19");

                    // Passing false means the space check runs only under the flag and OS/version
                    // conditions inside SendSpaceDetail.
                    SendSpaceDetail(hostDestination, lvReceiveTotalFileSize, con, transfer, false);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ ReceiveFilePathFromViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Stores the destination for con under _lockHostDestUpdate. Two connections updating the
        /// shared dictionary at once are serialized, and a later call replaces the earlier value
        /// for the same con.
        /// </summary>
        private void UpdateHostDestinationDic(int con, string path)
        {
            try
            {
                lock(_lockHostDestUpdate)
                    HostDestinationDic[con] = path;
            }
            catch(Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UpdateHostDestinationDic : " + e.ToString());
            }
        }
        /// <summary>
        /// Turns a viewer path into a Windows-style path, except for OS type 1, which is returned
        /// as-is. Example: "/C/Users/x" has its '\' and ':' removed, its slashes turned into
        /// "\C\Users\x", and its leading '\' trimmed to "C\Users\x". A colon is then inserted
        /// before the first '\', giving "C:\Users\x". A lone "C" becomes "C:".
        /// </summary>
        public string WindowsPathforoverride(string filepath)
        {
            if (RPC_FT_V_OSTYPE == 1)
            {
                return filepath;
            }

            // Backslashes and colons are removed only when the path contains forward slashes. A
            // path already in Windows form keeps its drive colon.
            if (filepath.Contains('/'))
            {
                filepath = filepath.Replace("\\", "").Replace(":", "");
            }

            filepath = filepath.Replace('/', '\\');

            // A path that is just "\" is returned unchanged. Trimming it would leave an empty
            // string.
            if (filepath != "\\")
            {
                filepath = filepath.TrimStart('\\');
                //No need to inset ':' in the below platforms
                if (RPC_FT_V_OSTYPE == 7)
                {
                    return filepath;
                }

                // A colon is added only when none is present. A path with no separator and more
                // than one character, such as "Docs", is left as it is.
                if (!filepath.Contains(':'))
                {
                    int colon = filepath.IndexOf('\\');
                    if (colon != -1)
                    {
                        filepath = filepath.Insert(colon, ":");
                    }
                    else if (filepath.Length == 1)
                    {
                        filepath = filepath.Insert(1, ":");
                    }
                }
            }

            return filepath;
        }
        /// <summary>
        /// Creates a randomly named file with a 1-byte buffer and DeleteOnClose, so leaving the
        /// using block removes it. Any exception, for example access denied or a missing folder, is
        /// logged and yields false.
        /// </summary>
        public bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                using (FileStream fs = System.IO.File.Create(
                    Path.Combine(dirPath,
                    Path.GetRandomFileName()),
                    1,
                    FileOptions.DeleteOnClose))
                {
                    RPCFTLog.WriteLogFile("Dir: " + dirPath + " is writable");
                }
                return true;
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ IsDirectoryWritable : " + e.ToString());
            }

            return false;
        }
        /// <summary>
        /// Sends 18, then sends each existing item as its viewer-side path followed by a size and a
        /// last-modified record. Ends with a 4-byte terminator: 0 normally, or -5 when a stop was
        /// flagged. Returns false only in the -5 case.
        /// </summary>
        private bool ItemExistsValidation(List<string> ReceivedItemList, List<string> ExistingItemList, string ViewerSource, string HostDestination, int con, bool transfer)
        {
            bool bStopFT = true;
            int DebugLogCounter = 0;
            //Enumaration
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(18), 4, con, transfer);
            RPCFTLog.WriteLogFile(con.ToString() + " -> Send 18");

            // Items go out in the order they were found. A stop request checked at the top of each
            // pass ends the loop early.
            foreach (string existItem in ExistingItemList)
            {
                string existItemPath = HostDestination + "\\" + existItem;
                if (App.GetstopFT(con))
                {
                    break;
                }

                // Turns a host path back into a viewer path by removing the destination prefix.
                // Example: "D:\Dest\sub\f.txt" with HostDestination "D:\Dest" gives "sub\f.txt",
                // and with ViewerSource "C:\Src" this becomes "C:\Src\sub\f.txt".
                string subHostDestcnPath = existItem.Substring(HostDestination.Length);
                string viewerItemPath = string.Empty;
                if (subHostDestcnPath.StartsWith("\\"))
                {
                    subHostDestcnPath = subHostDestcnPath.TrimStart('\\');
                }
                if (ViewerSource.EndsWith("\\"))
                {
                    viewerItemPath = ViewerSource + subHostDestcnPath;

                }
                else
                {
                    viewerItemPath = ViewerSource + "\\" + subHostDestcnPath;
                }

                // The length prefix counts UTF-8 bytes, not characters. A path with a non-ASCII
                // letter sends more bytes than it has characters.
                byte[] sendDataBuffer = Encoding.UTF8.GetBytes(viewerItemPath);
                int itemNameLength = sendDataBuffer.Length;
                byte[] dataBuffer = BitConverter.GetBytes(itemNameLength);
                SocketCommunication.GetInstance.Send(dataBuffer, 4, con, transfer);
                SocketCommunication.GetInstance.Send(sendDataBuffer, itemNameLength, con, transfer);

                string sExistItem = existItem;
                // Uses the same character set ReceiveFilePathFromViewer removed, so the
                // Directory.Exists and File.Exists checks below see the same path that was tested
                // there.
                if (sExistItem.Contains("\a") ||
                    sExistItem.Contains("\b") ||
                    sExistItem.Contains("\f") ||
                    sExistItem.Contains("\n") ||
                    sExistItem.Contains("\r") ||
                    sExistItem.Contains("\t") ||
                    sExistItem.Contains("\v") ||
                    sExistItem.Contains("\0") ||
                    sExistItem.Contains("/") ||
                    sExistItem.Contains("*") ||
                    sExistItem.Contains("?") ||
                    sExistItem.Contains("\"") ||
                    sExistItem.Contains("<") ||
                    sExistItem.Contains(">") ||
                    sExistItem.Contains("|"))
                {
                    sExistItem = sExistItem.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
                }

                // A long path gets the placeholder record: size -1 and last-modified "0", each
                // string with its 4-byte length.
                if(existItemPath.Length >= 248)
                {
                    //Exception path too long to calc hash
                    long lvFileSize = -1;
                    string lvLMD = "0";
                    byte[] sendFileSizeBuff = BitConverter.GetBytes(lvFileSize);
                    //FileTime
                    byte[] sendDataBuff = Encoding.UTF8.GetBytes(lvLMD);
                    int LMD_Length = sendDataBuff.Length;
                    byte[] LMD_LenData = BitConverter.GetBytes(LMD_Length);

                    SocketCommunication.GetInstance.Send(sendFileSizeBuff, sizeof(long), con, transfer);
                    SocketCommunication.GetInstance.Send(LMD_LenData, sizeof(int), con, transfer);
                    SocketCommunication.GetInstance.Send(sendDataBuff, LMD_Length, con, transfer);
                }
                else if (!Directory.Exists(sExistItem))
                {
                    if (System.IO.File.Exists(sExistItem))
                    {
                        // The last-modified time is formatted with InvariantCulture as "MM/dd/yyyy
                        // HH:mm:ss". This is the layout MoveTempFileToOrginal parses first, so
                        // host settings do not change the wire text.
                        FileInfo fileInfo = new FileInfo(sExistItem);
                        long length = fileInfo.Length;

                        //File Date Time
                        string lvLMD = fileInfo.LastWriteTime.ToString(
                            "MM/dd/yyyy HH:mm:ss",
                            System.Globalization.CultureInfo.InvariantCulture);
                        byte[] sendFileSizeBuff = BitConverter.GetBytes(length);
                        byte[] sendDataBuff = Encoding.UTF8.GetBytes(lvLMD);
                        int LMD_Length = sendDataBuff.Length;
                        byte[] LMD_LenData = BitConverter.GetBytes(LMD_Length);
                        SocketCommunication.GetInstance.Send(sendFileSizeBuff, sizeof(long), con, transfer);
                        SocketCommunication.GetInstance.Send(LMD_LenData, sizeof(int), con, transfer);
                        SocketCommunication.GetInstance.Send(sendDataBuff, LMD_Length, con, transfer);
                    }
                }
                else
                {
                    // Folders are reported with size 0 and last-modified "0".
                    long length = 0;
                    string lvLMD = "0";
                    byte[] sendFileSizeBuff = BitConverter.GetBytes(length);
                    byte[] sendDataBuff = Encoding.UTF8.GetBytes(lvLMD);
                    int LMD_Length = sendDataBuff.Length;
                    byte[] LMD_LenData = BitConverter.GetBytes(LMD_Length);

                    SocketCommunication.GetInstance.Send(sendFileSizeBuff, sizeof(long), con, transfer);
                    SocketCommunication.GetInstance.Send(LMD_LenData, sizeof(int), con, transfer);
                    SocketCommunication.GetInstance.Send(sendDataBuff, LMD_Length, con, transfer);
                }
                RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Enumeration Sent FilePath : " + existItem);
                DebugLogCounter++;
            }//foreach

            //Same behavior as received
            int filePathLength2 = 0;
            // -5 tells the viewer the host stopped mid-list. Returning false then stops the caller
            // from sending 19 and the space byte.
            if (App.GetstopFT(con))
            {
                filePathLength2 = -5;
                bStopFT = false;
            }

            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(filePathLength2), 4, con, transfer);

            RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Enumeration Send FilePath End");

            return bStopFT;
        }

        /// <summary>
        /// Returns free bytes for a destination, or 0 if the lookup throws. Drives listed in
        /// SystemDrivers use DriveInfo.AvailableFreeSpace. Any other path, such as a network share,
        /// goes to GetDiskFreeSpaceEx with the full path, and its total-free-bytes output is used.
        /// </summary>
        private long GetDriveFreeSpace(string sdrive, string pathForDrive)
        {
            long lvFreeSpace = 0;
            try
            {
                if (SystemDrivers.Contains(sdrive))
                {
                    DriveInfo driveInfo = new DriveInfo(sdrive);
                    lvFreeSpace = driveInfo.AvailableFreeSpace;
                }
                else
                {
                    string drive = pathForDrive;
                    long freeBytesAvailable = 0;
                    long totalNumberOfBytes = 0;
                    long totalNumberOfFreeBytes = 0;
                    // The three outputs start at 0. If the call fails without throwing, the result
                    // stays 0, which the caller reads as not enough space.
                    GetDiskFreeSpaceEx(drive, ref freeBytesAvailable, ref totalNumberOfBytes, ref totalNumberOfFreeBytes);
                    lvFreeSpace = totalNumberOfFreeBytes;
                }
            }
            catch(Exception e)
            {
                RPCFTLog.WriteLogFile("E @ GetDriveFreeSpace : " + e.ToString());
            }
            return lvFreeSpace;
        }
        /// <summary>
        /// Sends one byte: 1 if free space exceeds the viewer's total, otherwise 0. The byte is
        /// sent only for the JSON flow, when the space check is enabled, or under the listed
        /// OS/version conditions; in any other case nothing is written.
        /// </summary>
        private void SendSpaceDetail(string HostDestination, long TotalViewerFileSize, int con, bool transfer, bool bNewJsonFlow)
        {

            if (bNewJsonFlow || App.CheckForInsufficientSpace ||
               (RPC_FT_V_OSTYPE == 7) || //netscalarlinux
               (RPC_FT_V_OSTYPE == 3 && App.m_iFTViewerVersion >= 7))
            {

                string sdrive = string.Empty;

                try
                {
                    string pathForGettingDrive = HostDestination;
                    // The first path segment after leading backslashes becomes the drive key.
                    // "C:\Users\me\Desktop" gives "C:", and "\\server\share\x" gives "server".
                    sdrive = pathForGettingDrive.TrimStart('\\').Split('\\')[0];
                    long lvFreeSpace = GetDriveFreeSpace(sdrive, pathForGettingDrive);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> FreeSpace : " + lvFreeSpace.ToString() + ", TotalViewerFileSize : " + TotalViewerFileSize);
                    // The comparison is strict. With 1000 bytes free and 1000 bytes to receive, 0
                    // is sent.
                    if (lvFreeSpace > TotalViewerFileSize)
                    {
                        byte[] bHasFreeSpace = new byte[1];
                        bHasFreeSpace[0] = 1;
                        SocketCommunication.GetInstance.Send(bHasFreeSpace, 1, con, transfer);
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Free Space True");
                    }
                    else
                    {
                        byte[] bHasFreeSpace = new byte[1];
                        bHasFreeSpace[0] = 0;
                        SocketCommunication.GetInstance.Send(bHasFreeSpace, 1, con, transfer);
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Free Space False 1");
                    }
                }
                catch (Exception e)
                {
                    // Any failure still sends a 0 byte, so the viewer always gets the reply it
                    // waits for once this branch is entered.
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Exception getting Initial drive data " + e.Message);
                    byte[] bHasFreeSpace = new byte[1];
                    bHasFreeSpace[0] = 0;
                    SocketCommunication.GetInstance.Send(bHasFreeSpace, 1, con, transfer);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Free Space False 2");
                }
            }
        }

        /// <summary>
        /// Receives one file for connection con. Resuming continues the temp file named from the
        /// stored ResumePath; otherwise the path and file details are read from the viewer. Chunks
        /// are appended to the temp file, which is moved into place on success and deleted on a -5
        /// stop. Exceptions are logged and swallowed.
        /// </summary>
        public void RestoreItem(bool bResume, int con, bool transfer = false)
        {
            bool istransfersuccess = true;
            try
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("Restore Operation begins with con : " + con + ", transfer : " + transfer);
                }

                string fileName = string.Empty;
                string filePath = string.Empty;
                if (bResume)
                {
                    // Clears the partial-failure flag that ReadDataAndWriteInFile sets when a
                    // write fails.
                    App.V2HPartialTransferFailureDic[con] = false;

                    filePath = GetUnicodeConfig(con, "ResumePath");
                    if (string.IsNullOrEmpty(filePath))
                    {
                        // Sends 0 as the path length so the viewer learns that nothing can be
                        // resumed.
                        SendDataAsInt(0, con, transfer);
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Resume Path was not found");
                        return;
                    }
                    // Echoes the stored path back as a length-prefixed string. The copy kept
                    // locally is cleaned the same way GetFilePathFromViewer cleans it.
                    SendDataAsString(filePath, con, transfer);
                    filePath = Regex.Replace(filePath, "[\a\b\f\n\r\t\v\0/*?\"<>|]", "");

                    UpdateUI("Resuming file transfer " + filePath);
                }
                else if (!GetFilePathFromViewer(ref filePath, ref fileName, con, transfer))
                {
                    // A path length below 1 means the viewer has no more files. The method returns
                    // quietly.
                    return;
                }

                if (!CreateDirectoryIfDoesntExists(filePath))
                {
                    return;
                }

                // A path ending in a backslash names a folder. Nothing follows the folder step for
                // it.
                if (filePath.EndsWith("\\"))
                {
                    return;
                }

                // Fresh transfers delete any leftover temp file for this path and con. Resumes
                // keep it so its length can be reported.
                string rpcTempFilePath = GetTempFilePathForV2H(con, filePath, bResume);
                long fileLen = 0;
                string lmdFile = string.Empty;
                byte[] dataBuffer;
                int lenData;
                bool bBigChuckTransfer;
                bool b25AckTransfer;

                if (bResume)
                {
                    try
                    {
                        // Sends the current temp file length so the viewer can continue from that
                        // offset. If the file is missing, the length sent is 0.
                        FileInfo fileInfo = new FileInfo(rpcTempFilePath);
                        fileLen = fileInfo.Length;
                        lmdFile = GetUnicodeConfig(con, "ResumeLMD");

                        dataBuffer = BitConverter.GetBytes(fileLen);
                        SocketCommunication.GetInstance.Send(dataBuffer, sizeof(long), con, transfer);
                    }
                    catch (Exception)
                    {
                        // could this be a VH1 file transfer which got interrupted, hence initiate over write
                        // the lack of temp file is not a reason to abort and declare error and not transfer any file
                        fileLen = 0;
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(fileLen), sizeof(long), con, transfer);
                    }
                }
                else
                {
                    // Reads the viewer's size and last-modified string. The last-modified value is
                    // also saved under ResumeLMD for a later resume.
                    GetFileInfoFromViewerForV2H(con, transfer, ref fileLen, ref lmdFile);
                }
                // Loads the viewer version and OS type from settings if they are still zero. They
                // decide the acknowledgement and decoding paths below.
                PopulateVersionDetailsIfnotPresent();

                int count = 0;
                int resLen = 0;
                b25AckTransfer = VersionCheckFor25AckSupport();
                bBigChuckTransfer = VersionCheckForBigChunkTransfer();

                // Opens the file in Append mode, so resumed data lands after the bytes already on
                // disk.
                CreateTempFileForV2H(rpcTempFilePath);
                FileStream outputFile = new FileStream(rpcTempFilePath, FileMode.Append, FileAccess.Write);
                try
                {
                    while (true)
                    {
                        // Each chunk starts with a 4-byte value read with a 60000 timeout
                        // argument. A value of 1 or more is a chunk header; anything else ends the
                        // file.
                        resLen = ReadDataAsInt(con, transfer, 60000);

                        if (resLen < 1) // Break loop when no data, send whatever left and break loop
                        {
                            HandleEndOfFileForV2H(con, transfer, ref istransfersuccess, resLen, bBigChuckTransfer);
                            break;
                        }

                        // count is 1 for the first chunk. It drives the every-25th acknowledgement
                        // and the big-chunk ACK number.
                        count++;

                        // The acknowledgement goes out before this chunk's data is read, so the
                        // viewer is acked per header received.
                        SendV2HAcknowledgementForChunk(con, transfer, count, bBigChuckTransfer, b25AckTransfer);
                        outputFile = ReadDataAndWriteInFile(con, transfer, filePath, resLen, outputFile);
                    }
                    // A write failure inside ReadDataAndWriteInFile closes the stream. CanWrite is
                    // then false, and the transfer counts as failed.
                    if (outputFile != null && !outputFile.CanWrite)
                    {
                        istransfersuccess = false;
                    }
                }
                catch (Exception e)
                {
                    // On an exception the stream is flushed to disk and closed before the
                    // exception is rethrown to the outer handler.
                    outputFile = FlushOutPutFile(outputFile);
                    RPCFTLog.WriteLogFile("Exception in Restoreitem [" + filePath + "][ " + e.Message.ToString() + "]");
                    throw e;
                }
                finally
                {
                    // The finally block disposes the stream on every path, so the flush and
                    // dispose calls below find it null.
                    outputFile = DisposeOutPutFile(outputFile);
                }

                // A failed transfer returns before the resume keys are deleted, so a later resume
                // call can still find ResumePath and ResumeLMD.
                if (!istransfersuccess)
                {
                    RPCFTLog.WriteLogFile("ResoreItem Return");
                    return;
                }

                // Any end value other than -5 is treated as normal completion: the temp file
                // replaces the target and the last-modified time is applied.
                if (resLen != -5)
                {
                    outputFile = FlushOutPutFile(outputFile);
                    MoveTempFileToOrginal(filePath, rpcTempFilePath, lmdFile);

                    UpdateUI(BranoVo.Properties.strings.String_Filetransfercomplete);

                    // This product and OS type pair reports the received file by name. Every other
                    // case bumps the shared received-file count.
                    if (RPC_FT_V_OSTYPE == 6 && App.Productname == "Helpdesk")
                    {
                        FTInitiatorLableChange_forHDWebViewer(fileName, "received");
                    }
                    else
                    {
                        long directoryCount = 0;
                        FTInitiatorLableChange(directoryCount, ++lReceiveFileCount);
                    }
                }
                else
                {
                    outputFile = DisposeOutPutFile(outputFile);

                    // On a stop, the partial temp file is removed and the UI offers Close.
                    DeleteTempFileForV2H(filePath, rpcTempFilePath);

                    UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                    UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                }
                // The resume keys are cleared after both completion and stop. They remain only
                // when the method returned early or threw.
                DeleteUnicodeConfig(con, "ResumePath");
                DeleteUnicodeConfig(con, "ResumeLMD");
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ RestoreItem, con : " + con.ToString() + ", ex: " + e.ToString());
            }
        }

        /// <summary>
        /// Forces buffered data to disk with Flush(true) before closing. Returns null so callers
        /// can assign the result back and later calls skip the stream.
        /// </summary>
        private FileStream FlushOutPutFile(FileStream outputFile)
        {
            if (outputFile != null)
            {
                outputFile.Flush(true);
                outputFile.Close();
                outputFile = null;
            }

            return outputFile;
        }

        /// <summary>
        /// Disposes the stream and returns null. A second call with the returned value does
        /// nothing.
        /// </summary>
        private FileStream DisposeOutPutFile(FileStream outputFile)
        {
            if (outputFile != null)
            {
                outputFile.Dispose();
                outputFile.Close();
                outputFile = null;
            }

            return outputFile;
        }

        /// <summary>
        /// Attributes are reset to Normal first, so a read-only temp file can still be deleted.
        /// Failures are only logged.
        /// </summary>
        private void DeleteTempFileForV2H(string filePath, string TempFilePath)
        {
            try
            {
                if (System.IO.File.Exists(TempFilePath))
                {
                    System.IO.File.SetAttributes(TempFilePath, FileAttributes.Normal);
                    System.IO.File.Delete(TempFilePath);
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in deleteing temp_file at " + filePath + ".rpctemp: " + e.ToString());
            }
        }

        /// <summary>
        /// Creates an empty temp file only when none exists, which leaves a resumable file intact.
        /// The using block closes the handle at once.
        /// </summary>
        private void CreateTempFileForV2H(string TempFilePath)
        {
            if (!System.IO.File.Exists(TempFilePath))
            {
                using (System.IO.File.Create(TempFilePath)) { }
            }
        }

        /// <summary>
        /// Moves the finished temp file onto filePath, then sets its last-modified time from
        /// lmdFile. An existing target is deleted first, after its attributes are cleared.
        /// </summary>
        private void MoveTempFileToOrginal(string filePath, string TempFilePath, string lmdFile)
        {
            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    System.IO.File.SetAttributes(filePath, FileAttributes.Normal);
                    System.IO.File.Delete(filePath);
                    Directory.Move(TempFilePath, filePath);
                }
                catch (Exception e)
                {
                    // If the old file cannot be replaced, the temp file goes beside it with an
                    // "RPC" prefix. Example: "C:\d\a.txt" becomes "C:\d\RPCa.txt".
                    RPCFTLog.WriteLogFile("File deletion failed [" + filePath + "]" + e.ToString());
                    int separatorIndex = filePath.LastIndexOf("\\");
                    string filename = filePath.Substring(separatorIndex + 1);
                    string directory = filePath.Substring(0, separatorIndex);
                    string newFileName = directory + "\\RPC" + filename;
                    RPCFTLog.WriteLogFile("NewFilePath [" + newFileName + "]");
                    Directory.Move(TempFilePath, newFileName);
                }
            }
            else
            {
                // With no existing target, a plain File.Move renames the temp file into place.
                System.IO.File.Move(TempFilePath, filePath);
            }

            try
            {
                try
                {
                    // Parses "MM/dd/yyyy HH:mm:ss" by hand. Splitting on '/' gives month, day and
                    // "yyyy HH:mm:ss". Splitting that on whitespace gives year and time, and the
                    // time splits on ':'. This avoids any dependence on culture.
                    string[] result = lmdFile.Split('/');
                    string[] extract = result[2].Split(null);
                    string[] timeParts = extract[1].Split(':');
                    DateTime date = new DateTime(Convert.ToInt32(extract[0]), Convert.ToInt32(result[0]), Convert.ToInt32(result[1]), Convert.ToInt32(timeParts[0]), Convert.ToInt32(timeParts[1]), Convert.ToInt32(timeParts[2]));
                    System.IO.File.SetLastWriteTime(filePath, date);
                }
                catch (Exception)
                {
                    // Any other layout falls back to Convert.ToDateTime, which uses the current
                    // culture. If that also fails, only a log line is written.
                    System.IO.File.SetLastWriteTime(filePath, Convert.ToDateTime(lmdFile));
                }
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Couldnot Set LMD for " + filePath);
            }
        }

        /// <summary>
        /// Handles the end-of-file value. -50 marks the transfer as failed. With big-chunk transfer
        /// and OS type 2, a separate end-of-file message goes back to the viewer. The returned flag
        /// is the same one set through the ref parameter.
        /// </summary>
        private bool HandleEndOfFileForV2H(int con, bool transfer, ref bool istransfersuccess, int initialLen, bool bBigChuckTransfer)
        {
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("initialLen : " + initialLen + ", con : " + con);
            }

            if (initialLen == -50)
            {
                RPCFTLog.WriteLogFile("RestoreItem initialLen is -50 : " + con);
                istransfersuccess = false;
            }

            if (bBigChuckTransfer && (RPC_FT_V_OSTYPE == 2))
            {
                SendV2HEndOfFileForMAC(con, transfer);
            }

            return istransfersuccess;
        }

        /// <summary>
        /// Reads one chunk and writes its decoded bytes to outputFile. The chunk is a 4-byte length
        /// and then data, with an extra 4-byte length on the encrypted path. A second length below
        /// 1 means the data is sent raw or only decrypted, without decompression.
        /// </summary>
        private FileStream ReadDataAndWriteInFile(int con, bool transfer, string filePath, int initialLen, FileStream outputFile)
        {
            int lenRead = ReadDataAsInt(con, transfer);
            bool isInitialData = lenRead < 1;
            byte[] decryptedData = null;

            // These connection types, and a Mac viewer of version 8 or later, send data compressed
            // but not encrypted.
            if (App.connType == 2 || App.connType == 4 || App.connType == 6 || (App.ISViewerMAC && App.m_iFTViewerVersion >= 8))
            {
                if (!isInitialData)
                {
                    byte[] dataBuffer = new byte[lenRead];
                    SocketCommunication.GetInstance.Receive(ref dataBuffer, lenRead, 0, con, transfer);
                    decryptedData = compressTool.UncompressData(dataBuffer);
                }
                else
                {
                    // In that case the raw data is read with the header length initialLen from
                    // RestoreItem, not the second length.
                    decryptedData = new byte[initialLen];
                    SocketCommunication.GetInstance.Receive(ref decryptedData, initialLen, 0, con, transfer);
                }
            }
            else
            {
                // On the encrypted path a further 4-byte length always follows. It gives the byte
                // count to read in both cases.
                int len = ReadDataAsInt(con, transfer);

                if (!isInitialData)
                {
                    byte[] dataBuffer = new byte[len];

                    SocketCommunication.GetInstance.Receive(ref dataBuffer, len, 0, con, transfer);

                    byte[] uncompreesdData = encryptTool.DecryptData(dataBuffer);
                    decryptedData = compressTool.UncompressData(uncompreesdData);
                }
                else
                {
                    byte[] dataBuffer = new byte[len];

                    SocketCommunication.GetInstance.Receive(ref dataBuffer, len, 0, con, transfer);

                    decryptedData = encryptTool.DecryptData(dataBuffer);
                }
            }

            // Empty or null output writes nothing. A write error closes the stream and sets the
            // partial-failure flag instead of throwing, and RestoreItem sees this through
            // CanWrite.
            if (decryptedData != null && decryptedData.Length != 0)
            {
                try
                {
                    outputFile.Write(decryptedData, 0, decryptedData.Length);
                }
                catch (Exception e)
                {
                    outputFile.Close();
                    App.V2HPartialTransferFailureDic[con] = true;
                    RPCFTLog.WriteLogFile("Couldnot write the file at " + filePath + ".rpctemp\n e1 : " + e.Message.ToString());
                }
            }

            return outputFile;
        }

        /// <summary>
        /// Sends the per-chunk acknowledgement. Big-chunk transfers ACK every block with its
        /// number. Otherwise, under the version, OS or product condition, a 'D' byte is sent per
        /// block, or only every 25th block when the 25-ack mode is on. Outside those conditions
        /// nothing is sent.
        /// </summary>
        private void SendV2HAcknowledgementForChunk(int con, bool transfer, int blockCount, bool bBigChuckTransfer, bool b25AckTransfer)
        {
            if (bBigChuckTransfer)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Data Received : " + blockCount);
                }

                SendV2HChuckACK(con, blockCount, transfer);
            }
            else
            {
                if (App.m_iFTViewerVersion >= 5 || (RPC_FT_V_OSTYPE == 6) || App.Productname == "Helpdesk")
                {
                    if (b25AckTransfer)
                    {
                        // In 25-ack mode, blocks 1 to 24 get no reply, block 25 gets one, and the
                        // next reply comes at block 50.
                        if (blockCount % 25 == 0)
                        {
                            byte[] okResponse25 = new byte[1] { Convert.ToByte('D') };
                            SocketCommunication.GetInstance.Send(okResponse25, 1, con, transfer);
                            if (App.TestingLogEnable)
                            {
                                RPCFTLog.WriteLogFile("blockCount 25, sent ack : " + con.ToString());
                            }
                        }
                    }
                    else
                    {
                        byte[] okResponse25 = new byte[1] { Convert.ToByte('D') };
                        SocketCommunication.GetInstance.Send(okResponse25, 1, con, transfer);
                    }
                }
            }
        }
        /// <summary>
        /// Reads exactly 4 bytes and decodes them in the platform byte order. The timeout is passed
        /// straight to Receive.
        /// </summary>
        private int ReadDataAsInt(int con, bool transfer, int timeout = 0)
        {
            byte[] sizeBuffer = new byte[sizeof(int)];
            SocketCommunication.GetInstance.Receive(ref sizeBuffer, sizeof(int), timeout, con, transfer);
            return BitConverter.ToInt32(sizeBuffer, 0);
        }

        /// <summary>
        /// Sends the int's 4 bytes in the platform byte order, matching ReadDataAsInt.
        /// </summary>
        private void SendDataAsInt(int IntValue, int con, bool transfer)
        {
            byte[] sendDataBuffer = BitConverter.GetBytes(IntValue);
            SocketCommunication.GetInstance.Send(sendDataBuffer, sizeof(int), con, transfer);
        }
        /// <summary>
        /// Writes the UTF-8 byte count as an int, then the bytes. For example, "é" sends length 2.
        /// </summary>
        private void SendDataAsString(string sValue, int con, bool transfer)
        {
            byte[] sendDataBuffer = Encoding.UTF8.GetBytes(sValue);
            int filePathLength = sendDataBuffer.Length;
            SendDataAsInt(filePathLength, con, transfer);
            SocketCommunication.GetInstance.Send(sendDataBuffer, filePathLength, con, transfer);
        }

        /// <summary>
        /// A value of 0 means not yet known, so it is loaded from RPCSettings.ini. A non-numeric
        /// version makes int.Parse throw, and RestoreItem's outer catch handles that.
        /// </summary>
        private void PopulateVersionDetailsIfnotPresent()
        {
            if (App.m_iFTViewerVersion == 0)
            {
                IniFile RPCSettingsFile = new IniFile("RPCSettings.ini");
                App.m_iFTViewerVersion = int.Parse(RPCSettingsFile.Read("Connected_Viewer_Version", "General Settings"));
            }

            if (RPC_FT_V_OSTYPE == 0)
            {
                IniFile RPCSettingsFile = new IniFile("RPCSettings.ini");
                string HDFTViewerOSType = RPCSettingsFile.Read("Connected_Os_Version", "General Settings");
                // The OS type is only updated when the setting is present. An empty value leaves
                // it at 0.
                if (HDFTViewerOSType != null && !string.IsNullOrEmpty(HDFTViewerOSType))
                {
                    RPC_FT_V_OSTYPE = int.Parse(HDFTViewerOSType);
                }
            }
        }

        /// <summary>
        /// Reads an 8-byte file size and a length-prefixed UTF-8 last-modified string. The string
        /// is stored as ResumeLMD so a resume can restore the time.
        /// </summary>
        private void GetFileInfoFromViewerForV2H(int con, bool transfer, ref long fileLen, ref string lmdFile)
        {
            byte[] dataBufferLen = new byte[8];
            SocketCommunication.GetInstance.Receive(ref dataBufferLen, sizeof(long), 0, con, transfer);
            fileLen = BitConverter.ToInt64(dataBufferLen, 0);

            byte[] lmdDataBufferLen = new byte[4];
            SocketCommunication.GetInstance.Receive(ref lmdDataBufferLen, sizeof(int), 0, con, transfer);
            int LMD_Length = BitConverter.ToInt32(lmdDataBufferLen, 0);

            byte[] lmdDataBuffer = new byte[LMD_Length];
            SocketCommunication.GetInstance.Receive(ref lmdDataBuffer, LMD_Length, 0, con, transfer);
            lmdFile = Encoding.UTF8.GetString(lmdDataBuffer, 0, LMD_Length);
            WriteUnicodeConfig(con, "ResumeLMD", lmdFile);
        }

        /// <summary>
        /// The temp file is the target path plus ".rpctemp" and the connection number. For example,
        /// "C:\a\b.txt" on con 2 becomes "C:\a\b.txt.rpctemp2".
        /// </summary>
        private string GetTempFilePathForV2H(int con, string filePath, bool bResume)
        {
            string rpcTempFilePath = filePath + ".rpctemp" + con.ToString();

            // Only fresh transfers clear an old temp file. If deletion fails, a random string is
            // inserted before the con number so the new data does not append to the old file.
            if (!bResume && System.IO.File.Exists(rpcTempFilePath))
            {
                try
                {
                    System.IO.File.SetAttributes(rpcTempFilePath, FileAttributes.Normal);
                    System.IO.File.Delete(rpcTempFilePath);
                }
                catch (Exception e)
                {
                    rpcTempFilePath = filePath + ".rpctemp" + RandomString() + con.ToString();
                    RPCFTLog.WriteLogFile("Exception while deleteing rpctemp file - 1 [" + rpcTempFilePath + "] [" + e.ToString() + "]");
                }
            }

            // Records the chosen temp path for con under TempPathDictlock, replacing any earlier
            // entry.
            lock (TempPathDictlock)
            {
                LastTempFilePathDic[con] = rpcTempFilePath;
            }

            return rpcTempFilePath;
        }

        /// <summary>
        /// Reads the next file path from the viewer. It returns false when the length is below 1.
        /// On success it stores the Windows-form path as ResumePath, then strips control and
        /// wildcard characters from the copy it returns.
        /// </summary>
        private bool GetFilePathFromViewer(ref string filePath, ref string fileName, int con, bool transfer)
        {
            byte[] dataBuffer = new byte[4];

            SocketCommunication.GetInstance.Receive(ref dataBuffer, 4, 0, con, transfer);
            int filesPathLength = BitConverter.ToInt32(dataBuffer, 0);

            if (filesPathLength < 1)
            {
                return false;
            }

            byte[] filesPathBuffer = new byte[filesPathLength];

            SocketCommunication.GetInstance.Receive(ref filesPathBuffer, filesPathLength, 0, con, transfer);
            filePath = Encoding.UTF8.GetString(filesPathBuffer, 0, filesPathLength);

            // For OS type 6 the viewer sends a bare name, which is joined under this connection's
            // stored destination. With no entry, the name ends up under a lone "\".
            if (RPC_FT_V_OSTYPE == 6)
            {
                fileName = filePath;
                string sHostDestination = string.Empty;
                if (HostDestinationDic.ContainsKey(con))
                {
                    sHostDestination = HostDestinationDic[con];
                }

                if (!sHostDestination.EndsWith("\\"))
                {
                    sHostDestination += "\\";
                }

                filePath = sHostDestination + filePath;
            }

            filePath = WindowsPath(filePath);

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("con : " + con + ", file path : " + filePath);
            }
            // ResumePath is saved before cleaning, and a resume cleans it again, so both flows end
            // with the same local path.
            WriteUnicodeConfig(con, "ResumePath", filePath);

            // Removes control characters and / * ? " < > |. Backslashes and colons stay, so drive
            // and folder structure survive.
            filePath = Regex.Replace(filePath, "[\a\b\f\n\r\t\v\0/*?\"<>|]", "");

            return true;
        }

        /// <summary>
        /// Config keys are "&lt;viewerMacId&gt;_&lt;HostMacID&gt;", with "_Con&lt;n&gt;" added when
        /// con is not 0. Connection 0 therefore uses the bare key. The delete and read methods
        /// below must build the same key to find the entry.
        /// </summary>
        private void WriteUnicodeConfig(int con, string type, string filePath)
        {
            string UniqueId = App.viewerMacId + "_" + App.HostMacID;
            if (con != 0)
            {
                UniqueId = UniqueId + "_Con" + con;
            }
            ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(UniqueId, filePath, type);
        }

        /// <summary>
        /// Removes one value type for this viewer, host and connection. It uses the same key layout
        /// as WriteUnicodeConfig.
        /// </summary>
        private void DeleteUnicodeConfig(int con, string type)
        {
            string UniqueId = App.viewerMacId + "_" + App.HostMacID;
            if (con != 0)
            {
                UniqueId = UniqueId + "_Con" + con;
            }

            ConfigurationIniFileForUnicode.GetInstance.DeleteKey(UniqueId, type);
        }

        /// <summary>
        /// Reads the stored value for the key built as in WriteUnicodeConfig. RestoreItem treats a
        /// null or empty result as nothing to resume.
        /// </summary>
        private string GetUnicodeConfig(int con, string type)
        {
            string UniqueId = App.viewerMacId + "_" + App.HostMacID;
            if (con != 0)
            {
                UniqueId = UniqueId + "_Con" + con;
            }
            return ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(UniqueId, type);
        }
    }
}
