using System.IO;
using System.IO.Compression;
using System.Linq;

namespace GalviRio
{
    public static class ZipArchiveExtension
    {
        /// <summary>
        /// A directory becomes a folder entry named after it under entryName; a file becomes a
        /// single entry. Entries built with Path.Combine use backslashes.
        /// </summary>
        public static void CreateEntryFromAny(this ZipArchive archive, string sourceName, string entryName = "")
        {
            string fileName = Path.GetFileName(sourceName);
            if (File.GetAttributes(sourceName).HasFlag(FileAttributes.Directory))
            {
                // fileName - is the name without path (in this case it's a directory)
                CreateEntryFromDirectory(archive, sourceName, Path.Combine(entryName, fileName));
            }
            else
            {
                // fileName - is the name without path (full name of the file) 
                archive.CreateEntryFromFile(sourceName, Path.Combine(entryName, fileName));
            }
        }

        public static void CreateEntryFromDirectory(this ZipArchive archive, string sourceDirName, string entryName = "")
        {
            // Files are added before subfolders, and each subfolder recurses with the extended
            // entry path.
            foreach (string item in Directory.GetFiles(sourceDirName).Concat(Directory.GetDirectories(sourceDirName)).ToArray())
            {
                //Recursion
                archive.CreateEntryFromAny(item, entryName);
            }
        }
    }
}
