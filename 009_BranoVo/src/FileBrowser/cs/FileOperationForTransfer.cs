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
					byte[] array = new byte[this._bufferSize];
					long num = Math.Min((long)this._bufferSize, fileStream.Length);
					int num2 = fileStream.Read(array, 0, Convert.ToInt32(num));
					if (num2 > 0)
					{
						while (num2 > 0)
						{
							byte[] chunk = new byte[num2];
							Array.Copy(array, chunk, num2);
							this.SendChunkForProcessing(chunk);
							num2 = fileStream.Read(array, 0, this._bufferSize);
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
				byte[] array = this.encryptTool.EncryptData(finalSourceData);
				using (fileStream = new FileStream(this.finalSource, FileMode.Append, FileAccess.Write))
				{
					fileStream.Write(array, 0, array.Length);
				}
				this.SendChunkForReverseProcessing(array);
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

		public void GetBackFile()
		{
		}

		public void SendChunkForReverseProcessing(byte[] finalSourceData)
		{
			FileStream fileStream = null;
			try
			{
				byte[] array = this.encryptTool.DecryptData(finalSourceData);
				byte[] array2 = this.compressTool.UncompressData(array);
				using (fileStream = new FileStream(this.finalDestination, FileMode.Append, FileAccess.Write))
				{
					fileStream.Write(array2, 0, array2.Length);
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
