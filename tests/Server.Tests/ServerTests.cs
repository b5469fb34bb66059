using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.Xpo.DB;
using DriverBaseInterfaces;
using JalvoVo;
using MySqlConnector;
using Opc.Ua;
using Opc.Ua.Server;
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
            // Until the logger has made the database and its table, the query fails.
            Assert.True(TestSupport.WaitFor(() =>
            {
                try { return Convert.ToInt64(fixture.Sql("SELECT COUNT(*) FROM `_tblAuditLog` WHERE SourceName = 'PlatformNextIOServer'")) > 0; }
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

        /// <summary>A request's context as the server makes one for a client's session.</summary>
        private static ServerSystemContext Operator(UANodeManager manager)
        {
            ServerSystemContext context = manager.SystemContext.Copy();
            context.UserIdentity = new UserIdentity("operator", "secret");
            return context;
        }

        /// <summary>
        /// A tag as the node manager builds one (its writes go to OnWriteTagValue): a client's
        /// write is applied, and its audit event names the writer and the value written.
        /// </summary>
        [Fact]
        public void ATagWriteIsAppliedAndRaisesItsAuditEvent()
        {
            UANodeManager manager = fixture.Server.UANodeManager;
            var tag = new BaseDataVariableState<double>(null)
            {
                NodeId = new NodeId("Line1.Speed", manager.NamespaceIndex),
                BrowseName = new QualifiedName("Speed", manager.NamespaceIndex),
                DataType = DataTypeIds.Double,
                ValueRank = ValueRanks.Scalar,
                AccessLevel = AccessLevels.CurrentReadOrWrite,
                UserAccessLevel = AccessLevels.CurrentReadOrWrite,
            };
            tag.OnWriteValue = manager.OnWriteTagValue;
            var events = new List<BaseEventState>();
            NodeStateReportEventHandler audit = (context, node, e) => { lock (events) events.Add(e as BaseEventState); };
            ServerObjectState server = ServerNode();
            server.OnReportEvent += audit;
            try
            {
                ServiceResult result = tag.WriteAttribute(Operator(manager), Attributes.Value, NumericRange.Empty, new DataValue(new Variant(42d)));

                Assert.True(ServiceResult.IsGood(result));
                Assert.Equal(42d, tag.Value);
                lock (events)
                    Assert.Contains("operator", Assert.Single(events, e => e?.Message.Value.Text == "Write tag value 42").SourceName.Value);
            }
            finally
            {
                server.OnReportEvent -= audit;
            }
        }

        /// <summary>
        /// A write with an index range on an unsigned integer tag sets that bit: a UInt16 value
        /// with its high bit set gets bit 3 and stays a UInt16.
        /// </summary>
        [Fact]
        public void ABitWriteOnAnUnsignedTagSetsThatBit()
        {
            UANodeManager manager = fixture.Server.UANodeManager;
            var tag = new BaseDataVariableState<ushort>(null)
            {
                NodeId = new NodeId("Line1.Flags", manager.NamespaceIndex),
                ValueRank = ValueRanks.Scalar,
                AccessLevel = AccessLevels.CurrentReadOrWrite,
                UserAccessLevel = AccessLevels.CurrentReadOrWrite,
                Value = 0x8001,
            };
            object value = true;
            StatusCode status = StatusCodes.Good;
            DateTime timestamp = DateTime.UtcNow;

            ServiceResult result = manager.OnWriteTagValue(Operator(manager), tag, NumericRange.Parse("3"), null, ref value, ref status, ref timestamp);

            Assert.True(ServiceResult.IsGood(result));
            Assert.Equal((ushort)0x8009, value);
        }

        /// <summary>
        /// A driver that stops while no other driver runs puts the server in CommunicationFault;
        /// a driver that starts running puts it back to Running.
        /// </summary>
        [Fact]
        public void TheServerStateFollowsTheDriversCommunication()
        {
            MethodInfo stateChanged = typeof(UANodeManager).GetMethod("UANodeManager_StateChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                stateChanged.Invoke(fixture.Server.UANodeManager, new object[] { null, new ComunicationStateArgs { OldState = ComunicationState.Running, NewState = ComunicationState.Stopped } });
                Assert.Equal(ServerState.CommunicationFault, fixture.Server.GetServerState());

                stateChanged.Invoke(fixture.Server.UANodeManager, new object[] { null, new ComunicationStateArgs { OldState = ComunicationState.Stopped, NewState = ComunicationState.Running } });
                Assert.Equal(ServerState.Running, fixture.Server.GetServerState());
            }
            finally
            {
                fixture.Server.UpdateServerState(ServerState.Running);
            }
        }

        /// <summary>
        /// A driver's diagnostic method as the node manager creates one (OnResetDiagnostic): the
        /// call is logged to the event database with the caller's name, and refused, since the
        /// licence starts no driver to run it.
        /// </summary>
        [Fact]
        public void ADriverMethodCallIsLoggedAndRefusedWithoutADriver()
        {
            UAServer server = fixture.StartServer(out _, out int port);
            try
            {
                string database = Path.Combine(fixture.Folder, port + ".Events.xml");
                server.UFUAConfiguration.EventDefaultConnection = InMemoryDataStore.GetConnectionString(database);
                UANodeManager manager = server.UANodeManager;
                var method = new MethodState(null)
                {
                    NodeId = new NodeId("BACnet.ResetDiagnostic", manager.NamespaceIndex),
                    BrowseName = new QualifiedName("ResetDiagnostic", manager.NamespaceIndex),
                    Executable = true,
                    UserExecutable = true,
                };
                method.OnCallMethod = manager.OnResetDiagnostic;

                ServiceResult result = method.Call(Operator(manager), method.NodeId, new List<Variant>(), new List<ServiceResult>(), new List<Variant>());

                Assert.Equal(StatusCodes.BadNodeIdInvalid, result.StatusCode);
                Assert.True(TestSupport.WaitFor(() => Logged(database).Any(e => (string)e.Element("EventMessage") == "Reset Diagnostic" && ((string)e.Element("SourceName") ?? "").Contains("operator"))));
            }
            finally
            {
                server.Stop();
                server.Dispose();
            }
        }

        /// <summary>The entries of an event database kept in the XPO XML store.</summary>
        private static IEnumerable<XElement> Logged(string database)
        {
            return TestSupport.XmlStoreRows(database).Where(e => e.Element("EventMessage") != null);
        }
    }
}
