using System;
using System.IO;
using GalviRio;
using Xunit;

namespace Tests
{
    public class GalviRioSettingsTests
    {
        [Fact]
        public void IniFileWritesReadsAndDeletesKeysAndSections()
        {
            ConfigurationIniFile.RegSettingIniPath = Path.Combine(Path.GetTempPath(), "GalviRio" + Guid.NewGuid().ToString("N"), "RPCSettings.ini");
            ConfigurationIniFile ini = ConfigurationIniFile.GetInstance;
            ini.Write("ID", "machine1", "General Settings");
            ini.Write("proxyip", "127.0.0.1", "Proxy Settings");
            ini.Write("ID", "machine2", "General Settings");
            Assert.Equal("machine2", ini.Read("id", "general settings"));
            Assert.Equal("127.0.0.1", ini.Read("proxyip", "Proxy Settings"));
            Assert.Equal(string.Empty, ini.Read("missing", "General Settings"));

            ini.DeleteKey("ID", "General Settings");
            Assert.Equal(string.Empty, ini.Read("ID", "General Settings"));
            ini.DeleteSection("Proxy Settings");
            Assert.Equal(string.Empty, ini.Read("proxyip", "Proxy Settings"));
            Assert.DoesNotContain("Proxy Settings", File.ReadAllText(ConfigurationIniFile.RegSettingIniPath));

            ConfigurationPKIniFile.PKIniPath = Path.Combine(Path.GetDirectoryName(ConfigurationIniFile.RegSettingIniPath), "RPCConfig.ini");
            ConfigurationPKIniFile.GetInstance.Write("Access Password", "secret", "RegSettings");
            Assert.Equal("secret", ConfigurationPKIniFile.GetInstance.Read("Access Password", "RegSettings"));
            Assert.Equal(string.Empty, ini.Read("Access Password", "RegSettings"));
        }

        [Fact]
        public void LocalProxyUrlComesFromTheIni()
        {
            ConfigurationIniFile.RegSettingIniPath = Path.Combine(Path.GetTempPath(), "GalviRio" + Guid.NewGuid().ToString("N"), "RPCSettings.ini");
            Assert.False(CommonMethods.GetInstance.IsLocalProxyConfigured());
            ConfigurationIniFile.GetInstance.Write("proxyip", "127.0.0.1", "Proxy Settings");
            ConfigurationIniFile.GetInstance.Write("proxyport", "8080", "Proxy Settings");
            Assert.True(CommonMethods.GetInstance.IsLocalProxyConfigured());
            Assert.Equal("http://127.0.0.1:8080", CommonMethods.GetInstance.GenerateLocalProxyUrl());
            ConfigurationIniFile.GetInstance.Write("proxytype", "1", "Proxy Settings");
            Assert.True(CommonMethods.GetInstance.IsProxyEnabled());
        }
    }

    public class GalviRioHostListTests
    {
        [Fact]
        public void BrokerHostListIsReadWithItsSchedules()
        {
            // The rows themselves (RemoteHostModel) use WPF types, which Mono lacks.
            string json = "{\"type\":\"full\",\"host_details\":[{\"machine_id\":\"self-1\",\"host_name\":\"Desk\",\"host_os\":\"1\",\"host_status\":\"2\",\"version\":\"7690\"}],"
                + "\"schedule_details\":[{\"machine_id\":\"m2\",\"scheduler_uid\":\"s9\",\"resource_uid\":\"r1\"}]}";
            HostsJsonData data = PopulateListItems.GetInstance.GetHostDetailsJsonData(json, true);
            Assert.Equal("Desk", Assert.Single(data.host_details).host_name);
            Assert.Equal("r1", Assert.Single(data.schedule_details).resource_uid);
            Assert.Null(PopulateListItems.GetInstance.GetHostDetailsJsonData("{\"type\":\"inc\"}", false));
            Assert.Null(PopulateListItems.GetInstance.GetHostDetailsJsonData("not json", true));
            Assert.Equal("Resources/HostIcons/mac_offline.png", PopulateListItems.GetInstance.GetMachineIcon(2, 0));
        }
    }

    public class GalviRioPerformanceHostTests
    {
        [Fact]
        public void HostSettingsUpdatesMergeAndProxyComesFromTheIni()
        {
            string folder = Path.Combine(Path.GetTempPath(), "GalviRioHost" + Guid.NewGuid().ToString("N"));
            PerformanceHostJson.HostFolder = folder;
            PerformanceHostJson.GetInstance.UpdateJsonSettingPersonalKey(true, "key1");
            PerformanceHostJson.GetInstance.UpdateJsonSettingPreferenceChange(PerformanceHostPreference.AllowWindowsLogin, true);
            PerformanceHostJson.GetInstance.UpdateJsonSettingPersonalKey(false, "");
            var settings = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(folder, "settings.json")));
            Assert.False((bool)settings["EnablePersonalKey"]);
            Assert.True((bool)settings["AllowWindowsLogin"]);

