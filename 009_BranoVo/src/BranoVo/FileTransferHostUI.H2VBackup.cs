/*
 * Host-side file transfer over the shared SocketCommunication instance, where every control value
 * is a 4-byte BitConverter integer. Print files are streamed in 50 KB uncompressed chunks and end
 * with a marker. Backup requests arrive as length-prefixed UTF-8 paths and are routed to JSON
 * enumeration, a CFileTransfer upload or a single-file upload. Chunk sending is paced by an
 * adaptive window of outstanding acks, which WaitForH2VChuckACK and WaitForH2VChuckEndACK share
 * through ref counters. Stop and abort state comes from per-connection dictionaries and
 * App.GetstopFT; most methods log failures through RPCFTLog and swallow them, while the two
 * ack-wait methods do not catch at all.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using FileBrowser.cs;
namespace BranoVo
{
    public partial class FileTransferHostUI: Window, IComponentConnector
    {
        /// <summary>
        /// Removes a print file and then its whole containing folder, including every other file in
        /// that folder, so the path must point into a folder used only for this file. Nothing
        /// happens when the file does not exist.
        /// </summary>
        private void DeletePrinterFile(string strSourceFilePath)
        {
            try
            {
                // Because the folder cleanup sits inside this check, a file that is already gone
                // also leaves its folder in place.
                if (File.Exists(strSourceFilePath))
                {
                    try
                    {
                        RPCFTLog.WriteLogFile("Delete Printer file path: " + strSourceFilePath);
                        File.Delete(strSourceFilePath);
                        RPCFTLog.WriteLogFile("Delete Printer File - Success");
                    }
                    catch (System.Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ DeletePrinterFile 1 : " + ex.ToString());
                    }

                    // GetFullPath resolves a relative path against the current directory before
                    // the parent folder is taken.
                    string strDirPath = Path.GetDirectoryName(System.IO.Path.GetFullPath(strSourceFilePath));
                    RPCFTLog.WriteLogFile("Dirpath : " + strDirPath);
                    try
                    {
                        System.IO.DirectoryInfo objDirInfo = new DirectoryInfo(strDirPath);

                        // Each file is deleted separately, and a failure on one file is ignored so
                        // the others are still tried.
                        foreach (System.IO.FileInfo fileInfo in objDirInfo.GetFiles())
                        {
                            try
                            {
                                fileInfo.Delete();
                            }
                            catch (System.Exception ex1) { }
                        }
                    }
                    catch (System.Exception ex2)
                    {
                        RPCFTLog.WriteLogFile("E @ DeletePrinterFile 2 : " + ex2.ToString());
                    }
                    // The recursive delete also removes subfolders, which the per-file loop above
                    // did not touch, and it runs even when some per-file deletes failed.
                    try
                    {
                        if ((!string.IsNullOrEmpty(strDirPath)) && Directory.Exists(strDirPath))
                        {
                            System.IO.Directory.Delete(strDirPath, true);
                            RPCFTLog.WriteLogFile("File Transfer and Delete Folder - Success");
                        }
                    }
                    catch (System.Exception ex3)
                    {
                        RPCFTLog.WriteLogFile("E @ DeletePrinterFile 3 : " + ex3.ToString());
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DeletePrinterFile : " + ex.ToString());
            }
        }
        /// <summary>
        /// Streams a file to connection 0 in 50 KB uncompressed chunks and then sends a 4-byte zero
        /// as the end marker. If the stop flag for connection 0 is set, it sends -5 instead and
        /// marks the UI as stopped. For example, a 120,000-byte file goes out as chunks of 51,200,
        /// 51,200 and 17,600 bytes, followed by the 0 marker.
        /// </summary>
        private void StartFileTransferForPrint(string strSourceFilePath)
        {
            try
            {
                const int uiChunkSize = 51200; //50KB
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                FileStream fsSource = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // For a file smaller than one chunk, the buffer is exactly the file length, so
                // sending arrData.Length bytes sends the whole file.
                long iBufferSize = Math.Min(uiChunkSize, fsSource.Length);
                byte[] arrData = new byte[iBufferSize];
                int bytesRead = 0;
                try
                {
                    bytesRead = fsSource.Read(arrData, 0, Convert.ToInt32(iBufferSize));
                }
                catch (Exception ex)
                {
                    bytesRead = 0;
                }
                // An empty file, or a failed first read, sends only the 0 end marker.
                if (bytesRead == 0)
                {
                    byte[] endMarker = BitConverter.GetBytes(0);
                    SocketCommunication.GetInstance.Send(endMarker, 4, 0, false);
                    fsSource.Dispose();
                    return;
                }

                while (bytesRead > 0)
                {
                    // The stop check runs before each chunk is sent, so at most the chunk already
                    // in flight reaches the viewer after a stop is requested.
                    if (App.GetstopFT(0))
                    {
                        byte[] stopMarker = BitConverter.GetBytes(-5);
                        SocketCommunication.GetInstance.Send(stopMarker, 4, 0, false);

                        RPCFTLog.WriteLogFile("StartFileTransferForPrint Upload Stopped by Viewer");

                        fsSource.Dispose();
                        fsSource.Close();
                        UpdateUI(Properties.strings.String_Filetransferstopped);
                        UpdateStopOrClose(Properties.strings.String_Close);
                        return;
                    }
                    SendChunkForProcessingWithoutCompression(arrData, arrData.Length);

                    // A short first read means the whole file fit in one buffer, so nothing more
                    // is read.
                    if (bytesRead < uiChunkSize)
                    {
                        if (App.TestingLogEnable) RPCFTLog.WriteLogFile("Exiting before second loop as file size [" + bytesRead.ToString() + " B] is less than 30KB ");
                        break;
                    }

                    try
                    {
                        // After a full chunk, a read of 0 ends the while condition. For a file of
                        // exactly 51,200 bytes, this is how the loop exits before the end marker
                        // is sent.
                        bytesRead = fsSource.Read(arrData, 0, uiChunkSize);
                    }
                    catch (Exception ex) { bytesRead = 0;  break; }
                    // A partial last read is copied into an exact-length array, because arrData
                    // still holds bytes from the previous chunk past bytesRead.
                    if (bytesRead < uiChunkSize && bytesRead > 0)
                    {
                        byte[] arrDataChk = new byte[bytesRead];
                        for (int iLoop = 0; iLoop < bytesRead; iLoop++)
                        {
                            arrDataChk[iLoop] = arrData[iLoop];
                        }
                        if (App.GetstopFT(0))
                        {
                            byte[] stopMarker = BitConverter.GetBytes(-5);
                            SocketCommunication.GetInstance.Send(stopMarker, 4, 0, false);

                            RPCFTLog.WriteLogFile("StartFileTransferForPrint Upload Stopped by Viewer");

                            fsSource.Dispose();
                            fsSource.Close();
                            UpdateUI(Properties.strings.String_Filetransferstopped);
                            UpdateStopOrClose(Properties.strings.String_Close);
                            return;
                        }
                        SendChunkForProcessingWithoutCompression(arrDataChk, arrDataChk.Length);

                        break;
                    }
                }
                fsSource.Dispose();
                fsSource.Close();

                // This end marker is also reached after a read exception, which sets bytesRead to
                // 0 and breaks out of the loop.
                byte[] arr = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(arr, 4, 0, false);
            }
            catch (System.Exception err)
            {
                RPCFTLog.WriteLogFile("E @ StartFileTransferForPrint : " + err.ToString());
            }
        }

        /// <summary>
        /// Ends the application from any thread by marshalling onto the window's dispatcher. It
        /// calls Shutdown and then kills the process, and if the dispatcher call throws, it exits
        /// with code 0 instead.
        /// </summary>
        public void PritingCompleted()
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PritingCompleted : " + ex.ToString());
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Implements the host-to-viewer ack window. When the outstanding ack count reaches
        /// AdvancePacketCount, it reads about half a window of 1-byte acks and times them. It then
        /// grows or shrinks AdvancePacketCount from that round-trip time, and returns false once
        /// the viewer sends ack value 50. The caller keeps all the counters and passes them by ref,
        /// so they carry over from one call to the next.
        /// </summary>
        private bool WaitForH2VChuckACK(int con, int blockCount, ref int AdvancePacketCount, bool transfer, ref int AckCounter, ref Stopwatch TransferStopwatch, ref int ReceiveblockCount)
        {
            bool bStart = true;
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Wait for Ack Timer Start : " + blockCount.ToString() + ", AdvancePacketCount : " + AdvancePacketCount.ToString() + ", AckCounter : " + AckCounter.ToString() + ", ReceiveblockCount : " + ReceiveblockCount.ToString());
            }

            // If fewer acks are outstanding than the window allows, nothing is read and the caller
            // may send another chunk.
            if (AckCounter >= AdvancePacketCount)
            {
                TransferStopwatch.Reset();
                TransferStopwatch.Start();

                // The integer division rounds up, so a window of 5 reads 3 acks and a window of 1
                // reads 1.
                int iEndLoop = (AdvancePacketCount + 1) / 2;
                for (int ibl = 1; ibl <= iEndLoop; ibl++)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Wait for Ack Timer Start : " + ibl.ToString() + ", AdvancePacketCount : " + AdvancePacketCount.ToString() + ", AckCounter : " + AckCounter.ToString() + ", ReceiveblockCount : " + ReceiveblockCount.ToString());
                    }
                    byte[] iAck = new byte[1];
                    // Each receive waits up to 60,000 ms for one ack byte. Each ack read moves one
                    // block from outstanding (AckCounter) to received (ReceiveblockCount).
                    SocketCommunication.GetInstance.Receive(ref iAck, 1, 60000, con, transfer);
                    AckCounter--;
                    ReceiveblockCount++;

                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Ack Received : " + ibl.ToString() + ", AdvancePacketCount : " + AdvancePacketCount.ToString() + ", AckCounter : " + AckCounter.ToString() + " -> " + iAck[0].ToString());
                    }

                    // On ack 50, the host replies with -50, drains the remaining outstanding acks
                    // through WaitForH2VChuckEndACK and reports false. The stopwatch is left
                    // running and the window is not adjusted.
                    if (iAck[0] == 50)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Ack Received : 50");
                        byte[] iFIExit = BitConverter.GetBytes(-50);
                        SocketCommunication.GetInstance.Send(iFIExit, 4, con, transfer);
                        RPCFTLog.WriteLogFile(con.ToString() + " -> H2V -50 Sent : " + blockCount.ToString());
                        bStart = false;
                        WaitForH2VChuckEndACK(con, blockCount, transfer, false, ref AckCounter, ref ReceiveblockCount);
                        return bStart;
                    }
                }
                TransferStopwatch.Stop();
                double buildRtt = TransferStopwatch.Elapsed.TotalMilliseconds;
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Ack Received Timer End : " + blockCount.ToString() + ", rtt : " + buildRtt.ToString() + ", AdvancePacketCount : " + AdvancePacketCount.ToString() + ", AckCounter : " + AckCounter.ToString());
                }

                // The threshold is 1000 ms, or 500 ms while at least two acks are still
                // outstanding after this round.
                int delayms = 1000; // 1000 ms
                if (AckCounter >= 2)  {
                    delayms = 500;
                }
                // A fast round grows the window by one, up to a cap of 10.
                if (buildRtt < delayms)
                {
                    if (AdvancePacketCount < 10)
                    {
                        AdvancePacketCount += 1;

                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Increase AdvancePacketCount : " + AdvancePacketCount.ToString());
                        }
                    }
                }
                else
                {
                    if (AdvancePacketCount > 1)
                    {
                        // The window shrinks by one plus each full 100 ms over the threshold. For
                        // example, 1,350 ms against 1,000 ms gives a shrink of 4, so a window of 6
                        // drops to 2, and a window of 4 drops to the floor of 1.
                        int delay = ((int)(buildRtt - delayms) / 100) + 1;
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Decrease AdvancePacketCount delay : " + delay.ToString());
                        }
                        if ((AdvancePacketCount - delay) > 1)
                        {
                            AdvancePacketCount = AdvancePacketCount - delay;
                        }
                        else
                        {
                            AdvancePacketCount = 1;
                        }
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Decrease AdvancePacketCount : " + AdvancePacketCount.ToString());
                        }
                        // After shrinking, the method calls itself so that more acks are read if
                        // the outstanding count still meets the smaller window. A false result
                        // from that call is passed back up.
                        if(!WaitForH2VChuckACK(con, blockCount, ref AdvancePacketCount, transfer, ref AckCounter, ref TransferStopwatch, ref ReceiveblockCount))
                        {
                            bStart = false;
                        }
                    }
                }
            }
            else
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Skip ACK Read");
                }
            }
            return bStart;
        }

        /// <summary>
        /// Reads one ack for every block still outstanding, taking the count from AckCounter when
        /// the loop starts, and returns false if any of them was 50. It keeps reading after a 50,
        /// so the counters end fully drained.
        /// </summary>
        private bool WaitForH2VChuckEndACK(int con, int blockCount, bool transfer, bool stoptransfer, ref int AckCounter, ref int ReceiveblockCount)
        {
            bool bStart = true;
            for (int ibl = AckCounter; ibl >= 1; ibl--)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Wait for Ack End : " + blockCount.ToString() + ", AckCounter : " + AckCounter.ToString() + ", : " + ibl.ToString() + ", ReceiveblockCount : "+ ReceiveblockCount.ToString());
                }
                byte[] iAck = new byte[1];
                SocketCommunication.GetInstance.Receive(ref iAck, 1, 60000, con, transfer);
                AckCounter--;
                ReceiveblockCount++;

                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Ack End Received : " + blockCount.ToString() + ", : " + ibl.ToString() + " -> " + iAck[0].ToString());
                }
                if (iAck[0] == 50)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Ack End Received : 50");
                    // When stoptransfer is true, the -50 reply is not sent, though the 50 is still
                    // recorded in the result.
                    if (!stoptransfer)
                    {
                        byte[] endAck = BitConverter.GetBytes(-50);
                        SocketCommunication.GetInstance.Send(endAck, 4, con, transfer);
                        RPCFTLog.WriteLogFile(con.ToString() + " -> H2V -50 Sent : " + blockCount.ToString());
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> H2V -50 Not Sent stoptransfer : " + stoptransfer.ToString());
                    }
                    bStart = false;
                }
            }
            return bStart;
        }

        /// <summary>
        /// Handles a backup request from the viewer. Viewers that support JSON enumeration go to
        /// H2VEnum. Otherwise, the method reads path names until a non-positive length arrives and
        /// hands the collected list to CFileTransfer.DoUpload, unless a stop was signalled.
        /// </summary>
        public void InitiateBackupFromHost(int con = 0, bool transfer = false)
        {
            try
            {
                if (VersionCheckForSupportJsonEnum())
                {
                    RPCFTLog.WriteLogFile(con.ToString() +" -> ###### New H2V Enumeration starts ######");
                    H2VEnum h2VEnum = new H2VEnum(con, transfer,this);
                    h2VEnum.GetH2VSelectedFilesFolderList();
                    RPCFTLog.WriteLogFile(con.ToString() + " -> ###### Enumeration Completed - Ready To Send Data ######");
                    return;
                }
                CArchiveList lstPaths = new CArchiveList();
                // Each entry is a 4-byte length followed by that many UTF-8 bytes. Each path is
                // converted with WindowsPath before it is added.
                while(true)
                {
                    byte[] iBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref iBytes, 4, 0, con, transfer);
                    int iLength = BitConverter.ToInt32(iBytes, 0);
                    if (iLength > 0)
                    {

                        byte[] pathBytes = new byte[iLength];
                        SocketCommunication.GetInstance.Receive(ref pathBytes, iLength, 0, con, transfer);
                        string sPath = Encoding.UTF8.GetString(pathBytes, 0, iLength);
                        sPath = WindowsPath(sPath);
                        lstPaths.add(sPath);
                    }
                    else
                    {
                        // A length of -5 ends the list and records a stop for this connection.
                        // Zero or any other negative value ends the list without recording a stop.
                        if (iLength == -5)
                        {
                            App.V2HStopFTDic[con] = true;
                        }
                        break;
                    }
                }

                // The stop flag is read from the dictionary rather than a local value, so a stop
                // that was already recorded for this connection also cancels the upload.
                bool stoptransfer = false;
                if (App.V2HStopFTDic.ContainsKey(con))
                {
                    stoptransfer = App.V2HStopFTDic[con];
                }
                if (!stoptransfer)
                {
                    CFileTransfer ft = new CFileTransfer(this);
                    ft.DoUpload(lstPaths, con, transfer);
                }
            }
            catch (System.Exception ex) { RPCFTLog.WriteLogFile("E @ InitiateBackupFromHost : " + ex.ToString()); }
        }

        /// <summary>
        /// Reads one length-prefixed UTF-8 path from the viewer. A directory is answered with a
        /// single status code and is not transferred; any other path goes to upload_file.
        /// </summary>
        public void StartH2VBackup(int con = 0, bool transfer = false)
        {
            try
            {
                byte[] iBytes = new byte[4];
                SocketCommunication.GetInstance.Receive(ref iBytes, 4, 0, con, transfer);
                int iSize = BitConverter.ToInt32(iBytes, 0);
                byte[] pathBytes = new byte[iSize];
                SocketCommunication.GetInstance.Receive(ref pathBytes, iSize, 0, con, transfer);
                string sPath = Encoding.UTF8.GetString(pathBytes, 0, iSize);
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("StartH2VBackup with con : " + con.ToString() + "path len : " + iSize.ToString());
                }
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("StartH2VBackup with con : " + con.ToString() + "filePath : " + sPath);
                }

                sPath = WindowsPath(sPath);
                if (Directory.Exists(sPath))
                {
                    // The connected viewer version is read from RPCSettings.ini only while it is
                    // still 0, and the result is cached in App for later calls. int.Parse throws
                    // on a missing or non-numeric value, and that exception is logged by the catch
                    // below.
                    if (App.m_iFTViewerVersion == 0)
                    {
                        IniFile iniHost = new IniFile(@"RPCSettings.ini");
                        App.m_iFTViewerVersion = int.Parse(iniHost.Read("Connected_Viewer_Version", "General Settings"));
                    }
                    // The reply to a directory depends on the viewer version: versions 4 and above
                    // receive 70, and older ones receive 46.
                    if (App.m_iFTViewerVersion >= 4)
                    {
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(70), 4, con, transfer);
                    }
                    else
                    {
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(46), 4, con, transfer);
                    }
                }
                else
                    upload_file(sPath, con, transfer);
            }
            catch (System.Exception ex) { RPCFTLog.WriteLogFile("E @ StartH2VBackup : " + ex.ToString()); }
        }

        /// <summary>
        /// Sends 22 and then the file contents through StartFileTransfer when the file exists, and
        /// sends 46 when it does not. An abort recorded for this connection skips the transfer
        /// after 22 has already been sent.
        /// </summary>
        public void upload_file(string strPath, int con, bool transfer = false)
        {
            try
            {
                if (File.Exists(strPath))
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(22), 4, con, transfer);
                    if (App.TestingLogEnable) RPCFTLog.WriteLogFile("Sent 22 - con : " + con.ToString() + ", upload_file : " + strPath);
                    bool stopFT = false;
                    // A connection with no entry in abortFTDic is treated as not aborted.
                    if (App.abortFTDic.ContainsKey(con))
                    {
                        stopFT = App.abortFTDic[con];
                    }
                    if (!stopFT)
                    {
                        UpdateUI("Transferring file" + strPath);
                        // A false result from StartFileTransfer returns immediately and skips the
                        // stop check and the button update below.
                        if (!StartFileTransfer(strPath, con, transfer))
                        {
                            RPCFTLog.WriteLogFile("upload file return : " + con.ToString());
                            return;
                        }
                        // After a transfer that ended because of a stop request, the stop button
                        // is switched to Close.
                        if (App.GetstopFT(con))
                        {
                            UpdateStopOrClose(Properties.strings.String_Close);
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("AbortFT is true");
                        UpdateStopOrClose(Properties.strings.String_Close);
                    }
                }
                else
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(46), 4, con, transfer);
                    RPCFTLog.WriteLogFile("FilePath " + strPath + " doesn't exist anymore.");
                }
					
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("Exception : upload_file : " + exp?.ToString());
            }
        }

    }
}
