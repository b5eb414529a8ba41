/*
 * Each call loads the whole ini file into a list of lines, finds the section and then the key with
 * case-insensitive matching, and for a write or delete saves the whole list back. One static lock
 * makes these calls wait on each other within the process. Relative paths resolve to the entry
 * program's folder. IniFileForUnicode only supplies UTF-16 as the encoding; its methods forward to
 * Read and Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// A Windows-style ini file ([section] and key=value lines) beside the program, read and written
    /// whole on each call.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Static, so it is shared by every instance and subclass whatever the path; it has no
        /// effect on other processes.
        /// </summary>
        static readonly object fileLock = new object();
        protected readonly string path;
        protected readonly Encoding encoding;

        public IniFile(string iniPath) : this(iniPath, Encoding.Default) { }

        protected IniFile(string iniPath, Encoding fileEncoding)
        {
            path = Path.IsPathRooted(iniPath) ? iniPath : Path.Combine(ProgramFolder(), iniPath);
            encoding = fileEncoding;
        }

        static string ProgramFolder()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            // When there is no entry assembly, the app domain's base directory is used instead.
            return entry != null ? Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
        }

        public string Read(string key, string section)
        {
            lock (fileLock)
            {
                List<string> lines = Load();
                int index = FindKey(lines, key, section);
                // The value is everything after the first '=', trimmed, so "Key = a=b " gives
                // "a=b"; a missing key or section also gives an empty string.
                return index < 0 ? string.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        public string ReadLarge(string key, string section) => Read(key, section);

        public void Write(string key, string value, string section)
        {
            lock (fileLock)
            {
                List<string> lines = Load();
                int index = FindKey(lines, key, section);
                if (index >= 0)
                {
                    // The line is rebuilt with the caller's spelling of the key and no spaces
                    // around '='.
                    lines[index] = key + "=" + value;
                }
                else
                {
                    int sectionIndex = FindSection(lines, section);
                    if (sectionIndex < 0)
                    {
                        // A new section goes at the end of the file, followed by the key.
                        lines.Add("[" + section + "]");
                        lines.Add(key + "=" + value);
                    }
                    else
                    {
                        int insert = sectionIndex + 1;
                        // Moves to just before the next section header. For "[A]","x=1","[B]",
                        // writing y to A inserts at index 2.
                        while (insert < lines.Count && !lines[insert].TrimStart().StartsWith("["))
                            insert++;
                        lines.Insert(insert, key + "=" + value);
                    }
                }
                // Load returns an empty list for a missing file, so the first Write creates the
                // file.
                File.WriteAllLines(path, lines, encoding);
            }
        }

        public void DeleteKey(string key, string section)
        {
            lock (fileLock)
            {
                List<string> lines = Load();
                int index = FindKey(lines, key, section);
                if (index >= 0)
                {
                    // Removes only the first matching line, and the section header stays even if
                    // the section is now empty.
                    lines.RemoveAt(index);
                    File.WriteAllLines(path, lines, encoding);
                }
            }
        }

        List<string> Load() => File.Exists(path) ? new List<string>(File.ReadAllLines(path, encoding)) : new List<string>();

        static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
                if (string.Equals(lines[i].Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        static int FindKey(List<string> lines, string key, string section)
        {
            int start = FindSection(lines, section);
            if (start < 0)
                return -1;
            for (int i = start + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                int eq = lines[i].IndexOf('=');
                // eq > 0 skips lines that start with '='. With duplicate keys, the first one wins.
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }

    /// <summary>An ini file kept in UTF-16, for values such as host descriptions in any script.</summary>
    public class IniFileForUnicode : IniFile
    {
        public IniFileForUnicode(string iniPath) : base(iniPath, Encoding.Unicode) { }

        public string ReadUnicodeData(string key, string section) => Read(key, section);

        public void WriteUnicode(string key, string value, string section) => Write(key, value, section);
    }
}
