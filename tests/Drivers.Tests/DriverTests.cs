using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DriverBaseInterfaces;
using Opc.Ua;
using SNMP;
using Xunit;
using Platform.Tests;

namespace Drivers.Tests
{
    /// <summary>The base's Init and write path, run through the SNMP driver, whose Init has no licence check.</summary>
    public class DriverTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "drivers-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly SNMPDriver driver = new SNMPDriver();

        private string Connection => InMemoryDataStore.GetConnectionString(file);

        /// <summary>Stores a channel to an agent port where nothing answers, with the stations named.</summary>
        private void Store(params string[] stations)
        {
            using (IDataLayer idl = XpoDefault.GetDataLayer(Connection, AutoCreateOption.DatabaseAndSchema))
            using (var uow = new UnitOfWork(idl))
            {
                var channel = new SNMPChannelSettings(uow) { Name = "Agent", IPAddress = "127.0.0.1", Port = TestSupport.FreePort(), Timeout = 1000, WaitTime = 10, DriverSettings = new SNMPDriverSettings(uow) };
                foreach (string station in stations)
                    new SNMPStationSettings(uow) { Name = station, ChannelSettings = channel };
                uow.CommitChanges();
            }
        }

        [Fact]
        public void InitRunsTheChannelsAndStationsOfTheStoredSettingsAndNothingWithoutThem()
        {
            Assert.False(driver.Init(Connection));
            Assert.Empty(driver.Channels);

            Store("S1", "S2");
            Assert.True(driver.Init(Connection));

            SNMPChannel channel = Assert.IsType<SNMPChannel>(Assert.Single(driver.Channels));
            Assert.Equal(("Agent", 1000), (channel.Name, channel.Timeout));
            Assert.Equal(new[] { "S1", "S2" }, channel.Stations.Select(s => s.Name).OrderBy(s => s));
            Assert.All(channel.Stations, s => Assert.Same(channel, s.Channel));
            Assert.Equal(ComunicationState.Running, driver.State);
        }

        [Theory]
        [InlineData("snmp:Station=S1;LinkType=Input;OID=1.3.6.1.2.1.1.5.0", StatusCodes.BadNotWritable)]
        [InlineData("snmp:Station=S1;LinkType=ReadOnly;OID=1.3.6.1.2.1.1.5.0", StatusCodes.BadNotWritable)]
        [InlineData("snmp:Station=S9;LinkType=Output;OID=1.3.6.1.2.1.1.5.0", StatusCodes.BadNodeIdUnknown)]
        public void WriteIsRefusedForReadTagsAndTagsOfNoStation(string settings, uint expected)
        {
            var node = new NodeId("Line1.Name", 2);
            var reported = new List<NodeId>();
            driver.SystemEvent += (sender, e) => { lock (reported) reported.Add(e.sourceNode); };
            Store("S1");
            Assert.True(driver.Init(Connection));

            driver.AddDynamics(new List<TagDefinition> { new TagDefinition { NodeId = node, DataType = new NodeId(DataTypes.String, 0), DynamicSettings = settings } });
            object value = "name";

            Assert.Equal(expected, driver.OnWriteTag(new TagDefinition { NodeId = node }, ref value));
            lock (reported)
                Assert.Equal(expected == StatusCodes.BadNodeIdUnknown, reported.Contains(node));
        }

        public void Dispose()
        {
            driver.Terminate();
            File.Delete(file);
        }
    }
}
