using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ObbeZa;
using SHFILEINFO = ObbeZa.FileTransferMainUI.SHFILEINFO;

namespace Etier.IconHelper
{
    /// <summary>The shell's icons for folders, drives and file extensions (SHGetFileInfo).</summary>
    public static class IconReader
    {
        public enum IconSize
        {
            Large = 0,
            Small = 1
        }

        public enum FolderType
        {
            Open = 0,
            Closed = 1
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_OPENICON = 0x2;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        private static Icon GetIcon(string path, uint attributes, uint flags, IconSize size)
        {
            SHFILEINFO info = new SHFILEINFO();
            flags |= SHGFI_ICON | (size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON);
            SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags);
            if (info.hIcon == IntPtr.Zero)
                return SystemIcons.WinLogo;
            Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
            FileTransferMainUI.DestroyIcon(info.hIcon);
            return icon;
        }

        public static Icon IconFromExtension(string extension, IconSize size)
        {
            string name = string.IsNullOrEmpty(extension) ? "file" : (extension.StartsWith(".") ? "file" + extension : "file." + extension);
            return GetIcon(name, FILE_ATTRIBUTE_NORMAL, SHGFI_USEFILEATTRIBUTES, size);
        }

        public static Icon GetDefaultFolderIcon(IconSize size)
        {
            return GetIcon("folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_USEFILEATTRIBUTES, size);
        }

        /// <summary>The icon of a drive root; with no drive name, that of the system drive.</summary>
        public static Icon GetDefaultDriveIcon(IconSize size, string driveName = "", string driveType = "")
        {
            string root = string.IsNullOrEmpty(driveName) ? System.IO.Path.GetPathRoot(Environment.SystemDirectory) : driveName;
            return GetIcon(root, FILE_ATTRIBUTE_DIRECTORY, 0, size);
        }

        public static ImageSource GetFolderIcon(string path, IconSize size, FolderType folderType)
        {
            using (Icon icon = GetIcon(path, FILE_ATTRIBUTE_DIRECTORY, SHGFI_USEFILEATTRIBUTES | (folderType == FolderType.Open ? SHGFI_OPENICON : 0), size))
            {
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
