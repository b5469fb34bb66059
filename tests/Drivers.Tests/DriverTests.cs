using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DriverBaseInterfaces;
using DriverCodeBase;
using IpDriverCodeBase;
using Opc.Ua;
using Xunit;
using Platform.Tests;

namespace Drivers.Tests
{
    public class DriverTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly string dir = Path.Combine(Path.GetTempPath(), "drivers-" + Guid.NewGuid().ToString("N"));
        private readonly TestDriver driver = new TestDriver();
        private readonly BlockingCollection<ChangedTagArgs> changes = new BlockingCollection<ChangedTagArgs>();

        public DriverTests()
        {
            Directory.CreateDirectory(dir);
            driver.TagChanged += (sender, e) => changes.Add(e);
        }

        private string Connection => InMemoryDataStore.GetConnectionString(Path.Combine(dir, "project.xml"));

        private void SaveProject(int port, params string[] stations)
        {
            using (IDataLayer idl = XpoDefault.GetDataLayer(Connection, AutoCreateOption.DatabaseAndSchema))
            using (var uow = new UnitOfWork(idl))
            {
                var settings = new TestDriverSettings(uow);
                var channel = new TcpChannelSettings(uow) { Name = "Line1", IPAddress = "127.0.0.1", Port = port, Timeout = 1000, WaitTime = 10, DriverSettings = settings };
                foreach (string station in stations)
                    new StationSettings(uow) { Name = station, ChannelSettings = channel };
                uow.CommitChanges();
            }
        }

        private static TagDefinition Speed(string settings) => new TagDefinition
        {
            NodeId = new NodeId("Line1.Speed", 2),
            DataType = new NodeId(DataTypes.Int16, 0),
            DynamicSettings = settings
        };

        private ChangedTagArgs NextChange(Func<DataValue, bool> match)
        {
            DateTime end = DateTime.UtcNow + Wait;
            ChangedTagArgs change;
            while (changes.TryTake(out change, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (match(change.DataValues[0]))
                    return change;
            }
            throw new TimeoutException("no matching value");
        }

        [Fact]
        public void InitMakesTheChannelsAndStationsOfTheStoredSettings()
        {
            int port = TestSupport.FreePort();
            SaveProject(port, "S1", "S2");

            Assert.True(driver.Init(Connection));

            TcpChannel channel = Assert.IsAssignableFrom<TcpChannel>(Assert.Single(driver.Channels));
            Assert.Equal(("Line1", "127.0.0.1", port, 1000), (channel.Name, channel.TcpSettings.IPAddress, channel.TcpSettings.Port, channel.Timeout));
            Assert.Equal(new[] { "S1", "S2" }, driver.GetStationsNames().OrderBy(s => s));
            Assert.All(channel.Stations, s => Assert.Same(channel, s.Channel));
            Assert.Equal(ComunicationState.Running, driver.State);
        }

        [Theory]
        [InlineData("Drivers.Tests.exe", 1)]
        [InlineData("Missing.Driver.dll", 0)]
        [InlineData(null, 0)] // a driver entry without an assembly name is skipped
        public void DriverListLoadsTheNamedPluginAndNoMissingOne(string assemblyName, int loaded)
        {
            // The server's loading step after its licence check (062 UAServer.2).
            string folder = Path.GetDirectoryName(typeof(TestDriver).Assembly.Location) + Path.DirectorySeparatorChar;

            List<ICommunicationDriver> drivers = Utilities.FindAndLoadDLL.LoadDLLs<ICommunicationDriver>(folder, assemblyName, true);

            Assert.Equal(loaded, drivers.Count);
            Assert.All(drivers, d => Assert.IsType<TestDriver>(d));
        }

        [Fact]
        public void InitWithoutStoredSettingsHasNothingToRun()
        {
            Assert.False(driver.Init(Connection));
            Assert.Empty(driver.Channels);
        }

        [Fact]
        public void TagIsReadFromAndWrittenToTheStationsDevice()
        {
            using (var device = new MemoryDevice())
            {
                device.Memory[10] = 0x34;
                device.Memory[11] = 0x12;
                SaveProject(device.Port, "S1");
                Assert.True(driver.Init(Connection));

                driver.AddDynamics(new List<TagDefinition> { Speed("test:Station=S1;LinkType=ReadWrite;Address=10") });
                ChangedTagArgs read = NextChange(v => StatusCode.IsGood(v.StatusCode));
                Assert.Equal(new NodeId("Line1.Speed", 2), read.NodeId);
                Assert.Equal((short)0x1234, read.DataValues[0].Value);

                object value = (short)-5;
                Assert.Equal(StatusCodes.Good, driver.OnWriteTag(new TagDefinition { NodeId = new NodeId("Line1.Speed", 2) }, ref value));
                lock (device.Memory)
                    Assert.Equal(new byte[] { 0xFB, 0xFF }, device.Memory.Skip(10).Take(2));
                Assert.Equal((short)-5, NextChange(v => (v.Value as short?) == -5).DataValues[0].Value);
            }
        }

        [Fact]
        public void UnreachableDeviceGivesItsTagsAndWritesBadCommunication()
        {
            SaveProject(TestSupport.FreePort(), "S1");
            Assert.True(driver.Init(Connection));

            driver.AddDynamics(new List<TagDefinition> { Speed("test:Station=S1;LinkType=ReadWrite;Address=0") });

            Assert.Equal(StatusCodes.BadCommunicationError, NextChange(v => StatusCode.IsBad(v.StatusCode)).DataValues[0].StatusCode.Code);
            object value = (short)1;
            Assert.Equal(StatusCodes.BadCommunicationError, driver.OnWriteTag(Speed(null), ref value));
        }

        [Theory]
        [InlineData("test:Station=S1;LinkType=Input;Address=0", StatusCodes.BadNotWritable)]
        [InlineData("test:Station=S1;LinkType=ReadOnly;Address=0", StatusCodes.BadNotWritable)]
        [InlineData("test:Station=S9;LinkType=Output;Address=0", StatusCodes.BadNodeIdUnknown)]
        public void WriteIsRefusedForReadTagsAndTagsOfNoStation(string settings, uint expected)
        {
            SaveProject(TestSupport.FreePort(), "S1");
            var events = new List<SystemEventArgs>();
            driver.SystemEvent += (sender, e) => events.Add(e);
            Assert.True(driver.Init(Connection));

            driver.AddDynamics(new List<TagDefinition> { Speed(settings) });
            object value = (short)1;

            Assert.Equal(expected, driver.OnWriteTag(Speed(null), ref value));
            Assert.Equal(expected == StatusCodes.BadNodeIdUnknown, events.Any(e => e.sourceNode == new NodeId("Line1.Speed", 2)));
        }

        public void Dispose()
        {
            driver.Terminate();
            Directory.Delete(dir, true);
        }
    }
}
