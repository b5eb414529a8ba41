using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;

namespace ObriTo
{
    public delegate void NoArgDelegate();

    public delegate void UpdateContent(string strStatusID, string strMsg, string HostDesc);

    public enum DialogType { Ok = 1, YesNo = 3 }

    /// <summary>
    /// The buttons and look of a message box; the themes only change colours, so any Yes/No
    /// flag gives a Yes / No box.
    /// </summary>
    [Flags]
    public enum MsgBoxButton
    {
        OK = 1,
        YesNo = 2,
        Yes_No_Background = 4,
        Yes_No_RedWhiteTheme = 8,
        Yes_No_RedPinkTheme = 16,
        Yes_No_White_Yellow_ONLINETheme = 32
    }

    public enum InstantSesssionState { LoadingBtn, CloseSession }

    /// <summary>
    /// The steps that the desktop-shortcut program reports on the shortcut pipe.
    /// </summary>
    public enum ShortCutProgressStatus { Started, Connecting, Connected, Failed, Closed }

    /// <summary>
    /// Where a group of the sidebar comes from.
    /// </summary>
    public enum SourceType { MYGROUPS, ACTLIVITY }

    /// <summary>
    /// The reply of the account API: {"status":"OK","code":200,"message":...}.
    /// </summary>
    public class MainObject
    {
        public string status { get; set; }
        public int code { get; set; }
        public MainObjectMessage message { get; set; }
    }

    /// <summary>
    /// The message of a groups API reply: the group and a description of what was done.
    /// </summary>
    public class MainObjectMessage
    {
        public GroupNameID group_info { get; set; }
        public string desc { get; set; }
    }

    /// <summary>
    /// The reply of a move of computers between groups.
    /// </summary>
    public class Result
    {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
        public List<Error> errors { get; set; }
    }

    /// <summary>
    /// A host_details message parsed without a schema.
    /// </summary>
    public class JsonObject
    {
        public string type { get; set; }
        public List<GroupListDataModel> host_details { get; set; }
    }

    /// <summary>
    /// The groups API reply: {"groups":[{"team_id":..,"team_name":..},..]}.
    /// </summary>
    public class AuthResult
    {
        public List<GroupNameID> groups { get; set; }

        public List<GroupNameID> generateGroupMessage()
        {
            return groups ?? new List<GroupNameID>();
        }
    }

    public class VideoChatHostJson
    {
        public string host_url { get; set; }
        public string guest_url { get; set; }
        public string viewername { get; set; }
    }

    /// <summary>
    /// A viewer connected to this computer, as the toast lists them.
    /// </summary>
    public class ConnectedViewerMachineModel
    {
        public string ViewerName { get; set; }
        public string MachineID { get; set; }
    }

    /// <summary>
    /// Shows the suite's notices one at a time at the bottom right of the screen.
    /// </summary>
    public class NotificationManager
    {
        public static readonly NotificationManager GetInstance = new NotificationManager();

        public void Show(NotificationContent content)
        {
            Application.Current?.Dispatcher.Invoke(() => new NotificationWindow(content.Title, content.Message, true).Show());
        }
    }

    /// <summary>
    /// The computers of the account by group, as the group sidebar lists them.
    /// </summary>
    public static class CommonFunctions
    {
        public static class ListHelper
        {
            public static List<GroupListDataModel> MyGroupList = new List<GroupListDataModel>();
            public static List<GroupListDataModel> MyGroupHostList = new List<GroupListDataModel>();
        }

        public static List<GroupListDataModel> gActivitylocalcientlist = new List<GroupListDataModel>();
    }

    public static class VisualTreeExtensions
    {
        public static T GetVisualDescendent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(element, i);
                T found = child as T ?? child.GetVisualDescendent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static T GetVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }

    /// <summary>
    /// The group selected in the group sidebar.
    /// </summary>
    public static class GroupInfoViewModels
    {
        public static GroupListDataModel selectedGroupInfo;
    }

