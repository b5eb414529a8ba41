using System;
using System.IO;

namespace RPDUILaunch
{
    /// <summary>
    /// Reads the product's ini files (RPCSettings.ini, Path.INI) in the Windows profile format.
    /// A name without a folder is taken from the program's folder, as the product's other programs do.
    /// </summary>
    public class IniFile
    {
        public static string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public string path;

        public IniFile(string INIPath)
        {
            path = Path.IsPathRooted(INIPath) ? INIPath : Path.Combine(Folder, INIPath);
        }

        public string Read(string Key, string Section)
        {
            if (!File.Exists(path))
                return string.Empty;
            bool inSection = false;
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                int eq = trimmed.IndexOf('=');
                if (trimmed.StartsWith("["))
                    inSection = string.Equals(trimmed, "[" + Section + "]", StringComparison.OrdinalIgnoreCase);
                else if (inSection && eq > 0 && string.Equals(trimmed.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return trimmed.Substring(eq + 1).Trim();
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Appends log lines to RPDUILaunch.log in the data folder named by Path.INI.
    /// </summary>
    public class RPCSuiteLog
    {
        public static void WriteLogFile(string logToBeWritten)
        {
            try
            {
                string dataPath = new IniFile("Path.INI").Read("path", "Path");
                if (!string.IsNullOrEmpty(dataPath))
                    File.AppendAllText(Path.Combine(dataPath, "RPDUILaunch.log"), "Data Time: " + DateTime.Now + " --> " + logToBeWritten + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
