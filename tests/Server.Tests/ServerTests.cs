using System;
using System.Net.Sockets;
using JalvoVo;
using MySqlConnector;
using Opc.Ua;
using Xunit;
using Platform.Tests;

namespace Server.Tests
{
    [Collection("server")]
    public class ServerTests
    {
        private const string ServerTemperature = "6a1d0c2e-0000-4000-8000-000000000100";
        private const string Speed = "6a1d0c2e-0000-4000-8000-000000000102";

        private readonly ServerFixture fixture;

        public ServerTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The host starts the server on the shipped project. Building the tags stops at the first
        /// tag: the server's settings are read under hidden key names (Settings.Designer calls
        /// ResourceDecryptor for every key), so the read of AddOptionalProperties throws; the node
        /// manager catches it, and the server keeps running without the project's tags.
        /// </summary>
        [Theory]
        [InlineData(ServerTemperature)]
        [InlineData(Speed)]
        public void TheHostStartsTheServerAndTheTagBuildStopsOnAHiddenSettingKey(string tag)
        {
            Assert.True(fixture.Server.IsStarted);
            Assert.Equal(ServerState.Running, fixture.Server.GetServerState());
            Assert.Null(fixture.Tag(tag));
        }

        /// <summary>
        /// The driver list's assemblies are found beside the program and loaded, but the licence
        /// grants no driver instances, so no driver is initialised (none running, idle or faulted).
        /// </summary>
        [Fact]
        public void TheListedDriversLoadButTheLicenceStartsNone()
        {
            foreach (string assembly in new[] { "BACnet", "GESRTP2", "IEC60870_5_104", "IEC61850", "MelsecFX", "MpiPcAdapter", "OmronEthernetIP", "SNMP" })
                Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == assembly);
            Assert.Empty(fixture.Server.CommDrivers);
            Assert.Empty(fixture.Server.CommDriversDisabled);
            Assert.Empty(fixture.Server.CommDriversFaulted);
        }

        private ServerObjectState ServerNode()
        {
            return (ServerObjectState)fixture.Server.ServerInstance.DiagnosticsNodeManager.FindPredefinedNode(ObjectIds.Server, typeof(ServerObjectState));
        }

        [Fact]
        public void ServerStateAndServiceLevelAreUpdated()
        {
            fixture.Server.UpdateServiceLevel(200);
            Assert.Equal((byte)200, ServerNode().ServiceLevel.Value);

            fixture.Server.UpdateServerState(ServerState.CommunicationFault);
            try
            {
                Assert.Equal(ServerState.CommunicationFault, fixture.Server.GetServerState());
                Assert.Equal(ServerState.CommunicationFault, ServerNode().ServerStatus.State.Value);
            }
            finally
            {
                fixture.Server.UpdateServerState(ServerState.Running);
            }
        }

        [Fact]
        public void TheServerObjectShowsAuditingAndNoRedundancy()
        {
            ServerObjectState server = ServerNode();
            Assert.True(server.Auditing.Value);
            Assert.Equal(RedundancySupport.None, server.ServerRedundancy.RedundancySupport.Value);
        }

        /// <summary>Without the server and networking licence modules every session is refused.</summary>
        [Fact]
        public void AnUnlicensedServerRefusesClientSessions()
        {
            var error = Assert.Throws<ServiceResultException>(() => fixture.Connect().Dispose());
            Assert.True(StatusCode.IsBad(error.StatusCode));
        }

        /// <summary>
        /// The user store opens only from command-line options whose names are hidden strings, so
        /// no user is found and every user name is refused, a wrong password as well.
        /// </summary>
        [Theory]
        [InlineData("admin", "wrong")]
        [InlineData("operator", "secret")]
        public void AUserNameLogonIsRefusedWhenTheUserIsNotFound(string user, string password)
        {
            // The refusal's message is a hidden byte string, which the message formatting cannot
            // take, so the refusal surfaces as that error rather than BadUserAccessDenied.
            Assert.ThrowsAny<Exception>(() => fixture.Server.AuthenticateUser(user, password));
        }

        [Fact]
        public void AnEmptyUserNameIsRefusedAsAnInvalidToken()
        {
            var error = Assert.Throws<ServiceResultException>(() => fixture.Server.AuthenticateUser(" ", "secret"));
            Assert.Equal(StatusCodes.BadIdentityTokenInvalid, error.StatusCode);
        }

        /// <summary>
        /// The host's events (the server's state changes as it starts) land in the event database
        /// its sample names, not in the safe files.
        /// </summary>
        [Fact]
        public void TheHostsEventsLandInItsEventDatabase()
        {
            Assert.SkipWhen(fixture.Database == null, "PLATFORM_TEST_MYSQL is not set");
            string table = "`" + new MySqlConnectionStringBuilder(fixture.Database).Database + "`.`_tblAuditLog`";
            Assert.True(TestSupport.WaitFor(() =>
            {
                try { return Convert.ToInt64(fixture.Sql("SELECT COUNT(*) FROM " + table + " WHERE SourceName = 'PlatformNextIOServer'")) > 0; }
                catch (MySqlException) { return false; }
            }, 60000));
        }

        [Fact]
        public void AStoppedServerNoLongerListens()
        {
            UAServer server = fixture.StartServer(out string url, out int port);
            using (var client = new TcpClient())
                client.Connect("127.0.0.1", port);
            server.Stop();
            server.Dispose();
            Assert.Throws<SocketException>(() => { using (var client = new TcpClient()) client.Connect("127.0.0.1", port); });
        }
    }
}
