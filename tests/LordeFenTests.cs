/*
 * Tests for the LordeFen downloader: how download URLs and folder names follow the static product
 * type and bitness, and how a run fetches the RpcApp zip and unpacks it over the performance
 * folder. The second test serves the zip from a local HttpListener and points the URL table at it.
 * It then restores the tables with Initializemappings so later tests see the product defaults.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LordeFen;
using Xunit;
using static LordeFen.ProductInfo;

namespace Tests
{
    public class LordeFenDownloadTests
    {
        [Fact]
        public void DownloadLinksAndFoldersFollowProductAndBitness()
        {
            // Each tuple holds a product, the expected host of its dll zip URL, its host folder
            // name and its full-suite folder name. Mirror has no full-suite folder.
            var expected = new[]
            {
                Tuple.Create(ProductTypeEnum.RemotePC, "download.vendor-one.example", "RemotePC Host", "RemotePC"),
                Tuple.Create(ProductTypeEnum.RemoteDesktop, "download.vendor-two.example", "RemoteDesktop Host", "RemoteDesktop Client"),
                Tuple.Create(ProductTypeEnum.Mirror, "download.vendor-one.example", "Mirror Remote Access", ""),
            };
            try
            {
                foreach (var product in expected)
                {
                    ProductInfo.ProductType = product.Item1;
                    // The mappings depend on ProductType, so they are rebuilt after every change.
                    SetupProductTypeMapping.GetInstance.Initializemappings();
                    // The bitness flag picks between the 64 and 86 RpcApp zips, and only the file
                    // name of the URL path is compared.
                    Assert.Equal("RpcApp64.zip", Path.GetFileName(new Uri(Program.GetDownloadUrl(Program.ARG_RPCAPP, true)).AbsolutePath));
                    Assert.Equal("RpcApp86.zip", Path.GetFileName(new Uri(Program.GetDownloadUrl(Program.ARG_RPCAPP, false)).AbsolutePath));
                    Assert.Equal(product.Item2, new Uri(Program.GetDownloadUrl(Program.ARG_ZIP, true)).Host);
                    Assert.EndsWith("/dllzip.zip", Program.GetDownloadUrl(Program.ARG_ZIP, false));
                    // An unknown argument yields an empty URL instead of an exception.
                    Assert.Equal("", Program.GetDownloadUrl("other", true));
                    Assert.Equal(product.Item3, SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.Host));
                    Assert.Equal(product.Item4, SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.FullSuite));
                }
            }
            finally
            {
                // ProductType is static and shared with other tests, so it is put back to RemotePC
                // even when an assertion fails.
                ProductInfo.ProductType = ProductTypeEnum.RemotePC;
            }
        }

        [Fact]
        public void RpcAppJobUnpacksTheServedZipOverTheFolderAndFailsOnAMissingZip()
        {
            int port;
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for the HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            byte[] zipBytes;
            using (var memory = new MemoryStream())
            {
                // leaveOpen true keeps the memory stream usable after the archive is disposed.
                // Disposing the archive first writes out the zip's directory, so ToArray sees a
                // complete file.
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    foreach (string name in new[] { "HardwareMonitorUtility.exe", "Tools/Chat.exe" })
                        using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                            writer.Write("new " + name);
                }
                zipBytes = memory.ToArray();
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    // Only the 64-bit zip is served and every other path gets 404, which supplies
                    // the failing case below.
                    if (context.Request.Url.AbsolutePath == "/RpcApp64.zip")
                        context.Response.OutputStream.Write(zipBytes, 0, zipBytes.Length);
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });

            string folder = Path.Combine(Path.GetTempPath(), "lordefen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "RemotePCPerformance", "RpcApp", "Tools"));
            // An old Chat.exe in a subfolder checks that unpacking overwrites existing files and
            // keeps the zip's folder structure.
            File.WriteAllText(Path.Combine(folder, "RemotePCPerformance", "RpcApp", "Tools", "Chat.exe"), "old");
            try
            {
                ProductInfo.ProductType = ProductTypeEnum.RemotePC;
                SetupProductTypeMapping.GetInstance.Initializemappings();
                // The URL table is writable, so these two entries replace the product's own
                // download locations for this test.
                SetupProductTypeMapping.APIUrlMapping[Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadRpcApp64)] = "http://127.0.0.1:" + port + "/RpcApp64.zip";
                SetupProductTypeMapping.APIUrlMapping[Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.DownloadRpcApp86)] = "http://127.0.0.1:" + port + "/missing.zip";

                Assert.True(Program.Run(Program.ARG_RPCAPP, true, folder));
                // where the viewer's GetPerformanceRpcAppDir looks: <app>RemotePCPerformance\RpcApp
                string rpcApp = Path.Combine(folder, "RemotePCPerformance", "RpcApp");
                Assert.Equal("new HardwareMonitorUtility.exe", File.ReadAllText(Path.Combine(rpcApp, "HardwareMonitorUtility.exe")));
                Assert.Equal("new Tools/Chat.exe", File.ReadAllText(Path.Combine(rpcApp, "Tools", "Chat.exe")));

                // The 86 URL points at the 404 path, so the run reports failure instead of
                // throwing.
                Assert.False(Program.Run(Program.ARG_RPCAPP, false, folder));
            }
            finally
            {
                listener.Close();
                // Rebuilding the mappings discards the two overridden URLs.
                SetupProductTypeMapping.GetInstance.Initializemappings();
                Directory.Delete(folder, true);
            }
        }
    }
}
