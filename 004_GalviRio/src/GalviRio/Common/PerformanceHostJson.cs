/*
 * Keeps the performance host's settings file in step by merging partial objects into the JSON
 * already on disk, and rewrites its proxy file from the ini. Each public update ends in Merge or a
 * whole-file write, both under one shared lock, so writes from this process do not interleave.
 * Errors are logged and not rethrown.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalviRio
{
    /// <summary>
    /// The performance host's settings.json and proxySettings.json (in the common data folder,
    /// "&lt;performance folder&gt; Host"), which this viewer keeps in step with the account, the
    /// host's configuration, its personal key, preferences and policy.
    /// </summary>
    public class PerformanceHostJson
    {
        static readonly PerformanceHostJson instance = new PerformanceHostJson();
        public static PerformanceHostJson GetInstance => instance;

        static readonly object _lock = new object();

        /// <summary>
        /// Public and writable, and both file paths are rebuilt from it on each access, so changing
        /// it moves later reads and writes.
        /// </summary>
        public static string HostFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceDisplayFolder) + " Host");

        static string SettingsFilePath => Path.Combine(HostFolder, "settings.json");
        static string ProxySettingsFilePath => Path.Combine(HostFolder, "proxySettings.json");

        /// <summary>Merges the object's properties into the settings file, leaving the others as they are.</summary>
        void Merge(object values)
        {
            lock (_lock)
            {
                try
                {
                    // A missing file starts from an empty object; unreadable JSON throws here, is
                    // logged, and nothing is written.
                    JObject settings = File.Exists(SettingsFilePath) ? JObject.Parse(File.ReadAllText(SettingsFilePath)) : new JObject();
                    // Same-named keys are overwritten, nested objects are merged key by key, and
                    // arrays are replaced whole. Under Newtonsoft's default, null values do not
                    // overwrite, so passing a null PersonalKey keeps the stored one.
                    settings.Merge(JObject.FromObject(values), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    Directory.CreateDirectory(HostFolder);
                    File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ PerformanceHostJson [" + ex.Message + "]");
                }
            }
        }

        public void UpdateJsonSettingOnLogin(PerformanceHostLogin login) => Merge(login);

        public void UpdateJsonSettingUserType(PerformanceHostUserType userType) => Merge(userType);

        public void UpdateJsonSettingHostConfigureState(PerformanceHostConfigure configure) => Merge(configure);

        public void UpdateJsonSettingPersonalKey(bool enablePersonalKey, string personalKey) => Merge(new { EnablePersonalKey = enablePersonalKey, PersonalKey = personalKey });

        public void UpdateJsonSettingPreferenceChange(PerformanceHostPreference preference, bool value)
        {
            // The key is the member name, so AllowWindowsLogin with true merges
            // {"AllowWindowsLogin": true}.
            JObject change = new JObject { [preference.ToString()] = value };
            Merge(change);
        }

        /// <summary>
        /// Wrapping the settings in an anonymous object nests them under a "computerSettings" key,
        /// merged into whatever object that key already holds.
        /// </summary>
        public void UpdateComputerSettingsJsonForPolicy(PerformanceHostComputerSettings computerSettings) => Merge(new { computerSettings });

        /// <summary>Writes the proxy of the ini's Proxy Settings for the host.</summary>
        public void UpdatePerformanceHostProxySettingsJsonFile()
        {
            const string section = "Proxy Settings";
            ConfigurationIniFile ini = ConfigurationIniFile.GetInstance;
            // Unlike Merge, this replaces the whole proxy file, so it holds exactly these five
            // keys with the ini's current values.
            var proxy = new
            {
                proxyType = ini.Read("proxytype", section),
                server = ini.Read("proxyip", section),
                port = ini.Read("proxyport", section),
                userName = ini.Read("username", section),
                password = ini.Read("password", section)
            };
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(HostFolder);
                    File.WriteAllText(ProxySettingsFilePath, JsonConvert.SerializeObject(proxy, Formatting.Indented));
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ UpdatePerformanceHostProxySettingsJsonFile [" + ex.Message + "]");
                }
            }
        }
    }
}
