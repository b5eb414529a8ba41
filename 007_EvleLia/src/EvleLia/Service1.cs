extern alias Downloader;
extern alias Viewer;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using GalviRio;
using Newtonsoft.Json;
using IniFile = Downloader::RPCDownloader.IniFile;
using JsonParseModel = Viewer::GalviRio.JsonParseModel;
using JsonResultModel = Viewer::GalviRio.JsonResultModel;

namespace EvleLia
{
    /// <summary>
    /// The viewer service. It runs as SYSTEM and builds error-report zips for the viewer, which
    /// runs as the user, over the named pipe "&lt;EventPrefix&gt;ViewerServicePipe": one JSON
    /// request a line in, one JSON reply a line out, matched by unique_id. It also installs or
    /// removes the virtual display driver when the suite signals
    /// "Global\&lt;EventPrefix&gt;VirtualMonitorDriverModifyEvent", and answers with
    /// "Global\&lt;EventPrefix&gt;VirtualMonitorDriverModifiedEvent".
    /// </summary>
    public class Service1 : ServiceBase
    {
        public const string SERVICE_NAME = "ViewerService";
        public const string PIPE_NAME_SUFFIX = "ViewerServicePipe";
        public const string REQUEST_ERROR_REPORT_ZIP = "error_report_zip";

        private volatile bool isStopping = false;
        private NamedPipeServerStream pipeServer;
        private EventWaitHandle vmdModifyEvent;

        public Service1()
        {
            ServiceName = SERVICE_NAME;
        }

