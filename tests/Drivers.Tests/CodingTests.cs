using System.Collections.Generic;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using MelsecFX;
using Opc.Ua;
using Xunit;

namespace Drivers.Tests
{
    public class CodingTests
    {
        /// <summary>The job a MELSEC FX station makes of a tag of the driver (the base's CommJob).</summary>
        private static CommJob NewJob(uint type, uint dimension = 0, uint byteOffset = 0, uint bitOffset = 0)
        {
            var driver = new MelsecFXDriver();
            Station station = driver.CreateStation(new MelsecFXStationSettings(new UnitOfWork()) { Name = "PLC1" });
            var definition = new TagDefinition { NodeId = new NodeId("t", 2), DataType = new NodeId(type, 0), ArrayDimension = dimension };
            return station.CreateJob(driver.CreateTag(definition, byteOffset, bitOffset));
        }

        public static IEnumerable<object[]> Values => new[]
        {
            new object[] { DataTypes.Int16, 0u, 1u, 0u, new byte[] { 0, 0xFE, 0xFF }, (short)-2 },
            new object[] { DataTypes.UInt32, 0u, 0u, 0u, new byte[] { 1, 2, 3, 4 }, 0x04030201u },
            new object[] { DataTypes.Float, 0u, 0u, 0u, new byte[] { 0, 0, 0xC0, 0x3F }, 1.5f },
            new object[] { DataTypes.Boolean, 0u, 0u, 3u, new byte[] { 0x08 }, true },
            new object[] { DataTypes.Byte, 3u, 1u, 0u, new byte[] { 0, 5, 6, 7 }, new byte[] { 5, 6, 7 } },
            new object[] { DataTypes.String, 4u, 0u, 0u, new byte[] { (byte)'A', (byte)'B', 0, 0 }, "AB" },
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void JobDataCarriesTagValuesAtTheirOffsets(uint type, uint dimension, uint byteOffset, uint bitOffset, byte[] data, object value)
        {
            CommJob job = NewJob(type, dimension, byteOffset, bitOffset);
            Tag tag = job.TagsList[0];
            var changed = new List<Tag>();

            job.SetJobData(data, ref changed);
            Assert.Equal(value, Assert.Single(changed).Value.Value);
            Assert.True(StatusCode.IsGood(tag.Value.StatusCode));

            changed.Clear();
            job.SetJobData(data, ref changed);
            Assert.Empty(changed);

            job.WriteValue = value;
            object written = null;
            job.GetJobData(ref written);
            Assert.Equal(data, written);
        }

        [Fact]
        public void TagWhoseBytesAreMissingKeepsItsValue()
        {
            CommJob job = NewJob(DataTypes.Int32, 0, 2);
            var changed = new List<Tag>();
            job.SetJobData(new byte[4], ref changed);

            Assert.Empty(changed);
            Assert.Equal(StatusCodes.BadWaitingForInitialData, job.TagsList[0].Value.StatusCode.Code);
        }

        [Theory]
        [InlineData("gesrtp2:Station=PLC1;LinkType=ReadWrite;Area=%R", true, "PLC1", LinkType.ReadWrite)]
        [InlineData("Station=PLC1", true, "PLC1", LinkType.Input)]
        [InlineData("snmp:station=Agent;linktype=output;Oid=1.3.6.1:0", true, "Agent", LinkType.Output)]
        [InlineData("[GESRTP2]/Line1/PLC2/LinkType=Output;Area=%Q", true, "PLC2", LinkType.Output)]
        [InlineData("[GESRTP2]/Line1", false, null, LinkType.Input)]
        [InlineData("gesrtp2:LinkType=Input", false, null, LinkType.Input)]
        [InlineData("gesrtp2:Station=PLC1;LinkType=Sideways", false, "PLC1", LinkType.Input)]
        [InlineData("gesrtp2:Station=PLC1;%R100", false, "PLC1", LinkType.Input)]
        [InlineData("", false, null, LinkType.Input)]
        public void DynamicSettingsNameTheStationAndLinkType(string text, bool valid, string station, LinkType linkType)
        {
            var settings = new DynTagSettings();

            Assert.Equal(valid, settings.TryParse(text));
            if (valid)
                Assert.Equal((station, linkType), (settings.Station, settings.TagLinkType));
        }
    }
}
