using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RPCWebOpener;

namespace PerformanceCodec
{
    /// <summary>
    /// The saved credentials of one host in the Performance viewer's settings file.
    /// </summary>
    public class SessionSettings
    {
        public string machineID { get; set; }
        public authentication authentication { get; set; }
    }

    /// <summary>
    /// Secrets are stored AES-encrypted (AESEncrypted): the keys and the host's Windows login.
    /// </summary>
    public class authentication
    {
        public bool remember { get; set; }
        public string personalKey { get; set; }
        public string personalKeyV2 { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }

    public class SessionSettingList
    {
        public List<SessionSettings> sessionSettings { get; set; } = new List<SessionSettings>();
    }

    /// <summary>
    /// The Performance viewer's settings files, %ProgramData%\CalvaBex Performance Viewer\settings_&lt;id&gt;.json,
    /// one per host: registration, user type, computer settings, features and access control, and
    /// the saved credentials of the host under sessionSettings. The web launcher, the host-key
    /// popup and the file-transfer viewer all write them through this class.
    /// </summary>
    public class PerformanceCodecJson
    {
        private static readonly object _lockObject = new object();
        private static PerformanceCodecJson instance = null;
        public string SettingsJsonPath = string.Empty;
        public static string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalvaBex Performance Viewer");

        /// <summary>
        /// The settings file of a host, as the web launcher names it.
        /// </summary>
        public static string SettingsJsonPathOf(string machineID)
        {
            return Path.Combine(SettingsFolder, "settings_" + machineID + ".json");
        }

        public static PerformanceCodecJson Instance
        {
            get
            {
                lock (_lockObject)
                {
                    if (instance == null)
                        instance = new PerformanceCodecJson();
                }
                return instance;
            }
        }

        /// <summary>
        /// Sets the file that the other calls read and write, creating it when missing.
        /// </summary>
        public void JsonForPerformanceCodecSettings(string settingsJsonPath)
        {
            lock (_lockObject)
            {
                SettingsJsonPath = settingsJsonPath;
                if (!File.Exists(settingsJsonPath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(settingsJsonPath));
                    Save(new JObject { ["sessionSettings"] = new JArray() });
                }
            }
        }