            ConfigurationIniFile.RegSettingIniPath = Path.Combine(folder, "RPCSettings.ini");
            ConfigurationIniFile.GetInstance.Write("proxyip", "127.0.0.1", "Proxy Settings");
            PerformanceHostJson.GetInstance.UpdatePerformanceHostProxySettingsJsonFile();
            Assert.Equal("127.0.0.1", (string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(folder, "proxySettings.json")))["server"]);
        }
    }

    public class GalviRioMappingTests
    {
        [Fact]
        public void ProductTablesKeyedByEitherNameFindTheirValues()
        {
            ProductInfo.ProductType = ProductTypeEnum.RemotePC;
            Assert.Equal("GalviRio", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI));
            Assert.Equal("RPCService", SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC));
            Assert.StartsWith("https://", SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Login));
            Assert.Equal(APIURLS.APIUrlMapping[Tuple.Create(ProductTypeEnum.RemotePC, WebUrlEnum.Login)],
                         APIURLS.APIUrlMapping[Tuple.Create(ProductTypeEnum.CalvaBex, WebUrlEnum.Login)]);

            ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
            Assert.Equal("RemoteDesktopUI", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI));
            Assert.Equal("&productCode=rdp", SetupProductTypeMapping.GetInstance.AppendProductCode());
            ProductInfo.ProductType = ProductTypeEnum.Mirror;
            Assert.Equal(string.Empty, SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI));
            ProductInfo.ProductType = ProductTypeEnum.RemotePC;
        }
    }

    public class GalviRioConversionTests
    {
        [Fact]
        public void PersonalKeysAndDescriptionsAreWrappedOnlyWhenSpecial()
        {
            UnicodeConversionUtility util = UnicodeConversionUtility.GetInstance;
            bool isUnicode = true;
            Assert.Equal("Key1234", util.ConvertToBase64ForPK("Key1234", ref isUnicode));
            Assert.False(isUnicode);
            string wrapped = util.ConvertToBase64ForPK("Schlüssel", ref isUnicode);
            Assert.True(isUnicode);
            Assert.Equal("Schlüssel", util.ConvertFromBase64(wrapped, "0"));
            Assert.Equal("plain name!", util.ConvertFromBase64("plain name!", "0"));

            Assert.False(util.IsSpecialCharacter("Office PC-1"));
            Assert.True(util.IsSpecialCharacter("Büro"));
            bool special = false;
            Assert.Equal("Office", ExtensionClass.ConvertToBase64("Office", ref special));
            Assert.False(special);
        }

        [Fact]
        public void HostKeyCipherAndCryptLibRoundTrip()
        {
            string stored = CommonMethods.AesHostKeyEncrypt("MyKey#1");
            Assert.NotEqual("MyKey#1", stored);
            Assert.Equal("MyKey#1", CommonMethods.AesHostKeyDecrypt(stored));
            Assert.Equal(string.Empty, CommonMethods.AesHostKeyDecrypt("not base64"));

            CryptLib crypt = new CryptLib();
            string once = crypt.encrypt("user@example.com", "0123456789abcdef0123456789abcdef", "machine-id-00001");
            Assert.Equal(once, crypt.encrypt("user@example.com", "0123456789abcdef0123456789abcdef", "machine-id-00001"));
            Assert.Equal("user@example.com", crypt.decrypt(once, "0123456789abcdef0123456789abcdef", "machine-id-00001"));
        }

        [Fact]
        public void AllowedIpRangesVersionsAndWakePacketFollowTheirRules()
        {
            Assert.True(new IPSubnet("10.1.0.0/16").Contains("10.1.200.3"));
            Assert.False(new IPSubnet("10.1.0.0/16").Contains("10.2.0.1"));
            Assert.True(new IPSubnet("192.168.1.7").Contains("192.168.1.7"));
            Assert.False(new IPSubnet("192.168.1.7").Contains("not an ip"));

            Assert.True(new VersionInfo("1.0.183") == new VersionInfo(1, 0, 183));
            Assert.True(new VersionInfo("7.6.90") >= new VersionInfo("7.6.9"));
            Assert.True(new VersionInfo("2") == new VersionInfo("2.0.0"));

            byte[] packet = new CWolClient("00-11-22-AA-BB-CC").MagicPacket();
            Assert.Equal(102, packet.Length);
            Assert.Equal(0xFF, packet[5]);
            Assert.Equal(0xCC, packet[101]);
        }

        [Fact]
        public void SleepTimeIsShownInHoursMinutesOrOff()
        {
            Assert.Equal(GalviRio.Properties.strings.String_Off, CommonMethods.SleepTimeMessage(0));
            Assert.Equal(GalviRio.Properties.strings.String_30Minutes, CommonMethods.SleepTimeMessage(1800));
            Assert.Equal(GalviRio.Properties.strings.String_2Hour, CommonMethods.SleepTimeMessage(7200));
            Assert.Equal("45 " + GalviRio.Properties.strings.String_Minutes, CommonMethods.SleepTimeMessage(2700));
        }
    }

    public class GalviRioSchedulerAndGroupTests
    {
        [Fact]
        public void ScheduleTimesMoveBetweenTheAdminOffsetAndTheLocalZone()
        {
            SchedulerMappingElements mapping = SchedulerMappingElements.GetInstance;
            Assert.Equal("04:30", mapping.GetLocalSchedulerTime("10:00", "+05:30", TimeZoneInfo.Utc));
            Assert.Equal("02:00", mapping.GetLocalSchedulerTime("22:00", "UTC-04:00", TimeZoneInfo.Utc));
            Assert.Equal("10:00", mapping.ConvertLocalTimeToOffset("04:30", "+05:30", TimeZoneInfo.Utc));
            Assert.Equal("10:00", mapping.GetLocalSchedulerTime("10:00", "", TimeZoneInfo.Utc));
            Assert.Equal("Lab - Mornings", mapping.GetSchedulerGroupName(new ResourceSchedulerGroup { resource_name = "Lab", scheduler_name = "Mornings" }));
            Assert.Equal("Mornings", mapping.GetSchedulerGroupName(new ResourceSchedulerGroup { scheduler_name = "Mornings" }));
        }

        [Fact]
        public void GroupListPutsTheDefaultGroupFirstAndTheRestByName()
        {
            var groups = GroupsAPICall.ParseGroups("{\"groups\":[{\"team_id\":\"7\",\"team_name\":\"Sales\"},{\"team_id\":\"-1\",\"team_name\":\"x\"},{\"team_id\":\"3\",\"team_name\":\"admin\"}]}");
            Assert.Equal(new[] { "-1", "3", "7" }, groups.ConvertAll(g => g.TeamId));
            Assert.Equal(GalviRio.Properties.strings.DEFAULT, groups[0].TeamName);
            Assert.Single(GroupsAPICall.ParseGroups("{}"));
        }

        [Fact]
        public void ShortcutIsKnownOnlyWhileItsFileExists()
        {
            string folder = Path.Combine(Path.GetTempPath(), "GalviRio" + Guid.NewGuid().ToString("N"));
            ConfigurationIniFile.RegSettingIniPath = Path.Combine(folder, "RPCSettings.ini");
            Assert.False(ShortcutFeatureMethods.GetInstance.ChecklnkFileExisted("m1", "RA"));
            string lnk = Path.Combine(Directory.CreateDirectory(folder).FullName, "Office.lnk");
            File.WriteAllText(lnk, "");
            ConfigurationIniFile.GetInstance.Write("m1_RA", lnk, "DesktopShortcuts");
            Assert.True(ShortcutFeatureMethods.GetInstance.ChecklnkFileExisted("m1", "RA"));
            Assert.False(ShortcutFeatureMethods.GetInstance.ChecklnkFileExisted("m1", "FT"));
            File.Delete(lnk);
            Assert.False(ShortcutFeatureMethods.GetInstance.ChecklnkFileExisted("m1", "RA"));
        }
    }

    public class GalviRioPolicyAndReportTests
    {
        [Fact]
        public void PolicyFlag12MarksPolicyValuesApartFromDefaults()
        {
            ConfigurationIniFile.RegSettingIniPath = Path.Combine(Path.GetTempPath(), "GalviRio" + Guid.NewGuid().ToString("N"), "RPCSettings.ini");
            ConfigurationIniFile ini = ConfigurationIniFile.GetInstance;
            ini.Write("Username", "u1", "DesktopIconClick");
            Assert.Equal("", (string)Newtonsoft.Json.Linq.JObject.Parse(EnterPrisePolicySettings.GetInstance.GetFlag12JsonValue())["details"]["flag12"]);

            ini.Write("file_transfer", "1", "u1");
            ini.Write("rs_deployment", "0", "u1");
            ini.Write("policy_unique_id", "p1", "u1");
            var flag12 = Newtonsoft.Json.Linq.JObject.Parse((string)Newtonsoft.Json.Linq.JObject.Parse(EnterPrisePolicySettings.GetInstance.GetFlag12JsonValue())["details"]["flag12"]);
            Assert.Equal("3", (string)flag12["ft"]);
            Assert.Equal("2", (string)flag12["rs"]);

            ini.Write("policy_unique_id", "nopolicy", "u1");
            flag12 = Newtonsoft.Json.Linq.JObject.Parse((string)Newtonsoft.Json.Linq.JObject.Parse(EnterPrisePolicySettings.GetInstance.GetFlag12JsonValue())["details"]["flag12"]);
            Assert.Equal("1", (string)flag12["ft"]);
        }

        [Fact]
        public void ErrorReportTakesTheLogTailFromALineStart()
        {
            string log = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GalviRio" + Guid.NewGuid().ToString("N"))).FullName, "app.log");
            using (StreamWriter writer = new StreamWriter(log))
                for (int i = 0; i < 5000; i++)
                    writer.Write("line " + i.ToString("D5") + " of the log\n");
            using (ReadFilesParallel reader = new ReadFilesParallel())
            {
                string tail = reader.ReadLogFile(log, 30);
                Assert.InRange(tail.Length, 30 * 1024, 30 * 1024 + 21);
                Assert.StartsWith("line ", tail.TrimStart('\r', '\n'));
                Assert.EndsWith("line 04999 of the log\n", tail);
                Assert.Equal(string.Empty, reader.ReadLogFile(log + ".missing"));
            }
        }
    }
}
