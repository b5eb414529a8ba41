/*
 * Receives files pushed from the connected viewer onto this machine over SocketCommunication,
 * either as a fresh transfer (RestoreItem) or as the continuation of an interrupted one
 * (ResumeBackupV2H). Both methods read the same length-prefixed block stream into a
 * "<path>.rpctemp" file opened for append, sending a one-byte acknowledgement after each block or
 * after every 25th block. When the end marker arrives they rename the temp file over the target
 * and set its last write time. RestoreItem saves each target path in HostDesc.ini under a key
 * built from App.viewerMacId, App.HostMacID and App.FTFileAccessIndex, with "_Con2" added when con
 * is not 0; ResumeBackupV2H reads that key back, reports how many bytes the temp file already
 * holds, and clears the key when it finishes. IsWithinFolder keeps OS-type-6 paths under
 * HostDestination, and IsDirectoryWritable probes a folder with a throwaway file.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace BranoVo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Receives one file on connection con in this order: a 4-byte path length and UTF-8 path,
        /// an 8-byte file size, a 4-byte length and UTF-8 last-modified string, then data blocks
        /// until a length below 1 arrives. Data goes into the temp file, which replaces the target
        /// only when the loop ends on a value other than -5 or -50. Any exception is logged by the
        /// outermost catch and never leaves the method.
        /// </summary>
        private void RestoreItem(int con = 0, bool transfer = false)
        {
            // Set to false by the -50 end marker or by any failed write; the method then returns
            // after the loop without renaming, leaving the temp file and the saved ResumePath
            // entry in place.
            bool isProceed = true;

            try
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Restore Operation begins with con : " + con + ", transfer : " + transfer);

                string originalname = string.Empty;
                int pathlen = 0;
                try
                {
                    byte[] lenarray = new byte[4];
                    // Every integer on the wire is decoded with BitConverter, so it is read in
                    // this machine's byte order.
                    SocketCommunication.GetInstance.Receive(ref lenarray, 4, 0, con, transfer);
                    pathlen = BitConverter.ToInt32(lenarray, 0);

                    // A path length of zero or less means no item is sent, so the method returns
                    // before reading anything more.
                    if(pathlen < 1)
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Exception while receiving file len : " + e);                    
                }
                byte[] Path = new byte[pathlen];
                SocketCommunication.GetInstance.Receive(ref Path, pathlen, 0, con, transfer);

                string strPath = System.Text.Encoding.UTF8.GetString(Path, 0, pathlen);

                // With RPC_FT_V_OSTYPE 6 the received path is relative: it is kept in originalname
                // for the UI and joined under HostDestination, which itself gains a trailing
                // backslash first; e.g. "docs\a.txt" with HostDestination "D:\In" becomes
                // "D:\In\docs\a.txt".
                if (MainWindow.RPC_FT_V_OSTYPE == 6)
                {
                    originalname = strPath;
                    if (!HostDestination.EndsWith("\\"))
                        HostDestination += "\\";
                    strPath = HostDestination + strPath;
                }
                // WindowsPath runs before the containment test, so the test sees the form of the
                // path that is later written to.
                strPath = WindowsPath(strPath);

                // A name such as "..\x.txt" resolves outside HostDestination, and the item is
                // dropped before anything is created on disk.
                if (MainWindow.RPC_FT_V_OSTYPE == 6 && !IsWithinFolder(strPath, HostDestination))
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("File path outside destination folder : " + strPath);
                    return;
                }

                FileBrowser.cs.RPCFTLog.WriteLogFile("con : " + con + ", file path : " + strPath);

                // m_Inifile supplies the viewer version and OS type inside the loop; vars holds
                // the resume entries that ResumeBackupV2H reads back.
                IniFile m_Inifile = new IniFile("RPCSettings.ini");
                IniFileForUnicode vars = null;
                vars = new IniFileForUnicode("HostDesc.ini");

                // The resume entry is saved before any data arrives, so a later ResumeBackupV2H on
                // the same con finds this path. The saved value is the path before the character
                // stripping below; ResumeBackupV2H applies the same stripping after reading it
                // back.
                if (con == 0)
                    vars.WriteUnicode((App.viewerMacId + "_" + App.HostMacID + "_" + App.FTFileAccessIndex), strPath, "ResumePath");
                else
                    vars.WriteUnicode((App.viewerMacId + "_" + App.HostMacID + "_" + App.FTFileAccessIndex + "_Con2"), strPath, "ResumePath");

                // Control characters and / * ? " < > | are deleted, not replaced, so "a?b.txt"
                // becomes "ab.txt"; backslashes and colons survive because they form the Windows
                // path.
                if (strPath.Contains("\a") || strPath.Contains("\b") || strPath.Contains("\f") || strPath.Contains("\n") || strPath.Contains("\r") || strPath.Contains("\t") || strPath.Contains("\v") || strPath.Contains("\0") || strPath.Contains("/") || strPath.Contains("*") || strPath.Contains("?") || strPath.Contains("\"") || strPath.Contains("<") || strPath.Contains(">") || strPath.Contains("|"))
                {
                    strPath = strPath.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
                }

                /*----Only to Check/Updated Folder Path to be created---------*/
                try
                {
                    // Paths of 248 characters or more are logged, and the item is abandoned at
                    // this point.
                    if (strPath.Length >= 248)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("File Path Greater than 248 : " + strPath);
                        return;
                    }
                    // Creates the parent folders of a new target. For a path ending in a
                    // backslash, such as "D:\In\sub\", Directory is "D:\In\sub" itself, so that
                    // folder is created and the check below returns.
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(strPath);
                    if (!fileInfo.Exists)
                    {                        
                        Directory.CreateDirectory(fileInfo.Directory.FullName);
                    }
                }
                catch (Exception e)
                {
                    // A failure here is only logged; if the folder is really missing, File.Create
                    // on the temp path throws into the outermost catch.
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot check for folder at" + strPath + "\n e: " + e);
                }
                /*-----------------Only to Check ---------------------------*/
                if (strPath.EndsWith("\\"))
                {
                    return;
                }

                // Incoming data is staged under the target name plus ".rpctemp", and that name is
                // also kept in LastTempFilePath for other members of the window.
                string strDataFilePath = LastTempFilePath = strPath + ".rpctemp";
                
                // A leftover temp file from an earlier attempt is deleted so this fresh transfer
                // does not append to it. If the deletion fails, the data is written to a name with
                // a random suffix instead.
                if (File.Exists(strDataFilePath))
                {
                    try
                    {
                        File.SetAttributes(strDataFilePath, System.IO.FileAttributes.Normal);
                        File.Delete(strDataFilePath);
                    }
                    catch (Exception e)
                    {                        
                        strDataFilePath = strPath + "." + RandomString();
                        FileBrowser.cs.RPCFTLog.WriteLogFile("Exception while deleteing rpctemp file - 1 [" + strDataFilePath + "] [" + e + "]");
                    }
                }
                byte[] datelenarr = new byte[8];
                SocketCommunication.GetInstance.Receive(ref datelenarr, 8, 0, con, transfer);

                long filesize = BitConverter.ToInt64(datelenarr, 0);

                byte[] datalenarr = new byte[4];
                SocketCommunication.GetInstance.Receive(ref datalenarr, 4, 0, con, transfer);

                // The last-modified text is length-prefixed like the path, and it is parsed only
                // after the file is complete.
                int datalen = BitConverter.ToInt32(datalenarr, 0);
                byte[] lastModifiedDatearr = new byte[datalen];

                SocketCommunication.GetInstance.Receive(ref lastModifiedDatearr, datalen, 0, con, transfer);

                string strDate = System.Text.Encoding.UTF8.GetString(lastModifiedDatearr, 0, datalen);
                int initialLen = 0;

                bool bInitialLenEncrypt = false;
                // The file is created empty first so it can be opened in Append mode, where each
                // write goes to its current end.
                if (!File.Exists(strDataFilePath))
                {
                    using (File.Create(strDataFilePath))
                    { }
                }
                bool isAck25Support = false;
                
                // The announced size only feeds the session total; the loop below stops on the end
                // marker, not on this count.
                TotalSizeForthisSession += filesize;                

                // Decides whether acknowledgements go out once per 25 blocks instead of once per
                // block.
                isAck25Support = VersionCheckFor25AckSupport();
                // fw is closed and set to null in the finally below on every path out of the loop.
                System.IO.FileStream fw = new System.IO.FileStream(strDataFilePath, FileMode.Append, FileAccess.Write);
                try
                {                    
                    // Counts the data blocks received, with the first block counted as 1; the
                    // every-25th acknowledgement is based on this count.
                    int iTotalInitialLen = 0;
                    while (true)
                    {
                        byte[] dataarr = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref dataarr, 4, 0, con, transfer);
                        // A value below 1 ends the loop and stays in initialLen to pick the
                        // outcome afterwards: -50 abandons the file, -5 discards the temp file,
                        // and any other value finalizes the file.
                        initialLen = BitConverter.ToInt32(dataarr, 0);
                        if (initialLen < 1)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("initialLen : " + initialLen + ", con : " + con);
                            if (initialLen == -50)
                            {
                                FileBrowser.cs.RPCFTLog.WriteLogFile("RestoreItem initialLen is -50 : " + con);
                                isProceed = false;
                            }
                            break;
                        }
                        iTotalInitialLen++;

                        // Viewer version and OS type are loaded from RPCSettings.ini on the first
                        // block while they are still 0. int.Parse throws on a missing or
                        // non-numeric version, and that exception is rethrown to the outermost
                        // catch.
                        if (App.m_iFTViewerVersion == 0)
                        {
                            App.m_iFTViewerVersion = int.Parse(m_Inifile.Read("Connected_Viewer_Version", "General Settings"));
                        }

                        if (MainWindow.RPC_FT_V_OSTYPE == 0)
                        {
                            string connectedOsVersion = m_Inifile.Read("Connected_Os_Version", "General Settings");
                            if (connectedOsVersion != null && !string.IsNullOrEmpty(connectedOsVersion))
                            {
                                MainWindow.RPC_FT_V_OSTYPE = int.Parse(connectedOsVersion);
                            }
                        }
                            // With viewer version 5 or more, OS type 6 or product "Helpdesk", a
                            // byte of value 68 is sent back. When isAck25Support holds, it goes
                            // only after blocks 25, 50, 75 and so on (block 24 sends nothing);
                            // otherwise it goes after every block. In all other cases no
                            // acknowledgement is sent.
                            if (App.m_iFTViewerVersion >= 5 || MainWindow.RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk")
                            {
                                if (isAck25Support)
                                {
                                if (iTotalInitialLen % 25 == 0)
                                {
                                    byte[] arr = new byte[1];
                                    arr[0] = System.Convert.ToByte(68);
                                    SocketCommunication.GetInstance.Send(arr, 1, con, transfer);
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, sent ack : " + con);
                                }
                            }
                            else
                            {
                                byte[] arr = new byte[1];
                                arr[0] = System.Convert.ToByte(68);
                                SocketCommunication.GetInstance.Send(arr, 1, con, transfer);
                            }
                        }

                        // originallen below 1 sets bInitialLenEncrypt, and the block then bypasses
                        // compressTool. In the first branch below, a positive originallen is also
                        // the number of bytes to read.
                        byte[] originallenarr = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref originallenarr, 4, 0, con, transfer);
                        int originallen = BitConverter.ToInt32(originallenarr, 0);

                        if (originallen < 1)
                        {
                            bInitialLenEncrypt = true;
                        }
                        else
                        {
                            bInitialLenEncrypt = false;
                        }

                        // For connType 2, 4 or 6, or for a Mac viewer at version 8 or above,
                        // payloads skip encryptTool: originallen bytes are read and passed through
                        // compressTool, or, when flagged, initialLen bytes are written exactly as
                        // received.
                        if ((App.connType == 2 || App.connType == 4 || App.connType == 6) || (App.ISViewerMAC  && App.m_iFTViewerVersion >= 8))
                        {
                            if (!bInitialLenEncrypt)
                            {
                                byte[] arr = new byte[originallen];
                                SocketCommunication.GetInstance.Receive(ref arr, originallen, 0, con, transfer);
                                byte[] arrDesCompressedData = compressTool.uncompressFileAndWriteToFile(arr);

                                // Only a non-empty result is written; an empty array leaves the
                                // file unchanged for this block.
                                if (arrDesCompressedData.Length != 0 && fw != null)
                                {
                                    try
                                    {
                                        fw.Write(arrDesCompressedData, 0, arrDesCompressedData.Length);
                                    }
                                    catch (Exception e)
                                    {
                                        // A failed write closes the stream and records the failure
                                        // in App.V2HPartialTransferFailure and isProceed, but the
                                        // loop keeps reading the remaining blocks. Later writes on
                                        // the closed stream throw into this same catch.
                                        fw.Close();
                                        App.V2HPartialTransferFailure = true;
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot write the file at " + strPath + ".rpctemp\n e1 : " + e.Message);
                                        isProceed = false;
                                    }
                                }
                                // Zeroes the block buffers once they are written, so received file
                                // content does not stay in them until collection.
                                Array.Clear(arr, 0, arr.Length);
                                Array.Clear(arrDesCompressedData, 0, arrDesCompressedData.Length);
                            }
                            else
                            {
                                byte[] bytes = new byte[initialLen];
                                SocketCommunication.GetInstance.Receive(ref bytes, initialLen, 0, con, transfer);
                                try
                                {
                                    fw.Write(bytes, 0, bytes.Length);
                                }
                                catch (Exception e)
                                {
                                    fw.Close();
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Exception in DeCompress true case [ " + e + "]");
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot write the file at " + strPath + ".rpctemp\n e2 : " + e.Message);
                                    App.V2HPartialTransferFailure = true;
                                    isProceed = false;
                                }
                                Array.Clear(bytes, 0, bytes.Length);
                            }
                        }
                        else
                        {
                            // Other connections send a 4-byte total length before each block. That
                            // many bytes go through encryptTool.DecryptData, and then also through
                            // compressTool when originallen is positive.
                            byte[] arrTotalDataLength = new byte[4];
                            SocketCommunication.GetInstance.Receive(ref arrTotalDataLength, 4, 0, con, transfer);
                            int iTotalDatalength = BitConverter.ToInt32(arrTotalDataLength, 0);

                            if (!bInitialLenEncrypt) 
                            {
                                byte[] byteEncryptedval = new byte[iTotalDatalength];
                                SocketCommunication.GetInstance.Receive(ref byteEncryptedval, iTotalDatalength, 0, con, transfer);
                                byte[] desByteEncryptedData = encryptTool.DecryptData(byteEncryptedval);

                                byte[] arrDesCompressedData = compressTool.uncompressFileAndWriteToFile(desByteEncryptedData);

                                if (arrDesCompressedData.Length != 0 && fw != null)
                                {
                                    try
                                    {
                                        fw.Write(arrDesCompressedData, 0, arrDesCompressedData.Length);
                                    }
                                    catch (Exception e)
                                    {
                                        fw.Close();
                                        App.V2HPartialTransferFailure = true;
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot write the file at " + strPath + ".rpctemp\n e3 : " + e.Message);
                                        isProceed = false;
                                    }
                                }                                
                            }
                            else
                            {
                                byte[] bytes = new byte[iTotalDatalength];
                                SocketCommunication.GetInstance.Receive(ref bytes, iTotalDatalength, 0, con, transfer);

                                byte[] desEncryptedData = encryptTool.DecryptData(bytes);

                                try
                                {
                                    fw.Write(desEncryptedData, 0, desEncryptedData.Length);
                                }
                                catch (Exception e)
                                {
                                    fw.Close();
                                    App.V2HPartialTransferFailure = true;
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot write the file at " + strPath + ".rpctemp\n e4 : " + e.Message);
                                    isProceed = false;
                                }                                
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A socket or parse error ends the transfer: the stream is flushed and closed,
                    // and the exception is rethrown to the outermost catch. That catch only logs
                    // it, so the temp file and the resume entry remain.
                    fw.Flush(true);
                    fw.Close();
                    fw = null;
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Exception in Restoreitem [" + strPath + "][ " + e.Message + "]");
                    throw e;
                }
                finally
                {
                    if (fw != null)
                    {
                        fw.Dispose();
                        fw.Close();
                        fw = null;
                    }
                }

                if (!isProceed)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("ResoreItem Return");
                    return;
                }

                // Any end value other than -5 finalizes the file: an existing target has its
                // read-only attribute cleared and is deleted, and then the temp file is moved onto
                // its name.
                if (initialLen != -5)
                {
                    if (fw != null)
                    {                        
                        fw.Flush(true);
                        fw.Close();
                        fw = null;
                    }

                    if (File.Exists(strPath))
                    {
                        try
                        {
                            File.SetAttributes(strPath, System.IO.FileAttributes.Normal);
                            File.Delete(strPath);
                            Directory.Move(strDataFilePath, strPath);
                        }
                        catch (Exception e1)
                        {
                            // If the existing target cannot be removed, the temp file is renamed
                            // beside it with an "RPC" prefix; e.g. "D:\In\a.txt" gives
                            // "D:\In\RPCa.txt". An exception from this move reaches the outermost
                            // catch and skips the date and UI updates.
                            FileBrowser.cs.RPCFTLog.WriteLogFile("File deletion failed [" + strPath + "]" + e1.ToString());

                            int s1 = strPath.LastIndexOf("\\");
                            string fileName = strPath.Substring(s1 + 1);
                            string newfilePath = strPath.Substring(0, s1) + "\\RPC" + fileName;
                            FileBrowser.cs.RPCFTLog.WriteLogFile("NewFilePath [" + newfilePath + "]");
                            Directory.Move(strDataFilePath, newfilePath);
                        }
                    }
                    else
                    {
                        File.Move(strDataFilePath, strPath);
                    }
                    try
                    {
                        // The date is parsed by hand as MM/dd/yyyy HH:mm:ss. Splitting "01/19/2020
                        // 04:53:54" on '/' gives "01", "19" and "2020 04:53:54"; splitting the
                        // last part on whitespace gives "2020" and "04:53:54"; splitting that on
                        // ':' gives hour, minute and second. Any other layout throws and falls
                        // back to Convert.ToDateTime with the current culture.
                        try
                        {
                            // strDate = Jan 19 2020 4:53:54 PM has been changed to 01/19/2020 04:53:54
                            string[] date1 = strDate.Split((char)47);
                            string[] yrtime = date1[2].Split(null);

                            string[] YearAndTime = yrtime[1].Split((char)58);
                            
                            DateTime result2 = new DateTime(Convert.ToInt32(yrtime[0]), Convert.ToInt32(date1[0]), Convert.ToInt32(date1[1]), Convert.ToInt32(YearAndTime[0]), Convert.ToInt32(YearAndTime[1]), Convert.ToInt32(YearAndTime[2]));
                            System.IO.File.SetLastWriteTime(strPath, result2);
                        }
                        catch (Exception e)
                        {
                            // strDate = Jan 19 2020 4:53:54 PM
                            System.IO.File.SetLastWriteTime(strPath, Convert.ToDateTime(strDate));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A date that neither parse accepts is only logged, and the completed file
                        // keeps the write time it got here.
                        FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot Set LMD for " + strPath);
                    }
                    // Completion is shown once the file is in place, whether or not its date could
                    // be set.
                    UpdateUI(BranoVo.Properties.strings.String_Filetransfercomplete);
                    // The Helpdesk web viewer is told the relative name as it was received;
                    // otherwise the receive counter is incremented before it is passed.
                    if (MainWindow.RPC_FT_V_OSTYPE == 6 && App.Productname == "Helpdesk")
                    {
                        FTInitiatorLableChange_forHDWebViewer(originalname,"received");
                    }
                    else
                    {
                        FTInitiatorLableChange(0, ++lReceiveFileCount);
                    }
                }
                else
                {
                    // -5 ends the transfer without keeping data: the temp file is deleted, and the
                    // UI shows the stopped text with the Close label.
                    if (fw != null)
                    {
                        fw.Dispose();
                        fw = null;
                    }
                    try
                    {
                        if (File.Exists(strDataFilePath))
                        {
                            File.SetAttributes(strDataFilePath, System.IO.FileAttributes.Normal);
                            File.Delete(strDataFilePath);
                        }
                    }
                    catch (Exception e)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("Exception in deleteing temp_file at " + strPath + ".rpctemp: " + e);
                    }
                    UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                    UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                }
            }
            catch(Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ RestoreItem, con : " + con + ", ex: " + ex);
            }
        }


        /// <summary>
        /// Continues an interrupted receive on con. It reads the path saved by RestoreItem, sends
        /// that path's UTF-8 length and bytes, then sends the 8-byte size of the existing temp
        /// file, and appends the blocks that follow in the same format. The saved resume entry is
        /// cleared after completion or the -5 marker; it is kept after -50, a failed write, a
        /// failed rename or any exception.
        /// </summary>
        private void ResumeBackupV2H(int con = 0, bool transfer = false)
        {
            bool isProceed = true;

            try
            {
                string filePath = string.Empty;
                // The partial-failure flag is reset on each resume, so it reflects only the writes
                // made in this call.
                App.V2HPartialTransferFailure = false;
                IniFile m_Inifile = new IniFile("RPCSettings.ini");
                IniFileForUnicode vars = null;
                vars = new IniFileForUnicode("HostDesc.ini");

                if (con == 0)
                    filePath = (vars.ReadUnicodeData(App.viewerMacId + "_" + App.HostMacID + "_" + App.FTFileAccessIndex, "ResumePath"));
                else
                    filePath = (vars.ReadUnicodeData(App.viewerMacId + "_" + App.HostMacID + "_" + App.FTFileAccessIndex + "_Con2", "ResumePath"));

                // Under OS type 6, a saved path that resolves outside HostDestination is
                // discarded, and the empty path then sends a zero length.
                if (MainWindow.RPC_FT_V_OSTYPE == 6 && filePath != null && filePath.Trim() != string.Empty && !IsWithinFolder(filePath, HostDestination))
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Resume Path outside destination folder : " + filePath);
                    filePath = string.Empty;
                }

                byte[] Path = System.Text.Encoding.UTF8.GetBytes(filePath);
                int pathlen = Path.Length;

                byte[] lenarray = BitConverter.GetBytes(pathlen);
                // A blank path still sends a 4-byte zero, which tells the peer nothing can be
                // resumed, and the method returns without touching the disk.
                if (filePath.Trim() == string.Empty)
                {
                    pathlen = 0;
                    lenarray = BitConverter.GetBytes(pathlen);
                    SocketCommunication.GetInstance.Send(lenarray, 4, con, transfer);
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Resume Path was not found");
                    return;

                }
                SocketCommunication.GetInstance.Send(lenarray, 4, con, transfer);
                if (pathlen < 1)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Resume Path was not found");
                    return;
                }
                SocketCommunication.GetInstance.Send(Path, pathlen, con, transfer);

                string strPath = filePath;

                // Stripping happens after the path is sent, so the peer sees the saved text while
                // the local file uses the cleaned path, which is the same path RestoreItem wrote
                // to.
                if (strPath.Contains("\a") || strPath.Contains("\b") || strPath.Contains("\f") || strPath.Contains("\n") || strPath.Contains("\r") || strPath.Contains("\t") || strPath.Contains("\v") || strPath.Contains("\0") || strPath.Contains("/") || strPath.Contains("*") || strPath.Contains("?") || strPath.Contains("\"") || strPath.Contains("<") || strPath.Contains(">") || strPath.Contains("|"))
                {
                    strPath = strPath.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
                }

                UpdateUI("Resuming file transfer " + strPath);
                FileBrowser.cs.RPCFTLog.WriteLogFile("con : " + con + ", Resuming file transfer " + strPath);
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(strPath);

                if (!fileInfo.Exists)
                {
                    Directory.CreateDirectory(fileInfo.Directory.FullName);
                }

                long size = 0;
                string strLmd = string.Empty;
                // Resumes into the temp name RestoreItem used. Its size and last write time are
                // read before any new data is appended.
                string strDataFilePath = LastTempFilePath = (strPath + ".rpctemp");
                try
                {
                    FileInfo finfo = new System.IO.FileInfo(strDataFilePath);
                    size = finfo.Length;
                    // The invariant culture gives exactly the MM/dd/yyyy HH:mm:ss layout the hand
                    // parser below expects, so the finished file takes the temp file's write time
                    // from before this resume.
                    strLmd = finfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception ec)
                {
                    // A missing temp file makes Length throw, so 0 bytes are reported and strLmd
                    // stays empty.
                    size = 0;
                }

                TotalSizeForthisSession += size;


                byte[] arr = BitConverter.GetBytes(size);
                // Tells the peer how many bytes are already held; e.g. a 3 MB partial file sends
                // 3145728.
                SocketCommunication.GetInstance.Send(arr, 8, con, transfer);

                int initialLen = 0;
                bool bInitialLenEncrypt = false;

                if (!File.Exists(strDataFilePath))
                {
                    using (File.Create(strDataFilePath))
                    { }
                }
                System.IO.FileStream fw = new System.IO.FileStream(strDataFilePath, FileMode.Append, FileAccess.Write);
                // Acknowledgement mode for a resume comes from its own version check.
                bool isAck25Support = VersionCheckForAckAfter25ChunkForV2HResume();
                try
                {
                    int iTotalInitialLen = 0;
                    while (true)
                    {
                        byte[] lenarr = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref lenarr, 4, 0, con, transfer);
                        initialLen = BitConverter.ToInt32(lenarr, 0);
                        if (initialLen < 1)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("initialLen : " + initialLen + ", con : " + con);
                            if (initialLen == -50)
                            {
                                FileBrowser.cs.RPCFTLog.WriteLogFile("ResumeBackupV2H initialLen is -50 : " + con);
                                isProceed = false;
                            }
                            break;
                        }

                        if (App.m_iFTViewerVersion == 0)
                        {
                            App.m_iFTViewerVersion = int.Parse(m_Inifile.Read("Connected_Viewer_Version", "General Settings"));
                        }
                        if (MainWindow.RPC_FT_V_OSTYPE == 0)
                        {
                            string connectedOsVersion = m_Inifile.Read("Connected_Os_Version", "General Settings");
                            if (connectedOsVersion != null && !string.IsNullOrEmpty(connectedOsVersion))
                            {
                                MainWindow.RPC_FT_V_OSTYPE = int.Parse(connectedOsVersion);
                            }
                        }

                        iTotalInitialLen++;
                        ////to handle older viewers - 2x V2h code and VSSH
                        if (App.m_iFTViewerVersion >= 5 || MainWindow.RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk")
                        {
                            // Same rule as RestoreItem: a byte of value 68 after every 25th block
                            // when supported, otherwise after each block, and only for viewer
                            // version 5 or more, OS type 6 or Helpdesk.
                            if (isAck25Support)
                            {
                                if (iTotalInitialLen % 25 == 0)
                                {
                                    byte[] arrByte = new byte[1];
                                    arrByte[0] = System.Convert.ToByte(68);
                                    SocketCommunication.GetInstance.Send(arrByte, 1, con, transfer);
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, sent ack : " + con);
                                }
                            }
                            else
                            {
                                byte[] arrByte = new byte[1];
                                arrByte[0] = System.Convert.ToByte(68);
                                SocketCommunication.GetInstance.Send(arrByte, 1, con, transfer);
                            }
                        }
                        byte[] originallenarr = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref originallenarr, 4, 0, con, transfer);
                        int originallen = BitConverter.ToInt32(originallenarr, 0);

                        if (originallen < 1)
                        {
                            bInitialLenEncrypt = true;
                        }
                        else
                        {
                            bInitialLenEncrypt = false;
                        }
                        ////to handle older viewers - 2x V2h code and VSSH
                        if ((App.connType == 2 || App.connType == 4 || App.connType == 6))
                        {
                            // Here the unencrypted branch depends on connType 2, 4 or 6 alone, so
                            // a Mac viewer at version 8 or above, which RestoreItem routes to the
                            // unencrypted branch, goes to the decrypting branch when resuming.
                            if (!bInitialLenEncrypt)
                            {
                                byte[] arr1 = new byte[originallen];
                                SocketCommunication.GetInstance.Receive(ref arr1, originallen, 0, con, transfer);
                                byte[] arrDesCompressedData = compressTool.uncompressFileAndWriteToFile(arr1);

                                if (arrDesCompressedData.Length != 0 && fw != null)
                                {
                                    try
                                    {
                                        fw.Write(arrDesCompressedData, 0, arrDesCompressedData.Length);
                                    }
                                    catch (Exception e)
                                    {
                                        fw.Close();
                                        App.V2HPartialTransferFailure = true;
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot write the file at " + strPath + ".rpctemp\n e1 : " + e.Message);
                                        isProceed = false;
                                    }
                                }
                            }
                            else
                            {
                                byte[] bytes = new byte[initialLen];
                                SocketCommunication.GetInstance.Receive(ref bytes, initialLen, 0, con, transfer);

                                try
                                {
                                    fw.Write(bytes, 0, bytes.Length);
                                }
                                catch (Exception e)
                                {
                                    fw.Close();
                                    App.V2HPartialTransferFailure = true;
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot write the file at " + strDataFilePath + "\n e2 : " + e.Message);
                                    isProceed = false;
                                }
                            }
                        }
                        else
                        {
                            byte[] arrTotalDataLength = new byte[4];
                            SocketCommunication.GetInstance.Receive(ref arrTotalDataLength, 4, 0, con, transfer);
                            int iTotalDatalength = BitConverter.ToInt32(arrTotalDataLength, 0);

                            if (!bInitialLenEncrypt)
                            {
                                byte[] byteEncryptedval = new byte[iTotalDatalength];
                                SocketCommunication.GetInstance.Receive(ref byteEncryptedval, iTotalDatalength, 0, con, transfer);
                                byte[] desByteEncryptedData = encryptTool.DecryptData(byteEncryptedval);

                                byte[] arrDesCompressedData = compressTool.uncompressFileAndWriteToFile(desByteEncryptedData);

                                if (arrDesCompressedData.Length != 0 && fw != null)
                                {
                                    try
                                    {
                                        fw.Write(arrDesCompressedData, 0, arrDesCompressedData.Length);
                                    }
                                    catch (Exception e)
                                    {
                                        fw.Close();
                                        App.V2HPartialTransferFailure = true;
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot write the file at " + strDataFilePath + "\n e3 : " + e.Message);
                                        isProceed = false;
                                    }

                                }
                            }
                            else
                            {
                                byte[] bytes = new byte[iTotalDatalength];
                                SocketCommunication.GetInstance.Receive(ref bytes, iTotalDatalength, 0, con, transfer);

                                byte[] desEncryptedData = encryptTool.DecryptData(bytes);
                                try
                                {
                                    fw.Write(desEncryptedData, 0, desEncryptedData.Length);
                                }
                                catch (Exception e)
                                {
                                    fw.Close();
                                    App.V2HPartialTransferFailure = true;
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot write the file at " + strPath + ".rpctemp\n e4 : " + e.Message);
                                    isProceed = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The rethrown exception reaches the outermost catch, so the resume entry
                    // below is not cleared.
                    fw.Flush();
                    fw.Close();
                    fw = null;
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Exception in Restoreitem [" + strPath + "][ " + e.Message + "]");
                    throw e;
                }
                finally
                {
                    if (fw != null)
                    {
                        fw.Dispose();
                        fw.Close();
                        fw = null;
                    }
                }

                if (!isProceed)
                {
                    // Returning here keeps both the temp file and the resume entry for a later
                    // attempt.
                    return;
                }

                if (initialLen != -5)
                {
                    try
                    {
                        if (fw != null)
                        {
                            fw.Flush();
                            fw.Close();
                            fw = null;
                        }

                        if (File.Exists(strPath))
                        {
                            try
                            {
                                File.SetAttributes(strPath, System.IO.FileAttributes.Normal);
                                File.Delete(strPath);
                                Directory.Move(strDataFilePath, strPath);
                            }
                            catch (Exception e1)
                            {
                                FileBrowser.cs.RPCFTLog.WriteLogFile("File deletion failed [" + strPath + "]" + e1.ToString());

                                int s1 = strPath.LastIndexOf("\\");
                                string fileName = strPath.Substring(s1 + 1);
                                string newfilePath = strPath.Substring(0, s1) + "\\RPC" + fileName;
                                FileBrowser.cs.RPCFTLog.WriteLogFile("NewFilePath [" + newfilePath + "]");
                                Directory.Move(strDataFilePath, newfilePath);
                            }
                        }
                        else
                        {
                            Directory.Move(strDataFilePath, strPath);
                        }
                    }
                    catch (Exception e1)
                    {
                        // A failed rename returns before the date update and before the resume
                        // entry is cleared.
                        FileBrowser.cs.RPCFTLog.WriteLogFile("Exeception in renaming temp name for file at " + strPath + ": " + e1.ToString());
                        return;
                    }

                    try
                    {
                        try
                        {
                            // strDate = Jan 19 2020 4:53:54 PM has been changed to 01/19/2020 04:53:54
                            string[] date1 = strLmd.Split((char)47);
                            // strLmd was produced above in the same layout this parser expects. An
                            // empty strLmd, left by a missing temp file, fails both parses and is
                            // logged below.
                            string[] yrtime = date1[2].Split(null);

                            string[] YearAndTime = yrtime[1].Split((char)58);

                            DateTime result2 = new DateTime(Convert.ToInt32(yrtime[0]), Convert.ToInt32(date1[0]), Convert.ToInt32(date1[1]), Convert.ToInt32(YearAndTime[0]), Convert.ToInt32(YearAndTime[1]), Convert.ToInt32(YearAndTime[2]));
                            System.IO.File.SetLastWriteTime(strPath, result2);
                        }
                        catch (Exception e)
                        {
                            // strDate = Jan 19 2020 4:53:54
                            System.IO.File.SetLastWriteTime(strPath, Convert.ToDateTime(strLmd));
                        }
                    }
                    catch (Exception ex)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("last write for " + strPath + " couldnot be updated updated. Exception: " + ex.Message);
                    }

                    UpdateUI(BranoVo.Properties.strings.String_Filetransfercomplete);
                    // The transferred size is saved to the ini on both the completed path and the
                    // stopped path.
                    UpdateFTSizeInIni();
                }
                else
                {
                    try
                    {
                        if (File.Exists(strDataFilePath))
                        {
                            try
                            {
                                File.SetAttributes(strDataFilePath, System.IO.FileAttributes.Normal);
                                File.Delete(strDataFilePath);
                            }
                            catch (Exception e1)
                            {
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception while deleteing rpctemp file - 1 [" + strDataFilePath + "] [" + e1 + "]");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("Exception in deleting temp-file at " + strDataFilePath + "[" + e + "]");
                    }
                    UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                    UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                    UpdateFTSizeInIni();
                }

                // The entry is first overwritten with an empty value and then deleted, so a later
                // resume on this con finds no path and sends a zero length.
                if (con == 0)
                {
                    vars.WriteUnicode((App.viewerMacId + "_" + App.HostMacID + "_" + App.FTFileAccessIndex), "", "ResumePath");
                    vars.DeleteKey((App.viewerMacId + "_" + App.HostMacID + "_" + App.FTFileAccessIndex), "ResumePath");
                }
                else
                {
                    vars.WriteUnicode((App.viewerMacId + "_" + App.HostMacID + "_" + App.FTFileAccessIndex + "_Con2"), "", "ResumePath");
                    vars.DeleteKey((App.viewerMacId + "_" + App.HostMacID + "_" + App.FTFileAccessIndex + "_Con2"), "ResumePath");
                }                
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ ResumeBackupV2H, con : "+con+", ex: " + e);
            }
        }


        /// <summary>
        /// Strips the same characters the callers strip, resolves both paths with Path.GetFullPath
        /// (relative ones against the current directory), and compares them case-insensitively.
        /// E.g. with folder "D:\In": "D:\In\a.txt" is inside, while "D:\In\..\a.txt" resolves to
        /// "D:\a.txt" and "D:\Inbox\a.txt" does not start with "D:\In\", so both are outside. Any
        /// exception, including one from a null path, returns false.
        /// </summary>
        private static bool IsWithinFolder(string path, string folder)
        {
            try
            {
                string name = new string(path.Where(c => "\a\b\f\n\r\t\v\0/*?\"<>|".IndexOf(c) < 0).ToArray());
                string baseFolder = folder ?? string.Empty;
                // The trailing backslash makes the prefix test match whole folder names only, so a
                // sibling folder whose name merely begins the same way does not count as inside.
                if (!baseFolder.EndsWith("\\"))
                    baseFolder += "\\";
                string fullFolder = System.IO.Path.GetFullPath(baseFolder);
                if (!fullFolder.EndsWith("\\"))
                    fullFolder += "\\";
                string fullPath = System.IO.Path.GetFullPath(name);
                return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tests writing by creating a random-named file in dirPath with a 1-byte buffer and
        /// FileOptions.DeleteOnClose, so the file is removed as soon as the using block closes it.
        /// Returns true only if creation succeeded; any exception, such as a missing folder or
        /// denied access, is logged and gives false.
        /// </summary>
        public bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                using (FileStream fs = System.IO.File.Create(System.IO.Path.Combine(dirPath, System.IO.Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                { FileBrowser.cs.RPCFTLog.WriteLogFile("Dir: " + dirPath + " is writable"); }
                
                return true;
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ IsDirectoryWritable : " +e);
            }
            return false;
        }
    }
}
