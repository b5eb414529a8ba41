/*
 * Streams one local file from the host to a connected viewer over the socket connection whose
 * number is passed as con. StartFileTransfer reads the file in fixed-size chunks, sends a size and
 * last write time header, and hands each chunk to one of the two chunk senders. Those senders
 * write length prefixes and then the chunk bytes, either compressed or raw, and either plain or
 * run through encryptTool, depending on the connection type and the viewer's OS type and version.
 * Between chunks the transfer waits for viewer acknowledgements, checks the per-connection stop
 * flag, and ends with a 4-byte status value. Failures are recorded per connection in
 * App.H2VPartialTransferFailureDic, which SendH2VCompleteACK reads to send a final 0 or -1. The
 * viewer version and OS type are kept in App.m_iFTViewerVersion and RPC_FT_V_OSTYPE, and each is
 * loaded from RPCSettings.ini while it is still zero.
 */
using FileBrowser.cs;
using Microsoft.Win32;
using RPCViewerDnDUtility.CommonClasses;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using mynotifyicon = System.Windows.Forms.NotifyIcon;

namespace BranoVo
{
    public partial class FileTransferHostUI : Window
    {
        /// <summary>
        /// Viewer OS type code, kept across files sent by this window; 0 means not loaded yet, so
        /// StartFileTransfer reads it from the settings file. Value 6 moves the header after the
        /// first read and makes an empty file send an 8-byte zero, and value 2 with viewer version
        /// 9 or higher sends chunks without encryption.
        /// </summary>
        public int RPC_FT_V_OSTYPE = 0;
        /// <summary>
        /// Count of files sent by this window. It is pre-incremented and passed to
        /// FTInitiatorLableChange after each completed file, empty ones included, but not after a
        /// stop, a false return or a caught exception.
        /// </summary>
        private long lSendFileCount = 0;
        /// <summary>
        /// Built once from the App key and IV and shared by both chunk senders for every
        /// connection; it is used only when the connection type and viewer do not select the plain
        /// path.
        /// </summary>
        public AESEncryptionTool encryptTool = new AESEncryptionTool(App.LanDatayek, App.LanDataIV);
        /// <summary>
        /// One instance compresses every chunk whose extension is not in the exclusion list, for
        /// all transfers from this window.
        /// </summary>
        public CompressionHelper compressTool = new CompressionHelper();

