using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IpDriverCodeBase;
using Opc.Ua;
using SNMP;
using Xunit;
using Platform.Tests;

namespace IpDrivers.Tests
{
    public class SnmpTests
    {
        private const string SysName = "1.3.6.1.2.1.1.5.0";

        private static SNMPChannelSettings Agent(UnitOfWork uow, int port) =>
            new SNMPChannelSettings(uow) { Name = "Agent", IPAddress = "127.0.0.1", Port = port, Community = "public", Version = SNMPVERSION.SNMPv2c, Timeout = 1000, WaitTime = 10 };

        private static void Store(UnitOfWork uow, int agentPort, int trapPort)
        {
            var settings = new SNMPDriverSettings(uow);
            SNMPChannelSettings agent = Agent(uow, agentPort);
            agent.DriverSettings = settings;
            new SNMPStationSettings(uow) { Name = "Switch", ChannelSettings = agent };
            new UdpChannelSettings(uow) { Name = "Traps", LocalHostPort = trapPort, WaitTime = 10, DriverSettings = settings };
        }

        [Fact]
        public void GetRequestsAreCodedAsTheProtocolSays()
        {
            byte[] request = SNMPProtocol.Encode(SNMPVERSION.SNMPv2c, "public", SNMPProtocol.GetRequest, 1, new SNMPOid("1.3.6.1.2.1.1.1.0").oidIntValues, 0x05, null);

            Assert.Equal("30-26-02-01-01-04-06-70-75-62-6C-69-63-A0-19-02-01-01-02-01-00-02-01-00-30-0E-30-0C-06-08-2B-06-01-02-01-01-01-00-05-00", BitConverter.ToString(request));
            SNMPMessage message;
            Assert.True(SNMPProtocol.Decode(request, out message));
            Assert.Equal((1, "public", (byte)0xA0, 1), (message.Version, message.Community, message.PduType, message.RequestId));
            Assert.Equal(new uint[] { 1, 3, 6, 1, 2, 1, 1, 1, 0 }, Assert.Single(message.VarBinds).Oid);
        }

        [Fact]
        public void AgentVariablesAreReadAndWritten()
        {
            using (var agent = new FakeSnmpAgent())
            using (var run = new DriverRun(new SNMPDriver(), uow => Store(uow, agent.Port, DriverRun.FreeUdpPort())))
            {
                agent.Variables[SysName] = (0x04, Encoding.ASCII.GetBytes("core-1"));
                agent.Variables["1.3.6.1.2.1.2.2.1.5.1"] = (0x42, new byte[] { 0x00, 0x98, 0x96, 0x80 });
                agent.Variables["1.3.6.1.4.1.9.1"] = (0x02, new byte[] { 0xFB });
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition>
                {
                    DriverRun.Tag("Name", DataTypes.String, "snmp:Station=Switch;LinkType=ReadWrite;OID=" + SysName),
                    DriverRun.Tag("Speed", DataTypes.UInt32, "snmp:Station=Switch;LinkType=Input;OID=1.3.6.1.2.1.2.2.1.5.1;Type=Gauge32"),
                    DriverRun.Tag("Offset", DataTypes.Int16, "snmp:Station=Switch;LinkType=ReadWrite;OID=1.3.6.1.4.1.9.1"),
                });

                Assert.Equal("core-1", run.Next("Name", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal(10000000u, run.Next("Speed", v => StatusCode.IsGood(v.StatusCode)).Value);
                Assert.Equal((short)-5, run.Next("Offset", v => StatusCode.IsGood(v.StatusCode)).Value);

                Assert.Equal(StatusCodes.Good, run.Write("Name", "edge-2"));
                Assert.Equal(StatusCodes.Good, run.Write("Offset", (short)300));
                lock (agent)
                {
                    Assert.Equal((0x04, "edge-2"), (agent.Variables[SysName].Type, Encoding.ASCII.GetString(agent.Variables[SysName].Content)));
                    Assert.Equal(new byte[] { 0x01, 0x2C }, agent.Variables["1.3.6.1.4.1.9.1"].Content);
                }
            }
        }

        [Theory]
        [InlineData("1.3.6.1.9.9.9", 0, false, SNMPErrorCodes.SNMPErrorNoSuchObject, "No Such Object, OID: {0}")]
        [InlineData(SysName, 0, true, SNMPErrorCodes.SNMPErrorMalformedReply, "Malformed Reply")]
        [InlineData(SysName, 5, false, SNMPErrorCodes.SNMPErrorNonZeroErrorStatus + 5, "Non-zero error-status (genErr (5)) . See RFC1905.")]
        public void AgentErrorsAndBadRepliesGiveTheirCodes(string oid, int errorStatus, bool malformed, SNMPErrorCodes expected, string text)
        {
            using (var agent = new FakeSnmpAgent { ErrorStatus = errorStatus, Malformed = malformed })
            {
                agent.Variables[SysName] = (0x04, Encoding.ASCII.GetBytes("core-1"));
                var driver = new SNMPDriver();
                var uow = new UnitOfWork();
                var channel = new SNMPChannel(driver, Agent(uow, agent.Port));
                var station = new SNMPStation(driver, new SNMPStationSettings(uow) { Name = "Switch" });
                channel.AddStation(station);
                CommJob job = station.CreateJob(driver.CreateTag(DriverRun.Tag("Name", DataTypes.String, "snmp:Station=Switch;OID=" + oid)));
                Assert.Equal((DriverErrorCodes)expected, DriverRun.ReadOnce(channel, job));
                uint quality;
                string error;
                driver.GetDriverErrorInfo((int)expected, out quality, out error);
                Assert.Equal((StatusCodes.BadCommunicationError, text), (quality, error));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TrapsAndInformsSetTheirVariablesAndInformsAreAnswered(bool inform)
        {
            int trapPort = DriverRun.FreeUdpPort();
            using (var agent = new FakeSnmpAgent())
            using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var run = new DriverRun(new SNMPDriver(), uow => Store(uow, agent.Port, trapPort)))
            {
                agent.Variables["1.3.6.1.4.1.9.2"] = (0x02, new byte[] { 1 });
                run.Start();
                run.Driver.AddDynamics(new List<TagDefinition> { DriverRun.Tag("Alarm", DataTypes.Int32, "snmp:Station=Switch;LinkType=Input;OID=1.3.6.1.4.1.9.2") });
                Assert.Equal(1, run.Next("Alarm", v => StatusCode.IsGood(v.StatusCode)).Value);
                // The trap channel binds its port on its own thread: the trap is sent once it listens.
                Assert.True(TestSupport.WaitFor(() => System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any(e => e.Port == trapPort)));

                byte[] binding = FakeSnmpAgent.Tlv(0x30, FakeSnmpAgent.Tlv(0x30, FakeSnmpAgent.Tlv(0x06, 0x2B, 6, 1, 4, 1, 9, 2), FakeSnmpAgent.Tlv(0x02, 42)));
                byte[] pdu = inform
                    ? FakeSnmpAgent.Tlv(0xA6, FakeSnmpAgent.Tlv(0x02, 77), FakeSnmpAgent.Tlv(0x02, 0), FakeSnmpAgent.Tlv(0x02, 0), binding)
                    : FakeSnmpAgent.Tlv(0xA4, FakeSnmpAgent.Tlv(0x06, 0x2B, 6, 1, 4, 1, 9), FakeSnmpAgent.Tlv(0x40, 127, 0, 0, 1), FakeSnmpAgent.Tlv(0x02, 6), FakeSnmpAgent.Tlv(0x02, 1), FakeSnmpAgent.Tlv(0x43, 0), binding);
                byte[] message = FakeSnmpAgent.Tlv(0x30, FakeSnmpAgent.Tlv(0x02, inform ? (byte)1 : (byte)0), FakeSnmpAgent.Tlv(0x04, Encoding.ASCII.GetBytes("public")), pdu);
                sender.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, trapPort));

                Assert.Equal(42, run.Next("Alarm", v => 42.Equals(v.Value)).Value);
                sender.Client.ReceiveTimeout = inform ? 5000 : 500;
                IPEndPoint from = null;
                if (inform)
                    Assert.Equal(message.Select((b, i) => i == 13 ? (byte)0xA2 : b), sender.Receive(ref from));
                else
                    Assert.Throws<SocketException>(() => sender.Receive(ref from));
            }
        }
    }

