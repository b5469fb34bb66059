using System.Collections.Generic;
using System.Net;
using OPCUAViewModel;
using XpoHelpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpcUaClient.Tests
{
    /// <summary>The connection registry's static session settings and their rules.</summary>
    public class SessionSettingsTests
    {
        [Fact]
        public void SettingsAreFoundByExactNameThenByPartThenByTheTextAfterADash()
        {
            SessionSettings line = new SessionSettings { PublishingInterval = 250 };
            RealTimeConnectionManagerViewModel.AddSessionSettings("Line10@gsHost", line);

            Assert.Same(line, RealTimeConnectionManagerViewModel.GetSession("Line10@gsHost"));
            Assert.Same(line, RealTimeConnectionManagerViewModel.GetSession("Line10"));
            Assert.Same(line, RealTimeConnectionManagerViewModel.GetSession("Plant-Line10"));
            SessionSettings unknown = RealTimeConnectionManagerViewModel.GetSession("gsNoSuchSession");
            Assert.Same(unknown, RealTimeConnectionManagerViewModel.GetSession("gsNoOtherSession"));
            Assert.NotSame(line, unknown);

            SessionSettings replaced = new SessionSettings();
            RealTimeConnectionManagerViewModel.AddSessionSettings("Line10@gsHost", replaced);
            Assert.Same(replaced, RealTimeConnectionManagerViewModel.GetSession("Line10@gsHost"));
        }

        [Fact]
        public void ANameIsNotFoundInTheKeyOfALongerName()
        {
            SessionSettings line = new SessionSettings();
            RealTimeConnectionManagerViewModel.AddSessionSettings("pmUnit10@pmHost", line);

            Assert.NotSame(line, RealTimeConnectionManagerViewModel.GetSession("pmUnit1"));
            Assert.NotSame(line, RealTimeConnectionManagerViewModel.GetSession("Plant-pmUnit1"));
        }

        [Theory]
        [InlineData("XpoProvider=MSSqlServer;Data Source=SRV\\SQLEXPRESS;Initial Catalog=Recipes", "SRV2\\SQLEXPRESS")]
        [InlineData("XpoProvider=MSSqlServer;Data Source=SRV;Initial Catalog=Recipes", "SRV2")]
        [InlineData("XpoProvider=MSSqlServer;Data Source=OTHER;Initial Catalog=Recipes", "OTHER")]
        public void ADataSourceOnARenamedServerIsRewrittenAndOthersAreKept(string connection, string server)
        {
            SessionSettings settings = new SessionSettings();
            settings.MapAppNameSettings.Add("SRV", new AppNameSettings { HostNameRenamed = "SRV2" });
            RealTimeConnectionManagerViewModel.AddSessionSettings("renSession", settings);

            string result = RealTimeConnectionManagerViewModel.ReplaceServerRenamedOnDataSource(connection, "renSession");

            Assert.Equal(server, XpoHelper.GetDataSourceServer(result, false));
            if (server == "OTHER")
                Assert.Equal(connection, result);
        }

        [Fact]
        public void AFileStoreHasNoServerToRename()
        {
            string connection = "XpoProvider=InMemoryDataStore;Data Source=recipes.xml";
            Assert.Equal(connection, RealTimeConnectionManagerViewModel.ReplaceServerRenamedOnDataSource(connection, "renSession"));
        }

        [Theory]
        [InlineData("AppHere", false)]
        [InlineData("AppElsewhere", true)]
        [InlineData("AppUnresolved", false)]
        [InlineData("AppNotRenamed", false)]
        [InlineData("AppUnknown", false)]
        public void AServerIsRemoteOnlyWhenRenamedToAnotherMachine(string app, bool remote)
        {
            SessionSettings parent = new SessionSettings();
            parent.MapAppNameSettings.Add("AppHere", new AppNameSettings { HostNameRenamed = Dns.GetHostName().ToUpperInvariant() });
            parent.MapAppNameSettings.Add("AppElsewhere", new AppNameSettings { HostNameRenamed = "other-machine" });
            parent.MapAppNameSettings.Add("AppUnresolved", new AppNameSettings { HostNameRenamed = "Unresolved-Host-Name" });
            parent.MapAppNameSettings.Add("AppNotRenamed", new AppNameSettings());
            RealTimeConnectionManagerViewModel.AddSessionSettings("remParent", parent);
            // A session without entries of its own takes its parent's.
            RealTimeConnectionManagerViewModel.AddSessionSettings("remChild", new SessionSettings { ParentTitle = "remParent" });

            Assert.Equal(remote, RealTimeConnectionManagerViewModel.IsSessionServerRemote("remParent", app));
            Assert.Equal(remote, RealTimeConnectionManagerViewModel.IsSessionServerRemote("remChild", app));
        }
    }
}
