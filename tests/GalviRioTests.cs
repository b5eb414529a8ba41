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
        public void SleepTimeIsShownInHoursMinutesOrOff()
        {
            Assert.Equal(GalviRio.Properties.strings.String_Off, CommonMethods.SleepTimeMessage(0));
            Assert.Equal(GalviRio.Properties.strings.String_30Minutes, CommonMethods.SleepTimeMessage(1800));
            Assert.Equal(GalviRio.Properties.strings.String_2Hour, CommonMethods.SleepTimeMessage(7200));
            Assert.Equal("45 " + GalviRio.Properties.strings.String_Minutes, CommonMethods.SleepTimeMessage(2700));
        }
    }
}
