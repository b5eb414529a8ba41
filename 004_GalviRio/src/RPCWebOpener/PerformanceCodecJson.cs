using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RPCWebOpener
{
    /// <summary>
    /// The Performance viewer's settings file (settings_&lt;id&gt;.json): registration, user type,
    /// computer settings, features and access control, and the saved credentials of each host
    /// under sessionSettings. Stored secrets are AES-encrypted, Base64.
    /// </summary>
    public class PerformanceCodecJson
    {
        private static readonly object _lockObject = new object();
        private static PerformanceCodecJson instance = null;
        public string SettingsJsonPath = string.Empty;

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

        private JObject Load()
        {
            return File.Exists(SettingsJsonPath) ? JObject.Parse(File.ReadAllText(SettingsJsonPath)) : new JObject();
        }

        private void Save(JObject settings)
        {
            File.WriteAllText(SettingsJsonPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        private void Update(Action<JObject> change)
        {
            lock (_lockObject)
            {
                try
                {
                    JObject settings = Load();
                    change(settings);
                    Save(settings);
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
                    JToken session = (Load()["sessionSettings"] as JArray)?.FirstOrDefault(s => (string)s["machineID"] == machineID);
                    return session?.ToObject<SessionSettings>();
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ GetJsonSettingAuthentication : " + ex.ToString());
                    return null;
                }
            }
        }

        public void UpdateJsonSettingAuthentication(SessionSettings sessionSettings)
        {
            Update(settings =>
            {
                JArray sessions = settings["sessionSettings"] as JArray ?? new JArray();
                sessions.Where(s => (string)s["machineID"] == sessionSettings.machineID).ToList().ForEach(s => s.Remove());
                sessions.Add(JObject.FromObject(sessionSettings));
                settings["sessionSettings"] = sessions;
            });
        }

        public void RemoveJsonSettingAuthentication(string machineID)
        {
            Update(settings =>
            {
                (settings["sessionSettings"] as JArray)?.Where(s => (string)s["machineID"] == machineID).ToList().ForEach(s => s.Remove());
            });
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