    public static class CopyExtention
    {
        /// <summary>
        /// Copies every readable and writable property of source onto target.
        /// </summary>
        public static void CopyProperties(object source, object target)
        {
            if (source == null || target == null)
            {
                return;
            }
            foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                PropertyInfo targetProperty = target.GetType().GetProperty(property.Name);
                if (targetProperty != null && targetProperty.CanWrite && targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
                {
                    targetProperty.SetValue(target, property.GetValue(source));
                }
            }
        }
    }

    /// <summary>
    /// Groups compare by name: a name stands once in a set.
    /// </summary>
    public class GroupCompare : IEqualityComparer<GroupListDataModel>
    {
        public bool Equals(GroupListDataModel x, GroupListDataModel y)
        {
            return ReferenceEquals(x, y) || (x != null && y != null && x.group_name == y.group_name && x.MachineID == y.MachineID);
        }

        public int GetHashCode(GroupListDataModel obj)
        {
            return ((obj.group_name ?? string.Empty) + "|" + (obj.MachineID ?? string.Empty)).GetHashCode();
        }
    }

    /// <summary>
    /// Checks the TLS certificate of a https or wss server before the suite talks to it.
    /// </summary>
    public class CertificationValidation
    {
        public bool ValidateCert(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                int port = uri.IsDefaultPort || uri.Port < 0 ? 443 : uri.Port;
                bool valid = false;
                using (TcpClient client = new TcpClient(uri.Host, port))
                using (SslStream ssl = new SslStream(client.GetStream(), false, (s, certificate, chain, errors) => valid = errors == SslPolicyErrors.None))
                {
                    ssl.AuthenticateAsClient(uri.Host);
                }
                return valid;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ ValidateCert [" + url + "] " + ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// The e-mail alerts that the account sends about its computers: token, proxy_topic and computer_name,
    /// as the host-key popup posts them to the same API. Send also posts a computer's comment.
    /// </summary>
    public class EmailAlerts
    {
        internal static bool Send(APIEndpoint endpoint, Dictionary<string, string> fields, ref string result)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            fields["token"] = ini.Read("ViewerAT", "AT");
            fields["proxy_topic"] = ini.Read(ini.Read("Username", "DesktopIconClick"), "AT");
            string url;
            APIURLS.APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, endpoint), out url);
            result = new ServerCommunicator().Post(url ?? string.Empty, fields);
            return !string.IsNullOrEmpty(result) && result != "NO INTERNET";
        }