        private JObject Load(string path = null)
        {
            path = path ?? SettingsJsonPath;
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private void Save(JObject settings, string path = null)
        {
            path = path ?? SettingsJsonPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        private void Update(Action<JObject> change, string path = null)
        {
            lock (_lockObject)
            {
                try
                {
                    JObject settings = Load(path);
                    change(settings);
                    Save(settings, path);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ PerformanceCodecJson : " + ex.ToString());
                }
            }
        }

        public void UpdateJsonSettingCommandLineParameters(string emailAddress, string brokerServer, string userName, string machineID, string token, string inactivityTimeout)
        {
            Update(settings =>
            {
                settings["registration"] = JObject.FromObject(new { emailAddress, brokerServer, userName, machineID, token });
                settings["isRegistrationValid"] = true;
                int timeout;
                settings["inactivityTimeout"] = int.TryParse(inactivityTimeout, out timeout) ? timeout : 0;
            });
        }

        public void UpdateJsonSettinguserTypeInfo(userTypeInfo userType, userComputerSettings computerSettings)
        {
            Update(settings =>
            {
                settings["userTypeInfo"] = JObject.FromObject(userType);
                settings["userComputerSettings"] = JObject.FromObject(computerSettings);
            });
        }

        public void UpdateJsonSettingAccessControlAndFaeture(Features features, Accesscontrolsettings accessControl)
        {
            Update(settings =>
            {
                settings["features"] = JObject.FromObject(features);
                settings["accessControlSettings"] = JObject.FromObject(accessControl);
            });
        }

        /// <summary>
        /// The saved credentials of the host, or null when it has none.
        /// </summary>
        public SessionSettings GetJsonSettingAuthentication(string machineID)
        {
            lock (_lockObject)
            {
                try
                {
                    JToken session = (Load(SettingsJsonPathOf(machineID))["sessionSettings"] as JArray)?.FirstOrDefault(s => (string)s["machineID"] == machineID);
                    return session?.ToObject<SessionSettings>();
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ GetJsonSettingAuthentication : " + ex.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// The sessions of every host's settings file; isFileCorrupted tells that one could not be read.
        /// </summary>
        public SessionSettingList ReadJsonSettingsFile(out bool isFileCorrupted)
        {
            isFileCorrupted = false;
            SessionSettingList list = new SessionSettingList();
            lock (_lockObject)
            {
                foreach (string path in Directory.Exists(SettingsFolder) ? Directory.GetFiles(SettingsFolder, "settings_*.json") : new string[0])
                {
                    try
                    {
                        list.sessionSettings.AddRange((Load(path)["sessionSettings"] as JArray)?.ToObject<List<SessionSettings>>() ?? new List<SessionSettings>());
                    }
                    catch (Exception ex)
                    {
                        isFileCorrupted = true;
                        Log.WriteErrorLog("E @ ReadJsonSettingsFile [" + path + "] : " + ex.Message);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Sets the values that sessionSettings holds on the host's entry, keeping the ones it
        /// leaves null, such as the Windows login that the file-transfer viewer saved.
        /// </summary>
        public void UpdateJsonSettingAuthentication(SessionSettings sessionSettings)
        {
            UpdateAuthentication(sessionSettings.machineID, auth => auth.Merge(JObject.FromObject(sessionSettings.authentication ?? new authentication()), new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Ignore }));
        }

        public void UpdateJsonSettingPersonalKey(string machineID, string personalKey)
        {
            UpdateAuthentication(machineID, auth => auth["personalKey"] = AESEncrypted(personalKey));
        }

        public void UpdateJsonSettingWinAuth(string machineID, string user, string password)
        {
            UpdateAuthentication(machineID, auth =>
            {
                auth["userName"] = AESEncrypted(user);
                auth["password"] = AESEncrypted(password);
            });
        }

        public void UpdateJsonSettingRememberMe(string machineID, bool remember)
        {
            UpdateAuthentication(machineID, auth => auth["remember"] = remember);
        }

        /// <summary>
        /// Changes the authentication of the host's entry in its settings file, adding both when missing.
        /// </summary>
        private void UpdateAuthentication(string machineID, Action<JObject> change)
        {
            Update(settings =>
            {
                if (!(settings["sessionSettings"] is JArray sessions))
                {
                    sessions = new JArray();
                    settings["sessionSettings"] = sessions;
                }
                JObject session = sessions.OfType<JObject>().FirstOrDefault(s => (string)s["machineID"] == machineID);
                if (session == null)
                {
                    session = new JObject { ["machineID"] = machineID };
                    sessions.Add(session);
                }
                if (!(session["authentication"] is JObject auth))
                {
                    auth = JObject.FromObject(new authentication());
                    session["authentication"] = auth;
                }
                change(auth);
            }, SettingsJsonPathOf(machineID));
        }

        public void RemoveJsonSettingAuthentication(string machineID)
        {
            string path = SettingsJsonPathOf(machineID);
            if (File.Exists(path))
                Update(settings =>
                {
                    (settings["sessionSettings"] as JArray)?.Where(s => (string)s["machineID"] == machineID).ToList().ForEach(s => s.Remove());
                }, path);
        }

        // The key and IV that the viewers use for the saved host credentials.
        private static readonly byte[] keyValue = Encoding.ASCII.GetBytes("YOUR-32-BYTE-AES-KEY-PLACEHOLDER");
        private static readonly byte[] ivValue = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");

        public string AESEncrypted(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;
            using (Aes aes = Aes.Create())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(aes.CreateEncryptor(keyValue, ivValue).TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Decrypts a stored value; an empty or unreadable value gives an empty string.
        /// </summary>
        public string AESDecrypted(string cipherText)
        {
            try
            {
                if (string.IsNullOrEmpty(cipherText))
                    return string.Empty;
                using (Aes aes = Aes.Create())
                {
                    byte[] cipher = Convert.FromBase64String(cipherText);
                    return Encoding.UTF8.GetString(aes.CreateDecryptor(keyValue, ivValue).TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ AESDecrypted : " + ex.Message);
                return string.Empty;
            }
        }
    }
}
