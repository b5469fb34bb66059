using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using GESRTP2;
using Opc.Ua;
using Xunit;

namespace IpDrivers.Tests
{
    public class GesrtpTests
    {
        private static void Store(UnitOfWork uow, int port)
        {
            var channel = new GESRTP2ChannelSettings(uow) { Name = "Line", IPAddress = "127.0.0.1", Port = port, Timeout = 1000, WaitTime = 10, DriverSettings = new GESRTP2DriverSettings(uow) };
            new GESRTP2StationSettings(uow) { Name = "CPU", ChannelSettings = channel };
        }

        [Fact]
        public void TagsAreReadAndWrittenInASessionWithThePlc()
        {
            using (var plc = new FakeGePlc())
            using (var run = new DriverRun(new GESRTP2Driver(), uow => Store(uow, plc.Port)))
            {
                plc.Registers[4] = 0x39;
                plc.Registers[5] = 0x30;
                plc.Bits[1] = 0x04;
                Encoding.ASCII.GetBytes("GE-PLC-TEXT").CopyTo(plc.Registers, 20);
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition>
                {
                    DriverRun.Tag("Speed", DataTypes.Int16, "gesrtp2:Station=CPU;LinkType=ReadWrite;Area=%R;Address=3"),
                    DriverRun.Tag("Run", DataTypes.Boolean, "gesrtp2:Station=CPU;LinkType=ReadWrite;Area=%M;Address=11"),
                    DriverRun.Tag("Text", DataTypes.String, "gesrtp2:Station=CPU;LinkType=ReadWrite;Area=%R;Address=11", 12),
                });

                Assert.Equal((short)12345, run.Next("Speed", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal(true, run.Next("Run", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal("GE-PLC-TEXT", run.Next("Text", v => StatusCode.IsGood(v.StatusCode)).Value);

                Assert.Equal(StatusCodes.Good, run.Write("Speed", (short)-2));
                Assert.Equal(StatusCodes.Good, run.Write("Run", false));
                Assert.Equal(StatusCodes.Good, run.Write("Text", "written text"));
                lock (plc)
                {
                    Assert.Equal(new byte[] { 0xFE, 0xFF }, plc.Registers.Skip(4).Take(2));
                    Assert.Equal(0, plc.Bits[1]);
                    Assert.Equal("written text", Encoding.ASCII.GetString(plc.Registers, 20, 12));
                }
            }
        }

        [Theory]
        [InlineData("500", false)]
        [InlineData("3", true)]
        public void ARefusedAddressOrAWrongReplyGivesBadCommunication(string address, bool wrongInvokeId)
        {
            using (var plc = new FakeGePlc { WrongReadInvokeId = wrongInvokeId })
            using (var run = new DriverRun(new GESRTP2Driver(), uow => Store(uow, plc.Port)))
            {
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition> { DriverRun.Tag("Far", DataTypes.Int16, "gesrtp2:Station=CPU;LinkType=ReadWrite;Area=%R;Address=" + address) });

                Assert.Equal(StatusCodes.BadCommunicationError, run.Next("Far", v => StatusCode.IsBad(v.StatusCode)).StatusCode.Code);
                Assert.Equal(wrongInvokeId ? StatusCodes.Good : StatusCodes.BadCommunicationError, run.Write("Far", (short)1));
            }
        }

        [Fact]
        public void RequestsPackTheirMailboxInto56Bytes()
        {
            byte[] session = EncapsPDUFactory.Session(SessionEnables.ESTABLISH, 7, 9).Pack();
            Assert.Equal(56, session.Length);
            Assert.Equal(new byte[] { 8, 9, 7, 0xC0, 0x4F, 1 }, new[] { session[0], session[2], session[30], session[31], session[42], session[43] });

            var channel = new GESRTP2Channel(new GESRTP2Driver(), new GESRTP2ChannelSettings(new UnitOfWork())) { mInvokeId = 3, mSeq = 4 };
            var register = new GESRTP2CommJob(null, new GESRTP2Tag(DriverRun.Tag("Count", DataTypes.Int32, "gesrtp2:Station=CPU;Area=%R;Address=3")));
            byte[] read = EncapsPDUFactory.Read(register, channel).Pack();
            Assert.Equal(new byte[] { 2, 3, 4, 4, 0x08, 2, 0, 2, 0 }, new[] { read[0], read[2], read[30], read[42], read[43], read[44], read[45], read[46], read[47] });

            // One bit at %M11 goes as bit 2 of the byte at offset 10.
            var bit = new GESRTP2CommJob(null, new GESRTP2Tag(DriverRun.Tag("Run", DataTypes.Boolean, "gesrtp2:Station=CPU;Area=%M;Address=11")));
            bit.writeData.Add(1);
            byte[] write = EncapsPDUFactory.Write(bit, channel).Pack();
            Assert.Equal(new byte[] { 7, 0x4C, 10, 0, 1, 0, 0x04 }, write.Skip(42).Take(7));
            Assert.Empty(bit.writeData);
        }
    }

    /// <summary>
    /// The GE PLC stand-in on 127.0.0.1: it answers the connect and session requests, reads and
    /// writes its %R words (100) and %M bits (128), and NACKs a request outside them. Data of up
    /// to 6 bytes comes in the reply's mailbox, more after it.
    /// </summary>
    public sealed class FakeGePlc : FakeTcpDevice
    {
        public byte[] Registers { get; } = new byte[200];

        public byte[] Bits { get; } = new byte[16];

        public bool WrongReadInvokeId { get; set; }

        protected override void Converse(NetworkStream stream)
        {
            byte[] request;
            while ((request = ReadAll(stream, 56)) != null)
            {
                byte[] text = ReadAll(stream, BitConverter.ToInt32(request, 4));
                byte[] reply;
                lock (this)
                    reply = Answer(request, text);
                stream.Write(reply, 0, reply.Length);
            }
        }

        private byte[] Answer(byte[] request, byte[] text)
        {
            var reply = new byte[56];
            if (request[0] == 0)
            {
                reply[0] = 1;
                return reply;
            }
            reply[0] = 3;
            reply[2] = request[2];
            reply[3] = request[3];
            reply[30] = request[30];
            reply[31] = 0xD4;
            if (request[0] == 8)
                return reply;
            int at = request[31] == 0x80 ? 50 : 42;
            byte service = request[at], area = request[at + 1];
            int offset = BitConverter.ToUInt16(request, at + 2), length = BitConverter.ToUInt16(request, at + 4);
            bool bits = area == 0x4C;
            byte[] memory = area == 0x08 ? Registers : bits ? Bits : null;
            int first = bits ? offset / 8 : offset * 2, count = bits ? (offset % 8 + length + 7) / 8 : length * 2;
            if (memory == null || first + count > memory.Length)
            {
                reply[31] = 0xD1;
                return reply;
            }
            if (service == 4)
            {
                if (WrongReadInvokeId)
                    reply[2]++;
                if (count <= 6)
                {
                    Array.Copy(memory, first, reply, 44, count);
                    return reply;
                }
                reply[31] = 0x94;
                BitConverter.GetBytes(count).CopyTo(reply, 4);
                return reply.Concat(memory.Skip(first).Take(count)).ToArray();
            }
            byte[] data = at == 50 ? text : request.Skip(48).ToArray();
            for (int i = 0; bits && i < length; i++)
            {
                int place = offset % 8 + i, mask = 1 << place % 8;
                memory[first + place / 8] = (byte)((data[place / 8] & mask) != 0 ? memory[first + place / 8] | mask : memory[first + place / 8] & ~mask);
            }
            if (!bits)
                Array.Copy(data, 0, memory, first, count);
            return reply;
        }
    }
}