        protected override void OnStart(string[] args)
        {
            Log.WriteLogFile("***** Viewer Service Started *****");
            // RPCSettings.ini is read from the log's folder: %ProgramData%\<name of the service's folder>.
            string folderName = Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));
            IniFile.DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), folderName);
            IniFile ini = new IniFile(PredefinedElements.RPC_INI_FILE_NAME);
            if (ini.Read("RPCType", PredefinedElements.RPC_INI_SEC_GEN) == "host")
            {
                ProductInfo.SetupType = SetupTypeEnum.Host;
            }
            string eventPrefix = ini.Read(PredefinedElements.EVENTPREFIX, PredefinedElements.RPC_INI_SEC_GEN);
            // As in the web launcher, the product follows the name of the service's folder.
            ProductInfo.ProductType = folderName.StartsWith(PredefinedElements.REMOTEDESKTOP) ? ProductTypeEnum.RemoteDesktop : folderName == PredefinedElements.MIRRORREMOTEACCESSHOST ? ProductTypeEnum.Mirror : ProductTypeEnum.RemotePC;
            Log.WriteLogFile("EventPrefix : " + eventPrefix);
            StartPipeServer(eventPrefix + PIPE_NAME_SUFFIX);
            StartVirtualMonitorWatcher(eventPrefix);
        }

        protected override void OnStop()
        {
            Log.WriteLogFile("***** Viewer Service Stopping *****");
            StopPipeServer();
            vmdModifyEvent?.Set();
        }

        /// <summary>
        /// Listens on a background thread until StopPipeServer. Each client is served on its own
        /// thread, and a new instance of the pipe listens as soon as a client connects.
        /// </summary>
        public void StartPipeServer(string pipeName)
        {
            isStopping = false;
            new Thread(() => ListenPipe(pipeName)) { IsBackground = true }.Start();
        }

        public void StopPipeServer()
        {
            isStopping = true;
            try
            {
                pipeServer?.Dispose();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StopPipeServer : " + ex.ToString());
            }
        }

        private void ListenPipe(string pipeName)
        {
            Log.WriteLogFile("Starting pipe server : " + pipeName);
            while (!isStopping)
            {
                try
                {
                    pipeServer = CreatePipe(pipeName);
                    pipeServer.WaitForConnection();
                    Log.WriteLogFile("Pipe client connected : " + pipeName);
                    NamedPipeServerStream connected = pipeServer;
                    pipeServer = null;
                    new Thread(() => ServeClient(connected)) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ ListenPipe : " + ex.ToString());
                    pipeServer?.Dispose();
                    if (!isStopping)
                        Thread.Sleep(1000);
                }
            }
            Log.WriteLogFile("Stopped pipe server : " + pipeName);
        }

        /// <summary>
        /// Answers the client's requests in order until it closes its end.
        /// </summary>
        private void ServeClient(NamedPipeServerStream pipe)
        {
            try
            {
                using (pipe)
                {
                    UTF8Encoding encoder = new UTF8Encoding(false);
                    StreamReader reader = new StreamReader(pipe, encoder, false, 65536, true);
                    StreamWriter writer = new StreamWriter(pipe, encoder, 65536, true) { AutoFlush = true };
                    string request;
                    while ((request = reader.ReadLine()) != null)
                    {
                        writer.WriteLine(HandleRequest(request));
                    }
                }
                Log.WriteLogFile("Pipe client disconnected");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ServeClient : " + ex.ToString());
            }
        }

        /// <summary>
        /// Creates the modify event, which the suite only opens, and acts on each of its signals
        /// on a background thread until the service stops.
        /// </summary>
        public void StartVirtualMonitorWatcher(string eventPrefix)
        {
            isStopping = false;
            vmdModifyEvent = CreateGlobalEvent(@"Global\" + eventPrefix + "VirtualMonitorDriverModifyEvent", EventResetMode.AutoReset);
            new Thread(() => WatchVirtualMonitorDriver(eventPrefix)) { IsBackground = true }.Start();
        }

        private void WatchVirtualMonitorDriver(string eventPrefix)
        {
            while (true)
            {
                try
                {
                    vmdModifyEvent.WaitOne();
                    if (isStopping)
                        break;
                    ModifyVirtualMonitorDriver(new IniFile(PredefinedElements.RPC_INI_FILE_NAME));
                    using (EventWaitHandle modified = CreateGlobalEvent(@"Global\" + eventPrefix + "VirtualMonitorDriverModifiedEvent", EventResetMode.ManualReset))
                    {
                        modified.Set();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ WatchVirtualMonitorDriver : " + ex.ToString());
                    Thread.Sleep(1000);
                }
            }
            vmdModifyEvent.Dispose();
        }

        /// <summary>
        /// With ModifyDriver "1", installs the driver when Install is "1" and removes it otherwise,
        /// showing "2" (installing) or "3" (removing) in DriverInstallState meanwhile, then "1"
        /// (installed) or "0". RunVirtualMonitorApp "1" starts the virtual monitor app, "0" stops it.
        /// </summary>
        public void ModifyVirtualMonitorDriver(IniFile ini)
        {
            string section = PredefinedElements.VMD_VIRTUAL_MONITOR;
            if (ini.Read(PredefinedElements.VMD_MODIFY_DRIVER, section) == PredefinedElements.RPC_INI_VALUE_ONE)
            {
                string deviceName = string.Empty;
                bool installed;
                if (ini.Read(PredefinedElements.VMD_INSTALL, section) == PredefinedElements.RPC_INI_VALUE_ONE)
                {
                    ini.Write(PredefinedElements.VMD_DRIVER_INSTALL_STATE, PredefinedElements.RPC_INI_VALUE_TWO, section);
                    installed = VirtualDisplayDriver.VirtualDisplayDriver.Install(out deviceName);
                }
                else
                {
                    ini.Write(PredefinedElements.VMD_DRIVER_INSTALL_STATE, PredefinedElements.RPC_INI_VALUE_THREE, section);
                    installed = !VirtualDisplayDriver.VirtualDisplayDriver.Uninstall();
                }
                Log.WriteLogFile("Virtual monitor driver installed : " + installed + " device : " + deviceName);
                ini.Write(PredefinedElements.VMD_DRIVER_INSTALL_STATE, installed ? PredefinedElements.RPC_INI_VALUE_ONE : PredefinedElements.RPC_INI_VALUE_ZERO, section);
                ini.Write(PredefinedElements.VMD_CURRENT_DEVICE_NAME, installed ? deviceName : PredefinedElements.RPC_INI_VALUE_EMPTY, section);
                ini.Write(PredefinedElements.VMD_MODIFY_DRIVER, PredefinedElements.RPC_INI_VALUE_ZERO, section);
            }
            bool runApp = ini.Read(PredefinedElements.VMD_RUN_VM_APP, section) == PredefinedElements.RPC_INI_VALUE_ONE;
            Log.WriteLogFile("Virtual monitor app running : " + runApp + " done : " + VirtualDisplayDriver.VirtualDisplayDriver.RunMonitorApp(runApp));
        }

        /// <summary>
        /// Opens or creates a named event that the logged-on user may wait on and signal.
        /// </summary>
        private static EventWaitHandle CreateGlobalEvent(string eventName, EventResetMode mode)
        {
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));
            security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow));
            return new EventWaitHandle(false, mode, eventName, out bool createdNew, security);
        }

        /// <summary>
        /// The client runs as the logged-on user, so users get read and write access. Pipe ACLs
        /// exist only on Windows; elsewhere the pipe keeps the default access.
        /// </summary>
        private static NamedPipeServerStream CreatePipe(string pipeName)
        {
            PipeSecurity ps = null;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ps = new PipeSecurity();
                ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
                ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
            }
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 65536, 65536, ps);
        }

        /// <summary>
        /// Answers one request line. An error_report_zip request gets the path of the zip that
        /// CreateLogsZip builds; any other or unreadable request gets an empty result.
        /// </summary>
        public string HandleRequest(string request)
        {
            JsonResultModel reply = new JsonResultModel() { unique_id = string.Empty, result = string.Empty };
            try
            {
                Log.WriteLogFile("Pipe request : " + request);
                JsonParseModel model = JsonConvert.DeserializeObject<JsonParseModel>(request);
                reply.unique_id = model.unique_id;
                if (model.type == REQUEST_ERROR_REPORT_ZIP)
                {
                    using (CreateLogsZip createLogsZip = new CreateLogsZip())
                    {
                        // GetBundlePath names the zip even when it made none (no log files).
                        string zipPath = createLogsZip.GetBundlePath(model.unique_id, model.log_folder_path, model.date, model.sub_folder_path, model.appdata_folder);
                        reply.result = File.Exists(zipPath) ? zipPath : string.Empty;
                    }
                }
                else
                {
                    Log.WriteLogFile("Unknown pipe request type : " + model.type);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HandleRequest : " + ex.ToString());
            }
            return JsonConvert.SerializeObject(reply);
        }
    }
}
