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
    /// "Computer") the ready drives, else the folder's sub-folders, then its files, each by name;
    /// c_time is the modified date in the sortable form any viewer culture parses.
    /// nType is 4 for a drive, 1 for a folder, 2 for a file; 3 ends a struct listing.
    /// </summary>
    public static class HostFolderListing
    {
        public const int DRIVE = 4;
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
                    HostFileDetails item = Entry(DRIVE, drive.Name.TrimEnd('\\', '/'), drive.Name, 0, null, FileAttributes.Directory, viewerOsType);
                    item.driveType = drive.DriveType.ToString();
                    item.driveFormat = drive.DriveFormat;
                    item.availableFreeSpace = drive.AvailableFreeSpace;
                    item.totalSize = drive.TotalSize;
                    items.Add(item);
                }
                return items;
            }
            DirectoryInfo folder = new DirectoryInfo(path);
            foreach (DirectoryInfo subFolder in folder.GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
            {
                items.Add(Entry(FOLDER, subFolder.Name, subFolder.FullName, 0, subFolder.LastWriteTime, subFolder.Attributes, viewerOsType));
            }
            foreach (FileInfo file in folder.GetFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                items.Add(Entry(FILE, file.Name, file.FullName, file.Length, file.LastWriteTime, file.Attributes, viewerOsType));
            }
            return items;
        }

        /// <summary>
        /// The user's folders that the top level shows before the drives, as
        /// EnumerateWindowsShortcuts sends them for opcode 6.
        /// </summary>
        public static List<HostFileDetails> GetShortcutFolders(int viewerOsType)
        {
            string downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            return new[] { Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Environment.GetFolderPath(Environment.SpecialFolder.Personal), downloads,
                Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) }
                .Where(Directory.Exists).Select(p => Entry(FOLDER, Path.GetFileName(p.TrimEnd('\\')), p, 0, Directory.GetLastWriteTime(p), FileAttributes.Directory, viewerOsType)).ToList();
        }

        private static HostFileDetails Entry(int type, string name, string fullPath, long size, DateTime? date, FileAttributes attributes, int viewerOsType)
        {
            return new HostFileDetails { nType = type, m_name = name, m_ShortName = name, m_FullPath = fullPath, lsize = size.ToString(), m_size = size.ToString(),
                m_lmd = date.HasValue ? FormatDate(date.Value, viewerOsType) : string.Empty, c_time = date.HasValue ? date.Value.ToString("s") : string.Empty,
                isDirectory = type != FILE, isHidden = (attributes & FileAttributes.Hidden) != 0 };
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
