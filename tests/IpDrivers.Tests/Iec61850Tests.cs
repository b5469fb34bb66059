using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using IEC61850;
using Opc.Ua;
using Xunit;

namespace IpDrivers.Tests
{
    public class Iec61850Tests
    {
        private const string Setpoint = "iec61850:Station=IED1;LinkType=ReadWrite;LDN=IED1LD0;LNN=GGIO1;FC=SP;DII=AnOut1.setMag.f;Type=FloatingPoint32Bits";
        private const string Position = "iec61850:Station=IED1;LinkType=Input;LDN=IED1LD0;LNN=XCBR1;FC=ST;DII=Pos.stVal;Type=Integer32Bits";
        private const string Enable = "iec61850:Station=IED1;LinkType=Output;LDN=IED1LD0;LNN=GGIO1;FC=CO;DII=SPCSO1.ctlVal;Type=Boolean";

        private static string Hex(IEnumerable<byte> bytes) => string.Join(" ", bytes.Select(b => b.ToString("X2")));

        [Fact]
        public void CodecFramesAReadAndAWriteOfAVariable()
        {
            var station = new IEC61850Station(new IEC61850Driver(), new IEC61850StationSettings(new UnitOfWork()) { Name = "IED1" });
            var job = (IEC61850CommJob)station.CreateJob(new IEC61850Tag(DriverRun.Tag("Setpoint", DataTypes.Float, Setpoint)));
            var protocol = new IEC61850Protocol();
            const string name = "1A 07 49 45 44 31 4C 44 30 1A 18 47 47 49 4F 31 24 53 50 24 41 6E 4F 75 74 31 24 73 65 74 4D 61 67 24 66";

            // TPKT, COTP data, session give tokens + data transfer, presentation data, MMS confirmed request 1: Read.
            Assert.Equal("03 00 00 48 02 F0 80 01 00 01 00 61 3B 30 39 02 01 03 A0 34 A0 32 02 01 01 A4 2D A1 2B A0 29 30 27 A0 25 A1 23 " + name,
                Hex(protocol.PrepareRequest(job, 1)));

            job.IsWrite = true;
            job.WriteValue = 2.5f;
            Assert.Equal("03 00 00 4F 02 F0 80 01 00 01 00 61 42 30 40 02 01 03 A0 3B A0 39 02 01 02 A5 34 A0 29 30 27 A0 25 A1 23 " + name + " A0 07 87 05 08 40 20 00 00",
                Hex(protocol.PrepareRequest(job, 2)));
            Assert.Equal(RequestTypes.WriteValue, job.RequestType);
        }

        [Theory]
        [InlineData(5, "05")]
        [InlineData(200, "81 C8")]
        [InlineData(300, "82 01 2C")]
        public void CodecEncodesAndDecodesBerLengths(int length, string encoded)
        {
            var protocol = new IEC61850Protocol();
            byte[] bytes = protocol.BerEncoderLength(length);
            uint size;

            Assert.Equal(encoded, Hex(bytes));
            Assert.Equal((uint)length, protocol.BerDecodeLength(bytes, 0, (uint)bytes.Length, out size));
            Assert.Equal((uint)bytes.Length, size);
        }

        [Theory]
        [InlineData("87 05 08 41 48 00 00", DataTypes.Float, "FloatingPoint32Bits", 12.5f)]
        [InlineData("85 01 FE", DataTypes.Int32, "Integer32Bits", -2)]
        [InlineData("83 01 FF", DataTypes.Boolean, "Boolean", true)]
        [InlineData("8A 03 41 42 43", DataTypes.String, "VisibleString", "ABC")]
        [InlineData("A2 06 85 04 00 01 00 00", DataTypes.Int32, "Structure", 65536)]
        [InlineData("A2 04 89 02 0A BC", DataTypes.String, "Structure", "0ABC", 4u)]
        public void CodecDecodesMmsDataIntoTheTag(string data, uint dataType, string mmsType, object value, uint size = 3u)
        {
            var station = new IEC61850Station(new IEC61850Driver(), new IEC61850StationSettings(new UnitOfWork()) { Name = "IED1" });
            var job = (IEC61850CommJob)station.CreateJob(new IEC61850Tag(DriverRun.Tag("T", dataType, Setpoint.Replace("FloatingPoint32Bits", mmsType), dataType == DataTypes.String ? size : 0u)));
            var items = new List<object>();

            Assert.True(new IEC61850Protocol().ParseData(data.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray(), ref job, ref items));
            Assert.Equal(value, Assert.Single(items.OfType<DriverCodeBase.Tag>()).Value.Value);
        }

