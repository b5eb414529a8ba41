/*
 * Reads and writes ini files by loading every line, finding the section header and then the key
 * line inside that section. Each write rewrites the whole file. One static lock covers every
 * instance, so each single Read or Write is serialized against all others. IniFileForUnicode
 * changes only the encoding used for both reading and writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace ObriTo
{
    /// <summary>
    /// A settings (.ini) file of the suite. A bare file name lives in App.dataPath. Sections and
    /// keys match without regard to case; a missing file, section or key reads as "".
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// It is static, so it is shared by every IniFile and IniFileForUnicode, whatever their
        /// paths.
        /// </summary>
        private static readonly object fileLock = new object();

        public string path;
        protected Encoding encoding = Encoding.Default;

        public IniFile(string INIPath)
        {
            // The two parts are joined by plain concatenation, so a data folder of "C:\data\" and
            // "a.ini" give "C:\data\a.ini".
            path = Path.IsPathRooted(INIPath) ? INIPath : DataFolder() + INIPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DataFolder()
        {
            return App.dataPath;
        }

        public string Read(string Key, string Section)
        {
            lock (fileLock)
            {
                List<string> lines = ReadLines();
                int start = FindSection(lines, Section);
                if (start < 0)
                {
                    return string.Empty;
                }
                int index = FindKey(lines, start, Key);
                if (index < 0)
                {
                    return string.Empty;
                }
                // Everything after the first '=' is taken, so "k=a=b" reads as "a=b".
                string value = lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
                // Quotes are stripped only when both ends have one. A lone '"' stays as it is.
                if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
                {
                    value = value.Substring(1, value.Length - 2);
                }
                return value;
            }
        }

        /// <summary>
        /// Sets Key in Section, adding the section and the file when missing. A null Value
        /// removes the key.
        /// </summary>
        public void Write(string Key, string Value, string Section)
        {
            lock (fileLock)
            {
                List<string> lines = ReadLines();
                int start = FindSection(lines, Section);
                if (start < 0)
                {
                    if (Value == null)
                    {
                        return;
                    }
                    lines.Add("[" + Section + "]");
                    // The new section is the last one, so the key search starts past the end and
                    // the key is appended after the header.
                    start = lines.Count;
                }
                int index = FindKey(lines, start, Key);
                if (Value == null)
                {
                    if (index >= 0)
                    {
                        lines.RemoveAt(index);
                    }
                }
                else if (index >= 0)
                {
                    // The whole line is replaced with Key's spelling as given, so the old spacing
                    // and quotes are dropped.
                    lines[index] = Key + "=" + Value;
                }
                else
                {
                    // Walks to the next section header (or the end of the file) to find where this
                    // section stops.
                    int end = start;
                    while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
                    {
                        end++;
                    }
                    // Backs up over trailing blank lines. With "[A]", "x=1", "", "[B]", the new
                    // key lands after x=1 and the blank line still separates the sections.
                    while (end > start && lines[end - 1].Trim().Length == 0)
                    {
                        end--;
                    }
                    lines.Insert(end, Key + "=" + Value);
                }
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllLines(path, lines, encoding);
            }
        }

        public void DeleteKey(string Key, string Section)
        {
            Write(Key, null, Section);
        }

        private List<string> ReadLines()
        {
            // A missing file reads as no lines, which is what makes every lookup return "".
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path, encoding)) : new List<string>();
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // Spaces inside the brackets are ignored, so "[ General Settings ]" matches. Only
                // the first matching header is used, and its following line index is returned.
                if (line.StartsWith("[") && line.EndsWith("]") && string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i + 1;
                }
            }
            return -1;
        }

        private static int FindKey(List<string> lines, int start, string key)
        {
            // The scan stops at the next line that starts with '[', so keys are never matched in a
            // later section.
            for (int i = start; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                int equals = lines[i].IndexOf('=');
                // equals > 0 skips lines that begin with '=' or have none.
                if (equals > 0 && string.Equals(lines[i].Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// The host-description file, kept as UTF-16 so that names in any language survive.
    /// </summary>
    public class IniFileForUnicode : IniFile
    {
        public IniFileForUnicode(string INIPath) : base(INIPath)
        {
            // This is set right after the base constructor and before any read, so every read and
            // write uses UTF-16.
            encoding = Encoding.Unicode;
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
}
