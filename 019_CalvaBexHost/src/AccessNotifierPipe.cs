/*
 * Runs two named-pipe servers that link this host to a separately launched access-notifier
 * process. StartAccessPipeServer starts a background loop on a notification pipe that only watches
 * for the client to go away, and each disconnect there tears down the detail pipe.
 * StartAndWritetoAccessPipe, when the stored ShowAccessDetails feature is on, starts a second
 * detail-pipe server on an add with none running, then sends "status|fields" lines or queues them
 * until a client connects. Lines read back from the detail client are routed by status code to
 * PipeNotify or ChatPipeNotifty, or close the pipe. RPCAccessNotifyApp launches the notifier in
 * the recorded session, and its exit also runs CloseAccessPipe; the stream fields, pending list,
 * flags and processId are shared by these threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Common = CalvaBex.Common;

namespace CalvaBex.Host
{
    /// <summary>
    /// Class to handle application access notifier enable/disable
    /// </summary>
    public class AccessNotifierPipe
    {
        /// <summary>
        /// Status codes sent as the first "|"-separated field of each line; ReadAccessPipe compares
        /// the incoming field with their decimal text, so Add is matched as "1001".
        /// </summary>
        public enum AccessViewStatus
        {
            Add = 1001,
            Remove = 1002,
            Close = 1003,
            WhiteboardClose = 1004,
            Start = 1005,
        }

        #region Fields

        private const string AppName = "RpcAccessNotifier";

        /// <summary>
        /// Session used by RPCAccessNotifyApp; while it is null no notifier is launched.
        /// </summary>
        private int? lastActiveSessionId = null;

        /// <summary>
        /// Stops the detail-pipe loops; set by CloseAccessPipe and Dispose, reset to false each
        /// time connectionPipe starts.
        /// </summary>
        private bool IsPipeThreadExit = false;
        /// <summary>
        /// Stops the notification-pipe loop, which checks it only between connections.
        /// </summary>
        private bool isAppExit = false;

        /// <summary>
        /// Server end of the detail pipe; CloseAccessPipe sets it to null, and startNotifier treats
        /// null as no server running.
        /// </summary>
        private NamedPipeServerStream pipeServerStream;

        /// <summary>
        /// Server end of the notification pipe, replaced for every connection by
        /// connectionNotificationPipe.
        /// </summary>
        private NamedPipeServerStream pipeNotificationServerStream;

        /// <summary>
        /// Records with Item1 true for add, kept while no detail client is connected; replayed
        /// oldest first by processPendingAccessPipes and dropped by CloseAccessPipe.
        /// </summary>
        private List<Tuple<bool, Common.Pipe>> accessPipesPending = new List<Tuple<bool, Common.Pipe>>();

        /// <summary>
        /// Keeps startNotifier from starting a second detail server before connectionPipe has
        /// assigned pipeServerStream; cleared by CloseAccessPipe.
        /// </summary>
        private bool isAccessPipeInitializing = false;

        /// <summary>
        /// Raised with the name from an Add line, or once per name in a Remove line.
        /// </summary>
        public Action<string> PipeNotify;

        /// <summary>
        /// Raised when the detail client sends a Start line.
        /// </summary>
        public Action ChatPipeNotifty;

        /// <summary>
        /// Raised when a client connects to the notification pipe after an earlier connection has
        /// ended.
        /// </summary>
        public Action ReconnectPipeNotifty;

        #endregion

        #region PublicMethods

        /// <summary>
        /// Resetting isAppExit lets the loop run again after Dispose; a background thread does not
        /// keep the process alive.
        /// </summary>
        public void StartAccessPipeServer()
        {
            this.isAppExit = false;
            var configurationThread = new Thread(() => this.connectionNotificationPipe("AcessNotificationPipe")) { IsBackground = true };
            configurationThread.Start();
        }

        private void connectionNotificationPipe(string NotificationpipeName)
        {

            try
            {
                Common.LogWriter.Info("Starting access detail pipe server: " + NotificationpipeName);
                bool isReadthreadRunning = false;
                // Each pass serves one client: a new pipe instance is created, awaited, read until
                // the client leaves, then disposed.
                while (!isAppExit)
                {
                    PipeSecurity ps = new PipeSecurity();
                    // The interactive-logon group gets read/write and LocalSystem full control, so
                    // a notifier in the user's session can open a pipe created by a service.
                    PipeAccessRule par = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.InteractiveSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);
                    ps.AddAccessRule(par);
                    ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));

                    pipeNotificationServerStream = new NamedPipeServerStream(NotificationpipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 1, 1, ps);

                    using (pipeNotificationServerStream)
                    {
                        try
                        {
                            Common.LogWriter.Info("Connecting : " + NotificationpipeName);
                            pipeNotificationServerStream.WaitForConnection();
                            Common.LogWriter.Info("Got access detail pipe connection: " + NotificationpipeName);
                            // isReadthreadRunning is set in finally, so it is false only for the
                            // first connection; any later one drops the current detail pipe and
                            // notifies subscribers.
                            if (pipeNotificationServerStream.IsConnected && isReadthreadRunning)
                            {
                                Common.LogWriter.Info("*****ReconnectPipeNotified");
                                CloseAccessPipe();
                                this.ReconnectPipeNotifty?.Invoke();
                            }

                            // Keep the connection alive while it's valid
                            while (pipeNotificationServerStream.IsConnected)
                            {
                                try
                                {
                                    var buffer = new byte[256];
                                    // The bytes read are discarded; the read only blocks until
                                    // data arrives or the client goes, and zero bytes means the
                                    // client closed its end.
                                    int bytesRead = pipeNotificationServerStream.Read(buffer, 0, buffer.Length);
                                    if (bytesRead == 0)
                                    {
                                        // Client disconnected without explicit disconnect (crash, network issue, etc.)
                                        Common.LogWriter.Warning("Client disconnected: " + NotificationpipeName);
                                        break;
                                    }
                                }
                                catch (IOException ex)
                                {
                                    // Pipe was broken (client crashed, host closed, etc.)
                                    Common.LogWriter.Warning("Client disconnected or IO exception: " + ex.Message);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Common.LogWriter.Error("Exception while handling client connection: " + ex.Message);
                        }
                        finally
                        {
                            Common.LogWriter.Info("Closing pipe connection: " + NotificationpipeName);
                            // The detail pipe, pending records and notifier process are torn down
                            // whenever the notification client goes away.
                            CloseAccessPipe();
                            if (pipeNotificationServerStream.IsConnected)
                            {
                                pipeNotificationServerStream.Disconnect();
                            }
                            isReadthreadRunning = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An error outside the per-connection handler, such as creating the stream, ends
                // this thread; StartAccessPipeServer must be called again to accept clients.
                Common.LogWriter.Error("Exception in pipe connection: " + NotificationpipeName + " - " + exception.Message);
            }
        }


        /// <summary>
        /// Method to start pipe server to communicate with access detail application
        /// </summary>
        private void StartAccessDetailPipeServer(string NotificationpipeName)
        {
            var configurationThread = new Thread(() => this.connectionPipe(NotificationpipeName)) { IsBackground = true };
            configurationThread.Start();
        }
        private void connectionPipe(string NotificationpipeName)
        {
            // A CloseAccessPipe call during a session sets the flag and closes the stream; the
            // blocked ReadLine then throws, and after the one-second pause this check ends the
            // thread.
            IsPipeThreadExit = false;
            while (!IsPipeThreadExit)
            {
                try
                {
                    Common.LogWriter.Info("Starting access detail pipe server: " + NotificationpipeName);

                    PipeSecurity ps = new PipeSecurity();
                    PipeAccessRule par = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.InteractiveSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);
                    ps.AddAccessRule(par);
                    ps.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));

                    pipeServerStream = new NamedPipeServerStream(NotificationpipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 1, 1, ps);

                    using (pipeServerStream)
                    {
                        pipeServerStream.WaitForConnection();//Wait for the client to connect, we are blocked here until client comes
                        Common.LogWriter.Info("*****Got access detail pipe connection: " + NotificationpipeName);

                        // Records queued while the notifier was starting are sent before any
                        // reading, so they arrive in the order they were issued.
                        processPendingAccessPipes();

                        StreamReader pipeReader = new StreamReader(pipeServerStream);

                        while (pipeServerStream.IsConnected)
                        {
                            // ReadLine returns null at end of stream; null or blank lines are
                            // skipped with a 10 ms pause while IsConnected is checked again.
                            string readString = pipeReader.ReadLine();

                            if (!string.IsNullOrWhiteSpace(readString))
                            {
                                this.ReadAccessPipe(readString);
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                    }

                    // After a disconnect, a new instance is created one second later unless
                    // IsPipeThreadExit has been set.
                    Common.LogWriter.Warning("Client disconnected, attempting to reconnect...");
                    Thread.Sleep(1000);
                }
                catch (Exception readException)
                {
                    Common.LogWriter.Error("Exception in access pipe server: " + readException.Message);
                    Thread.Sleep(1000);
                }
            }
        }

        private void processPendingAccessPipes()
        {
            // Sends queued records oldest first, removing the front one after each write, with a
            // 10 ms pause between writes.
            if (pipeServerStream?.IsConnected ?? false)
            {
                while (accessPipesPending.Count > 0)
                {
                    var pipe = accessPipesPending[0];
                    WritetoAccessPipe(pipe.Item2, pipe.Item1);
                    accessPipesPending.RemoveAt(0);
                    Thread.Sleep(10);
                }
            }
        }

        private void readPipe()
        {
            try
            {
                // Reads lines until IsPipeThreadExit is set, passing non-blank ones to
                // ReadAccessPipe; any exception, such as the stream being closed, ends the loop
                // and is logged.
                StreamReader pipeReader = new StreamReader(pipeServerStream);
                while (!IsPipeThreadExit)
                {
                    //Read till pipe writes something
                    string temp = pipeReader.ReadLine();
                    if (!string.IsNullOrWhiteSpace(temp))
                    {
                        this.ReadAccessPipe(temp);
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogWriter.Info("Exception in access detail read pipe." + e.Message);
            }
        }

        /// <summary>
        /// Method to write the message to the pipe
        /// </summary>
        /// <param name="pipe"></param>
        private void WritetoNotificationPipe(Common.Pipe pipe)
        {
            try
            {
                // With no connected notification client the start message is neither written nor
                // queued.
                if (pipeNotificationServerStream?.IsConnected ?? false)
                {
                    var statusNotification = (int)AccessViewStatus.Start;
                    var notificationPipeFormat = pipe.RemoteVersion + "|" + pipe.RemoteOS + "|" + pipe.IsWebLauncher.ToString();
                    // Produces "1005|RemoteVersion|RemoteOS|True" or "...|False", the last field
                    // being bool.ToString of IsWebLauncher.
                    var accessPipestring = statusNotification.ToString() + "|" + notificationPipeFormat;

                    // The writer is flushed but not disposed, because disposing a StreamWriter
                    // also disposes the pipe stream beneath it.
                    StreamWriter pipeWriter = new StreamWriter(pipeNotificationServerStream);
                    pipeWriter.WriteLine(accessPipestring);
                    pipeWriter.Flush();
                }
            }
            catch (Exception)
            {
                Common.LogWriter.Info("Exception in writing to access details pipe.");
            }
        }

        private void WritetoAccessPipe(Common.Pipe pipe, bool isAdd)
        {
            try
            {
                // A connected client receives "1001|viewer|name|email" for an add or "1002|..."
                // for a remove; otherwise the record is queued for processPendingAccessPipes.
                if (pipeServerStream?.IsConnected ?? false)
                {
                    var status = isAdd ? (int)AccessViewStatus.Add : (int)AccessViewStatus.Remove;
                    var pipeFormat = pipe.ViewerName + "|" + pipe.Name + "|" + pipe.ViewerEmailId;

                    WritePipeStream(status, pipeFormat);
                }
                else
                {
                    accessPipesPending.Add(new Tuple<bool, Common.Pipe>(isAdd, pipe));
                }
            }
            catch (Exception)
            {
                Common.LogWriter.Info("Exception in writing to access details pipe.");
            }
        }

        private void WritePipeStream(int status, string msgPipe)
        {
            // Does nothing when disconnected; it has no try block, so a write error reaches the
            // caller.
            if (pipeServerStream?.IsConnected ?? false)
            {
                var Accesspipestring = status.ToString() + "|" + msgPipe;

                StreamWriter pipeWriter = new StreamWriter(pipeServerStream);
                pipeWriter.WriteLine(Accesspipestring);
                pipeWriter.Flush();
                Common.LogWriter.Info("message written to access pipe: " + Accesspipestring);
            }

        }

        /// <summary>
        /// Method to notify access detail connections
        /// </summary>
        /// <param name="message"></param>
        private void ReadAccessPipe(string message)
        {
            // Status is compared as text, so only exact codes match and any other code is ignored.
            var msgList = message.Split('|');
            var status = msgList[0];

            if (status == ((int)AccessViewStatus.Add).ToString())
            {
                // "1001|x" notifies "x"; a bare "1001" notifies an empty string.
                var name = msgList.Length > 1 ? msgList[1] : string.Empty;
                PipeNotify?.Invoke(name);
            }
            else if (status == ((int)AccessViewStatus.Remove).ToString())
            {
                // "1002|a|b" notifies "a" then "b", then closes the whole detail pipe.
                for (int i = 1; i < msgList.Length; i++)
                {
                    PipeNotify?.Invoke(msgList[i]);
                    Thread.Sleep(10);
                }
                CloseAccessPipe();
            }
            else if (status == ((int)AccessViewStatus.Close).ToString())
            {
                CloseAccessPipe();
            }
            else if (status == ((int)AccessViewStatus.Start).ToString())
            {
                ChatPipeNotifty?.Invoke();
            }
        }

        /// <summary>
        /// Method to Close access view pipe
        /// </summary>
        public void CloseAccessPipe()
        {
            try
            {
                // The flag is set before the stream is closed so connectionPipe ends instead of
                // reconnecting when its read fails.
                IsPipeThreadExit = true;
                accessPipesPending = new List<Tuple<bool, Common.Pipe>>();
                isAccessPipeInitializing = false;

                if (pipeServerStream != null)
                {
                    // Setting the field to null lets startNotifier start a fresh server on the
                    // next add.
                    pipeServerStream.Close();
                    pipeServerStream = null;
                }

                // Also ends the notifier process, so every close path (Remove, Close message,
                // notifier exit, notification disconnect) takes it down.
                CloseAllApps();
            }
            catch (Exception e)
            {
                Common.LogWriter.Error("Exception in Close access view pipe: " + e.Message);
            }
        }

        /// <summary>
        /// Id of the launched notifier; 0 means none is tracked.
        /// </summary>
        private int processId = 0;

        /// <summary>
        /// Method to run the application
        /// </summary>
        public void RPCAccessNotifyApp(string remoteVersion, string remoteOS, bool isWebLauncherFlow)
        {
            try
            {
                var sessionId = lastActiveSessionId;
                if (sessionId.HasValue)
                {
                    Common.LogWriter.Info("RPCAccessNotifyApp remoteVersion: " + remoteVersion + " remoteOS: " + remoteOS);
                    string enableWhiteboard = "true";

                    if (!isWebLauncherFlow)
                    {
                        Common.VersionInfo curRemoteVersion = new Common.VersionInfo(remoteVersion);
                        Common.VersionInfo minVerForWhiteboard = new Common.VersionInfo(1, 0, 193, 0);

                        if ((remoteOS == ((int)EnumOsType.Windows).ToString() && curRemoteVersion > minVerForWhiteboard)
                            || remoteOS == ((int)EnumOsType.Android).ToString()
                            || remoteOS == ((int)EnumOsType.iOS).ToString())
                        {
                            enableWhiteboard = "true";
                        }
                        else
                        {
                            enableWhiteboard = "false";
                        }
                    }

                    // Quoting the path keeps spaces in it intact once it is joined with the
                    // arguments into one command line.
                    string runAppcmd = "\"" + Common.SystemUtils.GetAccessDetailsNotificationFilepath() + "\"";
                    string runAppArgs = "enableWhiteboard=" + enableWhiteboard;

                    // Outside UAC mode the notifier is launched into the recorded session through
                    // LaunchInSession, passing 5 and false as shown; in UAC mode it is started
                    // directly from this process.
                    if (!Common.RpcAppDef.IsUAC_Mode)
                    {
                        Common.ProcessAsUser.LaunchInSession(runAppcmd + " " + runAppArgs, sessionId.Value, out processId, 5, false);
                    }
                    else
                    {
                        var process = System.Diagnostics.Process.Start(runAppcmd, runAppArgs);
                        if (process != null)
                            processId = process.Id;
                    }

                    if (processId > 0)
                    {
                        // EnableRaisingEvents is required for Exited to fire; if the process has
                        // already gone, GetProcessById throws and the error is logged below.
                        var runningProcess = System.Diagnostics.Process.GetProcessById(processId);
                        runningProcess.EnableRaisingEvents = true;
                        runningProcess.Exited += OnAccessNotifierExited;
                    }
                }
            }
            catch (Exception exception)
            {
                Common.LogWriter.Error("Exception while RPCAccessNotifyApp running: " + exception.Message);
            }
        }

        private void OnAccessNotifierExited(object sender, EventArgs e)
        {
            this.CloseAccessPipe();
        }

        public void StartAndWritetoAccessPipe(Common.Pipe pipe, bool isAdd)
        {
            Common.LogWriter.Debug("StartAndWritetoAccessPipe start");
            // When ShowAccessDetails is off, nothing is started, written or queued.
            if (Common.StorageFactory.DefaultStorage.GetFeatures().ShowAccessDetails)
            {
                startNotifier(pipe, isAdd);
                // The detail server was often just started and has no client yet, so the record is
                // usually queued and sent once the notifier connects.
                WritetoAccessPipe(pipe, isAdd);
            }
            else
            {
                Common.LogWriter.Info("ShowAccessDetails settings value is false. Not showing access notifier");
            }

            Common.LogWriter.Debug("StartAndWritetoAccessPipe end");
        }

        private void startNotifier(Common.Pipe pipe, bool isAdd)
        {
            // Only an add starts the servers; a remove with no server running is queued until one
            // exists.
            if ((pipeServerStream == null && !isAccessPipeInitializing) && isAdd)
            {
                isAccessPipeInitializing = true;
                this.StartAccessDetailPipeServer("AcessDetailsNotificationPipe");
                // If the notification client is not connected, this start message is dropped.
                WritetoNotificationPipe(pipe);
            }
        }

        public void SetCurrentSessionId(int id)
        {
            this.lastActiveSessionId = id;
        }

        public void ClosePipe()
        {
            // The client is told "1003|" before the local teardown, so it learns of the close
            // while the stream is still open.
            WritePipeStream((int)AccessViewStatus.Close, string.Empty);
            CloseAccessPipe();
        }

        public void CloseAllApps()
        {
            try
            {
                if (processId != 0)
                {
                    // processId is cleared before the lookup so a second call does not act on the
                    // same id again.
                    var id = processId;
                    processId = 0;
                    var process = System.Diagnostics.Process.GetProcessById(id);
                    // CloseMainWindow asks the process to close; if it returns false, the process
                    // is killed.
                    if (!process.CloseMainWindow())
                    {
                        process.Kill();
                    }

                    process.Close();
                }
            }
            catch (Exception e)
            {
                Common.LogWriter.Debug("Exception in exiting the access notifier process: " + e.Message);
            }
        }

        public void Dispose()
        {
            // Only flags are set; the loops end once their current wait or read returns, and the
            // streams stay open.
            this.isAppExit = true;
            this.IsPipeThreadExit = true;
        }
        #endregion
    }
}
