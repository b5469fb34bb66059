using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using OmronEthernetIP;
using Opc.Ua;
using Xunit;

namespace IpDrivers.Tests
{
    public class OmronTests
    {
        private static void Store(UnitOfWork uow, int port)
        {
            var channel = new OmronEthernetIPChannelSettings(uow) { Name = "Line", IPAddress = "127.0.0.1", Port = port, Timeout = 1000, WaitTime = 10, DriverSettings = new OmronEthernetIPDriverSettings(uow) };
            new OmronEthernetIPStationSettings(uow) { Name = "NJ", ChannelSettings = channel };
        }

        [Fact]
        public void VariablesAreReadAndWrittenByName()
        {
            using (var plc = new FakeOmronPlc())
            using (var run = new DriverRun(new OmronEthernetIPDriver(), uow => Store(uow, plc.Port)))
            {
                plc.Variables["Counter"] = (0xC4, BitConverter.GetBytes(100000));
                plc.Variables["Line.Speed"] = (0xCA, BitConverter.GetBytes(1.5f));
                plc.Variables["Name"] = (0xD0, new byte[] { 5, 0 }.Concat(Encoding.ASCII.GetBytes("NJ501")).ToArray());
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition>
                {
                    DriverRun.Tag("Counter", DataTypes.Int32, "omron:Station=NJ;LinkType=ReadWrite;Address=Counter"),
                    DriverRun.Tag("Speed", DataTypes.Float, "omron:Station=NJ;LinkType=ReadWrite;Address=Line.Speed"),
                    DriverRun.Tag("Name", DataTypes.String, "omron:Station=NJ;LinkType=ReadWrite;Address=Name", 10),
                });

                Assert.Equal(100000, run.Next("Counter", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal(1.5f, run.Next("Speed", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal("NJ501", run.Next("Name", v => StatusCode.IsGood(v.StatusCode)).Value);

                Assert.Equal(StatusCodes.Good, run.Write("Counter", -7));
                Assert.Equal(StatusCodes.Good, run.Write("Name", "NX"));
                lock (plc)
                {
                    Assert.Equal(0xC4, plc.Variables["Counter"].Type);
                    Assert.Equal(BitConverter.GetBytes(-7), plc.Variables["Counter"].Data);
                    Assert.Equal(new byte[] { 2, 0, (byte)'N', (byte)'X' }, plc.Variables["Name"].Data);
                }
            }
        }

        [Theory]
        [InlineData("Missing", false, OmronEthernetIPErrorCodes.ErrorCipStatus05)]
        [InlineData("Counter", true, OmronEthernetIPErrorCodes.ErrorWrongTransaction)]
        public void RefusalsAndWrongRepliesGiveTheirCodesWhoseTextsAreHidden(string variable, bool wrongContext, OmronEthernetIPErrorCodes expected)
        {
            using (var plc = new FakeOmronPlc { WrongContext = wrongContext })
            {
                plc.Variables["Counter"] = (0xC4, BitConverter.GetBytes(1));
                var driver = new OmronEthernetIPDriver();
                var uow = new UnitOfWork();
                var channel = new OmronEthernetIPChannel(driver, new OmronEthernetIPChannelSettings(uow) { IPAddress = "127.0.0.1", Port = plc.Port, Timeout = 1000 });
                var station = new OmronEthernetIPStation(driver, new OmronEthernetIPStationSettings(uow) { Name = "NJ" });
                channel.AddStation(station);
                CommJob job = station.CreateJob(driver.CreateTag(DriverRun.Tag("Value", DataTypes.Int32, "omron:Station=NJ;Address=" + variable)));
                Assert.Equal((DriverErrorCodes)expected, DriverRun.ReadOnce(channel, job));

                // The message texts come from CryptoHelper's hidden string table, which is not in the tree.
                uint quality;
                string error;
                Assert.Throws<ArgumentNullException>(() => driver.GetDriverErrorInfo((int)expected, out quality, out error));
            }
        }

        [Fact]
        public void WithoutASettingsRowLoadingStopsOnTheHiddenMessageText()
        {
            using (var run = new DriverRun(new OmronEthernetIPDriver()))
            using (IDataLayer idl = XpoDefault.GetDataLayer(run.Connection, AutoCreateOption.DatabaseAndSchema))
                Assert.Throws<ArgumentNullException>(() => run.Driver.LoadDriverSettings(idl));
        }
    }

    /// <summary>
    /// The Omron PLC stand-in on 127.0.0.1: it registers a session and answers Read Tag and Write
    /// Tag messages (SendRRData) on its variables by name; an unknown name gets general status 5.
    /// WrongContext answers messages with another sender context.
    /// </summary>
    public sealed class FakeOmronPlc : FakeTcpDevice
    {
        private const uint Session = 0x11223344;

        public Dictionary<string, (ushort Type, byte[] Data)> Variables { get; } = new Dictionary<string, (ushort Type, byte[] Data)>();

        public bool WrongContext { get; set; }

        protected override void Converse(NetworkStream stream)
        {
            byte[] header;
            while ((header = ReadAll(stream, 24)) != null)
            {
                byte[] body = ReadAll(stream, BitConverter.ToUInt16(header, 2)), reply;
                lock (this)
                    reply = Answer(header, body);
                stream.Write(reply, 0, reply.Length);
            }
        }

        private byte[] Answer(byte[] header, byte[] body)
        {
            byte[] reply;
            if (BitConverter.ToUInt16(header, 0) == 0x65)
            {
                BitConverter.GetBytes(Session).CopyTo(header, 4);
                reply = body;
            }
            else
            {
                byte[] cip = body.Skip(16).ToArray();
                int pathEnd = 2 + 2 * cip[1];
                var names = new List<string>();
                for (int i = 2; i < pathEnd; i += 2 + cip[i + 1] + cip[i + 1] % 2)
                    names.Add(Encoding.ASCII.GetString(cip, i + 2, cip[i + 1]));
                string name = string.Join(".", names);
                var answer = new List<byte> { (byte)(cip[0] | 0x80), 0, 0, 0 };
                if (!Variables.ContainsKey(name))
                    answer[2] = 5;
                else if (cip[0] == 0x4C)
                    answer.AddRange(BitConverter.GetBytes(Variables[name].Type).Concat(Variables[name].Data));
                else
                    Variables[name] = (BitConverter.ToUInt16(cip, pathEnd), cip.Skip(pathEnd + 4).ToArray());
                reply = new byte[] { 0, 0, 0, 0, 0, 0, 2, 0, 0, 0, 0, 0, 0xB2, 0 }.Concat(BitConverter.GetBytes((ushort)answer.Count)).Concat(answer).ToArray();
                if (WrongContext)
                    header[12]++;
            }
            BitConverter.GetBytes((ushort)reply.Length).CopyTo(header, 2);
            return header.Concat(reply).ToArray();
        }
    }
}
