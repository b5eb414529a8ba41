/*
 * Keeps a connection to a named pipe on the local machine, passing each non-blank line it reads to
 * the main UI and letting other code write lines back over the same connection.
 * StartAccessDetailPipeClient starts a background thread running ReadPipe. ReadPipe connects,
 * publishes the writer, reads until the stream ends or throws, then clears the writer, waits a
 * second and connects again, without end. WriteAccesspipe uses whatever writer the read thread
 * last published, so a write made before a connection or during a reconnect is logged and dropped.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Client of the performance host service's notification pipes (AcessNotificationPipe,
    /// AcessDetailsNotificationPipe): each line read ("type|machineName|viewerId|viewerName") goes to
    /// OnPipeMessageReceivedFromPerformanceService; the client reconnects when the service drops it.
    /// </summary>
    public class RPCAcessDetailsNotificationPipe
    {
        /// <summary>
        /// The read thread replaces pipe and writer on every reconnect, while WriteAccesspipe reads
        /// writer from other threads with no lock.
        /// </summary>
        private NamedPipeClientStream pipe;
        private StreamWriter writer;
        private Thread readThread;

        public void StartAccessDetailPipeClient(string pipeName)
        {
            // While the thread is alive, later calls return even if they pass another pipe name,
            // so one instance serves one pipe.
            if (readThread != null && readThread.IsAlive)
                return;
            readThread = new Thread(() => ReadPipe(pipeName)) { IsBackground = true };
            readThread.Start();
        }

        private void ReadPipe(string pipeName)
        {
            while (true)
            {
                try
                {
                    using (pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                    {
                        // Connect with no timeout blocks until the server side of the pipe exists.
                        pipe.Connect();
                        // AutoFlush sends each WriteLine to the server at once, with no explicit
                        // Flush.
                        writer = new StreamWriter(pipe) { AutoFlush = true };
                        using (StreamReader reader = new StreamReader(pipe))
                        {
                            string line;
                            // ReadLine returns null when the server closes its end, which ends the
                            // loop and leads to the reconnect below.
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (!string.IsNullOrWhiteSpace(line))
                                    RemotePCMainUI.GetInstance.OnPipeMessageReceivedFromPerformanceService(pipeName, line);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ RPCAcessDetailsNotificationPipe " + pipeName + " [" + ex.Message + "]");
                }
                // Cleared so that WriteAccesspipe drops messages instead of writing to the
                // disposed stream.
                writer = null;
                // The one-second pause stops a missing or failing server from turning the loop
                // into a busy spin.
                Thread.Sleep(1000);
            }
        }

        /// <summary>Writes one message line; commandId is logged with it.</summary>
        public void WriteAccesspipe(string message, int commandId)
        {
            try
            {
                if (writer == null)
                {
                    Log.WriteLogFile("Access pipe not connected, dropping [" + commandId + "]");
                    return;
                }
                writer.WriteLine(message);
                Log.WriteLogFile("Access pipe written [" + commandId + "] : " + message);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ WriteAccesspipe [" + ex.Message + "]");
            }
        }
    }
}