        [Fact]
        public void CodecGivesNoValueFromAStructuresOctetStringShorterThanTheTag()
        {
            var station = new IEC61850Station(new IEC61850Driver(), new IEC61850StationSettings(new UnitOfWork()) { Name = "IED1" });
            var job = (IEC61850CommJob)station.CreateJob(new IEC61850Tag(DriverRun.Tag("T", DataTypes.UInt32, Setpoint.Replace("FloatingPoint32Bits", "Structure"))));
            var items = new List<object>();

            // Two content bytes cannot fill the four of a UInt32 tag, as for a plain octet string.
            Assert.True(new IEC61850Protocol().ParseData(new byte[] { 0xA2, 0x04, 0x89, 0x02, 0x0A, 0xBC }, ref job, ref items));
            Assert.Empty(items);
        }

        [Fact]
        public void CodecEndsTheAssociateRequestWithTheMmsInitiate()
        {
            var uow = new UnitOfWork();
            var station = new IEC61850Station(new IEC61850Driver(), new IEC61850StationSettings(uow) { Name = "IED1" });
            var channel = new IEC61850Channel(new IEC61850Driver(), new IEC61850ChannelSettings(uow) { Name = "Bay", DriverSettings = new IEC61850DriverSettings(uow) });
            var protocol = new IEC61850Protocol();

            Assert.EndsWith(Hex(protocol.BuildMMSInitiateRequest()), Hex(protocol.BuildAssociateRequest(station, channel)));
        }

        private static DriverRun Run(Ied ied) => new DriverRun(new IEC61850Driver(), uow =>
        {
            var channel = new IEC61850ChannelSettings(uow) { Name = "Bay", IPAddress = "127.0.0.1", Port = ied.Port, Timeout = 2000, WaitTime = 20, DriverSettings = new IEC61850DriverSettings(uow) };
            new IEC61850StationSettings(uow) { Name = "IED1", ChannelSettings = channel };
        });

