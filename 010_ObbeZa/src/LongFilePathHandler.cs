using System;
using System.IO;

namespace ObbeZa
{
    /// <summary>Size and times of one file, read through LongFilePathHandler.</summary>
    public class ExtendedFileInfo
    {
        public long Size { get; set; }
        public DateTime LastWriteTime { get; set; }
    }

    /// <summary>
    /// Long-path forms of the file operations of the local pane (see CommonEnum.NormalizeFilePath).
    /// Each returns false or DoesNotExist and puts the reason in its out string instead of throwing.
    /// </summary>
    public static class LongFilePathHandler
    {
        static string Long(string path) => CommonEnum.GetInstance.NormalizeFilePath(path);

        public static PathStatus LongPathFileStatus(string path, out string error)
        {
            error = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return PathStatus.DoesNotExist;
                if (Directory.Exists(Long(path)))
                    return PathStatus.DirectoryExists;
                if (File.Exists(Long(path)))
                    return PathStatus.FileExists;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return PathStatus.DoesNotExist;
        }

        public static bool CreateLongPathDirectories(string path, out string error) => Run(() => Directory.CreateDirectory(Long(path)), out error);

        public static bool DeleteFile(string path, out string error)
        {
            return Run(() =>
            {
                string file = Long(path);
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }, out error);
        }

        public static bool DeleteLongPathDirectory(string path, bool recursive, out string error) => Run(() => Directory.Delete(Long(path), recursive), out error);

        public static bool MoveLongPathFile(string source, string destination, out string error) => Run(() => File.Move(Long(source), Long(destination)), out error);

        public static bool MoveLongPathDirectory(string source, string destination, out string error) => Run(() => Directory.Move(Long(source), Long(destination)), out error);

        /// <summary>Writes and deletes a probe file in the folder.</summary>
        public static bool IsPathWritable(string folder, out string error)
        {
            string probe = Path.Combine(folder, Path.GetRandomFileName());
            return Run(() =>
            {
                File.WriteAllBytes(Long(probe), new byte[0]);
                File.Delete(Long(probe));
            }, out error);
        }

        public static bool GetLongFileItemDetailsFileInfo(string path, out ExtendedFileInfo details, out string error)
        {
            ExtendedFileInfo info = null;
            bool ok = Run(() =>
            {
                var fileInfo = new FileInfo(Long(path));
                info = new ExtendedFileInfo { Size = fileInfo.Length, LastWriteTime = fileInfo.LastWriteTime };
            }, out error);
            details = info;
            return ok;
        }

        static bool Run(Action action, out string error)
        {
            try
            {
                action();
                error = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }

    /// <summary>Path rules shared by the panes.</summary>
    public class CommonEnum
    {
        private static readonly CommonEnum instance = new CommonEnum();
        public const int MAX_SHORT_PATH = 248;

        public static CommonEnum GetInstance
        {
            get { return instance; }
        }

        public bool IsFilePathMoreThan248(string path) => path != null && path.Length >= MAX_SHORT_PATH;

        /// <summary>
        /// A Windows path of 248 characters or more gets the \\?\ (or \\?\UNC\) prefix so the
        /// file APIs accept it; shorter paths and other systems' paths stay as they are.
        /// </summary>
        public string NormalizeFilePath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar != '\\' || !IsFilePathMoreThan248(path) || path.StartsWith(@"\\?\"))
                return path;
            return path.StartsWith(@"\\") ? @"\\?\UNC\" + path.Substring(2) : @"\\?\" + path;
        }
    }
}
