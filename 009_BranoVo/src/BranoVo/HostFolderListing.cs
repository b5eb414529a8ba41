using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace BranoVo
{
    /// <summary>
    /// What the host lists for a folder the viewer browses: at the top level ("\", "/" or
    /// "Computer") the ready drives, else the folder's sub-folders, then its files, each by name.
    /// nType is 0 for a drive, 1 for a folder, 2 for a file; 3 ends a struct listing.
    /// </summary>
    public static class HostFolderListing
    {
        public const int DRIVE = 0;
        public const int FOLDER = 1;
        public const int FILE = 2;
        public const int END_OF_DATA = 3;

        public static bool IsTopLevel(string path)
        {
            string trimmed = (path ?? string.Empty).TrimEnd('\\', '/');
            return trimmed.Length == 0 || trimmed == "Computer";
        }

        public static List<HostFileDetails> GetItems(string path, int viewerOsType)
        {
            List<HostFileDetails> items = new List<HostFileDetails>();
            if (IsTopLevel(path))
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady))
                {
                    items.Add(new HostFileDetails { nType = DRIVE, m_name = drive.Name.TrimEnd('\\', '/'), lsize = "0", m_lmd = string.Empty, m_FullPath = drive.Name });
                }
                return items;
            }
            DirectoryInfo folder = new DirectoryInfo(path);
            foreach (DirectoryInfo subFolder in folder.GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
            {
                items.Add(new HostFileDetails { nType = FOLDER, m_name = subFolder.Name, lsize = "0", m_lmd = FormatDate(subFolder.LastWriteTime, viewerOsType), m_FullPath = subFolder.FullName });
            }
            foreach (FileInfo file in folder.GetFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                items.Add(new HostFileDetails { nType = FILE, m_name = file.Name, lsize = file.Length.ToString(), m_lmd = FormatDate(file.LastWriteTime, viewerOsType), m_FullPath = file.FullName });
            }
            return items;
        }

        /// <summary>
        /// The modified date in the form each viewer reads, as the search results give it.
        /// </summary>
        public static string FormatDate(DateTime date, int viewerOsType)
        {
            if (viewerOsType == 6)
                return date.ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture);
            if (viewerOsType == 7)
                return date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            return date.ToString();
        }

        public static string ToJson(string path, string status, List<HostFileDetails> items, int index)
        {
            return JsonConvert.SerializeObject(new FolderListOutput { path = path, status = status, fileslist = items, index = index });
        }

        /// <summary>
        /// UTF-8 text, gzip-compressed, as the JSON replies go to the viewer.
        /// </summary>
        public static byte[] Zip(string value)
        {
            byte[] text = Encoding.UTF8.GetBytes(value);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(text, 0, text.Length);
                }
                return output.ToArray();
            }
        }
    }
}
