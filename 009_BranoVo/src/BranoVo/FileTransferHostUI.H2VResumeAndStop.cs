using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace BranoVo
{
    public partial class FileTransferHostUI : Window
    {
        public bool InitiateResumeBackupH2V(int con = 0, bool transfer = false)
        {
            bool returnFlag = true;
            int _bufferSize = GetBufferSize();
            try
            {
                if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile("InitiateResumeBackupH2V _bufferSize : " + _bufferSize + ", con : " + con.ToString());
                int blockCount = 0;

                byte[] messageLength = new byte[4];
                SocketCommunication.GetInstance.Receive(ref messageLength, messageLength.Length, 0, con, transfer);
                int SignalValue = BitConverter.ToInt32(messageLength, 0);

                if (SignalValue < 1)
                {
                    return returnFlag;
                }

                byte[] FilePath = new byte[SignalValue];
                SocketCommunication.GetInstance.Receive(ref FilePath, FilePath.Length, 0, con, transfer);
                string filePath = Encoding.UTF8.GetString(FilePath, 0, SignalValue);

                filePath = WindowsPath(filePath);

                UpdateUI(BranoVo.Properties.strings.String_Resumingfiletransfer + filePath);

                bool bIsExtnSkip = false;

                string fileExt = Path.GetExtension(filePath);
                bIsExtnSkip = FileBrowser.cs.RPCConstants.EXCLUDE_EXTN.Contains(fileExt + "|");


                FileInfo fileInfo = new FileInfo(filePath);
                long fileSize = fileInfo.Length;
                string lastWriteTime = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                byte[] fileSizeInBytes = BitConverter.GetBytes(fileSize);
                byte[] lastWriteTimeInBytes = Encoding.UTF8.GetBytes(lastWriteTime);
                int lastWriteTimeLen = lastWriteTimeInBytes.Length;
                byte[] lastWriteTimeLength = BitConverter.GetBytes(lastWriteTimeLen);

                int signalValueToSend = 36;

                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(signalValueToSend), 4, con, transfer);
                SocketCommunication.GetInstance.Send(fileSizeInBytes, 8, con, transfer);
                SocketCommunication.GetInstance.Send(lastWriteTimeLength, 4, con, transfer);
                SocketCommunication.GetInstance.Send(lastWriteTimeInBytes, lastWriteTimeLen, con, transfer);

                byte[] messageLengthq = new byte[8];
                SocketCommunication.GetInstance.Receive(ref messageLengthq, messageLengthq.Length, 0, con, transfer);
                long seekPos = BitConverter.ToInt64(messageLengthq, 0);


                FileBrowser.cs.RPCFTLog.WriteLogFile("seekPos : " + seekPos + ", con : " + con.ToString());
                try
                {
                    bool FileTransferAckSupport = VersionCheckFor25AckSupport();
                    bool bHigherBufferSupport = VersionCheckForBigChunkTransfer();
                    int nSentBlocks = 0;
                    int nAckTimeoutMin = 1;
                    int attempts = 3;
                    Stopwatch swAck = new Stopwatch();

                    FileStream strRead = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    strRead.Seek(seekPos, SeekOrigin.Begin);
                    long CHUNK_SIZE = Math.Min(_bufferSize, strRead.Length - seekPos);
                    byte[] buffer = new byte[CHUNK_SIZE];
                    int charsRead = 0;
                    try
                    {
                        charsRead = strRead.Read(buffer, 0, Convert.ToInt32(CHUNK_SIZE));
                    }
                    catch (Exception)
                    {
                        FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitiateResumeBackupH2V charsRead 1 con : " + con.ToString());
                        //when copying file from tab to ost whole length is not getting filled due to lazy thing       
                        //that is this method takes time to fetch length of entire file from virtual disk          
                        //stream fetches the length before actual complete length has been resolved             
                        charsRead = 0;
                        strRead.Dispose();
                        throw;
                    }
                    //return in less than chunk or zero reads itself
                    if (charsRead == 0)
                    {
                        //send 0 buffer to indicate end of transfer
                        if (App.m_iFTViewerVersion < 5 || RPC_FT_V_OSTYPE == 6 || App.ISViewerMAC)
                        {
                            long dataLength = 0;
                            //send 0 buffer to indicate end of transfer
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(dataLength), 8, con, transfer);
                        }
                        else
                        {
                            int dataLength = 0;
                            //send 0 buffer to indicate end of transfer
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(dataLength), 4, con, transfer);
                        }

                        if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile("InitiateResumeBackupH2V Sent 0 kb, con : " + con.ToString());

                        strRead.Dispose();
                        return returnFlag;
                    }
                    else
                    {
                        while (charsRead > 0)
                        {
                            if (App.GetstopFT(con))
                            {
                                byte[] stopSig = BitConverter.GetBytes(-5);
                                SocketCommunication.GetInstance.Send(stopSig, 4, con, transfer);
                                strRead.Dispose();
                                strRead.Close();
                                FileBrowser.cs.RPCFTLog.WriteLogFile("InitiateResumeBackupH2V Upload Stopped by Viewer : " + con.ToString());
                                if (bHigherBufferSupport)
                                {
                                    WaitForH2VChuckEndACK(con, blockCount, transfer, true, ref nSentBlocks, ref nAckTimeoutMin);
                                }
                                UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                                FileBrowser.cs.RPCFTLog.WriteLogFile("DEBUG_LOG : InitiateResumeBackupH2V");
                                return returnFlag;
                            }

                            if (!bIsExtnSkip)
                            {
                                SendChunkForProcessingWithCompression(buffer, charsRead, con, transfer);
                            }
                            else
                            {
                                SendChunkForProcessingWithoutCompression(buffer, charsRead, con, transfer);
                            }

                            blockCount++;
                            Array.Clear(buffer, 0, buffer.Length);
                            if (bHigherBufferSupport)
                            {
                                nSentBlocks++;
                                if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Data Sent blockCount : " + blockCount + ", AckCounter : " + nSentBlocks);
                            }

                            //less than CHUNK - not sending
                            if (charsRead < _bufferSize)
                            {
                                if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile("File less than 50KB 3 : " + con.ToString());
                                if (bHigherBufferSupport)
                                {
                                    if (!WaitForH2VChuckACK(con, blockCount, ref attempts, transfer, ref nSentBlocks, ref swAck, ref nAckTimeoutMin))
                                    {
                                        strRead.Dispose();
                                        return false;
                                    }
                                }
                                else if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                                {
                                    byte[] pSigByte2 = new byte[1];
                                    if (FileTransferAckSupport)
                                    {
                                        if (blockCount % 25 == 0)
                                        {
                                            int fileTransferAckTimeout = 0;
                                            if (App.bIsFileAccess)
                                                fileTransferAckTimeout = 1 * 60 * 1000;
                                            SocketCommunication.GetInstance.Receive(ref pSigByte2, 1, fileTransferAckTimeout, con, transfer);
                                            if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con.ToString());
                                            if (pSigByte2[0] == 50)
                                            {
                                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50");
                                                strRead.Dispose();
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SocketCommunication.GetInstance.Receive(ref pSigByte2, 1, 0, con, transfer);
                                        if (pSigByte2[0] == 50)
                                        {
                                            FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50 - 4");
                                            strRead.Dispose();
                                            return false;
                                        }
                                    }

                                    if (pSigByte2[0] == 45)
                                    {
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Stop next chunk of data");

                                        App.stopFTDic[con] = true;

                                        byte[] stopSig = BitConverter.GetBytes(-5);
                                        SocketCommunication.GetInstance.Send(stopSig, 4, con, transfer);
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                        UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                                        strRead.Dispose();
                                        return returnFlag;
                                    }
                                }
                                break;
                            }

                            try
                            {
                                charsRead = strRead.Read(buffer, 0, _bufferSize);
                            }
                            catch (Exception)
                            {
                                strRead.Dispose();
                                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitiateResumeBackupH2V charsRead 1 con : " + con.ToString());
                                charsRead = 0;
                                throw;
                            }
                            //Send last leftout piece
                            if (charsRead < _bufferSize && charsRead > 0)
                            {
                                if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile("File less than 50KB 4 : " + con.ToString());
                                // Count is the actual number of characters that were read, which may or may not be the max length of _bufferSize; hence CHUNK_SIZE
                                // Transfer CHUNK_SIZE bytes of data
                                byte[] new_buffer = new byte[charsRead];
                                for (int i = 0; i < charsRead; i++)
                                {
                                    new_buffer[i] = buffer[i];
                                }

                                if (bHigherBufferSupport)
                                {
                                    if (!WaitForH2VChuckACK(con, blockCount, ref attempts, transfer, ref nSentBlocks, ref swAck, ref nAckTimeoutMin))
                                    {
                                        strRead.Dispose();
                                        return false;
                                    }
                                }
                                else if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                                {
                                    byte[] pSigByte2 = new byte[1];
                                    if (FileTransferAckSupport)
                                    {
                                        if (blockCount % 25 == 0)
                                        {
                                            int fileTransferAckTimeout = 0;
                                            if (App.bIsFileAccess)
                                                fileTransferAckTimeout = 1 * 60 * 1000;
                                            SocketCommunication.GetInstance.Receive(ref pSigByte2, 1, fileTransferAckTimeout, con, transfer);
                                            if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con.ToString());
                                            if (pSigByte2[0] == 50)
                                            {
                                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50");
                                                strRead.Dispose();
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SocketCommunication.GetInstance.Receive(ref pSigByte2, 1, 0, con, transfer);
                                        if (pSigByte2[0] == 50)
                                        {
                                            FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50 - 4");
                                            strRead.Dispose();
                                            return false;
                                        }
                                    }

                                    if (pSigByte2[0] == 45)
                                    {
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Stop next chunk of data");

                                        App.stopFTDic[con] = true;

                                        byte[] stopSig = BitConverter.GetBytes(-5);
                                        SocketCommunication.GetInstance.Send(stopSig, 4, con, transfer);
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                        UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                                        strRead.Dispose();
                                        return returnFlag;
                                    }
                                }

                                if (App.GetstopFT(con))
                                {
                                    byte[] stopSig = BitConverter.GetBytes(-5);
                                    SocketCommunication.GetInstance.Send(stopSig, 4, con, transfer);
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                    if (bHigherBufferSupport)
                                    {
                                        WaitForH2VChuckEndACK(con, blockCount, transfer, true, ref nSentBlocks, ref nAckTimeoutMin);
                                    }
                                    strRead.Dispose();
                                    strRead.Close();
                                    UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                                    UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                                    FileBrowser.cs.RPCFTLog.WriteLogFile("DEBUG_LOG : InitiateResumeBackupH2V");
                                    return returnFlag;
                                }

                                if (!bIsExtnSkip)
                                {
                                    SendChunkForProcessingWithCompression(new_buffer, new_buffer.Length, con, transfer);
                                }
                                else
                                {
                                    SendChunkForProcessingWithoutCompression(new_buffer, new_buffer.Length, con, transfer);
                                }

                                blockCount++;
                                Array.Clear(buffer, 0, buffer.Length);
                                Array.Clear(new_buffer, 0, new_buffer.Length);
                                if (bHigherBufferSupport)
                                {
                                    nSentBlocks++;
                                    if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Data Sent blockCount : " + blockCount + ", AckCounter : " + nSentBlocks);
                                }

                                //less than CHUNK - not sending
                                if (bHigherBufferSupport)
                                {
                                    if (!WaitForH2VChuckACK(con, blockCount, ref attempts, transfer, ref nSentBlocks, ref swAck, ref nAckTimeoutMin))
                                    {
                                        strRead.Dispose();
                                        return false;
                                    }
                                }
                                else if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                                {
                                    byte[] pSigByte2 = new byte[1];
                                    if (FileTransferAckSupport)
                                    {
                                        if (blockCount % 25 == 0)
                                        {
                                            int fileTransferAckTimeout = 0;
                                            if (App.bIsFileAccess)
                                                fileTransferAckTimeout = 1 * 60 * 1000;
                                            SocketCommunication.GetInstance.Receive(ref pSigByte2, 1, fileTransferAckTimeout, con, transfer);
                                            if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con.ToString());
                                            if (pSigByte2[0] == 50)
                                            {
                                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50");
                                                strRead.Dispose();
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SocketCommunication.GetInstance.Receive(ref pSigByte2, 1, 0, con, transfer);
                                        if (pSigByte2[0] == 50)
                                        {
                                            FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50 - 4");
                                            strRead.Dispose();
                                            return false;
                                        }
                                    }

                                    if (pSigByte2[0] == 45)
                                    {
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Stop next chunk of data");

                                        App.stopFTDic[con] = true;

                                        byte[] stopSig = BitConverter.GetBytes(-5);
                                        SocketCommunication.GetInstance.Send(stopSig, 4, con, transfer);
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                        UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                                        strRead.Dispose();
                                        return returnFlag;
                                    }
                                }
                                break;
                            }
                            else
                            {
                                if (bHigherBufferSupport)
                                {
                                    if (!WaitForH2VChuckACK(con, blockCount, ref attempts, transfer, ref nSentBlocks, ref swAck, ref nAckTimeoutMin))
                                    {
                                        strRead.Dispose();
                                        return false;
                                    }
                                }
                                else if (App.m_iFTViewerVersion >= 5 || RPC_FT_V_OSTYPE == 6 || App.Productname == "Helpdesk" || RPC_FT_V_OSTYPE == 7)
                                {
                                    byte[] pSigByte2 = new byte[1];
                                    if (FileTransferAckSupport)
                                    {
                                        if (blockCount % 25 == 0)
                                        {
                                            int fileTransferAckTimeout = 0;
                                            if (App.bIsFileAccess)
                                                fileTransferAckTimeout = 1 * 60 * 1000;
                                            SocketCommunication.GetInstance.Receive(ref pSigByte2, 1, fileTransferAckTimeout, con, transfer);
                                            if (App.TestingLogEnable) FileBrowser.cs.RPCFTLog.WriteLogFile("blockCount 25, received ack : " + con.ToString());
                                            if (pSigByte2[0] == 50)
                                            {
                                                FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50");
                                                strRead.Dispose();
                                                return false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SocketCommunication.GetInstance.Receive(ref pSigByte2, 1, 0, con, transfer);
                                        if (pSigByte2[0] == 50)
                                        {
                                            FileBrowser.cs.RPCFTLog.WriteLogFile("Received 50 - 4");
                                            strRead.Dispose();
                                            return false;
                                        }
                                    }

                                    if (pSigByte2[0] == 45)
                                    {
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Stop next chunk of data");

                                        App.stopFTDic[con] = true;

                                        byte[] stopSig = BitConverter.GetBytes(-5);
                                        SocketCommunication.GetInstance.Send(stopSig, 4, con, transfer);
                                        FileBrowser.cs.RPCFTLog.WriteLogFile("Upload Stopped by Viewer");
                                        UpdateUI(BranoVo.Properties.strings.String_Filetransferstopped);
                                        strRead.Dispose();
                                        return returnFlag;
                                    }
                                } 
                            }
                        }
                        if (bHigherBufferSupport)
                        {
                            if (!WaitForH2VChuckEndACK(con, blockCount, transfer, false, ref nSentBlocks, ref nAckTimeoutMin))
                            {
                                strRead.Dispose();
                                return false;
                            }
                        }
                        strRead.Dispose();

                        byte[] endMarker = BitConverter.GetBytes(0);
                        SocketCommunication.GetInstance.Send(endMarker, 4, con, transfer);

                        UpdateUI(BranoVo.Properties.strings.String_Filetransfersuccessfullycompleted);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    App.H2VPartialTransferFailureDic[con] = true;
                    int FileTransferFailureComm = -1; // sending permission issue  
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(FileTransferFailureComm), 4, con, transfer);
                    UpdateUI(filePath + BranoVo.Properties.strings.String_cannotbeaccessedduetopermissionissue);
                    return returnFlag;
                }
                catch (System.IO.IOException)
                {
                    App.H2VPartialTransferFailureDic[con] = true;
                    int FileTransferFailureComm = -1; // sending permission issue  
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(FileTransferFailureComm), 4, con, transfer);
                    UpdateUI(filePath + BranoVo.Properties.strings.String_cannotbeaccessedduetofilepermissionissue);
                    return returnFlag;
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitiateResumeBackupH2V : " + ex.ToString());
            }
            return returnFlag;
        }

        /// <summary>
        /// windows close
        /// </summary>
        public void CloseFT(bool Deletefile = false)
        {
            try
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Recived CloseFT");
                StopFileTransfer(false);
                if (Deletefile)
                {
                    DeleteAllLastTempFiles();
                }
                App.DeleteZipFileIfExists(0);
                App.CallEndTimeFileAccessAPI();
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ CloseFT : " + ex.ToString());
            }
        }


        /// <summary>
        /// Stop button clicked and close command from viewer
        /// </summary>
        /// <param name="bCloseCmd">to identify is close command from viewer as older version of file viewer doesn't have stop signal, it may misunderstood close as stop</param>

        private void StopFileTransfer(bool bCloseCmd = false)
        {
            try
            {
                if (App.m_iFTViewerVersion == 0)
                {
                    IniFile conf = new IniFile("RPCSettings.ini");
                    App.m_iFTViewerVersion = Int32.Parse(conf.Read("Connected_Viewer_Version", "General Settings"));
                }


                if (RPC_FT_V_OSTYPE == 0)
                {
                    IniFile conf = new IniFile("RPCSettings.ini");
                    string connectedViewerOS = conf.Read("Connected_Os_Version", "General Settings");

                    if ((connectedViewerOS != null) && (!string.IsNullOrEmpty(connectedViewerOS)))
                    {
                        RPC_FT_V_OSTYPE = Int32.Parse(connectedViewerOS);
                    }
                }

                if (App.m_iFTViewerVersion <= 2 & bCloseCmd && RPC_FT_V_OSTYPE != 6)
                {
                    bCloseCmd = false;
                }
                if (App.connType == 1 || App.connType == 3)
                {
                    if (LANStringSocket != null && LANStringSocket.Connected)
                    {
                        try
                        {
                            if (!bCloseCmd)
                            {
                                byte[] stopSig = new byte[1];
                                stopSig[0] = (byte)FTCmd.CLOSE_FT_CMD; // close second connection
                                LANStringSocket.Send(stopSig, 1, SocketFlags.None);
                                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);

                                Thread.Sleep(1000);
                                CloseLANStringSocketIfRunning();
                                AbortStringChannelSocketThread();
                                FileBrowser.cs.RPCFTLog.WriteLogFile("Second connection Closed.");
                            }
                            else
                            {
                                byte[] stopSig = new byte[1];
                                stopSig[0] = (byte)FTCmd.STOP_FT_CMD; // stop file transfer
                                LANStringSocket.Send(stopSig, 1, SocketFlags.None);
                                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                                App.stopFTDic[0] = true;
                                App.stopFTDic[2] = true;

                                Thread.Sleep(100);
                                DeleteLastTempFile(0);
                                DeleteLastTempFile(2);
                            }
                        }
                        catch (Exception)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot send close to viewer as the socket was closed");
                        }
                    }
                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 6 || RPC_FT_V_OSTYPE == 6)
                {

                    if (webSockClient != null && webSockClient.isConnected)
                    {
                        try
                        {
                            if (!bCloseCmd)
                            {
                                int iCloseFTSig = (int)FTCmd.CLOSE_FT_CMD; // stop file transfer
                                string sSend = iCloseFTSig.ToString();
                                webSockClient.SendData(sSend);
                                FileBrowser.cs.RPCFTLog.WriteLogFile("sent 44");
                                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                            }
                            else
                            {
                                int iStopSig = (int)FTCmd.STOP_FT_CMD;
                                string sSend = iStopSig.ToString();
                                webSockClient.SendData(sSend);
                                UpdateStopOrClose(BranoVo.Properties.strings.String_Close);
                                App.stopFTDic[0] = true;
                                App.stopFTDic[2] = true;

                                Thread.Sleep(100);
                                DeleteLastTempFile(0);
                                DeleteLastTempFile(2);
                            }
                        }
                        catch (Exception)
                        {
                            FileBrowser.cs.RPCFTLog.WriteLogFile("Couldnot send close to viewer as the WebSocket was closed");
                        }
                    }
                }
                if (!bCloseCmd)
                {
                    //close main connection
                    CloseLanMainSocketIfRunning();
                }

                //close websocket connection
                try
                {
                    if (webSockClient != null && !bCloseCmd)
                    {
                        webSockClient.CloseConnection();
                    }
                }
                catch (Exception)
                { }
            }
            catch (Exception e)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StopFileTransfer : " + e.ToString());
            }
        }

        /// <summary>
        /// close button clicked
        /// </summary>
        private void CloseFT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("User Clicked on Close File Transfer - Close Click");
                CloseFT(true);
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ CloseFT_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// stop button clicked
        /// </summary>
        private void StopFT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (StopFT.Content.ToString().Trim() == BranoVo.Properties.strings.String_Close)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("User Clicked on Close File Transfer - Stop Click");
                    CloseFT();
                }
                else
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("User Clicked on Stop File Transfer");
                    UpdateUI(BranoVo.Properties.strings.String_Filetransferwindowhasbeenclosed);
                    StopFileTransfer(true);
                }
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StopFT_Click : " + ex.ToString());
            }
        }

        private void StopFT_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void StopFT_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        /// <summary>
        /// stop silently on dialog closed
        /// </summary>
        private void StopGoingTransfer(int con)
        {
            try
            {
                App.stopFTDic[con] = true; // stop file transfer
                if (VersionCheckForDualEngineSupport())
                    App.stopFTDic[con + 1] = true;
                Thread.Sleep(100);
                DeleteLastTempFile(con);
                if (VersionCheckForDualEngineSupport())
                    DeleteLastTempFile(con + 1);
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StopGoingTransfer : " + ex.ToString());
            }
        }

        /// <summary>
        /// clean temps files created after file transfer completion
        /// </summary>
        public void DeleteLastTempFile(int con)
        {
            string sLastTempFilePath = string.Empty;
            int retry = 0;
            while (true)
            {
                try
                {
                    if (LastTempFilePathDic.ContainsKey(con))
                    {
                        sLastTempFilePath = LastTempFilePathDic[con];
                    }
                    if (!String.IsNullOrEmpty(sLastTempFilePath) && File.Exists(sLastTempFilePath))
                    {
                        File.SetAttributes(sLastTempFilePath, FileAttributes.Normal);
                        File.Delete(sLastTempFilePath);
                        try
                        {
                            LastTempFilePathDic.Remove(con);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception e)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile(con.ToString() + " -> Exception in deleteing temp_file at " + sLastTempFilePath + e.ToString());
                    retry++;
                    Thread.Sleep(300);
                    if (retry <= 3)
                    {
                        continue;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Clean all created temp files
        /// </summary>
        public void DeleteAllLastTempFiles()
        {
            try
            {
                foreach (int keyObtained in LastTempFilePathDic.Keys.ToList())
                {
                    DeleteLastTempFile(keyObtained);
                }
            }
            catch (Exception)
            { }
        }

    }
}
