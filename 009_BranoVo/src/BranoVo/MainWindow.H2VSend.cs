/*
 * Streams local files to the connected peer over the shared socket. StartFileTransfer sends a size
 * and last-write-time header, then reads the file in 51200-byte chunks and passes each chunk to
 * SendChunkForProcessingWithCompression or SendChunkForProcessingWithoutCompression, which write
 * length-prefixed frames that are compressed, encrypted, or sent raw depending on the connection
 * type. Between chunks it reads one-byte acknowledgements that can abort the transfer (50) or stop
 * it (45), and it ends each file with a 4-byte trailer: 0 when complete, -5 when stopped. The
 * viewer version (App.m_iFTViewerVersion) and OS type (RPC_FT_V_OSTYPE) are shared state, read
 * from RPCSettings.ini whenever they are still zero, and they decide the header order and the ack
 * style. InitiateBackupFromHost reads the reverse direction's list of names, UpdateUI marshals log
 * text onto the UI thread, and ValidateFilePath strips characters that are illegal in a file name.
 */
using System;
using System.IO;
using System.Windows;
using System.Net.Sockets;
using System.Text;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Reflection;
using FileBrowser.cs;
using System.Security.AccessControl;
using System.Security.Principal;
using zlib;
using BranoVo.Properties;

using Clipboard = System.Windows.Clipboard;
using Brushes = System.Windows.Media.Brushes;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using System.Globalization;
using Application = System.Windows.Application;

