/*
 * Checks the downloader's LogWriter through its real log file, named after the entry assembly:
 * Info lines carry an "INFOR:" tag, Debug lines are dropped at the INFO level, and a file of 2 MB
 * is replaced before the next entry.
 */
using System;
using System.IO;
using System.Reflection;
using RPCPerformanceDownloader;
using Xunit;

namespace Tests
{
    public class PerformanceDownloaderTests
    {
        [Fact]
        public void LogWriterAppendsLevelTaggedLinesAndRollsPastTwoMegabytes()
        {
            string logFile = LogWriter.GetLogFolderPath() + "\\" + Assembly.GetEntryAssembly().GetName().Name + ".log";
            LogWriter.Info("first line");
            LogWriter.Debug("filtered at the INFO level");
            Assert.Contains("INFOR: first line", File.ReadAllText(logFile));
            Assert.DoesNotContain("filtered at the INFO level", File.ReadAllText(logFile));

            // Exactly 2 MiB forces the roll, and the absence of "xxxx" afterwards proves the old
            // text was dropped rather than appended to.
            File.WriteAllText(logFile, new string('x', 2 * 1024 * 1024));
            LogWriter.Error("after the roll");
            string text = File.ReadAllText(logFile);
            Assert.DoesNotContain("xxxx", text);
            Assert.Contains("ERROR: after the roll", text);
        }
    }
}
