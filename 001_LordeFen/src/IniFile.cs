using System;
using System.IO;

namespace LordeFen
{
    /// <summary>
    /// Reads "key=value" lines under "[section]" headers of an ini file. "Path.INI" is taken from
    /// the folder of this program; any other relative name such as "RPCSettings.ini" from
    /// DataFolder.
    /// </summary>
    public class IniFile
    {
        private readonly string Path;

        /// <summary>
        /// The data folder, by the viewer service's rule: %ProgramData%\&lt;name of this program's
        /// folder&gt;, the folder that Path.INI names on an install.
        /// </summary>
        public static string DataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            System.IO.Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/')));

        public IniFile(string IniPath)
        {
            string folder = string.Equals(IniPath, "Path.INI", StringComparison.OrdinalIgnoreCase) ? AppDomain.CurrentDomain.BaseDirectory : DataFolder;
            Path = System.IO.Path.Combine(folder, IniPath);
        }

        /// <summary>
        /// Returns "" when the file, the section or the key is missing. Names compare without case.
        /// </summary>
        public string Read(string Key, string Section)
        {
            if (!File.Exists(Path))
                return "";
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(Path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(equals + 1).Trim();
            }
            return "";
        }
    }
}
