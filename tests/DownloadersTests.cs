/*
 * Tests the pre-uninstall helper, the downloader and the printer downloader. They cover log
 * trimming, product-dependent names and download links, command-line flag parsing, settings read
 * through Path.INI, and downloading and unzipping from a loopback HTTP server. The printer
 * downloader is reached through the extern alias because its RPCDownloader namespace has the same
 * name as the main downloader's. Tests change the static ProductInfo.ProductType and the mapping
 * singletons, and the constructor, which xUnit runs before each test, resets the downloader's
 * copies.
 */
extern alias PrinterDownloader;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RPCDownloader;
using Xunit;
using PrinterMapping = PrinterDownloader::RPCDownloader;

namespace Tests
{
    public class PreUninstallTests
    {
        [Fact]
        public void WriteLogFileAppendsAndKeepsTheLastHalfMebibytePastOneMebibyte()
        {
            string log = Path.Combine(Path.GetTempPath(), "RPCPreUninstall-" + Guid.NewGuid() + ".log");
            // Log output is sent to a fresh temp file so the test starts from an empty log.
            PreUninstall.PreUninstall.LogPath = log;
            PreUninstall.PreUninstall.WriteLogFile("first");
            Assert.EndsWith("--> first", File.ReadAllText(log).TrimEnd());

            // The file holds 600000 + 524288 = 1124288 characters, which is more than one MiB
            // (1048576). After the next write it must start with exactly the last 524288 old
            // characters, all 'b', followed by the new entry. So the 600000 'a's were cut.
            File.WriteAllText(log, new string('a', 600000) + new string('b', 524288));
            PreUninstall.PreUninstall.WriteLogFile("after trim");
            string text = File.ReadAllText(log);
            Assert.StartsWith(new string('b', 524288) + "Data Time: ", text);
            File.Delete(log);
        }

        [Fact]
        public void ProductTypeMappingFollowsTheCurrentProduct()
        {
            // PreUninstall has its own mapping, ProductInfo and enums, separate from
            // RPCDownloader's. Its names follow whatever product is set when each call is made.
            var mapping = PreUninstall.SetupProductTypeMapping.GetInstance;
            mapping.Initializemappings();
            PreUninstall.ProductInfo.ProductType = PreUninstall.ProductTypeEnum.RemoteDesktop;
            Assert.Equal("RDFTViewer", mapping.GetExeName(PreUninstall.ExeNameEnum.FileTransfer));
            Assert.Equal("RemoteDesktop Client", PreUninstall.ProductInfo.Name);
            PreUninstall.ProductInfo.ProductType = PreUninstall.ProductTypeEnum.Mirror;
            // Mirror has no FullUI program, and its mapping gives an empty string rather than
            // throwing.
            Assert.Equal("", mapping.GetExeName(PreUninstall.ExeNameEnum.FullUI));
            Assert.Equal("Mirror Remote Access", mapping.GetFolderFileName(PreUninstall.SetupTypeEnum.Host));
            Assert.Equal("RemotePC", PreUninstall.ProductInfo.Name);
            PreUninstall.ProductInfo.ProductType = PreUninstall.ProductTypeEnum.RemotePC;
            Assert.Equal("RemotePCUIU", mapping.GetExeName(PreUninstall.ExeNameEnum.HostUI));
        }
    }

    public class DownloadersTests
    {
        public DownloadersTests()
        {
            Log.dataPath = Path.GetTempPath();
            ProductInfo.ProductType = ProductTypeEnum.RemotePC;
            SetupProductTypeMapping.GetInstance.Initializemappings();
        }

