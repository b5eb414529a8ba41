using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using FileBrowser.cs;

namespace BranoVo
{
    /// <summary>
    /// The command-line terminal on the host: a cmd.exe whose output goes to the viewer. The
    /// viewer sends a tag byte, then for most tags a length and a payload: 222 the host key
    /// (answered 0 when valid, 2 when not), 223 its protocol and 94 its version (4 bytes each,
    /// answered as the file-transfer host does), 224 its OS type (1 byte, answered with this
    /// host's), 239 its OS version (1 byte), 90 its name (length in network byte order), 1 start,
    /// 2 a command line, 101 raw input, 3 cancel
    /// (ends the running command), 116 a resize "cols,rows,seq" (answered 117 with seq), 47
    /// close. The host sends 113 with output, 114 when the shell has exited, 115 when the viewer
    /// closed.
    /// </summary>
    public class CommandLineHost
    {
        private const byte CMD_START = 1;
        private const byte CMD_COMMAND = 2;
        private const byte CMD_CANCEL = 3;
        private const byte CMD_INPUT = 101;
        private const byte CMD_RESIZE = 116;
        private const byte CMD_AUTH = 222;
        private const byte CMD_PROTOCOL = 223;
        private const byte CMD_VERSION = 94;
        private const byte CMD_OS_TYPE = 224;
        private const byte CMD_OS_VERSION = 239;
        private const byte CMD_VIEWER_NAME = 90;
        private const byte CMD_CLOSE = 47;
        private const byte CMD_OUTPUT = 113;
        private const byte CMD_SESSION_ENDED = 114;
        private const byte CMD_SCREEN_DISCONNECTED = 115;
        private const byte CMD_RESIZE_ACK = 117;

        private Process shell;
        private Thread receiveThread;
        private readonly object sendLock = new object();
        /// <summary>The last tag-222 result: null before any key.</summary>
        private bool? keyValid;

