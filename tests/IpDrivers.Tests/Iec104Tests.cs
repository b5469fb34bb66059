using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DriverBaseInterfaces;
using DriverCodeBase;
using IEC60870_5_104;
using Opc.Ua;
using Xunit;

namespace IpDrivers.Tests
{
    public class Iec104Tests
    {
        private static byte[] Bytes(string hex) => hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();

        public static IEnumerable<object[]> Frames => new[]
        {
            new object[] { APDUFactory.StartDT(), "68 04 07 00 00 00" },
            new object[] { APDUFactory.TestConf(), "68 04 83 00 00 00" },
            new object[] { Numbered(APDUFactory.SType(), 0, 5), "68 04 01 00 0A 00" },
            new object[] { Numbered(APDUFactory.GeneralInterrogation(CausesOfTrasmission.interrogated_by_station_interrogation), 1, 2), "68 0E 02 00 04 00 64 01 06 00 07 00 00 00 00 14" },
            new object[] { Numbered(APDUFactory.CounterInterrogation(QCCRequests.generalRequestCounter, QCCFreezes.read), 0, 0), "68 0E 00 00 00 00 65 01 06 00 07 00 00 00 00 05" },
        };

        private static APDU Numbered(APDU apdu, ushort send, ushort receive)
        {
            if (apdu.Asdu != null)
            {
                apdu.Apci.SendSequenceNumber = send;
                apdu.Asdu.UnitId.CommAdd = 7;
            }
            apdu.Apci.ReceiveSequenceNumber = receive;
            return apdu;
        }

        [Theory]
        [MemberData(nameof(Frames))]
        public void CodecEncodesTheMastersFrames(APDU apdu, string expected)
        {
            Assert.Equal(Bytes(expected), apdu.Pack());
        }

        [Theory]
        // Two floats (M_ME_NC_1) with their own addresses, then the same as a sequence from 1001.
        [InlineData("68 1A 02 00 00 00 0D 02 14 00 07 00 E9 03 00 00 00 48 41 00 EA 03 00 00 00 80 BF 80", false)]
        [InlineData("68 17 02 00 00 00 0D 82 14 00 07 00 E9 03 00 00 00 48 41 00 00 00 80 BF 80", true)]
        public void CodecDecodesMonitoredObjects(string frame, bool sequence)
        {
            byte[] data = Bytes(frame);
            int offset = 0;
            var apdu = new APDU(ref data, ref offset);

            Assert.Equal((CFFormats.I, (ushort)1), (apdu.Apci.CFFormat, apdu.Apci.SendSequenceNumber));
            Assert.Equal((ASDUTypes.M_ME_NC_1, CausesOfTrasmission.interrogated_by_station_interrogation, (ushort)7, sequence),
                (apdu.Asdu.UnitId.TypeIdBase, apdu.Asdu.UnitId.Cause, apdu.Asdu.UnitId.CommAdd, apdu.Asdu.UnitId.SQ));
            List<iecInfoObj> objects;
            Assert.True(APDUValidator.ASDUSpontaneousInputTypes(ref apdu, out objects));
            Assert.Equal(new uint[] { 1001, 1002 }, objects.Select(o => o.informationAddress));
            Assert.Equal(new[] { 12.5f, -1f }, objects.Select(o => BitConverter.ToSingle(o.getValue(), 0)));
            Assert.Equal(new byte[] { 0, 0x80 }, objects.Select(o => o.getQuality()));
            Assert.Equal(data.Length, offset);
        }

        [Fact]
        public void CodecReadsTheTimeTagOfASinglePoint()
        {
            // M_SP_TB_1, spontaneous, address 2001 on; 2026-03-14 09:26:53.589.
            byte[] data = Bytes("68 15 00 00 00 00 1E 01 03 00 07 00 D1 07 00 01 55 D1 1A 09 0E 03 1A");
            int offset = 0;
            iecInfoObj point = new APDU(ref data, ref offset).Asdu.ObjList.Single();

            Assert.Equal(ASDUTypes.M_SP_NA_1, point.basicType());
            Assert.Equal(new byte[] { 1 }, point.getValue());
            Assert.Equal(new DateTime(2026, 3, 14, 9, 26, 53, 589), point.getTimestamp());
        }

