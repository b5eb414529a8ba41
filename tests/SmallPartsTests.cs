/*
 * Covers small helpers from several assemblies: compression framing, the client command executor
 * connecting on construction, screen-size snapping reached by reflection, the INI-driven global
 * event prefix, and the emoji picker's row layout, search and selection. The event prefix test
 * puts the static prefix back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ChatAppWpf;
using Communications.Utils;
using TransferConnector;
using TransferConnector.Utils;
using Xunit;

namespace Tests
{
    public class SmallPartsTests
    {
        [Fact]
        public void CompressionRoundTripsAndPassesUnmarkedDataThrough()
        {
            // 503 bytes of highly repetitive UTF-8 text, so compression really shrinks it.
            byte[] data = Encoding.UTF8.GetBytes(new string('a', 500) + "end");

            byte[] framed = Compression.Compress(data);
            // Compressed output ends with the four marker bytes 0xfb 0x01 0x02 0x03.
            Assert.Equal(new byte[] { 0xfb, 0x01, 0x02, 0x03 }, framed.Skip(framed.Length - 4).ToArray());
            Assert.Equal(data, Compression.Decompress(framed));
            // The length argument compresses only the first 10 bytes, which is all that comes
            // back.
            Assert.Equal(data.Take(10).ToArray(), Compression.Decompress(Compression.Compress(data, 10)));

            byte[] attachment = Compression.CompressAttachment(data);
            Assert.Same(attachment, Compression.Decompress(attachment));
            Assert.Equal(data, Compression.DecompressAttachment(attachment));
            Assert.Same(data, Compression.Decompress(data));
        }

        [Fact]
        public void ClientCommandExecutorConnectsToTheClientAddress()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The address is host:port text pointing at the port-0 listener above.
                Settings.Instance.ClientAddress = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                new ClientCommandExecutor();
                // Constructing the executor alone must open the TCP connection within five
                // seconds.
                Assert.True(listener.AcceptTcpClientAsync().Wait(5000));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ScreenSizeSnapsToTheNearestTableSizeOfTheSameOrientation()
        {
            // The helper type is looked up by name through the assembly that holds DpiHelper and
            // called by reflection.
            var helper = typeof(RemotePCDriverControllerAPI.DpiHelper).Assembly.GetType("MultiMonitorHelper.SreenResolutionHelper");
            Func<Size, Size> closest = s => (Size)helper.GetMethod("GetClosestScreenResolution").Invoke(null, new object[] { s });

            Assert.Equal(new Size(1080, 1920), closest(new Size(1000, 1900)));
            Assert.Equal(new Size(1920, 1080), closest(new Size(1900, 1000)));
            // A size already in the table comes back unchanged.
            Assert.Equal(new Size(1280, 720), closest(new Size(1280, 720)));
        }

        [Fact]
        public void GlobalEventNamesTakeThePrefixFromTheIni()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "RPCSettings.ini"), "[General Settings]\r\nEventPrefix = RD\r\n");
            RPDUILaunch.IniFile.Folder = folder;
            try
            {
                RPDUILaunch.PredefinedGlobalEvents.GetInstance.ReadGlobalEventPrefix();
                // The name is "Global\\", then the prefix RD read from the INI, then the event's
                // own name.
                Assert.Equal("Global\\RDRPCZipDownloadAgain", new RPDUILaunch.PredefinedGlobalEvents().EVENT_RPC_ZIP_DOWNLOAD_AGAIN);
            }
            finally
            {
                // The static prefix is reset to "RPC" so later tests see the default.
                RPDUILaunch.PredefinedGlobalEvents.PrefixForGlobalEvents = "RPC";
            }
        }

        [Fact]
        public void EmojiPickerFiltersIntoRowsOfFiveAndHandsOnThePick()
        {
            EmojiPickerViewModel picker = new EmojiPickerViewModel();
            string picked = null;
            picker.SelectAction = c => picked = c;
            // Twelve emojis; only index 7 is named "Grinning Face", the rest "cat N".
            List<NewEmojis> emojis = Enumerable.Range(0, 12).Select(i => new NewEmojis { character = "e" + i, unicodeName = i == 7 ? "Grinning Face" : "cat " + i }).ToList();

            picker.SetEmojiData(emojis);
            // Twelve items split into rows of five: 5, 5, then the remaining 2.
            Assert.Equal(new[] { 5, 5, 2 }, picker.EmojiListModel.Select(r => r.Emojis.Count).ToArray());

            // The upper-case search still finds "Grinning Face", leaving one row holding one
            // emoji.
            picker.Search = "GRIN";
            Assert.Equal("e7", picker.EmojiListModel.Single().Emojis.Single().character);

            // Running the select command with an emoji passes its character to SelectAction.
            picker.SelectCommand.Execute(picker.EmojiListModel[0].Emojis[0]);
            Assert.Equal("e7", picked);
        }
    }
}
