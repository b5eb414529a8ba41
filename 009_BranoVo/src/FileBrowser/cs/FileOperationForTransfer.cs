/*
 * Runs a local round trip of the chunk pipeline. The file at modifiedSource is read in 51200-byte
 * chunks. Each chunk is compressed, encrypted and appended to finalSource, then immediately
 * decrypted, decompressed and appended to finalDestination. Both outputs are opened in append
 * mode, so repeated runs add to what earlier runs wrote.
 */
using System;
using System.IO;
using System.Net.Sockets;
namespace FileBrowser.cs
{
	internal class FileOperationForTransfer
	{
		public void ReadFile()
		{
			try
			{
				using (FileStream fileStream = File.OpenRead(this.modifiedSource))
				{
					byte[] readBuffer = new byte[this._bufferSize];
					long firstReadLength = Math.Min((long)this._bufferSize, fileStream.Length);
					int bytesRead = fileStream.Read(readBuffer, 0, Convert.ToInt32(firstReadLength));
					if (bytesRead > 0)
					{
						while (bytesRead > 0)
						{
							// Copying to an exact-size array keeps stale buffer bytes out of a
							// short final chunk.
							byte[] chunk = new byte[bytesRead];
							Array.Copy(readBuffer, chunk, bytesRead);
							this.SendChunkForProcessing(chunk);
							bytesRead = fileStream.Read(readBuffer, 0, this._bufferSize);
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void SendChunkForProcessing(byte[] fileContents)
		{
			FileStream fileStream = null;
			try
			{
				byte[] finalSourceData = this.compressTool.CompressData(fileContents);
				byte[] encryptedData = this.encryptTool.EncryptData(finalSourceData);
				using (fileStream = new FileStream(this.finalSource, FileMode.Append, FileAccess.Write))
				{
					fileStream.Write(encryptedData, 0, encryptedData.Length);
				}
				// The reverse step gets the same encrypted bytes that were just written, so
				// finalDestination should match the source chunk for chunk.
				this.SendChunkForReverseProcessing(encryptedData);
			}
			catch
			{
				// Every exception is rethrown after the stream is closed, so one bad chunk stops
				// ReadFile.
				if (fileStream != null)
				{
					fileStream.Close();
				}
				throw;
			}
		}

		public void GetBackFile()
		{
		}

		public void SendChunkForReverseProcessing(byte[] finalSourceData)
		{
			FileStream fileStream = null;
			try
			{
				byte[] decryptedData = this.encryptTool.DecryptData(finalSourceData);
				byte[] fileData = this.compressTool.UncompressData(decryptedData);
				using (fileStream = new FileStream(this.finalDestination, FileMode.Append, FileAccess.Write))
				{
					fileStream.Write(fileData, 0, fileData.Length);
				}
			}
			catch
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
				throw;
			}
		}

		private string modifiedSource = "c:\\Users\\devuser\\modifiedSource.txt";

		private string finalSource = "c:\\Users\\devuser\\finalSource.txt";

		private string finalDestination = "c:\\Users\\devuser\\finalDestination.txt";

		public AESEncryptionTool encryptTool = new AESEncryptionTool();

		public CompressionHelper compressTool = new CompressionHelper();

		private int _bufferSize = 51200;
	}
}
