using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BACnet;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using Opc.Ua;
using Xunit;
using static BACnet.BACnetEnums;

namespace IpDrivers.Tests
{
    public class BacnetTests
    {
        private static byte[] Bytes(string hex) => hex.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();

        [Fact]
        public void ReadPropertyAndItsAckAreCodedAsTheStandardSays()
        {
            var npdu = new NPDU(ConfirmedService.READ_PROPERTY);
            npdu.Apdu.InvokeId = 1;
            npdu.Apdu.ServiceRequest.Add(ServiceTag.Context(0, new BACnetObjectIdentifier(ObjectTypes.OBJECT_ANALOG_INPUT, 1).valueUint, true));
            npdu.Apdu.ServiceRequest.Add(ServiceTag.Context(1, (uint)PropertyIdentifier.PRESENT_VALUE));
            Assert.Equal("81-0A-00-11-01-04-00-05-01-0C-0C-00-00-00-01-19-55", BitConverter.ToString(new BACnetIPFrame(npdu).Pack()));

            byte[] ack = Bytes("81-0A-00-17-01-00-30-01-0C-0C-00-00-00-01-19-55-3E-44-42-90-00-00-3F");
            int offset = 0;
            var frame = new BACnetIPFrame();
            frame.Expand(ref ack, ref offset);
            APDU apdu = frame.Npdu.Apdu;
            Assert.Equal((BACnetPDU.COMPLEX_ACK, (byte)1, ConfirmedService.READ_PROPERTY), (apdu.PduType, apdu.InvokeId, apdu.ConfirmedServiceChoice));
            Assert.Equal(new sbyte[] { 0, 1, 3, -1 }, apdu.ServiceRequest.List.Select(t => t.ContextTag));
            var objectId = new BACnetObjectIdentifier(BufferExpand.toUInt32(apdu.ServiceRequest.List[0].Data));
            Assert.Equal((ObjectTypes.OBJECT_ANALOG_INPUT, 1u), (objectId.ObjectType, objectId.instance));
            Assert.Equal(72.0f, apdu.ServiceRequest.List[3].Value);

            byte[] truncated = ack.Take(10).ToArray();
            offset = 0;
            Assert.Throws<System.IO.InvalidDataException>(() => new BACnetIPFrame().Expand(ref truncated, ref offset));
        }

        [Theory]
        [InlineData(BACnetApplicationTag.REAL, 72.0f, "44-42-90-00-00")]
        [InlineData(BACnetApplicationTag.SIGNED_INT, -1, "31-FF")]
        [InlineData(BACnetApplicationTag.SIGNED_INT, 200, "32-00-C8")]
        [InlineData(BACnetApplicationTag.UNSIGNED_INT, 300u, "22-01-2C")]
        [InlineData(BACnetApplicationTag.ENUMERATED, 1u, "91-01")]
        [InlineData(BACnetApplicationTag.BOOLEAN, true, "11")]
        [InlineData(BACnetApplicationTag.CHARACTER_STRING, "AB", "73-00-41-42")]
        [InlineData(BACnetApplicationTag.CHARACTER_STRING, "Hello", "75-06-00-48-65-6C-6C-6F")]
        public void ValuesArePackedAsApplicationTagsAndExpandedBack(BACnetApplicationTag type, object value, string hex)
        {
            Assert.Equal(hex, BitConverter.ToString(ServiceTag.FromValue(type, value).Pack()));

            byte[] bytes = Bytes(hex);
            int offset = 0;
            var tag = new ServiceTag(-1);
            tag.Expand(ref bytes, ref offset);
            Assert.Equal((type, bytes.Length), (tag.ApplicationTag, offset));
            Assert.Equal(value, tag.Value);
        }

        private static BACnetChannelSettings Port(UnitOfWork uow, BACnetDriverSettings driver = null) =>
            new BACnetChannelSettings(uow) { Name = "BACnet", LocalHostPort = 0, Timeout = 1000, WaitTime = 10, DriverSettings = driver };

        private static BACnetStationSettings Device(UnitOfWork uow, int port) => new BACnetStationSettings(uow) { Name = "AHU", DeviceHostName = "127.0.0.1", DevicePort = port };

