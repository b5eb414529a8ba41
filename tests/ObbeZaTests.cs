/*
 * Tests for the ObbeZa viewer's file-transfer pieces: SocketCommunication and FileTransferProtocol
 * framing over a loopback socket pair, the marshalled listing struct shared with the host side,
 * upload and download path mapping, the overwrite prompt, the transfer queue and the settings
 * helpers. The socket tests rely on xUnit building a new class instance, and so a new connected
 * pair, for every test. The viewer end is registered in the singleton before each test body runs.
 * The queue and the product type are static, so tests that touch them drain or restore what they
 * use.
 */
extern alias ObbeZaViewer;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using ObbeZaViewer::ObbeZa;
using RPCViewerDnDUtility.CommonClasses;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The viewer side of the file-transfer stream: ObbeZa listens on the LAN, the host (BranoVo)
    /// connects, and both frame opcodes, lengths, strings and chunks through SocketCommunication.
    /// </summary>
    public class ObbeZaSocketCommunicationTests : IDisposable
    {
        /// <summary>
        /// Listens on an ephemeral loopback port and accepts the single connection made in the
        /// constructor.
        /// </summary>
        readonly TcpListener listener;
        readonly Socket hostSide;
        readonly Socket viewerSide;

        public ObbeZaSocketCommunicationTests()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            hostSide = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Connecting before AcceptSocket works because the pending connection waits in the
            // listener's backlog.
            hostSide.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            viewerSide = listener.AcceptSocket();
            // The sends in these tests go out through the viewer end registered here, and the host
            // end reads them back with ReadExactly.
            SocketCommunication.GetInstance.SetSocketObject(viewerSide);
        }

        public void Dispose()
        {
            // Closing both ends and stopping the listener frees the port before the next test
            // creates its own pair.
            hostSide.Close();
            viewerSide.Close();
            listener.Stop();
        }

        /// <summary>
        /// Receive may return fewer bytes than asked for, so it is called again until len bytes
        /// have arrived.
        /// </summary>
        static byte[] ReadExactly(Socket socket, int len)
        {
            byte[] data = new byte[len];
            int got = 0;
            while (got < len)
                got += socket.Receive(data, got, len - got, SocketFlags.None);
            return data;
        }

        [Fact]
        public void VersionOpcodeAndLengthPrefixedNameReachTheHostInOrder()
        {
            byte[] name = Encoding.UTF8.GetBytes("viewer-ä");
            // The host reads each send back in the same order: an opcode, a four-byte int, another
            // opcode, a four-byte length and then the name bytes.
            SocketCommunication.GetInstance.Send(new byte[] { 0x5E }, 1);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(23), 4, 0, false);
            SocketCommunication.GetInstance.Send(new byte[] { 90 }, 1);
            // The length is the UTF-8 byte count, which is 9 for "viewer-ä" because ä takes two
            // bytes, not the 8 characters.
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(name.Length), 4);
            SocketCommunication.GetInstance.Send(name, name.Length, 0, false);

            Assert.Equal(0x5E, ReadExactly(hostSide, 1)[0]);
            Assert.Equal(23, BitConverter.ToInt32(ReadExactly(hostSide, 4), 0));
            Assert.Equal(90, ReadExactly(hostSide, 1)[0]);
            int len = BitConverter.ToInt32(ReadExactly(hostSide, 4), 0);
            // BitConverter uses the same machine byte order on both ends, so each int read back
            // equals the int sent.
            Assert.Equal("viewer-ä", Encoding.UTF8.GetString(ReadExactly(hostSide, len)));
        }

        [Fact]
        public void FileChunksRoundTripCompressedEncryptedAndPlainUpToTheEndMarker()
        {
            // The host end is registered under id 5. The receive calls below pass 5 and read from
            // it, while the sends pass 0.
            SocketCommunication.GetInstance.SetSocketObject(hostSide, 5);
            // The 5003 bytes of one repeated letter compress well, and this chunk is sent with the
            // compress flag and the AES cipher.
            byte[] text = Encoding.ASCII.GetBytes(new string('a', 5000) + "end");
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
            var cipher = new AESEncryptionTool("0123456789abcdef0123456789abcdef", "fedcba9876543210");
            FileTransferProtocol.SendChunk(text, text.Length, true, cipher, 0, false);
            // Only the first 5 of the 7 bytes are sent, uncompressed and with no cipher.
            FileTransferProtocol.SendChunk(jpeg, 5, false, null, 0, false);
            // A zero length is the end marker that follows the last chunk.
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);

            int length = FileTransferProtocol.ReceiveInt(5, false);
            // Each chunk is read as a length followed by the payload, which comes back as the
            // original bytes.
            Assert.Equal(text, FileTransferProtocol.ReceiveChunk(length, cipher, 5, false));
            length = FileTransferProtocol.ReceiveInt(5, false);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1 }, FileTransferProtocol.ReceiveChunk(length, null, 5, false));
            Assert.Equal(0, FileTransferProtocol.ReceiveInt(5, false));
        }

        [Fact]
        public void ReceiveFailsOnTimeoutAndWhenTheHostCloses()
        {
            byte[] ack = new byte[4];
            // With 200 as the timeout and no data, Receive throws instead of returning a short
            // buffer, and the connection is still reported as up afterwards.
            Assert.Throws<SocketException>(() => SocketCommunication.GetInstance.Receive(ref ack, 4, 200));
            Assert.True(SocketCommunication.GetInstance.CheckIfLanSock1Connected());

            hostSide.Send(new byte[] { 1, 2 });
            hostSide.Shutdown(SocketShutdown.Both);
            // Two bytes arrive and then the host shuts down, so waiting for four throws instead of
            // returning the partial two.
            Assert.Throws<SocketException>(() => SocketCommunication.GetInstance.Receive(ref ack, 4, -1));
        }
    }

    public class ObbeZaListingWireTests
    {
        [Fact]
        public void HostListingEntriesUnpackInTheViewersLayoutWithTheSameNodeTypes()
        {
            // The host side's DRIVE constant is used as the viewer's node type, so both assemblies
            // must agree on its value.
            var entry = new HtoVStruct { nType = BranoVo.HostFolderListing.DRIVE, m_name = "C:", lsize = "0", m_lmd = "", m_FullPath = @"C:\" };
            // 792 bytes is the struct's marshalled size, which is checked just below.
            IntPtr packed = Marshal.AllocHGlobal(792);
            try
            {
                Marshal.StructureToPtr(entry, packed, false);
                Assert.Equal(792, Marshal.SizeOf(typeof(HtoVStruct)));
                // Packing and unpacking keep nType and the full path, so the layout round-trips.
                var viewer = (HtoVStruct)Marshal.PtrToStructure(packed, typeof(HtoVStruct));
                Assert.Equal((int)hv_node_type.hv_mac_drive, viewer.nType);
                Assert.Equal(@"C:\", viewer.m_FullPath);
            }
            finally
            {
                Marshal.FreeHGlobal(packed);
            }
            // The end-of-data and file constants must also match between host and viewer.
            Assert.Equal((int)hv_node_type.end_of_data, BranoVo.HostFolderListing.END_OF_DATA);
            Assert.Equal((int)hv_node_type.hv_mac_file, BranoVo.HostFolderListing.FILE);
        }
    }

    public class ObbeZaTransferPathTests
    {
        [Fact]
        public void UploadEnumeratesSelectedFoldersUnderTheRemoteFolderAndMapsFilesBack()
        {
            string left = Path.Combine(Path.GetTempPath(), "obbeza-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(left, "Docs", "Sub"));
            File.WriteAllText(Path.Combine(left, "Docs", "Sub", "a.txt"), "12345");
            File.WriteAllText(Path.Combine(left, "b.txt"), "1");
            try
            {
                var sources = new System.Collections.Generic.Dictionary<string, string>();
                // The folder is selected with a trailing backslash, and paths under the local root
                // are rebuilt under D:\Share.
                var items = FileTransferProtocol.EnumerateUpload(new[] { Path.Combine(left, "Docs") + "\\", Path.Combine(left, "b.txt") }, left, @"D:\Share", sources);

                // Folders appear in the result with a trailing backslash, and each level of the
                // tree is its own item.
                Assert.Contains(items, i => i.isfolder && i.path == @"D:\Share\Docs\");
                Assert.Contains(items, i => i.isfolder && i.path == @"D:\Share\Docs\Sub\");
                // The file size is read from disk, so "12345" gives 5.
                Assert.Contains(items, i => !i.isfolder && i.path == @"D:\Share\Docs\Sub\a.txt" && i.size == 5);
                Assert.Equal(Path.Combine(left, "b.txt"), sources[@"D:\Share\b.txt"]);
                // sources maps only files, from remote path to local path, so the two files give
                // two entries and the folders give none.
                Assert.Equal(2, sources.Count);
            }
            finally
            {
                Directory.Delete(left, true);
            }
        }

        [Fact]
        public void DownloadPlacesHostItemsBelowTheLocalFolderForWindowsAndMacPaths()
        {
            // The host root is removed with or without its trailing backslash, and the rest is
            // appended to the local folder.
            Assert.Equal(@"C:\Local\Docs\a.txt", FileTransferProtocol.LocalPathFor(@"D:\Share\Docs\a.txt", @"C:\Local", @"D:\Share\"));
            // Forward-slash host paths are converted as well, giving backslashes below the local
            // folder.
            Assert.Equal(@"C:\Local\Docs\a.txt", FileTransferProtocol.LocalPathFor("/Users/me/Docs/a.txt", @"C:\Local\", "/Users/me"));
            // A host path outside the root keeps only its file name.
            Assert.Equal(@"C:\Local\a.txt", FileTransferProtocol.LocalPathFor(@"E:\Other\a.txt", @"C:\Local", @"D:\Share"));
        }
    }

    public class ObbeZaOverwritePromptTests
    {
        [Fact]
        public void ExistingFilesAreAskedOneByOneUntilAForAllAnswer()
        {
            var asked = new System.Collections.Generic.List<string>();
            var answers = new System.Collections.Generic.Queue<(bool yes, bool all, bool skip)>(new[] { (false, false, false), (true, false, false), (true, false, true) });
            var prompt = new OverwritePrompt((string path, ref bool overwriteAll, ref bool skipAll) =>
            {
                asked.Add(path);
                var answer = answers.Dequeue();
                overwriteAll = answer.all;
                skipAll = answer.skip;
                return answer.yes;
            });

            // A file that does not exist is written without asking.
            Assert.True(prompt.ShouldWrite("new.txt", false));
            // The first answer is a plain no.
            Assert.False(prompt.ShouldWrite("a.txt", true));
            // The second answer is a plain yes, for b.txt only.
            Assert.True(prompt.ShouldWrite("b.txt", true));
            // The third answer says yes but also sets skip-all, and skip wins, so c.txt is not
            // written.
            Assert.False(prompt.ShouldWrite("c.txt", true));
            // After skip-all, d.txt is refused without asking, as the asked list shows.
            Assert.False(prompt.ShouldWrite("d.txt", true));
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, asked);
        }
    }

    public class ObbeZaTransferQueueTests
    {
        [Fact]
        public void AwaitingRequestsStartInOrderAfterReleaseAndCancelledOnesAreDropped()
        {
            // The queue is a process-wide singleton, so this test ends with both of its queues
            // empty.
            var queue = MultipleTransferQue.GetInstance;
            queue.EnqueMessage(new MultipleSelectedJson { tansferindex = 1, TransferType = "v2h" });
            // EnqueMessage signals the first semaphore as it adds the message, and the zero
            // timeout only checks that signal.
            Assert.True(queue.multipletransfermsgssemaphore.WaitOne(0));
            Assert.Equal(1, queue.DequeMessage().tansferindex);
            // An empty queue gives null.
            Assert.Null(queue.DequeMessage());

            // AddMessage puts requests on a separate waiting queue without signalling.
            queue.AddMessage(new MultipleSelectedJson { tansferindex = 2 });
            queue.AddMessage(new MultipleSelectedJson { tansferindex = 3 });
            queue.AddMessage(new MultipleSelectedJson { tansferindex = 4 });
            // RemoveMessage drops a waiting request by its transfer index, so 3 never comes out.
            queue.RemoveMessage(3);
            Assert.False(queue.multipletransfermsgswaitsemaphore.WaitOne(0));
            // ReleaseMessage signals the wait semaphore, and the remaining requests then come out
            // in the order they were added.
            queue.ReleaseMessage();
            Assert.True(queue.multipletransfermsgswaitsemaphore.WaitOne(0));
            Assert.Equal(2, queue.DequeWaitMessage().tansferindex);
            Assert.Equal(4, queue.DequeWaitMessage().tansferindex);
            Assert.False(queue.IsWaitQueContainsMsgs());
        }
    }

    public class ObbeZaSettingsTests
    {
        [Fact]
        public void WebUrlsResolveForTheDefaultProductAndDifferForRemoteDesktop()
        {
            // This URL is taken with the default product, which the finally block restores.
            string calvaBex = APIURLS.GetWebUrl(WebUrlEnum.UpdateStartTime);
            Assert.Contains("updateStartTime", calvaBex);
            ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
            try
            {
                string remoteDesktop = APIURLS.GetWebUrl(WebUrlEnum.UpdateStartTime);
                Assert.Contains("updateStartTime", remoteDesktop);
                // Both URLs name the same updateStartTime call but differ per product.
                Assert.NotEqual(calvaBex, remoteDesktop);
            }
            finally
            {
                // CalvaBex is set back as the product type for the tests that follow.
                ProductInfo.ProductType = ProductTypeEnum.CalvaBex;
            }
        }

        [Fact]
        public void IniFileWritesReadsAndDeletesKeysPerSection()
        {
            string path = Path.Combine(Path.GetTempPath(), "obbeza-" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                var ini = new IniFile(path);
                ini.Write("Connected Best Proxy", "proxy-a", "General Settings");
                // This is a per-host section, so the same key name stays unset in General
                // Settings.
                ini.Write("FTAppLauncher", "1", "host-1");
                ini.Write("Connected Best Proxy", "proxy-b", "General Settings");

                // The second write to the same key replaced the value.
                Assert.Equal("proxy-b", ini.Read("Connected Best Proxy", "General Settings"));
                Assert.Equal(string.Empty, ini.Read("FTAppLauncher", "General Settings"));
                ini.DeleteKey("FTAppLauncher", "host-1");
                Assert.Equal(string.Empty, ini.Read("FTAppLauncher", "host-1"));

                // The Unicode variant uses its own file, which the finally block also deletes.
                var unicode = new IniFileForUnicode(path + "u");
                unicode.WriteUnicode("Host Description", "机器 1", "RegSettings");
                Assert.Equal("机器 1", unicode.ReadUnicodeData("Host Description", "RegSettings"));
            }
            finally
            {
                File.Delete(path);
                File.Delete(path + "u");
            }
        }
    }
}
