using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PerformanceCodec;
using RPCWebOpener;
using WebSocketClient;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Tests
{
    public class ZaldaRioLaunchLinkTests
    {
        [Fact]
        public void LinkFillsTheLaunchArguments()
        {
            CommadLineArgs args = LaunchLink.ParseLink("RemotePC7653:?status:200,username:dXNlcg==,macId:TUFDMQ==,hostDesc:My%20PC,host_os:1,show_key_prompt:1,viewerAccessToken:tok,ruid:UjE=,suid:UzE=");

            Assert.Equal("200", args.status);
            Assert.Equal("dXNlcg==", args.username);
            Assert.Equal("TUFDMQ==", args.macId);
            Assert.Equal("My%20PC", args.hostDesc);
            Assert.Equal("1", args.host_os);
            Assert.Equal("1", args.show_key_prompt);
            Assert.Equal("tok", args.viewerAccessToken);
            // a scheduler host's resource and scheduler ids
            Assert.Equal("UjE=", args.ruid);
            Assert.Equal("UzE=", args.suid);
        }

        [Fact]
        public void LinkValuesAreTakenAsTextWithEmptyPartsSkipped()
        {
            // a quote must not break the JSON the pairs go through; a key without value is empty;
            // an empty pair and an unknown key are ignored
            CommadLineArgs args = LaunchLink.ParseLink("RemotePC7653:?hostDesc:a\"b\\c,isNewUser,,unknownKey:1,proxy:cHJveHk=:443");

            Assert.Equal("a\"b\\c", args.hostDesc);
            Assert.Equal("", args.isNewUser);
            Assert.Equal("cHJveHk=", args.proxy);
            Assert.Null(args.status);
        }

        [Fact]
        public void LinkWithoutQueryIsRefused()
        {
            Assert.Throws<IndexOutOfRangeException>(() => LaunchLink.ParseLink("RemotePC7653:"));
        }

        [Theory]
        [InlineData("ZaldaRio_a1b2c3.exe", "a1b2c3")]
        [InlineData("ZaldaRio.exe", "")]
        [InlineData("ZaldaRio_.exe", "")]
        public void ExeNameGivesTheToken(string exeName, string token)
        {
            Assert.Equal(token, LaunchLink.GetRandomID(exeName));
        }

        [Fact]
        public void HostDescriptionWithSpecialCharactersGoesAsBase64()
        {
            bool isUnicode = false;
            Assert.Equal("My PC-1", ZaldaRio.Utilities.ConvertToBase64("My PC-1", ref isUnicode));
            Assert.False(isUnicode);

            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Büro")), ZaldaRio.Utilities.ConvertToBase64("Büro", ref isUnicode));
            Assert.True(isUnicode);

            bool isPKEmpty = false;
            Assert.Equal("YXxi", ZaldaRio.Utilities.ConvertToBase64ForPK("a|b", ref isPKEmpty));
            Assert.Equal("key1", ZaldaRio.Utilities.ConvertToBase64ForPK("key1", ref isPKEmpty));
            Assert.False(isPKEmpty);
            ZaldaRio.Utilities.ConvertToBase64ForPK("", ref isPKEmpty);
            Assert.True(isPKEmpty);
        }

        [Fact]
        public void PerformanceSettingsKeepWhatEachProgramSavedForTheLaunchersReader()
        {
            string folder = PerformanceCodecJson.SettingsFolder;
            PerformanceCodecJson.SettingsFolder = Path.Combine(Path.GetTempPath(), "zaldario-" + Guid.NewGuid().ToString("N"));
            PerformanceCodecJson json = PerformanceCodecJson.Instance;
            try
            {
                json.JsonForPerformanceCodecSettings(PerformanceCodecJson.SettingsJsonPathOf("M1"));
                // the file-transfer viewer saves the Windows login, then the host-key popup the key
                json.UpdateJsonSettingWinAuth("M1", "ann", "pass word");
                json.UpdateJsonSettingAuthentication(new SessionSettings { machineID = "M1", authentication = new authentication { remember = true, personalKey = json.AESEncrypted("Key4Host") } });
                json.UpdateJsonSettingAuthentication(new SessionSettings { machineID = "M2", authentication = new authentication() });

                SessionSettings saved = json.GetJsonSettingAuthentication("M1");
                Assert.True(saved.authentication.remember);
                Assert.Equal("Key4Host", json.AESDecrypted(saved.authentication.personalKey));
                Assert.Equal("ann", json.AESDecrypted(saved.authentication.userName));
                Assert.Equal("pass word", json.AESDecrypted(saved.authentication.password));
                Assert.Equal("", json.AESDecrypted("not base64"));
                Assert.Equal(new[] { "M1", "M2" }, json.ReadJsonSettingsFile(out bool corrupted).sessionSettings.Select(s => s.machineID).OrderBy(m => m));
                Assert.False(corrupted);

                json.RemoveJsonSettingAuthentication("M1");
                Assert.Null(json.GetJsonSettingAuthentication("M1"));
                Assert.NotNull(json.GetJsonSettingAuthentication("M2"));
            }
            finally
            {
                Directory.Delete(PerformanceCodecJson.SettingsFolder, true);
                PerformanceCodecJson.SettingsFolder = folder;
            }
        }
    }

    public class ZaldaRioLogTests
    {
        [Fact]
        public void LogPastOneMegabyteKeepsItsLastHalfMegabyte()
        {
            string folder = IniFile.Folder;
            IniFile.Folder = Path.Combine(Path.GetTempPath(), "zaldario-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(IniFile.Folder);
            try
            {
                File.WriteAllText(ProductInfo.LogFileName, new string('a', 1024 * 1024) + new string('b', 1024));

                RPCWebOpener.Log.WriteErrorLog("next");

                string log = File.ReadAllText(ProductInfo.LogFileName);
                Assert.Equal(new string('a', 511 * 1024) + new string('b', 1024), log.Substring(0, 512 * 1024));
                Assert.EndsWith("--> next" + Environment.NewLine, log);
                Assert.True(log.Length < 513 * 1024);
            }
            finally
            {
                Directory.Delete(IniFile.Folder, true);
                IniFile.Folder = folder;
            }
        }
    }

    public class ZaldaRioCoreViewerPipeTests
    {
        private static void SendLine(string pipeName, string line)
        {
            // the server listens again only after the last viewer's stream is closed
            Thread.Sleep(300);
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                client.Connect(5000);
                StreamWriter writer = new StreamWriter(client);
                writer.WriteLine(line);
                writer.Flush();
            }
        }

        [Fact]
        public void ViewerLinesAreQueuedFromEachViewerInTurn()
        {
            string pipeName = "RPCApplauncherPipe_" + Guid.NewGuid().ToString("N");
            CoreViewerPipeServer server = new CoreViewerPipeServer { PipeName = @"\\.\pipe\" + pipeName };
            server.Start();
            CoreViewerPipeMessageQue queue = CoreViewerPipeMessageQue.GetInstance;

            SendLine(pipeName, "ShowPrintScreenPopup|MAC1|1|42");
            Assert.True(queue.CoreviewerMsgSemaphore.WaitOne(5000));
            Assert.Equal("ShowPrintScreenPopup|MAC1|1|42", queue.DequeMessage());

            // after a viewer leaves, the server waits for the next one
            SendLine(pipeName, "CoreViewerClosed|MAC1");
            Assert.True(queue.CoreviewerMsgSemaphore.WaitOne(5000));
            Assert.Equal("CoreViewerClosed|MAC1", queue.DequeMessage());
        }
    }

    public class ZaldaRioWebSocketClientTests
    {
        private class BrokerBehavior : WebSocketBehavior
        {
            public static ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
            public static ManualResetEventSlim Closed = new ManualResetEventSlim();

            protected override void OnOpen()
            {
                Send("{\"type\":\"hello\"}");
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                Received.Enqueue(e.Data);
                if (e.Data == "drop")
                    Send("{\"error_code\":\"404\"}");
                if (e.Data == "details")
                    Send("{\"host_details\":{\"macId\":\"M1\"}}");
            }

            protected override void OnClose(CloseEventArgs e)
            {
                Closed.Set();
            }
        }

        private static WebSocketServer StartBroker(out string url)
        {
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            WebSocketServer server = new WebSocketServer(IPAddress.Loopback, port);
            server.AddWebSocketService<BrokerBehavior>("/proxy/remotehosts");
            server.Start();
            url = "ws://127.0.0.1:" + port + "/proxy/remotehosts?username=u&action=connect";
            return server;
        }

        [Fact]
        public void TextGoesBothWaysAndCloseReachesTheBroker()
        {
            WebSocketServer server = StartBroker(out string url);
            try
            {
                BrokerBehavior.Closed.Reset();
                // the launcher passes empty proxy settings
                RPCWebSocketClient client = new RPCWebSocketClient(url, string.Empty, string.Empty, string.Empty);
                Assert.True(client.isConnected);

                Assert.Equal("{\"type\":\"hello\"}", client.RecieveDataAsString());
                Assert.True(client.SendData("{\"message_type\":\"MESSAGE_TO\"}"));
                Assert.False(client.SendData((string)null));
                SpinWait.SpinUntil(() => System.Linq.Enumerable.Contains(BrokerBehavior.Received, "{\"message_type\":\"MESSAGE_TO\"}"), 5000);
                Assert.Contains("{\"message_type\":\"MESSAGE_TO\"}", BrokerBehavior.Received);

                client.CloseConnection();
                Assert.False(client.isConnected);
                Assert.True(BrokerBehavior.Closed.Wait(5000));
                Assert.Equal("ConnectionClosed", client.RecieveDataAsString());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void BrokerClientAlsoReceivesHostDetails()
        {
            WebSocketServer server = StartBroker(out string url);
            try
            {
                RPCWebSocketClient broker = new RPCWebSocketClient(url, null, null, null, true, 5000);
                Assert.Equal("{\"type\":\"hello\"}", broker.ReceiveDataForBroker());
                broker.SendData("details");
                Assert.Equal("{\"host_details\":{\"macId\":\"M1\"}}", broker.ReceiveDataForBroker());
                broker.CloseConnection();
                Assert.Equal("", broker.ReceiveDataForBroker());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void BrokerNotFoundReplyDisconnects()
        {
            WebSocketServer server = StartBroker(out string url);
            try
            {
                RPCWebSocketClient client = new RPCWebSocketClient(url, null, null, null);
                ManualResetEventSlim disconnected = new ManualResetEventSlim();
                client.onDisconnected += (s, e) => disconnected.Set();
                client.RecieveDataAsString();

                client.SendData("drop");

                Assert.True(disconnected.Wait(5000));
                Assert.False(client.isConnected);
                client.CloseConnection();
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
