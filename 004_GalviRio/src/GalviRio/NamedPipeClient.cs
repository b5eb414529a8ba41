/*
 * Connects to a named pipe on the local machine and exchanges newline-delimited messages with the
 * server at the other end. CreateClientPipe must succeed first, because every other member works
 * on the stream it stores. SendAsync writes one line per message. ReceiveAsync runs as a
 * long-lived loop that parses each reply line as JSON and files its result under its unique_id in
 * a shared dictionary. ReceiveData blocks its caller, polling that dictionary until the matching
 * reply arrives, and hands each reply out once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace GalviRio
{
    public class NamedPipeClient
    {
        /// <summary>
        /// Holds replies not yet claimed, keyed by unique_id. The reader loop writes it while
        /// waiting callers on other threads read and remove entries, so every access goes through
        /// pipeDataLock.
        /// </summary>
        private Dictionary<string, string> PipeData = new Dictionary<string, string>();
        private readonly object pipeDataLock = new object();
        private const string ServerName = ".";
        private NamedPipeClientStream namedPipeClient;

        /// <summary>
        /// Makes up to three connection attempts and returns true on the first connected stream, or
        /// false once all fail. With a 5 second connect timeout and 2 second pauses between
        /// attempts, the worst case is about 3 × 5 + 2 × 2 = 19 seconds.
        /// </summary>
        public async Task<bool> CreateClientPipe(string pipeName)
        {
            try
            {
                int retryCount = 0;
                while (true)
                {
                    try
                    {
                        namedPipeClient = new NamedPipeClientStream(ServerName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                        Log.WriteLogFile("NamedPipeClient: Created client pipe for server " + ServerName + " and pipe name " + pipeName);
                        // Connect blocks, so it runs on a pool thread. A timeout or missing server
                        // throws, which is logged below, and IsConnected stays false so the retry
                        // path runs.
                        await Task.Run(() => namedPipeClient.Connect(5000)); // Attempt to connect with a timeout of 5000 ms (5 seconds)
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("NamedPipeClient: Exception while connecting to server pipe - " + ex.ToString());
                    }

                    if (namedPipeClient != null)
                    {
                        if (namedPipeClient.IsConnected)
                        {
                            Log.WriteLogFile("NamedPipeClient: Successfully connected to server pipe.");
                            return true;
                        }
                        else
                        {
                            Log.WriteLogFile("NamedPipeClient: Failed to connect to server pipe.");
                            retryCount++;
                            if (retryCount >= 3)
                            {
                                break;
                            }
                            Log.WriteLogFile("NamedPipeClient: Retrying to connect to server pipe. Attempt " + retryCount);
                            await Task.Delay(2000); // Wait before retrying
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("NamedPipeClient: namedPipeClient is null after creation.");
                        retryCount++;
                        if (retryCount >= 3)
                        {
                            break;
                        }
                        Log.WriteLogFile("NamedPipeClient: Retrying to create client pipe. Attempt " + retryCount);
                        await Task.Delay(2000); // Wait before retrying
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("NamedPipeClient: Exception while creating client pipe - " + ex.ToString());
            }
            return false;
        }

        public async Task SendAsync(string messageToSend)
        {
            UTF8Encoding encoder = new UTF8Encoding(false); // BOM is not needed to be sent
            // leaveOpen is true, so disposing the writer after each message leaves the shared pipe
            // open for later sends and for the reader loop.
            using (StreamWriter writer = new StreamWriter(namedPipeClient, encoder, 65536, true))
            {
                writer.AutoFlush = true;
                Log.WriteLogFile("NamedPipeClient: Sending: " + messageToSend);
                // A newline ends each message, the same framing ReceiveAsync expects for replies.
                await writer.WriteLineAsync(messageToSend);
            }
        }

        /// <summary>
        /// Returns the stored reply, or null when the pipe drops without one, the wait runs out or
        /// an exception occurs. Polling every 2 seconds for at most 300 rounds gives a limit of 2 ×
        /// 300 = 600 seconds, and the calling thread is blocked throughout.
        /// </summary>
        public string ReceiveData(string unique_id)
        {
            try
            {
                int iterationCount = 0;
                while (!HasReply(unique_id) && IsConnected())
                {
                    System.Threading.Thread.Sleep(2000);
                    iterationCount++;
                    if (iterationCount >= 300)
                    {
                        Log.WriteLogFile("NamedPipeClient: Retry limit reached while waiting for data with unique_id " + unique_id);
                        return null;
                    }
                }

                // The dictionary is checked again after the loop, so a reply that arrived just
                // before the pipe dropped is still returned.
                lock (pipeDataLock)
                {
                    if (PipeData.TryGetValue(unique_id, out string resultData))
                    {
                        // Removing the entry hands each reply out once; a second call with the
                        // same id waits again.
                        PipeData.Remove(unique_id);
                        return resultData;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("NamedPipeClient: Exception while receiving data for unique_id " + unique_id + " - " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// ReceiveData only sees replies that this loop has stored, so the loop has to be running
        /// while callers wait.
        /// </summary>
        public async Task ReceiveAsync()
        {
            try
            {
                Log.WriteLogFile("NamedPipeClient: Starting to receive data from server pipe.");

                using (var reader = new StreamReader(namedPipeClient, Encoding.UTF8, false, 65536, true))
                {
                    while (IsConnected())
                    {
                        string jsonString = await reader.ReadLineAsync();
                        Log.WriteLogFile("NamedPipeClient: Received: " + jsonString);
                        // Deserialize the JSON string to extract the data

                        try
                        {
                            // A line that cannot be parsed is logged and skipped without ending
                            // the loop.
                            JsonResultModel resultModel = JsonConvert.DeserializeObject<JsonResultModel>(jsonString);

                            lock (pipeDataLock)
                            {
                                // Indexer assignment overwrites, so a second reply for an
                                // unclaimed id replaces the first.
                                PipeData[resultModel.unique_id] = resultModel.result;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("NamedPipeClient: Exception while deserializing received data - " + ex.ToString());
                        }
                    }
                }
                Log.WriteLogFile("NamedPipeClient: Stopped receiving data from server pipe.");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("NamedPipeClient: Exception while receiving data - " + ex.ToString());
            }
        }

        private bool HasReply(string unique_id)
        {
            lock (pipeDataLock)
            {
                return PipeData.ContainsKey(unique_id);
            }
        }

        public bool IsConnected()
        {
            return namedPipeClient != null && namedPipeClient.IsConnected;
        }

        public void Close()
        {
            try
            {
                Log.WriteLogFile("NamedPipeClient: Closing named pipe client.");
                // Close is attempted only on a connected stream, but Dispose in finally runs
                // either way, and both swallow exceptions so shutdown cannot throw.
                if (namedPipeClient != null && namedPipeClient.IsConnected)
                {
                    namedPipeClient.Close();
                }
            }
            catch { }
            finally
            {
                try
                {
                    if (namedPipeClient != null) namedPipeClient.Dispose();
                }
                catch { }
            }
        }
    }
}
