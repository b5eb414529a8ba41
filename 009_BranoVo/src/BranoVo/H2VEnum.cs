using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using FileBrowser.cs;
using Newtonsoft.Json;

namespace BranoVo
{
    /// <summary>
    /// Host-to-viewer transfer with JSON enumeration: the viewer sends a length and a JSON array
    /// of the host paths it selected (a length of -5 stops); the host answers with a length and
    /// a JSON array of every file and folder under them (EnumeratedItem), then their total size,
    /// 8 bytes. The viewer then asks for each item with 42.
    /// </summary>
    public class H2VEnum
    {
        private readonly int con;
        private readonly bool transfer;
        private readonly FileTransferHostUI hostUI;

        public H2VEnum(int con, bool transfer, FileTransferHostUI hostUI)
        {
            this.con = con;
            this.transfer = transfer;
            this.hostUI = hostUI;
        }

        public void GetH2VSelectedFilesFolderList()
        {
            try
            {
                List<string> selected = hostUI.ReceiveJsonList<string>(con, transfer);
                if (selected == null)
                    return;

                List<EnumeratedItem> items = new List<EnumeratedItem>();
                long totalSize = 0;
                foreach (string path in selected)
                    totalSize += AddItems(hostUI.WindowsPath(path), items);

                hostUI.SendJsonByteArray(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(items)), con, transfer);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(totalSize), 8, con, transfer);
                RPCFTLog.WriteLogFile(con.ToString() + " -> H2V enumeration sent : " + items.Count.ToString() + ", size : " + totalSize.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ GetH2VSelectedFilesFolderList : " + ex.ToString());
            }
        }

        private static long AddItems(string path, List<EnumeratedItem> items)
        {
            long size = 0;
            try
            {
                if (Directory.Exists(path))
                {
                    string folder = path.EndsWith("\\") ? path : path + "\\";
                    items.Add(new EnumeratedItem { path = folder, isfolder = true, lmd = "0" });
                    foreach (string entry in Directory.GetFileSystemEntries(folder))
                        size += AddItems(entry, items);
                }
                else if (File.Exists(path))
                {
                    FileInfo info = new FileInfo(path);
                    items.Add(new EnumeratedItem { path = path, size = info.Length, lmd = info.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) });
                    size = info.Length;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("H2V enumeration skipped " + path + " : " + ex.Message);
            }
            return size;
        }
    }
}