        [Fact]
        public void PropertiesAreReadAndWritten()
        {
            using (var device = new FakeBacnetDevice())
            using (var run = new DriverRun(new BACnetDriver(), uow => Device(uow, device.Port).ChannelSettings = Port(uow, new BACnetDriverSettings(uow))))
            {
                device.Properties["00800001-55"] = Bytes("44-41-AC-00-00");
                device.Properties["00800001-6F"] = Bytes("82-04-A0");
                device.Properties["00800001-4D"] = Bytes("75-05-00-52-6F-6F-6D");
                device.Properties["01400002-55"] = Bytes("91-01");
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition>
                {
                    DriverRun.Tag("Temp", DataTypes.Float, "bacnet:Station=AHU;LinkType=ReadWrite;Object=ANALOG_VALUE;Instance=1;Property=PRESENT_VALUE"),
                    DriverRun.Tag("Flags", DataTypes.Boolean, "bacnet:Station=AHU;LinkType=Input;Object=ANALOG_VALUE;Instance=1;Property=STATUS_FLAGS", 4),
                    DriverRun.Tag("Name", DataTypes.String, "bacnet:Station=AHU;LinkType=Input;Object=ANALOG_VALUE;Instance=1;Property=OBJECT_NAME"),
                    DriverRun.Tag("Fan", DataTypes.Boolean, "bacnet:Station=AHU;LinkType=ReadWrite;Object=BINARY_VALUE;Instance=2;Property=PRESENT_VALUE"),
                });

                Assert.Equal(21.5f, run.Next("Temp", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal(new[] { true, false, true, false }, run.Next("Flags", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal("Room", run.Next("Name", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal(true, run.Next("Fan", v => StatusCode.IsGood(v.StatusCode)).Value);

                Assert.Equal(StatusCodes.Good, run.Write("Temp", 19.25f));
                Assert.Equal(StatusCodes.Good, run.Write("Fan", false));
                lock (device)
                {
                    Assert.Equal("44-41-9A-00-00", BitConverter.ToString(device.Properties["00800001-55"]));
                    Assert.Equal("91-00", BitConverter.ToString(device.Properties["01400002-55"]));
                }
            }
        }

        [Theory]
        [InlineData("Instance=9", false, BACnetErrorCodes.ErrorUnknownProperty, "The device has no such object or property.")]
        [InlineData("Instance=1", true, BACnetErrorCodes.ErrorProtocolError, "The device's reply is no valid answer to the request.")]
        [InlineData("Instance=x", false, BACnetErrorCodes.ErrorUnknownProperty, "The device has no such object or property.")]
        public void UnknownObjectsAndBadRepliesGiveTheirCodes(string instance, bool malformed, BACnetErrorCodes expected, string text)
        {
            using (var device = new FakeBacnetDevice { Malformed = malformed })
            {
                device.Properties["00800001-55"] = Bytes("44-41-AC-00-00");
                var driver = new BACnetDriver();
                var uow = new UnitOfWork();
                var channel = new BACnetChannel(driver, Port(uow));
                var station = new BACnetStation(driver, Device(uow, device.Port));
                channel.AddStation(station);
                CommJob job = station.CreateJob(driver.CreateTag(DriverRun.Tag("Temp", DataTypes.Float, "bacnet:Station=AHU;Object=ANALOG_VALUE;Property=PRESENT_VALUE;" + instance)));
                Assert.Equal((DriverErrorCodes)expected, DriverRun.ReadOnce(channel, job));
                uint quality;
                string error;
                driver.GetDriverErrorInfo((int)expected, out quality, out error);
                Assert.Equal((StatusCodes.BadCommunicationError, text), (quality, error));
            }
        }
    }

    /// <summary>
    /// The BACnet/IP device stand-in on 127.0.0.1: it answers ReadProperty and WriteProperty of its
    /// properties (keyed by object identifier and property, in hex; values as application tags)
    /// and sends an Error (object, unknown-object) for others. Malformed answers with a frame that
    /// is no BACnet/IP.
    /// </summary>
    public sealed class FakeBacnetDevice : FakeUdpDevice
    {
        public Dictionary<string, byte[]> Properties { get; } = new Dictionary<string, byte[]>();

        public bool Malformed { get; set; }

        /// <summary>
        /// A request of the tests: BVLC (4), NPDU (2), 00 05 invoke service, 0C object (4),
        /// 19 property, then for a write 3E value 3F.
        /// </summary>
        protected override byte[] Answer(byte[] request)
        {
            byte invoke = request[8], service = request[9];
            string key = BitConverter.ToString(request, 11, 4).Replace("-", "") + "-" + request[16].ToString("X2");
            byte[] apdu;
            if (!Properties.ContainsKey(key))
                apdu = new byte[] { 0x50, invoke, service, 0x91, 0x01, 0x91, 0x1F };
            else if (service == 12)
                apdu = new byte[] { 0x30, invoke, service }.Concat(request.Skip(10).Take(7)).Concat(new byte[] { 0x3E }).Concat(Properties[key]).Concat(new byte[] { 0x3F }).ToArray();
            else
            {
                Properties[key] = request.Skip(18).Take(request.Length - 19).ToArray();
                apdu = new byte[] { 0x20, invoke, service };
            }
            byte[] frame = new byte[] { Malformed ? (byte)0x82 : (byte)0x81, 0x0A, 0, (byte)(apdu.Length + 6), 0x01, 0x00 }.Concat(apdu).ToArray();
            return frame;
        }
    }
}
