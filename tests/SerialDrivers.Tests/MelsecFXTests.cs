using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using MelsecFX;
using MelsecFX.Properties;
using Opc.Ua;
using Xunit;

namespace SerialDrivers.Tests
{
    public class MelsecFXTests : DriverFixture<MelsecFXDriver>
    {
        private readonly FakeFxPlc plc;

        public MelsecFXTests()
        {
            plc = new FakeFxPlc(Pty);
        }

        private void StartPlc() => Start(uow =>
        {
            MelsecFXChannelSettings channel = Port(new MelsecFXChannelSettings(uow));
            channel.DriverSettings = new MelsecFXDriverSettings(uow);
            new MelsecFXStationSettings(uow) { Name = "PLC1", ChannelSettings = channel };
        });

        [Fact]
        public void ConnectsAndReadsAndWritesRegistersAndBits()
        {
            plc.Memory[0x10C8] = 0x34; // D100
            plc.Memory[0x10C9] = 0x12;
            plc.Memory[0x0101] = 0x20; // M8..M15: M13
            StartPlc();

            Driver.AddDynamics(new List<DriverBaseInterfaces.TagDefinition>
            {
                Tag("D100", DataTypes.Int16, "melsecfx:Station=PLC1;LinkType=ReadWrite;Address=D100"),
                Tag("M13", DataTypes.Boolean, "melsecfx:Station=PLC1;LinkType=ReadWrite;Address=M13"),
                Tag("Y7", DataTypes.Boolean, "melsecfx:Station=PLC1;LinkType=Output;Address=Y7")
            });
            Assert.Equal((short)0x1234, NextValue("D100", v => StatusCode.IsGood(v.StatusCode)).Value);
            Assert.Equal(true, NextValue("M13", v => StatusCode.IsGood(v.StatusCode)).Value);

            Assert.Equal(StatusCodes.Good, Write("D100", (short)-5));
            Assert.Equal(StatusCodes.Good, Write("M13", false));
            Assert.Equal(StatusCodes.Good, Write("Y7", true));
            lock (plc.Memory)
                Assert.Equal(new byte[] { 0xFB, 0xFF, 0x00, 0x80 }, new[] { plc.Memory[0x10C8], plc.Memory[0x10C9], plc.Memory[0x0101], plc.Memory[0x00A0] });
            Assert.Equal(false, NextValue("M13", v => false.Equals(v.Value)).Value);
        }

        [Fact]
        public void MissingSettingsAreReportedAndDefaultedAndSavedSettingsLoad()
        {
            var events = new List<DriverBaseInterfaces.SystemEventArgs>();
            Driver.SystemEvent += (sender, e) => events.Add(e);
            using (IDataLayer idl = XpoDefault.GetDataLayer(Connection, AutoCreateOption.DatabaseAndSchema))
            {
                Assert.True(Driver.LoadDriverSettings(idl));
                Assert.Empty(Driver.Channels);
                Assert.StartsWith(Resources.ErrorLoadingDriverSettings.Substring(0, 10), Assert.Single(events).EventName);

                Driver.SaveDriverSettings(idl);
                Assert.True(Driver.LoadDriverSettings(idl));
                Assert.IsType<MelsecFXDriverSettings>(Driver.Settings);
                Assert.Single(events);
            }
        }

        [Fact]
        public void SilentPlcIsNotConnectedAndItsTagsGoBad()
        {
            plc.Silent = true;
            StartPlc();

            Driver.AddDynamics(new List<DriverBaseInterfaces.TagDefinition> { Tag("D0", DataTypes.Int16, "melsecfx:Station=PLC1;LinkType=ReadWrite;Address=D0") });

            Assert.Equal(StatusCodes.BadCommunicationError, NextValue("D0", v => StatusCode.IsBad(v.StatusCode)).StatusCode.Code);
            Assert.Equal(StatusCodes.BadCommunicationError, Write("D0", (short)1));
        }

        [Theory]
        [InlineData(FakeFxPlc.Faults.Nak, false, MelsecFXErrorCodes.ErrorCodeNakReplyToInputRequest)]
        [InlineData(FakeFxPlc.Faults.Nak, true, MelsecFXErrorCodes.ErrorCodeNakReplyToOutputCommand)]
        [InlineData(FakeFxPlc.Faults.BadSum, false, MelsecFXErrorCodes.ErrorCodeFcs)]
        [InlineData(FakeFxPlc.Faults.NoEtx, false, MelsecFXErrorCodes.ErrorCodeEtx)]
        [InlineData(FakeFxPlc.Faults.Short, false, MelsecFXErrorCodes.ErrorCodeIncompleteFrame)]
        public void BadReplyTakesItsErrorCode(FakeFxPlc.Faults fault, bool write, MelsecFXErrorCodes expected)
        {
            var uow = new UnitOfWork();
            Channel channel = Driver.CreateChannel(Port(new MelsecFXChannelSettings(uow)));
            Station station = Driver.CreateStation(new MelsecFXStationSettings(uow) { Name = "PLC1" });
            channel.AddStation(station);
            CommJob job = station.CreateJob(Driver.CreateTag(Tag("D1", DataTypes.Int16, "melsecfx:Station=PLC1;Address=D1")));
            job.IsWrite = write;
            job.WriteValue = (short)1;
            try
            {
                Assert.True(channel.DeviceOpen());
                plc.Fault = fault;

                byte[] data = null;
                Assert.Equal((DriverErrorCodes)expected, write ? channel.WriteJob(job) : channel.ReadJob(job, out data));
                Assert.Null(data);
                Driver.GetDriverErrorInfo((int)expected, out uint quality, out string error);
                Assert.Equal(StatusCodes.BadCommunicationError, quality);
                Assert.False(string.IsNullOrEmpty(error));
            }
            finally
            {
                channel.DeviceClose();
            }
        }
    }
}