namespace BranoVo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns false only when the peer answers with byte 50 or an unexpected exception reaches
        /// the outer catch. Every other exit returns bContinueTransfer, which is never changed from
        /// true, including stops and unreadable files.
        /// </summary>
        private bool StartFileTransfer(string strSourceFilePath, int con, bool transfer = false)
        {
            bool bContinueTransfer = true;
            // Chunk size in bytes. A read shorter than this is treated as the file's last chunk.
            int bufferSize = 51200;

            try
            {                
                RPCFTLog.WriteLogFile("con : " + con + ", StartFileTransfer filepath : " + strSourceFilePath + ", bufferSize : " + bufferSize);
                int blockCount = 0;
                bool isExcludeExtn = false;
                // A file with no extension searches for "|" alone, so it matches whenever the list
                // holds any separator. String.Contains is ordinal, so ".ZIP" and ".zip" are
                // different keys.
                string extn = Path.GetExtension(strSourceFilePath);
                //isExcludeExtn=true, do not compress the file, directly send it
                isExcludeExtn = RPCConstants.EXCLUDE_EXTN.Contains(extn + "|");
                
                FileInfo fiTemp = new FileInfo(strSourceFilePath);
                long fileSize = fiTemp.Length;
                // Added before anything is read or sent, so a file that later fails still counts
                // toward the session total.
                TotalSizeForthisSession += fileSize;
                // The fixed invariant format always yields 19 ASCII characters, for example
                // "03/07/2024 14:05:09". The UTF-8 block is therefore 19 bytes, and the length
                // block sent with it holds 19.
                string lastWriteTime = fiTemp.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                // The 8-byte long is written in the machine's byte order, which is what the
                // receiver must decode.
                byte[] fileSizeBlock = BitConverter.GetBytes(fileSize);
                byte[] lastWriteTimeBlock = Encoding.UTF8.GetBytes(lastWriteTime);
                int lastWriteTimeLength = lastWriteTimeBlock.Length;
                byte[] lastWriteTimeLengthBlock = BitConverter.GetBytes(lastWriteTimeLength);

                // Lazily loads the viewer version from the ini file. A missing or non-numeric
                // value makes int.Parse throw into the outer catch, which makes the method return
                // false.
                if (App.m_iFTViewerVersion == 0)
                {
                    IniFile IV = new IniFile("RPCSettings.ini");
                    App.m_iFTViewerVersion = int.Parse(IV.Read("Connected_Viewer_Version", "General Settings"));
                }
                // An empty OS entry leaves RPC_FT_V_OSTYPE at 0, so every later check against 0
                // reloads the ini again.
                if (RPC_FT_V_OSTYPE == 0)
                {
                    IniFile IC = new IniFile("RPCSettings.ini");
                    string connOS = IC.Read("Connected_Os_Version", "General Settings");
                    if (connOS != null && !string.IsNullOrEmpty(connOS))
                    {
                        RPC_FT_V_OSTYPE = int.Parse(connOS);
                    }
                }

                if (App.m_iFTViewerVersion >= 5 && !App.ISViewerMAC && RPC_FT_V_OSTYPE != 6)
                {
                    SocketCommunication.GetInstance.Send(fileSizeBlock, 8, con, transfer);
                    SocketCommunication.GetInstance.Send(lastWriteTimeLengthBlock, 4, con, transfer);
                    SocketCommunication.GetInstance.Send(lastWriteTimeBlock, lastWriteTimeLength, con, transfer);
                }
                
                FileStream mFIleStream = null;
                try
                {
                    bool ackAfter25Chunks = VersionCheckFor25AckSupport();
                    // FileShare.ReadWrite lets the file be read while other processes still have
                    // it open for writing. A permission failure here lands in the
                    // UnauthorizedAccessException handler.
                    mFIleStream = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                    // For files smaller than the buffer, the chunk array is sized to the file. For
                    // example, a 30000-byte file gets a 30000-byte array, so the first chunk
                    // carries no padding.
                    long bytesToRead = Math.Min(bufferSize, mFIleStream.Length);
                    byte[] fileChunk = new byte[bytesToRead];

                    int charsRead = 0;
                    try
                    {
                        charsRead = mFIleStream.Read(fileChunk, 0, Convert.ToInt32(bytesToRead));
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ StartFileTransfer charsRead 1, con : " + con);
                        charsRead = 0;
                        mFIleStream.Dispose();
                        // Rewrapped as IOException so the handler below sends a 0 trailer and
                        // reports a permission problem instead of falling to the outer catch.
                        throw new IOException(ex.Message, ex);
                    }
  
                    // Empty file. The end marker's width depends on the viewer: older, OS-6 or Mac
                    // viewers got no header yet and receive an 8-byte zero size. Newer viewers
                    // already have the header and receive a 4-byte zero trailer.
                    if (charsRead == 0)
                    {
                        if (App.m_iFTViewerVersion < 5 || RPC_FT_V_OSTYPE == 6 || App.ISViewerMAC)
                        {
                            long emptySize = 0;
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(emptySize), 8, con, transfer);
                        }
                        else
                        {
                            int emptySize = 0;
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(emptySize), 4, con, transfer);
                        }
                        RPCFTLog.WriteLogFile("StartFileTransfer Sent 0 kb, con : " + con);
                        mFIleStream.Dispose();
                        if (RPC_FT_V_OSTYPE == 6 && App.Productname == "Helpdesk")
                        {
                            // The label shows the file name after the last backslash. For
                            // "C:\\a\\b.txt" it shows "b.txt".
                            FTInitiatorLableChange_forHDWebViewer(strSourceFilePath.Substring(strSourceFilePath.LastIndexOf("\\") + 1), "sent");
                        }
                        else
                        {
                            FTInitiatorLableChange(lSendFileCount += 1, 0);
                        }
                        UpdateUI(Properties.strings.String_Filetransfercomplete);
                        return bContinueTransfer;
                    }

                    if (App.m_iFTViewerVersion == 0)
                    {
                        IniFile IV = new IniFile("RPCSettings.ini");
                        App.m_iFTViewerVersion = int.Parse(IV.Read("Connected_Viewer_Version", "General Settings"));
                    }
                    if (RPC_FT_V_OSTYPE == 0)
                    {
                        IniFile IC = new IniFile("RPCSettings.ini");
                        string connOS = IC.Read("Connected_Os_Version", "General Settings");
                        if (connOS != null && !string.IsNullOrEmpty(connOS))
                        {
                            RPC_FT_V_OSTYPE = int.Parse(connOS);
                        }
                    }

                    if (!(App.m_iFTViewerVersion >= 5 && RPC_FT_V_OSTYPE != 6 && !App.ISViewerMAC))
                    {
                        SocketCommunication.GetInstance.Send(fileSizeBlock, 8, con, transfer);
                        SocketCommunication.GetInstance.Send(lastWriteTimeLengthBlock, 4, con, transfer);
                        SocketCommunication.GetInstance.Send(lastWriteTimeBlock, lastWriteTimeLength, con, transfer);
                    }

                    while (charsRead > 0)
                    {
                        // App.stopFT can be set by the byte-45 handling or elsewhere. The stop is
                        // signalled to the receiver as a 4-byte -5 in place of the next chunk.
                        if (App.stopFT)
                        {
                            byte[] result = BitConverter.GetBytes(-5);
                            SocketCommunication.GetInstance.Send(result, 4, con, transfer);
                            RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                            UpdateUI(Properties.strings.String_Filetransferstopped);
                            mFIleStream.Dispose();
                            UpdateFTSizeInIni();
                            return bContinueTransfer;
                        }
                      
                        if (!isExcludeExtn)
                        {
                            SendChunkForProcessingWithCompression(fileChunk, fileChunk.Length, con, transfer);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(fileChunk, fileChunk.Length, con, transfer);
                        }
                        blockCount++;
                        Array.Clear(fileChunk, 0, fileChunk.Length);
                        // A first read shorter than the buffer means the whole file fit in one
                        // chunk. Only its acknowledgement remains before the loop ends.
                        if (charsRead < bufferSize)
                        {
                            RPCFTLog.WriteLogFile("File less than 50KB 3 : " + con);
                            // This ack condition differs from the header condition: Mac viewers
                            // with version 5 or higher and OS type 7 also exchange
                            // acknowledgements.
                            if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                            {
                                byte[] buffer = new byte[1];
                                // With 25-chunk support, a byte is read only when blockCount is a
                                // multiple of 25. Otherwise buffer[0] stays 0 and neither the 50
                                // nor the 45 check fires.
                                if (ackAfter25Chunks)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        int tempTimeout = 0;
                                        if (App.bIsFileAccess)
                                        {
                                            tempTimeout = 60000;
                                        }
                                        SocketCommunication.GetInstance.Receive(ref buffer, 1, tempTimeout, con, transfer);
                                        RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con);
                                        // Byte 50 from the peer aborts this file without sending a
                                        // trailer and returns false to the caller.
                                        if ((char)buffer[0] == 50)
                                        {
                                            RPCFTLog.WriteLogFile("Received 50");
                                            mFIleStream.Dispose();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref buffer, 1, 0, con, transfer);
                                    if ((char)buffer[0] == 50)
                                    {
                                        RPCFTLog.WriteLogFile("Received 50 - 4");
                                        mFIleStream.Dispose();
                                        return false;
                                    }
                                }

                                // Byte 45 asks to stop. It sets the global stop flag, sends -5,
                                // and saves the transferred size.
                                if ((char)buffer[0] == 45)
                                {
                                    RPCFTLog.WriteLogFile("Stop next chunk of data");
                                    App.stopFT = true;
                                    byte[] result = BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(result, 4, con, transfer);
                                    RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                    UpdateUI(Properties.strings.String_Filetransferstopped);
                                    mFIleStream.Dispose();
                                    UpdateFTSizeInIni();
                                    return bContinueTransfer;
                                }
                            }
                            break;
                        }
                        
                        try
                        {
                            charsRead = mFIleStream.Read(fileChunk, 0, bufferSize);
                        }

                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("E @ StartFileTransfer charsRead 2, con : " + con);
                            // A read failure mid-file sends -5 as a stop marker and flags a
                            // partial failure, yet returns true so the caller's sequence can
                            // continue.
                            App.H2VPartialTransferFailure = true;
                            mFIleStream.Dispose();
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(-5), 4, con, transfer);
                            UpdateUI(strSourceFilePath + Properties.strings.String_cannotbeaccessedduetofilepermissionissue);
                            UpdateFTSizeInIni();
                            return bContinueTransfer;
                        }
                        // Final partial chunk. Its data is copied into an exact-length array so
                        // that no cleared tail of fileChunk is sent.
                        if (charsRead < bufferSize && charsRead > 0)
                        {
                            RPCFTLog.WriteLogFile("File less than 50KB 4 : " + con);
                            byte[] copy = new byte[charsRead];

                            for (int index = 0; index < charsRead; index++)
                            {
                                copy[index] = fileChunk[index];
                            }

                            // Acknowledgement for the chunk sent at the top of this pass, taken
                            // before the final chunk goes out.
                            if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                            {
                                byte[] buffer = new byte[1];
                                if (ackAfter25Chunks)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        int tempTimeout = 0;
                                        if (App.bIsFileAccess)
                                        {
                                            tempTimeout = 60000;
                                        }
                                        SocketCommunication.GetInstance.Receive(ref buffer, 1, tempTimeout, con, transfer);
                                        RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con);
                                        if ((char)buffer[0] == 50)
                                        {
                                            RPCFTLog.WriteLogFile("Received 50");
                                            mFIleStream.Dispose();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref buffer, 1, 0, con, transfer);
                                    if ((char)buffer[0] == 50)
                                    {
                                        RPCFTLog.WriteLogFile("Received 50 - 4");
                                        mFIleStream.Dispose();
                                        return false;
                                    }
                                }

                                if ((char)buffer[0] == 45)
                                {
                                    RPCFTLog.WriteLogFile("Stop next chunk of data");
                                    App.stopFT = true;
                                    byte[] result = BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(result, 4, con, transfer);
                                    RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                    UpdateUI(Properties.strings.String_Filetransferstopped);
                                    mFIleStream.Dispose();
                                    UpdateFTSizeInIni();
                                    return bContinueTransfer;
                                }
                            }

                            // Checked again because the acknowledgement above may have set
                            // App.stopFT, or another thread may have.
                            if (App.stopFT)
                            {
                                byte[] result = BitConverter.GetBytes(-5);
                                SocketCommunication.GetInstance.Send(result, 4, con, transfer);
                                RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                UpdateUI(Properties.strings.String_Filetransferstopped);
                                mFIleStream.Dispose();
                                UpdateFTSizeInIni();
                                return bContinueTransfer;
                            }
                            if (!isExcludeExtn)
                            {
                                SendChunkForProcessingWithCompression(copy, copy.Length, con, transfer);
                            }
                            else
                            {
                                SendChunkForProcessingWithoutCompression(copy, copy.Length, con, transfer);
                            }
                            // Counts the final chunk so the 25-chunk test below sees its position.
                            // For example, the tail of a 120000-byte file is block 3.
                            blockCount++;
                            // Acknowledgement for the final chunk itself, before the loop is left.
                            if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                            {
                                byte[] buffer = new byte[1];
                                if (ackAfter25Chunks)
                                {
                                    if (blockCount % 25 == 0)
                                    {
                                        int tempTimeout = 0;
                                        if (App.bIsFileAccess)
                                        {
                                            tempTimeout = 60000;
                                        }
                                        SocketCommunication.GetInstance.Receive(ref buffer, 1, tempTimeout, con, transfer);
                                        RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con);
                                        if ((char)buffer[0] == 50)
                                        {
                                            RPCFTLog.WriteLogFile("Received 50");
                                            mFIleStream.Dispose();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref buffer, 1, 0, con, transfer);
                                    if ((char)buffer[0] == 50)
                                    {
                                        RPCFTLog.WriteLogFile("Received 50 - 4");
                                        mFIleStream.Dispose();
                                        return false;
                                    }
                                }

                                if ((char)buffer[0] == 45)
                                {
                                    RPCFTLog.WriteLogFile("Stop next chunk of data");
                                    App.stopFT = true;
                                    byte[] result = BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(result, 4, con, transfer);
                                    RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                    UpdateUI(Properties.strings.String_Filetransferstopped);
                                    mFIleStream.Dispose();
                                    UpdateFTSizeInIni();
                                    return bContinueTransfer;
                                }
                            }
                            break;
                        }

                        // Repeats the lazy ini load on every full chunk while either value is
                        // still zero.
                        if (App.m_iFTViewerVersion == 0)
                        {
                            IniFile IV = new IniFile("RPCSettings.ini");
                            App.m_iFTViewerVersion = int.Parse(IV.Read("Connected_Viewer_Version", "General Settings"));
                        }
                        if (RPC_FT_V_OSTYPE == 0)
                        {
                            IniFile IC = new IniFile("RPCSettings.ini");
                            string connOS = IC.Read("Connected_Os_Version", "General Settings");
                            if (connOS != null && !string.IsNullOrEmpty(connOS))
                            {
                                RPC_FT_V_OSTYPE = int.Parse(connOS);
                            }
                        }

                        // Acknowledgement for the full chunk sent at the top of this pass, taken
                        // after the next read has already happened.
                        if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                        {
                            byte[] buffer = new byte[1];
                            if (ackAfter25Chunks)
                            {
                                if (blockCount % 25 == 0)
                                {
                                    int tempTimeout = 0;
                                    if (App.bIsFileAccess)
                                    {
                                        tempTimeout = 60000;
                                    }
                                    SocketCommunication.GetInstance.Receive(ref buffer, 1, tempTimeout, con, transfer);
                                    RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con);
                                    if ((char)buffer[0] == 50)
                                    {
                                        RPCFTLog.WriteLogFile("Received 50");
                                        mFIleStream.Dispose();
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                SocketCommunication.GetInstance.Receive(ref buffer, 1, 0, con, transfer);
                                if ((char)buffer[0] == 50)
                                {
                                    RPCFTLog.WriteLogFile("Received 50 - 4");
                                    mFIleStream.Dispose();
                                    return false;
                                }
                            }

                            if ((char)buffer[0] == 45)
                            {
                                RPCFTLog.WriteLogFile("Stop next chunk of data");
                                App.stopFT = true;
                                byte[] result = BitConverter.GetBytes(-5);
                                SocketCommunication.GetInstance.Send(result, 4, con, transfer);
                                RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                UpdateUI(Properties.strings.String_Filetransferstopped);
                                mFIleStream.Dispose();
                                UpdateFTSizeInIni();
                                return bContinueTransfer;
                            }
                        }
                    }
                    // Normal end: the loop ran out of data or broke after a final chunk.
                    mFIleStream.Dispose();
                    if (App.stopFT)
                    {
                        UpdateUI(Properties.strings.String_Filetransferstopped);
                    }
                    else
                    {
                        UpdateUI(Properties.strings.String_Filetransfercomplete);
                    }
                    UpdateFTSizeInIni();
                    // The trailer is -5 if a stop was flagged by now and 0 otherwise, telling the
                    // receiver how the file ended.
                    int result_ = 0;
                    if (App.stopFT)
                    {
                        result_ = -5;
                    }
                    byte[] files = BitConverter.GetBytes(result_);
                    SocketCommunication.GetInstance.Send(files, 4, con, transfer);
                    if (RPC_FT_V_OSTYPE == 6 && App.Productname == "Helpdesk")
                    {
                        FTInitiatorLableChange_forHDWebViewer(strSourceFilePath.Substring(strSourceFilePath.LastIndexOf("\\") + 1), "sent");
                    }
                    else
                    {
                        FTInitiatorLableChange(lSendFileCount += 1, 0);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    App.H2VPartialTransferFailure = true;
                    int files = 0;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(files), 4, con, transfer);
                    UpdateUI(strSourceFilePath + Properties.strings.String_cannotbeaccessedduetopermissionissue);
                    return bContinueTransfer;
                }

                catch(IOException ex)
                {
                    App.H2VPartialTransferFailure = true;
                    int files = 0;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(files), 4, con, transfer);
                    UpdateUI(strSourceFilePath + Properties.strings.String_cannotbeaccessedduetofilepermissionissue);
                    return bContinueTransfer;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the file-stream block, such as ini parsing, FileInfo,
                // or header sends. The error is only logged, and false is returned.
                RPCFTLog.WriteLogFile("Exception in StartFIleTransfer "+ex.ToString());
                return false;
            }
            return bContinueTransfer;
        }

        /// <summary>
        /// Frame layout: a 4-byte raw length, a 4-byte compressed length, then either the
        /// compressed bytes, or a 4-byte encrypted length followed by the encrypted bytes.
        /// dataLength takes no part in this. The array's Length is used throughout.
        /// </summary>
        public void SendChunkForProcessingWithCompression(byte[] fileContents, long dataLength, int con,bool transfer=false)
        {
            byte[] blockLen;

            blockLen = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(blockLen, 4, con, transfer);

            byte[] compressedContents = compressTool.compressFileAndWriteToFile(fileContents);
            int compressedLength = compressedContents.Length;
            
            // Connection types 2, 4 and 6, and OS type 2 viewers at version 9 or higher, receive
            // compressed data without encryption. The same test appears in
            // SendChunkForProcessingWithoutCompression.
            if(App.connType == 2 || App.connType == 4 || App.connType == 6 || (RPC_FT_V_OSTYPE == 2 && App.m_iFTViewerVersion >= 9))
            {
                byte[] cLengthBlock = BitConverter.GetBytes(compressedLength);
                SocketCommunication.GetInstance.Send(cLengthBlock, 4, con, transfer);
                SocketCommunication.GetInstance.Send(compressedContents, compressedLength, con, transfer);
            }
            else
            {
                byte[] cLengthBlock = BitConverter.GetBytes(compressedLength);
                SocketCommunication.GetInstance.Send(cLengthBlock, 4, con, transfer);

                byte[] encryptedContents = encryptTool.EncryptData(compressedContents);
                int encryptedLength = encryptedContents.Length;

                byte[] eLengthBlock = BitConverter.GetBytes(encryptedLength);
                SocketCommunication.GetInstance.Send(eLengthBlock, 4, con, transfer);

                SocketCommunication.GetInstance.Send(encryptedContents, encryptedLength, con, transfer);
                Array.Clear(encryptedContents, 0, encryptedContents.Length);
            }

            Array.Clear(compressedContents, 0, compressedContents.Length);
            // Zeroes the caller's array too. Callers must not expect the chunk data to survive
            // this call.
            Array.Clear(fileContents, 0, fileContents.Length);
        }

        /// <summary>
        /// Sends an uncompressed chunk behind a 4-byte raw length. A 4-byte zero sits in the slot
        /// where the compressed path puts its compressed length.
        /// </summary>
        public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength,int con=0, bool transfer=false)
        {
            byte[] blockLen;

            blockLen = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(blockLen, 4, con, transfer);

            byte[] compressData = BitConverter.GetBytes(0);
            // Connection type 5 gets the raw bytes directly after the length, with no zero field
            // and no encryption.
            if(App.connType == 5)
            {
                SocketCommunication.GetInstance.Send(fileContents, fileContents.Length, con, transfer);
            }
            else
            {
                SocketCommunication.GetInstance.Send(compressData, 4, con, transfer);
                if (App.connType == 2 || App.connType == 4 || App.connType == 6 || (RPC_FT_V_OSTYPE == 2 && App.m_iFTViewerVersion >= 9))
                {
                    SocketCommunication.GetInstance.Send(fileContents, fileContents.Length, con, transfer);
                }
                else
                {
                    // The encrypted path adds a 4-byte encrypted length, mirroring the compressed
                    // path's final frame.
                    byte[] encryptedContents = encryptTool.EncryptData(fileContents);

                    byte[] eLengthBlock = BitConverter.GetBytes(encryptedContents.Length);
                    SocketCommunication.GetInstance.Send(eLengthBlock, 4, con, transfer);

                    SocketCommunication.GetInstance.Send(encryptedContents, encryptedContents.Length, con, transfer);
                    Array.Clear(encryptedContents, 0, encryptedContents.Length);
                }
            }            
            // Clears the caller's buffer, as in the compressed variant.
            Array.Clear(fileContents, 0, fileContents.Length);
        }
        /// <summary>
        /// Builds six letters: i runs from 1 to 6. Each letter comes from 65 + floor(26·r) with r
        /// in [0,1), which gives codes 65 to 90, "A" to "Z", and the result is lowercased. For
        /// example, r = 0.5 gives 78, "N", then "n". On any exception, the fixed name "rpctemp1" is
        /// returned.
        /// </summary>
        string RandomString()
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                Random random = new Random();
                char ch;
                for (int i = 1; i < 7; i++)
                {
                    ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                    builder.Append(ch);
                }

                return builder.ToString().ToLower(); ;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while creating random string [" + ex.ToString() + "]");
                return "rpctemp1";
            }
        }
        /// <summary>
        /// Reads 4-byte length-prefixed UTF-8 names from the socket until a length of 0 or less
        /// arrives. If no stop was signalled, it hands the collected list to a new CFileTransfer
        /// for upload over senderSock.
        /// </summary>
        private void InitiateBackupFromHost()
        {
            try
            {
                CArchiveList clist = new CArchiveList();
                
                while (true)
                {
                    byte[] nameLength = new byte[4];                    
                    SocketCommunication.GetInstance.Receive(ref nameLength, 4);
                    int iLength = BitConverter.ToInt32(nameLength, 0);

                    // Any non-positive length ends the list. Only -5 marks a stop. A true
                    // App.V2HStopFT that is not reset elsewhere also skips the upload below.
                    if (iLength <= 0)
                    {
                        if (iLength == -5)
                            App.V2HStopFT = true;
                        break;
                    }
                    byte[] data = new byte[iLength];
                    SocketCommunication.GetInstance.Receive(ref data, iLength);
                    string name = Encoding.UTF8.GetString(data, 0, iLength);
                    // Each name is passed through WindowsPath before being added to the archive
                    // list.
                    name = WindowsPath(name);
                    clist.add(name);
                }

                if(!App.V2HStopFT)
                {
                    // Assigned to the HostFT field, so the window keeps the active transfer
                    // object.
                    HostFT = new CFileTransfer(this);
                    HostFT.DoUpload(clist, senderSock);
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitiateBackupFromHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the calling transfer thread waits until the text is
        /// appended to LogBlock. Exceptions, for example during shutdown, are only logged.
        /// </summary>
        public void UpdateUI(string text)
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    LogBlock.AppendText(text + Environment.NewLine);
                }));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Minimum viewer versions per OS type for acknowledging every 25th chunk instead of every
        /// chunk. For example, OS type 2 at version 11 gets false, so every chunk is acknowledged.
        /// OS types not listed, such as 6 here only from version 6 and 7 never, fall back to false.
        /// </summary>
        private bool VersionCheckFor25AckSupport()
        {
            if ((RPC_FT_V_OSTYPE == 1 && App.m_iFTViewerVersion >= 6) ||
                (RPC_FT_V_OSTYPE == 6 && App.m_iFTViewerVersion >= 6) ||
                (RPC_FT_V_OSTYPE == 4 && App.m_iFTViewerVersion >= 6) ||
                (RPC_FT_V_OSTYPE == 2 && App.m_iFTViewerVersion >= 12) ||
                (RPC_FT_V_OSTYPE == 3 && App.m_iFTViewerVersion >= 8))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A narrower table for the reverse-direction resume: OS type 1 needs version 11, type 4
        /// needs version 6, type 3 needs version 8. Every other OS type returns false.
        /// </summary>
        private bool VersionCheckForAckAfter25ChunkForV2HResume()
        {
            if ((RPC_FT_V_OSTYPE == 1 && App.m_iFTViewerVersion >= 11) ||
                (RPC_FT_V_OSTYPE == 4 && App.m_iFTViewerVersion >= 6) ||
                (RPC_FT_V_OSTYPE == 3 && App.m_iFTViewerVersion >= 8))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes control characters and * ? " &lt; &gt; | /, but keeps backslash and colon so
        /// directory separators and drive letters survive. For example, "a&lt;b&gt;\\c?.txt"
        /// becomes "ab\\c.txt".
        /// </summary>
        private string ValidateFilePath(string tempPath)
        {
            if (tempPath.Contains("\a") || tempPath.Contains("\b") || tempPath.Contains("\f") ||
                            tempPath.Contains("\n") || tempPath.Contains("\r") || tempPath.Contains("\t") ||
                            tempPath.Contains("\v") || tempPath.Contains("\0") || tempPath.Contains("/") ||
                           tempPath.Contains("*") || tempPath.Contains("?") || tempPath.Contains("\"") ||
                           tempPath.Contains("<") || tempPath.Contains(">") || tempPath.Contains("|"))
            {
                // The Contains test only skips this Replace chain when nothing matches. The result
                // is the same either way.
                tempPath = tempPath.Replace("\a", "").Replace("\b", "").Replace("\f", "")
                   .Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "")
                   .Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "")
                   .Replace("|", "").Replace("/", "");
            }
            return tempPath;
        }
    }
}
