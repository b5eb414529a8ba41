/*
 * Connects to a named pipe on the local machine, writes newline-terminated UTF-8 messages to it,
 * and matches incoming JSON lines to waiting callers by their unique_id. CreateClientPipe has to
 * succeed before the other methods are used, because they all share the one namedPipeClient
 * stream. ReceiveAsync runs as a long-lived read loop that fills PipeData. ReceiveData polls that
 * dictionary from another thread and removes the reply it takes, with pipeDataLock guarding every
 * access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObriTo.Common;

namespace ObriTo
{
  public class NamedPipeClient
  {
    /// <summary>
    /// "." names the local machine as the pipe server.
    /// </summary>
    private const string ServerName = ".";
    private NamedPipeClientStream namedPipeClient;
    /// <summary>
    /// Replies not yet claimed, keyed by unique_id; a later reply with the same id replaces an
    /// earlier one.
    /// </summary>
    private Dictionary<string, string> PipeData = new Dictionary<string, string>();
    private readonly object pipeDataLock = new object();

    /// <summary>
    /// Makes up to three attempts, each waiting at most 5000 ms for the server, with 2000 ms pauses
    /// between them; three timeouts take about 5+2+5+2+5 = 19 seconds before false is returned.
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
            namedPipeClient = new NamedPipeClientStream(
                ServerName,
                pipeName,
                PipeDirection.InOut,
                PipeOptions.Asynchronous
            );

            RPCSuiteLog.WriteLogFile($"NamedPipeClient: Created client pipe for server {ServerName} and pipe name {pipeName}");
            // Connect blocks, so it runs on the thread pool to keep this method awaitable; a
            // timeout throws into the catch below, leaving IsConnected false.
            await Task.Run(() => namedPipeClient.Connect(5000));
          }
          catch (Exception ex)
          {
            RPCSuiteLog.WriteLogFile("NamedPipeClient: Exception while connecting to server pipe - " + ex.ToString());
          }

          // Null only when the constructor threw on the first attempt; later, a failed constructor
          // leaves the earlier unconnected stream here, which takes the retry branch.
          if (namedPipeClient != null)
          {
            if (namedPipeClient.IsConnected)
            {
              RPCSuiteLog.WriteLogFile("NamedPipeClient: Successfully connected to server pipe.");
              return true;
            }
            else
            {
              RPCSuiteLog.WriteLogFile("NamedPipeClient: Failed to connect to server pipe.");
              // Pre-increment makes the third failure end the loop without another delay.
              if (++retryCount >= 3)
                break;
              RPCSuiteLog.WriteLogFile("NamedPipeClient: Retrying to connect to server pipe. Attempt " + retryCount);
              await Task.Delay(2000);
            }

          }
          else
          {
            RPCSuiteLog.WriteLogFile("NamedPipeClient: namedPipeClient is null after creation.");
            if (++retryCount >= 3)
              break;
            RPCSuiteLog.WriteLogFile("NamedPipeClient: Retrying to create client pipe. Attempt " + retryCount);
            await Task.Delay(2000);
          }
        }
      }
      catch (Exception ex)
      {
        RPCSuiteLog.WriteLogFile("NamedPipeClient: Exception while creating client pipe - " + ex.ToString());
      }
      return false;
    }

    public async Task SendAsync(string messageToSend)
    {
      // No byte-order mark, so only message bytes go down the pipe.
      UTF8Encoding encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

      // A fresh writer per call with leaveOpen, so disposing it keeps the pipe open; AutoFlush
      // sends the line before disposal.
      using (var clientWriter = new StreamWriter(namedPipeClient, encoding, 65536, leaveOpen: true))
      {
        clientWriter.AutoFlush = true;
        RPCSuiteLog.WriteLogFile("NamedPipeClient: Sending: " + messageToSend);
        await clientWriter.WriteLineAsync(messageToSend);
      }
    }

    /// <summary>
    /// Blocks the calling thread, polling every 2000 ms up to 300 times (about 600 seconds) until
    /// ReceiveAsync stores a reply for unique_id or the pipe disconnects; returns null on timeout,
    /// on disconnect without a reply, or on an exception.
    /// </summary>
    public string ReceiveData(string unique_id)
    {
      try
      {
        int retryCount = 0;
        
        while (!HasReply(unique_id) && IsConnected())
        {
          Thread.Sleep(2000);

          retryCount++;
          if (retryCount >= 300)
          {
            RPCSuiteLog.WriteLogFile($"NamedPipeClient: Retry limit reached while waiting for data with unique_id {unique_id}");
            return null;
          }
        }

        // Checked again because the loop may have ended by disconnection; removing the entry means
        // each reply is returned at most once.
        lock (pipeDataLock)
        {
          if (PipeData.TryGetValue(unique_id, out string data))
          {
            PipeData.Remove(unique_id);
            return data;
          }
        }

        return null;
      }
      catch (Exception ex)
      {
        RPCSuiteLog.WriteLogFile($"NamedPipeClient: Exception while receiving data for unique_id {unique_id} - " + ex.ToString());
        return null;
      }
    }

    private bool HasReply(string unique_id)
    {
      lock (pipeDataLock)
      {
        return PipeData.ContainsKey(unique_id);
      }
    }

    /// <summary>
    /// Must be running for ReceiveData to find any reply; reads until the pipe disconnects.
    /// </summary>
    public async Task ReceiveAsync()
    {
      try
      {
        RPCSuiteLog.WriteLogFile("NamedPipeClient: Starting to receive data from server pipe.");

        using (var clientReader = new StreamReader(namedPipeClient, Encoding.UTF8, false, 65536, leaveOpen: true))
        {
          // One reader for all lines, with leaveOpen, so disposing it does not close the pipe.
          while (IsConnected())
          {
            string readData = await clientReader.ReadLineAsync();
            RPCSuiteLog.WriteLogFile("NamedPipeClient: Received: " + readData);

            try
            {
              // A line that is not valid JSON, gives no object, or has no unique_id throws here
              // and is logged and skipped without ending the loop.
              JsonResultModel jsonResult = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonResultModel>(readData);
              lock (pipeDataLock)
              {
                PipeData[jsonResult.unique_id] = jsonResult.result;
              }
            }
            catch (Exception ex)
            {
              RPCSuiteLog.WriteLogFile("NamedPipeClient: Exception while deserializing received data - " + ex.ToString());
            }
          }
        }

        RPCSuiteLog.WriteLogFile("NamedPipeClient: Stopped receiving data from server pipe.");
      }
      catch (Exception ex)
      {
        RPCSuiteLog.WriteLogFile("NamedPipeClient: Exception while receiving data - " + ex.ToString());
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
        RPCSuiteLog.WriteLogFile("NamedPipeClient: Closing named pipe client.");

        // Close runs only on a connected stream, while Dispose in finally always runs; both
        // swallow errors, so this method does not throw.
        if (namedPipeClient != null && namedPipeClient.IsConnected)
        {
          namedPipeClient.Close();
        }
      }
      catch
      { }
      finally
      {
        try
        {
          namedPipeClient?.Dispose();
        }
        catch { }
      }
    }
  }
}
