/*
 * Tests for the EvleLia service's two cross-process channels. One is a named-pipe server that
 * answers one JSON line per connection and builds an error-report zip from a log folder. The other
 * is a watcher that reacts to a global "modify" event by updating the Virtual Monitor keys in
 * RPCSettings.ini and then setting a "modified" event. Each test starts the service piece itself,
 * drives it as an outside client would, and checks the reply or the ini afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using EvleLia;
using Newtonsoft.Json;
using Xunit;
using IniFile = RPCDownloader.IniFile;
using JsonParseModel = GalviRio.JsonParseModel;
using JsonResultModel = GalviRio.JsonResultModel;

namespace Tests
{
    public class EvleLiaServiceTests
    {
        /// <summary>
        /// Opens a fresh client connection per call, sends the request as one line and reads
        /// exactly one reply line, so the server is expected to answer each request with a single
        /// JSON line. Connect waits up to five seconds, so a server that never started fails here
        /// with a timeout.
        /// </summary>
        private static JsonResultModel Ask(string pipeName, string request)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                client.Connect(5000);
                // UTF8Encoding(false) keeps a byte-order mark off the front of the request.
                // AutoFlush pushes the line out before ReadLine blocks waiting for the answer.
                var writer = new StreamWriter(client, new UTF8Encoding(false)) { AutoFlush = true };
                var reader = new StreamReader(client, Encoding.UTF8);
                writer.WriteLine(request);
                return JsonConvert.DeserializeObject<JsonResultModel>(reader.ReadLine());
            }
        }

        [Fact]
        public void PipeAnswersMalformedRequestThenZipsTheLogFolderForTheNextClient()
        {
            // The trailing separator matters because the files and the expected zip path below are
            // built by plain string concatenation onto this folder.
            string logFolder = Path.Combine(Path.GetTempPath(), "evlelia-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(logFolder);
            File.WriteAllText(logFolder + "viewer.log", "log line");
            File.WriteAllText(logFolder + "RPCSettings.ini", "[General Settings]");
            File.WriteAllText(logFolder + "picture.bmp", "not a log");
            // A GUID keeps this pipe apart from any other server instance, and the service's own
            // suffix is appended to it.
            string pipeName = "EvleLiaTest" + Guid.NewGuid().ToString("N") + Service1.PIPE_NAME_SUFFIX;
            var service = new Service1();
            service.StartPipeServer(pipeName);
            try
            {
                // Unparseable input still gets a reply, with an empty result, and the server keeps
                // serving the next connection on the same pipe.
                Assert.Equal("", Ask(pipeName, "{ not json").result);

                string request = JsonConvert.SerializeObject(new JsonParseModel() { unique_id = "u1", log_folder_path = logFolder, date = "2026-12-13", sub_folder_path = "42", appdata_folder = logFolder, type = "error_report_zip" });
                JsonResultModel reply = Ask(pipeName, request);
                Assert.Equal("u1", reply.unique_id);
                // The zip name is unique_id, an underscore and sub_folder_path, so "u1" and "42"
                // give u1_42.zip inside the log folder.
                Assert.Equal(logFolder + "u1_42.zip", reply.result);
                using (ZipArchive zip = ZipFile.OpenRead(reply.result))
                {
                    var names = zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
                    // The ini and the .bmp are left out, viewer.log is kept and the service adds
                    // gtntsei.dat, so exactly two sorted entries are expected.
                    Assert.Equal(new[] { "gtntsei.dat", "viewer.log" }, names);
                }
            }
            finally
            {
                service.StopPipeServer();
                Directory.Delete(logFolder, true);
            }
        }
        [Fact]
        public void ModifyEventInstallsThenRemovesTheDriverAndSignalsModified()
        {
            // The IniFile below is given only a file name while this test writes the file into the
            // application base directory, so both must resolve to the same file.
            string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RPCSettings.ini");
            bool iniExisted = File.Exists(iniPath);
            string prefix = "EvleLiaTest" + Guid.NewGuid().ToString("N");
            var ini = new IniFile("RPCSettings.ini");
            try
            {
                File.WriteAllText(iniPath, "[General Settings]\r\nEventPrefix=" + prefix + "\r\n[Virtual Monitor]\r\nInstall=1\r\nModifyDriver=1\r\nRunVirtualMonitorApp=1\r\n");
                // The manual-reset "modified" event is created before the watcher starts so its
                // signal cannot be missed. The OpenExisting call on the "modify" event right after
                // StartVirtualMonitorWatcher requires the watcher to have created that event by
                // the time the call returns.
                using (var modified = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + prefix + "VirtualMonitorDriverModifiedEvent"))
                {
                    new Service1().StartVirtualMonitorWatcher(prefix);
                    EventWaitHandle.OpenExisting(@"Global\" + prefix + "VirtualMonitorDriverModifyEvent").Set();
                    Assert.True(modified.WaitOne(10000));
                    Assert.Equal("1", ini.Read("DriverInstallState", "Virtual Monitor"));
                    Assert.NotEqual("", ini.Read("CurrentDeviceName", "Virtual Monitor"));
                    Assert.Equal("0", ini.Read("ModifyDriver", "Virtual Monitor"));

                    // A manual-reset event stays signalled from the first round, so it is reset
                    // before the second wait.
                    modified.Reset();
                    ini.Write("Install", "0", "Virtual Monitor");
                    ini.Write("ModifyDriver", "1", "Virtual Monitor");
                    EventWaitHandle.OpenExisting(@"Global\" + prefix + "VirtualMonitorDriverModifyEvent").Set();
                    Assert.True(modified.WaitOne(10000));
                    Assert.Equal("0", ini.Read("DriverInstallState", "Virtual Monitor"));
                    Assert.Equal("", ini.Read("CurrentDeviceName", "Virtual Monitor"));
                    // Removing the driver clears the install state and device name but leaves the
                    // General Settings section untouched.
                    Assert.Equal(prefix, ini.Read("EventPrefix", "General Settings"));
                }
            }
            finally
            {
                if (!iniExisted)
                    File.Delete(iniPath);
            }
        }
    }
}
