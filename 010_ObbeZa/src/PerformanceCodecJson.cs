using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ObbeZa;

namespace PerformanceCodec
{
    public class authentication
    {
        public string personalKey { get; set; }
        public bool remember { get; set; }
        public string winUser { get; set; }
        public string winPassword { get; set; }
    }

    public class SessionSettings
    {
        public string machineID { get; set; }
        public authentication authentication { get; set; }
    }

    public class SessionSettingList
    {
        public List<SessionSettings> sessionSettings { get; set; } = new List<SessionSettings>();
    }

    /// <summary>
    /// The performance viewer's JSON settings file, which the viewer shares: one entry per host
    /// machine with its saved key, Windows credentials (AES, as in the ini files) and remember flag.
    /// </summary>
    public class PerformanceCodecJson
    {
        public static readonly PerformanceCodecJson Instance = new PerformanceCodecJson();
        public static string SettingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalvaBex Performance Viewer", "settings.json");
        static readonly object _lock = new object();

        public SessionSettingList ReadJsonSettingsFile(out bool isFileCorrupted)
        {
            isFileCorrupted = false;
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    SessionSettingList list = JsonConvert.DeserializeObject<SessionSettingList>(File.ReadAllText(SettingsFilePath));
                    if (list != null && list.sessionSettings != null)
                        return list;
                }
            }
            catch (Exception ex)
            {
                isFileCorrupted = true;
                RPCFTLog.WriteLogFile("Exception @ PerformanceCodecJson read : " + ex.Message);
            }
            return new SessionSettingList();
        }

        public void RemoveJsonSettingAuthentication(string machineID)
        {
            Update(list => list.sessionSettings.RemoveAll(s => s.machineID == machineID));
        }

        public void UpdateJsonSettingPersonalKey(string machineID, string personalKey)
        {
            Update(list => Entry(list, machineID).authentication.personalKey = personalKey);
        }

        public void UpdateJsonSettingWinAuth(string machineID, string user, string password)
        {
            Update(list =>
            {
                authentication auth = Entry(list, machineID).authentication;
                auth.winUser = RPCRegitryAPIs.AesHostKeyEncrypt(user);
                auth.winPassword = RPCRegitryAPIs.AesHostKeyEncrypt(password);
            });
        }

        public void UpdateJsonSettingRememberMe(string machineID, bool remember)
        {
            Update(list => Entry(list, machineID).authentication.remember = remember);
        }

        static SessionSettings Entry(SessionSettingList list, string machineID)
        {
            SessionSettings entry = list.sessionSettings.Find(s => s.machineID == machineID);
            if (entry == null)
            {
                entry = new SessionSettings { machineID = machineID };
                list.sessionSettings.Add(entry);
            }
            if (entry.authentication == null)
                entry.authentication = new authentication();
            return entry;
        }

        void Update(Action<SessionSettingList> change)
        {
            lock (_lock)
            {
                SessionSettingList list = ReadJsonSettingsFile(out bool isFileCorrupted);
                change(list);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
                    File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(list, Formatting.Indented));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ PerformanceCodecJson write : " + ex.Message);
                }
            }
        }
    }
}
