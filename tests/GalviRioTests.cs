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

    public class GalviRioHostKeyTests
    {
        [Fact]
        public void KeyWithBackslashStaysPlainAndOnlyTheBarIsSpecial()
        {
            // the launcher reads a stored key back by the first commit's rule, which takes \ as plain
            Assert.False(UnicodeConversionUtility.GetInstance.IsSpecialCharacterForPK(@"C:\key"));
            Assert.True(UnicodeConversionUtility.GetInstance.IsSpecialCharacterForPK("a|b"));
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

    public class GalviRioMappingTests
    {
        [Fact]
        public void ProductTablesFindTheirValuesOrNothing()
        {
            ProductInfo.ProductType = ProductTypeEnum.RemotePC;
            Assert.Equal("GalviRio", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI));
            Assert.Equal("RPCService", SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC));
            Assert.StartsWith("https://", SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Login));
            ProductInfo.ProductType = ProductTypeEnum.Mirror;
            Assert.Equal(string.Empty, SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FullUI));
            ProductInfo.ProductType = ProductTypeEnum.RemotePC;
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

        [Fact]
        public void RestartMessageCarriesAnyHostNameAndOtherMessagesKeepTheirKeys()
        {
            string restart = Newtonsoft.Json.JsonConvert.SerializeObject(new RPCWebOpener.HostLoggInStateMessageTo { message_type = "MESSAGE_TO", to_machine_id = "m1",
                message_details = new RPCWebOpener.HostLoggInStateMessageToDetails { type = "saferestart", hostdesc = "Ann's \"Office\" C:\\PC", viewer_pt = "pt" } });
            Assert.Equal("Ann's \"Office\" C:\\PC", (string)Newtonsoft.Json.Linq.JObject.Parse(restart)["message_details"]["hostdesc"]);
            string chat = Newtonsoft.Json.JsonConvert.SerializeObject(new RPCWebOpener.HostLoggInStateMessageToDetails { type = "2", operation = "chat" });
            Assert.DoesNotContain("hostdesc", chat);
            Assert.DoesNotContain("viewer_pt", chat);
        }
    }

    public class GalviRioNetworkTests
    {
        [Fact]
        public void NoInternetBannerStaysOffWhenTheNetworkListReportsInternet()
        {
            NetworkDiagnostics info = NetworkDiagnostics.NoInternet();
            Assert.True(info.ShouldShowNetworkBanner());
            info.InternetAvailable = true;
            Assert.False(info.ShouldShowNetworkBanner());
        }
    }
}
