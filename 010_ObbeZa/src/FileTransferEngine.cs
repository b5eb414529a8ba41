using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ObbeZa
{
    /// <summary>
    /// The chunk stream of a file, the same in both directions: per chunk the original length,
    /// the zlib length (0 when the chunk goes uncompressed) and the data; on LAN links the data
    /// is AES-encrypted and preceded by its encrypted length. A length of 0 ends the file, -5
    /// means stopped, -50 a switch to the UDP link and -1 a read failure at the sender.
    /// Also the path rules of both directions.
    /// </summary>
    public static class FileTransferProtocol
    {
        public const string LMD_FORMAT = "MM/dd/yyyy HH:mm:ss";

        public static void SendChunk(byte[] data, int length, bool compress, AESEncryptionTool cipher, int con, bool transfer)
        {
            byte[] chunk = new byte[length];
            Buffer.BlockCopy(data, 0, chunk, 0, length);
            byte[] payload = compress ? new CompressionHelper().CompressData(chunk) : chunk;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(length), 4, con, transfer);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(compress ? payload.Length : 0), 4, con, transfer);
            if (cipher != null)
            {
                payload = cipher.EncryptData(payload);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(payload.Length), 4, con, transfer);
            }
            SocketCommunication.GetInstance.Send(payload, payload.Length, con, transfer);
        }

        /// <summary>Reads the rest of a chunk whose original length was already read.</summary>
        public static byte[] ReceiveChunk(int originalLength, AESEncryptionTool cipher, int con, bool transfer)
        {
            int compressedLength = ReceiveInt(con, transfer);
            byte[] payload = ReceiveBytes(cipher != null ? ReceiveInt(con, transfer) : (compressedLength > 0 ? compressedLength : originalLength), con, transfer);
            if (cipher != null)
                payload = cipher.DecryptData(payload);
            return compressedLength > 0 ? new CompressionHelper().UncompressData(payload) : payload;
        }

        public static byte[] ReceiveBytes(int length, int con, bool transfer, int timeout = 0)
        {
            byte[] data = new byte[length];
            if (length > 0)
                SocketCommunication.GetInstance.Receive(ref data, length, timeout, con, transfer);
            return data;
        }

        public static int ReceiveInt(int con, bool transfer, int timeout = 0) => BitConverter.ToInt32(ReceiveBytes(4, con, transfer, timeout), 0);

        /// <summary>
        /// The enumeration of an upload: each selected file, or folder (ending with \) and
        /// everything in it, under its host path (its path below the local pane's folder, put
        /// under the remote pane's folder). sources maps each host file path to its local path.
        /// </summary>
        public static List<EnumeratedItem> EnumerateUpload(IEnumerable<string> selection, string leftpath, string rightpath, Dictionary<string, string> sources)
        {
            List<EnumeratedItem> items = new List<EnumeratedItem>();
            foreach (string selected in selection)
                Enumerate(selected, leftpath, rightpath, items, sources);
            return items;
        }

        private static void Enumerate(string localPath, string leftpath, string rightpath, List<EnumeratedItem> items, Dictionary<string, string> sources)
        {
            string parent = leftpath.TrimEnd('\\');
            string trimmed = localPath.TrimEnd('\\');
            string relative = trimmed.StartsWith(parent, StringComparison.OrdinalIgnoreCase) ? trimmed.Substring(parent.Length) : Path.GetFileName(trimmed);
            string hostPath = Combine(rightpath, string.Join("\\", relative.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries)));
            if (localPath.EndsWith("\\"))
            {
                items.Add(new EnumeratedItem { path = hostPath + "\\", isfolder = true, lmd = "0" });
                foreach (string entry in Directory.GetFileSystemEntries(localPath))
                    Enumerate(Directory.Exists(entry) ? entry + "\\" : entry, leftpath, rightpath, items, sources);
            }
            else
            {
                FileInfo info = new FileInfo(localPath);
                items.Add(new EnumeratedItem { path = hostPath, size = info.Length, lmd = info.LastWriteTime.ToString(LMD_FORMAT, CultureInfo.InvariantCulture) });
                sources[hostPath] = localPath;
            }
        }

        /// <summary>The local path of a host item: its path below the remote pane's folder, under the local pane's folder.</summary>
        public static string LocalPathFor(string hostPath, string leftpath, string rightpath)
        {
            string windowsPath = hostPath.Replace('/', '\\');
            string parent = rightpath.Replace('/', '\\').TrimEnd('\\');
            string relative = windowsPath.StartsWith(parent, StringComparison.OrdinalIgnoreCase) ? windowsPath.Substring(parent.Length) : Path.GetFileName(windowsPath.TrimEnd('\\'));
            return Combine(leftpath, relative);
        }

        public static string Combine(string folder, string relative)
        {
            relative = relative.TrimStart('\\');
            return folder.EndsWith("\\") ? folder + relative : folder + "\\" + relative;
        }
    }

    /// <summary>
    /// The overwrite question of one transfer, asked per file that already stands at the
    /// destination: ask gets the path and answers yes (overwrite) or no, with the dialog's two
    /// "for all" boxes (overwrite all, skip all), which then answer for the rest of the transfer.
    /// </summary>
    public class OverwritePrompt
    {
        public delegate bool Ask(string path, ref bool overwriteAll, ref bool skipAll);

        private readonly Ask ask;
        private bool overwriteAll;
        private bool skipAll;

        public OverwritePrompt(Ask ask)
        {
            this.ask = ask;
        }

        public bool ShouldWrite(string path, bool exists)
        {
            if (!exists || overwriteAll)
                return true;
            if (skipAll)
                return false;
            bool overwrite = ask(path, ref overwriteAll, ref skipAll);
            return overwrite && !skipAll;
        }
    }

    /// <summary>The state and helpers both transfer directions share (see FileTransferProtocol).</summary>
    public abstract class FileTransferEngine : IDisposable
    {
        protected const byte CHUNK_ACK = (byte)'D';

        protected readonly FileTransferMainUI owner;
        protected readonly Stopwatch stopwatch = new Stopwatch();
        protected int transferIndex;
        protected int con;
        protected bool transfer;

        protected FileTransferEngine(FileTransferMainUI owner)
        {
            this.owner = owner;
        }

        /// <summary>Relay links carry chunks in clear (TLS); LAN links encrypt them with the LAN data key read from RPCSettings.ini.</summary>
        protected static AESEncryptionTool LanCipher => App.connType == 2 || App.connType == 4 || App.connType == 6 ? null : new AESEncryptionTool(App.LanDatayek, App.LanDataIV);

        protected bool Stopped => App.GetstopFT(transferIndex) || App.GetabortFT(transferIndex) || App.GetH2VStop(transferIndex);

        protected void SendInt(int value) => SocketCommunication.GetInstance.Send(BitConverter.GetBytes(value), 4, con, transfer);

        protected void SendLong(long value) => SocketCommunication.GetInstance.Send(BitConverter.GetBytes(value), 8, con, transfer);

        protected void SendByte(byte value) => SocketCommunication.GetInstance.Send(new[] { value }, 1, con, transfer);

        protected void SendString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            SendInt(bytes.Length);
            if (bytes.Length > 0)
                SocketCommunication.GetInstance.Send(bytes, bytes.Length, con, transfer);
        }

        protected byte[] ReceiveBytes(int length, int timeout = 0) => FileTransferProtocol.ReceiveBytes(length, con, transfer, timeout);

        protected int ReceiveInt(int timeout = 0) => BitConverter.ToInt32(ReceiveBytes(4, timeout), 0);

        protected long ReceiveLong() => BitConverter.ToInt64(ReceiveBytes(8), 0);

        protected string ReceiveString()
        {
            int length = ReceiveInt();
            return length > 0 ? Encoding.UTF8.GetString(ReceiveBytes(length), 0, length) : string.Empty;
        }

        protected void SendJson(object value) => SendString(JsonConvert.SerializeObject(value));

        protected void SendChunk(byte[] data, int length, bool compress) => FileTransferProtocol.SendChunk(data, length, compress, LanCipher, con, transfer);

        protected byte[] ReceiveChunk(int originalLength) => FileTransferProtocol.ReceiveChunk(originalLength, LanCipher, con, transfer);

        /// <summary>
        /// The acknowledgement rule of the host's version: one per chunk with big chunks, one per
        /// 25 chunks where the host supports that, one per chunk otherwise, none for old hosts.
        /// </summary>
        protected bool IsAckDue(int blockCount, bool v2hResume = false)
        {
            if (owner.VersionCheckForBigChunkTransfer())
                return true;
            if (owner.VersionCheckForAckFix() < 0)
                return false;
            if ((v2hResume ? owner.VersionCheckForAckAfter25ChunkForV2HResume() : owner.VersionCheckForAckAfter25Chunk()) >= 0)
                return blockCount % 25 == 0;
            return true;
        }

        protected void ReportProgress(string path, long bytes) => owner.UpdateMultipleTransferUI(transferIndex, path, bytes, stopwatch.Elapsed);

        protected void CountFile()
        {
            lock (owner.CurrentBackupFileCountDic)
                owner.CurrentBackupFileCountDic[transferIndex] = owner.GetCurrentBackupFileCount(transferIndex) + 1;
        }

        protected void SetTotals(long totalSize, long fileCount)
        {
            owner.TotalBackupSetSizeDic[transferIndex] = totalSize;
            owner.TotalBackupFileCountDic[transferIndex] = fileCount;
            owner.CurrentBackupFileCountDic[transferIndex] = 0;
        }

        protected void Comment(string text, bool error) => owner.UpdateMultipleTransferCommentsUI(transferIndex, text, error);

        /// <summary>
        /// A link lost mid-file: the window reconnects (InitiateReconnection) and this waits for it
        /// (CheckForReconnection), then marks the link busy again, which the reconnection's handshake
        /// freed for the keep-alive; true when the transfer may resume on the new link.
        /// </summary>
        protected bool Reconnected(string step, Exception ex)
        {
            if (!(ex is System.Net.Sockets.SocketException || ex is ObjectDisposedException) || Stopped)
                return false;
            owner.InitiateReconnection(step, con, ex.ToString());
            owner.CheckForReconnection(step, con);
            App.IsWebSocketFreeDic[con] = false;
            return owner.GetResumeTransfer(con) && !Stopped;
        }

        /// <summary>The overwrite question with the viewer's own dialog (021 RPCMessageBoxWithRemAll).</summary>
        protected OverwritePrompt NewOverwritePrompt(string computer)
        {
            return new OverwritePrompt((string path, ref bool overwriteAll, ref bool skipAll) =>
            {
                bool all = overwriteAll, skip = skipAll, answer = false;
                owner.Dispatcher.Invoke(() => answer = RPCViewerDnDUtility.CommonClasses.CommonUtilityFunctions.ShowMsgBoxWithRemAll(owner,
                    path + " exists in " + computer + " Computer. Do you want to overwrite the existing file?", ref all, ref skip, 3, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name)));
                overwriteAll = all;
                skipAll = skip;
                return answer;
            });
        }

        public void Dispose()
        {
            stopwatch.Stop();
        }
    }

    /// <summary>
    /// Viewer to host: 16 with both pane paths, the JSON enumeration of the selection (the host
    /// answers with the files it already has and whether its disk has room), then 17 per folder
    /// and file with its chunks, and 41 for the host's result.
    /// </summary>
    public class FileTransferV2H : FileTransferEngine
    {
        public FileTransferV2H(FileTransferMainUI owner) : base(owner) { }

        public void DoUpload(CArchiveList inputList, string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            transferIndex = itansferindex;
            con = con1;
            transfer = bUDPtransfer;
            App.IsWebSocketFreeDic[con1] = false;

            Dictionary<string, string> sources = new Dictionary<string, string>();
            List<EnumeratedItem> items = FileTransferProtocol.EnumerateUpload(inputList, leftpath, rightpath, sources);
            SetTotals(items.Sum(i => i.size), items.Count(i => !i.isfolder));

            SocketCommunication.GetInstance.Send(new byte[] { 16 }, 1, con, transfer);
            SendString(leftpath);
            SendString(rightpath);
            if (ReceiveInt() != 0)
            {
                RPCFTLog.WriteLogFile(con + " -> V2H : no write permission in " + rightpath);
                App.V2HDestPerIssueDic[transferIndex] = true;
                Comment(rightpath, true);
                return;
            }
            if (!owner.VersionCheckForSupportJsonEnum())
            {
                RPCFTLog.WriteLogFile(con + " -> V2H : host has no JSON enumeration");
                SendInt(-5);
                return;
            }
            if (Stopped)
            {
                SendInt(-5);
                return;
            }
            SendJson(items);
            List<EnumeratedItem> existing = JsonConvert.DeserializeObject<List<EnumeratedItem>>(ReceiveString()) ?? new List<EnumeratedItem>();
            RPCFTLog.WriteLogFile(con + " -> V2H : " + items.Count + " items, " + existing.Count + " already on the host");
            if (ReceiveBytes(1)[0] == 0)
            {
                App.abortInsufficientSpaceDic[transferIndex] = true;
                Comment(Properties.strings.Text_Filetransferaborted, true);
                return;
            }

            HashSet<string> onHost = new HashSet<string>(existing.Select(e => e.path), StringComparer.OrdinalIgnoreCase);
            OverwritePrompt prompt = NewOverwritePrompt("Remote");
            stopwatch.Start();
            foreach (EnumeratedItem item in items)
            {
                if (Stopped)
                    break;
                if (!item.isfolder && !prompt.ShouldWrite(item.path, onHost.Contains(item.path)))
                {
                    App.V2HSkippedFilesDic[transferIndex] = true;
                    continue;
                }
                try
                {
                    SendItem(item, sources);
                }
                catch (Exception ex)
                {
                    if (!Reconnected("V2H " + item.path, ex))
                        throw;
                    ResumeUpload(item, sources);
                }
            }
            SocketCommunication.GetInstance.Send(new byte[] { 41 }, 1, con, transfer);
            if (ReceiveInt() != 0)
                App.V2HPartialTransferFailureDic[transferIndex] = true;
        }

        private void SendItem(EnumeratedItem item, Dictionary<string, string> sources)
        {
            SocketCommunication.GetInstance.Send(new byte[] { 17 }, 1, con, transfer);
            SendString(item.path);
            if (!item.isfolder)
                UploadFile(sources[item.path], item);
        }

        /// <summary>
        /// 35 after a reconnection: the host names the file it was writing (nothing when it has
        /// none) and the length it holds; the rest of that file follows, then the item that was
        /// going when the link was lost, when it was another.
        /// </summary>
        private void ResumeUpload(EnumeratedItem item, Dictionary<string, string> sources)
        {
            SocketCommunication.GetInstance.Send(new byte[] { 35 }, 1, con, transfer);
            string hostPath = ReceiveString();
            RPCFTLog.WriteLogFile(con + " -> V2H : resume of [" + hostPath + "]");
            if (!string.IsNullOrEmpty(hostPath))
            {
                long offset = ReceiveLong();
                string key = sources.Keys.FirstOrDefault(k => string.Equals(k, hostPath, StringComparison.OrdinalIgnoreCase)) ?? (item.isfolder ? null : item.path);
                if (key != null)
                    UploadFile(sources[key], new EnumeratedItem { path = key }, offset);
                else
                    SendInt(-5);
                if (string.Equals(key, item.path, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            SendItem(item, sources);
        }

        /// <summary>From offset on, with no size and date, when it resumes a file.</summary>
        private void UploadFile(string localPath, EnumeratedItem item, long offset = -1)
        {
            if (offset < 0)
            {
                SendLong(item.size);
                SendString(item.lmd);
            }
            bool compress = !RPCConstants.EXCLUDE_EXTN.Contains(Path.GetExtension(localPath).ToLower() + "|");
            int bufferSize = owner.GetBufferSize();
            int blockCount = 0;
            try
            {
                using (FileStream file = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (offset > 0)
                        file.Seek(offset, SeekOrigin.Begin);
                    byte[] buffer = new byte[bufferSize];
                    int read;
                    while ((read = file.Read(buffer, 0, bufferSize)) > 0)
                    {
                        if (Stopped)
                        {
                            SendInt(-5);
                            return;
                        }
                        SendChunk(buffer, read, compress);
                        blockCount++;
                        if (IsAckDue(blockCount, offset >= 0))
                            ReceiveBytes(1, 60000);
                        ReportProgress(localPath, read);
                    }
                }
            }
            catch (IOException ex)
            {
                RPCFTLog.WriteLogFile(con + " -> E @ V2H read " + localPath + " : " + ex.Message);
                App.V2HReadFailureDic[transferIndex] = true;
                SendInt(-5);
                Comment(localPath, true);
                return;
            }
            SendInt(0);
            CountFile();
        }
    }

    /// <summary>
    /// Host to viewer: 21 with the JSON list of the selected host paths (the host answers with
    /// their enumeration and total size), then 42 per file (the host answers 22 and sends its
    /// size, date and chunks, or 46 when it is gone) and 52 for the host's result. Folders are
    /// created here from the enumeration.
    /// </summary>
    public class FileTransferH2V : FileTransferEngine
    {
        public FileTransferH2V(FileTransferMainUI owner) : base(owner) { }

        public void DoDownload(CArchiveList inputList, string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            transferIndex = itansferindex;
            con = con1;
            transfer = bUDPtransfer;
            App.IsWebSocketFreeDic[con1] = false;

            SocketCommunication.GetInstance.Send(new byte[] { 21 }, 1, con, transfer);
            if (Stopped)
            {
                SendInt(-5);
                return;
            }
            SendJson(inputList.Select(p => p).ToList());
            List<EnumeratedItem> items = JsonConvert.DeserializeObject<List<EnumeratedItem>>(ReceiveString()) ?? new List<EnumeratedItem>();
            long totalSize = ReceiveLong();
            SetTotals(totalSize, items.Count(i => !i.isfolder));
            RPCFTLog.WriteLogFile(con + " -> H2V : " + items.Count + " items, " + totalSize + " bytes");

            OverwritePrompt prompt = NewOverwritePrompt("Local");
            stopwatch.Start();
            foreach (EnumeratedItem item in items)
            {
                if (Stopped)
                    break;
                string localPath = FileTransferProtocol.LocalPathFor(item.path, leftpath, rightpath);
                if (item.isfolder)
                {
                    Directory.CreateDirectory(localPath);
                    continue;
                }
                if (!prompt.ShouldWrite(localPath, File.Exists(localPath)))
                {
                    App.H2VSkippedFilesDic[transferIndex] = true;
                    continue;
                }
                try
                {
                    SocketCommunication.GetInstance.Send(new byte[] { 42 }, 1, con, transfer);
                    SendString(item.path);
                    int answer = ReceiveInt();
                    if (answer == 22)
                        DownloadFile(localPath);
                    else
                        RPCFTLog.WriteLogFile(con + " -> H2V : not a file on the host " + item.path + " (" + answer + ")");
                }
                catch (Exception ex)
                {
                    if (!Reconnected("H2V " + item.path, ex))
                        throw;
                    // 43: the host answers 36 with the file's size and date, and sends it from the
                    // length of the part already here.
                    SocketCommunication.GetInstance.Send(new byte[] { 43 }, 1, con, transfer);
                    SendString(item.path);
                    int answer = ReceiveInt();
                    if (answer == 36)
                        DownloadFile(localPath, true);
                    else
                        RPCFTLog.WriteLogFile(con + " -> H2V : no resume of " + item.path + " (" + answer + ")");
                }
            }
            SocketCommunication.GetInstance.Send(new byte[] { 52 }, 1, con, transfer);
            if (ReceiveInt() != 0)
                App.H2VSourcePerIssueDic[transferIndex] = true;
        }

        /// <summary>Into localPath.rpctemp<con>; a resume asks for the rest from the length already there.</summary>
        private void DownloadFile(string localPath, bool resume = false)
        {
            long size = ReceiveLong();
            string lmd = ReceiveString();
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            string tempPath = localPath + ".rpctemp" + con;
            if (resume)
                SendLong(File.Exists(tempPath) ? new FileInfo(tempPath).Length : 0);
            int blockCount = 0;
            int endCode;
            using (FileStream file = new FileStream(tempPath, resume ? FileMode.Append : FileMode.Create, FileAccess.Write))
            {
                while (true)
                {
                    endCode = ReceiveInt(60000);
                    if (endCode < 1)
                        break;
                    byte[] data = ReceiveChunk(endCode);
                    file.Write(data, 0, data.Length);
                    blockCount++;
                    if (IsAckDue(blockCount))
                        SendByte(Stopped ? (byte)45 : CHUNK_ACK);
                    ReportProgress(localPath, data.Length);
                }
            }
            if (endCode != 0)
            {
                File.Delete(tempPath);
                if (endCode == -1)
                    App.H2VSourcePerIssueDic[transferIndex] = true;
                RPCFTLog.WriteLogFile(con + " -> H2V : " + localPath + " ended with " + endCode);
                return;
            }
            if (File.Exists(localPath))
                File.Delete(localPath);
            File.Move(tempPath, localPath);
            if (DateTime.TryParseExact(lmd, FileTransferProtocol.LMD_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastWrite))
                File.SetLastWriteTime(localPath, lastWrite);
            CountFile();
            RPCFTLog.WriteLogFile(con + " -> H2V : received " + localPath + " (" + size + " bytes)");
        }
    }
}
