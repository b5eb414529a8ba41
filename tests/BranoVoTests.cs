/*
 * Tests the host-side helpers: zlib compression round trips, the gzipped JSON folder listing, the
 * key check that decides which opcodes are served, and the byte channels over plain sockets and a
 * WebSocket relay. The socket tests build loopback pairs on ports the OS picks by binding port 0.
 * The host end of each pair is registered in the SocketCommunication singleton under a channel
 * number, and the test then works through that number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BranoVo;
using Newtonsoft.Json;
using RPCViewerDnDUtility.CommonClasses;
using Xunit;

namespace Tests
{
    public class BranoVoCompressionTests
    {
        [Fact]
        public void CompressData_RoundTripsThroughUncompressData_AsAZlibStream()
        {
            var helper = new CompressionHelper();
            byte[] original = Encoding.UTF8.GetBytes(new string('a', 5000) + "chunk of a transferred file");

            byte[] compressed = helper.CompressData(original);

            // 0x78 is the first byte of a standard zlib header. This shows the output is
            // zlib-wrapped rather than raw deflate or gzip. The 5000 repeated 'a's make sure the
            // output is shorter than the input.
            Assert.Equal(0x78, compressed[0]);
            Assert.True(compressed.Length < original.Length);
            Assert.Equal(original, helper.UncompressData(compressed));
        }

        [Fact]
        public void UncompressData_GivesNullForNullAndEmptyForEmptyCompressedData()
        {
            var helper = new CompressionHelper();

            Assert.Null(helper.UncompressData(null));
            // Null input gives null. An empty input still compresses to a non-empty zlib stream,
            // and that stream decompresses back to zero bytes.
            Assert.Empty(helper.UncompressData(helper.CompressData(new byte[0])));
        }
    }

    public class BranoVoListingTests
    {
        [Fact]
        public void FolderListingJson_GivesFoldersThenFiles_InTheFieldsTheViewerReads()
        {
            string folder = Path.Combine(Path.GetTempPath(), "branovo-listing-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "b.txt"), "abc");
            // An ordinal sort and a case-insensitive sort both put "A.txt" (65) before "b.txt"
            // (98). So the expected order only fixes folders before files and this one pair.
            File.WriteAllText(Path.Combine(folder, "A.txt"), "");
            try
            {
                // What opcode 238 sends: the JSON array, gzipped.
                byte[] zipped = HostFolderListing.Zip(JsonConvert.SerializeObject(HostFolderListing.GetItems(folder, 1)));

                string json;
                // Reading through GZipStream shows the listing is gzip. That differs from the zlib
                // format CompressionHelper produces.
                using (var reader = new StreamReader(new GZipStream(new MemoryStream(zipped), CompressionMode.Decompress)))
                    json = reader.ReadToEnd();
                var items = JsonConvert.DeserializeObject<List<HostFileDetails>>(json);
                Assert.Equal(new[] { "sub", "A.txt", "b.txt" }, items.ConvertAll(i => i.m_name).ToArray());
                Assert.Equal(new[] { true, false, false }, items.ConvertAll(i => i.isDirectory).ToArray());
                // m_size is text holding the byte count, and "abc" is 3 bytes.
                Assert.Equal("3", items[2].m_size);
                Assert.Equal(Path.Combine(folder, "b.txt"), items[2].m_FullPath);
                // Both times are compared in the "s" format, so only whole seconds have to match
                // between the file system and the JSON time text.
                Assert.Equal(File.GetLastWriteTime(Path.Combine(folder, "b.txt")).ToString("s"), Convert.ToDateTime(items[2].c_time).ToString("s"));
                // A folder that does not exist throws DirectoryNotFoundException rather than
                // giving an empty list.
                Assert.Throws<DirectoryNotFoundException>(() => HostFolderListing.GetItems(Path.Combine(folder, "gone"), 1));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TopLevelListing_IsTheReadyDrives()
        {
            Assert.True(HostFolderListing.IsTopLevel("Computer\\"));
            Assert.True(HostFolderListing.IsTopLevel("\\"));
            Assert.False(HostFolderListing.IsTopLevel("C:\\"));
            // Assert.All passes on an empty list as well, so a machine with no ready drives still
            // passes. Each drive that is listed must be a directory with a drive type.
            Assert.All(HostFolderListing.GetItems("\\", 1), item => Assert.True(item.isDirectory && !string.IsNullOrEmpty(item.driveType)));
        }
    }

    public class BranoVoHostKeyTests
    {
        [Fact]
        public void SuiteCommandLineIsServedOnlyAfterAValidKey_AndARefusedKeyStopsTransfers()
        {
            Assert.True(HostKeyCheck.IsValid("s3cr", "s3cr", "", "anna@example.com"));
            Assert.True(HostKeyCheck.IsValid(Convert.ToBase64String(Encoding.UTF8.GetBytes("k\u00e9y!")), "k\u00e9y!", "", "anna"));
            Assert.True(HostKeyCheck.IsValid("anna", "", "", "anna@example.com"));
            Assert.False(HostKeyCheck.IsValid("wrong", "s3cr", "", "anna@example.com"));

            // With a first argument of 4, the key is required for product "RPC". It is not
            // required for "Helpdesk", nor for "RPC" with a first argument of 2.
            bool suite = HostKeyCheck.IsRequired(4, "RPC");
            Assert.True(suite);
            Assert.False(HostKeyCheck.IsRequired(4, "Helpdesk"));
            Assert.False(HostKeyCheck.IsRequired(2, "RPC"));
            // When the key is required, 222 and 223 pass whether the key is unanswered or refused.
            // 238 is held back while the key is unanswered, and 16 passes once the key is
            // accepted. When the key is not required, 16 with a refused key fails, while 21 with
            // no answer passes.
            Assert.True(HostKeyCheck.Allows(222, null, suite));
            Assert.True(HostKeyCheck.Allows(223, false, suite));
            Assert.False(HostKeyCheck.Allows(238, null, suite));
            Assert.False(HostKeyCheck.Allows(16, false, false));
            Assert.True(HostKeyCheck.Allows(16, true, suite));
            Assert.True(HostKeyCheck.Allows(21, null, false));
        }
    }

    public class BranoVoSocketTests
    {
        // The host end is registered in SocketCommunication as channel con; the viewer end is returned.
        private static Socket ConnectChannel(int con)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var viewer = new TcpClient();
            viewer.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            // The host end of the connection is registered under con. The listener is then stopped
            // because only this one connection is needed.
            SocketCommunication.GetInstance.SetSocketObject(listener.AcceptSocket(), con);
            listener.Stop();
            // A 5-second receive timeout makes a stuck test fail instead of blocking.
            viewer.Client.ReceiveTimeout = 5000;
            return viewer.Client;
        }

        [Fact]
        public void ChannelConnect_RetriesUntilTheViewerListens_AndGivesUpAfterTheLastAttempt()
        {
            // The probe frees the port it was given, so nothing listens there and every attempt is
            // refused. ConnectWithRetry therefore rethrows the SocketException.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var viewerEnd = (IPEndPoint)probe.LocalEndpoint;
            probe.Stop();
            Assert.Throws<SocketException>(() => SocketCommunication.ConnectWithRetry(viewerEnd, 2, 50));

            var listener = new TcpListener(viewerEnd);
            // The listener starts 300 ms late on that same endpoint. The first attempts are
            // refused, and only a later retry connects.
            var lateListen = new System.Threading.Thread(() => { System.Threading.Thread.Sleep(300); listener.Start(); });
            lateListen.Start();
            using (Socket channel = SocketCommunication.ConnectWithRetry(viewerEnd, 20, 100))
                Assert.True(channel.Connected);
            listener.Stop();
        }

        [Fact]
        public void Receive_AssemblesAFrameSentInPieces_AndFailsWhenThePeerCloses()
        {
            Socket viewer = ConnectChannel(90);
            byte[] frame = BitConverter.GetBytes(0x01020304);
            // Sending one byte and then three forces Receive to keep reading until all 4 bytes
            // arrive. On a little-endian machine these are 04 03 02 01.
            viewer.Send(frame, 0, 1, SocketFlags.None);
            viewer.Send(frame, 1, 3, SocketFlags.None);
            byte[] received = new byte[4];
            SocketCommunication.GetInstance.Receive(ref received, 4, 2000, 90);
            Assert.Equal(0x01020304, BitConverter.ToInt32(received, 0));

            viewer.Close();
            // Once the viewer end has closed, the read fails with a SocketException instead of
            // returning fewer bytes.
            Assert.Throws<SocketException>(() => SocketCommunication.GetInstance.Receive(ref received, 1, 2000, 90));
        }

        private class RelayPeer : WebSocketSharp.Server.WebSocketBehavior
        {
            protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
            {
                // The peer splits what it got into two binary messages and then adds a string-channel message.
                Send(new[] { e.RawData[0], e.RawData[1] });
                Send(new[] { e.RawData[2] });
                Send("{\"protocol\":45,\"con\":0}");
            }
        }

        [Fact]
        public void RelayClient_ReadsTheByteStreamAcrossMessages_AndKeepsTextForTheStringChannel()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Loopback, port, false);
            server.AddWebSocketService<RelayPeer>("/proxy/connect");
            server.Start();
            try
            {
                // The client connects in the background, so the loop polls isConnected for up to
                // 50 × 100 ms = 5 s.
                var client = new RPCNinjaWebSocketClient("ws://127.0.0.1:" + port + "/proxy/connect", "", "", "", 0);
                for (int wait = 0; !client.isConnected && wait < 50; wait++)
                    System.Threading.Thread.Sleep(100);
                Assert.True(client.isConnected);

                // A count of 3 sends only 7, 8, 9. The peer returns them as two messages (7, 8 and
                // 9), and ReceiveData joins both to fill 3 bytes. The text message is kept apart
                // for RecieveDataAsString.
                client.SendData(new byte[] { 7, 8, 9, 10 }, 3);
                byte[] received = new byte[3];
                client.ReceiveData(ref received, 3, 5000);
                Assert.Equal(new byte[] { 7, 8, 9 }, received);
                Assert.Contains("\"protocol\":45", client.RecieveDataAsString(5000));

                client.CloseConnection();
                Assert.False(client.isConnected);
                // A lost relay fails as a LAN socket does, so the transfer's reconnection and resume run.
                Assert.Throws<SocketException>(() => client.ReceiveData(ref received, 1, 500));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