        [Fact]
        public void DriverRefusesToStartWithoutItsLicence()
        {
            var driver = new IEC60870_5_104Driver();
            Assert.Throws<LicenseOptionMissingException>(() => driver.Init(DevExpress.Xpo.DB.InMemoryDataStore.GetConnectionString(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml"))));
            Assert.Empty(driver.Channels);
        }

        private static DriverRun Run(Outstation device) => new DriverRun(new IEC60870_5_104Driver(), uow =>
        {
            var channel = new IEC60870_5_104ChannelSettings(uow) { Name = "Line", IPAddress = "127.0.0.1", Port = device.Port, Timeout = 2000, WaitTime = 20, DriverSettings = new IEC60870_5_104DriverSettings(uow) };
            new IEC60870_5_104StationSettings(uow) { Name = "RTU1", CommonAddress = 7, ChannelSettings = channel };
        });

        private const string Power = "iec104:Station=RTU1;LinkType=ReadWrite;Type=FloatingPointMeasurand;Address=1001";
        private const string Breaker = "iec104:Station=RTU1;LinkType=ReadWrite;Type=SinglePoint;Address=2001;CQ=PersistentOutput";
        private const string Energy = "iec104:Station=RTU1;LinkType=Input;Type=IntegratedTotals;Address=3001";

        [Fact]
        public void PointsAreInterrogatedAndCommanded()
        {
            using (var device = new Outstation())
            using (DriverRun run = Run(device))
            {
                device.Points[1001] = (13, Bytes("00 00 48 41 00"));
                device.Points[2001] = (1, Bytes("00"));
                device.Points[3001] = (15, Bytes("40 E2 01 00 00"));
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition>
                {
                    DriverRun.Tag("Feeder.Power", DataTypes.Float, Power),
                    DriverRun.Tag("Feeder.Breaker", DataTypes.Boolean, Breaker),
                    DriverRun.Tag("Feeder.Energy", DataTypes.Int32, Energy),
                });

                Assert.Equal(12.5f, run.Next("Feeder.Power", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal(false, run.Next("Feeder.Breaker", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal(123456, run.Next("Feeder.Energy", v => StatusCode.IsGood(v.StatusCode)).Value);

                Assert.Equal(StatusCodes.Good, run.Write("Feeder.Power", 3.25f));
                Assert.Equal(StatusCodes.Good, run.Write("Feeder.Breaker", true));
                // C_SE_NC_1 and C_SC_NA_1, activation, to common address 7; SCO = persistent output (3 << 2) + on.
                Assert.Contains(device.Commands, c => c.SequenceEqual(Bytes("32 01 06 00 07 00 E9 03 00 00 00 50 40 00")));
                Assert.Contains(device.Commands, c => c.SequenceEqual(Bytes("2D 01 06 00 07 00 D1 07 00 0D")));
                Assert.Equal(3.25f, run.Next("Feeder.Power", v => Equals(v.Value, 3.25f)).Value);
                Assert.Equal(true, run.Next("Feeder.Breaker", v => Equals(v.Value, true)).Value);
            }
        }

        [Fact]
        public void TagsOfOnePointWithOtherCommandAddressesBothGetItsState()
        {
            using (var device = new Outstation())
            using (DriverRun run = Run(device))
            {
                device.Points[2001] = (1, Bytes("01"));
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition>
                {
                    DriverRun.Tag("Feeder.Breaker", DataTypes.Boolean, "iec104:Station=RTU1;LinkType=Input;Type=SinglePoint;Address=2001"),
                    DriverRun.Tag("Feeder.BreakerCode", DataTypes.Byte, "iec104:Station=RTU1;LinkType=ReadWrite;Type=SinglePoint;Address=2001;CtrlAddress=2002"),
                });

                Assert.Equal(true, run.Next("Feeder.Breaker", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal((byte)1, run.Next("Feeder.BreakerCode", v => StatusCode.IsGood(v.StatusCode)).Value);
            }
        }

        [Fact]
        public void CommandToAnUnknownAddressIsRefusedByTheOutstation()
        {
            using (var device = new Outstation())
            using (DriverRun run = Run(device))
            {
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition> { DriverRun.Tag("Feeder.Spare", DataTypes.Float, "iec104:Station=RTU1;LinkType=Output;Type=FloatingPointMeasurand;Address=9999") });

                Assert.Equal(StatusCodes.BadCommunicationError, run.Write("Feeder.Spare", 1f));
                Assert.Equal(0x40 | 47, device.Replies.Last()[2]);
            }
        }

        [Fact]
        public void BadFrameFromTheOutstationMakesItsTagsBad()
        {
            using (var device = new Outstation { BadFrames = true })
            using (DriverRun run = Run(device))
            {
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition> { DriverRun.Tag("Feeder.Power", DataTypes.Float, Power) });

                Assert.Equal(StatusCodes.BadCommunicationError, run.Next("Feeder.Power", v => StatusCode.IsBad(v.StatusCode)).StatusCode.Code);
            }
        }

        [Theory]
        [InlineData("iec104:Station=RTU1;LinkType=Input;Type=ScaledMeasurand;Address=16777216", "ObjectAddressOutOfRange")]
        [InlineData("iec104:Station=RTU1;LinkType=Output;Type=IntegratedTotals;Address=5", "AreaTypeRequireInput")]
        [InlineData("iec104:Station=RTU1;LinkType=Input;Type=RegulatingStep;Address=5", "AreaTypeRequireOutput")]
        [InlineData("iec104:Station=RTU1;LinkType=Input;Type=Analog;Address=5", null)]
        public void TagWhoseObjectCannotBeLinkedIsLeftOut(string settings, string resource)
        {
            var driver = new IEC60870_5_104Driver();
            var events = new List<SystemEventArgs>();
            driver.SystemEvent += (sender, e) => events.Add(e);

            driver.AddDynamics(new List<TagDefinition> { DriverRun.Tag("Feeder.X", DataTypes.Float, settings) });

            string expected = resource == null
                ? string.Format(DriverCodeBase.Properties.Resources.ErrorTagWithoutStation, new NodeId("Feeder.X", 2), settings)
                : (string)typeof(IEC60870_5_104Driver).Assembly.GetType("IEC60870_5_104.Properties.Resources")
                    .GetProperty(resource, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            Assert.Equal(expected, Assert.Single(events).EventName);
        }

        [Theory]
        [InlineData(1003, StatusCodes.BadCommunicationError)]
        [InlineData(1007, StatusCodes.BadUnexpectedError)]
        [InlineData(5, StatusCodes.BadCommunicationError)]
        public void ErrorCodesGiveTheirQuality(int code, uint quality)
        {
            uint result;
            string text;
            new IEC60870_5_104Driver().GetDriverErrorInfo(code, out result, out text);
            Assert.Equal(quality, result);
        }

        [Theory]
        [InlineData("IEC60870_5_104.dll", typeof(IEC60870_5_104Driver))]
        [InlineData("IEC61850.dll", typeof(IEC61850.IEC61850Driver))]
        public void TheServerLoadsTheIecDriversByTheirDriverListNames(string assemblyName, Type driverType)
        {
            string folder = Path.GetDirectoryName(typeof(Iec104Tests).Assembly.Location) + Path.DirectorySeparatorChar;
            Assert.IsType(driverType, Assert.Single(Utilities.FindAndLoadDLL.LoadDLLs<ICommunicationDriver>(folder, assemblyName, true)));
        }
    }

    /// <summary>
    /// A plain IEC 60870-5-104 outstation on 127.0.0.1, for the tests: it confirms STARTDT and
    /// test frames, answers a general (counter) interrogation with its points (counters) and
    /// confirms a set-point or single command to a point it has, storing the value; a command to
    /// an unknown address gets a negative confirmation (cause 47). With BadFrames it answers an
    /// interrogation with a frame that does not start with 0x68.
    /// </summary>
    public sealed class Outstation : FakeTcpDevice
    {
        private ushort sent;

        public bool BadFrames { get; set; }

        /// <summary>Points by address: type identification and element bytes (value and quality).</summary>
        public Dictionary<uint, (byte Type, byte[] Element)> Points { get; } = new Dictionary<uint, (byte, byte[])>();

        /// <summary>The ASDUs of the commands received, and of the confirmations sent.</summary>
        public List<byte[]> Commands { get; } = new List<byte[]>();

        public List<byte[]> Replies { get; } = new List<byte[]>();

        protected override void Converse(NetworkStream stream)
        {
            sent = 0;
            byte[] head, body;
            while ((head = ReadAll(stream, 2)) != null && (body = ReadAll(stream, head[1])) != null)
            {
                if (body[0] == 0x07 || body[0] == 0x43)
                    stream.Write(new byte[] { 0x68, 4, (byte)(body[0] == 0x07 ? 0x0B : 0x83), 0, 0, 0 }, 0, 6);
                else if ((body[0] & 1) == 0)
                    Answer(stream, body.Skip(4).ToArray());
            }
        }

        private void Answer(NetworkStream stream, byte[] asdu)
        {
            byte type = asdu[0];
            if (type == 100 || type == 101)
            {
                if (BadFrames)
                {
                    stream.Write(new byte[] { 0, 4, 0x0B, 0, 0, 0 }, 0, 6);
                    return;
                }
                Send(stream, asdu, 7);
                foreach (var point in Points.Where(p => (p.Value.Type == 15) == (type == 101)).ToList())
                {
                    var data = new List<byte> { point.Value.Type, 1, (byte)(type == 100 ? 20 : 37), 0, asdu[4], asdu[5] };
                    data.AddRange(BitConverter.GetBytes(point.Key).Take(3));
                    data.AddRange(point.Value.Element);
                    Send(stream, data.ToArray(), data[2]);
                }
                Send(stream, asdu, 10);
                return;
            }
            lock (Commands)
                Commands.Add(asdu);
            uint address = (uint)(asdu[6] | asdu[7] << 8 | asdu[8] << 16);
            (byte Type, byte[] Element) known;
            if (!Points.TryGetValue(address, out known))
            {
                Send(stream, asdu, 0x40 | 47);
                return;
            }
            Points[address] = (known.Type, type == 45 ? new[] { (byte)(asdu[9] & 1) } : asdu.Skip(9).Take(4).Concat(new byte[] { 0 }).ToArray());
            Send(stream, asdu, 7);
        }

        private void Send(NetworkStream stream, byte[] asdu, int cause)
        {
            byte[] reply = (byte[])asdu.Clone();
            reply[2] = (byte)cause;
            lock (Commands)
                Replies.Add(reply);
            var frame = new List<byte> { 0x68, (byte)(reply.Length + 4), (byte)(sent << 1), (byte)(sent >> 7), 0, 0 };
            frame.AddRange(reply);
            sent++;
            stream.Write(frame.ToArray(), 0, frame.Count);
        }
    }
}
