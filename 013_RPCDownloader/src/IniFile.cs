using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RPCDownloader
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers of an ini file. "Path.INI" is
    /// taken from the folder of this program; any other relative name such as "RPCSettings.ini"
    /// from DataFolder.
    /// </summary>
    public class IniFile
    {
        private readonly string Path;
        private static readonly object _lockIniFile = new object();

        /// <summary>
        /// The data folder: the one that Path.INI's [Path] path names, unless the program's start
        /// sets another; this program's folder when neither names one.
        /// </summary>
        public static string DataFolder;

        public IniFile(string IniPath)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (!string.Equals(IniPath, "Path.INI", StringComparison.OrdinalIgnoreCase))
                folder = DataFolder ?? (DataFolder = new IniFile("Path.INI").Read("path", "Path"));
            Path = System.IO.Path.Combine(string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder, IniPath);
        }

        /// <summary>
        /// Returns "" when the file, the section or the key is missing.
        /// </summary>
        public string Read(string Key, string Section)
        {
            lock (_lockIniFile)
            {
                if (!File.Exists(Path))
                    return "";
                List<string> lines = File.ReadAllLines(Path).ToList();
                int index = FindKey(lines, Key, Section, out _);
                return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Replaces the key's line, or adds it at the end of its section, adding the section when
        /// it is missing.
        /// </summary>
        public void Write(string Key, string Value, string Section)
        {
            lock (_lockIniFile)
            {
                List<string> lines = File.Exists(Path) ? File.ReadAllLines(Path).ToList() : new List<string>();
                int index = FindKey(lines, Key, Section, out int sectionEnd);
                if (index >= 0)
                    lines[index] = Key + "=" + Value;
                else if (sectionEnd >= 0)
                    lines.Insert(sectionEnd, Key + "=" + Value);
                else
                    lines.AddRange(new[] { "[" + Section + "]", Key + "=" + Value });
                File.WriteAllLines(Path, lines);
            }
        }

        /// <summary>
        /// Index of the key's line in the section, or -1; sectionEnd is the index after the
        /// section's last line, or -1 when the section is missing. Names compare without case.
        /// </summary>
        private static int FindKey(List<string> lines, string Key, string Section, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        sectionEnd = i + 1;
                    continue;
                }
                if (!inSection)
                    continue;
                if (line.Length > 0)
                    sectionEnd = i + 1;
                int equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
