using System;
using System.Collections.Generic;
using System.Linq;
using LanroTix.ComponentService;
using Opc.Ua;
using OPCUAViewModel;
using Utilities;
using Xunit;

namespace Config.Tests
{
    public class LanroTixTests : IDisposable
    {
        readonly LanroTixManagerComponent server = new LanroTixManagerComponent();
        readonly SampleProject sample;

        public LanroTixTests()
        {
            sample = new SampleProject(server);
        }

        public void Dispose()
        {
            ((IDisposable)server).Dispose();
            sample.Dispose();
        }

        [Theory]
        [InlineData("Temperature", "ns=2;g=f0000000-0000-0000-0000-000000000001", "Temperature (SampleServer)")]
        [InlineData("Line1\\Pump", "ns=2;g=f0000000-0000-0000-0000-000000000002", "Line1\\Pump (SampleServer)")]
        public void TagEntityReferenceNamesTheTagsNode(string tag, string nodeId, string humanReadable)
        {
            OPCUAEntityReference reference = XmlHelper.FromXml<OPCUAEntityReference>(server.GetTagEntityReference(sample.Project, tag, null, true));
            Assert.Equal(nodeId, reference.NodeId.ToString());
            Assert.Equal(humanReadable, reference.HumanReadable);
            Assert.Equal("SampleServer", reference.AppName);
            Assert.Equal("opc.tcp://localhost:48400/SampleServer", reference.EndpointUrl);
        }

        [Fact]
        public void UnknownTagHasNoEntityReference()
        {
            Assert.Null(server.GetTagEntityReference(sample.Project, "Missing", null, true));
        }

        [Fact]
        public void NodeIdAndServerEntityReferences()
        {
            OPCUAEntityReference node = XmlHelper.FromXml<OPCUAEntityReference>(server.GetNodeIdEntityReference(sample.Project, "Pump", "urn:sample"));
            Assert.Equal("ns=2;s=urn:sample/Pump", node.NodeId.ToString());
            OPCUAEntityReference root = XmlHelper.FromXml<OPCUAEntityReference>(server.GetServerEntityReference(sample.Project));
            Assert.Equal(ObjectIds.Server, root.NodeId);
        }

        const string Database = "XpoProvider=MySql;Server=localhost;User ID=platform;Password=platform;Database=sampleproject";

        [Fact]
        public void ConnectionsOfTheHistorianEventsAuditAndDataLoggers()
        {
            Assert.Equal(Database, server.GetHistorianDefaultConnection(sample.Project));
            Assert.Equal(Database, server.GetEventDefaultConnection(sample.Project));
            Assert.Equal("XpoProvider=InMemoryDataStore;Data Source=AuditTrace.xml", server.GetAuditTraceDefaultConnection(sample.Project));
            Assert.Contains("ArchiveData", server.GetHistorianConnection(sample.Project, "Archive"));
            Assert.Equal(new Dictionary<string, string> {
                { "Archive", "XpoProvider=InMemoryDataStore;Data Source=Archive.xml" },
                { "Fast", Database } }, server.GetHistorianConnections(sample.Project).OrderBy(p => p.Key));
            Assert.Equal("InMemoryDataStore;XpoProvider=InMemoryDataStore;Data Source=Production.xml", server.GetDataLoggerConnection(sample.Project, "Production"));
            Assert.Equal(string.Empty, server.GetDataLoggerConnection(sample.Project, "Missing"));
        }

        [Fact]
        public void NameListsAndDataLoggerDetails()
        {
            Assert.Equal(new[] { "Archive", "Fast" }, server.GetHistoricalSettingsNameList(sample.Project).OrderBy(n => n));
            Assert.Equal(new[] { "Production" }, server.GetDataLoggerSettingsNameList(sample.Project));
            Assert.Equal(new[] { "Temperature" }, server.GetDataLoggerColumnList(sample.Project, "Production"));
            Assert.True(server.UsesAggreagatedTables(sample.Project, "Production"));
            Assert.False(server.UsesAggreagatedTables(sample.Project, "Missing"));
        }

        [Fact]
        public void EngineeringUnitsOfTheTags()
        {
            Assert.Equal("degC[0,100]", server.GetTagEngineeringUnit(sample.Project, "f0000000-0000-0000-0000-000000000001"));
            Assert.Equal(string.Empty, server.GetTagEngineeringUnit(sample.Project, "f0000000-0000-0000-0000-000000000002"));
            Assert.Equal(new Dictionary<string, string> { { "f0000000-0000-0000-0000-000000000001", "degC[0,100]" } }, server.GetTagsEngineeringUnit(sample.Project));
        }

        [Fact]
        public void ServerUrisAndApplicationName()
        {
            Assert.Equal(new[] { "SampleServer", "SampleServerBackup" }, server.GetServerUriArray(sample.Project));
            Assert.Equal("SampleServer", server.GetDefApplicationName(sample.Project));
            Assert.Equal("d0000000-0000-0000-0000-000000000001", server.GetServerConfigurationId(sample.Project));
        }
    }
}
