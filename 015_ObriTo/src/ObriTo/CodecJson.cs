/*
 * Maintains two JSON files that the host codec reads. Each write loads the file, changes one key
 * or section and writes the whole file back, all under a single lock, so updates arriving from
 * several threads do not drop each other's keys. Both paths default to App.dataPath plus a file
 * name, so Application_Startup has to have set dataPath before the first call. Most setters go
 * through Update, which changes one key; UpdateComputerSettings replaces a whole section, and the
 * proxy update replaces the whole proxy file. PerformanceCodecJson keeps one other settings.json
 * elsewhere, behind a lock of its own.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    /// <summary>
    /// The host codec's settings files in the suite's data folder: settings.json (registration,
    /// access settings, computer settings) and proxySettings.json (nearest proxy servers). The
    /// suite writes them; the codec reads them.
    /// </summary>
    public class CodecJson
    {
        /// <summary>
        /// One lock guards both creating the singleton and every file read and write, so no two
        /// writes interleave.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static CodecJson instance = null;
        public string SettingsJsonPath = string.Empty;
        public string ProxySettingsJsonPath = string.Empty;

        /// <summary>
        /// Created lazily under the same lock as the file operations, so the first access can wait
        /// behind a write already in progress.
        /// </summary>
        public static CodecJson Instance
        {
            get
            {
                lock (_lockObject)
                {
                    if (instance == null)
                    {
                        instance = new CodecJson();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Points the settings file at the data folder (unless a path was set), creating it when missing.
        /// </summary>
        public void JsonForCodecSettings()
        {
            // An existing file is left untouched; only a missing one is created, with three empty
            // sections.
            lock (_lockObject)
            {
                if (string.IsNullOrEmpty(SettingsJsonPath))
                {
                    // dataPath already ends with a separator (see Application_Startup), so
                    // "C:\Data\" + "settings.json" gives "C:\Data\settings.json".
                    SettingsJsonPath = App.dataPath + "settings.json";
                }
                if (!File.Exists(SettingsJsonPath))
                {
                    Save(SettingsJsonPath, new JObject { ["registration"] = new JObject(), ["accessSettings"] = new JObject(), ["computerSettings"] = new JObject() });
                }
            }
        }

        public void JsonForCodecProxySettings()
        {
            lock (_lockObject)
            {
                if (string.IsNullOrEmpty(ProxySettingsJsonPath))
                {
                    ProxySettingsJsonPath = App.dataPath + "proxySettings.json";
                }
                if (!File.Exists(ProxySettingsJsonPath))
                {
                    // preferredServer is written as a JSON null.
                    Save(ProxySettingsJsonPath, new JObject { ["nearestServers"] = new JObject(), ["preferredServer"] = null });
                }
            }
        }

        /// <summary>
        /// A missing file and a file that does not parse both give an empty object, so the next
        /// Save replaces an unreadable file with only the key being set. I/O errors are not caught
        /// here; they reach the callers' catch blocks.
        /// </summary>
        private static JObject Load(string path)
        {
            try
            {
                return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            }
            catch (JsonException)
            {
                return new JObject();
            }
        }

        private static void Save(string path, JObject settings)
        {
            // GetDirectoryName returns an empty string for a bare file name, which skips
            // CreateDirectory; otherwise every missing folder in the path is created.
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Replaces the whole file with indented JSON.
            File.WriteAllText(path, settings.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Sets one value in one section of settings.json. Failures are logged, not thrown: the
        /// callers run on background threads.
        /// </summary>
        private void Update(string section, string key, JToken value)
        {
            lock (_lockObject)
            {
                try
                {
                    if (string.IsNullOrEmpty(SettingsJsonPath))
                    {
                        SettingsJsonPath = App.dataPath + "settings.json";
                    }
                    JObject settings = Load(SettingsJsonPath);
                    // A missing section, or one holding a non-object value, gets a fresh empty
                    // object in its place; any non-object value there is discarded.
                    if (!(settings[section] is JObject sectionObject))
                    {
                        sectionObject = new JObject();
                        settings[section] = sectionObject;
                    }
                    // Callers' strings, bools and ints reach this as JToken through Json.NET's
                    // implicit conversions.
                    sectionObject[key] = value;
                    Save(SettingsJsonPath, settings);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ CodecJson Update " + section + "." + key + " [" + ex.Message + "]");
                }
            }
        }

        /// <summary>
        /// Each setter is one Update call and so one full read and write of the file; setting five
        /// keys rewrites the file five times.
        /// </summary>
        public void UpdateJsonSettingRegistrationBrokerServer(string brokerServer) { Update("registration", "brokerServer", brokerServer); }
        public void UpdateJsonSettingRegistrationMachineID(string machineID) { Update("registration", "machineID", machineID); }
        public void UpdateJsonSettingRegistrationToken(string token) { Update("registration", "token", token); }
        public void UpdateJsonSettingRegistrationUserName(string userName) { Update("registration", "userName", userName); }
        /// <summary>
        /// Validity is stored under the key "login".
        /// </summary>
        public void UpdateJsonSettingIsRegistrationValid(bool isValid) { Update("registration", "login", isValid); }
        public void UpdateJsonSettingConfiguredAsHost(bool value) { Update("registration", "configuredAsHost", value); }

        /// <summary>
        /// The key is kept AES-encrypted, like the settings file's other secrets.
        /// </summary>
        public void UpdateJsonSettingPersonalKey(string personalKey)
        {
            // A null or empty key is stored as an empty string, without encryption.
            Update("accessSettings", "personalKey", string.IsNullOrEmpty(personalKey) ? string.Empty : RPCRegitryAPIs.AesHostKeyEncrypt(personalKey));
        }

        public void UpdateJsonSettingEnablePersonalKeyAuthentication(bool value) { Update("accessSettings", "enablePersonalKeyAuthentication", value); }
        public void UpdateJsonSettingEnableWindowsAuthentication(bool value) { Update("accessSettings", "enableWindowsAuthentication", value); }
        public void UpdateJsonSettingRequestPermission(bool value) { Update("accessSettings", "requestPermission", value); }
        public void UpdateJsonSettingRequestExpiryMode(int mode) { Update("accessSettings", "requestExpiryMode", mode); }
        public void UpdateJsonSettingshowAccessDetails(bool value) { Update("accessSettings", "showAccessDetails", value); }
        public void UpdateJsonSettingEnableBHS(bool value) { Update("accessSettings", "enableBHS", value); }
        public void UpdateJsonSettingEnableBlockInput(bool value) { Update("accessSettings", "enableBlockInput", value); }
        public void UpdateJsonSettingEnableClipboard(bool value) { Update("accessSettings", "enableClipboard", value); }
        public void UpdateJsonSettingEnableFileTransfer(bool value) { Update("accessSettings", "enableFileTransfer", value); }
        public void UpdateJsonSettingEnableHideWallPaper(bool value) { Update("accessSettings", "enableHideWallPaper", value); }
        public void UpdateJsonSettingEnableRestart(bool value) { Update("accessSettings", "enableRestart", value); }

        /// <summary>
        /// The computer settings of the policy that the account applies to this host.
        /// </summary>
        public void UpdateComputerSettings(bool blankHostScreenInSession, bool remoteSound, bool idleTimeoutStatus, int idleTimeoutMinutes, bool lockHostScreenOnSessionEnd, bool blockRemoteInput, bool fileTransfer, string policyId, string policyName)
        {
            lock (_lockObject)
            {
                try
                {
                    // Reads SettingsJsonPath as it stands, so JsonForCodecSettings or one of the
                    // setters should already have filled it in.
                    JObject settings = Load(SettingsJsonPath);
                    // The whole computerSettings section is replaced, so any key in it that is not
                    // listed here is dropped; the other sections stay as they were.
                    settings["computerSettings"] = new JObject
                    {
                        ["blankHostScreenInSession"] = blankHostScreenInSession,
                        ["remoteSound"] = remoteSound,
                        ["idleTimeoutStatus"] = idleTimeoutStatus,
                        ["idleTimeoutMinutes"] = idleTimeoutMinutes,
                        ["lockHostScreenOnSessionEnd"] = lockHostScreenOnSessionEnd,
                        ["blockRemoteInput"] = blockRemoteInput,
                        ["fileTransfer"] = fileTransfer,
                        ["policyId"] = policyId,
                        ["policyName"] = policyName
                    };
                    Save(SettingsJsonPath, settings);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ CodecJson UpdateComputerSettings [" + ex.Message + "]");
                }
            }
        }

        /// <summary>
        /// Replaces proxySettings.json with {"nearestServers":{...},"preferredServer":...}.
        /// </summary>
        public void UpdateJsonProxySettingNearestServers(JObject nearestServers)
        {
            lock (_lockObject)
            {
                try
                {
                    if (string.IsNullOrEmpty(ProxySettingsJsonPath))
                    {
                        ProxySettingsJsonPath = App.dataPath + "proxySettings.json";
                    }
                    // The caller's object becomes the entire file, so it must already carry both
                    // nearestServers and preferredServer. The folder is created if it is missing.
                    Save(ProxySettingsJsonPath, nearestServers);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ CodecJson UpdateJsonProxySettingNearestServers [" + ex.Message + "]");
                }
            }
        }
    }

    /// <summary>
    /// The Performance host's settings.json, under the common application data folder.
    /// </summary>
    public class PerformanceCodecJson
    {
        /// <summary>
        /// A lock separate from CodecJson's, so writes to the two files never wait on each other.
        /// The instance is created eagerly.
        /// </summary>
        private static readonly object _lockObject = new object();
        public static readonly PerformanceCodecJson Instance = new PerformanceCodecJson();

        /// <summary>
        /// Computed once when the instance is built: the common application data folder, then the
        /// mapped folder name with " Host" appended, then settings.json.
        /// </summary>
        public string SettingsJsonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceDisplayFolder) + " Host", "settings.json");

        public void UpdateJsonSettingRegistrationBrokerServer(string brokerServer)
        {
            lock (_lockObject)
            {
                try
                {
                    // Unlike CodecJson.Load, malformed JSON throws here, so the write is skipped,
                    // the file stays as it was and the error is logged.
                    JObject settings = File.Exists(SettingsJsonPath) ? JObject.Parse(File.ReadAllText(SettingsJsonPath)) : new JObject();
                    if (!(settings["registration"] is JObject registration))
                    {
                        registration = new JObject();
                        settings["registration"] = registration;
                    }
                    registration["brokerServer"] = brokerServer;
                    // Creates the folder chain when it is missing and does nothing when it already
                    // exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(SettingsJsonPath));
                    File.WriteAllText(SettingsJsonPath, settings.ToString(Formatting.Indented));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ PerformanceCodecJson UpdateJsonSettingRegistrationBrokerServer [" + ex.Message + "]");
                }
            }
        }
    }
}