        [Fact]
        public void VariablesAreReadAndWrittenOverTheAssociation()
        {
            using (var ied = new Ied())
            using (DriverRun run = Run(ied))
            {
                ied.Variables["GGIO1$SP$AnOut1$setMag$f"] = "87 05 08 41 48 00 00";
                ied.Variables["XCBR1$ST$Pos$stVal"] = "85 01 02";
                ied.Variables["GGIO1$CO$SPCSO1$ctlVal"] = "83 01 00";
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition>
                {
                    DriverRun.Tag("Bay.Setpoint", DataTypes.Float, Setpoint),
                    DriverRun.Tag("Bay.Position", DataTypes.Int32, Position),
                    DriverRun.Tag("Bay.Enable", DataTypes.Boolean, Enable),
                });

                Assert.Equal(12.5f, run.Next("Bay.Setpoint", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal(2, run.Next("Bay.Position", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.True(ied.Associated);

                Assert.Equal(StatusCodes.Good, run.Write("Bay.Setpoint", 2.5f));
                Assert.Equal(StatusCodes.Good, run.Write("Bay.Enable", true));
                Assert.Equal("87 05 08 40 20 00 00", ied.Variables["GGIO1$SP$AnOut1$setMag$f"]);
                Assert.Equal("83 01 01", ied.Variables["GGIO1$CO$SPCSO1$ctlVal"]);
                Assert.Equal(2.5f, run.Next("Bay.Setpoint", v => Equals(v.Value, 2.5f)).Value);
            }
        }

        [Fact]
        public void WriteOfAVariableTheIedDoesNotHaveGivesItsAccessError()
        {
            using (var ied = new Ied())
            using (DriverRun run = Run(ied))
            {
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition> { DriverRun.Tag("Bay.Enable", DataTypes.Boolean, Enable) });

                Assert.Equal(StatusCodes.BadCommunicationError, run.Write("Bay.Enable", true));
                uint quality;
                string text;
                run.Driver.GetDriverErrorInfo(10010, out quality, out text);
                Assert.Equal("Data Access Error.", text);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BadReplyOrUnknownVariableMakesTheTagBad(bool badFrames)
        {
            using (var ied = new Ied { BadFrames = badFrames })
            using (DriverRun run = Run(ied))
            {
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition> { DriverRun.Tag("Bay.Setpoint", DataTypes.Float, Setpoint) });

                Assert.Equal(StatusCodes.BadCommunicationError, run.Next("Bay.Setpoint", v => StatusCode.IsBad(v.StatusCode)).StatusCode.Code);
            }
        }

        [Theory]
        [InlineData("LinkType=Input;LDN=;LNN=MMXU1;FC=MX;DII=TotW;Type=Boolean", "Invalid Tag of type 'task'. Task attribute 'LDN' cannot be empty.")]
        [InlineData("LinkType=Input;LDN=LD0;LNN=MMXU1;FC=MX;DII=Tot$W;Type=Boolean", "Invalid DII, cannot contain '$' caracter, please use only one instance of the character §.")]
        [InlineData("LinkType=Input;LDN=LD0;LNN=MMXU1;FC=QQ;DII=TotW;Type=Boolean", "Invalid Functional Constraint.")]
        [InlineData("LinkType=Output;LDN=LD0;LNN=MMXU1;FC=MX;DII=TotW;Type=Boolean", "Invalid Functional Constraint MX for X. Functional Constraint is not valid with the link type.")]
        [InlineData("LinkType=ReadWrite;LDN=LD0;LNN=MMXU1;FC=SP;DII=TotW;Type=Structure", "Invalid Tag Type for X. Structure is only supported on input link; Write type is ReadWrite.")]
        public void TagWhoseAttributeCannotBeLinkedIsLeftOut(string settings, string error)
        {
            var driver = new IEC61850Driver();
            var events = new List<SystemEventArgs>();
            driver.SystemEvent += (sender, e) => events.Add(e);
            TagDefinition tag = DriverRun.Tag("X", DataTypes.Boolean, "iec61850:Station=IED1;" + settings);
            tag.Name = "X";

            driver.AddDynamics(new List<TagDefinition> { tag });

            Assert.Equal(error, Assert.Single(events).EventName);
        }

        [Theory]
        [InlineData("ApplicationID", "1,1,1,999,1", null)]
        [InlineData("ApplicationID", "1.1.999", "Invalid Application ID for attribute ApplicationID, [1.1.999] is no a valid negative integer.")]
        [InlineData("SessionSelector", "00 01", null)]
        [InlineData("SessionSelector", "0G 01", "Invalid Session Selector for attribute SessionSelector, [0G 01] is not a valid positive integer.")]
        [InlineData("TransportSelector", "001", "Invalid Transport Selector for attribute TransportSelector, [001] is not a valid positive integer.")]
        public void StationAddressesAreValidated(string property, string value, string error)
        {
            var settings = new IEC61850StationSettings(new UnitOfWork());
            typeof(IEC61850StationSettings).GetProperty(property).SetValue(settings, value);

            Assert.Equal(error, ((IDataErrorInfo)settings)[property]);
        }
    }

    /// <summary>
    /// A plain IEC 61850 server (IED) on 127.0.0.1, for the tests: it confirms the transport
    /// connection and accepts the association, reads a variable it has (its MMS data kept as
    /// hex text) and stores a written one; an unknown variable gets the access error
    /// object-non-existent (10). With BadFrames it answers a read with a frame whose COTP header is wrong.
    /// </summary>
    public sealed class Ied : FakeTcpDevice
    {
        public bool BadFrames { get; set; }

        public bool Associated { get; private set; }

        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

        private static byte[] Bytes(string hex) => hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();

        private static byte[] Length(int length) => length < 128 ? new[] { (byte)length } : length < 256 ? new byte[] { 0x81, (byte)length } : new byte[] { 0x82, (byte)(length >> 8), (byte)length };

        private static byte[] T(byte tag, params byte[][] content)
        {
            byte[] body = content.SelectMany(c => c).ToArray();
            return new[] { tag }.Concat(Length(body.Length)).Concat(body).ToArray();
        }

        private static byte[] Tpkt(byte[] cotp) => new byte[] { 3, 0, (byte)((cotp.Length + 4) >> 8), (byte)(cotp.Length + 4) }.Concat(cotp).ToArray();

        /// <summary>Reads a tag and length at index; index is left at the content.</summary>
        private static int Content(byte[] data, ref int index)
        {
            index++;
            int length = data[index++];
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                while (count-- > 0)
                    length = length << 8 | data[index++];
            }
            return length;
        }

        protected override void Converse(NetworkStream stream)
        {
            byte[] head, frame;
            while ((head = ReadAll(stream, 4)) != null && (frame = ReadAll(stream, (head[2] << 8 | head[3]) - 4)) != null)
            {
                byte[] reply = Answer(frame);
                stream.Write(reply, 0, reply.Length);
            }
        }

        private byte[] Answer(byte[] frame)
        {
            if (frame[1] == 0xE0)
                return Tpkt(Bytes("06 D0 00 02 00 01 00"));
            if (frame[3] == 0x0D)
            {
                Associated = true;
                byte[] initiate = T(0xA9, Bytes("80 03 00 FD E8 81 01 05 82 01 05 83 01 0A"), T(0xA4, Bytes("80 01 01 81 03 05 F1 00 82 0C 03 EE 1C 00 00 00 00 00 00 00 00 00")));
                byte[] aare = T(0x61, Bytes("A1 07 06 05 28 CA 22 02 03 A2 03 02 01 00 A3 05 A1 03 02 01 00"), T(0xBE, T(0x28, Bytes("02 01 03"), T(0xA0, initiate))));
                byte[] cpa = T(0x31, Bytes("A0 03 80 01 01"), T(0xA2, Bytes("83 04 00 00 00 01"), T(0xA5, Bytes("30 07 80 01 00 81 02 51 01 30 07 80 01 00 81 02 51 01")),
                    T(0x61, T(0x30, Bytes("02 01 01"), T(0xA0, aare)))));
                byte[] accept = T(0x0E, Bytes("05 06 13 01 00 16 01 02"), new byte[] { 0xC1, (byte)cpa.Length }, cpa);
                return Tpkt(Bytes("02 F0 80").Concat(accept).ToArray());
            }
            // Data: COTP (3), session (4), then presentation 61 / 30 / 02 01 03 / A0 around the MMS PDU.
            int index = 7;
            Content(frame, ref index);
            Content(frame, ref index);
            index += 3;
            Content(frame, ref index);
            Content(frame, ref index);
            int invokeStart = index;
            index += 2 + frame[index + 1];
            byte[] invokeId = frame.Skip(invokeStart).Take(index - invokeStart).ToArray();
            byte service = frame[index];
            var names = new List<string>();
            int end = frame.Length;
            while (names.Count < 2)
            {
                while (frame[index] != 0x1A)
                    index++;
                int length = Content(frame, ref index);
                names.Add(Encoding.ASCII.GetString(frame, index, length));
                index += length;
            }
            string known;
            bool exists = Variables.TryGetValue(names[1], out known);
            byte[] result;
            if (service == 0xA4)
            {
                if (BadFrames)
                    return Tpkt(Bytes("02 F1 80 01 00 01 00"));
                result = T(0xA4, T(0xA1, exists ? Bytes(known) : Bytes("80 01 0A")));
            }
            else
            {
                Content(frame, ref index);
                if (exists)
                    Variables[names[1]] = string.Join(" ", frame.Skip(index).Select(b => b.ToString("X2")));
                result = T(0xA5, exists ? Bytes("81 00") : Bytes("80 01 0A"));
            }
            byte[] mms = T(0xA1, invokeId, result);
            return Tpkt(Bytes("02 F0 80 01 00 01 00").Concat(T(0x61, T(0x30, Bytes("02 01 03"), T(0xA0, mms)))).ToArray());
        }
    }
}
