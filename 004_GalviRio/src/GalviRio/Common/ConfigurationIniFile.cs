/*
 * Keeps settings in Windows-style ini files by loading the whole file into a list of lines,
 * editing that list and writing every line back on each change. Read and Write reload the file
 * under one static lock that the base class and both subclasses share, so calls on any of the
 * three files never overlap. FindSection finds the line after a header, and FindKey scans from
 * there to the next header. Both match names trimmed and ignoring case, and subclasses change only
 * the path through IniPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GalviRio
{
    /// <summary>
    /// The viewer's settings file RPCSettings.ini, in the same API as SharMyDesktopConfigurationIniFile:
    /// Read gives "" for a missing key, a null Value deletes the key and a null Key the section.
    /// Read and written in managed code in the Windows ini format. ConfigurationPKIniFile and
    /// ConfigurationZipLauncherIniFile are the same file API on their own files.
    /// </summary>
    public class ConfigurationIniFile
    {
        public enum IniKey { disable_ftlan }

        /// <summary>
        /// Static, so ConfigurationPKIniFile and ConfigurationZipLauncherIniFile lock on this same
        /// object as the base instance.
        /// </summary>
        static readonly object _lock = new object();
        static ConfigurationIniFile instance;

        /// <summary>The ini path; the start sets it to the configuration folder's RPCSettings.ini.</summary>
        public static string RegSettingIniPath = Path.Combine(Path.GetDirectoryName(Log.LogFolder), "RPCSettings.ini");

        /// <summary>The file this instance reads and writes.</summary>
        protected virtual string IniPath => RegSettingIniPath;

        /// <summary>
        /// Created lazily under the lock on first use; the subclasses hide this property with their
        /// own instances, created once at type initialization.
        /// </summary>
        public static ConfigurationIniFile GetInstance
        {
            get
            {
                lock (_lock)
                {
                    return instance ?? (instance = new ConfigurationIniFile());
                }
            }
        }

        public string Read(string Key, string Section)
        {
            lock (_lock)
            {
                try
                {
                    List<string> lines = ReadLines();
                    int index = FindKey(lines, FindSection(lines, Section), Key);
                    // The value is everything after the first '=', trimmed, so the line "Port =
                    // 80=a" gives "80=a". A missing file, section or key gives "".
                    return index < 0 ? string.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ Ini Read: " + ex.ToString());
                    return string.Empty;
                }
            }
        }

        public void Write(string Key, string Value, string Section)
        {
            lock (_lock)
            {
                try
                {
                    List<string> lines = ReadLines();
                    int start = FindSection(lines, Section);
                    if (Key == null)
                    {
                        if (start < 0) return;
                        // Deleting a section removes its header and every line up to the next
                        // header. With lines ["[A]", "x=1", "[B]"] and Section A, start is 1 and
                        // end stops at 2, so RemoveRange(0, 2) leaves only "[B]".
                        int end = start;
                        while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
                        lines.RemoveRange(start - 1, end - start + 1);
                    }
                    else
                    {
                        int index = FindKey(lines, start, Key);
                        if (Value == null)
                        {
                            // Deleting a key that is not there returns before the file is
                            // rewritten, as deleting a missing section does above.
                            if (index < 0) return;
                            lines.RemoveAt(index);
                        }
                        else if (index >= 0)
                        {
                            lines[index] = Key + "=" + Value;
                        }
                        else
                        {
                            // A missing section is appended as a new header at the end, and start
                            // moves past it so the key lands right after it.
                            if (start < 0)
                            {
                                lines.Add("[" + Section + "]");
                                start = lines.Count;
                            }
                            int end = start;
                            while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
                            while (end > start && lines[end - 1].Trim().Length == 0) end--;
                            lines.Insert(end, Key + "=" + Value);
                        }
                    }
                    // Creates the folder first, so the first setting can be written when the
                    // configuration folder does not exist yet.
                    Directory.CreateDirectory(Path.GetDirectoryName(IniPath));
                    File.WriteAllLines(IniPath, lines, Encoding.Default);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ while writing in ini [" + ex.ToString() + "]");
                }
            }
        }

        public void DeleteKey(string Key, string Section)
        {
            Write(Key, null, Section);
        }

        public void DeleteSection(string Section)
        {
            Write(null, null, Section);
        }

        protected List<string> ReadLines()
        {
            // A missing file reads as no lines, so Read gives "" and the first Write creates the
            // file.
            return File.Exists(IniPath) ? new List<string>(File.ReadAllLines(IniPath, Encoding.Default)) : new List<string>();
        }

        /// <summary>Index of the first line after the section header, or -1.</summary>
        static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // Names match after trimming inside the brackets and ignoring case, so "[ general
                // ]" matches "General"; only the first matching header counts.
                if (line.StartsWith("[") && line.EndsWith("]") && string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    return i + 1;
            }
            return -1;
        }

        static int FindKey(List<string> lines, int start, string key)
        {
            if (start < 0) return -1;
            // The scan stops at the next line that starts with '[', so a key is found only inside
            // its own section.
            for (int i = start; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                int eq = lines[i].IndexOf('=');
                // eq > 0 skips lines with no '=' and lines that begin with '='.
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// RPCConfig.ini beside RPCSettings.ini: the copy of the personal key that the host service reads.
    /// </summary>
    public class ConfigurationPKIniFile : ConfigurationIniFile
    {
        static readonly ConfigurationPKIniFile instance = new ConfigurationPKIniFile();
        public static new ConfigurationPKIniFile GetInstance => instance;

        public static string PKIniPath = Path.Combine(Path.GetDirectoryName(Log.LogFolder), "RPCConfig.ini");
        protected override string IniPath => PKIniPath;
    }

    /// <summary>
    /// Path.INI beside the executable: the folders that the zip launcher unpacked into ([Path]).
    /// </summary>
    public class ConfigurationZipLauncherIniFile : ConfigurationIniFile
    {
        static readonly ConfigurationZipLauncherIniFile instance = new ConfigurationZipLauncherIniFile();
        public static new ConfigurationZipLauncherIniFile GetInstance => instance;

        public static string ZipLauncherIniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Path.INI");
        protected override string IniPath => ZipLauncherIniPath;
    }
}
