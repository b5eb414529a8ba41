/*
 * Exercises the ObriTo helpers with xUnit facts: INI reading and writing against temporary files,
 * the Base64 and host-key encryption helpers, the Wake-on-LAN packet sent to a loopback UDP
 * listener, the natural-order name comparer, both debouncers, and the suite pipe listener serving
 * two clients at once. Files and pipe names come from fresh GUIDs and sockets bind to port 0, so
 * each test builds its own resources. The tests check results through second instances or real
 * receivers rather than the object that wrote the data, so persistence and delivery are what gets
 * proven.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using ObriTo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Covers the ANSI and Unicode INI wrappers, each reading back through a new instance on the
    /// same path.
    /// </summary>
    public class ObriToIniFileTests
    {
        [Fact]
        public void IniFileWritesReadsAndDeletesKeysBySectionIgnoringCase()
        {
            // A GUID file name means the file does not exist yet, so the first Write has to create
            // it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            IniFile ini = new IniFile(path);
            ini.Write("Username", "a@b.c", "General Settings");
            ini.Write("ID", "ABC", "General Settings");
            ini.Write("ID", "XYZ", "Other");
            ini.Write("username", "d@e.f", "General Settings");
            // A new IniFile on the same path proves the value reached disk, and the upper-case key
            // with a lower-case section shows lookups ignore case for both.
            Assert.Equal("d@e.f", new IniFile(path).Read("USERNAME", "general settings"));
            Assert.Equal("XYZ", ini.Read("ID", "Other"));
            ini.DeleteKey("ID", "General Settings");
            Assert.Equal(string.Empty, ini.Read("ID", "General Settings"));
            Assert.Equal("XYZ", ini.Read("ID", "Other"));
            // A file that was never written reads as an empty string rather than throwing.
            Assert.Equal(string.Empty, new IniFile(path + ".missing").Read("ID", "Other"));
        }

        [Fact]
        public void UnicodeIniKeepsNonAsciiHostDescriptions()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            new IniFileForUnicode(path).WriteUnicode("Host Description", "Büro-電脳", "RegSettings");
            // Reading through a separate instance shows the umlaut and CJK characters survive the
            // round trip through the file.
            Assert.Equal("Büro-電脳", new IniFileForUnicode(path).ReadUnicodeData("Host Description", "RegSettings"));
        }
    }

    public class ObriToEncodingTests
    {
        [Fact]
        public void Base64UsesAsciiUnlessTheTextNeedsUnicode()
        {
            // The flag starts true, so the assert below proves ConvertToBase64 clears it for ASCII
            // text instead of leaving it as passed in.
            bool isUnicode = true;
            string ascii = Utilities.ConvertToBase64("Office-PC", ref isUnicode);
            Assert.False(isUnicode);
            Assert.Equal("Office-PC", Utilities.ConvertFromBase64(ascii, "0"));
            string unicode = Utilities.ConvertToBase64("電脳", ref isUnicode);
            Assert.True(isUnicode);
            Assert.Equal("電脳", Utilities.ConvertFromBase64(unicode, "1"));
        }

        [Fact]
        public void PersonalKeyIsEncodedOnlyWhenItNeedsToBeAndReadsBackByItsFlag()
        {
            // One key is plain ASCII; the other has a pipe and non-ASCII characters, which must
            // trigger encoding.
            foreach (string key in new[] { "Secret-123", "Schlüssel|電" })
            {
                bool isPKUnicode = false;
                // The key goes through the full save path: PK encoding, AES encryption, then
                // decryption, leaving the stored form the reader sees.
                string stored = RPCRegitryAPIs.AesHostKeyDecrypt(RPCRegitryAPIs.AesHostKeyEncrypt(Utilities.ConvertToBase64ForPK(key, ref isPKUnicode)));
                Assert.Equal(key != "Secret-123", isPKUnicode);
                // With the flag false the stored value is the raw key; with it true it must still
                // be Base64-decoded to match.
                Assert.Equal(key, isPKUnicode ? Utilities.ConvertFromBase64(stored, "0") : stored);
                // The saved-host-key list (HostDescriptions.xml) decodes every key it reads.
                Assert.Equal(key, Utilities.ConvertFromBase64(stored, "0"));
            }
        }

        [Fact]
        public void HostKeyEncryptionRoundTripsAndRejectsGarbage()
        {
            string encrypted = RPCRegitryAPIs.AesHostKeyEncrypt("secret-key");
            Assert.NotEqual("secret-key", encrypted);
            Assert.Equal("secret-key", RPCRegitryAPIs.AesHostKeyDecrypt(encrypted));
            // Input that is not valid Base64 decrypts to an empty string instead of throwing.
            Assert.Equal(string.Empty, RPCRegitryAPIs.AesHostKeyDecrypt("not base64!"));
            // An empty key encrypts to an empty string, so an unset key never turns into
            // ciphertext.
            Assert.Equal(string.Empty, RPCRegitryAPIs.AesHostKeyEncrypt(string.Empty));
        }
    }

    public class ObriToWakeOnLanTests
    {
        [Fact]
        public void MagicPacketIsSixFFsAndTheMacSixteenTimesSentToTheGivenAddress()
        {
            // Binding to port 0 lets the OS pick a free loopback port for the receiver.
            using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                CBroadCastData target = new CBroadCastData(port, true, "127.0.0.1");
                new CWolClient("00-1A:2b.3C4D5E").BroadcastMagicPacket(ref target);
                IPEndPoint from = null;
                // The timeout makes a lost packet fail the test after five seconds instead of
                // blocking Receive forever.
                listener.Client.ReceiveTimeout = 5000;
                byte[] packet = listener.Receive(ref from);
                // 102 bytes = 6 bytes of 0xFF + 16 copies of the 6-byte MAC.
                Assert.Equal(102, packet.Length);
                for (int i = 0; i < 6; i++)
                {
                    Assert.Equal(0xFF, packet[i]);
                }
                // i runs 6, 12, …, 96, checking each of the 16 MAC copies.
                for (int i = 6; i < 102; i += 6)
                {
                    Assert.Equal(new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }, new ArraySegment<byte>(packet, i, 6));
                }
            }
            // A MAC with only three octets is rejected with FormatException when the packet is
            // built.
            Assert.Throws<FormatException>(() => new CWolClient("00-1A-2B").MagicPacket());
            Assert.Equal(IPAddress.Broadcast, new CBroadCastData(9, false, "0").EndPoint.Address);
        }
    }

    public class ObriToListRuleTests
    {
        [Fact]
        public void ComputerNamesSortAsPeopleReadThem()
        {
            List<string> names = new List<string> { "PC10", "pc2", "Office", "PC1" };
            names.Sort(new ObriTo.TaskScheduler.AlphanumericComparator());
            // "pc2" sorts before "PC10" because digit runs compare as numbers (2 < 10), and it
            // sits between upper-case names, so letters compare ignoring case.
            Assert.Equal(new[] { "Office", "PC1", "pc2", "PC10" }, names);
        }
    }

    public class ObriToDebounceTests
    {
        [Fact]
        public void NonUIDebounceRunsOnlyTheLastCallAfterTheQuietPeriod()
        {
            List<object> calls = new List<object>();
            ManualResetEvent done = new ManualResetEvent(false);
            NonUIDebounceDispatcher debounce = new NonUIDebounceDispatcher();
            for (int i = 0; i < 3; i++)
            {
                // Each call comes 20 ms after the last, well inside the 200 ms quiet period, so
                // each restarts the wait and only the call with parameter 2 should run.
                debounce.Debounce(200, p => { lock (calls) { calls.Add(p); } done.Set(); }, i);
                Thread.Sleep(20);
            }
            Assert.True(done.WaitOne(5000));
            // The extra 400 ms, twice the quiet period, gives any timer left from earlier calls
            // time to fire, so a single entry proves those calls were dropped, not just delayed.
            Thread.Sleep(400);
            Assert.Equal(new object[] { 2 }, calls);
        }

        [Fact]
        public void DispatcherDebounceRunsOnlyTheLastCallOnTheDispatcher()
        {
            DebounceDispatcher debounce = new DebounceDispatcher();
            List<object> calls = new List<object>();
            // The debounced actions run on this thread's dispatcher, so the test pumps it with a
            // frame until an action or the timeout stops it.
            DispatcherFrame frame = new DispatcherFrame();
            debounce.Debounce(100, p => calls.Add(p), "first", DispatcherPriority.Normal);
            debounce.Debounce(100, p => { calls.Add(p); frame.Continue = false; }, "second", DispatcherPriority.Normal);
            // The safety timer ends the frame after five seconds, so an action that never runs
            // fails the assert instead of hanging the test.
            new Timer(_ => frame.Continue = false, null, 5000, Timeout.Infinite);
            Dispatcher.PushFrame(frame);
            Assert.Equal(new object[] { "second" }, calls);
        }
    }

    public class ObriToSuitePipeTests
    {
        [Fact]
        public void SuitePipeServesASecondClientWhileTheFirstStaysConnected()
        {
            string name = "RPCtest" + Guid.NewGuid().ToString("N");
            List<string> lines = new List<string>();
            SemaphoreSlim received = new SemaphoreSlim(0);
            // Start takes the full \\.\pipe\ path while the clients below use the bare name.
            SuitePipeListener.Start(@"\\.\pipe\" + name, line => { lock (lines) lines.Add(line); received.Release(); });
            using (System.IO.Pipes.NamedPipeClientStream first = new System.IO.Pipes.NamedPipeClientStream(".", name, System.IO.Pipes.PipeDirection.Out))
            using (System.IO.Pipes.NamedPipeClientStream second = new System.IO.Pipes.NamedPipeClientStream(".", name, System.IO.Pipes.PipeDirection.Out))
            {
                first.Connect(5000);
                StreamWriter firstWriter = new StreamWriter(first) { AutoFlush = true };
                firstWriter.WriteLine("1|first");
                // The second client connects while the first stays open, and the first then writes
                // again, so the listener must serve both connections at once.
                second.Connect(5000);
                new StreamWriter(second) { AutoFlush = true }.WriteLine("2|second");
                firstWriter.WriteLine("3|first again");
                // Each Wait takes one release; && stops at the first timeout, so all three lines
                // must arrive within five seconds each.
                Assert.True(received.Wait(5000) && received.Wait(5000) && received.Wait(5000));
                // Lines from two clients can arrive in any order, so they are sorted, and the
                // numeric prefixes fix the expected order.
                lock (lines) Assert.Equal(new[] { "1|first", "2|second", "3|first again" }, lines.OrderBy(l => l));
            }
        }
    }
}
