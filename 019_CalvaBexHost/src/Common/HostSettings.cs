using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalvaBex
{
    /// <summary>The remote side's OS codes, as the viewer and the web launcher send them.</summary>
    public enum EnumOsType
    {
        Windows = 1,
        Android = 4,
        iOS = 5,
    }
}

namespace CalvaBex.Common.Core
{
    public static class AppGuids
    {
        /// <summary>First argument of the RPC utility app: the auto-login request.</summary>
        public const string AutologinUtilMessageId = "{6C1D2B7E-3F4A-4E59-9B1C-2D8E7A5F0C43}";
    }
}

namespace CalvaBex.Common
{
    public static class RpcAppDef
    {
        /// <summary>The host's folder name under ProgramData: the one where the viewer keeps the host's settings.json.</summary>
        public static string GetProductName() => Path.GetFileName(GalviRio.PerformanceHostJson.HostFolder);

        /// <summary>True when the host runs in the user's own session rather than as a service.</summary>
        public static bool IsUAC_Mode => Environment.UserInteractive;
    }

    /// <summary>Programs that the host starts, in its install folder.</summary>
    public static class SystemUtils
    {
        public static string GetRpcUtilityAppPath() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RpcApp", "RpcUtility.exe");

        public static string GetAccessDetailsNotificationFilepath() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RpcApp", "Tools", "RpcAccessNotifier.exe");
    }

    /// <summary>The viewer connection that the access notifier shows.</summary>
    public class Pipe
    {
        public string RemoteVersion { get; set; }
        public string RemoteOS { get; set; }
        public bool IsWebLauncher { get; set; }
        public string ViewerName { get; set; }
        public string Name { get; set; }
        public string ViewerEmailId { get; set; }
    }

    public class ConnectionInfo
    {
        public bool Authenticated { get; set; }
        public bool WinAuth { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ReceiveMessageModel
    {
        /// <summary>StartParams holds the host's start message as JSON; its machineName is the host's name.</summary>
        public static string GetMachineNamefromStartParams(string path)
        {
            try
            {
                return File.Exists(path) ? (string)JObject.Parse(File.ReadAllText(path))["machineName"] ?? string.Empty : string.Empty;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception reading StartParams: " + ex.Message);
                return string.Empty;
            }
        }
    }

    public static class StorageFactory
    {
        public static Storage DefaultStorage { get; } = new Storage();
    }

    /// <summary>
    /// The host's settings, in its ProgramData folder: settings.json (written by the viewer) and
    /// ConnectionSettings.ini, one section per machine name.
    /// </summary>
    public class Storage
    {
        private static string Folder => GalviRio.PerformanceHostJson.HostFolder;

        /// <summary>False when the machine has no section; Authenticated and WinAuth are "1" or "0".</summary>
        public bool GetConnectionSettings(string machineName, out ConnectionInfo connectionInfo)
        {
            connectionInfo = new ConnectionInfo();
            RPCDownloader.IniFile ini = new RPCDownloader.IniFile(Path.Combine(Folder, "ConnectionSettings.ini"));
            string authenticated = ini.Read("Authenticated", machineName);
            if (authenticated == string.Empty)
                return false;
            connectionInfo.Authenticated = authenticated == "1";
            connectionInfo.WinAuth = ini.Read("WinAuth", machineName) == "1";
            connectionInfo.UserName = ini.Read("UserName", machineName);
            connectionInfo.Password = ini.Read("Password", machineName);
            return true;
        }

        public Features GetFeatures()
        {
            string path = Path.Combine(Folder, "settings.json");
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<Features>(File.ReadAllText(path)) : new Features();
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception reading settings.json: " + ex.Message);
                return new Features();
            }
        }
    }

    /// <summary>The settings.json values that the host's features follow (names match without case).</summary>
    public class Features
    {
        public bool ShowAccessDetails { get; set; }
    }
}
