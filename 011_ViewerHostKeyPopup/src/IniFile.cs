using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Reads and writes the product's ini files (RPCSettings.ini, HostDesc.ini, Path.INI) in the Windows profile format.
    /// Path.INI stands in the program's folder; the others in the data folder that it names, where the suite keeps them.
    /// </summary>
    public class IniFile
    {
        public static string Folder = AppDomain.CurrentDomain.BaseDirectory;
        static readonly object _lock = new object();
        public string path;
        protected Encoding encoding = Encoding.Default;

        public IniFile(string INIPath)
        {
            path = Path.IsPathRooted(INIPath) ? INIPath : Path.Combine(string.Equals(INIPath, "Path.INI", StringComparison.OrdinalIgnoreCase) ? Folder : DataFolder, INIPath);
        }

        /// <summary>
        /// Path.INI's [Path] path; the program's folder when it names none.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                string dataPath = new IniFile("Path.INI").Read("path", "Path");
                return string.IsNullOrEmpty(dataPath) ? Folder : dataPath;
            }
        }

        public string Read(string Key, string Section)
        {
            lock (_lock)
            {
                Encoding fileEncoding;
                List<string> lines = ReadLines(out fileEncoding) ?? new List<string>();
                int start = FindSection(lines, Section);
                for (int i = start + 1; start >= 0 && i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
                {
                    int eq = lines[i].IndexOf('=');
                    if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        return lines[i].Substring(eq + 1).Trim();
                    }
                }
                return string.Empty;
            }
        }

        public void Write(string Key, string Value, string Section)
        {
            lock (_lock)
            {
                Encoding fileEncoding;
                List<string> lines = ReadLines(out fileEncoding);
                if (lines == null)
                {
                    Log.WriteLogFile("Ini read failed, " + Key + " not written [" + path + "]");
                    return;
                }
                int start = FindSection(lines, Section);
                if (start < 0)
                {
                    lines.Add("[" + Section + "]");
                    start = lines.Count - 1;
                }
                int end = start + 1;
                while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
                int at = lines.FindIndex(start + 1, end - start - 1, l => l.IndexOf('=') > 0 && string.Equals(l.Substring(0, l.IndexOf('=')).Trim(), Key, StringComparison.OrdinalIgnoreCase));
                if (at >= 0)
                    lines[at] = Key + "=" + Value;
                else
                    lines.Insert(end, Key + "=" + Value);
                try
                {
                    File.WriteAllLines(path, lines, fileEncoding);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ini write failed [" + path + "] : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// An existing file keeps its encoding (UTF-16 or UTF-8 by its byte order mark, else ANSI); a new one gets the class's.
        /// Null when the file can't be read.
        /// </summary>
        List<string> ReadLines(out Encoding fileEncoding)
        {
            fileEncoding = encoding;
            List<string> lines = new List<string>();
            try
            {
                if (File.Exists(path))
                {
                    using (StreamReader reader = new StreamReader(path, Encoding.Default, true))
                    {
                        for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                            lines.Add(line);
                        fileEncoding = reader.CurrentEncoding;
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            return lines;
        }

        static int FindSection(List<string> lines, string Section)
        {
            return lines.FindIndex(l => string.Equals(l.Trim(), "[" + Section + "]", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The Unicode (UTF-16) ini file that keeps names which need more than the ANSI code page, such as HostDesc.ini.
    /// </summary>
    public class IniFileForUnicode : IniFile
    {
        public IniFileForUnicode(string INIPath) : base(INIPath)
        {
            encoding = Encoding.Unicode;
        }

        public string ReadUnicodeData(string Key, string Section)
        {
            return Read(Key, Section);
        }
    }
}
