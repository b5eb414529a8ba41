using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace GalviRio.Launch
{
    /// <summary>
    /// Pipe server that the CoreViewer connects to (\\.\pipe\RPCApplauncherPipe_&lt;macId&gt;). Each line
    /// it writes ("Type|...") is queued in CoreViewerPipeMessageQue; after a client leaves, the
    /// server waits for the next one.
    /// </summary>
    public class CoreViewerPipeServer
    {
        public string PipeName;
        private Thread listenThread;

        public void Start()
        {
            listenThread = new Thread(Listen) { IsBackground = true };
            listenThread.Start();
        }

        private void Listen()
        {
            // NamedPipeServerStream takes the bare name, without the \\.\pipe\ prefix.
            string name = PipeName.StartsWith(@"\\.\pipe\") ? PipeName.Substring(9) : PipeName;
            while (true)
            {
                try
                {
                    using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances))
                    {
                        pipeServer.WaitForConnection();
                        Log.WriteLogFile("CoreViewer connected to pipe " + PipeName);
                        using (StreamReader reader = new StreamReader(pipeServer))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (!string.IsNullOrWhiteSpace(line))
                                    CoreViewerPipeMessageQue.GetInstance.EnqueMessage(line.TrimEnd('\0'));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ CoreViewerPipeServer : " + ex.ToString());
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
