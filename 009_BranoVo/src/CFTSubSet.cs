/*
 * Sends files to a remote peer over a shared socket connection and negotiates which files go. The
 * peer gets a length-prefixed path list from send_upload_list_info_to_Viewer, and
 * get_upload_list_ack takes back the paths it excludes. StartFileTransfer streams each file as
 * 51200-byte chunks, and InitiateResumeBackupH2V restarts one file from an offset that the peer
 * sends. Every chunk goes out as a frame of lengths and then the encrypted bytes. m_ftList and
 * excludedFileList are shared state: each finished file is removed from both, so they track what
 * is still pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using System.Net.Sockets;
using System.Windows.Forms;
using FileBrowser.cs;
using BranoVo;
internal class CFTBase
{
	public CFTBase()
	{
	}

	protected string m_strSource_parent_path;

	protected string m_strDest_parent_path;

	protected ft_type m_nCommandType;
}
/// <summary>
/// Integers on the wire are BitConverter bytes in machine byte order: 4 bytes for int and 8 for
/// long. Every transfer method sends through SocketCommunication.GetInstance, not through m_sock.
/// </summary>
internal class CFTSubSet : CFTBase
{
	/// <summary>
	/// Stores the caller's list object, so files this class removes also disappear from the
	/// caller's list.
	/// </summary>
	public CFTSubSet(string strSource_parent_path, string strDest_parent_path, ft_type nCommandType, ref List<string> ftList)
	{
		m_strSource_parent_path = strSource_parent_path;
		m_strDest_parent_path = strDest_parent_path;
		m_nCommandType = nCommandType;
		m_ftList = ftList;
	}

	/// <summary>
	/// The only constructor that sets MInstance, which path conversion and UI updates need. The
	/// CFTBase path fields stay null here.
	/// </summary>
	public CFTSubSet(MainWindow MainInstance, ft_type nCommandType, ref List<string> ftList, Socket sock, long TotalSize)
	{
		m_nCommandType = nCommandType;
		m_ftList = ftList;
		m_sock = sock;
		sendSize = TotalSize;
		MInstance = MainInstance;
	}

	/// <summary>
	/// m_sock is read only by SendCallbackAsync and RemoteNewFolderForAsync.
	/// </summary>
	public void UpdateSocketAfterReconnectionH2V(Socket sock)
	{
		m_sock = sock;
	}

	/// <summary>
	/// Order: read a path from the peer; reply with size, date length and date; receive the restart
	/// offset; then stream from that offset. A path length below 1 ends the exchange with nothing
	/// sent.
	/// </summary>
	private void InitiateResumeBackupH2V()
	{
		byte[] lengthBytes = new byte[4];
		SocketCommunication.GetInstance.Receive(ref lengthBytes, 4, 0, 0);
		int pathLength = BitConverter.ToInt32(lengthBytes, 0);
		if (pathLength < 1)
		{
			return;
		}
		byte[] pathBytes = new byte[pathLength];
		SocketCommunication.GetInstance.Receive(ref pathBytes, pathLength, 0, 0);
		string filePath = Encoding.UTF8.GetString(pathBytes, 0, pathLength);
		filePath = MInstance.WindowsPath(filePath);
		// A resume is honoured only for paths still listed as pending or excluded.
		if (!this.m_ftList.Contains(filePath) && !this.excludedFileList.Contains(filePath))
		{
			RPCFTLog.WriteLogFile("Resume requested for a file outside the transfer list ...." + filePath);
			return;
		}
		MInstance.UpdateUI(BranoVo.Properties.strings.String_Resumingfiletransfer + filePath);
		bool skipCompression = false;
		string extension = Path.GetExtension(filePath);
		skipCompression = RPCConstants.EXCLUDE_EXTN.Contains(extension + "|");
		FileInfo fileInfo = new FileInfo(filePath);
		long length = fileInfo.Length;
		// The fixed invariant-culture format always produces 19 ASCII characters, so the date
		// length sent is 19.
		string s = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		byte[] fileSizeBytes = BitConverter.GetBytes(length);
		byte[] dateBytes = Encoding.UTF8.GetBytes(s);
		int dateLength = dateBytes.Length;
		byte[] dateLengthBytes = BitConverter.GetBytes(dateLength);
		SocketCommunication.GetInstance.Send(fileSizeBytes, 8, 0);
		SocketCommunication.GetInstance.Send(dateLengthBytes, 4, 0);
		SocketCommunication.GetInstance.Send(dateBytes, dateLength, 0);
		byte[] offsetBytes = new byte[8];
		SocketCommunication.GetInstance.Receive(ref offsetBytes, 8, 0, 0);
		long resumeOffset = BitConverter.ToInt64(offsetBytes, 0);
		FileStream fileStream = File.OpenRead(filePath);
		fileStream.Seek(resumeOffset, SeekOrigin.Begin);
		// The cap uses the whole file length, not what remains after the offset. For example, a
		// 100000-byte file resumed at 80000 reads only 20000, and the buffer is then trimmed to
		// that size.
		long firstReadLength = Math.Min((long)this._bufferSize, fileStream.Length);
		byte[] readBuffer = new byte[firstReadLength];
		int bytesRead = 0;
		try
		{
			bytesRead = fileStream.Read(readBuffer, 0, Convert.ToInt32(firstReadLength));
		}
		catch (Exception)
		{
			bytesRead = 0;
		}
		// A 4-byte zero tells the peer that there is no data.
		if (bytesRead == 0)
		{
			SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, 0);
			fileStream.Dispose();
			return;
		}
		if (bytesRead < readBuffer.Length)
		{
			Array.Resize(ref readBuffer, bytesRead);
		}
		// A full read loops and resends readBuffer. A partial read is copied into an exact-size
		// array, sent, and ends the loop. A 120000-byte file goes out as 51200, 51200 and then
		// 17600 bytes. A read of zero, or an exception, also ends the loop.
		while (bytesRead > 0)
		{
			if (!skipCompression)
			{
				this.SendChunkForProcessing(readBuffer, (long)readBuffer.Length);
			}
			else
			{
				this.SendChunkForProcessingWithoutCompression(readBuffer, (long)readBuffer.Length);
			}
			try
			{
				bytesRead = fileStream.Read(readBuffer, 0, this._bufferSize);
			}
			catch (Exception)
			{
				bytesRead = 0;
			}
			if (bytesRead < this._bufferSize && bytesRead > 0)
			{
				byte[] lastChunk = new byte[bytesRead];
				for (int i = 0; i < bytesRead; i++)
				{
					lastChunk[i] = readBuffer[i];
				}
				if (!skipCompression)
				{
					this.SendChunkForProcessing(lastChunk, (long)lastChunk.Length);
				}
				else
				{
					this.SendChunkForProcessingWithoutCompression(lastChunk, (long)lastChunk.Length);
				}
				break;
			}
		}
		fileStream.Dispose();
		// Unlike StartFileTransfer, no trailing zero marker is sent after a resumed file.
		if (this.m_ftList.Contains(filePath))
		{
			this.m_ftList.Remove(filePath);
		}
		if (this.excludedFileList.Contains(filePath))
		{
			this.excludedFileList.Remove(filePath);
		}
		MInstance.UpdateUI(BranoVo.Properties.strings.String_Filetransfersuccessfullycompleted);
	}

	public void AfterResume()
	{
	}

	public void DoUpload()
	{
		// Only the 8-byte total size is sent.
		byte[] sizeBytes = BitConverter.GetBytes(this.sendSize);
		SocketCommunication.GetInstance.Send(sizeBytes, 8, 0);
		bool stopFT = App.stopFT;
	}

	/// <summary>
	/// Each path is sent as a 4-byte UTF-8 byte count followed by the bytes, and a zero count ends
	/// the list. An empty list sends just the zero. The method always returns 1.
	/// </summary>
	public int send_upload_list_info_to_Viewer()
	{
		int result = 1;
		int pathLength = 0;
		foreach (string s in this.m_ftList)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			pathLength = bytes.Length;
			SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathLength), 4, 0);
			SocketCommunication.GetInstance.Send(bytes, pathLength, 0);
		}
		pathLength = 0;
		SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathLength), 4, 0);
		return result;
	}

	/// <summary>
	/// Reads 4-byte codes until 24 arrives. Code 39 sets App.stopFT and also ends the loop. Code 23
	/// is followed by a zero-terminated path list. Other codes are ignored. The method always
	/// returns 1.
	/// </summary>
	public int get_upload_list_ack()
	{
		// Cleared first, so only exclusions from this exchange are kept.
		this.excludedFileList.Clear();
		int result = 1;
		int reply;
		for (;;)
		{
			reply = -1;
			byte[] replyBytes = new byte[4];
			SocketCommunication.GetInstance.Receive(ref replyBytes, 4, 0, 0);
			reply = BitConverter.ToInt32(replyBytes, 0);
			if (reply != 24)
			{
				if (reply != 39)
				{
					if (reply == 23)
					{
						int pathLength = 0;
						byte[] lengthBytes = new byte[4];
						do
						{
							SocketCommunication.GetInstance.Receive(ref lengthBytes, 4, 0, 0);
							pathLength = BitConverter.ToInt32(lengthBytes, 0);
							if (pathLength != 0)
							{
								byte[] pathBytes = new byte[pathLength];
								SocketCommunication.GetInstance.Receive(ref pathBytes, pathLength, 0, 0);
								string filePath = Encoding.UTF8.GetString(pathBytes, 0, pathLength);
								filePath = MInstance.WindowsPath(filePath);
								// A path moves to excludedFileList only when it was actually in
								// m_ftList. Unknown paths and duplicates are dropped.
								if (this.m_ftList.Remove(filePath))
								{
									this.excludedFileList.Add(filePath);
								}
							}
						}
						while (pathLength > 0);
					}
				}
				else
				{
					App.stopFT = true;
					reply = 24;
				}
			}
			if (reply == 24)
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Sends the path as a length plus UTF-8 bytes, followed by the 8-byte file size.
	/// </summary>
	private void ResumeBackupV2H(string filePath)
	{
		RPCFTLog.WriteLogFile("Started resume backup viewer to host....");
		byte[] pathBytes = Encoding.UTF8.GetBytes(filePath);
		int pathLength = pathBytes.Length;
		byte[] pathLengthBytes = BitConverter.GetBytes(pathLength);
		SocketCommunication.GetInstance.Send(pathLengthBytes, 4, 0);
		SocketCommunication.GetInstance.Send(pathBytes, pathLength, 0);
		FileInfo fileInfo = new FileInfo(filePath);
		long length = fileInfo.Length;
		string s = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		byte[] fileSizeBytes = BitConverter.GetBytes(length);
		byte[] dateBytes = Encoding.UTF8.GetBytes(s);
		int dateLength = dateBytes.Length;
		byte[] dateLengthBytes = BitConverter.GetBytes(dateLength);
		SocketCommunication.GetInstance.Send(fileSizeBytes, 8, 0);
	}

	/// <summary>
	/// Sends code 26, the name length and the UTF-8 name, then blocks for a 4-byte reply. Only 27
	/// counts as success. Any other code is logged and returns false.
	/// </summary>
	private bool RemoteNewFolderForAsync(string folderName)
	{
		byte[] nameBytes = Encoding.UTF8.GetBytes(folderName);
		int nameLength = nameBytes.Length;
		SocketCommunication.GetInstance.Send(BitConverter.GetBytes(26), 4, 0);
		SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nameLength), 4, 0);
		SocketCommunication.GetInstance.Send(nameBytes, nameLength, 0);
		object[] state = new object[]
		{
			null,
			this.m_sock,
			null
		};
		byte[] replyBytes = new byte[4];
		state[0] = replyBytes;
		state[2] = 4;
		SocketCommunication.GetInstance.Receive(ref replyBytes, 4, 0, 0);
		if (BitConverter.ToInt32(replyBytes, 0) == 27)
		{
			return true;
		}
		RPCFTLog.WriteLogFile("Folder creation failed for ...." + folderName);
		return false;
	}

	/// <summary>
	/// Expects AsyncState to be the Socket, and stores it into m_sock before EndSend. Failures are
	/// only logged.
	/// </summary>
	public void SendCallbackAsync(IAsyncResult ar)
	{
		try
		{
			this.m_sock = (Socket)ar.AsyncState;
			this.m_sock.EndSend(ar);
		}
		catch (Exception ex)
		{
			RPCFTLog.WriteLogFile("Exception in SendCallbackAsync ...." + ex.ToString());
		}
	}

	/// <summary>
	/// The header (path, 8-byte size and date) is sent only after the first read returns data. An
	/// empty or unreadable file sends a single 4-byte zero and stays in both lists.
	/// </summary>
	private void StartFileTransfer(string strSourceFilePath)
	{
		bool skipCompression = false;
		string extension = Path.GetExtension(strSourceFilePath);
		skipCompression = RPCConstants.EXCLUDE_EXTN.Contains(extension + "|");
		FileInfo fileInfo = new FileInfo(strSourceFilePath);
		long length = fileInfo.Length;
		string s = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		byte[] pathBytes = Encoding.UTF8.GetBytes(strSourceFilePath);
		int pathLength = pathBytes.Length;
		byte[] pathLengthBytes = BitConverter.GetBytes(pathLength);
		byte[] fileSizeBytes = BitConverter.GetBytes(length);
		byte[] dateBytes = Encoding.UTF8.GetBytes(s);
		int dateLength = dateBytes.Length;
		byte[] dateLengthBytes = BitConverter.GetBytes(dateLength);
		FileStream fileStream = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		// Chunking matches InitiateResumeBackupH2V: full buffers are resent, and the short tail is
		// copied to an exact-size array.
		long firstReadLength = Math.Min((long)this._bufferSize, fileStream.Length);
		byte[] readBuffer = new byte[firstReadLength];
		int bytesRead = 0;
		try
		{
			bytesRead = fileStream.Read(readBuffer, 0, Convert.ToInt32(firstReadLength));
		}
		catch (Exception)
		{
			bytesRead = 0;
		}
		if (bytesRead == 0)
		{
			SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, 0);
			fileStream.Dispose();
			return;
		}
		SocketCommunication.GetInstance.Send(pathLengthBytes, 4, 0);
		SocketCommunication.GetInstance.Send(pathBytes, pathLength, 0);
		SocketCommunication.GetInstance.Send(fileSizeBytes, 8, 0);
		SocketCommunication.GetInstance.Send(dateLengthBytes, 4, 0);
		SocketCommunication.GetInstance.Send(dateBytes, dateLength, 0);
		while (bytesRead > 0)
		{
			if (!skipCompression)
			{
				this.SendChunkForProcessing(readBuffer, (long)readBuffer.Length);
			}
			else
			{
				this.SendChunkForProcessingWithoutCompression(readBuffer, (long)readBuffer.Length);
			}
			try
			{
				bytesRead = fileStream.Read(readBuffer, 0, this._bufferSize);
			}
			catch (Exception)
			{
				bytesRead = 0;
			}
			if (bytesRead < this._bufferSize && bytesRead > 0)
			{
				byte[] lastChunk = new byte[bytesRead];
				for (int i = 0; i < bytesRead; i++)
				{
					lastChunk[i] = readBuffer[i];
				}
				if (skipCompression)
				{
					this.SendChunkForProcessingWithoutCompression(lastChunk, (long)lastChunk.Length);
				}
				else
				{
					this.SendChunkForProcessing(lastChunk, (long)lastChunk.Length);
				}
				break;
			}
		}
		// The file is dropped from both pending lists before the UI update and the 4-byte zero
		// that closes this file's stream.
		fileStream.Dispose();
		if (this.m_ftList.Contains(strSourceFilePath))
		{
			this.m_ftList.Remove(strSourceFilePath);
		}
		if (this.excludedFileList.Contains(strSourceFilePath))
		{
			this.excludedFileList.Remove(strSourceFilePath);
		}
		MInstance.UpdateUI(BranoVo.Properties.strings.String_Filetransfercomplete);
		byte[] endMarker = BitConverter.GetBytes(0);
		SocketCommunication.GetInstance.Send(endMarker, 4, 0);
	}

	/// <summary>
	/// Frame: original length, compressed length, encrypted length (4 bytes each), then the
	/// encrypted bytes. Compression runs before encryption, so the receiver must decrypt first and
	/// then decompress.
	/// </summary>
	public void SendChunkForProcessing(byte[] fileContents, long dataLength)
	{
		byte[] originalLengthBytes = BitConverter.GetBytes(fileContents.Length);
		SocketCommunication.GetInstance.Send(originalLengthBytes, 4, 0);
		byte[] compressed = this.compressTool.compressFileAndWriteToFile(fileContents);
		byte[] compressedLengthBytes = BitConverter.GetBytes(compressed.Length);
		SocketCommunication.GetInstance.Send(compressedLengthBytes, 4, 0);
		byte[] encrypted = this.encryptTool.EncryptData(compressed);
		int encryptedLength = encrypted.Length;
		byte[] encryptedLengthBytes = BitConverter.GetBytes(encryptedLength);
		SocketCommunication.GetInstance.Send(encryptedLengthBytes, 4, 0);
		SocketCommunication.GetInstance.Send(encrypted, encryptedLength, 0);
	}

	/// <summary>
	/// Same frame, but a compressed length of 0 marks the payload as raw data that was encrypted
	/// without compression.
	/// </summary>
	public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength)
	{
		byte[] originalLengthBytes = BitConverter.GetBytes(fileContents.Length);
		SocketCommunication.GetInstance.Send(originalLengthBytes, 4, 0);
		byte[] compressedLengthBytes = BitConverter.GetBytes(0);
		SocketCommunication.GetInstance.Send(compressedLengthBytes, 4, 0);
		byte[] encrypted = this.encryptTool.EncryptData(fileContents);
		int encryptedLength = encrypted.Length;
		byte[] encryptedLengthBytes = BitConverter.GetBytes(encryptedLength);
		SocketCommunication.GetInstance.Send(encryptedLengthBytes, 4, 0);
		SocketCommunication.GetInstance.Send(encrypted, encryptedLength, 0);
	}

	/// <summary>
	/// Reverses the order of SendChunkForProcessing: it decrypts and then decompresses.
	/// </summary>
	public void SendChunkForReverseProcessing(byte[] finalSourceData, long dataLength)
	{
		byte[] data = this.encryptTool.DecryptData(finalSourceData);
		this.compressTool.uncompressFileAndWriteToFile(data);
	}

	private List<string> m_ftList;

	private Socket m_sock;

	public AESEncryptionTool encryptTool = new AESEncryptionTool();

	public CompressionHelper compressTool = new CompressionHelper();

	private long sendSize;

	/// <summary>
	/// Paths that the peer excluded in get_upload_list_ack. A resume is still accepted for them.
	/// </summary>
	private List<string> excludedFileList = new List<string>();

	private int _bufferSize = 51200;

	private MainWindow MInstance;
}
