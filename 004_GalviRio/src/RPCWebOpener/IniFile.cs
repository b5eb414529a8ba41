using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace RPCWebOpener
{
    /// <summary>
    /// An ini file of the product's ProgramData folder (RPCSettings.ini, Path.INI, HostDesc.ini),
    /// read and written through the Windows profile API. A rooted path is used as it is.
    /// </summary>
    public class IniFile
    {
        public string Path;

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        /// <summary>Set by the viewer, which uses the launcher's PrintScreen with its own data folder.</summary>
        public static string Folder;

        public static string DataFolder
        {
            get
            {
                return Folder ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    SetupProductTypeMapping.GetInstance.GetFolderFileName(ProductInfo.SetupType));
            }
        }

        public IniFile(string iniPath)
        {
            Path = System.IO.Path.IsPathRooted(iniPath) ? iniPath : System.IO.Path.Combine(DataFolder, iniPath);
        }

        public string Read(string Key, string Section)
        {
            var RetVal = new StringBuilder(4096);
            GetPrivateProfileString(Section, Key, "", RetVal, 4096, Path);
            return RetVal.ToString();
        }

        public void Write(string Key, string Value, string Section)
        {
            WritePrivateProfileString(Section, Key, Value, Path);
        }
    }

    /// <summary>
    /// The same ini files, written with the wide profile API so that a value keeps its Unicode text.
    /// </summary>
    public class IniFileForUnicode
    {
        public string Path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern bool WritePrivateProfileStringW(string Section, string Key, string Value, string FilePath);

        public IniFileForUnicode(string iniPath)
        {
            Path = new IniFile(iniPath).Path;
            // the wide API keeps Unicode only in a file that starts as UTF-16
            if (!File.Exists(Path))
                File.WriteAllText(Path, "", Encoding.Unicode);
        }

        public void WriteUnicode(string Key, string Value, string Section)
        {
            WritePrivateProfileStringW(Section, Key, Value, Path);
        }
    }

    /// <summary>
    /// Writes a value under a sub key of a registry root, creating the sub key when missing.
    /// </summary>
    public class ModifyRegistry
    {
        public bool Write(string KeyName, object Value, RegistryKey baseRegistryKey, string subKey)
        {
            try
            {
                using (RegistryKey sk1 = baseRegistryKey.CreateSubKey(subKey))
                {
                    sk1.SetValue(KeyName, Value);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Writing registry " + subKey + " " + ex.Message);
                return false;
            }
        }
    }

    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        internal static extern ErrorModes SetErrorMode(ErrorModes uMode);
    }

    [Flags]
    internal enum ErrorModes : uint
    {
        SYSTEM_DEFAULT = 0x0,
        SEM_FAILCRITICALERRORS = 0x0001,
        SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
        SEM_NOGPFAULTERRORBOX = 0x0002,
        SEM_NOOPENFILEERRORBOX = 0x8000
    }
}
