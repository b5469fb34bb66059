using System.Collections.Generic;
using DevExpress.Xpo;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using MpiPcAdapter;
using Opc.Ua;
using Xunit;

namespace SerialDrivers.Tests
{
    public class MpiPcAdapterTests : DriverFixture<MpiPcAdapterDriver>
    {
        private const byte DataBlock = 0x84, Memory = 0x83;
        private readonly FakeMpiAdapter adapter;

        public MpiPcAdapterTests()
        {
            adapter = new FakeMpiAdapter(Pty);
        }

        private MpiPcAdapterChannelSettings Line(UnitOfWork uow) => Port(new MpiPcAdapterChannelSettings(uow) { CommPortBaudRate = 38400 });

        [Fact]
        public void ConnectsThroughTheAdapterAndReadsAndWritesTags()
        {
            adapter.Area(DataBlock, 1)[10] = 0x12; // DB1.DBW10, big-endian
            adapter.Area(DataBlock, 1)[11] = 0x34;
            adapter.Area(Memory, 0)[3] = 0x20; // M3.5
            Start(uow =>
            {
                MpiPcAdapterChannelSettings line = Line(uow);
                line.DriverSettings = new MpiPcAdapterDriverSettings(uow);
                new MpiPcAdapterStationSettings(uow) { Name = "PLC1", DeviceID = 2, ChannelSettings = line };
            });

            Driver.AddDynamics(new List<DriverBaseInterfaces.TagDefinition>
            {
                Tag("Speed", DataTypes.Int16, "mpi:Station=PLC1;LinkType=ReadWrite;Address=DB1.DBW10"),
                Tag("Run", DataTypes.Boolean, "mpi:Station=PLC1;LinkType=ReadWrite;Address=M3.5")
            });
            Assert.Equal((short)0x1234, NextValue("Speed", v => StatusCode.IsGood(v.StatusCode)).Value);
            Assert.Equal(true, NextValue("Run", v => StatusCode.IsGood(v.StatusCode)).Value);

            Assert.Equal(StatusCodes.Good, Write("Speed", (short)-5));
            Assert.Equal(StatusCodes.Good, Write("Run", false));
            lock (adapter.Memory)
                Assert.Equal(new byte[] { 0xFF, 0xFB, 0x00 }, new[] { adapter.Area(DataBlock, 1)[10], adapter.Area(DataBlock, 1)[11], adapter.Area(Memory, 0)[3] });
            Assert.Equal((short)-5, NextValue("Speed", v => (v.Value as short?) == -5).Value);
        }

        [Theory]
        [InlineData(true, "V161 23")]
        [InlineData(false, "V5.4 x1")]
        public void AdapterThatDoesNotAnswerOrIdentifyItselfIsNotConnected(bool silent, string identification)
        {
            adapter.Silent = silent;
            adapter.Identification = identification;
            Channel channel = Driver.CreateChannel(Line(new UnitOfWork()));

            Assert.False(channel.DeviceOpen());
            Assert.False(channel.IsDeviceOpen());
        }

        [Fact]
        public void BadReplyFrameFailsTheReadAndTheNextReadConnectsAgain()
        {
            adapter.Area(DataBlock, 1)[0] = 7;
            var uow = new UnitOfWork();
            Channel channel = Driver.CreateChannel(Line(uow));
            Station station = Driver.CreateStation(new MpiPcAdapterStationSettings(uow) { Name = "PLC1" });
            channel.AddStation(station);
            CommJob job = station.CreateJob(Driver.CreateTag(Tag("B", DataTypes.Byte, "mpi:Station=PLC1;Address=DB1.DBB0")));
            try
            {
                Assert.True(channel.DeviceOpen());
                Assert.Equal(DriverErrorCodes.NoError, channel.ReadJob(job, out byte[] data));
                adapter.CorruptNextReply = true;

                Assert.Equal(DriverErrorCodes.ChecksumError, channel.ReadJob(job, out data));
                Assert.Null(data);
                Assert.Equal(DriverErrorCodes.NoError, channel.ReadJob(job, out data));
                Assert.Equal(new byte[] { 7 }, data);
            }
            finally
            {
                channel.DeviceClose();
            }
        }
    }
}
