/*
 * Tests for the host-key popup's command-line parsing, its ini wrappers and the host-key helpers
 * in CryptLib. CommandLine.Parse takes the first argument as the command and routes the remaining
 * values by that command. IniFile resolves its files under the static IniFile.Folder, or under the
 * data folder named in a Path.INI found there.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using ViewerHostKeyPopup;
using Xunit;

namespace Tests
{
    public class HostKeyPopupTests
    {
        [Fact]
        public void CommandLineGivesTheCallersCommandAndRoutesValuesByCommand()
        {
            // A lone argument is returned as the command value.
            Assert.Equal("11", CommandLine.Parse(new[] { "11" }).cmdvalue);

            // For command "1", the second argument is the host description and the dash options
            // follow. -perfmac consumes the next argument as its value.
            CommandLine prompt = CommandLine.Parse(new[] { "1", "Office PC", "-user", "ann", "-perfmac", "AA-BB", "-instant", "-topic", "pt1" });
            Assert.Equal("Office PC", prompt.HostDesc);
            Assert.Equal("ann", prompt.user);
            // The prompt command sets bWriteInJson, and among the mode flags -instant sets only
            // bInstant.
            Assert.True(prompt.bWriteInJson && prompt.bInstant && !prompt.bAlwaysOn && !prompt.bLaunchForWeb);
            Assert.Equal("AA-BB", prompt.MacIdForPerformanceCodec);
            Assert.Equal("pt1", prompt.log_proxy_topic);

            // For the logger commands, the second argument is raw JSON that is stored as given and
            // not taken as a host description.
            CommandLine start = CommandLine.Parse(new[] { App.HD_SESSION_LOGGER, "{\"username\":\"u\"}" });
            Assert.Equal("{\"username\":\"u\"}", start.strHelpdeskSessionStartInfo);
            Assert.Equal(string.Empty, start.HostDesc);
            Assert.Equal("{}", CommandLine.Parse(new[] { App.OTA_SESSIONEND_LOGGER, "{}" }).strSessionEndInfo);
            // -perfmac with nothing after it leaves bWriteInJson false.
            Assert.False(CommandLine.Parse(new[] { "1", "-perfmac" }).bWriteInJson);
        }

        [Fact]
        public void PersonalKeyIsWrittenToTheIniInItsBase64FormOnlyWhenItNeedsIt()
        {
            // App.ConvertToBase64ForPK hands on to CryptLib's (App itself is a WPF Application, which Mono cannot load).
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // IniFile.Folder is static, so each test sets it to its own temporary folder before
            // creating any IniFile.
            IniFile.Folder = folder;
            File.WriteAllText(Path.Combine(folder, "RPCSettings.ini"), "[General Settings]\r\nProductVersion=7.6\r\n[RegSettings]\r\npno=a:1\r\n");
            IniFile ini = new IniFile("RPCSettings.ini");

            ini.Write("ViewerHostKey", "{" + CryptLib.ConvertToBase64ForPK("Key4Host") + "}", "General Settings");
            // Key and section differ only in case from the first write, so this replaces the
            // stored value instead of adding a second key.
            ini.Write("viewerhostkey", "{" + CryptLib.ConvertToBase64ForPK("Schlüssel|1") + "}", "general settings");

            // A key containing a bar is stored as Base64 of its UTF-8 bytes wrapped in braces, and
            // the keys already in the file are kept.
            Assert.Equal("{" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Schlüssel|1")) + "}", ini.Read("ViewerHostKey", "General Settings"));
            Assert.Equal("7.6", ini.Read("ProductVersion", "General Settings"));
            Assert.Equal("a:1", ini.Read("pno", "RegSettings"));
            Assert.Equal(string.Empty, ini.Read("ViewerHostKey", "RegSettings"));
            // A key with no special character passes through unchanged.
            Assert.Equal("Key4Host", CryptLib.ConvertToBase64ForPK("Key4Host"));
            Assert.Equal("YXxi", CryptLib.ConvertToBase64ForPK("a|b"));

            IniFileForUnicode hostDesc = new IniFileForUnicode("HostDesc.ini");
            hostDesc.Write("Host Description", "Büro-PC 東京", "RegSettings");
            // IniFileForUnicode keeps non-ASCII text intact across a write and a read.
            Assert.Equal("Büro-PC 東京", hostDesc.ReadUnicodeData("Host Description", "RegSettings"));
        }

        [Fact]
        public void IniFilesAreTakenFromTheDataFolderThatPathIniNames()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string dataFolder = Directory.CreateDirectory(Path.Combine(folder, "data")).FullName;
            IniFile.Folder = folder;
            File.WriteAllText(Path.Combine(folder, "Path.INI"), "[Path]\r\npath=" + dataFolder + "\r\n");
            File.WriteAllText(Path.Combine(dataFolder, "RPCSettings.ini"), "[RegSettings]\r\nUsername=ann\r\n");

            // Path.INI in the folder redirects RPCSettings.ini to the data folder, for reading and
            // for writing.
            Assert.Equal("ann", new IniFile("RPCSettings.ini").Read("Username", "RegSettings"));
            new IniFile("RPCSettings.ini").Write("ViewerHostKey", "{k}", "General Settings");
            Assert.Contains("ViewerHostKey={k}", File.ReadAllText(Path.Combine(dataFolder, "RPCSettings.ini")));
            // Nothing is written next to Path.INI itself.
            Assert.False(File.Exists(Path.Combine(folder, "RPCSettings.ini")));
        }

        [Fact]
        public void StoredHostKeyDecryptsAndAnUnreadableOneGivesEmpty()
        {
            // "Key4Host" as AesHostKeyEncrypt stores it (AES-256-CBC with its placeholder key and IV, Base64).
            Assert.Equal("Key4Host", CryptLib.AesHostKeyDecrypt("REXgwaoYRIihwuGNQXjfpg=="));
            Assert.Equal(string.Empty, CryptLib.AesHostKeyDecrypt("not base64!"));
            // This differs from the stored value above only in its last Base64 character, and it
            // must also give an empty string instead of throwing.
            Assert.Equal(string.Empty, CryptLib.AesHostKeyDecrypt("REXgwaoYRIihwuGNQXjfpA=="));
        }
    }
}