        public void StartCommandLine(FileTransferHostUI hostUI, string connectionKind)
        {
            RPCFTLog.WriteLogFile("Command line host start over " + connectionKind);
            receiveThread = new Thread(ReceiveCommands);
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        private void ReceiveCommands()
        {
            try
            {
                while (true)
                {
                    byte[] tag = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref tag, 1, -1, 0, false);
                    if (!HostKeyCheck.Allows(tag[0], keyValid, HostKeyCheck.IsRequired(App.connType, App.Productname)) && tag[0] != CMD_OS_VERSION && tag[0] != CMD_VIEWER_NAME)
                    {
                        RPCFTLog.WriteLogFile("Command line tag " + tag[0].ToString() + " refused without a valid host key");
                        Environment.Exit(0);
                    }
                    switch (tag[0])
                    {
                        case CMD_AUTH:
                            string key = Encoding.UTF8.GetString(ReadPayload());
                            keyValid = HostKeyCheck.IsValid(key, App.hostkey, App.althostkey, App.username);
                            SendStatus(keyValid == true ? 0 : 2);
                            break;
                        case CMD_PROTOCOL:
                            SendStatus(ReadInt() >= 1 ? 1 : 0);
                            break;
                        case CMD_VERSION:
                            App.m_iFTViewerVersion = ReadInt();
                            SendStatus(FileTransferHostUI.HOST_FT_VERSION);
                            break;
                        case CMD_OS_TYPE:
                            SocketCommunication.GetInstance.Receive(ref tag, 1, 0, 0, false);
                            SendTag(FileTransferHostUI.HOST_OS_TYPE);
                            break;
                        case CMD_OS_VERSION:
                            SocketCommunication.GetInstance.Receive(ref tag, 1, 0, 0, false);
                            break;
                        case CMD_VIEWER_NAME:
                            byte[] name = new byte[System.Net.IPAddress.NetworkToHostOrder(ReadInt())];
                            SocketCommunication.GetInstance.Receive(ref name, name.Length, 0, 0, false);
                            RPCFTLog.WriteLogFile("Command line viewer : " + Encoding.UTF8.GetString(name));
                            break;
                        case CMD_START:
                            StartShell();
                            break;
                        case CMD_COMMAND:
                            WriteToShell(Encoding.UTF8.GetString(ReadPayload()) + "\r\n");
                            break;
                        case CMD_INPUT:
                            WriteToShell(Encoding.UTF8.GetString(ReadPayload()));
                            break;
                        case CMD_CANCEL:
                            ReadPayload();
                            RPCFTLog.WriteLogFile("Command line cancel");
                            StopShell();
                            StartShell();
                            break;
                        case CMD_RESIZE:
                            string[] resize = Encoding.UTF8.GetString(ReadPayload()).Split(',');
                            if (resize.Length == 3)
                                SendFrame(CMD_RESIZE_ACK, Encoding.UTF8.GetBytes(resize[2].Trim()));
                            break;
                        case CMD_CLOSE:
                            RPCFTLog.WriteLogFile("Command line closed by viewer");
                            StopShell();
                            SendTag(CMD_SCREEN_DISCONNECTED);
                            Environment.Exit(0);
                            break;
                        default:
                            RPCFTLog.WriteLogFile("Unknown command line message : " + tag[0].ToString());
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CommandLineHost.ReceiveCommands : " + ex.ToString());
                StopShell();
                Environment.Exit(0);
            }
        }

        private void StartShell()
        {
            if (shell != null && !shell.HasExited)
                return;
            ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
            };
            shell = Process.Start(startInfo);
            Process started = shell;
            StartPump(started.StandardOutput.BaseStream);
            StartPump(started.StandardError.BaseStream);
            started.EnableRaisingEvents = true;
            started.Exited += (sender, e) =>
            {
                if (shell == started)
                {
                    RPCFTLog.WriteLogFile("Command line shell exited");
                    SendTag(CMD_SESSION_ENDED);
                }
            };
        }

        private void StartPump(Stream output)
        {
            Thread pump = new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                try
                {
                    int count;
                    while ((count = output.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] chunk = new byte[count];
                        Buffer.BlockCopy(buffer, 0, chunk, 0, count);
                        SendFrame(CMD_OUTPUT, chunk);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Command line output ended : " + ex.Message);
                }
            });
            pump.IsBackground = true;
            pump.Start();
        }

        private void WriteToShell(string text)
        {
            if (shell == null || shell.HasExited)
                StartShell();
            shell.StandardInput.Write(text);
            shell.StandardInput.Flush();
        }

        private void StopShell()
        {
            try
            {
                Process running = shell;
                shell = null;
                if (running != null && !running.HasExited)
                    running.Kill();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StopShell : " + ex.Message);
            }
        }

        private static int ReadInt()
        {
            byte[] buffer = new byte[4];
            SocketCommunication.GetInstance.Receive(ref buffer, 4, 0, 0, false);
            return BitConverter.ToInt32(buffer, 0);
        }

        private byte[] ReadPayload()
        {
            int length = ReadInt();
            byte[] payload = new byte[Math.Max(0, length)];
            if (length > 0)
                SocketCommunication.GetInstance.Receive(ref payload, length, 0, 0, false);
            return payload;
        }

        private void SendStatus(int status)
        {
            lock (sendLock)
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(status), 4, 0, false);
        }

        private void SendTag(byte tag)
        {
            try
            {
                lock (sendLock)
                    SocketCommunication.GetInstance.Send(new byte[] { tag }, 1, 0, false);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CommandLineHost.SendTag : " + ex.Message);
            }
        }

        private void SendFrame(byte tag, byte[] payload)
        {
            lock (sendLock)
            {
                SocketCommunication.GetInstance.Send(new byte[] { tag }, 1, 0, false);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(payload.Length), 4, 0, false);
                SocketCommunication.GetInstance.Send(payload, payload.Length, 0, false);
            }
        }
    }
}
