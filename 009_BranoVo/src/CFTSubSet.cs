/*
 * Sends files to a peer over a socket through the SocketCommunication singleton, framing strings
 * as a 4-byte length followed by UTF-8 bytes, and numbers with BitConverter.
 * send_upload_list_info_to_Viewer announces every path in m_ftList. get_upload_list_ack then reads
 * codes until the peer finishes, moving declined paths from m_ftList into excludedFileList.
 * StartFileTransfer and InitiateResumeBackupH2V read a file in chunks of up to _bufferSize bytes
 * and frame each one through SendChunkForProcessing (compress, then encrypt) or, for extensions
 * listed in RPCConstants.EXCLUDE_EXTN, through the uncompressed variant. As each file completes,
 * its path is removed from whichever list holds it.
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
/// <summary>
/// Holds the source and destination parent paths and the command type for subclasses; only the
/// first CFTSubSet constructor sets the two paths.
/// </summary>
internal class CFTBase
{
	public CFTBase()
	{
	}

	protected string m_strSource_parent_path;

	protected string m_strDest_parent_path;

	protected ft_type m_nCommandType;
}
internal class CFTSubSet : CFTBase
{
	/// <summary>
	/// Leaves m_sock, sendSize and MInstance unset, so the methods that call MInstance need an
	/// object built with the other constructor.
	/// </summary>
	public CFTSubSet(string strSource_parent_path, string strDest_parent_path, ft_type nCommandType, ref List<string> ftList)
	{
		m_strSource_parent_path = strSource_parent_path;
		m_strDest_parent_path = strDest_parent_path;
		m_nCommandType = nCommandType;
		// Keeps the caller's list object itself, so the removals made after each transfer are
		// visible to the caller.
		m_ftList = ftList;
	}

	/// <summary>
	/// TotalSize is stored for DoUpload, which sends it as an 8-byte value.
	/// </summary>
	public CFTSubSet(MainWindow MainInstance, ft_type nCommandType, ref List<string> ftList, Socket sock, long TotalSize)
	{
		m_nCommandType = nCommandType;
		m_ftList = ftList;
		m_sock = sock;
		sendSize = TotalSize;
		MInstance = MainInstance;
	}

	public void UpdateSocketAfterReconnectionH2V(Socket sock)
	{
		// Only m_sock changes here; the sends and receives in this class go through
		// SocketCommunication.GetInstance, not this field.
		m_sock = sock;
	}

	/// <summary>
	/// Resume handler: reads a length-prefixed path and replies with the file's 8-byte size and its
	/// length-prefixed last-write time. It then reads an 8-byte offset from the peer and streams
	/// the file from that offset in framed chunks.
	/// </summary>
	private void InitiateResumeBackupH2V()
	{
		byte[] array = new byte[4];
		SocketCommunication.GetInstance.Receive(ref array, 4, 0, 0);
		int num = BitConverter.ToInt32(array, 0);
		// A length of zero or less means no path follows, so the method returns without reading or
		// sending anything more.
		if (num < 1)
		{
			return;
		}
		byte[] array2 = new byte[num];
		SocketCommunication.GetInstance.Receive(ref array2, num, 0, 0);
		string text = Encoding.UTF8.GetString(array2, 0, num);
		// Converts the received path with WindowsPath before comparing it with the list entries.
		text = MInstance.WindowsPath(text);
		// Only a path still in m_ftList or in excludedFileList is served; any other path is logged
		// and ignored.
		if (!this.m_ftList.Contains(text) && !this.excludedFileList.Contains(text))
		{
			RPCFTLog.WriteLogFile("Resume requested for a file outside the transfer list ...." + text);
			return;
		}
		MInstance.UpdateUI(BranoVo.Properties.strings.String_Resumingfiletransfer + text);
		bool flag = false;
		string extension = Path.GetExtension(text);
		// The extension is tested with a trailing "|": ".abc" is searched as ".abc|" in the
		// EXCLUDE_EXTN string. A match selects the frames without compression.
		flag = RPCConstants.EXCLUDE_EXTN.Contains(extension + "|");
		FileInfo fileInfo = new FileInfo(text);
		long length = fileInfo.Length;
		// Uses the invariant culture with a fixed pattern, so the timestamp text does not depend
		// on local settings.
		string s = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		byte[] bytes = BitConverter.GetBytes(length);
		byte[] bytes2 = Encoding.UTF8.GetBytes(s);
		int num2 = bytes2.Length;
		byte[] bytes3 = BitConverter.GetBytes(num2);
		SocketCommunication.GetInstance.Send(bytes, 8, 0);
		SocketCommunication.GetInstance.Send(bytes3, 4, 0);
		SocketCommunication.GetInstance.Send(bytes2, num2, 0);
		byte[] array3 = new byte[8];
		SocketCommunication.GetInstance.Receive(ref array3, 8, 0, 0);
		long num3 = BitConverter.ToInt64(array3, 0);
		FileStream fileStream = File.OpenRead(text);
		// Positions the stream at the offset the peer reported, so only the bytes from there on
		// are sent.
		fileStream.Seek(num3, SeekOrigin.Begin);
		// Sizes the first read at _bufferSize or the file length, whichever is smaller; a
		// 2000-byte file gives a 2000-byte buffer.
		long num4 = Math.Min((long)this._bufferSize, fileStream.Length);
		byte[] array4 = new byte[num4];
		int num5 = 0;
		try
		{
			num5 = fileStream.Read(array4, 0, Convert.ToInt32(num4));
		}
		catch (Exception)
		{
			num5 = 0;
		}
		// When nothing was read, a 4-byte zero in place of the first chunk tells the peer that no
		// data follows.
		if (num5 == 0)
		{
			SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, 0);
			fileStream.Dispose();
			return;
		}
		// Trims the buffer so the first frame carries only the bytes actually read.
		if (num5 < array4.Length)
		{
			Array.Resize(ref array4, num5);
		}
		// Each pass sends the buffer and then refills it. A short, non-zero read is copied into an
		// array of exact size, sent, and ends the loop; a zero read ends it through the condition.
		// For example, 120000 bytes from the offset are read as 51200, 51200 and 17600.
		while (num5 > 0)
		{
			if (!flag)
			{
				this.SendChunkForProcessing(array4, (long)array4.Length);
			}
			else
			{
				this.SendChunkForProcessingWithoutCompression(array4, (long)array4.Length);
			}
			try
			{
				num5 = fileStream.Read(array4, 0, this._bufferSize);
			}
			catch (Exception)
			{
				num5 = 0;
			}
			if (num5 < this._bufferSize && num5 > 0)
			{
				byte[] array5 = new byte[num5];
				for (int i = 0; i < num5; i++)
				{
					array5[i] = array4[i];
				}
				if (!flag)
				{
					this.SendChunkForProcessing(array5, (long)array5.Length);
				}
				else
				{
					this.SendChunkForProcessingWithoutCompression(array5, (long)array5.Length);
				}
				break;
			}
		}
		fileStream.Dispose();
		// Dropping the path from both lists means a later resume request for it is rejected as
		// outside the list.
		if (this.m_ftList.Contains(text))
		{
			this.m_ftList.Remove(text);
		}
		if (this.excludedFileList.Contains(text))
		{
			this.excludedFileList.Remove(text);
		}
		MInstance.UpdateUI(BranoVo.Properties.strings.String_Filetransfersuccessfullycompleted);
	}

	public void AfterResume()
	{
	}

	public void DoUpload()
	{
		// Sends the total size given to the constructor as 8 bytes.
		byte[] bytes = BitConverter.GetBytes(this.sendSize);
		SocketCommunication.GetInstance.Send(bytes, 8, 0);
		bool stopFT = App.stopFT;
	}

	/// <summary>
	/// Sends each path with its length prefix, then a zero length to end the list; an empty list
	/// sends only the zero. Always returns 1.
	/// </summary>
	public int send_upload_list_info_to_Viewer()
	{
		int result = 1;
		int num = 0;
		foreach (string s in this.m_ftList)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			num = bytes.Length;
			SocketCommunication.GetInstance.Send(BitConverter.GetBytes(num), 4, 0);
			SocketCommunication.GetInstance.Send(bytes, num, 0);
		}
		num = 0;
		SocketCommunication.GetInstance.Send(BitConverter.GetBytes(num), 4, 0);
		return result;
	}

	public int get_upload_list_ack()
	{
		// Cleared first, so exclusions from an earlier acknowledgement do not carry over.
		this.excludedFileList.Clear();
		int result = 1;
		int num;
		// Reads 4-byte codes until 24 arrives. Code 23 starts a run of length-prefixed paths ended
		// by a zero length. Code 39 sets App.stopFT and then ends the loop the same way 24 does.
		// Any other code is skipped, and the next code is read.
		for (;;)
		{
			num = -1;
			byte[] array = new byte[4];
			SocketCommunication.GetInstance.Receive(ref array, 4, 0, 0);
			num = BitConverter.ToInt32(array, 0);
			if (num != 24)
			{
				if (num != 39)
				{
					if (num == 23)
					{
						int num2 = 0;
						byte[] array2 = new byte[4];
						do
						{
							SocketCommunication.GetInstance.Receive(ref array2, 4, 0, 0);
							num2 = BitConverter.ToInt32(array2, 0);
							if (num2 != 0)
							{
								byte[] array3 = new byte[num2];
								SocketCommunication.GetInstance.Receive(ref array3, num2, 0, 0);
								string text = Encoding.UTF8.GetString(array3, 0, num2);
								text = MInstance.WindowsPath(text);
								// A path is recorded as excluded only if it was actually removed,
								// so an unknown or repeated path leaves excludedFileList
								// unchanged.
								if (this.m_ftList.Remove(text))
								{
									this.excludedFileList.Add(text);
								}
							}
						}
						while (num2 > 0);
					}
				}
				else
				{
					App.stopFT = true;
					num = 24;
				}
			}
			if (num == 24)
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Sends the path with its length prefix, followed by the file's 8-byte size.
	/// </summary>
	private void ResumeBackupV2H(string filePath)
	{
		RPCFTLog.WriteLogFile("Started resume backup viewer to host....");
		byte[] bytes = Encoding.UTF8.GetBytes(filePath);
		int num = bytes.Length;
		byte[] bytes2 = BitConverter.GetBytes(num);
		SocketCommunication.GetInstance.Send(bytes2, 4, 0);
		SocketCommunication.GetInstance.Send(bytes, num, 0);
		FileInfo fileInfo = new FileInfo(filePath);
		long length = fileInfo.Length;
		string s = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		byte[] bytes3 = BitConverter.GetBytes(length);
		byte[] bytes4 = Encoding.UTF8.GetBytes(s);
		int num2 = bytes4.Length;
		byte[] bytes5 = BitConverter.GetBytes(num2);
		SocketCommunication.GetInstance.Send(bytes3, 8, 0);
	}

	/// <summary>
	/// Sends command 26 and the length-prefixed folder name, then blocks for a 4-byte reply. A
	/// reply of 27 means success; any other value is logged and returns false.
	/// </summary>
	private bool RemoteNewFolderForAsync(string folderName)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(folderName);
		int num = bytes.Length;
		SocketCommunication.GetInstance.Send(BitConverter.GetBytes(26), 4, 0);
		SocketCommunication.GetInstance.Send(BitConverter.GetBytes(num), 4, 0);
		SocketCommunication.GetInstance.Send(bytes, num, 0);
		object[] state = new object[]
		{
			null,
			this.m_sock,
			null
		};
		byte[] array = new byte[4];
		state[0] = array;
		state[2] = 4;
		SocketCommunication.GetInstance.Receive(ref array, 4, 0, 0);
		if (BitConverter.ToInt32(array, 0) == 27)
		{
			return true;
		}
		RPCFTLog.WriteLogFile("Folder creation failed for ...." + folderName);
		return false;
	}

	/// <summary>
	/// Completion callback for an asynchronous send: takes the socket from AsyncState, stores it in
	/// m_sock, and logs any exception instead of rethrowing it.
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
	/// Sends one whole file. If the first read returns data, it sends a header (length-prefixed
	/// path, 8-byte size, length-prefixed last-write time), then the framed chunks, then a 4-byte
	/// zero. An empty or unreadable file sends only the zero, with no header. FileShare.ReadWrite
	/// lets the file be opened while other processes hold it for writing.
	/// </summary>
	private void StartFileTransfer(string strSourceFilePath)
	{
		bool flag = false;
		string extension = Path.GetExtension(strSourceFilePath);
		flag = RPCConstants.EXCLUDE_EXTN.Contains(extension + "|");
		FileInfo fileInfo = new FileInfo(strSourceFilePath);
		long length = fileInfo.Length;
		string s = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		byte[] bytes = Encoding.UTF8.GetBytes(strSourceFilePath);
		int num = bytes.Length;
		byte[] bytes2 = BitConverter.GetBytes(num);
		byte[] bytes3 = BitConverter.GetBytes(length);
		byte[] bytes4 = Encoding.UTF8.GetBytes(s);
		int num2 = bytes4.Length;
		byte[] bytes5 = BitConverter.GetBytes(num2);
		FileStream fileStream = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		long num3 = Math.Min((long)this._bufferSize, fileStream.Length);
		byte[] array = new byte[num3];
		int num4 = 0;
		try
		{
			num4 = fileStream.Read(array, 0, Convert.ToInt32(num3));
		}
		catch (Exception)
		{
			num4 = 0;
		}
		if (num4 == 0)
		{
			SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, 0);
			fileStream.Dispose();
			return;
		}
		SocketCommunication.GetInstance.Send(bytes2, 4, 0);
		SocketCommunication.GetInstance.Send(bytes, num, 0);
		SocketCommunication.GetInstance.Send(bytes3, 8, 0);
		SocketCommunication.GetInstance.Send(bytes5, 4, 0);
		SocketCommunication.GetInstance.Send(bytes4, num2, 0);
		while (num4 > 0)
		{
			if (!flag)
			{
				this.SendChunkForProcessing(array, (long)array.Length);
			}
			else
			{
				this.SendChunkForProcessingWithoutCompression(array, (long)array.Length);
			}
			try
			{
				num4 = fileStream.Read(array, 0, this._bufferSize);
			}
			catch (Exception)
			{
				num4 = 0;
			}
			// Same final-chunk handling as in the resume loop; the flag test is written the other
			// way round but picks the same frame type.
			if (num4 < this._bufferSize && num4 > 0)
			{
				byte[] array2 = new byte[num4];
				for (int i = 0; i < num4; i++)
				{
					array2[i] = array[i];
				}
				if (flag)
				{
					this.SendChunkForProcessingWithoutCompression(array2, (long)array2.Length);
				}
				else
				{
					this.SendChunkForProcessing(array2, (long)array2.Length);
				}
				break;
			}
		}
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
		byte[] bytes6 = BitConverter.GetBytes(0);
		SocketCommunication.GetInstance.Send(bytes6, 4, 0);
	}

	/// <summary>
	/// Frame layout: 4-byte raw length, 4-byte compressed length, 4-byte encrypted length, then the
	/// encrypted bytes. The data is compressed before it is encrypted.
	/// </summary>
	public void SendChunkForProcessing(byte[] fileContents, long dataLength)
	{
		byte[] bytes = BitConverter.GetBytes(fileContents.Length);
		SocketCommunication.GetInstance.Send(bytes, 4, 0);
		byte[] array = this.compressTool.compressFileAndWriteToFile(fileContents);
		byte[] bytes2 = BitConverter.GetBytes(array.Length);
		SocketCommunication.GetInstance.Send(bytes2, 4, 0);
		byte[] array2 = this.encryptTool.EncryptData(array);
		int num = array2.Length;
		byte[] bytes3 = BitConverter.GetBytes(num);
		SocketCommunication.GetInstance.Send(bytes3, 4, 0);
		SocketCommunication.GetInstance.Send(array2, num, 0);
	}

	/// <summary>
	/// Writes 0 in the compressed-length slot, which sets this frame apart from
	/// SendChunkForProcessing's frames; the raw bytes are encrypted directly.
	/// </summary>
	public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength)
	{
		byte[] bytes = BitConverter.GetBytes(fileContents.Length);
		SocketCommunication.GetInstance.Send(bytes, 4, 0);
		byte[] bytes2 = BitConverter.GetBytes(0);
		SocketCommunication.GetInstance.Send(bytes2, 4, 0);
		byte[] array = this.encryptTool.EncryptData(fileContents);
		int num = array.Length;
		byte[] bytes3 = BitConverter.GetBytes(num);
		SocketCommunication.GetInstance.Send(bytes3, 4, 0);
		SocketCommunication.GetInstance.Send(array, num, 0);
	}

	/// <summary>
	/// Reverses SendChunkForProcessing's steps: decrypts first, then passes the result to
	/// uncompressFileAndWriteToFile.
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

	private List<string> excludedFileList = new List<string>();

	/// <summary>
	/// Chunk size in bytes (50 KiB), used both for file reads and for frame payloads.
	/// </summary>
	private int _bufferSize = 51200;

	private MainWindow MInstance;
}
