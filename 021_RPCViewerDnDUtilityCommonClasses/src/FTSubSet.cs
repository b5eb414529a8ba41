/*
 * Uploads a list of local files and folders from the viewer to the connected host over the shared
 * SocketCommunication channel. DoUploadForDragAndDrop sends the start byte.
 * send_upload_list_info_to_hostForDragAndDrop then announces the source root and every item, and
 * get_upload_list_ack reads the host's reply, sorting files the host already has into a prompt set
 * and a skip set. upload_dataForDragAndDrop walks the list, asks the host to create folders and
 * calls upload_file per file. StartFileTransfer, or InitiateResumeBackupV2H after an interrupted
 * attempt, streams each file in framed chunks paced by host acknowledgements. Static App flags
 * carry stop, abort and socket-choice state, and per-file results collect as JSON text in
 * App.JsonArray, which is written out and handed to a background thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Globalization;
using System.Windows;
using System.Windows.Forms;
using System.Net.WebSockets;
using System.Linq;
using RPCViewer;
using MessageBox = System.Windows.Forms.MessageBox;
using Newtonsoft.Json;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// Holds the state of one viewer-to-host upload run: the item list, the source and destination
    /// roots from FTBase, the connection objects, and the prompt and skip sets built from the
    /// host's reply. Later methods read these sets, so the list exchange must finish before any
    /// file is sent.
    /// </summary>
    public class FTSubSet : FTBase
    {
        // Encrytion and Compression
        public AESEncryptionTool encryptTool = new AESEncryptionTool();
        /// <summary>
        /// Used only by SendChunkForProcessingWithCompression, which compresses each chunk before
        /// any encryption.
        /// </summary>
        public CompressionHelper compressTool = new CompressionHelper();

        // Socket Sending and communcation
        private Socket m_sock;
        /// <summary>
        /// Only one of m_sock and m_WebSock is set by the constructor. Chunk data itself goes
        /// through SocketCommunication.GetInstance; these two objects are only closed by
        /// ExecuteWithDelay before a retry.
        /// </summary>
        private RPCNinjaWebSocketClient m_WebSock;
        /// <summary>
        /// Size of the file last opened by StartFileTransfer. On a retry, upload_file compares it
        /// with the file's current size to decide between resuming and restarting.
        /// </summary>
        public long m_Size;
        /// <summary>
        /// Running byte count of the file StartFileTransfer is sending. InitiateResumeBackupV2H
        /// starts its own total from this value, and it is set back to 0 when a transfer's log
        /// entry is built or a resume ends.
        /// </summary>
        public int V2Htransfer_size;
        /// <summary>
        /// Used as a set of Windows-form paths that the host reported as present but with a
        /// different size or last-modified text, or that could not be read locally. upload_file
        /// asks the user before overwriting these.
        /// </summary>
        Dictionary<string, bool> excludedFileList = new Dictionary<string, bool>();
        /// <summary>
        /// Used as a set of Windows-form paths that the host reported with the same size and
        /// last-modified text as the local file. upload_file never sends these.
        /// </summary>
        Dictionary<string, bool> skipFileListV2H = new Dictionary<string, bool>();
        private MainWindow BInstance;
        /// <summary>
        /// Replaced in the constructor by the caller's list object, so the in-place Reverse in
        /// upload_dataForDragAndDrop is also seen by the caller.
        /// </summary>
        private List<string> m_ftList = new List<string>();
        private Stopwatch m_stopwatch;
        /// <summary>
        /// Maps each path to the index where it was first met in the upload loop. Duplicate paths
        /// keep their first index.
        /// </summary>
        Dictionary<string, int> V2HFileDict = new Dictionary<string, int>();
        /// <summary>
        /// Path of the file to resume on the next retry in upload_file. An empty string means no
        /// resume is pending and a retry sends nothing.
        /// </summary>
        public string strResumeFilePath = string.Empty;
        /// <summary>
        /// Last-write time recorded by StartFileTransfer, in "MM/dd/yyyy HH:mm:ss" text with the
        /// invariant culture. Compared verbatim on retry.
        /// </summary>
        public string m_strLMD = string.Empty;
        /// <summary>
        /// Set through the overwrite prompt's remember-all option. Once this or the skip flag is
        /// true, no further prompts appear for the rest of the run.
        /// </summary>
        public bool isRemAllChkdForOvrride_VTH = false;
        /// <summary>
        /// When true, upload_file marks every remaining file as not to be sent, including files
        /// that are not in excludedFileList.
        /// </summary>
        public bool isRemAllChkdForSkip_VTH = false;

        /// <summary>
        /// Takes the source and destination roots, the command type, the item list and one
        /// connection. The stopwatch and list are reference types, so this object and the caller
        /// share them.
        /// </summary>
        public FTSubSet(MainWindow BrowserInstance, ref Stopwatch stopwatch, string strSource_parent_path, string strDest_parent_path, ft_type nCommandType, ref List<string> ftList, Socket sock = null, RPCNinjaWebSocketClient WebSock = null)
        {
            this.BInstance = BrowserInstance;
            m_strSource_parent_path = strSource_parent_path;
            m_strDest_parent_path = strDest_parent_path;
            m_nCommandType = nCommandType;
            // This clears the field's own empty list from its initializer, before the caller's
            // list replaces it, so the caller's items are untouched.
            if (m_ftList != null)
            {
                m_ftList.Clear();
            }
            // A fresh dictionary per instance, so indexes from an earlier run are never reused.
            V2HFileDict = new Dictionary<string, int>();
            this.m_ftList = ftList;
            // When both connections are passed, only sock is kept and WebSock is ignored.
            if (sock != null)
            {
                m_sock = sock;
            }
            else if (WebSock != null)
            {
                m_WebSock = WebSock;
            }
            // Starting and stopping this stopwatch later also changes the caller's object, because
            // only the reference is stored.
            this.m_stopwatch = stopwatch;
        }

        //Entry point for file tansfer initiation for drag and drop from Viewer->Host
        public void DoUploadForDragAndDrop()
        {
            // The static direction flag is set before any byte is sent, so other code reading
            // MainWindow.ViewerToHost sees an upload in progress during the handshake.
            MainWindow.ViewerToHost = true;
            bool m_bRetry = false;
            int nRetryCount = 0;
            bool bCancelled = false;
            // The whole handshake repeats after a socket failure. Each retry resends the start
            // byte and the full list, because the host's view of the list is lost with the
            // connection.
            do
            { // do while retry

                //# Prepare to Request upload
                try
                {
                    // Entries from an earlier, failed attempt must not leak into this attempt's
                    // prompt decisions, so the set is emptied first.
                    excludedFileList.Clear();
                    byte[] bReq_Upload = new byte[1];
                    // The single start byte must precede the list, since the host reads the list
                    // only after it.
                    bReq_Upload[0] = 60;//Protocol.RPC_EXT_CMD_INIT_FILE_XFER
                    SocketCommunication.GetInstance.Send(bReq_Upload, 1, false);

                    // Returns 1 when the whole list was sent and 0 when App.stopFT cut it short.
                    // Zero goes to the cancel branch, so no data transfer starts.
                    int ctype = send_upload_list_info_to_hostForDragAndDrop();
                    if (ctype == 1)
                    {
                        // A 0 here means the host sent -5 inside a prompt list. That cancels the
                        // run before the total size is sent.
                        if (get_upload_list_ack() == 0)
                        {
                            bCancelled = true;
                            break;
                        }
                        ////# Send Transfered Set Size
                        byte[] bTotal_Upload_set_size = BitConverter.GetBytes(this.BInstance.TotalBackupSetSize);
                        SocketCommunication.GetInstance.Send(bTotal_Upload_set_size, 8, false);
                        RPCViewerDnDLog.WriteLogFile("Total Transffered set Size : [" + this.BInstance.TotalBackupSetSize.ToString() + "]");
                    }
                    else
                    {
                        //# Cancelled Upload 
                        bCancelled = true;
                        break;
                    }
                    // Reaching here means the handshake finished, so the retry state is cleared
                    // and the do-while exits.
                    m_bRetry = false;
                    nRetryCount = 0;
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // The connection is marked lost and checked before ExecuteWithDelay closes it,
                    // sleeps 5 seconds and asks for another pass. After 20 passes it aborts, and
                    // the break leaves the loop.
                    this.BInstance.Connectionestablished = false;
                    int nTrialCount = nRetryCount;
                    SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("@E DoUploadForDragAndDrop SocketException : " + ex.ToString());
                    if (ExecuteWithDelay(ref m_bRetry, ref nRetryCount) == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch (System.ObjectDisposedException ex)
                {
                    // A disposed socket is handled exactly like a socket error: another attempt
                    // after the delay, or a stop once the 20-attempt limit is reached.
                    this.BInstance.Connectionestablished = false;
                    int nTrialCount = nRetryCount;
                    SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("@E DoUploadForDragAndDrop Exception : " + ex.ToString());
                    if (ExecuteWithDelay(ref m_bRetry, ref nRetryCount) == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch (Exception)
                {
                    // Any other failure aborts the whole transfer at once with no retry.
                    // bCancelled keeps upload_dataForDragAndDrop from running.
                    App.abortFT = true;
                    bCancelled = true;
                    break;
                }
            }//do while retry
            while (m_bRetry);
            //# Start uploading selected data
            if (bCancelled == false)
                upload_dataForDragAndDrop(ref m_stopwatch);
        }

        /// <summary>
        /// Returns false while fewer than 20 retries were used: it increments the count, sets
        /// Retry, closes whichever connection object exists and blocks the calling thread for 5000
        /// ms. Starting from 0, that allows 20 retries, about 100 seconds of waiting. On the call
        /// that finds the count at 20, it sets App.abortFT, closes the connections, logs, shows an
        /// error and returns true. That branch leaves Retry as it was, so callers must break out
        /// themselves when it returns true.
        /// </summary>
        private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
        {
            if (nRetryCount < 20)
            {
                nRetryCount++;
                Retry = true;
                if (m_sock != null)
                {
                    m_sock.Close();
                }
                if (m_WebSock != null)
                {
                    m_WebSock.CloseConnection();
                }
                // Thread.Sleep blocks whatever thread runs the transfer for the full 5 seconds
                // before the caller loops again.
                Thread.Sleep(5000);
                return false;
            }
            else
            {
                App.abortFT = true;
                if (m_sock != null)
                {
                    m_sock.Close();
                }
                if (m_WebSock != null)
                {
                    m_WebSock.CloseConnection();
                }

                RPCViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");
                // The message goes through BInstance, which shows it in the main window after the
                // transfer gives up.
                this.BInstance.UpdateDnDnCnPErrorMessage("Unable to copy file.Try again.");
                return true;
            }
        }

        #region Data Transfer

        /////////////////////////////////////////// Functions for Viewer to Host - Drag and Drop /////////////////////////////////////

        //Send List of file to host for uploading
        public int send_upload_list_info_to_hostForDragAndDrop()
        {
            // Status of Function, returns 1 if success else 0 
            int nRet = 1;
            // Wire layout sent here: the 4-byte length and UTF-8 bytes of the source root, then
            // for each item its 4-byte length and UTF-8 full path. When
            // App.CheckForInsufficientSpace is set, each item also carries an 8-byte size, a
            // 4-byte date-text length and the date text. A final 4-byte 0 ends the list, or -5
            // when stopped. All lengths are byte counts in the machine's byte order.
            int nLength = 0;
            if (App.IsHostLinux == true)
            {
                // For Linux hosts a trailing backslash is removed, so "C:\Data\" is sent as
                // "C:\Data". The field itself changes, so later Substring calls on item paths use
                // the trimmed length.
                m_strSource_parent_path = m_strSource_parent_path.TrimEnd('\\');
            }
            byte[] srce_path = Encoding.UTF8.GetBytes(m_strSource_parent_path);

            // The length prefix counts UTF-8 bytes, not characters: a path with one accented
            // letter is one byte longer than its character count.
            int nSrcLen = srce_path.Length;
            byte[] nSrc_Path_len = BitConverter.GetBytes(nSrcLen);
            if (App.TestingLogEnable == true)
            {
                RPCViewerDnDLog.WriteLogFile("source len: " + nSrcLen.ToString());
            }
            //# Send List of Source Length To Host
            SocketCommunication.GetInstance.Send(nSrc_Path_len, 4, false);
            //# Send List of Source To Host
            SocketCommunication.GetInstance.Send(srce_path, nSrcLen, false);

            if (App.TestingLogEnable == true)
            {
                RPCViewerDnDLog.WriteLogFile("source path: " + m_strSource_parent_path);
            }

            // Items are sent as full local paths, not relative to the root. get_upload_list_ack
            // later matches the host's answers against these same full paths.
            foreach (string strItem in m_ftList)
            {
                string strFileName = string.Empty;
                strFileName = strItem;

                //# If Uoloading stop is set,Stop uploading list to Host
                if (App.stopFT == true)
                    break;
                // The stop flag is checked before each item is sent. Items already sent stay sent,
                // and the list is then closed with -5 instead of 0.
                byte[] bToken = Encoding.UTF8.GetBytes(strFileName);
                nLength = bToken.Length;
                //# Send current uploaded source name's length to Host
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nLength), 4, false);
                //# Send current uploaded source name info to Host
                SocketCommunication.GetInstance.Send(bToken, nLength, false);
                if (App.CheckForInsufficientSpace == true)
                {
                    if (App.TestingLogEnable == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("CheckForInsufficientSpace enter");
                    }
                    // Files report their real length and last-write text. Directories send size 0
                    // and the text "0", so the host reads the same three fields for every item.
                    if (!System.IO.Directory.Exists(strItem))
                    {
                        FileInfo fileInf = new FileInfo(strItem);
                        long nFilelen = fileInf.Length;
                        // The fixed format and invariant culture make the text identical to what
                        // get_upload_list_ack and upload_file build, so the host and later retries
                        // can compare it as plain text.
                        string lastModified = fileInf.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                        byte[] bSize = BitConverter.GetBytes(nFilelen);
                        byte[] bLMD = Encoding.UTF8.GetBytes(lastModified);
                        int nItemLen = bLMD.Length;
                        byte[] byLen = BitConverter.GetBytes(nItemLen);
                        //Send SIZE 8 Bytes
                        SocketCommunication.GetInstance.Send(bSize, 8, false);
                        //Send LMD Size 4 Bytes
                        SocketCommunication.GetInstance.Send(byLen, 4, false);
                        //Send LMD
                        SocketCommunication.GetInstance.Send(bLMD, nItemLen, false);
                    }
                    else
                    {
                        long nFilelen = 0;
                        string lastModified = "0";

                        byte[] bSize = BitConverter.GetBytes(nFilelen);
                        byte[] bLMD = Encoding.UTF8.GetBytes(lastModified);
                        int nItemLen = bLMD.Length;
                        byte[] byLen = BitConverter.GetBytes(nItemLen);
                        //Send SIZE 8 Bytes
                        SocketCommunication.GetInstance.Send(bSize, 8, false);
                        //Send LMD Size 4 Bytes
                        SocketCommunication.GetInstance.Send(byLen, 4, false);
                        //Send LMD
                        SocketCommunication.GetInstance.Send(bLMD, nItemLen, false);
                    }
                }
            }
            // The end marker tells the host whether the list is complete. With -5 the method also
            // returns 0, which DoUploadForDragAndDrop treats as a cancel.
            if (App.stopFT == false)
            {
                nLength = 0;
            }
            else
            {
                nLength = -5;
                nRet = 0;
            }
            //# Send end of list info to Host
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nLength), 4, false);

            return nRet;
        }

        //Get acknowledgement from host for the list of file to transfer
        public int get_upload_list_ack()
        {
            // Reads 4-byte codes from the host until code 19 arrives. Code 18 is followed by a
            // list of files the host already has, code 48 is only logged and any other code is
            // ignored. Returns 1 unless -5 appears inside an 18 list, in which case it returns 0
            // at once without reading anything more.
            RPCViewerDnDLog.WriteLogFile("get_upload_list_ack - start");
            // Status of Function, returns 1 if success else 0 
            int nRet = 1;
            int nAckType = 0;
            // The host may send several codes, including several 18 lists, before 19, so reading
            // continues until 19.
            do
            {
                nAckType = -1;
                byte[] bProtocol = new byte[4];

                //# Recieve Acknowledgement
                SocketCommunication.GetInstance.Receive(ref bProtocol, 4, 0, false);
                nAckType = BitConverter.ToInt32(bProtocol, 0);
                RPCViewerDnDLog.WriteLogFile("Ack type : [" + nAckType + "]");
                switch (nAckType)
                {
                    case 18/*Protocol.RPC_FT_CMD_FILEINFO_PROMPT*/:
                        {
                            // Each 18 list rebuilds both sets from scratch. A second list replaces
                            // the first rather than adding to it.
                            excludedFileList.Clear();
                            skipFileListV2H.Clear();
                            int nTokenLenSkip = 0;
                            byte[] bLengthSkip = new byte[4];
                            // Each entry has a 4-byte name length, the UTF-8 name, an 8-byte size,
                            // a 4-byte date-text length and the date text. A length of 0 or any
                            // negative value other than -5 ends the list.
                            do
                            {
                                SocketCommunication.GetInstance.Receive(ref bLengthSkip, 4, 0, false);
                                nTokenLenSkip = BitConverter.ToInt32(bLengthSkip, 0);
                                // A -5 length sets App.H2VStop and returns 0 immediately, so the
                                // trailing status byte below is not read on this path.
                                if (nTokenLenSkip == -5)
                                {
                                    App.H2VStop = true;
                                    nRet = 0;
                                    return nRet;
                                }

                                //# Receive each file name in the list
                                if (nTokenLenSkip > 0)
                                {
                                    byte[] bTokenSkip = new byte[nTokenLenSkip];
                                    SocketCommunication.GetInstance.Receive(ref bTokenSkip, nTokenLenSkip, 0, false);
                                    // The host's path is passed through BInstance.WindowsPath so
                                    // that it matches the local full paths that upload_file looks
                                    // up in the two sets.
                                    string sample = Encoding.UTF8.GetString(bTokenSkip, 0, nTokenLenSkip);
                                    String ConvertedSample = String.Copy(sample);
                                    ConvertedSample = BInstance.WindowsPath(ConvertedSample);
                                    byte[] bSizeSkip = new byte[8];
                                    SocketCommunication.GetInstance.Receive(ref bSizeSkip, 8, 0, false);
                                    long nFileSizeSkip = BitConverter.ToInt64(bSizeSkip, 0);
                                    //Receive LMD Length
                                    byte[] bLMDLenSkip = new byte[4];
                                    SocketCommunication.GetInstance.Receive(ref bLMDLenSkip, 4, 0, false);
                                    int nLmdLenSkip = BitConverter.ToInt32(bLMDLenSkip, 0);
                                    byte[] bLMDSkip = new byte[nLmdLenSkip];
                                    SocketCommunication.GetInstance.Receive(ref bLMDSkip, nLmdLenSkip, 0, false);
                                    string strLMDSkip = Encoding.UTF8.GetString(bLMDSkip, 0, nLmdLenSkip);
                                    // Directories named by the host are read off the wire but go
                                    // into neither set, so folder creation proceeds as usual.
                                    if (!System.IO.Directory.Exists(ConvertedSample))
                                    {
                                        try
                                        {
                                            FileInfo fileInf = new FileInfo(ConvertedSample);
                                            long nFilelen = fileInf.Length;
                                            string lastModified = fileInf.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                            // Both size and date text must match to skip the file.
                                            // For example, a local 2048-byte file with the same
                                            // date text as the host's 2048-byte copy is skipped.
                                            // If the host reports 4096 bytes instead, the file
                                            // goes to the prompt set.
                                            if (nFilelen == nFileSizeSkip && lastModified.Trim() == strLMDSkip.Trim())
                                            {
                                                if (!skipFileListV2H.ContainsKey(ConvertedSample))
                                                {
                                                    skipFileListV2H.Add(ConvertedSample, true);
                                                }
                                            }
                                            else
                                            {
                                                if (!excludedFileList.ContainsKey(ConvertedSample))
                                                {
                                                    excludedFileList.Add(ConvertedSample, true);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // If the local file can't be read, it lands in the
                                            // prompt set rather than the skip set, so the user
                                            // decides instead of the file being silently skipped.
                                            if (!excludedFileList.ContainsKey(ConvertedSample))
                                                excludedFileList.Add(ConvertedSample, true);
                                            RPCViewerDnDLog.WriteLogFile("exception comparing files: " + ex.ToString());
                                        }
                                    }
                                }
                            } while (nTokenLenSkip > 0);
                        }
                        break;
                    // Code 48 changes no state; the loop simply reads the next code.
                    case 48:
                        {
                            if (App.TestingLogEnable == true)
                            {
                                RPCViewerDnDLog.WriteLogFile("Received RPC_FT_CMD_SKIPITEM!!");
                            }
                        }
                        break;
                    case 19/*Protocol.RPC_FT_CMD_UPLOAD_ACK_END*/:
                        {
                            RPCViewerDnDLog.WriteLogFile("Received RPC_FT_CMD_UPLOAD_ACK_END!!");
                        }
                        break;
                }
            } while (nAckType != 19/*Protocol.RPC_FT_CMD_UPLOAD_ACK_END*/);
            // After code 19, one more byte is read only when the space check is on and
            // App.V2HDestPerIssue is false. A 0 byte sets App.abortInsufficientSpace, but this
            // method still returns 1.
            if (App.CheckForInsufficientSpace == true && App.V2HDestPerIssue == false)
            {
                byte[] bReceivedInfo = new byte[1];
                SocketCommunication.GetInstance.Receive(ref bReceivedInfo, 1, 0, false);
                if (bReceivedInfo[0] == 0)
                {
                    App.abortInsufficientSpace = true;
                }
            }
            return nRet;
        }

        //Uploading the files using file chunk. Creates folder on Host if any folder sent.
        public void upload_dataForDragAndDrop(ref Stopwatch stopwatch)
        {
            // Sends every item in list order. A folder item makes the host create the folder; a
            // file item goes to upload_file. Afterwards the method posts collected JSON log
            // entries and sends the end-of-loop byte. The socket-choice flags are set at the start
            // and restored at the end.
            RPCViewerDnDLog.WriteLogFile("Starting fT for DnD");
            RPCViewerDnDLog.WriteLogFile("Count = " + m_ftList.Count);
            // The list is reversed and then walked from the last index down, which visits items in
            // their original order. For example, [A,B,C] becomes [C,B,A], and i runs 2,1,0,
            // visiting A, B, C.
            m_ftList.Reverse();
            // With UDP enabled, the UDP socket is marked busy and the web socket free, and the
            // reverse otherwise. Both flags are reset after the loop.
            if (App.IsEnableUdpConnection == true)
            {
                App.IsUdpConnection = true;
                App.IsWebSocket1Free = true;
                App.IsUdpSocket1Free = false;
            }
            else
            {
                App.IsWebSocket1Free = false;
                App.IsUdpSocket1Free = true;
            }
            int i = m_ftList.Count - 1;
            for (; i >= 0; i--)
            {
                // A path that appears twice keeps the index of its first visit.
                if (V2HFileDict.ContainsKey(m_ftList[i]) == false)
                {
                    V2HFileDict.Add(m_ftList[i], i);
                }

                // A directory item only asks the host to create the folder. Files inside it are
                // sent only if they appear as their own items.
                if (Directory.Exists(m_ftList[i]) == true)
                {
                    // Folders are created for non-Mac hosts, for Mac hosts that pass the
                    // acknowledgement version check, or when MainWindow.RPC_FT_H_OSTYPE is 7. For
                    // other Mac hosts, folder creation is skipped and logged.
                    if (App.ISHostMAC == false || (App.ISHostMAC == true && MainWindow.VersionCheckForAckFix() >= 0) || MainWindow.RPC_FT_H_OSTYPE == 7)
                    {
                        bool retryOne = false;
                        int nRetryCountOne = 0;

                        do
                        {
                            try
                            {
                                // Each item must start with the source root. With root "C:\Data"
                                // and item "C:\Data\Photos\Trip", this yields "\Photos\Trip", and
                                // the trim then gives "Photos\Trip".
                                string strPartialName = m_ftList[i].Substring(m_strSource_parent_path.Length);
                                string tempItem = String.Empty;
                                RPCViewerDnDLog.WriteLogFile("strPartialName = " + strPartialName);
                                if (strPartialName.StartsWith("\\"))
                                    strPartialName = strPartialName.TrimStart('\\');

                                tempItem = strPartialName;
                                RPCViewerDnDLog.WriteLogFile("TempITem = " + tempItem);
                                // A refused folder is only logged. The loop goes on, and files
                                // that should land in it are still attempted.
                                if (RemoteNewFolderForAsyncForDragAndDrop(tempItem) == false)
                                {
                                    RPCViewerDnDLog.WriteLogFile("Creating folder at " + tempItem + " failed");
                                }
                                retryOne = false;
                                nRetryCountOne = 0;
                            }
                            catch (Exception ex)
                            {
                                // Any exception while creating the folder is treated as a lost
                                // connection and retried through ExecuteWithDelay, up to 20 times.
                                // After that, abortFT ends the loop.
                                BInstance.Connectionestablished = false;
                                bool bIsConnected = SocketCommunication.GetInstance.CheckIfConnected();
                                RPCViewerDnDLog.WriteLogFile("@E upload_dataForDragAndDrop Exception : " + ex.ToString());
                                RPCViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bIsConnected.ToString());
                                if (ExecuteWithDelay(ref retryOne, ref nRetryCountOne) == true)
                                    break;
                            }
                        }
                        while (retryOne == true);
                        // The continue skips the file branch for directories; stop or abort ends
                        // the whole loop first.
                        if (App.stopFT == true)
                        {
                            break;
                        }
                        if (App.abortFT == true)
                            break;
                        continue;
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("Connected MAC host machine : Ignoring Empty / Access denied folder creation");
                    }
                }
                else
                {
                    if (App.TestingLogEnable == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("File: " + m_ftList[i]);
                    }
                    // i is passed by reference and handed on to InitiateResumeBackupV2H, which
                    // does not change it here, so the loop index stays as set by the for
                    // statement.
                    upload_file(m_ftList[i], ref stopwatch, ref i);
                    // A stop or abort raised during a file ends the loop, so the remaining items
                    // are not sent.
                    if ((App.stopFT == true) || (App.abortFT == true))
                    {
                        break;
                    }
                }
            }

            // Add JSON to be Posted if Any Files to Send
            if (BInstance.VersionCheckFor_WEBAPI() && App.JsonArray.Count != 0)
            {
                // Collected entries are copied and joined into one JSON array. For example,
                // {"a":1} and {"b":2} become [{"a":1},{"b":2}], and TrimEnd removes the trailing
                // comma.
                List<string> JsonObjectArray = new List<string>(App.JsonArray);
                BInstance.V2HAPILOgCount = BInstance.V2HAPILOgCount + 1;
                RPCViewerDnDLog.WriteLogFile("API LOG Thread Count " + BInstance.V2HAPILOgCount);
                string finalJson = "[";
                foreach (string str in JsonObjectArray)
                {
                    finalJson = finalJson + str + ",";
                }
                finalJson = finalJson.TrimEnd(',') + "]";


                // The directory comes from Path.INI and is joined to the file name with no
                // separator added. The stored value must therefore end with a path separator.
                IniFile myini = new IniFile("Path.INI");
                string Path = myini.Read("path", "Path");

                // Each run writes a new file named with four characters from
                // RPCConstants.RandomString plus "_ft.json".
                string randompath = RPCConstants.RandomString(4) + "_ft.json";

                string fileLocation = Path + randompath;
                System.IO.File.WriteAllText(fileLocation, finalJson);

                string threadname = "LOgAPI" + BInstance.V2HAPILOgCount;


                // The posting runs on its own STA thread with the file path as its argument, so
                // the upload thread does not wait for it. The thread is stored in
                // StartFTLOgAPIDict under "LOgAPI" plus the incremented counter.
                System.Threading.Thread backgroundThreadfor_LOg = new System.Threading.Thread(BInstance.V2HStartFTLOgAPI);
                backgroundThreadfor_LOg.SetApartmentState(ApartmentState.STA);
                backgroundThreadfor_LOg.Start(fileLocation);

                // The shared array is emptied only after the copy was taken and written, so the
                // next run starts with no old entries.
                App.JsonArray.Clear();
                BInstance.StartFTLOgAPIDict.Add(threadname, backgroundThreadfor_LOg);
            }


            try
            {
                // The end-of-loop byte 53 is sent only when the run was not aborted. A send
                // failure here is logged and otherwise ignored.
                if (App.abortFT == false)
                {
                    byte[] byLoopComplete = new byte[1];
                    byLoopComplete[0] = 53;//RPC_FT_CMD_TX_SKIPFILETRANS_LOOP_END = 53, //CMS
                    SocketCommunication.GetInstance.Send(byLoopComplete, 1, false);
                    RPCViewerDnDLog.WriteLogFile("protocol 53 Send ");
                }

            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Could not send Loop Complete to host");
            }
            // Returns the socket-choice flags to web socket busy, UDP free, whichever branch was
            // taken at the start.
            App.IsUdpSocket1Free = true;
            App.IsWebSocket1Free = false;
        }

        /// <summary>
        /// Sends one file if it exists and is not to be skipped. The first attempt sends byte 17
        /// and a full transfer. When a transfer reports a UDP switch or throws, the path is kept in
        /// strResumeFilePath and the loop tries again: byte 35 with a resume if the file is
        /// unchanged, otherwise 17 with a full restart. BInstance.V2H2KStartFTLOgAPI runs after
        /// every existing file, whether or not it was sent.
        /// </summary>
        public void upload_file(string strPath, ref Stopwatch stopwatch, ref int item)
        {
            bool bOverride;
            // A path that no longer exists is ignored entirely, with no bytes sent and no log
            // call.
            if (System.IO.File.Exists(strPath) == true)
            {
                bool fileExits = false;
                bOverride = true;
                // TryGetValue leaves the flag false when the path is absent, so files not in the
                // prompt set are sent without asking.
                excludedFileList.TryGetValue(strPath, out fileExits);
                // The prompt runs on the UI thread through Dispatcher.Invoke, and the transfer
                // thread waits for the answer. A false result means do not overwrite. The call may
                // also set either remember-all field through its ref arguments.
                if (fileExits && !isRemAllChkdForSkip_VTH && !isRemAllChkdForOvrride_VTH)
                {
                    this.BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() => {
                        if (!CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, strPath + " exists in Remote Computer. Do you want to overwrite the existing file?", ref isRemAllChkdForOvrride_VTH, ref isRemAllChkdForSkip_VTH, 3, "RemotePC"))
                        {
                            bOverride = false;
                        }
                    }));
                }
                // Checked after the prompt, so choosing remember-all with skip takes effect for
                // this file immediately.
                if (isRemAllChkdForSkip_VTH)
                {
                    bOverride = false;
                }
                fileExits = false;
                // Files the host already holds with identical size and date text are never sent.
                skipFileListV2H.TryGetValue(strPath, out fileExits);
                if (fileExits)
                {
                    bOverride = false;
                    #region Updating status as skipped
                    try
                    {
                        FileInfo fileInf = new FileInfo(strPath);
                        long nFilelen = fileInf.Length;
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("Exception updating status for skipped file: " + ex.ToString());
                    }
                    #endregion
                }
                // A pending request to switch to UDP is consumed here, before the file starts, by
                // flipping the socket-choice flags.
                if (App.bSwitchToUdp == true)
                {
                    App.bSwitchToUdp = false;
                    App.IsEnableUdpConnection = true;
                    App.IsUdpConnection = true;
                    App.IsUdpSocket1Free = false;
                    App.IsWebSocket1Free = true;
                    RPCViewerDnDLog.WriteLogFile("Switch to UDP upload file 1");
                }
                // Sending needs both permission to overwrite and no stop request; otherwise only
                // the log call below runs.
                if (bOverride == true && App.stopFT == false)
                {
                    bool retryOne = false;
                    int nRetryCountOne = 0;
                    if (App.abortFT == false)
                    {
                        nRetryCountOne = 0;
                        do
                        {
                            try
                            {
                                bool bRet = true;
                                if (retryOne == true)
                                {
                                    // If no resume path is recorded on a retry, bRet stays true
                                    // and the loop ends without sending anything for this file.
                                    if (this.strResumeFilePath != string.Empty)
                                    {
                                        FileInfo fileInf = new FileInfo(this.strResumeFilePath);
                                        long nFilelen = fileInf.Length;
                                        string lastModified = fileInf.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                                        // The size and date recorded when the transfer began must
                                        // match the file now. If the file grew from 120000 to
                                        // 130000 bytes, it is restarted with 17 instead of
                                        // resumed.
                                        if (this.m_strLMD == lastModified && this.m_Size == nFilelen)
                                        {
                                            byte[] byDoResume = new byte[1];
                                            byDoResume[0] = 35;
                                            RPCViewerDnDLog.WriteLogFile("Sending 35 Protocol with resume ");
                                            // Byte 35 precedes the resume, which then reads the
                                            // host's name and offset.
                                            SocketCommunication.GetInstance.Send(byDoResume, 1, true);

                                            // The general catch below stops the stopwatch, so it
                                            // is started again only if it is not running.
                                            if (stopwatch.IsRunning == false)
                                            {
                                                stopwatch.Start();
                                            }
                                            bRet = InitiateResumeBackupV2H(ref stopwatch, ref item);
                                        }
                                        else
                                        {
                                            RPCViewerDnDLog.WriteLogFile(this.strResumeFilePath + " was changed at the Viewer.");
                                            byte[] byDoResume = new byte[1];
                                            byDoResume[0] = 17;
                                            RPCViewerDnDLog.WriteLogFile("Sending 17 Protocol with resume ");
                                            SocketCommunication.GetInstance.Send(byDoResume, 1, true);
                                            // The resume path is cleared before a full restart, so
                                            // a later failure records the path afresh.
                                            strResumeFilePath = string.Empty;
                                            bRet = StartFileTransfer(strPath, ref stopwatch);
                                        }
                                    }
                                }
                                else
                                {
                                    if (App.TestingLogEnable == true)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("Sending 17 Protocol");
                                    }
                                    byte[] byDoUpload = new byte[1];
                                    byDoUpload[0] = 17;
                                    SocketCommunication.GetInstance.Send(byDoUpload, 1, true);
                                    strResumeFilePath = string.Empty;
                                    bRet = StartFileTransfer(strPath, ref stopwatch);
                                }
                                if (bRet == true)
                                {
                                    retryOne = false;
                                    nRetryCountOne = 0;
                                }
                                else
                                {
                                    // A false result comes from the -50 switch branch of either
                                    // transfer method, or from the general catch in
                                    // InitiateResumeBackupV2H. The file is then marked for resume
                                    // and the flags move to UDP.
                                    retryOne = true;
                                    App.IsEnableUdpConnection = true;
                                    App.IsUdpConnection = true;
                                    App.IsUdpSocket1Free = false;
                                    App.IsWebSocket1Free = true;
                                    this.strResumeFilePath = strPath;
                                    Thread.Sleep(100);
                                    RPCViewerDnDLog.WriteLogFile("Switch to UDP upload file con 0 2");
                                    byte[] byUpdateFaster = new byte[1];
                                    byUpdateFaster[0] = 172;
                                    // Byte 172 is followed by a wait for a 4-byte reply whose
                                    // value is not checked. The loop then retries with retryOne
                                    // true.
                                    SocketCommunication.GetInstance.Send(byUpdateFaster, 1, false);
                                    byte[] byConfirm = new byte[4];
                                    RPCViewerDnDLog.WriteLogFile("Waiting for ack from host (V2H) switch to udp");
                                    SocketCommunication.GetInstance.Receive(ref byConfirm, 4, -1, false);
                                    RPCViewerDnDLog.WriteLogFile("Received for ack from host (V2H) switch to udp");
                                }
                            }
                            catch (System.Threading.ThreadAbortException)
                            {
                                //Do Nothing
                            }
                            catch (Exception ex)
                            {
                                // The path is recorded for resume and the stopwatch stopped before
                                // ExecuteWithDelay runs. When it gives up and returns true, the
                                // break happens before the error is logged.
                                this.strResumeFilePath = strPath;
                                if (stopwatch.IsRunning)
                                {
                                    stopwatch.Stop();
                                }
                                this.BInstance.Connectionestablished = false;
                                if (ExecuteWithDelay(ref retryOne, ref nRetryCountOne) == true)
                                    break;
                                RPCViewerDnDLog.WriteLogFile("ResumeFile backup filepath " + this.strResumeFilePath);
                                bool bIsConnected = SocketCommunication.GetInstance.CheckIfConnected();
                                RPCViewerDnDLog.WriteLogFile("@E upload_file Exception : " + ex.ToString());
                                if (App.TestingLogEnable == true)
                                {
                                    RPCViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bIsConnected.ToString());
                                }
                            }
                        }
                        while (retryOne == true);
                    }
                }
                // Runs for every existing file, whether it was sent, skipped or declined at the
                // prompt.
                BInstance.V2H2KStartFTLOgAPI();
            }
        }

        //Requests creation of a folder on the host
        private bool RemoteNewFolderForAsyncForDragAndDrop(string folderName)
        {
            // The command byte depends on the acknowledgement version check: 1 when it is 0 or
            // above, otherwise 62. The byte is followed by a 4-byte UTF-8 length and the name, and
            // a 4-byte reply of 11 counts as created.
            byte[] mkdirCmd = new byte[1];
            if (MainWindow.VersionCheckForAckFix() >= 0)
                mkdirCmd[0] = 1;// RPC_FT_UPLOAD_DIR = 1,
            else
                mkdirCmd[0] = 62;//RPC_FT_UPLOAD_DIR_NEW

            byte[] folename = Encoding.UTF8.GetBytes(folderName);
            int folennameSize = folename.Length;
            SocketCommunication.GetInstance.Send(mkdirCmd, 1, true);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(folennameSize), 4, true);
            SocketCommunication.GetInstance.Send(folename, folennameSize, true);
            var funcParams = new object[] { null, this.m_sock, 4 };

            byte[] mkdirAck = new byte[4];
            funcParams[0] = mkdirAck;
            funcParams[1] = this.m_sock;
            funcParams[2] = 4;
            // The reply is read synchronously. A missing reply blocks here, and a socket error
            // propagates to the caller's retry loop.
            SocketCommunication.GetInstance.Receive(ref mkdirAck, 4, 0, true);
            if (BitConverter.ToInt32(mkdirAck, 0) == 11)
            {
                return true;
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("Folder creation faile...." + folderName);
                return false;
            }
        }
       
        //Handles nitty gritties of sending file to host, manages condition if host is non-compliant
        private bool StartFileTransfer(string strSourceFilePath, ref Stopwatch stopwatch)
        {
            // Sends a header, then the file in chunks, then a 4-byte end status of 0, or -5 when
            // stopped. The header is a 4-byte name length, the name and an 8-byte size, plus a
            // date-text length and the date text for Linux hosts. Returns true on completion, on
            // an empty file or on a read failure. Returns false when a UDP switch is requested.
            // Other exceptions are logged to App.JsonArray and rethrown to upload_file.
            bool bRet = true;
            int nBufferSize = BInstance.GetBufferSize();
            bool bExtVal = false;
            int totalMB = 0;
            V2Htransfer_size = 0;
            int blockCount = 0;
            string strTargetFile = string.Empty;
            // For plain copies the target is the destination root plus the relative path. With
            // root "C:\Data", destination "D:\In" and file "C:\Data\a\b.txt", the target is
            // "D:\In\a\b.txt". In drag-and-drop or copy-and-paste modes, the full source path is
            // sent unchanged.
            if (App.dragAndDrop == false && App.CopyAndPaste == false && App.H2VCopyAndPaste == false)
            {
                string strPartialName = strSourceFilePath.Substring(m_strSource_parent_path.Length);
                if (strPartialName.StartsWith("\\"))
                    strPartialName = strPartialName.TrimStart('\\');

                if (m_strDest_parent_path.EndsWith("\\"))
                    strTargetFile = m_strDest_parent_path + strPartialName;
                else
                    strTargetFile = m_strDest_parent_path + "\\" + strPartialName;
            }
            else
            {
                if (App.TestingLogEnable == true)
                {
                    RPCViewerDnDLog.WriteLogFile("DnD path: " + strSourceFilePath);
                }
                strTargetFile = strSourceFilePath;
            }

            if (App.TestingLogEnable == true)
            {
                RPCViewerDnDLog.WriteLogFile("path: " + strTargetFile);
            }


            string strFileEXT = System.IO.Path.GetExtension(strSourceFilePath);
            // EXCLUDE_EXTN is searched for the extension followed by "|", so an entry written as
            // ".zip|" matches a .zip file. Matching files skip compression.
            bExtVal = RPCConstants.EXCLUDE_EXTN.Contains(strFileEXT + "|");

            if (App.TestingLogEnable == true)
            {
                RPCViewerDnDLog.WriteLogFile(" strSourceFilePath for FileInfo :  " + strSourceFilePath);
            }
            FileInfo fileInf = new FileInfo(strSourceFilePath);
            // Size and date are saved in fields so that upload_file can tell on a retry whether
            // the file changed since this attempt.
            long nFilelen = this.m_Size = fileInf.Length;
            string lastModified = this.m_strLMD = fileInf.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            byte[] bFileName = Encoding.UTF8.GetBytes(strTargetFile);
            int nLength = bFileName.Length;
            byte[] byte_Filenamelen = BitConverter.GetBytes(nLength);
            if (App.TestingLogEnable == true)
            {
                RPCViewerDnDLog.WriteLogFile(" FilePath  [" + strTargetFile + "]");
            }
            byte[] bSize = BitConverter.GetBytes(nFilelen);
            byte[] bLMD = Encoding.UTF8.GetBytes(lastModified);
            int nItemLen = bLMD.Length;
            byte[] byLen = BitConverter.GetBytes(nItemLen);
            try
            {
                // Three version checks pick how chunks are acknowledged. With blockTransfer, the
                // waits are delegated to BInstance. Otherwise a negative ack means no per-chunk
                // reads, isAckAfter25Chunk means one 1-byte read after every 25th chunk, and the
                // default is one byte after every chunk.
                int ack = MainWindow.VersionCheckForAckFix();
                bool isAckAfter25Chunk = BInstance.VersionCheckForAckAfter25Chunk();
                bool blockTransfer = BInstance.VersionCheckForBigChunkTransfer();
                int ackcounter = 0;
                int checkwait = 1;
                int count = 3;
                Stopwatch ackWatch = new Stopwatch();

                // FileShare.ReadWrite lets the file be read even while another program has it open
                // for writing.
                FileStream fileStream = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The buffer is never larger than the file. With a 51200-byte buffer and a
                // 3000-byte file, it holds 3000 bytes, and the first chunk is sent at its exact
                // length.
                long n_buffer_size = Math.Min((long)nBufferSize, fileStream.Length);
                byte[] bySendBuffer = new byte[n_buffer_size];

                int result = 0;
                try
                {
                    // The first piece is read before the header goes out. A read error becomes 0
                    // and is then handled like an empty file.
                    result = fileStream.Read(bySendBuffer, 0, (int)n_buffer_size);
                }
                catch (Exception)
                {
                    result = 0;
                }
                SocketCommunication.GetInstance.Send(byte_Filenamelen, 4, true);
                SocketCommunication.GetInstance.Send(bFileName, nLength, true);
                SocketCommunication.GetInstance.Send(bSize, 8, true);
                if (App.IsHostLinux == true)
                {
                    SocketCommunication.GetInstance.Send(byLen, 4, true);
                    SocketCommunication.GetInstance.Send(bLMD, nItemLen, true);
                }

                // An empty file, or a failed first read, sends the header followed by a 4-byte 0
                // and returns true with no chunks.
                if (result == 0)
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, true);
                    fileStream.Dispose();
                    return bRet;
                }

                stopwatch.Start();

                // Each pass sends what the buffer holds, then either finishes after the ack
                // handling or reads the next piece.
                while (result > 0)
                {
                    if (App.stopFT == true)
                        break;
                    // A UDP switch requested mid-file ends this stream with -50 in place of the
                    // next chunk's length. V2Htransfer_size keeps the bytes sent so far for the
                    // resume that upload_file starts next.
                    if (MainWindow.SwichToUdpCheck() == true)
                    {
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckEndACK(blockCount, ref ackcounter, ref checkwait);
                        }
                        byte[] byEndFile = BitConverter.GetBytes(-50);
                        SocketCommunication.GetInstance.Send(byEndFile, 4, true);
                        RPCViewerDnDLog.WriteLogFile("V2H StartFileTransfer -50 Len Sent");
                        fileStream.Dispose();
                        bRet = false;
                        RPCViewerDnDLog.WriteLogFile("Switching To UDP From TCP [ SwitchToUDP = True ]");
                        return false;
                    }
                    if (bExtVal == false)
                    {
                        // The senders take the length from the array itself and clear it
                        // afterwards, which is why a full buffer is sent by its Length and then
                        // refilled by Read.
                        SendChunkForProcessingWithCompression(bySendBuffer, (long)bySendBuffer.Length);
                    }
                    else
                    {
                        SendChunkForProcessingWithoutCompression(bySendBuffer, (long)bySendBuffer.Length);
                    }
                    blockCount++;
                    // Despite its name, totalMB counts bytes. It is compared with the file length
                    // later to mark the log entry SUCCESS or ABORTED.
                    totalMB += result;
                    V2Htransfer_size = totalMB;
                    if (blockTransfer == true)
                    {
                        ackcounter++;
                        if (App.TestingLogEnable == true)
                        {
                            RPCViewerDnDLog.WriteLogFile("V2H Data Sent blockCount : " + blockCount + ", AckCounter : " + ackcounter);
                        }
                    }
                    // A read shorter than the configured buffer size means the last piece was just
                    // sent. With a 51200-byte setting and a 30000-byte file, the single chunk is
                    // followed by this exit after its ack handling.
                    if (result < nBufferSize)
                    {
                        if (App.TestingLogEnable == true)
                        {
                            RPCViewerDnDLog.WriteLogFile("File less than 50KB");
                        }
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckACK(blockCount, ref count, blockTransfer, ref ackcounter, ref ackWatch, ref checkwait);
                            break;
                        }
                        else
                        {
                            if (ack < 0)
                            {
                                break;
                            }
                            // In 25-chunk mode, the final ack byte is read only if the total chunk
                            // count is a multiple of 25. For example, after 50 chunks one byte is
                            // read, and after 37 none is.
                            if (isAckAfter25Chunk == true)
                            {
                                if (blockCount % 25 != 0)
                                {
                                    break;
                                }
                                byte[] byAck = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                if (App.TestingLogEnable == true)
                                {
                                    RPCViewerDnDLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received");
                                }
                                break;
                            }
                            else
                            {
                                byte[] byAck = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                break;
                            }
                        }
                    }

                    else try
                        {
                            // The next piece is read only after a full one was sent, so a short
                            // piece is always the last.
                            result = fileStream.Read(bySendBuffer, 0, nBufferSize);
                        }
                        catch (Exception ex)
                        {
                            result = 0;
                        }
                    // A short piece is copied into an exact-size array, because the senders use
                    // the array's Length. The ack for the previous chunk is taken before the tail
                    // goes out. For example, 120000 bytes with a 51200 buffer are sent as 51200,
                    // 51200 and a 17600-byte tail.
                    if (result < nBufferSize && result > 0)
                    {
                        #region Tail chunk
                        byte[] byTail = new byte[result];
                        int indexTail = 0;
                        for (indexTail = 0; indexTail < result; indexTail++)
                        {
                            byTail[indexTail] = bySendBuffer[indexTail];
                        }
                        // This wait covers the chunk sent just before the tail, keeping the same
                        // order as the full-chunk path.
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckACK(blockCount, ref count, blockTransfer, ref ackcounter, ref ackWatch, ref checkwait);
                        }
                        else
                        {
                            if (ack >= 0)
                            {
                                if (isAckAfter25Chunk == true)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        byte[] byAck = new byte[1];                                    
                                        SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                        if (App.TestingLogEnable == true)
                                        {
                                            RPCViewerDnDLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received");
                                        }
                                    }
                                }
                                else
                                {
                                    byte[] byAck = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                }
                            }
                        }
                        // A stop noticed here leaves the loop without sending the tail. The end
                        // status below then carries -5.
                        if (App.stopFT == true)
                            break;
                        if (bExtVal == false)
                        {
                            SendChunkForProcessingWithCompression(byTail, byTail.Length);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(byTail, byTail.Length);
                        }
                        blockCount++;
                        totalMB += result;
                        V2Htransfer_size = totalMB;
                        if (blockTransfer == true)
                        {
                            ackcounter++;
                            if (App.TestingLogEnable == true)
                            {
                                RPCViewerDnDLog.WriteLogFile("V2H Data Sent blockCount : " + blockCount + ", AckCounter : " + ackcounter);
                            }
                        }
                        // After the tail, block mode waits once more and the loop ends. Non-block
                        // modes apply the same final ack rules as a first short read.
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckACK(blockCount, ref count, blockTransfer, ref ackcounter, ref ackWatch, ref checkwait);
                            break;
                        }
                        else
                        {
                            if (ack < 0)
                            {
                                break;
                            }
                            if (isAckAfter25Chunk == true)
                            {
                                if (blockCount % 25 != 0)
                                {
                                    break;
                                }
                                byte[] byAck = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                if (App.TestingLogEnable == true)
                                {
                                    RPCViewerDnDLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received");
                                }
                                break;
                            }
                            else
                            {
                                byte[] byAck = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                break;
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Send Chunk
                        // A full read lands here, and so does a read of 0 when the file length is
                        // an exact multiple of the buffer, for example 102400 bytes with a 51200
                        // buffer. After the ack handling, the while test sends the full piece or
                        // ends on 0.
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckACK(blockCount, ref count, blockTransfer, ref ackcounter, ref ackWatch, ref checkwait);
                        }
                        else
                        {
                            if (ack >= 0)
                            {
                                if (isAckAfter25Chunk == true)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        byte[] byAck = new byte[1];
                                        SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                        if (App.TestingLogEnable == true)
                                        {
                                            RPCViewerDnDLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received");
                                        }
                                    }
                                }
                                else
                                {
                                    byte[] byAck = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                }
                            }
                        }

                        #endregion
                    }
                }
                // Block mode waits for the host to confirm all outstanding chunks before the end
                // status is sent.
                if (blockTransfer == true)
                {
                    BInstance.WaitForV2HChuckEndACK(blockCount, ref ackcounter, ref checkwait);
                }
                stopwatch.Stop();
                fileStream.Dispose();
                //maintain 0 bytes to end file
                int status = 0;
                // The end status is 0 for a finished file, or -5 when App.stopFT ended the loop
                // early.
                if (App.stopFT == true)
                {
                    status = -5;
                    RPCViewerDnDLog.WriteLogFile("Upload Stopped by Host - StartFileTransfer() - Send [-5]");
                }

                byte[] endFile = BitConverter.GetBytes(status);
                SocketCommunication.GetInstance.Send(endFile, 4, true);
                try
                {
                    // A stopped transfer on the UDP connection also sends byte 172 and waits for a
                    // 4-byte reply. Errors here are only logged, so the method still completes.
                    if (App.stopFT == true && App.IsUdpConnection == true)
                    {
                        byte[] byUpdateFaster = new byte[1];
                        byUpdateFaster[0] = 172;
                        SocketCommunication.GetInstance.Send(byUpdateFaster, 1, true);
                        byte[] byConfirm = new byte[4];
                        RPCViewerDnDLog.WriteLogFile("Waiting for abort ack from host");
                        SocketCommunication.GetInstance.Receive(ref byConfirm, 4, 0, true);
                        int h2vack = BitConverter.ToInt32(byConfirm, 0);
                        RPCViewerDnDLog.WriteLogFile("got abort ack from host ack : " + h2vack);
                    }
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Start Transfer Abort : " + ex.ToString());
                }
                if (App.TestingLogEnable == true)
                {
                    RPCViewerDnDLog.WriteLogFile("Upload Finished");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access and I/O errors mostly come from opening the file. The method marks the
                // read failure, sends a 4-byte 0 and returns true, so the run moves on. The
                // finally block still logs the file, as ABORTED unless every byte was counted.
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("UnauthorizedAccessException - when trying to fetch file, error: " + ex.ToString());
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, true);
                return bRet;
            }
            catch (IOException ex)
            {
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("System.IO.IOException - when trying to fetch file, error: " + ex.ToString());
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, true);
                return bRet;
            }
            catch (Exception ex)
            {
                // Any other failure logs an ABORTED entry with the bytes counted so far, and then
                // rethrows. upload_file catches it and retries through ExecuteWithDelay. Because
                // bRet is false, the finally block adds no second entry.
                RPCViewerDnDLog.WriteLogFile("File Aborted [ StartFileTransfer Catch ] - Adding To Web API LOG App.Json");
                bRet = false;

                // Add Failed File To Web API Json Log
                if (BInstance.VersionCheckFor_WEBAPI() == true)
                {
                    RPCViewerDnDLog.WriteLogFile("Adding To Web API LOG App.Json");
                    FileDetails clsFile = new FileDetails();
                    clsFile.file_name = strSourceFilePath.Substring(strSourceFilePath.LastIndexOf('\\') + 1);
                    clsFile.file_size = SizeConvertor(Convert.ToString(nFilelen));
                    clsFile.transferred_size = SizeConvertor(Convert.ToString(totalMB));
                    clsFile.transfer_type = "UPLOAD";
                    clsFile.viewer_type = "1";
                    clsFile.host_name = App.decodedhostdesc;
                    clsFile.machine_id = App.MACID;
                    clsFile.transfer_status = "ABORTED";
                    V2Htransfer_size = 0;
                    clsFile.host_ip = App.HostPublicIP;
                    clsFile.viewer_name = App.ViewerHostDec;
                    // The viewer address in the log is the local IP for connType 1 or 3, and the
                    // public IP otherwise.
                    if (App.connType == 1 || App.connType == 3)
                    {
                        clsFile.viewer_ip = App.ViewerLocalIP;
                    }
                    else
                    {
                        clsFile.viewer_ip = App.ViewerPublicIP;
                    }
                    string jsonString = JsonConvert.SerializeObject(clsFile);

                    // Identical JSON text is stored once. Two aborts of the same file with the
                    // same counted bytes produce a single entry.
                    if (!App.JsonArray.Contains(jsonString))
                    {
                        App.JsonArray.Add(jsonString);
                    }
                }
                RPCViewerDnDLog.WriteLogFile("@E Exception StartFileTransfer [" + strSourceFilePath + "][ " + ex.Message.ToString() + "]");

                throw ex;
            }
            finally
            {
                // Successful returns, including read failures, produce one log entry here. It is
                // SUCCESS only when the counted bytes equal the file length, such as 120000 of
                // 120000, and ABORTED otherwise, for example after a stop.
                if (bRet == true && BInstance.VersionCheckFor_WEBAPI() == true)
                {
                    if (App.TestingLogEnable == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("[ StartFileTransfer finally ] - Adding To Web API LOG App.Json - ");
                    }

                    FileDetails clsFile = new FileDetails();
                    clsFile.file_name = strSourceFilePath.Substring(strSourceFilePath.LastIndexOf('\\') + 1);
                    clsFile.file_size = SizeConvertor(Convert.ToString(nFilelen));
                    clsFile.transferred_size = SizeConvertor(Convert.ToString(totalMB));
                    clsFile.transfer_type = "UPLOAD";
                    clsFile.viewer_type = "1";
                    clsFile.host_name = App.decodedhostdesc;
                    clsFile.machine_id = App.MACID;
                    clsFile.transfer_status = string.Empty;
                    V2Htransfer_size = 0;
                    clsFile.host_ip = App.HostPublicIP;
                    clsFile.viewer_name = App.ViewerHostDec;
                    if (nFilelen == totalMB)
                    {
                        clsFile.transfer_status = "SUCCESS";
                    }
                    else
                    {
                        clsFile.transfer_status = "ABORTED";
                    }
                    if (App.connType == 1 || App.connType == 3)
                    {
                        clsFile.viewer_ip = App.ViewerLocalIP;
                    }
                    else
                    {
                        clsFile.viewer_ip = App.ViewerPublicIP;
                    }
                    string jsonString = JsonConvert.SerializeObject(clsFile);

                    if (!App.JsonArray.Contains(jsonString))
                    {
                        App.JsonArray.Add(jsonString);
                    }

                }
            }
            return bRet;
        }

        //Vhandles v2h or Fileresume transfer
        private bool InitiateResumeBackupV2H(ref Stopwatch stopwatch, ref int indexNum)
        {
            // Resumes strResumeFilePath after upload_file sent byte 35. It reads the host's 4-byte
            // name length, the name and an 8-byte offset, seeks there and streams the rest with
            // the same framing and end status as StartFileTransfer. It returns false on a UDP
            // switch or on a general failure; unlike StartFileTransfer, it does not rethrow.
            bool bRet = true;
            int nBufferSize = BInstance.GetBufferSize();
            long nFilelen = 0;
            int totalMB = 0;
            int blockCount = 0;
            // The count starts from the bytes the interrupted attempt sent. If 51200 bytes went
            // before the switch and 68800 after, the total of 120000 matches the file and the
            // entry is SUCCESS.
            if (V2Htransfer_size != 0)
            {
                totalMB = V2Htransfer_size;
            }
            FileInfo fileInf = new FileInfo(this.strResumeFilePath);
            nFilelen = fileInf.Length;

            string strFileEXT = System.IO.Path.GetExtension(this.strResumeFilePath);
            bool bExtVal = false;
            bExtVal = RPCConstants.EXCLUDE_EXTN.Contains(strFileEXT + "|");
            byte[] byteFilenamelen = new byte[4];
            SocketCommunication.GetInstance.Receive(ref byteFilenamelen, 4, 0, true);
            int FilenameLen = BitConverter.ToInt32(byteFilenamelen, 0);
            // A name length below 1 returns true before the try block, so no data, end status or
            // log entry follows for this file.
            if (FilenameLen < 1)
            {
                RPCViewerDnDLog.WriteLogFile("Resume Length < 1 received from host");
                return bRet;
            }
            byte[] byteFileName = new byte[FilenameLen];
            SocketCommunication.GetInstance.Receive(ref byteFileName, FilenameLen, 0, true);
            string strTargetFile = Encoding.UTF8.GetString(byteFileName);
            // The host's name is converted and logged only. Data is read from strResumeFilePath,
            // not from this name.
            strTargetFile = BInstance.WindowsPath(strTargetFile);
            RPCViewerDnDLog.WriteLogFile("InitiateResumeBackupV2H : " + strTargetFile);

            byte[] bufsize = new byte[8];
            SocketCommunication.GetInstance.Receive(ref bufsize, 8, 0, true);
            // The offset is where reading restarts, measured from the start of the file.
            long shiftPosition = BitConverter.ToInt64(bufsize, 0);
            RPCViewerDnDLog.WriteLogFile("Seek pos : " + shiftPosition);
            try
            {
                FileStream fileStream = new FileStream(this.strResumeFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // The buffer is sized from the whole file length, not from the remaining bytes, so
                // a short final piece still goes through the tail copy.
                long n_buffer_size = Math.Min((long)nBufferSize, fileStream.Length);
                byte[] bySendBuffer = new byte[n_buffer_size];

                // An offset at or past the end makes the first read return 0. The method then
                // sends only the 4-byte 0 and returns true.
                fileStream.Seek(shiftPosition, SeekOrigin.Begin);
                int result = 0;
                try
                {
                    result = fileStream.Read(bySendBuffer, 0, Convert.ToInt32(n_buffer_size));
                }
                catch (Exception ex)
                {
                    result = 0;
                }
                if (result == 0)
                {
                    fileStream.Dispose();
                    byte[] endOfFile = BitConverter.GetBytes(0);
                    SocketCommunication.GetInstance.Send(endOfFile, 4, true);
                    return bRet;
                }

                int ack = 0;
                bool isAckAfter25Chunk = false;
                bool blockTransfer = false;
                int ackcounter = 0;
                int checkwait = 1;
                int count = 3;
                Stopwatch ackWatch = new Stopwatch();
                ack = MainWindow.VersionCheckForAckFix();
                // The every-25th-chunk rule here comes from a separate resume-specific version
                // check, so the two transfer paths can pace acks differently for the same host.
                isAckAfter25Chunk = BInstance.VersionCheckForAckAfter25ChunkForResume();
                blockTransfer = BInstance.VersionCheckForBigChunkTransfer();
                while (result > 0)
                {
                    if (App.stopFT == true)
                        break;
                    // A second switch request ends the stream with -50 and returns false, so
                    // upload_file resumes again.
                    if (MainWindow.SwichToUdpCheck() == true)
                    {
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckEndACK(blockCount, ref ackcounter, ref checkwait);
                        }
                        byte[] byEndFile = BitConverter.GetBytes(-50);
                        SocketCommunication.GetInstance.Send(byEndFile, 4, true);
                        RPCViewerDnDLog.WriteLogFile("V2H InitiateResumeBackupV2H -50 Len Sent");
                        fileStream.Dispose();
                        return false;
                    }
                    if (bExtVal == false)
                    {
                        SendChunkForProcessingWithCompression(bySendBuffer, bySendBuffer.Length);
                    }
                    else
                    {
                        SendChunkForProcessingWithoutCompression(bySendBuffer, bySendBuffer.Length);
                    }
                    blockCount++;
                    totalMB += result;
                    // The senders already zero the array; clearing again leaves it empty before
                    // the next Read fills it.
                    Array.Clear(bySendBuffer, 0, bySendBuffer.Length);
                    if (blockTransfer == true)
                    {
                        ackcounter++;
                        if (App.TestingLogEnable == true)
                        {
                            RPCViewerDnDLog.WriteLogFile("V2H Data Sent blockCount : " + blockCount + ", AckCounter : " + ackcounter);
                        }
                    }
                    // As in StartFileTransfer, a short read means the final piece was just sent.
                    if (result < nBufferSize)
                    {
                        RPCViewerDnDLog.WriteLogFile("File less than 50KB 1");
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckACK(blockCount, ref count, blockTransfer, ref ackcounter, ref ackWatch, ref checkwait);
                            break;
                        }
                        else
                        {
                            if (ack < 0)
                            {
                                break;
                            }
                            byte[] byAck = new byte[1];
                            if (isAckAfter25Chunk == true)
                            {
                                if (blockCount % 25 != 0)
                                {
                                    break;
                                }

                                SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                RPCViewerDnDLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received");
                                break;
                            }
                            else
                            {
                                SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                break;
                            }
                        }
                    }
                    else try
                        {
                            result = fileStream.Read(bySendBuffer, 0, nBufferSize);
                        }
                        catch (Exception ex)
                        {
                            result = 0;
                        }
                    // The tail is copied to an exact-size array for the same reason as in
                    // StartFileTransfer: the senders send the whole array.
                    if (result < nBufferSize && result > 0)
                    {
                        #region Tail chunk
                        byte[] byTail = new byte[result];
                        int indexTail = 0;
                        for (indexTail = 0; indexTail < result; indexTail++)
                        {
                            byTail[indexTail] = bySendBuffer[indexTail];
                        }
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckACK(blockCount, ref count, blockTransfer, ref ackcounter, ref ackWatch, ref checkwait);
                        }
                        else
                        {
                            if (ack >= 0)
                            {
                                byte[] byAck = new byte[1];
                                if (isAckAfter25Chunk == true)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                        RPCViewerDnDLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received");
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                }
                            }
                        }
                        if (App.stopFT == true)
                            break;
                        if (bExtVal == false)
                        {
                            SendChunkForProcessingWithCompression(byTail, byTail.Length);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(byTail, byTail.Length);
                        }
                        blockCount++;
                        totalMB += result;
                        if (blockTransfer == true)
                        {
                            ackcounter++;
                            if (App.TestingLogEnable == true)
                            {
                                RPCViewerDnDLog.WriteLogFile("V2H Data Sent blockCount : " + blockCount + ", AckCounter : " + ackcounter);
                            }
                        }
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckACK(blockCount, ref count, blockTransfer, ref ackcounter, ref ackWatch, ref checkwait);
                            break;
                        }
                        else
                        {
                            if (ack < 0)
                            {
                                break;
                            }
                            byte[] byAck = new byte[1];
                            if (isAckAfter25Chunk == true)
                            {
                                if (blockCount % 25 != 0)
                                {
                                    break;
                                }
                                SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                RPCViewerDnDLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received");
                                break;
                            }
                            else
                            {
                                SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                break;
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Send Chunk
                        // A full read, or a 0 read at an exact buffer multiple, only handles acks
                        // here; the while test then sends the piece or stops.
                        if (blockTransfer == true)
                        {
                            BInstance.WaitForV2HChuckACK(blockCount, ref count, blockTransfer, ref ackcounter, ref ackWatch, ref checkwait);
                        }
                        else
                        {
                            if (ack >= 0)
                            {
                                byte[] byAck = new byte[1];
                                if (isAckAfter25Chunk == true)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                        RPCViewerDnDLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received");
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref byAck, 1, 0, true);
                                }
                            }
                        }
                        #endregion
                    }
                }
                // Block mode needs the host's end confirmation before the end status is written.
                if (blockTransfer == true)
                {
                    BInstance.WaitForV2HChuckEndACK(blockCount, ref ackcounter, ref checkwait);
                }
                fileStream.Dispose();

                // The end status is 0 for a finished file, or -5 when stopped.
                int status = 0;
                if (App.stopFT == true)
                {
                    status = -5;
                    RPCViewerDnDLog.WriteLogFile("Upload Stopped by Host - InitiateResumeBackupV2H() - Send [-5]");
                }

                byte[] endFile = BitConverter.GetBytes(status);
                SocketCommunication.GetInstance.Send(endFile, 4, true);
                try
                {
                    // As in StartFileTransfer, a stopped UDP transfer sends 172 and logs the
                    // 4-byte reply. Failures are only logged.
                    if (App.stopFT == true && App.IsUdpConnection == true)
                    {
                        byte[] byUpdateFaster = new byte[1];
                        byUpdateFaster[0] = 172;
                        SocketCommunication.GetInstance.Send(byUpdateFaster, 1, true);
                        byte[] byConfirm = new byte[4];
                        RPCViewerDnDLog.WriteLogFile("Waiting for abort ack from host");
                        SocketCommunication.GetInstance.Receive(ref byConfirm, 4, 0, true);
                        int h2vack = BitConverter.ToInt32(byConfirm, 0);
                        RPCViewerDnDLog.WriteLogFile("got abort ack from host ack : " + h2vack);
                    }
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Initiate Resume Transfer Abort : " + ex.ToString());
                }
                RPCViewerDnDLog.WriteLogFile("InitiateResumeBackupV2H End");
            }
            catch(UnauthorizedAccessException)
            {
                // Read errors send a 4-byte 0 and return true. The finally block still runs, so
                // the file is logged with its counted bytes.
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("UnauthorizedAccessException - when trying to fetch file");
                byte[] endFile = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(endFile, 4, true);
                return bRet;
            }
            catch (IOException)
            {
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("System.IO.IOException - when trying to fetch file");
                byte[] endFile = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(endFile, 4, true);
                return bRet;
            }
            catch (Exception ex)
            {
                // A general failure logs ABORTED and returns false without rethrowing. upload_file
                // then handles it like a UDP switch: it sends 172, waits, and resumes again.
                RPCViewerDnDLog.WriteLogFile("File Aborted [ InitiateResumeBackup Catch ] - Adding To Web API LOG App.Json");
                bRet = false;
                FileDetails clsFile = new FileDetails();
                clsFile.file_name = strResumeFilePath.Substring(strResumeFilePath.LastIndexOf('\\') + 1);
                clsFile.file_size = SizeConvertor(Convert.ToString(nFilelen));
                clsFile.transferred_size = SizeConvertor(Convert.ToString(totalMB));
                clsFile.transfer_type = "UPLOAD";
                clsFile.viewer_type = "1";
                clsFile.host_name = App.decodedhostdesc;
                clsFile.machine_id = App.MACID;
                clsFile.transfer_status = "ABORTED";
                V2Htransfer_size = 0;
                clsFile.host_ip = App.HostPublicIP;
                clsFile.viewer_name = App.ViewerHostDec;
                if (App.connType == 1 || App.connType == 3)
                {
                    clsFile.viewer_ip = App.ViewerLocalIP;
                }
                else
                {
                    clsFile.viewer_ip = App.ViewerPublicIP;
                }
                string jsonString = JsonConvert.SerializeObject(clsFile);

                if (!App.JsonArray.Contains(jsonString))
                {
                    App.JsonArray.Add(jsonString);
                }
                RPCViewerDnDLog.WriteLogFile("@E Exception StartFileTransfer [" + strResumeFilePath + "] Exception : [" + ex.Message.ToString() + "]");
            }
            finally
            {
                // Successful returns log SUCCESS when the counted bytes, including those from
                // before the switch, equal the file length, and ABORTED otherwise.
                if (bRet == true)
                {
                    RPCViewerDnDLog.WriteLogFile("Finally-InitiateResumeBackup Adding file to App.Json");
                    FileDetails clsFile = new FileDetails();
                    clsFile.file_name = strResumeFilePath.Substring(strResumeFilePath.LastIndexOf('\\') + 1);
                    clsFile.file_size = SizeConvertor(Convert.ToString(nFilelen));
                    clsFile.transferred_size = SizeConvertor(Convert.ToString(totalMB));
                    clsFile.transfer_type = "UPLOAD";
                    clsFile.viewer_type = "1";
                    clsFile.host_name = App.decodedhostdesc;
                    clsFile.machine_id = App.MACID;
                    clsFile.host_ip = App.HostPublicIP;
                    clsFile.viewer_name = App.ViewerHostDec;
                    if (nFilelen == totalMB)
                    {
                        clsFile.transfer_status = "SUCCESS";
                    }
                    else
                    {
                        clsFile.transfer_status = "ABORTED";
                    }
                    if (App.connType == 1 || App.connType == 3)
                    {
                        clsFile.viewer_ip = App.ViewerLocalIP;
                    }
                    else
                    {
                        clsFile.viewer_ip = App.ViewerPublicIP;
                    }
                    string jsonString = JsonConvert.SerializeObject(clsFile);

                    if (!App.JsonArray.Contains(jsonString))
                    {
                        App.JsonArray.Add(jsonString);
                    }
                }
            }
            // The carried-over count is cleared, so the next file's resume does not start from
            // this file's bytes.
            V2Htransfer_size = 0;
            return bRet;
        }

        #endregion

        /// <summary>
        /// Returns -1 for any non-Mac host. For Mac hosts it compares App.hostVersion with 7.7.16
        /// using System.Version: "7.7.20" gives 1, "7.7.16" gives 0 and "7.6.9" gives -1. Text that
        /// is not a valid version string makes the Version constructor throw.
        /// </summary>
        public static int VersionCheckForRemoveEncryption()
        {
            if (App.ISHostMAC == true)
            {
                Version v1 = new Version(App.hostVersion);
                Version v2 = new Version("7.7.16");
                return v1.CompareTo(v2);
            }
            return -1;
        }
        /// <summary>
        /// Frame: a 4-byte raw length and a 4-byte 0 in the slot where the compressed sender puts
        /// its processed length. Then come either the raw bytes, or a 4-byte encrypted length and
        /// the encrypted bytes. The length comes from the array, not from dataLength, so callers
        /// must pass an exact-size array.
        /// </summary>
        public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength)
        {
            byte[] Bytelen = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(Bytelen, 4, true);
            byte[] bReceived = BitConverter.GetBytes(0);
            SocketCommunication.GetInstance.Send(bReceived, 4, true);
            // The plain path is taken for connType 2 or 4, or for host_OSType "2" when the version
            // check is 0 or above. Every other case encrypts.
            if (App.connType == 2 || App.connType == 4 || (App.host_OSType == "2" && VersionCheckForRemoveEncryption() >= 0))
            {
                SocketCommunication.GetInstance.Send(fileContents, fileContents.Length, true);
            }
            else
            {
                byte[] encryptedData = this.encryptTool.EncryptData(fileContents);

                byte[] EncryptedBytelen = BitConverter.GetBytes(encryptedData.Length);
                SocketCommunication.GetInstance.Send(EncryptedBytelen, 4, true);
                SocketCommunication.GetInstance.Send(encryptedData, encryptedData.Length, true);
                Array.Clear(encryptedData, 0, encryptedData.Length);
            }
            // The caller's array is zeroed after sending, so its contents are gone once this
            // returns.
            Array.Clear(fileContents, 0, fileContents.Length);
        }
        /// <summary>
        /// Frame: a 4-byte raw length and a 4-byte compressed length, then either the compressed
        /// bytes, or a 4-byte encrypted length and the encrypted bytes. For example, a 51200-byte
        /// chunk that compresses to 20000 bytes sends 51200, 20000 and then the data or its
        /// encrypted form.
        /// </summary>
        public void SendChunkForProcessingWithCompression(byte[] fileContents, long dataLength)
        {
            byte[] Bytelen = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(Bytelen, 4, true);
            byte[] ProcessedData = this.compressTool.CompressData(fileContents);

            int processedLength = ProcessedData.Length;
            // The same condition as the uncompressed sender decides whether the compressed bytes
            // go out plain or encrypted.
            if (App.connType == 2 || App.connType == 4 || (App.host_OSType == "2" && VersionCheckForRemoveEncryption() >= 0))
            {
                byte[] byteprocessedlen = BitConverter.GetBytes(processedLength);
                SocketCommunication.GetInstance.Send(byteprocessedlen, 4, true);
                SocketCommunication.GetInstance.Send(ProcessedData, processedLength, true);
            }
            else
            {
                byte[] byteprocessedlen = BitConverter.GetBytes(processedLength);
                SocketCommunication.GetInstance.Send(byteprocessedlen, 4, true);
                byte[] encryptedData = this.encryptTool.EncryptData(ProcessedData);
                int encryptedDatalength = encryptedData.Length;
                byte[] byteencryptlen = BitConverter.GetBytes(encryptedDatalength);
                SocketCommunication.GetInstance.Send(byteencryptlen, 4, true);
                SocketCommunication.GetInstance.Send(encryptedData, encryptedDatalength, true);
                Array.Clear(encryptedData, 0, encryptedData.Length);
            }
            // Both the caller's array and the compressed copy are zeroed once sent.
            Array.Clear(fileContents, 0, fileContents.Length);
            Array.Clear(ProcessedData, 0, ProcessedData.Length);
        }

        /// <summary>
        /// Formats a byte count given as text. Null or empty input gives an empty string, and text
        /// that is not a number makes Convert.ToDecimal throw.
        /// </summary>
        public static string SizeConvertor(string value)
        {
            string strToTransfered = String.Empty;
            if (value != null && !String.IsNullOrEmpty(value))
            {
                decimal valueSize = Convert.ToDecimal(value);
                // Zero is labelled "0 KB", while other values under 1024 are labelled bytes, so
                // "500" gives "500 bytes".
                if (valueSize == 0)
                {
                    strToTransfered = "0 KB";
                }
                else if (valueSize < 1024)
                {
                    strToTransfered = Math.Round((decimal)valueSize, 2) + " bytes";
                }
                else if (valueSize / 1024 < 1023)
                {
                    // The KB and MB bands stop at 1023 units, not 1024. "1536" gives 1.5 KB,
                    // "5242880" gives 5 MB, and anything from 1023 MB upward is shown in GB.
                    strToTransfered = Math.Round((decimal)valueSize / 1024, 2) + " KB";
                }
                else if ((valueSize / 1024) / 1024 < 1023)
                {
                    strToTransfered = Math.Round(((decimal)valueSize / 1024) / 1024, 2) + " MB";
                }
                else
                {
                    // The GB value divides by 1073741824, which is 1024 cubed, and is rounded to
                    // two places.
                    strToTransfered = Math.Round(((decimal)valueSize / 1073741824), 2) + " GB";
                }
            }
            return strToTransfered;
        }
    }
}