    /// <summary>
    /// The SNMP agent stand-in on 127.0.0.1: it answers GetRequest and SetRequest of one variable
    /// from its variables (by dotted OID: ASN.1 type tag and content), noSuchObject for another.
    /// ErrorStatus answers with that error status, Malformed with a broken datagram.
    /// </summary>
    public sealed class FakeSnmpAgent : FakeUdpDevice
    {
        public Dictionary<string, (byte Type, byte[] Content)> Variables { get; } = new Dictionary<string, (byte Type, byte[] Content)>();

        public int ErrorStatus { get; set; }

        public bool Malformed { get; set; }

        public static byte[] Tlv(byte tag, params byte[] content) => new[] { tag, (byte)content.Length }.Concat(content).ToArray();

        public static byte[] Tlv(byte tag, params byte[][] parts) => Tlv(tag, parts.SelectMany(p => p).ToArray());

        /// <summary>Messages of the tests are short: every length is one byte, so the parts lie one after the other.</summary>
        protected override byte[] Answer(byte[] request)
        {
            var parts = new List<byte[]>();
            for (int i = 0; i < request.Length; i += (request[i] & 0x20) != 0 ? 2 : 2 + request[i + 1])
                parts.Add(request.Skip(i).Take(2 + request[i + 1]).ToArray());
            // 0 message, 1 version, 2 community, 3 PDU, 4 request id, 5 status, 6 index, 7 list, 8 binding, 9 OID, 10 value
            byte[] oid = parts[9].Skip(2).ToArray();
            string name = oid[0] / 40 + "." + oid[0] % 40 + "." + string.Join(".", oid.Skip(1));
            byte[] value = parts[10];
            if (parts[3][0] == 0xA3 && ErrorStatus == 0)
                Variables[name] = (value[0], value.Skip(2).ToArray());
            else if (parts[3][0] == 0xA0)
                value = Variables.ContainsKey(name) ? Tlv(Variables[name].Type, Variables[name].Content) : new byte[] { 0x80, 0 };
            if (Malformed)
                return new byte[] { 0x30, 0x10, 0x02, 0x01 };
            return Tlv(0x30, parts[1], parts[2], Tlv(0xA2, parts[4], Tlv(0x02, (byte)ErrorStatus), Tlv(0x02, 0), Tlv(0x30, Tlv(0x30, parts[9], value))));
        }
    }
}
