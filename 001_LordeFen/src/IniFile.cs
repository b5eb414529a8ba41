using System;
using System.IO;

namespace LordeFen
{
    /// <summary>
    /// Reads "key=value" lines under "[section]" headers of an ini file. A relative name such as
    /// "RPCSettings.ini" is taken from the folder of this program.
    /// </summary>
    public class IniFile
    {
        private readonly string Path;

        public IniFile(string IniPath)
        {
            Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IniPath);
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
