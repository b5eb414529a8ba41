using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ViewerHostKeyPopup
{
    public class authentication
    {
        public string personalKey { get; set; }
        public bool remember { get; set; }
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
    /// The Performance codec's JSON settings file: one entry per host machine with the key it may use.
    /// </summary>
    public class PerformanceCodecJson
    {
        public static readonly PerformanceCodecJson Instance = new PerformanceCodecJson();
        public static string SettingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalvaBex Performance Viewer", "settings.json");
        static readonly object _lock = new object();

        public void UpdateJsonSettingAuthentication(SessionSettings sessionSettings)
        {
            lock (_lock)
            {
                SessionSettingList list = Read();
                list.sessionSettings.RemoveAll(s => s.machineID == sessionSettings.machineID);
                list.sessionSettings.Add(sessionSettings);
                Write(list);
            }
        }

        public void RemoveJsonSettingAuthentication(string machineID)
        {
            lock (_lock)
            {
                SessionSettingList list = Read();
                if (list.sessionSettings.RemoveAll(s => s.machineID == machineID) > 0)
                {
                    Write(list);
                }
            }
        }

        SessionSettingList Read()
        {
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
                Log.WriteLogFile("Exception @ PerformanceCodecJson read, starting a new file : " + ex.Message);
            }
            return new SessionSettingList();
        }

        void Write(SessionSettingList list)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
                File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(list, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ PerformanceCodecJson write : " + ex.Message);
            }
        }
    }
}