        /// <summary>
        /// Sends the file size, last write date and contents to the viewer.
        /// The contents go in chunks of the configured buffer size; depending on the
        /// viewer version an acknowledgement is awaited after each chunk, every 25 chunks
        /// or through the big chunk handshake.
        /// </summary>
        private bool StartFileTransfer(string strSourceFilePath, int con, bool transfer = false)
        {
            // Returns false only when the viewer's acknowledgement signals failure or a big chunk
            // wait fails. Completion, stops, file access errors and any other exception, which is
            // logged and recorded as a failure for the connection, all return true.
            int bufferSize = GetBufferSize();
            // Records whether the size and date header has gone out, so the error handlers put the
            // -1 failure marker in the 8-byte size slot before the header and in the 4-byte slot
            // after it.
            bool bHeaderSent = false;
            try
            {
                // Diagnostic logging only runs when testing logs are enabled; it records the
                // connection, path and chosen buffer size.
                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile("con : " + con + ", StartFileTransfer filepath : " + strSourceFilePath
                        + ", bufferSize : " + bufferSize);

                // Counts chunks handed to a sender. It drives the every-25 acknowledgement test
                // and is passed to the big chunk waits.
                int blockCount = 0;
                bool bIsTextFileExtension = false;

                // Path.GetExtension keeps the leading dot and gives an empty string for a file
                // with no extension.
                string getExtension = Path.GetExtension(strSourceFilePath);
                // The separator is appended before the lookup, so a file ending in .log is tested
                // as ".log|" and a file with no extension as "|"; the test is case-sensitive. A
                // match selects the sender without compression.
                bIsTextFileExtension = RPCConstants.EXCLUDE_EXTN.Contains(getExtension + "|");

                // Size and last write time come from this snapshot taken before the stream is
                // opened; a missing file throws here, outside the inner try, and reaches the outer
                // catch.
                FileInfo objFileInfo = new FileInfo(strSourceFilePath);
                long iFileSize = objFileInfo.Length;
                DateTime lastWriteDate = objFileInfo.LastWriteTime;
                // Invariant culture keeps the separators and digits fixed whatever the host
                // locale, so the string is always 19 characters in the form MM/dd/yyyy HH:mm:ss.
                string lastwritedatestr = lastWriteDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                // BitConverter writes the 64-bit size in the machine's byte order, giving the
                // 8-byte size slot.
                byte[] fileSizeBytearray = BitConverter.GetBytes(iFileSize);
                byte[] date = System.Text.Encoding.UTF8.GetBytes(lastwritedatestr);
                int datelen = date.Length;
                // For this date format datelen is 19, sent as a 4-byte int ahead of the date
                // bytes.
                byte[] datalenbyte = BitConverter.GetBytes(datelen);
                // Version 0 means not known yet, so it is read from the settings file. If the
                // stored text is not a whole number, int.Parse throws before any header is sent,
                // and the outer catch sends -1 in the 8-byte slot.
                if (App.m_iFTViewerVersion == 0)
                {
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    App.m_iFTViewerVersion = int.Parse(iniFile.Read("Connected_Viewer_Version", "General Settings"));
                }
                // Only an entry with text is parsed. An empty entry leaves the value at 0, so the
                // settings file is read again at the next lookup.
                if (RPC_FT_V_OSTYPE == 0)
                {
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    string RPC_Os_version_str = iniFile.Read("Connected_Os_Version", "General Settings");
                    if (RPC_Os_version_str != null && !string.IsNullOrEmpty(RPC_Os_version_str))
                    {
                        RPC_FT_V_OSTYPE = int.Parse(RPC_Os_version_str);
                    }
                }
                // Viewers at version 5 or higher, not flagged as Mac and not OS type 6, get the
                // header before the file is even opened. Their empty file is later marked with a
                // 4-byte 0, while the other viewers get the header only after the first read
                // returns data.
                if (App.m_iFTViewerVersion >= 5 && !App.ISViewerMAC && RPC_FT_V_OSTYPE != 6)
                {
                    bHeaderSent = true;
                    // Header order is the 8-byte size, then the 4-byte date length, then the date
                    // bytes themselves.
                    SocketCommunication.GetInstance.Send(fileSizeBytearray, 8, con, transfer);
                    SocketCommunication.GetInstance.Send(datalenbyte, 4, con, transfer);
                    SocketCommunication.GetInstance.Send(date, datelen, con, transfer);
                }

                try
                {

                    // Both capability checks are made once per file. Every acknowledgement step
                    // tests bIsBigChuckTransfer first, so big chunk mode wins when both are true.
                    bool b25AckSupport = VersionCheckFor25AckSupport();
                    bool bIsBigChuckTransfer = VersionCheckForBigChunkTransfer();
                    // ackCounter rises after each chunk in big chunk mode. It is handed by ref,
                    // with maintainCon, maintainConcnt and the stopwatch, to every big chunk wait
                    // for this file, so whatever values those waits leave carry over to the next
                    // call.
                    int ackCounter = 0;
                    int maintainCon = 1;
                    int maintainConcnt = 3;
                    Stopwatch stopwatch = new Stopwatch();
                    // FileShare.ReadWrite lets the file be read while another process still has it
                    // open for reading or writing.
                    using (FileStream objFileStream = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {

                        // The buffer is never larger than the file: a 10,000-byte file with a
                        // 51,200-byte buffer size gets a 10,000-byte buffer, and an empty file
                        // gets a 0-byte buffer whose first read returns 0.
                        long maxBufferSize = Math.Min(bufferSize, objFileStream.Length);
                        //chunk buffer
                        Byte[] fileContents = new Byte[maxBufferSize];
                        // Holds a byte count, not characters; 0 ends the loop.
                        int charsRead = 0;
                        try
                        {
                            // The conversion cannot overflow because maxBufferSize is at most
                            // bufferSize, which is already an int.
                            charsRead = objFileStream.Read(fileContents, 0, Convert.ToInt32(maxBufferSize));
                        }
                        catch (Exception e)
                        {
                            // Only this marker line is logged here; the exception text reaches the
                            // log only if it falls through to the outer catch.
                            RPCFTLog.WriteLogFile("E @ StartFileTransfer charsRead 1, con : " + con);
                            // A failed first read is passed on to the access error handling
                            // below.
                            charsRead = 0;
                            objFileStream.Dispose();
                            throw;
                        }
                        //stop file transfer if the file has no contents                        
                        if (charsRead == 0)
                        {
                            // The empty file path depends on whether the header went out. Viewers
                            // still waiting for it get an 8-byte zero in the size slot and no
                            // date. The others already have the header and get a 4-byte 0, the
                            // same value that closes a finished transfer.
                            if (App.m_iFTViewerVersion < 5 || RPC_FT_V_OSTYPE == 6 || App.ISViewerMAC)
                            {
                                long temp = 0;
                                byte[] fileSizeBytearrayztmp = BitConverter.GetBytes(temp);
                                SocketCommunication.GetInstance.Send(fileSizeBytearrayztmp, 8, con, transfer);
                            }
                            else
                            {
                                int temp = 0;
                                byte[] fileSizeBytearrayztmp = BitConverter.GetBytes(temp);
                                SocketCommunication.GetInstance.Send(fileSizeBytearrayztmp, 4, con, transfer);
                            }
                            if (App.TestingLogEnable)
                                RPCFTLog.WriteLogFile("StartFileTransfer Sent 0 kb, con : " + con);
                            objFileStream.Dispose();
                            // For Helpdesk on OS type 6 the label gets the file name, cut after
                            // the last backslash, and "sent"; a path with no backslash gives
                            // LastIndexOf -1, so the whole path is used. Otherwise the window's
                            // file counter is advanced.
                            if (RPC_FT_V_OSTYPE == 6 && App.Productname == "Helpdesk")
                            {
                                FTInitiatorLableChange_forHDWebViewer(strSourceFilePath.Substring(strSourceFilePath.LastIndexOf(@"\") + 1), "sent");
                            }
                            else
                            {
                                FTInitiatorLableChange(++lSendFileCount);
                            }
                            // An empty file counts as a completed transfer and returns true
                            // without entering the loop.
                            UpdateUI(Properties.strings.String_Filetransfercomplete);
                            return true;
                        }
                        // Once both values are loaded this does nothing. If the OS entry was empty
                        // above, the settings file is read again.
                        if (App.m_iFTViewerVersion == 0)
                        {
                            IniFile iniFile = new IniFile("RPCSettings.ini");
                            App.m_iFTViewerVersion = int.Parse(iniFile.Read("Connected_Viewer_Version", "General Settings"));
                        }
                        if (RPC_FT_V_OSTYPE == 0)
                        {
                            IniFile iniFile = new IniFile("RPCSettings.ini");
                            string RPC_Os_version_str = iniFile.Read("Connected_Os_Version", "General Settings");
                            if (RPC_Os_version_str != null && !string.IsNullOrEmpty(RPC_Os_version_str))
                            {
                                RPC_FT_V_OSTYPE = int.Parse(RPC_Os_version_str);
                            }
                        }

                        // The header for older, Mac or OS type 6 viewers is sent only after the
                        // first read returned data. A file that cannot be read therefore sends
                        // them -1 in the size slot instead of a header.
                        if (App.m_iFTViewerVersion < 5 || RPC_FT_V_OSTYPE == 6 || App.ISViewerMAC)
                        {
                            bHeaderSent = true;
                            SocketCommunication.GetInstance.Send(fileSizeBytearray, 8, con, transfer);
                            SocketCommunication.GetInstance.Send(datalenbyte, 4, con, transfer);
                            SocketCommunication.GetInstance.Send(date, datelen, con, transfer);

                        }
                        // Same lookup again, skipped when both values are already non-zero.
                        if (App.m_iFTViewerVersion == 0)
                        {
                            IniFile iniFile = new IniFile("RPCSettings.ini");
                            App.m_iFTViewerVersion = int.Parse(iniFile.Read("Connected_Viewer_Version", "General Settings"));
                        }
                        if (RPC_FT_V_OSTYPE == 0)
                        {
                            IniFile iniFile = new IniFile("RPCSettings.ini");
                            string RPC_Os_version_str = iniFile.Read("Connected_Os_Version", "General Settings");
                            if (RPC_Os_version_str != null && !string.IsNullOrEmpty(RPC_Os_version_str))
                            {
                                RPC_FT_V_OSTYPE = int.Parse(RPC_Os_version_str);
                            }
                        }
                        //while there are more chunks
                        while (charsRead > 0)
                        {
                            //if forced stop
                            if (App.GetstopFT(con))
                            {
                                // The stop flag is checked before each full chunk. The -5 goes in
                                // the 4-byte slot where the next chunk's length would otherwise
                                // come.
                                byte[] fileSize = BitConverter.GetBytes(-5);
                                SocketCommunication.GetInstance.Send(fileSize, 4, con, transfer);
                                RPCFTLog.WriteLogFile("StartFileTransfer Upload Stopped by Viewer : " + con);
                                // In big chunk mode the end handshake still runs, with its fourth
                                // argument true. Its result is not checked because this path
                                // returns true either way.
                                if (bIsBigChuckTransfer)
                                {
                                    WaitForH2VChuckEndACK(con, blockCount, transfer, true, ref ackCounter, ref maintainCon);
                                }
                                UpdateUI(Properties.strings.String_Filetransferstopped);
                                objFileStream.Dispose();
                                return true;

                            }
                            //if the file contents are not matching with the exclusion filter
                            if (!bIsTextFileExtension)
                            {
                                // The buffer length goes out as the chunk size; after the first
                                // pass this path only sees full reads, so it equals the bytes
                                // read.
                                SendChunkForProcessingWithCompression(fileContents, fileContents.Length, con, transfer);
                            }
                            else
                            {
                                SendChunkForProcessingWithoutCompression(fileContents, fileContents.Length, con, transfer);
                            }
                            // Counted after the send, so the first chunk is block 1 and the 25th
                            // chunk makes blockCount % 25 zero.
                            blockCount++;
                            Array.Clear(fileContents, 0, fileContents.Length);
                            // Only big chunk mode tracks ackCounter; the other modes leave it at
                            // 0.
                            if (bIsBigChuckTransfer)
                            {
                                ackCounter++;
                                if (App.TestingLogEnable)
                                    RPCFTLog.WriteLogFile(con + " -> H2V Data Sent blockCount : " +
                                        blockCount + ", AckCounter : " + ackCounter);
                            }
                            //if the file has reached end of contents (less than the buffer size)
                            if (charsRead < bufferSize)
                            {
                                // A first read shorter than the configured buffer size means the
                                // whole file fit in one chunk. For example, a 10,000-byte file
                                // with a 51,200-byte buffer sends one chunk, waits once and leaves
                                // the loop. A file exactly one buffer long skips this branch: its
                                // next read returns 0 and the loop ends by the while test.
                                if (App.TestingLogEnable)
                                    RPCFTLog.WriteLogFile("File less than 50KB 1 : " + con);

                                if (bIsBigChuckTransfer)
                                {
                                    // A failed big chunk wait ends the file with false, and no
                                    // final status value is sent.
                                    if (!WaitForH2VChuckACK(con, blockCount, ref maintainConcnt, transfer, ref ackCounter, ref stopwatch, ref maintainCon))
                                    {
                                        objFileStream.Dispose();
                                        return false;
                                    }
                                }
                                else if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                                {

                                    // Acknowledgements are read only for version 5 or higher
                                    // viewers, OS types 6 and 7, or the Helpdesk product; other
                                    // combinations send chunks back to back without waiting.
                                    byte[] otherAck = new byte[1];

                                    if (b25AckSupport)
                                    {
                                        // With 25-ack support only chunks 25, 50, 75 and so on are
                                        // acknowledged, so a file of 24 chunks never waits here.
                                        // The timeout is 60,000 ms when App.bIsFileAccess is set
                                        // and 0 otherwise.
                                        if ((blockCount % 25) == 0)
                                        {
                                            int time = 0;
                                            if (App.bIsFileAccess)
                                            {
                                                time = 60000;
                                            }
                                            SocketCommunication.GetInstance.Receive(ref otherAck, 1, time, con, transfer);
                                            if (App.TestingLogEnable)
                                                RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con);
                                            // A received 50 ends this file with false before any
                                            // final status value goes out.
                                            if (otherAck[0] == 50)
                                            {
                                                RPCFTLog.WriteLogFile("Received 50");
                                                objFileStream.Dispose();
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without 25-ack support every chunk waits for one byte,
                                        // using timeout 0.
                                        SocketCommunication.GetInstance.Receive(ref otherAck, 1, 0, con, transfer);
                                        if (otherAck[0] == 50)
                                        {
                                            RPCFTLog.WriteLogFile("Received 50 - 4");
                                            objFileStream.Dispose();
                                            return false;
                                        }
                                    }
                                    // ending reading bytes confirmation
                                    if (otherAck[0] == 45)
                                    {
                                        // The 45 test also runs when no byte was received this
                                        // round; otherAck is then still 0, so it cannot match. A
                                        // 45 records a stop for this connection in App.stopFTDic
                                        // and sends -5 in place of the next chunk length.
                                        RPCFTLog.WriteLogFile("Stop next chunk of data");
                                        App.stopFTDic[con] = true;
                                        byte[] fileSize = BitConverter.GetBytes(-5);
                                        SocketCommunication.GetInstance.Send(fileSize, 4, con, transfer);
                                        RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                        UpdateUI(Properties.strings.String_Filetransferstopped);
                                        objFileStream.Dispose();
                                        return true;
                                    }
                                }
                                // After the single short chunk the loop is left; the big chunk end
                                // handshake and the final status follow below.
                                break;
                            }

                            try
                            {
                                // A read failure mid-file is passed on to the access error
                                // handling below.
                                charsRead = objFileStream.Read(fileContents, 0, Convert.ToInt32(maxBufferSize));
                            }
                            catch (Exception e)
                            {
                                // Marks the mid-file read failure in the log before rethrowing to
                                // the IOException or permission handlers.
                                RPCFTLog.WriteLogFile("E @ StartFileTransfer charsRead 2, con : " + con);
                                charsRead = 0;
                                throw;
                            }
                            // A short non-zero read is the file's last, partial chunk. For
                            // example, a 120,000-byte file with a 51,200-byte buffer reads 51,200,
                            // then 51,200, then 17,600 here. Before it goes out, the previous full
                            // chunk's acknowledgement is awaited here, because the break below
                            // skips the wait at the end of the loop.
                            if (charsRead < maxBufferSize && charsRead > 0)
                            {
                                if (App.TestingLogEnable)
                                    RPCFTLog.WriteLogFile("File less than 50KB 2 : " + con);

                                // Copied into an exact-size array so the length prefix and
                                // compression cover only the 17,600 real bytes, not the zeroed
                                // tail of the buffer.
                                Byte[] contents = new Byte[charsRead];
                                for (int i = 0; i < charsRead; i++)
                                {
                                    contents[i] = fileContents[i];
                                }
                                // This wait belongs to the previous full chunk, still counted by
                                // the unchanged blockCount.
                                if (bIsBigChuckTransfer)
                                {
                                    if (!WaitForH2VChuckACK(con, blockCount, ref maintainConcnt, transfer,
                                        ref ackCounter, ref stopwatch, ref maintainCon))
                                    {
                                        objFileStream.Dispose();
                                        return false;
                                    }
                                }
                                else if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                                {
                                    // Same acknowledgement rules as above, applied to the previous
                                    // full chunk.
                                    byte[] otherAck = new byte[1];

                                    if (b25AckSupport)
                                    {
                                        if ((blockCount % 25) == 0)
                                        {
                                            int time = 0;
                                            if (App.bIsFileAccess)
                                            {
                                                time = 60000;
                                            }
                                            SocketCommunication.GetInstance.Receive(ref otherAck, 1, time, con, transfer);
                                            if (App.TestingLogEnable)
                                                RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con);
                                            if (otherAck[0] == 50)
                                            {
                                                RPCFTLog.WriteLogFile("Received 50");
                                                objFileStream.Dispose();
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SocketCommunication.GetInstance.Receive(ref otherAck, 1, 0, con, transfer);
                                        if (otherAck[0] == 50)
                                        {
                                            RPCFTLog.WriteLogFile("Received 50 - 4");
                                            objFileStream.Dispose();
                                            return false;
                                        }
                                    }
                                    // ending reading bytes confirmation
                                    if (otherAck[0] == 45)
                                    {
                                        RPCFTLog.WriteLogFile("Stop next chunk of data");
                                        App.stopFTDic[con] = true;
                                        byte[] fileSize = BitConverter.GetBytes(-5);
                                        SocketCommunication.GetInstance.Send(fileSize, 4, con, transfer);
                                        RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                        UpdateUI(Properties.strings.String_Filetransferstopped);
                                        objFileStream.Dispose();
                                        return true;
                                    }
                                }
                                //if forced stop
                                if (App.GetstopFT(con))
                                {
                                    byte[] fileSize = BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(fileSize, 4, con, transfer);
                                    RPCFTLog.WriteLogFile("StartFileTransfer Upload Stopped by Viewer : " + con);
                                    if (bIsBigChuckTransfer)
                                    {
                                        WaitForH2VChuckEndACK(con, blockCount, transfer, true, ref ackCounter, ref maintainCon);
                                    }
                                    UpdateUI(Properties.strings.String_Filetransferstopped);
                                    objFileStream.Dispose();
                                    return true;
                                }
                                //if the last chunk is less than the buffer size
                                if (!bIsTextFileExtension)
                                {
                                    // Sends the exact-size copy; the sender zeroes it afterwards.
                                    SendChunkForProcessingWithCompression(contents, contents.Length, con, transfer);
                                }
                                else
                                {
                                    SendChunkForProcessingWithoutCompression(contents, contents.Length, con, transfer);
                                }
                                // The last chunk now counts, so the wait below sees the final
                                // block number.
                                blockCount++;
                                if (bIsBigChuckTransfer)
                                {
                                    ackCounter++;
                                    if (App.TestingLogEnable)
                                        RPCFTLog.WriteLogFile(con + " -> H2V Data Sent blockCount : " +
                                            blockCount + ", AckCounter : " + ackCounter);
                                }

                                // This wait is for the last chunk itself. With 25-ack support, a
                                // last chunk numbered 25, 50 and so on still waits for its byte.
                                if (bIsBigChuckTransfer)
                                {
                                    if (!WaitForH2VChuckACK(con, blockCount, ref maintainConcnt,
                                        transfer, ref ackCounter, ref stopwatch, ref maintainCon))
                                    {
                                        objFileStream.Dispose();
                                        return false;
                                    }
                                }
                                else if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                                {
                                    // Same acknowledgement rules, now for the final chunk.
                                    byte[] otherAck = new byte[1];

                                    if (b25AckSupport)
                                    {
                                        if ((blockCount % 25) == 0)
                                        {
                                            int time = 0;
                                            if (App.bIsFileAccess)
                                            {
                                                time = 60000;
                                            }
                                            SocketCommunication.GetInstance.Receive(ref otherAck, 1, time, con, transfer);
                                            if (App.TestingLogEnable)
                                                RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con);
                                            if (otherAck[0] == 50)
                                            {
                                                RPCFTLog.WriteLogFile("Received 50");
                                                objFileStream.Dispose();
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SocketCommunication.GetInstance.Receive(ref otherAck, 1, 0, con, transfer);
                                        if (otherAck[0] == 50)
                                        {
                                            RPCFTLog.WriteLogFile("Received 50 - 4");
                                            objFileStream.Dispose();
                                            return false;
                                        }
                                    }
                                    // ending reading bytes confirmation
                                    if (otherAck[0] == 45)
                                    {
                                        RPCFTLog.WriteLogFile("Stop next chunk of data");
                                        App.stopFTDic[con] = true;
                                        byte[] fileSize = BitConverter.GetBytes(-5);
                                        SocketCommunication.GetInstance.Send(fileSize, 4, con, transfer);
                                        RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                        UpdateUI(Properties.strings.String_Filetransferstopped);
                                        objFileStream.Dispose();
                                        return true;
                                    }
                                }
                                // The partial chunk was the end of the file, so no further read is
                                // tried.
                                break;
                            }

                            // A full chunk with more data after it waits for its acknowledgement
                            // here, before the next pass sends the following chunk.
                            if (bIsBigChuckTransfer)
                            {
                                if (!WaitForH2VChuckACK(con, blockCount, ref maintainConcnt,
                                    transfer, ref ackCounter, ref stopwatch, ref maintainCon))
                                {
                                    objFileStream.Dispose();
                                    return false;
                                }
                            }
                            else if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                            {
                                // Same acknowledgement rules, applied to the full chunk just sent.
                                byte[] otherAck = new byte[1];

                                if (b25AckSupport)
                                {
                                    if ((blockCount % 25) == 0)
                                    {
                                        int time = 0;
                                        if (App.bIsFileAccess)
                                        {
                                            time = 60000;
                                        }
                                        SocketCommunication.GetInstance.Receive(ref otherAck, 1, time, con, transfer);
                                        if (App.TestingLogEnable)
                                            RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con);
                                        if (otherAck[0] == 50)
                                        {
                                            RPCFTLog.WriteLogFile("Received 50");
                                            objFileStream.Dispose();
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    SocketCommunication.GetInstance.Receive(ref otherAck, 1, 0, con, transfer);
                                    if (otherAck[0] == 50)
                                    {
                                        RPCFTLog.WriteLogFile("Received 50 - 4");
                                        objFileStream.Dispose();
                                        return false;
                                    }
                                }
                                // ending reading bytes confirmation
                                if (otherAck[0] == 45)
                                {
                                    RPCFTLog.WriteLogFile("Stop next chunk of data");
                                    App.stopFTDic[con] = true;
                                    byte[] fileSize = BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(fileSize, 4, con, transfer);
                                    RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                    UpdateUI(Properties.strings.String_Filetransferstopped);
                                    objFileStream.Dispose();
                                    return true;
                                }
                            }
                        }

                    // After the loop, big chunk mode runs the end handshake with false. A failure
                    // returns false before the final status is sent.
                    if (bIsBigChuckTransfer)
                    {
                        if (!WaitForH2VChuckEndACK(con, blockCount, transfer, false, ref ackCounter, ref maintainCon))
                        {
                            objFileStream.Dispose();
                            return false;
                        }
                    }

                    // The stream is released before the final status and label updates.
                    objFileStream.Dispose();

                    // The stop flag is read once more, so a stop set while the last chunk was in
                    // flight still shows as stopped.
                    if (App.GetstopFT(con))
                    {
                        UpdateUI(Properties.strings.String_Filetransferstopped);
                    }
                    else
                    {
                        UpdateUI(Properties.strings.String_Filetransfercomplete);
                    }
                    int rValue = 0;
                    // The status is 0 for a complete file and -5 when the stop flag is set by now.
                    if (App.GetstopFT(con))
                    {
                        rValue = -5;
                    }
                    // This 4-byte value goes in the slot where a next chunk length would come,
                    // which is how the last chunk is followed.
                    byte[] fileSize1 = BitConverter.GetBytes(rValue);
                    SocketCommunication.GetInstance.Send(fileSize1, 4, con, transfer);
                    // Same label choice as the empty file path: the Helpdesk file name on OS type
                    // 6, otherwise the advanced file counter.
                    if (RPC_FT_V_OSTYPE == 6 && App.Productname == "Helpdesk")
                    {
                        FTInitiatorLableChange_forHDWebViewer(strSourceFilePath.Substring(strSourceFilePath.LastIndexOf(@"\") + 1), "sent");
                    }
                    else
                    {
                        FTInitiatorLableChange(++lSendFileCount);
                    }
                    }
                }
                catch (UnauthorizedAccessException exception1)
                {
                    // Records the failure for this connection so SendH2VCompleteACK later reports
                    // -1 for the whole upload. A -1 also goes out at once in the 4-byte slot, or in
                    // the 8-byte file size slot when the header has not been sent yet. The
                    // method still returns true, so the return value does not tell this apart from
                    // success.
                    App.H2VPartialTransferFailureDic[con] = true;
                    // The header flag chooses the slot width for the -1, matching what the viewer
                    // expects next.
                    int stopValueUAE = -1;
                    if (bHeaderSent)
                    {
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(stopValueUAE), 4, con, transfer);
                    }
                    else
                    {
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes((long)stopValueUAE), 8, con, transfer);
                    }
                    UpdateUI(strSourceFilePath + Properties.strings.String_cannotbeaccessedduetopermissionissue);
                    return true;
                }
                catch (IOException iexc)
                {
                    // Handled like the permission case, with its own message. This also catches
                    // read failures rethrown from the loop, and a FileNotFoundException from
                    // opening the stream, because it derives from IOException.
                    App.H2VPartialTransferFailureDic[con] = true;
                    int stopValueIOE = -1;
                    if (bHeaderSent)
                    {
                        // After the header, -1 takes the 4-byte slot.
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(stopValueIOE), 4, con, transfer);
                    }
                    else
                    {
                        // Before the header, -1 is widened to a long and fills the 8-byte size
                        // slot.
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes((long)stopValueIOE), 8, con, transfer);
                    }
                    UpdateUI(strSourceFilePath + Properties.strings.String_cannotbeaccessedduetofilepermissionissue);
                    return true;
                }

            }
            catch (Exception ex)
            {
                // Reached by errors outside the inner try, such as a missing file at the FileInfo
                // step or a bad settings entry, and by non-IO exceptions while sending. Once the
                // header is out, nothing more is sent here.
                RPCFTLog.WriteLogFile("Exception in StartFIleTransfer " + ex.ToString());
                App.H2VPartialTransferFailureDic[con] = true;
                if (!bHeaderSent)
                {
                    // The send is wrapped so a connection that has already failed cannot throw out
                    // of the handler; its error is only logged.
                    try
                    {
                        long stopValueEx = -1;
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(stopValueEx), 8, con, transfer);
                    }
                    catch (Exception sendEx)
                    {
                        RPCFTLog.WriteLogFile("Exception in StartFIleTransfer " + sendEx.ToString());
                    }
                }
            }
            // Any path that did not return earlier ends here with true, including the caught
            // exception cases.
            return true;
        }

        #region secure_file_transfer
        /// <summary>
        /// Writes one chunk as its original length (4 bytes) and compressed length (4 bytes), then
        /// the compressed bytes. The plain path is taken for connection types 2, 4 and 6, or for OS
        /// type 2 with viewer version 9 or higher; otherwise an extra 4-byte encrypted length
        /// precedes the encrypted compressed bytes. For example, a 51,200-byte chunk that
        /// compresses to 20,000 bytes on the plain path goes out as 4 + 4 + 20,000 bytes. The
        /// caller's array is zeroed on return.
        /// </summary>
        public void SendChunkForProcessingWithCompression(byte[] fileContents, long dataLength, int con, bool transfer = false)
        {
            // The original size prefix comes from the array's own length.
            byte[] foo = System.BitConverter.GetBytes(fileContents.Length);

            SocketCommunication.GetInstance.Send(foo, 4, con, transfer);

            byte[] compressData = compressTool.CompressData(fileContents);
            int compressedLength = compressData.Length;

            // Both paths send the compressed length; only the encrypted path adds a second length,
            // because encryption can change the size.
            if (App.connType == 2 || App.connType == 4 || App.connType == 6 || ((RPC_FT_V_OSTYPE == 2) && (App.m_iFTViewerVersion >= 9)))
            {
                byte[] compresslen = System.BitConverter.GetBytes(compressedLength);
                SocketCommunication.GetInstance.Send(compresslen, 4, con, transfer);
                SocketCommunication.GetInstance.Send(compressData, compressedLength, con, transfer);
            }
            else
            {
                byte[] compresslen = System.BitConverter.GetBytes(compressedLength);
                SocketCommunication.GetInstance.Send(compresslen, 4, con, transfer);
                // The already compressed bytes are encrypted, so the viewer must decrypt first and
                // then decompress.
                byte[] encrytdata = encryptTool.EncryptData(compressData);
                int encryptedlen = encrytdata.Length;
                byte[] encrytedlength = System.BitConverter.GetBytes(encryptedlen);
                SocketCommunication.GetInstance.Send(encrytedlength, 4, con, transfer);
                SocketCommunication.GetInstance.Send(encrytdata, encryptedlen, con, transfer);
                // The encrypted, compressed and source buffers are all zeroed after sending, so
                // none of them still holds file data once the method returns.
                Array.Clear(encrytdata, 0, encrytdata.Length);
            }
            Array.Clear(compressData, 0, compressData.Length);
            Array.Clear(fileContents, 0, fileContents.Length);
        }

        /// <summary>
        /// Uses the same framing as the compressed sender, with a 0 where that sender puts the
        /// compressed length. Connection type 5 gets only the 4-byte length and the raw bytes, with
        /// no 0 slot. Otherwise, under the same plain-path rule, the raw bytes follow the 0
        /// directly, or a 4-byte encrypted length and the encrypted bytes follow it. A 1,000-byte
        /// chunk on an encrypted connection sends 1,000, then 0, then the encrypted length, then
        /// the ciphertext.
        /// </summary>
        public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength, int con = 0, bool transfer = false)
        {
            byte[] foo = System.BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(foo, 4, con, transfer);
            // Connection type 5 is the only case here that sends neither the 0 slot nor encrypted
            // data.
            if (App.connType != 5)
            {
                byte[] zero = System.BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(zero, 4, con, transfer);
                if (App.connType == 2 || App.connType == 4 || App.connType == 6 || ((RPC_FT_V_OSTYPE == 2) && (App.m_iFTViewerVersion >= 9)))
                {
                    SocketCommunication.GetInstance.Send(fileContents, fileContents.Length, con, transfer);
                }
                else
                {
                    // Encryption here runs on the raw chunk, since this path has no compression
                    // step.
                    byte[] encrytdata = encryptTool.EncryptData(fileContents);
                    byte[] len = System.BitConverter.GetBytes(encrytdata.Length);
                    SocketCommunication.GetInstance.Send(len, 4, con, transfer);
                    SocketCommunication.GetInstance.Send(encrytdata, encrytdata.Length, con, transfer);
                    Array.Clear(encrytdata, 0, encrytdata.Length);
                }
            }
            else
            {
                SocketCommunication.GetInstance.Send(fileContents, fileContents.Length, con, transfer);
            }
            // The caller's buffer is zeroed in every branch, so its contents cannot be reused
            // after the call.
            Array.Clear(fileContents, 0, fileContents.Length);
        }

        /// <summary>
        /// Sends the upload completion status to the viewer and switches the stop button to close
        /// </summary>
        public void SendH2VCompleteACK(int con = 0, bool transfer = false)
        {
            // Exceptions from the dictionary lookup or the send are logged and swallowed, so the
            // caller never sees a failure here.
            try
            {
                RPCFTLog.WriteLogFile("H2V Backup complete Acknowledgement received");

                int stopValue = 0;
                // A connection missing from the dictionary counts as success and sends 0. One
                // failed file anywhere in the upload sends -1, and the entry is left in place.
                if (App.H2VPartialTransferFailureDic.ContainsKey(con) && App.H2VPartialTransferFailureDic[con])
                {
                    stopValue = -1;
                }
                // The status goes out as a 4-byte int, the same width as the per-file status
                // values.
                SocketCommunication.GetInstance.Send(System.BitConverter.GetBytes(stopValue), 4, con, transfer);

                RPCFTLog.WriteLogFile("ack sent : " + stopValue);
                // The button switches to Close only after the send succeeds; if the send throws,
                // this step is skipped and only the log entry remains.
                UpdateStopOrClose(Properties.strings.String_Close);
            }
            catch (Exception e)
            {
                // The full exception text is logged; no retry or status value follows.
                RPCFTLog.WriteLogFile("E @ SendH2VCompleteACK : " + e.ToString());
            }
        }
        #endregion secure_file_transfer
    }
}
