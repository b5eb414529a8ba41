using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FileBrowser.cs;

namespace BranoVo
{
    /// <summary>
    /// Host-to-viewer transfer of the selected paths for viewers without JSON enumeration: the
    /// list of files and folders (folders end with "\"), each as a length and UTF-8 path, ended
    /// by 0; then the viewer's answer (23 and the paths it skips, 24 go on, 39 stop); then the
    /// total size of what it will fetch, 8 bytes. The viewer then asks for each item with 42.
    /// </summary>
    public class CFileTransfer
    {
        private readonly FileTransferHostUI hostUI;

        public CFileTransfer(FileTransferHostUI hostUI)
        {
            this.hostUI = hostUI;
        }

        public void DoUpload(CArchiveList lstPaths, int con, bool transfer)
        {
            List<string> ftList = new List<string>();
            Dictionary<string, long> fileSizes = new Dictionary<string, long>();
            foreach (string path in lstPaths)
            {
                AddToList(path, ftList, fileSizes);
            }

            foreach (string item in ftList)
            {
                byte[] itemBytes = Encoding.UTF8.GetBytes(item);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(itemBytes.Length), 4, con, transfer);
                SocketCommunication.GetInstance.Send(itemBytes, itemBytes.Length, con, transfer);
            }
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, con, transfer);
            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V list sent : " + ftList.Count.ToString());

            foreach (string skipped in GetUploadListAck(con, transfer))
            {
                fileSizes.Remove(skipped);
            }
            long totalSize = 0;
            foreach (long size in fileSizes.Values)
                totalSize += size;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(totalSize), 8, con, transfer);
            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V total size sent : " + totalSize.ToString());
        }

        private static void AddToList(string path, List<string> ftList, Dictionary<string, long> fileSizes)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    string folder = path.EndsWith("\\") ? path : path + "\\";
                    ftList.Add(folder);
                    foreach (string entry in Directory.GetFileSystemEntries(folder))
                        AddToList(entry, ftList, fileSizes);
                }
                else if (File.Exists(path))
                {
                    ftList.Add(path);
                    fileSizes[path] = new FileInfo(path).Length;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("H2V list skipped " + path + " : " + ex.Message);
            }
        }

        private List<string> GetUploadListAck(int con, bool transfer)
        {
            List<string> skipped = new List<string>();
            while (true)
            {
                byte[] ackBuffer = new byte[4];
                SocketCommunication.GetInstance.Receive(ref ackBuffer, 4, 0, con, transfer);
                int ack = BitConverter.ToInt32(ackBuffer, 0);
                if (ack == 24)
                    break;
                if (ack == 39)
                {
                    App.stopFTDic[con] = true;
                    break;
                }
                if (ack != 23)
                    continue;
                while (true)
                {
                    SocketCommunication.GetInstance.Receive(ref ackBuffer, 4, 0, con, transfer);
                    int length = BitConverter.ToInt32(ackBuffer, 0);
                    if (length <= 0)
                        break;
                    byte[] pathBytes = new byte[length];
                    SocketCommunication.GetInstance.Receive(ref pathBytes, length, 0, con, transfer);
                    skipped.Add(hostUI.WindowsPath(Encoding.UTF8.GetString(pathBytes, 0, length)));
                }
            }
            return skipped;
        }
    }
}
