using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BranoVo
{
    /// <summary>
    /// An ini file ([section] and key=value lines) beside the program, or at the path given when
    /// it is rooted. Read returns an empty string for a missing file, section or key.
    /// </summary>
    public class IniFile
    {
        private readonly string path;
        private readonly Encoding encoding;
        private static readonly object fileLock = new object();

        public IniFile(string iniPath) : this(iniPath, Encoding.Default)
        {
        }

        protected IniFile(string iniPath, Encoding fileEncoding)
        {
            path = Path.IsPathRooted(iniPath) ? iniPath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniPath);
            encoding = fileEncoding;
        }

        public string Read(string Key, string Section)
        {
            lock (fileLock)
            {
                List<string> lines = Load();
                int index = FindKey(lines, Key, Section, out _);
                return index < 0 ? string.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        public void Write(string Key, string Value, string Section)
        {
            lock (fileLock)
            {
                List<string> lines = Load();
                int index = FindKey(lines, Key, Section, out int sectionEnd);
                string line = Key + "=" + Value;
                if (index >= 0)
                    lines[index] = line;
                else if (sectionEnd >= 0)
                    lines.Insert(sectionEnd, line);
                else
                {
                    lines.Add("[" + Section + "]");
                    lines.Add(line);
                }
                File.WriteAllLines(path, lines, encoding);
            }
        }

        public void DeleteKey(string Key, string Section)
        {
            lock (fileLock)
            {
                List<string> lines = Load();
                int index = FindKey(lines, Key, Section, out _);
                if (index < 0)
                    return;
                lines.RemoveAt(index);
                File.WriteAllLines(path, lines, encoding);
            }
        }

        private List<string> Load()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path, encoding)) : new List<string>();
        }

        /// <summary>
        /// Returns the line of the key in the section, or -1; sectionEnd is the line after the
        /// section's last line, or -1 when the section is absent.
        /// </summary>
        private static int FindKey(List<string> lines, string key, string section, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection)
                        return -1;
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        sectionEnd = i + 1;
                    continue;
                }
                if (!inSection)
                    continue;
                if (line.Length > 0)
                    sectionEnd = i + 1;
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// An ini file kept in UTF-16 so that paths and names in any script survive.
    /// </summary>
    public class IniFileForUnicode : IniFile
    {
        public IniFileForUnicode(string iniPath) : base(iniPath, Encoding.Unicode)
        {
        }

        public string ReadUnicodeData(string Key, string Section)
        {
            return Read(Key, Section);
        }

        public void WriteUnicode(string Key, string Value, string Section)
        {
            Write(Key, Value, Section);
        }
    }

    /// <summary>
    /// The host's own unicode settings (resume paths of partial transfers), FTHostConfig.ini.
    /// </summary>
    public class ConfigurationIniFileForUnicode : IniFileForUnicode
    {
        private static readonly ConfigurationIniFileForUnicode instance = new ConfigurationIniFileForUnicode();

        private ConfigurationIniFileForUnicode() : base("FTHostConfig.ini")
        {
        }

        public static ConfigurationIniFileForUnicode GetInstance
        {
            get { return instance; }
        }
    }
}
