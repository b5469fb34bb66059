using System.Configuration;
using Xunit;
using Info = UFUAServerInfo.UFUAServerInfo;

namespace Utilities.Tests
{
    public class UFUAServerInfoTests
    {
        private static ApplicationSettingsBase Settings =>
            (ApplicationSettingsBase)typeof(Info).Assembly.GetType("UFUAServerInfo.Properties.Settings").GetProperty("Default").GetValue(null);

        [Fact]
        public void GettersReturnTheSettingsAndThePathsBuiltFromThem()
        {
            Assert.Equal("PlatformNextIOServer", Info.GetServerName());
            Assert.Equal("PlatformNextIOServer.exe", Info.GetProcessName());
            Assert.Equal("Tags", Info.GetTagRootName());
            Assert.Equal("Alarms", Info.GetAlarmRootName());
            Assert.Equal('$', Info.GetDynSettingsSeparator());
            Assert.EndsWith("\\UFUAServer.UAServer.Config.xml", Info.GetServerConfigFile());
            Assert.Equal(Info.GetServerFolder() + "\\Config", Info.GetDriversUIName(Info.GetDriversFolder()));
        }

        [Fact]
        public void BaseAddressesComeFromTheServerConfigurationBesideTheAssembly()
        {
            Assert.Equal(new[] { "opc.tcp://localhost:62541/PlatformNextIOServer", "https://localhost:62542/PlatformNextIOServer" },
                Info.GetCurrentApplicationBaseAddresses());
        }

        [Theory]
        [InlineData("DOM\\user", "user", "DOM")]
        [InlineData("user@dom", "user", "dom")]
        [InlineData("DOM\\\\user", "user", null)]
        [InlineData("NExT_IO_Server", "NExT_IO_Server", null)]
        public void TheCfr21AccountSplitsIntoUserAndDomain(string account, string user, string domain)
        {
            string saved = (string)Settings["CFR21UserName"];
            Settings["CFR21UserName"] = account;
            try
            {
                Assert.Equal(user, Info.GetCFR21UserName());
                Assert.Equal(domain, Info.GetCFR21DomainName());
            }
            finally
            {
                Settings["CFR21UserName"] = saved;
            }
        }
    }
}
