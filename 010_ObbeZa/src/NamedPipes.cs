using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ObbeZa
{
    /// <summary>
    /// Writes "code|text" lines to a pipe of the core viewer or the suite (\\.\pipe\...), whose
    /// servers read one message a line. Start connects in the background; WriteMessage connects
    /// first when needed and returns false when the pipe can't be reached.
    /// </summary>
    public class NamedPipeClient
    {
        private readonly object pipeLock = new object();
        private NamedPipeClientStream pipe;
        private StreamWriter writer;

        public string PipeName { get; set; }

        public void Start()
        {
            new Thread(() => { lock (pipeLock) Connect(5000); }) { IsBackground = true }.Start();
        }

        private bool Connect(int timeout)
        {
            if (pipe != null && pipe.IsConnected)
                return true;
            try
            {
                writer?.Dispose();
                pipe?.Dispose();
                string name = PipeName.StartsWith(@"\\.\pipe\") ? PipeName.Substring(9) : PipeName;
                pipe = new NamedPipeClientStream(".", name, PipeDirection.Out);
                pipe.Connect(timeout);
                writer = new StreamWriter(pipe) { AutoFlush = true };
                return true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("NamedPipeClient " + PipeName + " : " + ex.Message);
                pipe = null;
                writer = null;
                return false;
            }
        }

        public bool WriteMessage(string message)
        {
            lock (pipeLock)
            {
                if (!Connect(2000))
                    return false;
                try
                {
                    writer.WriteLine(message);
                    return true;
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ NamedPipeClient.WriteMessage : " + ex.Message);
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// The pipe on which the core viewer talks to this window (owner): one message a line, each
    /// written to the log, for as long as the program runs.
    /// </summary>
    public class NamedPipeServer
    {
        private readonly FileTransferMainUI owner;

        public NamedPipeServer(FileTransferMainUI owner)
        {
            this.owner = owner;
        }

        public string PipeName { get; set; }

        public void Start()
        {
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            string name = PipeName.StartsWith(@"\\.\pipe\") ? PipeName.Substring(9) : PipeName;
            while (true)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(name, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances))
                    {
                        server.WaitForConnection();
                        using (var reader = new StreamReader(server))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                RPCFTLog.WriteLogFile("Pipe message from core viewer : " + line);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ NamedPipeServer " + PipeName + " : " + ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
