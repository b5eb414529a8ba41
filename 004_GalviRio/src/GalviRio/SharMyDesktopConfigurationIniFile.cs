using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace GalviRio
{
    /// <summary>
    /// Ini file path, read, write
    /// </summary>
    public class SharMyDesktopConfigurationIniFile : IDisposable
    {


        /// <summary>
        /// Empty until the first GetInstance call; Jsonpath returns this same path.
        /// </summary>
        public static string RegSettingIniPath = string.Empty;

        /// <summary>
        /// Internal method to set ini data [Ansi]
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32", CharSet = CharSet.Ansi, EntryPoint = "WritePrivateProfileString", SetLastError = true)]
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        /// <summary>
        /// Internal method to get Ini data [Ansi]
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="default"></param>
        /// <param name="retVal"></param>
        /// <param name="size"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32", CharSet = CharSet.Ansi, EntryPoint = "GetPrivateProfileString", SetLastError = true)]
        private static extern int GetPrivateProfileString(string section, string key, string @default, StringBuilder retVal, int size, string filePath);

        #region parameters

        /// <summary>
        /// Default section name when a caller passes null.
        /// </summary>
        private static readonly string EXE = Assembly.GetExecutingAssembly().GetName().Name;
        /// <summary>
        /// lock object
        /// </summary>
        static readonly object _lock = new object();
        private static SharMyDesktopConfigurationIniFile instance = null;
        #endregion

        #region <!-- Dispose Start -->

        private bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {                
                disposedValue = true;
            }
        }
        ~SharMyDesktopConfigurationIniFile()
        {
            // Do not change this code. Put cleanup code in Dispose(ByVal disposing As Boolean) above.
            Dispose(false);
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(ByVal disposing As Boolean) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// get file path
        /// </summary>
        public static SharMyDesktopConfigurationIniFile GetInstance
        {
            get
            {
                if (instance == null)
                {
                    // The same _lock guards creation, Read and Write, so all access to the file is
                    // serialised.
                    lock (_lock)
                    {
                        if (instance == null)
                        {
                            // Published only after path setup completes; if setup throws, a later
                            // call runs setup again.
                            SharMyDesktopConfigurationIniFile created = new SharMyDesktopConfigurationIniFile();
                            // Default location: ApplicationData folder, then FolderName, then
                            // ShareMyDesktop, then RPCSettings.ini.
                            RegSettingIniPath = Path.Combine(RemotePCMainUI.GetInstance.strApplicationDataFolderPath, RemotePCMainUI.GetInstance.FolderName, "ShareMyDesktop", "RPCSettings.ini");
                            if(!Directory.Exists(Path.GetDirectoryName(RegSettingIniPath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(RegSettingIniPath));
                            }

                            // Created empty so the File.Exists checks in Read and Write pass on
                            // the first run.
                            if (!File.Exists(RegSettingIniPath))
                            {
                                var file=File.Create(RegSettingIniPath);
                                file.Dispose();
                            }

                            //When the Application is Installed from Windows Store
                            if ((Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? string.Empty).Contains("WindowsApps"))
                            {
                                // Maps each known executable name to its two candidate package
                                // folders; any other name keeps the default path.
                                Dictionary<string, string[]> dict = new Dictionary<string, string[]>();
                                dict.Add("RemotePCAPPUI.exe", new string[] { "SelmeRiaCorp.RemotePC_2387a1vc3cyww", "SelmeRiaCorp.RemotePC_dv814fccbkvne" });
                                dict.Add("RemoteDesktopAPPUI.exe", new string[] { "SelmeRiaCorp.RemoteDesktop_2387a1vc3cyww", "SelmeRiaCorp.RemoteDesktop_dv814fccbkvne" });
                                string[] STRARRY;
                                if (dict.TryGetValue(RemotePCMainUI.GetInstance.strProductExename, out STRARRY))
                                {

                                    string ApplicationdataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                                    string packagesDir = Path.Combine(ApplicationdataPath, "Packages");

                                    // The first existing package folder wins. Its RPCSettings.ini
                                    // is created empty when missing, as with the default path.
                                    foreach (string packagesPath in STRARRY)
                                    {
                                        string PackagePath = Path.Combine(packagesDir, packagesPath);
                                        if (Directory.Exists(PackagePath))
                                        {
                                            RegSettingIniPath = Path.Combine(PackagePath, "RPCSettings.ini");
                                            if (!File.Exists(RegSettingIniPath))
                                            {
                                                File.Create(RegSettingIniPath).Dispose();
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            instance = created;
                        }
                    }
                }
                return instance;
            }
        }


        /// <summary>
        /// Read data method
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Section"></param>
        /// <returns></returns>
        public string Read(string Key, string Section)
        {
            #region data read buffer size
            // 51,200 characters; longer values come back cut to 51,199.
            StringBuilder retVal = new StringBuilder(51200);
            #endregion
            lock (_lock)
            {
                try
                {
                    // A missing path or file is logged, and an empty string is returned.
                    if (string.IsNullOrEmpty(RegSettingIniPath) || !File.Exists(RegSettingIniPath))
                    {
                        Log.WriteLogFile("INI file not found for read [" + RegSettingIniPath + "]");
                    }
                    else if (GetPrivateProfileString((Section != null) ? Section : EXE, Key, "", retVal, retVal.Capacity, RegSettingIniPath) == 0)
                    {
                        // Zero characters means a missing key or an empty value; the error code
                        // fetched here is discarded.
                        Marshal.GetLastWin32Error();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ Ini Read: "+ex.ToString());
                }
            }
            return retVal.ToString();
        }


        /// <summary>
        /// Write data to ini file method
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <param name="Section"></param>
        public void Write(string Key, string Value, string Section)
        {
            lock (_lock)
            {
                // When the file is missing nothing is written; only a log line is left.
                if (!string.IsNullOrEmpty(RegSettingIniPath) && File.Exists(RegSettingIniPath))
                {
                    // Skips calls where Key and Value are both null or empty but not both null.
                    // ("", "") and (null, "") are logged and skipped, while (null, null) goes on
                    // and deletes the section.
                    if ((Key != null || Value != null) && string.IsNullOrEmpty(Key) && string.IsNullOrEmpty(Value))
                    {
                        Log.WriteLogFile("key or value empty : key [" + Key + "] Value [" + Value + "]");
                    }
                    else
                    {
                        try
                        {
                            // ANSI call, so characters outside the system code page are not kept.
                            // A null Value removes Key, and a null Key removes the section.
                            if (WritePrivateProfileString((Section != null) ? Section : EXE, Key, Value, RegSettingIniPath) == 0)
                            {
                                Marshal.GetLastWin32Error();
                            }
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Ex @ while writing in ini [" + ex.ToString() + "]");
                            return;
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("INI file not found for write [" + RegSettingIniPath + "]");
                }
            }
        }

        /// <summary>
        /// Delete Key From Ini
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Section"></param>
        public void DeleteKey(string Key, string Section)
        {
            // A null Value sends Write down the delete-key path.
            Write(Key, null, (Section != null) ? Section : EXE);
        }

        /// <summary>
        /// Delete Section from Ini
        /// </summary>
        /// <param name="Section"></param>
        public void DeleteSection(string Section)
        {
            // Both null is the one empty combination Write lets through, and it removes the whole
            // section.
            Write(null, null, (Section != null) ? Section : EXE);
        }

        /// <summary>
        /// Key exist in ini or not
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Section"></param>
        /// <returns></returns>
        public bool KeyExists(string Key, string Section)
        {
            // A key present with an empty value counts as absent.
            return Read(Key, Section).Length > 0;
        }

        /// <summary>
        /// Json file path
        /// </summary>
        /// <returns></returns>
        public string Jsonpath()
        {
            // Returns the INI path chosen by GetInstance; empty until that has run.
            return RegSettingIniPath;
        }

        #endregion
    }

}