        public bool AddComputer(string computerName, ref string result) { return Send(APIEndpoint.AddComputer, new Dictionary<string, string> { { "computer_name", computerName } }, ref result); }
        public bool RemoveComputer(string computerName, ref string result) { return Send(APIEndpoint.RemoveComputer, new Dictionary<string, string> { { "computer_name", computerName } }, ref result); }
        public bool RenameComputer(string oldName, string newName, ref string result) { return Send(APIEndpoint.RenameComputer, new Dictionary<string, string> { { "computer_name", oldName }, { "newname", newName } }, ref result); }
        public bool DisableComputer(string computerName, ref string result) { return Send(APIEndpoint.DisabledComputer, new Dictionary<string, string> { { "computer_name", computerName } }, ref result); }
        public bool RestartComputer(string computerName, ref string result) { return Send(APIEndpoint.RestartComputer, new Dictionary<string, string> { { "computer_name", computerName } }, ref result); }
        public bool UnistallComputer(string computerName, ref string result) { return Send(APIEndpoint.UninstallComputer, new Dictionary<string, string> { { "computer_name", computerName } }, ref result); }
        public bool MoveComputer(string computerName, string group, ref string result) { return Send(APIEndpoint.MoveComputer, new Dictionary<string, string> { { "computer_name", computerName }, { "group", group } }, ref result); }
    }

    /// <summary>
    /// Moves computers to a group through the groups API ("computer/move").
    /// </summary>
    public class MoveComputers
    {
        public static readonly MoveComputers GetInstance = new MoveComputers();

        public Task<Result> MoveComputerAsync(int groupInfo, List<string> machineIDs)
        {
            return Task.Run(() =>
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string url;
                APIURLS.APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, APIEndpoint.GroupNameIdList), out url);
                string reply = new ServerCommunicator().Post((url ?? string.Empty).Replace("/groups", "/move"), new Dictionary<string, string>
                {
                    { "at", ini.Read("ViewerAT", "AT") }, { "group_info", groupInfo.ToString() }, { "machine_ids", string.Join(",", machineIDs) }
                });
                try
                {
                    return JsonConvert.DeserializeObject<Result>(reply) ?? new Result { status = reply };
                }
                catch (JsonException)
                {
                    return new Result { status = reply };
                }
            });
        }
    }

    /// <summary>
    /// The pipe on which the performance viewer (RPCPerfViewer) talks to the suite or the viewer:
    /// one message a line in each direction. setConnected receives the connection state (the
    /// suite's App.IsPerformancePipeConnectionSuccess by default).
    /// </summary>
    public class RPCPerformancePipe
    {
        public event Action<string> MessageNotify;
        private NamedPipeClientStream pipe;
        private StreamWriter writer;
        private readonly Action<bool> setConnected;

        public RPCPerformancePipe() : this(value => App.IsPerformancePipeConnectionSuccess = value)
        {
        }

        public RPCPerformancePipe(Action<bool> setConnected)
        {
            this.setConnected = setConnected;
        }

        public void Start()
        {
            new Thread(() =>
            {
                try
                {
                    pipe = new NamedPipeClientStream(".", "RPCPerformancePipe", PipeDirection.InOut);
                    pipe.Connect(10000);
                    writer = new StreamWriter(pipe) { AutoFlush = true };
                    setConnected(true);
                    using (StreamReader reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            MessageNotify?.Invoke(line);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ RPCPerformancePipe [" + ex.Message + "]");
                }
                setConnected(false);
            }) { IsBackground = true }.Start();
        }

        public bool IsPerfPipeConnected()
        {
            return pipe != null && pipe.IsConnected;
        }

        /// <summary>Sends "command|machineId|handle", the command (the launcher's RemotePCPerformanceCommand) as its number.</summary>
        public void SendPipeMessageToPerformanceViewer<TCommand>(string machineId, TCommand command, string applicationHandle) where TCommand : Enum
        {
            WriteLine(Convert.ToInt32(command) + "|" + machineId + "|" + applicationHandle);
        }

        public void ExitApplication()
        {
            WriteLine("Exit");
        }

        public void ClosePipe()
        {
            writer?.Dispose();
            pipe?.Dispose();
        }

        public void closePipe()
        {
            ClosePipe();
        }

        private void WriteLine(string message)
        {
            try
            {
                writer?.WriteLine(message);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ RPCPerformancePipe write [" + ex.Message + "]");
            }
        }
    }

    /// <summary>
    /// The suite's pipe (\\.\pipe\RPC + pipe name): the file-transfer viewer and the core viewer
    /// send "code|..." lines that the main window shows or passes on.
    /// </summary>
    public class Server
    {
        private readonly RemotePCSuit mainWindow;
        public string PipeName;

        public Server(RemotePCSuit mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        public void Start()
        {
            SuitePipeListener.Start(PipeName, Dispatch);
        }

        /// <summary>
        /// "12|mac|host|payload" is a message for a host (sent on over the broker); any other
        /// "status|host|message|color|pid|flag5" line is a viewer status.
        /// </summary>
        private void Dispatch(string line)
        {
            string[] parts = line.Split('|');
            if (parts[0] == "12")
            {
                mainWindow.GetPipeDataMessageTo(parts[0], line.Substring(3));
            }
            else if (parts.Length >= 3)
            {
                mainWindow.GetPipeData(parts[0], parts[1], parts[2], parts.Length > 3 ? parts[3] : string.Empty, parts.Length > 4 ? parts[4] : string.Empty, parts.Length > 5 ? parts[5] : string.Empty);
            }
        }
    }

    /// <summary>
    /// The listening side of the suite's pipe: a new pipe instance waits for the next client as
    /// soon as one connects, since clients keep their connection open; each is read on its own
    /// thread, a line at a time.
    /// </summary>
    public static class SuitePipeListener
    {
        public static void Start(string pipeName, Action<string> onLine)
        {
            string name = pipeName.StartsWith(@"\\.\pipe\") ? pipeName.Substring(9) : pipeName;
            new Thread(() => Listen(name, onLine)) { IsBackground = true, Name = "SuitePipe" }.Start();
        }

        private static void Listen(string name, Action<string> onLine)
        {
            while (true)
            {
                try
                {
                    NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                    pipe.WaitForConnection();
                    new Thread(() => Serve(pipe, onLine)) { IsBackground = true, Name = "SuitePipeClient" }.Start();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ Suite pipe [" + ex.Message + "]");
                    Thread.Sleep(1000);
                }
            }
        }

        private static void Serve(NamedPipeServerStream pipe, Action<string> onLine)
        {
            try
            {
                using (pipe)
                using (StreamReader reader = new StreamReader(pipe))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        onLine(line);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ Suite pipe client [" + ex.Message + "]");
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OSVERSIONINFOEX
    {
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PRINTER_INFO_2
    {
        public string pServerName;
        public string pPrinterName;
        public string pShareName;
        public string pPortName;
        public string pDriverName;
        public string pComment;
        public string pLocation;
        public IntPtr pDevMode;
        public string pSepFile;
        public string pPrintProcessor;
        public string pDatatype;
        public string pParameters;
        public IntPtr pSecurityDescriptor;
        public uint Attributes;
        public uint Priority;
        public uint DefaultPriority;
        public uint StartTime;
        public uint UntilTime;
        public uint Status;
        public uint cJobs;
        public uint AveragePPM;
    }
}

namespace ObriTo.TaskScheduler
{
    /// <summary>
    /// Orders names as people read them: "PC2" before "PC10".
    /// </summary>
    public class AlphanumericComparator : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            string[] a = Regex.Split(x ?? string.Empty, "([0-9]+)");
            string[] b = Regex.Split(y ?? string.Empty, "([0-9]+)");
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                int result;
                long na, nb;
                if (long.TryParse(a[i], out na) && long.TryParse(b[i], out nb))
                {
                    result = na.CompareTo(nb);
                }
                else
                {
                    result = string.Compare(a[i], b[i], StringComparison.OrdinalIgnoreCase);
                }
                if (result != 0)
                {
                    return result;
                }
            }
            return a.Length.CompareTo(b.Length);
        }
    }
}

namespace ObriTo.Common
{
    public static class RemotePCSuiteConstants
    {
        public const int SESSIONCODE_9_CHAR_LENGTH = 9;
        public const int SESSIONCODE_12_CHAR_LENGTH = 12;
    }

    /// <summary>
    /// The attended-access details of a session code: its access token, broker and host.
    /// </summary>
    public class AttendedJsonDetails
    {
        public string status { get; set; }
        public int code { get; set; }
        public AttendedAccessMessage message { get; set; }
    }

    public class AttendedAccessMessage
    {
        public string access_token { get; set; }
        public string broker_server { get; set; }
        public string host_desc { get; set; }
    }

    /// <summary>
    /// A key press seen by the keyboard hook.
    /// </summary>
    public class RawKeyEventArgs : EventArgs
    {
        public int VKCode;
        public System.Windows.Input.Key Key;
    }
}

namespace ObriTo.Properties
{
    /// <summary>
    /// Message-box kinds of the display settings window.
    /// </summary>
    public enum MsgBoxType { OkOnly = 1, YesNo = 3 }
}
