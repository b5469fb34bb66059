/*
 * Runs SNMP reads and writes against one agent over UDP and applies the agent's traps to matching
 * tags. DeviceOpen must run first: it resolves the host to an IPv4 endpoint, stores it in agent,
 * then opens the socket and starts receiving. ReadJob and WriteJob both go through Request, which
 * numbers each request from the shared requestId counter and accepts only a reply that passes
 * every header and OID check. ProcessTrap uses the same agent address and community to filter
 * incoming notifications, then pushes their values into the stations' jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IpDriverCodeBase;
using Opc.Ua;

namespace SNMP
{
    /// <summary>
    /// Polls one SNMP agent: a read is a GetRequest of the job's OID, a write a SetRequest; each
    /// is answered by a GetResponse with the same request id, read from the channel's receive
    /// queue within Timeout. Traps and informs of the agent reach the channel through the driver
    /// (ProcessTrap) and set the tags of their OIDs.
    /// </summary>
    public class SNMPChannel : UdpChannel
    {
        /// <summary>
        /// Pre-incremented in Request, so the first request id is 1; each reply must carry the id
        /// of its own request.
        /// </summary>
        private int requestId;
        /// <summary>
        /// Stays null until DeviceOpen resolves the host; until then ProcessTrap drops every
        /// packet.
        /// </summary>
        private IPEndPoint agent;

        public SNMPChannel(CommunicationDriver driver, SNMPChannelSettings settings) : base(driver, settings, false)
        {
            SnmpSettings = settings;
        }

        public SNMPChannelSettings SnmpSettings { get; private set; }

        public override bool DeviceOpen()
        {
            // Returning early keeps an open device from resolving the host and reopening.
            if (IsDeviceOpen())
                return true;
            try
            {
                // First throws InvalidOperationException when the host has no IPv4 address; that
                // case is caught below like a failed lookup.
                IPAddress address = Dns.GetHostAddresses(SnmpSettings.IPAddress.Trim()).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                agent = new IPEndPoint(address, SnmpSettings.Port);
            }
            catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException || ex is ArgumentException)
            {
                // A failed lookup leaves the device closed and agent unchanged.
                return false;
            }
            // The && short-circuits, so receiving starts only after the base socket opened.
            return base.DeviceOpen() && BeginDeviceRead(0);
        }

        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            var snmpJob = (SNMPCommJob)job;
            SNMPVarBind binding;
            // A GetRequest sends its var bind with the BER NULL type and no value.
            DriverErrorCodes code = Request(SNMPProtocol.GetRequest, snmpJob, 0x05, null, out binding);
            if (code != DriverErrorCodes.NoError)
                return code;
            // A reply with no value means an error: tags 0x80 and 0x81 become NoSuchObject, and
            // any other tag means the value could not be decoded.
            if (binding.Value == null)
                return (DriverErrorCodes)(binding.Type == 0x80 || binding.Type == 0x81 ? SNMPErrorCodes.SNMPErrorNoSuchObject : SNMPErrorCodes.SNMPErrorInvalidDataFormat);
            // The reply type is checked only when the job has a configured type; otherwise any
            // type goes on to conversion.
            if (snmpJob.DataType.HasValue && SNMPProtocol.TypeTag(snmpJob.DataType.Value) != binding.Type)
                return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorDataTypeMismatch;
            try
            {
                // Converting to the first tag's type can fail, for example on an out-of-range
                // number, and that failure is reported as a type mismatch.
                data = CommJob.ToJobData(job.TagsList[0], binding.Value);
            }
            catch (Exception ex) when (ex is OverflowException || ex is FormatException || ex is InvalidCastException)
            {
                return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorDataTypeMismatch;
            }
            return DriverErrorCodes.NoError;
        }

        public override DriverErrorCodes WriteJob(CommJob job)
        {
            var snmpJob = (SNMPCommJob)job;
            // With no configured type, a String tag is written as OctetString and every other tag
            // as Integer.
            SNMPDATATYPE type = snmpJob.DataType ?? (job.TagsList[0].BuiltInType == DataTypes.String ? SNMPDATATYPE.OctetString : SNMPDATATYPE.Integer);
            byte[] value;
            try
            {
                value = SNMPProtocol.EncodeValue(type, job.WriteValue);
            }
            catch (Exception ex) when (ex is OverflowException || ex is FormatException || ex is InvalidCastException)
            {
                return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorUnsupportedDataType;
            }
            SNMPVarBind binding;
            // Only the result code counts for a write; the returned binding is not used.
            return Request(SNMPProtocol.SetRequest, snmpJob, SNMPProtocol.TypeTag(type), value, out binding);
        }

        /// <summary>
        /// Sends a request for the job's OID and checks the agent's reply: version, community,
        /// a GetResponse to this request id, error status 0 (else SNMPErrorNonZeroErrorStatus plus
        /// the status) and the same OID.
        /// </summary>
        private DriverErrorCodes Request(byte pduType, SNMPCommJob job, byte valueType, byte[] value, out SNMPVarBind binding)
        {
            binding = null;
            // An invalid OID fails before anything is sent and before a request id is taken.
            if (!job.Oid.IsValid)
                return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorOidMismatch;
            int id = ++requestId;
            byte[] request = SNMPProtocol.Encode(SnmpSettings.Version, SnmpSettings.Community, pduType, id, job.Oid.oidIntValues, valueType, value);
            DateTime deadline;
            // SendRequest also supplies the deadline that bounds the wait for a reply.
            if (!SendRequest(request, agent, out deadline))
                return DriverErrorCodes.WriteError;
            while (true)
            {
                // A null packet means nothing came from the agent before the deadline.
                ReceivedPacket packet = TakePacketFrom(agent, deadline);
                if (packet == null)
                    return DriverErrorCodes.CommunicationTimeout;
                SNMPMessage reply;
                // Checks run in this order and stop at the first failure, so a reply from an older
                // request fails on its id.
                if (!SNMPProtocol.Decode(packet.Data, out reply))
                    return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorMalformedReply;
                if (reply.Version != (int)SnmpSettings.Version)
                    return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorUnsupportedVersion;
                // A null configured community is compared as an empty string, as in ProcessTrap.
                if (reply.Community != (SnmpSettings.Community ?? string.Empty))
                    return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorWrongCommunity;
                if (reply.PduType != SNMPProtocol.GetResponse)
                    return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorWrongReplyType;
                if (reply.RequestId != id)
                    return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorWrongReplyID;
                if (reply.ErrorStatus != 0)
                    return (DriverErrorCodes)((int)SNMPErrorCodes.SNMPErrorNonZeroErrorStatus + reply.ErrorStatus);
                // The reply must hold exactly one var bind, and its OID must match the requested
                // OID element by element.
                if (reply.VarBinds.Count != 1 || !reply.VarBinds[0].Oid.SequenceEqual(job.Oid.oidIntValues))
                    return (DriverErrorCodes)SNMPErrorCodes.SNMPErrorOidMismatch;
                binding = reply.VarBinds[0];
                return DriverErrorCodes.NoError;
            }
        }

        /// <summary>
        /// Takes a trap or inform: when it comes from this channel's agent with its community, each
        /// of its variables sets the tags whose job has that OID.
        /// </summary>
        public void ProcessTrap(ReceivedPacket packet)
        {
            SNMPMessage message;
            // Only the address is compared, not the port, so a notification from any port on the
            // agent's host is taken.
            if (agent == null || !packet.RemoteEndPoint.Address.Equals(agent.Address)
                || !SNMPProtocol.Decode(packet.Data, out message) || message.Community != (SnmpSettings.Community ?? string.Empty))
                return;
            foreach (Station station in Stations)
            {
                foreach (SNMPCommJob job in station.Jobs.OfType<SNMPCommJob>())
                {
                    // Var binds without a value are skipped, and one var bind updates every job
                    // with its OID.
                    foreach (SNMPVarBind binding in message.VarBinds.Where(b => b.Value != null && job.Oid.IsValid && b.Oid.SequenceEqual(job.Oid.oidIntValues)))
                    {
                        var args = new ExecutedJobArgs { Job = job };
                        try
                        {
                            List<Tag> changed = args.ChangedTags;
                            // The tag list from args is passed by ref to SetJobData.
                            job.SetJobData(CommJob.ToJobData(job.TagsList[0], binding.Value), ref changed);
                        }
                        catch (Exception ex) when (ex is OverflowException || ex is FormatException || ex is InvalidCastException)
                        {
                            // A conversion failure still reaches the station, carried as an error
                            // code.
                            args.ErrorCode = (DriverErrorCodes)SNMPErrorCodes.SNMPErrorDataTypeMismatch;
                        }
                        station.ProcessJobValues(args);
                    }
                }
            }
        }
    }
}
