/*
 * Reads, writes and deletes keys in a UTF-16 INI settings file through the Win32 private-profile
 * functions. GetInstance builds the single object and, on first use, sets the static
 * RegSettingIniPath. The default path is the main UI's configuration folder plus HostDesc.ini. A
 * Store install instead uses the first existing package folder for the current exe. WriteUnicode,
 * ReadUnicodeData and DeleteKey share one lock, so file access is serialized across threads, and
 * they act only when the file already exists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Ini file path, read, write [Unicode]
    /// </summary>
    public class ConfigurationIniFileForUnicode : IDisposable
    {
        /// <summary>
        /// Set inside GetInstance; because it is public and static, any code can redirect all later
        /// reads and writes.
        /// </summary>
        public static  string RegSettingIniPath= string.Empty;

        /// <summary>
        /// Internal method to set ini data [Unicode]
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32", CharSet = CharSet.Unicode, EntryPoint = "WritePrivateProfileStringW", SetLastError = true)]
        private static extern long WritePrivateProfileStringW(string section, string key, string value, string filePath);

        /// <summary>
        /// Internal method to get Ini data [UniCode]
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="default"></param>
        /// <param name="retVal"></param>
        /// <param name="size"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32", CharSet = CharSet.Unicode, EntryPoint = "GetPrivateProfileStringW", SetLastError = true)]
        private static extern int GetPrivateProfileStringW(string section, string key, string @default, StringBuilder retVal, int size, string filePath);       

        /// <summary>
        /// Section name used whenever a caller passes a null section; it is the executing
        /// assembly's simple name.
        /// </summary>
        private readonly string EXE = Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Guards only the creation of the singleton; file access uses the separate lock below, so
        /// path setup and reads or writes never block each other.
        /// </summary>
        static readonly object _lockObjectRegIni = new object();
        static readonly object _lockObjectReadWriteRegIni = new object();

        private static ConfigurationIniFileForUnicode instance = null;
        #region parameters        
        
        #endregion
        #region <!-- Dispose Start -->

        private bool disposedValue = false;
        /// <summary>
        /// Only sets the flag; no method checks it, so the object keeps working after Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                
                disposedValue = true;
            }
        }

        ~ConfigurationIniFileForUnicode()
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
            // Stops the finalizer from running for an object that has already been disposed.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// get file path
        /// </summary>
        public static ConfigurationIniFileForUnicode GetInstance

        {
            get
            {
                // Double-checked locking makes sure there is one instance and one path
                // computation, even when several threads ask at once.
                if (instance == null)
                {
                    lock (_lockObjectRegIni)
                    {
                        if (instance == null)
                        {
                            instance = new ConfigurationIniFileForUnicode();
                            
                            // Any failure while the path is resolved is swallowed, which leaves
                            // whatever value was assigned so far, possibly still empty.
                            try
                            {
                                // The file name is appended with plain concatenation, so the
                                // returned folder string must already end in a separator.
                                RegSettingIniPath = RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath() + "HostDesc.ini";

                                //When the Application is Installed from Windows Store
                                if ((Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? string.Empty).Contains("WindowsApps"))
                                {
                                    if (RemotePCMainUI.GetInstance.strProductExename == "RemotePCAPPUI.exe")
                                    {
                                        string ApplicationdataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                                        string packagesDir = Path.Combine(ApplicationdataPath, "Packages");

                                        // Tries the two package folders listed for this exe in
                                        // order and takes the first that exists; if neither
                                        // exists, the default path stays.
                                        foreach (string packagesPath in new[] { "SelmeRiaCorp.RemotePC_2387a1vc3cyww", "SelmeRiaCorp.RemotePC_dv814fccbkvne" })
                                        {
                                            string PackagePath = Path.Combine(packagesDir, packagesPath);
                                            if (Directory.Exists(PackagePath))
                                            {
                                                RegSettingIniPath = Path.Combine(PackagePath, "HostDesc.ini");

                                                break;
                                            }
                                        }
                                    }
                                    else if (RemotePCMainUI.GetInstance.strProductExename == "RemoteDesktopAPPUI.exe")
                                    {
                                        string ApplicationdataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                                        string packagesDir = Path.Combine(ApplicationdataPath, "Packages");

                                        // Same search for the other exe name, using its own two
                                        // package folders.
                                        foreach (string packagesPath in new[] { "SelmeRiaCorp.RemoteDesktop_2387a1vc3cyww", "SelmeRiaCorp.RemoteDesktop_dv814fccbkvne" })
                                        {
                                            string PackagePath = Path.Combine(packagesDir, packagesPath);
                                            if (Directory.Exists(PackagePath))
                                            {
                                                RegSettingIniPath = Path.Combine(PackagePath, "HostDesc.ini");

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Write Method
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <param name="Section"></param>
        public void WriteUnicode(string Key, string Value, string Section)
        {
            lock (_lockObjectReadWriteRegIni)
            {
                try
                {
                    // Writes go only into a file that already exists; if it is missing, the call
                    // does nothing and logs nothing, unlike the read path.
                    if (!string.IsNullOrEmpty(ConfigurationIniFileForUnicode.RegSettingIniPath) && File.Exists(ConfigurationIniFileForUnicode.RegSettingIniPath))
                    {
                        // A null Value makes the Win32 call delete Key from the section, and
                        // DeleteKey relies on this; a null Key removes the whole section.
                        if (WritePrivateProfileStringW((Section != null) ? Section : EXE, Key, Value, ConfigurationIniFileForUnicode.RegSettingIniPath) == 0)
                        {
                            Marshal.GetLastWin32Error();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ WriteUnicode [" + ex.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// Read data method [Unicode]
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Section"></param>
        /// <returns></returns>
        public string ReadUnicodeData(string Key, string Section)
        {
            #region data read buffer size
            // Buffer of four million characters, about 8 MB as UTF-16, allocated on every call;
            // longer values come back truncated by the Win32 call.
            StringBuilder retVal = new StringBuilder(4000000);
            #endregion
            lock (_lockObjectReadWriteRegIni)
            {
                try
                {
                    if (!string.IsNullOrEmpty(RegSettingIniPath) && File.Exists(RegSettingIniPath))
                    {
                        // With an empty default, a missing key or section yields an empty string;
                        // retVal holds the text, so the returned character count is not needed.
                        if (GetPrivateProfileStringW((Section != null) ? Section : EXE, Key, "", retVal, retVal.Capacity, RegSettingIniPath) == 0 && Marshal.GetLastWin32Error() == 2)
                        {
                        }
                    }
                    else
                    {
                        // A missing file is logged, and the method still returns an empty string.
                        Log.WriteLogFile("Uniocde Ini file not found - for read[" + RegSettingIniPath + "]");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ ReadUnicodeData[" + ex.ToString() + "]");
                }
            }
            // Returns an empty string when the key is missing, the file is absent or an exception
            // was caught, so callers cannot tell these cases apart.
            return retVal.ToString();
        }


        /// <summary>
        /// Delete Key From Ini [Unicode] Method
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Section"></param>
        public void DeleteKey(string Key, string Section)
        {
            // Passing a null value to WriteUnicode removes the key; as with any write, nothing
            // happens when the file is missing.
            WriteUnicode(Key, null, (Section != null) ? Section : EXE);
        }

        #endregion
    }

}
