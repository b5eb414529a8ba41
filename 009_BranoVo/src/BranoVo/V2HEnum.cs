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
    /// Viewer-to-host transfer with JSON enumeration: the viewer sends a length and a JSON array
    /// of the host paths it will write (EnumeratedItem, a length of -5 stops); the host answers
    /// with a length and a JSON array of those files that already exist here, with this host's
    /// size and date, for the viewer to ask overwrite or skip.
    /// </summary>
    public class V2HEnum
    {
        private readonly int con;
        private readonly bool transfer;
        private readonly FileTransferHostUI hostUI;

        /// <summary>
        /// The size of all the files the viewer listed.
        /// </summary>
        public long TotalV2HFileSize { get; private set; }

        public V2HEnum(int con, bool transfer, FileTransferHostUI hostUI)
        {
            this.con = con;
            this.transfer = transfer;
            this.hostUI = hostUI;
        }

        public bool ReceiveEnumeratedItemJsonListFromViewer()
        {
            try
            {
                List<EnumeratedItem> items = hostUI.ReceiveJsonList<EnumeratedItem>(con, transfer);
                if (items == null)
                    return false;

                List<EnumeratedItem> existing = new List<EnumeratedItem>();
                long totalSize = 0;
                foreach (EnumeratedItem item in items)
                {
                    if (item.isfolder)
                        continue;
                    totalSize += item.size;
                    string hostPath = hostUI.WindowsPath(item.path);
                    if (File.Exists(hostPath))
                    {
                        FileInfo info = new FileInfo(hostPath);
                        existing.Add(new EnumeratedItem { path = item.path, size = info.Length, lmd = info.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) });
                    }
                }
                TotalV2HFileSize = totalSize;

                hostUI.SendJsonByteArray(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(existing)), con, transfer);
                RPCFTLog.WriteLogFile(con.ToString() + " -> V2H enumeration : " + items.Count.ToString() + " items, " + existing.Count.ToString() + " existing");
                return true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> E @ ReceiveEnumeratedItemJsonListFromViewer : " + ex.ToString());
                return false;
            }
        }
    }
}
