/*
 * Reads and rewrites a JSON settings file that holds the viewer's login, plan, preferences and the
 * credentials remembered per machine. Every change goes through Update, which holds one static
 * lock while it reads the current file, applies a delegate and writes the whole file back
 * indented. When the read fails it skips the write, so an unreadable file stays as it is and is
 * not replaced with defaults. Credential entries are keyed by machineID.
 * UpdateJsonSettingExistingAuthentication encrypts them through CredentialManager before storing
 * them, and the Sync methods fetch remembered credentials from the host description XML through
 * the main UI and store them the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// The performance viewer's settings.json (in the common data folder, "&lt;performance
    /// folder&gt; Viewer"): the signed-in account, its plan and settings, and the credentials
    /// remembered per host, which the codec engine reads. Credentials are stored encrypted with
    /// CredentialManager, the personal key in both forms.
    /// </summary>
    public class PerformanceViewerJson
    {
        /// <summary>
        /// One shared instance, created when the type is initialized.
        /// </summary>
        static readonly PerformanceViewerJson instance = new PerformanceViewerJson();
        public static PerformanceViewerJson GetInstance => instance;

        /// <summary>
        /// A Monitor lock is reentrant, so Update can hold it and still call ReadSettingsJsonFile,
        /// which takes it again on the same thread.
        /// </summary>
        static readonly object _lock = new object();

        /// <summary>The settings file; the start may point it elsewhere.</summary>
        public static string SettingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceDisplayFolder) + " Viewer", "settings.json");

        /// <summary>The settings as stored; a new empty one when the file is missing, isFailed when it cannot be read.</summary>
        public PerformanceViewerSettingsJsonDetails ReadSettingsJsonFile(out bool isFailed)
        {
            isFailed = false;
            lock (_lock)
            {
                try
                {
                    // JSON that is just null deserializes to null, and the ?? replaces it with an
                    // empty object. A missing file falls through to the empty object with isFailed
                    // still false.
                    if (File.Exists(SettingsFilePath))
                        return JsonConvert.DeserializeObject<PerformanceViewerSettingsJsonDetails>(File.ReadAllText(SettingsFilePath)) ?? new PerformanceViewerSettingsJsonDetails();
                }
                catch (Exception ex)
                {
                    // isFailed only reports a failed read. Update checks it so that it never
                    // writes defaults over a file it could not read.
                    isFailed = true;
                    Log.WriteLogFile("Ex @ ReadSettingsJsonFile [" + ex.Message + "]");
                }
                return new PerformanceViewerSettingsJsonDetails();
            }
        }

        void Update(Action<PerformanceViewerSettingsJsonDetails> change)
        {
            lock (_lock)
            {
                // The read happens inside the same lock as the write, so callers in this process
                // cannot lose each other's changes. The lock does not cover other processes.
                PerformanceViewerSettingsJsonDetails settings = ReadSettingsJsonFile(out bool isFailed);
                if (isFailed)
                    return;
                change(settings);
                try
                {
                    // Creates the folder on the first write; if the folder already exists, this
                    // does nothing.
                    Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
                    File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ PerformanceViewerJson write [" + ex.Message + "]");
                }
            }
        }

        public void UpdateJsonSettingOnLogin(PerformanceViewerLogin login)
        {
            Update(s =>
            {
                s.isRegistrationValid = login.Login;
                s.registration = login.Login ? new PerformanceViewerRegistrationDetails
                {
                    emailAddress = login.EmailAddress,
                    brokerServer = login.Broker,
                    userName = login.UserName,
                    machineID = login.MachineID,
                    token = login.Token
                } : null;
                s.inactivityTimeout = login.Inacitivity;
                s.recordingFilePath = login.RecordingFilePath;
                s.userTypeInfo = s.userTypeInfo ?? new PerformanceViewerUserTypeDetails();
                s.userTypeInfo.topic = login.Topic ?? string.Empty;
                s.userTypeInfo.first_name = login.FirstName ?? string.Empty;
                // preferenceSettings is replaced as a whole on each login, and a null size limit
                // is stored as "0".
                s.preferenceSettings = new PerformanceViewerPreferenceSettingsDetails { enable_recording = login.EnableAutoRecording, recording_size_limit = login.AutoRecordingSizeLimit ?? "0" };
                if (!login.Login)
                    s.sessionSettings = null;
            });
        }

        public void UpdateJsonSettingUserType(PerformanceViewerGetUserType userType)
        {
            Update(s =>
            {
                // Only topic, plan_desc and userType are set here, so a first_name stored at login
                // is kept. userComputerSettings, by contrast, is replaced as a whole.
                s.userTypeInfo = s.userTypeInfo ?? new PerformanceViewerUserTypeDetails();
                s.userTypeInfo.topic = userType.Topic ?? string.Empty;
                s.userTypeInfo.plan_desc = userType.PlanDesc ?? string.Empty;
                s.userTypeInfo.userType = userType.UserType ?? string.Empty;
                s.userComputerSettings = new PerformanceViewerUserComputerSettingsDetails
                {
                    sys_auth = userType.SystemAuth ?? string.Empty,
                    file_transfer = userType.FileTransfer ?? string.Empty,
                    enable_concurrent_remote_sessions = userType.ConcurrentSessions,
                    remote_reboot = userType.RemoteReboot ?? string.Empty,
                    remote_print = userType.RemotePrint ?? string.Empty,
                    session_recording = userType.SessionRecording,
                    video_chat_presession = userType.VideoChat,
                    remote_sound = userType.RemoteSound,
                    in_session_indicator = userType.InSessionIndicator
                };
            });
        }

        /// <summary>
        /// The value is stored as given, with no range check.
        /// </summary>
        public void UpdateJsonSettingInactiveTimeOut(int minutes) => Update(s => s.inactivityTimeout = minutes);

        public void UpdateJsonSettingRecordingFilePath(string path) => Update(s => s.recordingFilePath = path);

        public void UpdateJsonSettingRecordingSizeLmit(string sizeInMB) => Update(s =>
        {
            s.preferenceSettings = s.preferenceSettings ?? new PerformanceViewerPreferenceSettingsDetails();
            s.preferenceSettings.recording_size_limit = sizeInMB;
        });

        public void UpdateJsonSettingEnableAutoRecording(bool enable) => Update(s =>
        {
            s.preferenceSettings = s.preferenceSettings ?? new PerformanceViewerPreferenceSettingsDetails();
            s.preferenceSettings.enable_recording = enable;
        });

        /// <summary>Replaces all remembered credentials; null clears them.</summary>
        public void UpdateJsonSettingAuthentication(List<PerformanceViewerSessionSettingsDetails> sessions) => Update(s => s.sessionSettings = sessions);

        /// <summary>Stores one host's credentials (given in plain text) encrypted, replacing its earlier entry.</summary>
        public void UpdateJsonSettingExistingAuthentication(PerformanceViewerSessionSettingsDetails session)
        {
            // This changes the caller's object: after the call, session.authentication holds the
            // encrypted values. A null authentication is treated as an empty one, so every field
            // ends up null.
            PerformanceViewerAuthenticationDetails plain = session.authentication ?? new PerformanceViewerAuthenticationDetails();
            session.authentication = Encrypted(plain.remember, plain.personalKey, plain.userName, plain.password);
            Update(s =>
            {
                // Removing any entry with the same machineID before adding keeps at most one entry
                // per machine. For example, with entries A and B, saving B gives A followed by the
                // new B at the end.
                s.sessionSettings = (s.sessionSettings ?? new List<PerformanceViewerSessionSettingsDetails>()).Where(x => x.machineID != session.machineID).ToList();
                s.sessionSettings.Add(session);
            });
        }

        /// <summary>
        /// If no list exists it stays null; a machineID that is not in the list leaves it
        /// unchanged.
        /// </summary>
        public void RemoveJsonSettingAuthentication(string machineID) => Update(s => s.sessionSettings = s.sessionSettings?.Where(x => x.machineID != machineID).ToList());

        /// <summary>Copies the credentials remembered in the host descriptions XML into the settings.</summary>
        public void SyncXmlToJsonCredentials(string machineID, string hostName, string winAuthValue)
        {
            // These start empty because they are passed by ref. If the XML lookup sets nothing,
            // remember stays empty and the method returns below.
            string remember = string.Empty, personalKey = string.Empty, winUser = string.Empty, winPassword = string.Empty;
            RemotePCMainUI.GetInstance.GetCredentialsFromXMLFile(RemotePCMainUI.GetInstance.GetHostDescriptionXMLKey(hostName, machineID), machineID, winAuthValue,
                ref remember, ref personalKey, ref winUser, ref winPassword);
            // Only the exact string "1" counts as remembered.
            if (remember != "1")
                return;
            PerformanceViewerSessionSettingsDetails session = new PerformanceViewerSessionSettingsDetails
            {
                machineID = machineID,
                authentication = new PerformanceViewerAuthenticationDetails { remember = true, personalKey = personalKey, userName = winUser, password = winPassword }
            };
            UpdateJsonSettingExistingAuthentication(session);
        }

        /// <summary>Brings the settings in line with the XML: the host's entry is rebuilt from it.</summary>
        public void SyncJsonAndXmlCredentials(string machineID, string hostName, string authenticateMode)
        {
            // Removing first means a host whose XML no longer says "remember" ends up with no
            // entry, and any other host gets its entry rebuilt. These are two separate Update
            // calls, so another thread can read the file between them.
            RemoveJsonSettingAuthentication(machineID);
            SyncXmlToJsonCredentials(machineID, hostName, authenticateMode);
        }

        static PerformanceViewerAuthenticationDetails Encrypted(bool remember, string personalKey, string userName, string password)
        {
            // Null or empty values are stored as null. The personal key is stored twice, once in
            // each encrypted form.
            CredentialManager crypt = CredentialManager.Instance;
            return new PerformanceViewerAuthenticationDetails
            {
                remember = remember,
                personalKey = string.IsNullOrEmpty(personalKey) ? null : crypt.AESEncrypted(personalKey),
                personalKeyV2 = string.IsNullOrEmpty(personalKey) ? null : crypt.AESEncryptedV2Key(personalKey),
                userName = string.IsNullOrEmpty(userName) ? null : crypt.AESEncrypted(userName),
                password = string.IsNullOrEmpty(password) ? null : crypt.AESEncrypted(password)
            };
        }
    }
}
