/*
 * Serves host-to-viewer file transfers over the SocketCommunication singleton. The resume path
 * reports a file's size and modification time, takes the viewer's byte offset and streams the rest
 * in 51200-byte chunks. A dispatcher answers a path request with a status code or hands the file
 * to StartFileTransfer, and a separate uncompressed sender is fixed to connection 0. Every
 * exchange is a strictly ordered sequence of fixed-size and length-prefixed reads and writes, so
 * the viewer must use the same field widths in the same order. Chunk loops poll the shared
 * App.stopFT flag and, for newer viewers, read one-byte acknowledgements that can abort or stop
 * the transfer, while byte totals collect in TotalSizeForthisSession and are folded into
 * RPCSettings.ini by UpdateFTSizeInIni.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Text;
using System.Web;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Controls;
using FileBrowser.cs.FTLibrary;
using FileBrowser.cs;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace BranoVo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// H2V : Transfers the missing data of a file from Host to Viewer based on the offset received from the Viewer.
        /// </summary>
        private bool InitiateResumeBackupH2V(int con = 0, bool transfer = false)
        {

            // retValue is never changed, so the method returns false only when the viewer answers
            // code 50. Every other path returns true, including failures that are caught and
            // logged by the outer handler.
            bool retValue = true;
            // 50 KiB chunk size. It is also the threshold for a short read, which marks the final
            // chunk.
            int _bufferSize = 51200;

            try
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("InitiateResumeBackupH2V _bufferSize : " + _bufferSize.ToString() + ", con : " + con.ToString());
                int blockCount = 0;

                //FILE PATH REQUEST
                byte[] dataLengthBuffer = new byte[4];
                // The request arrives as a 4-byte Int32 path length followed by that many UTF-8
                // path bytes, and each buffer is filled through the ref parameter before it is
                // decoded.
                SocketCommunication.GetInstance.Receive(ref dataLengthBuffer, 4, 0, con, transfer);
                int dataLength = BitConverter.ToInt32(dataLengthBuffer, 0);
                // Only the received path length is added to the session total here; no file byte
                // count is added anywhere else in this method.
                TotalSizeForthisSession += dataLength; //To log in ini

                // A zero or negative length ends the request as success without sending anything
                // back, so the viewer receives no size header in that case.
                if (dataLength < 1) { return retValue; }


                byte[] pathbuffer = new byte[dataLength];
                SocketCommunication.GetInstance.Receive(ref pathbuffer, dataLength, 0, con, transfer);
                string strDestFilePath = Encoding.UTF8.GetString(pathbuffer, 0, dataLength);
                // The viewer-supplied path goes through WindowsPath before any file access, and
                // the converted form is also the one shown in the UI messages below.
                strDestFilePath = WindowsPath(strDestFilePath);
                UpdateUI(BranoVo.Properties.strings.String_Resumingfiletransfer + strDestFilePath);
                bool retVal = false;
                //For excluded extensions : do NOT use compression
                string ext = Path.GetExtension(strDestFilePath);
                // The extension is looked up with a trailing "|" appended, so ".zip" is searched
                // as ".zip|". A true result makes every send branch below use the uncompressed
                // sender.
                retVal = RPCConstants.EXCLUDE_EXTN.Contains(ext + "|");

                // FileInfo.Length throws FileNotFoundException for a missing file. This happens
                // outside the inner try, so the exception reaches the outer catch, is only logged,
                // and the viewer receives no header.
                FileInfo f = new FileInfo(strDestFilePath);
                long sourceFileSize = f.Length;
                //FileModified Time
                string lastWriteTime = f.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                byte[] sourceFileSizeBuffer = BitConverter.GetBytes(sourceFileSize);
                byte[] lastWriteTimeBuffer = Encoding.UTF8.GetBytes(lastWriteTime);
                int lastWritetimelength = lastWriteTimeBuffer.Length;
                byte[] lastWritetimelengthBuffer = BitConverter.GetBytes(lastWritetimelength);

                // The length field is sent exactly as assigned here and is not computed from the
                // fields that follow it.
                int LenofFileSizeWritetime = 36; // this value is staticly assigned to avoid calculation of length everytime so that Viewer Could read it staticly

                // Header order is a 4-byte constant, an 8-byte Int64 file size, a 4-byte Int32
                // timestamp length, then the UTF-8 timestamp bytes.
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(LenofFileSizeWritetime), 4, con, transfer);
                SocketCommunication.GetInstance.Send(sourceFileSizeBuffer, 8, con, transfer);
                SocketCommunication.GetInstance.Send(lastWritetimelengthBuffer, 4, con, transfer);
                SocketCommunication.GetInstance.Send(lastWriteTimeBuffer, lastWritetimelength, con, transfer);

                byte[] seekPosBuffer = new byte[8];
                // The viewer replies with an 8-byte Int64 offset, and reading restarts from that
                // position in the file.
                SocketCommunication.GetInstance.Receive(ref seekPosBuffer, 8, 0, con, transfer);
                long seekPos = BitConverter.ToInt64(seekPosBuffer, 0);
                FileBrowser.cs.RPCFTLog.WriteLogFile("seekPos : " + seekPos.ToString() + ", con : " + con.ToString());

                try
                {
                    // When this is true, acknowledgements are read only after every 25th block
                    // instead of after each block. It is evaluated once, before streaming starts.
                    bool bIsExceptFF = VersionCheckFor25AckSupport();

                    // FileShare.ReadWrite lets the file be read while other processes still have
                    // it open for writing.
                    FileStream inFile = new FileStream(strDestFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                    //Seek Position to send Reamining Part
                    inFile.Seek(seekPos, SeekOrigin.Begin);
                    // This is the size of the first read. A 120000-byte file resumed at offset
                    // 20000 leaves 100000 bytes, so count is 51200; resumed at 100000 it leaves
                    // 20000, so count is 20000 and that single read is also the last. An offset
                    // equal to the length gives 0, an empty buffer and the zero-length end marker
                    // below.
                    long count = Math.Min(_bufferSize, inFile.Length - seekPos);

                    // Later reads request _bufferSize bytes into this array. That only happens
                    // when the first read filled 51200 bytes, so the array is then 51200 bytes
                    // long.
                    byte[] _buffer = new byte[count];

                    int charsRead = 0;
                    try
                    {
                        // A read failure disposes the stream and rethrows.
                        // UnauthorizedAccessException and IOException then reach the handlers at
                        // the end of this block, and any other exception reaches the outer catch.
                        charsRead = inFile.Read(_buffer, 0, Convert.ToInt32(count));
                    }
                    catch (Exception)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitiateResumeBackupH2V charsRead 1 con : " + con.ToString());
                        charsRead = 0;
                        inFile.Dispose();
                        throw;
                    }
                    if (charsRead == 0)
                    {
                        // Nothing is left to send. The end marker is an 8-byte zero for viewers
                        // below version 5, OS type 6 or Mac viewers, and a 4-byte zero otherwise,
                        // so its width must match what that viewer reads. The normal end-of-file
                        // marker after the loop is always 4 bytes.
                        if (App.m_iFTViewerVersion < 5 || RPC_FT_V_OSTYPE == 6 || App.ISViewerMAC)
                        {
                            long flushed = 0; // Ends Send with long value 
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(flushed), 8, con, transfer);
                        }
                        else
                        {
                            int flushed = 0; // Ends Send with int value 
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(flushed), 4, con, transfer);
                        }
                        FileBrowser.cs.RPCFTLog.WriteLogFile("InitiateResumeBackupH2V Sent 0 kb, con : " + con.ToString());
                        inFile.Dispose();
                        return retValue;
                    }

                    // Each pass sends the chunk already in _buffer and then reads the next one. A
                    // short non-empty read goes to a branch that sends it and breaks, while a
                    // zero-byte read after a full chunk ends the loop through its condition. With
                    // 102400 bytes remaining, for example, there are two full chunks and a third
                    // read of 0.
                    while (charsRead > 0)
                    {
                        // The stop flag is polled before every chunk. The host answers with the
                        // 4-byte value -5, writes the running total to the ini file and returns
                        // true.
                        if (App.stopFT)
                        {
                            byte[] stopAcknowledgementPackage =
                                BitConverter.GetBytes(-5);
                            SocketCommunication.GetInstance.Send(stopAcknowledgementPackage, 4, con, transfer);
                            inFile.Dispose();
                            inFile.Close();
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                            UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                            UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                            FileBrowser.cs.RPCFTLog.WriteLogFile("DEBUG_LOG : InitiateResumeBackupH2V");
                            UpdateFTSizeInIni();
                            return retValue;
                        }
                        if (!retVal)
                        {
                            this.SendChunkForProcessingWithCompression(_buffer, charsRead, con, transfer);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(_buffer, charsRead, con, transfer);
                        }
                        // blockCount counts only the chunks sent in this call, counted from the
                        // resume offset, so the every-25th acknowledgement cadence starts over on
                        // each resumed transfer.
                        blockCount++;

                        Array.Clear(_buffer, 0, _buffer.Length);

                        // The first read was already short, so this chunk was the last one. Its
                        // acknowledgement is read here, and the loop then breaks to the 4-byte end
                        // marker.
                        if (charsRead < _bufferSize)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("File less than 50KB 1 : " + con.ToString());
                            // Acknowledgements are exchanged only with viewer version 5 or later,
                            // OS type 6 or 7, or the Helpdesk product. Other viewers receive the
                            // chunks back to back, and no reply is read.
                            if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                            {
                                byte[] viewerAck = new byte[1];
                                if (bIsExceptFF)
                                {
                                    // With 25-block batching, a reply is read only when blockCount
                                    // is a multiple of 25. Otherwise viewerAck stays 0, so neither
                                    // the 50 check nor the 45 check below can match.
                                    if (blockCount % 25 == 0)
                                    {
                                        // The timeout passed to Receive is 60000 ms when
                                        // App.bIsFileAccess is set and 0 otherwise.
                                        int nSockReceiveTimeout = 0;
                                        if (App.bIsFileAccess)
                                        {
                                            nSockReceiveTimeout = 60000; //1 Mins
                                        }
                                        SocketCommunication.GetInstance.Receive(ref viewerAck, 1, nSockReceiveTimeout, con, transfer);
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con.ToString());
                                        // On code 50 the method returns false without sending an
                                        // end marker.
                                        if (viewerAck[0] == (byte)50) //Chunk Not Received
                                        {
                                            FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50");
                                            inFile.Dispose();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref viewerAck, 1, 0, con, transfer);
                                    if (viewerAck[0] == (byte)50) //Chunk Not Received
                                    {
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50 - 4");
                                        inFile.Dispose();
                                        return false;
                                    }
                                }

                                // Besides the reply described below, this sets the shared
                                // App.stopFT flag, so any other loop that polls it also sees the
                                // stop.
                                if (viewerAck[0] == (byte)45)
                                {
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Stop next chunk of data");
                                    // Viewer wants to stop further data/chunks
                                    // He will send a special flag (45). We interpret this and send a flag from host (-5) to viewer
                                    // This means that host has received the flag are stopping all monitoring and reading activity
                                    App.stopFT = true;
                                    byte[] stopAcknowledgementPackage =
                                        BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(stopAcknowledgementPackage, 4, con, transfer);
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                    UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);

                                    inFile.Dispose();
                                    UpdateFTSizeInIni();
                                    return retValue;
                                }
                            }
                            // Control reaches this break once the last chunk has been
                            // acknowledged, or when no acknowledgement applies. It falls through
                            // to the 4-byte zero end marker after the loop.
                            break;
                        }

                        try
                        {
                            // This reads up to 51200 bytes into the reused array. A result of 0
                            // means end of file, and the loop exits on its condition after the
                            // acknowledgement step at the bottom.
                            charsRead = inFile.Read(_buffer, 0, _bufferSize);
                        }
                        catch (Exception)
                        {
                            inFile.Dispose();
                            FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitiateResumeBackupH2V charsRead 1 con : " + con.ToString());
                            charsRead = 0;
                            throw;
                        }

                        // A short, non-empty read means this is the final chunk. The branch
                        // bypasses the acknowledgement at the bottom of the loop, so the first
                        // acknowledgement block here answers for the previous chunk and the second
                        // one, after sending, answers for this final chunk.
                        if (charsRead < _bufferSize && charsRead > 0)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("File less than 50KB 2 : " + con.ToString());
                            // Exactly charsRead bytes are copied, so the sender receives an array
                            // whose length equals the chunk size; 48800 remaining bytes produce a
                            // 48800-byte array.
                            byte[] lastBuffer1 = new byte[charsRead];
                            int i;
                            for (i = 0; i < charsRead; i++)
                            {
                                lastBuffer1[i] = _buffer[i];
                            }

                            // This is the acknowledgement for the chunk sent on the previous pass.
                            // It is read before the final chunk goes out, while blockCount still
                            // counts only the chunks sent so far.
                            if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                            {
                                byte[] viewerAck = new byte[1];
                                if (bIsExceptFF)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        int nSockReceiveTimeout = 0;
                                        if (App.bIsFileAccess)
                                        {
                                            nSockReceiveTimeout = 60000; //1 Mins
                                        }
                                        SocketCommunication.GetInstance.Receive(ref viewerAck, 1, nSockReceiveTimeout, con, transfer);
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con.ToString());
                                        if (viewerAck[0] == (byte)50) //Chunk Not Received
                                        {
                                            FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50");
                                            inFile.Dispose();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref viewerAck, 1, 0, con, transfer);
                                    if (viewerAck[0] == (byte)50) //Chunk Not Received
                                    {
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50 - 4");
                                        inFile.Dispose();
                                        return false;
                                    }
                                }

                                if (viewerAck[0] == (byte)45)
                                {
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Stop next chunk of data");
                                    // Viewer wants to stop further data/chunks
                                    // He will send a special flag (45). We interpret this and send a flag from host (-5) to viewer
                                    // This means that host has received the flag are stopping all monitoring and reading activity
                                    App.stopFT = true;
                                    byte[] stopAcknowledgementPackage =
                                        BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(stopAcknowledgementPackage, 4, con, transfer);
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                    UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);

                                    inFile.Dispose();
                                    UpdateFTSizeInIni();
                                    return retValue;
                                }
                            }

                            // The stop flag is checked again between that acknowledgement and the
                            // final send, so a stop raised in between still gets -5 instead of the
                            // last chunk.
                            if (App.stopFT)
                            {
                                byte[] stopAcknowledgementPackage =
                                    BitConverter.GetBytes(-5);
                                SocketCommunication.GetInstance.Send(stopAcknowledgementPackage, 4, con, transfer);
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                inFile.Dispose();
                                inFile.Close();
                                UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                                FileBrowser.cs.RPCFTLog.WriteLogFile("DEBUG_LOG : InitiateResumeBackupH2V");
                                UpdateFTSizeInIni();
                                return retValue;
                            }
                            if (!retVal)
                            {
                                this.SendChunkForProcessingWithCompression(lastBuffer1, lastBuffer1.Length, con, transfer);
                            }
                            else
                            {
                                SendChunkForProcessingWithoutCompression(lastBuffer1, lastBuffer1.Length, con, transfer);
                            }

                            // The final chunk is counted before its acknowledgement check, so the
                            // cadence stays tied to the total number of chunks sent. If this is
                            // the 25th chunk, for example, a reply is read.
                            blockCount++;

                            Array.Clear(_buffer, 0, _buffer.Length);
                            Array.Clear(lastBuffer1, 0, lastBuffer1.Length);

                            // This is the acknowledgement for the final chunk; after it the loop
                            // breaks to the end marker.
                            if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                            {

                                byte[] viewerAck = new byte[1];
                                if (bIsExceptFF)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        int nSockReceiveTimeout = 0;
                                        if (App.bIsFileAccess)
                                        {
                                            nSockReceiveTimeout = 60000; //1 Mins
                                        }
                                        SocketCommunication.GetInstance.Receive(ref viewerAck, 1, nSockReceiveTimeout, con, transfer);
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con.ToString());
                                        if (viewerAck[0] == (byte)50) //Chunk Not Received
                                        {
                                            FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50");
                                            inFile.Dispose();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref viewerAck, 1, 0, con, transfer);
                                    if (viewerAck[0] == (byte)50) //Chunk Not Received
                                    {
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50 - 4");
                                        inFile.Dispose();
                                        return false;
                                    }
                                }

                                if (viewerAck[0] == (byte)45)
                                {
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Stop next chunk of data");
                                    // Viewer wants to stop further data/chunks
                                    // He will send a special flag (45). We interpret this and send a flag from host (-5) to viewer
                                    // This means that host has received the flag are stopping all monitoring and reading activity
                                    App.stopFT = true;
                                    byte[] stopAcknowledgementPackage =
                                        BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(stopAcknowledgementPackage, 4, con, transfer);
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                    UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);

                                    inFile.Dispose();
                                    UpdateFTSizeInIni();
                                    return retValue;
                                }
                            }
                            break;
                        }

                        // This is the acknowledgement for the full chunk just sent, reached when
                        // the next read returned another full chunk or nothing. After an empty
                        // read the loop then exits through its condition.
                        if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                        {

                            byte[] viewerAck = new byte[1];
                            if (bIsExceptFF)
                            {
                                if (blockCount % 25 == 0)
                                {
                                    int nSockReceiveTimeout = 0;
                                    if (App.bIsFileAccess)
                                    {
                                        nSockReceiveTimeout = 60000; //1 Mins
                                    }
                                    SocketCommunication.GetInstance.Receive(ref viewerAck, 1, nSockReceiveTimeout, con, transfer);
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con.ToString());
                                    if (viewerAck[0] == (byte)50) //Chunk Not Received
                                    {
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50");
                                        inFile.Dispose();
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                SocketCommunication.GetInstance.Receive(ref viewerAck, 1, 0, con, transfer);
                                if (viewerAck[0] == (byte)50) //Chunk Not Received
                                {
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50 - 4");
                                    inFile.Dispose();
                                    return false;
                                }
                            }

                            if (viewerAck[0] == (byte)45)
                            {
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Stop next chunk of data");
                                // Viewer wants to stop further data/chunks
                                // He will send a special flag (45). We interpret this and send a flag from host (-5) to viewer
                                // This means that host has received the flag are stopping all monitoring and reading activity
                                App.stopFT = true;
                                byte[] stopAcknowledgementPackage = BitConverter.GetBytes(-5);
                                SocketCommunication.GetInstance.Send(stopAcknowledgementPackage, 4, con, transfer);
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);

                                inFile.Dispose();
                                UpdateFTSizeInIni();
                                return retValue;
                            }
                        }
                    }

                    // On a normal finish the stream is disposed and a 4-byte zero marks end of
                    // data, with none of the viewer-type checks used for the empty case. The
                    // session total is then written to the ini file.
                    inFile.Dispose();
                    byte[] flushBytes = BitConverter.GetBytes(0);
                    SocketCommunication.GetInstance.Send(flushBytes, 4, con, transfer);
                    UpdateFTSizeInIni();
                    UpdateUI(BranoVo.Properties.strings.String_Filetransfersuccessfullycompleted);
                }
                catch (UnauthorizedAccessException)
                {
                    // An open or read failure sets the shared partial-failure flag and sends a
                    // 4-byte zero in place of further data. The method then returns true, so the
                    // caller carries on with its work.
                    App.H2VPartialTransferFailure = true;
                    int flushed = 0;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(flushed), 4, con, transfer);

                    UpdateUI(strDestFilePath + BranoVo.Properties.strings.String_cannotbeaccessedduetopermissionissue);
                    return retValue;
                }

                catch (IOException)
                {
                    // IOException covers errors raised while opening, seeking or reading,
                    // including the rethrow from a failed read. It is handled like the permission
                    // case but shows a different UI message.
                    App.H2VPartialTransferFailure = true;
                    int flushed = 0;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(flushed), 4, con, transfer);
                    UpdateUI(strDestFilePath + BranoVo.Properties.strings.String_cannotbeaccessedduetofilepermissionissue);
                    return retValue;
                }
            }
            catch (Exception e)
            {
                // Any other exception, including those from Send or Receive during the header
                // exchange, is only logged, and the method still returns true.
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitiateResumeBackupH2V : " + e.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// This handler receives a 4-byte path length and a UTF-8 path from the viewer. A directory
        /// is refused with a status code chosen by viewer version, and any other path goes to
        /// upload_file.
        /// </summary>
        public void StartH2VBackup(int con = 0, bool transfer = false)
        {
            try
            {
                //READ FILELEN
                byte[] FilepathLengthbuffer = new byte[4];
                SocketCommunication.GetInstance.Receive(ref FilepathLengthbuffer, 4, 0, con, transfer);
                int filepathLen = BitConverter.ToInt32(FilepathLengthbuffer, 0);
                //READ filecopath
                byte[] filepathbuffer = new byte[filepathLen];
                SocketCommunication.GetInstance.Receive(ref filepathbuffer, filepathLen, 0, con, transfer);
                string filecopath = Encoding.UTF8.GetString(filepathbuffer, 0, filepathLen);
                FileBrowser.cs.RPCFTLog.WriteLogFile("StartH2VBackup with con : " + con.ToString() + "path len : " + filepathLen.ToString());
                FileBrowser.cs.RPCFTLog.WriteLogFile("StartH2VBackup with con : " + con.ToString() + "filePath : " + filecopath);
                filecopath = WindowsPath(filecopath);
                if (Directory.Exists(filecopath))
                {
                    // A version of 0 means it is not known yet, so it is loaded from
                    // RPCSettings.ini. int.Parse throws on a missing or non-numeric entry, and the
                    // catch below logs that without replying.
                    if (App.m_iFTViewerVersion == 0)
                    {
                        IniFile iniTemp = new IniFile("RPCSettings.ini");
                        App.m_iFTViewerVersion =
                            int.Parse(iniTemp.Read("Connected_Viewer_Version", "General Settings"));
                    }


                    // Directories are not sent. Viewers at version 4 or later get 70 and older
                    // ones get 46, the same value upload_file sends for a missing file.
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
                {
                    upload_file(filecopath, con, transfer);
                }
            }

            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartH2VBackup : " + ex.ToString());
            }
        }

        /// <summary>
        /// This sends status 22 when the file exists, or 46 when it does not, and the viewer reads
        /// this 4-byte status before any file data.
        /// </summary>
        public void upload_file(string strPath, int con, bool transfer = false)
        {
            try
            {
                if (File.Exists(strPath))
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(22), 4, con, transfer);
                    FileBrowser.cs.RPCFTLog.WriteLogFile("Sent 22 - con : " + con.ToString() + ", upload_file : " + strPath);
                    // When the transfer was aborted, status 22 has already been sent but no data
                    // follows; only the button text changes to Close.
                    if (!App.abortFT)
                    {
                        UpdateUI("Transferring file" + strPath);
                        // StartFileTransfer does the actual streaming. A false result returns at
                        // once and skips the button update.
                        if (!this.StartFileTransfer(strPath, con, transfer))
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("upload file return : " + con.ToString());
                            return;
                        }
                        // A stop raised while the file was being transferred switches the button
                        // text to Close.
                        if (App.stopFT)
                        {
                            UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                        }
                    }
                    else
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("AbortFT is true");
                        UpdateStopOrClose(BranoVo.Properties.strings.String_Close);

                    }
                }
                else
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(46), 4, con, transfer);
                    FileBrowser.cs.RPCFTLog.WriteLogFile("FilePath " + strPath + " doesn't exist anymore.");
                }
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception : upload_file : " + e);
            }
        }
        //FOR LOGGING
        private void UpdateFTSizeInIni()
        {
            // The stored FTFileSize is folded into TotalSizeForthisSession and the sum is written
            // back, so the ini keeps a running total. With the field at 100 and the ini at 500,
            // both become 600. The added ini value also stays in the field for later calls.
            long totalSizeinIni = 0;
            IniFile iniTemp = new IniFile("RPCSettings.ini");
            string ftsizeinIni = iniTemp.Read("FTFileSize", "General Settings");
            if (!string.IsNullOrEmpty(ftsizeinIni))
            {
                // A missing or empty entry counts as 0. Convert.ToInt64 throws on a non-numeric
                // entry, and with no catch here the exception goes to the caller's handler.
                totalSizeinIni = Convert.ToInt64(ftsizeinIni);
            }
            TotalSizeForthisSession += totalSizeinIni;
            iniTemp.Write("FTFileSize", TotalSizeForthisSession.ToString(), "General Settings");

        }

        /// <summary>
        /// This streams a file in 51200-byte chunks on connection 0 without compression, seeking or
        /// acknowledgements. It polls App.stopFT before each send and ends with a 4-byte zero.
        /// </summary>
        private void StartFileTransferForPrint(string strSourceFilePath)
        {

            try
            {
                int _bufferSize = 51200;
                int charsRead;
                FileStream inFile = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                long count = Math.Min(_bufferSize, inFile.Length);

                byte[] _buffer = new byte[count];

                charsRead = 0;
                try
                {
                    // A failure on this first read is swallowed and treated as an empty file, so
                    // the viewer receives only the 4-byte zero marker.
                    charsRead = inFile.Read(_buffer, 0, Convert.ToInt32(count));
                }
                catch (Exception)
                {
                    charsRead = 0;
                }
                // For an empty file or a failed first read, a 4-byte zero is sent and the method
                // returns.
                if (charsRead == 0)
                {
                    int flushed = 0;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(flushed), 4, 0, false);
                    inFile.Dispose();
                    return;
                }

                while (charsRead > 0)
                {
                    if (App.stopFT)
                    {
                        byte[] stopAcknowledgementPackage =
                            BitConverter.GetBytes(-5);
                        SocketCommunication.GetInstance.Send(stopAcknowledgementPackage, 4, 0, false);

                        FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                        inFile.Dispose();
                        inFile.Close();
                        UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                        UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                        return;
                    }

                    // The whole array is sent. It was sized to the first read's request, which is
                    // at most 51200 bytes.
                    SendChunkForProcessingWithoutCompression(_buffer, _buffer.Length, 0, false);

                    // A first read shorter than 51200 bytes means the whole file fit in one chunk.
                    if (charsRead < _bufferSize)
                    {
                        if (App.TestingLogEnable)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Exiting before second loop as file size [" + charsRead + " B] is less than 30KB ");
                        }
                        break;

                    }

                    // A failure on a later read ends the loop early, and the end marker is still
                    // sent, so the viewer receives fewer bytes rather than an error code.
                    try
                    {
                        charsRead = inFile.Read(_buffer, 0, _bufferSize);
                    }
                    catch (Exception)
                    {
                        charsRead = 0;
                        break;
                    }

                    // A final short chunk is copied to an exact-size array, the stop flag is
                    // checked again, and the chunk is sent before the loop ends. A read of exactly
                    // 0 after a full chunk leaves the loop through its condition instead.
                    if (charsRead < _bufferSize && charsRead > 0)
                    {
                        byte[] lastBuffer1 = new byte[charsRead];
                        for (int i = 0; i < charsRead; i++)
                        {
                            lastBuffer1[i] = _buffer[i];
                        }

                        if (App.stopFT)
                        {
                            byte[] stopAcknowledgementPackage =
                                BitConverter.GetBytes(-5);
                            SocketCommunication.GetInstance.Send(stopAcknowledgementPackage, 4, 0, false);

                            FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                            inFile.Dispose();
                            inFile.Close();
                            UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                            UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                            return;
                        }
                        SendChunkForProcessingWithoutCompression(lastBuffer1, lastBuffer1.Length, 0, false);

                        break;
                    }
                }

                inFile.Dispose();
                inFile.Close();

                // This end-of-data marker follows every path that was not stopped, including the
                // early break after a failed read.
                byte[] flushBytesLocal = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(flushBytesLocal, 4, 0, false);
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartFileTransferForPrint : " + e.ToString());
            }
        }
    }
}