        [Fact]
        public void DownloaderReadsTheFlagsTheViewerWroteInTheFolderThatPathIniNames()
        {
            // The folder path ends with a separator because IniFile.DataFolder is compared to it
            // exactly.
            string dataFolder = Path.Combine(Path.GetTempPath(), "RemotePC" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            string pathIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Path.INI");
            string viewerIni = GalviRio.ConfigurationIniFile.RegSettingIniPath;
            try
            {
                File.WriteAllText(pathIni, "[Path]\r\npath=" + dataFolder + "\r\n");
                // DataFolder is cleared so that IniFile takes the folder from the Path.INI just
                // written. It is cleared again afterwards so later tests do not keep this folder.
                IniFile.DataFolder = null;
                // The viewer's settings writer is pointed at the same folder. The assertion then
                // shows that what the viewer writes, the downloader's IniFile reads back.
                GalviRio.ConfigurationIniFile.RegSettingIniPath = dataFolder + "RPCSettings.ini";
                GalviRio.ConfigurationIniFile.GetInstance.Write("InSession", "1", "General Settings");
                Assert.Equal("1", new IniFile("RPCSettings.ini").Read("InSession", "General Settings"));
                Assert.Equal(dataFolder, IniFile.DataFolder);
            }
            finally
            {
                File.Delete(pathIni);
                IniFile.DataFolder = null;
                GalviRio.ConfigurationIniFile.RegSettingIniPath = viewerIni;
                Directory.Delete(dataFolder, true);
            }
        }

        [Fact]
        public void EveryLinkThatAModeReadsIsMappedForBothProducts()
        {
            // Each of these links must map to an https URL for both products. Links used by only
            // one mode would otherwise fail only in that mode.
            var links = new[] { WebUrlEnum.EVc64, WebUrlEnum.EVc32, WebUrlEnum.PVc64, WebUrlEnum.Vc2008x64, WebUrlEnum.PV64, WebUrlEnum.PView,
                WebUrlEnum.SA64, WebUrlEnum.SA32, WebUrlEnum.IA64, WebUrlEnum.IA32, WebUrlEnum.ffmpeg, WebUrlEnum.SpirePdf, WebUrlEnum.RemotePCViewerzip,
                WebUrlEnum.BriveDor360, WebUrlEnum.update_host_info, WebUrlEnum.winnew, WebUrlEnum.Helpdeskwinnew, WebUrlEnum.RemotePC, WebUrlEnum.RemotePCHost,
                WebUrlEnum.RemotePCViewer, WebUrlEnum.HelpDeskViewer };
            foreach (ProductTypeEnum product in new[] { ProductTypeEnum.RemotePC, ProductTypeEnum.RemoteDesktop })
            {
                ProductInfo.ProductType = product;
                Assert.All(links, link => Assert.StartsWith("https://", SetupProductTypeMapping.GetInstance.GetWebUrl(link)));
                Assert.Equal("LordeFen", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.BackgroundUtility));
            }
            // The loop ends with RemoteDesktop set, so these two names are RemoteDesktop's. The
            // product is switched back to RemotePC before the RemotePC checks.
            Assert.Equal("RemoteDesktop Viewer", SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.ViewerOnly));
            Assert.Equal("RemoteDesktopUIU", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.HostUI));
            ProductInfo.ProductType = ProductTypeEnum.RemotePC;
            Assert.Equal("RPCService", SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC));
            Assert.Equal("RemotePCHostUI", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.RegularHostUI));
        }

        [Fact]
        public void PrinterDownloaderNamesThePrinterOfEachProduct()
        {
            // The printer downloader keeps its own mapping singleton and product setting, so both
            // are set here independently of the constructor.
            var mapping = PrinterMapping.SetupProductTypeMapping.GetInstance;
            mapping.Initializemappings();
            PrinterMapping.ProductInfo.ProductType = PrinterMapping.ProductTypeEnum.RemoteDesktop;
            Assert.Equal("RemoteDesktop Printer", mapping.GetPrinterName(PrinterMapping.PrinterNameEnum.RPC));
            Assert.Equal("RemoteDesktop Viewer", mapping.GetFolderFileName(PrinterMapping.SetupTypeEnum.ViewerOnly));
            PrinterMapping.ProductInfo.ProductType = PrinterMapping.ProductTypeEnum.RemotePC;
            Assert.Equal("RemotePC Printer", mapping.GetPrinterName(PrinterMapping.PrinterNameEnum.RPC));
            // Under RemotePC the RemoteDesktop printer entry maps to an empty string.
            Assert.Equal("", mapping.GetPrinterName(PrinterMapping.PrinterNameEnum.RemoteDesktop));
        }

        [Fact]
        public void ArgumentsNameTheirFlagWithoutPrefixInAnyCase()
        {
            // The "/" and "-" prefixes and letter case are ignored. Names stored with a leading
            // "b" are matched without it, and a repeated flag appears once. The unknown bare word
            // "bogus" is skipped, and "helpdesk" sets the product "HelpDesk" instead of becoming a
            // flag.
            List<string> flags = CommandLine.ParseFlags(new[] { "/ServiceMonitor", "helpdesk", "360", "-storeappviewerzip", "bogus", "servicemonitor" }, out string product);
            Assert.Equal(new[] { "bServiceMonitor", "b360", "StoreAppViewerzip" }, flags);
            Assert.Equal("HelpDesk", product);

            Assert.Empty(CommandLine.ParseFlags(new string[0], out product));
            Assert.Equal("", product);
            // A prefixed argument that names no flag makes the whole result null. An unknown bare
            // word is only skipped.
            Assert.Null(CommandLine.ParseFlags(new[] { "/ServiceMonitr" }, out product));
            Assert.Empty(CommandLine.ParseFlags(new[] { "HelpDesk" }, out product));
            // Each name in FlagNames, given without its leading "b", parses to exactly that one
            // name, in the same order.
            Assert.Equal(CommandLine.FlagNames, CommandLine.FlagNames.Select(f => CommandLine.ParseFlags(new[] { f.StartsWith("b") ? f.Substring(1) : f }, out _).Single()));
        }

        [Fact]
        public void DownloadsTheMappedZipFromLoopbackAndUnpacksIt()
        {
            int port;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            byte[] zip;
            using (var memory = new MemoryStream())
            {
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    foreach (string name in new[] { "HardwareMonitorUtility.exe", "Tools/Chat.exe" })
                        using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                            writer.Write(new string('z', 100000));
                }
                zip = memory.ToArray();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The server answers exactly two requests: the zip, and missing.exe with 404. Join
            // below waits for both.
            var server = new Thread(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    if (context.Request.Url.AbsolutePath.EndsWith("/PerformanceViewer64.zip"))
                    {
                        context.Response.ContentLength64 = zip.Length;
                        context.Response.OutputStream.Write(zip, 0, zip.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
            server.Start();

            // The mapping table is overwritten so that RemotePC's PV64 link points at the loopback
            // server. GetWebUrl then returns that address.
            SetupProductTypeMapping.APIUrlMapping[Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.PV64)] = "http://127.0.0.1:" + port + "/PerformanceViewer64.zip";
            string folder = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid());
            var percents = new List<int>();
            // percents.Add collects the progress reports, and the last one must be 100.
            Assert.True(DownloadHelper.DownloadAndExtract(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.PV64), folder, 12000, percents.Add));
            Assert.Equal(100, percents.Last());
            // The downloaded zip is not left in the temp folder under its file name.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "PerformanceViewer64.zip")));
            // Keys are folders relative to the target, with "" for the root, and values are the
            // files each must hold. Adding a file that is not in the archive makes the check fail.
            var structure = new Dictionary<string, List<string>> { { "", new List<string> { "HardwareMonitorUtility.exe" } }, { "Tools", new List<string> { "Chat.exe" } } };
            Assert.True(DownloadHelper.IsFolderComplete(folder, structure));
            structure["Tools"].Add("RpcAccessNotifier.exe");
            Assert.False(DownloadHelper.IsFolderComplete(folder, structure));

            string missing = Path.Combine(folder, "missing.exe");
            // A 404 gives false and leaves no partial file behind.
            Assert.False(DownloadHelper.DownloadFile("http://127.0.0.1:" + port + "/missing.exe", missing, 12000, null));
            Assert.False(File.Exists(missing));
            // An empty URL gives false.
            Assert.False(DownloadHelper.DownloadAndExtract("", folder, 12000, null));
            server.Join();
            listener.Stop();
            Directory.Delete(folder, true);
        }
    }
}
