using System;
using System.IO;
using System.Linq;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IpDriverCodeBase;

namespace IEC61850
{
    /// <summary>
    /// The client's ISO-on-TCP connection to an IED (its first station). DeviceOpen connects,
    /// opens the transport connection (COTP CR / CC) and associates (session, presentation, ACSE
    /// and MMS initiate, IEC61850Protocol.BuildAssociateRequest). Each job then sends one MMS
    /// confirmed request (read or write) numbered by InvokeID and checks the reply layer by
    /// layer. A reply that does not check out gives PROTOCOL_ERROR, a refused write the MMS
    /// access error (10000 + code).
    /// </summary>
    public class IEC61850Channel : TcpChannel
    {
        private const byte TpktVersion = 3;
        private const byte ConnectionConfirm = 0xD0;
        private const byte SessionAccept = 0x0E;
        private const byte PresentationAccept = 0x31;
        private const byte ConfirmedResponse = 0xA1;
        private readonly IEC61850Protocol protocol = new IEC61850Protocol();

        public IEC61850Channel(CommunicationDriver driver, IEC61850ChannelSettings settings) : base(driver, settings)
        {
            ClientApplicationID = settings.ClientApplicationID;
            ClientAEQualifier = settings.ClientAEQualifier;
            ClientSessionSelector = settings.ClientSessionSelector;
            ClientPresentationSelector = settings.ClientPresentationSelector;
        }

        public string ClientApplicationID { get; set; }

        public uint ClientAEQualifier { get; set; }

        public string ClientSessionSelector { get; set; }

        public string ClientPresentationSelector { get; set; }

        /// <summary>The invoke id of the last request sent; a reply must carry it.</summary>
        public uint InvokeID { get; private set; }

        public byte[] ApplicationIDArray { get; private set; }

        public byte[] SessionSelectorArray { get; private set; }

        public byte[] PresentationSelectorArray { get; private set; }

        public void SetApplicationIDArray(byte[] value)
        {
            ApplicationIDArray = value;
        }

        public void SetSessionSelectorArray(byte[] value)
        {
            SessionSelectorArray = value;
        }

        public void SetPresentationSelectorArray(byte[] value)
        {
            PresentationSelectorArray = value;
        }

        private static DriverErrorCodes ProtocolError
        {
            get { return (DriverErrorCodes)IEC61850Protocol.PROTOCOL_ERROR; }
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            IEC61850Station station = Stations.OfType<IEC61850Station>().FirstOrDefault();
            if (station == null || !base.DeviceOpen())
                return false;
            byte[] reply;
            byte[] connect = protocol.BuildCOTPConnectionRequest(station);
            bool associated;
            try
            {
                associated = connect != null && Exchange(protocol.AddISOHeader(connect), out reply) == DriverErrorCodes.NoError
                    && reply.Length > 5 && (reply[5] & 0xF0) == ConnectionConfirm
                    && Exchange(protocol.BuildAssociateRequest(station, this), out reply) == DriverErrorCodes.NoError
                    && IsAssociated(reply, station);
            }
            catch (IndexOutOfRangeException)
            {
                associated = false;
            }
            if (associated)
            {
                InvokeID = 0;
                return true;
            }
            DeviceClose();
            return false;
        }

        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            byte[] reply;
            uint offset;
            DriverErrorCodes code = Request((IEC61850CommJob)job, out reply, out offset);
            if (code != DriverErrorCodes.NoError)
                return code;
            uint dataLength;
            uint header = protocol.CheckMMSConfirmedReadResponse(reply, offset, (uint)reply.Length - offset, out dataLength);
            if (header == 0)
                return ProtocolError;
            data = reply.Skip((int)(offset + header)).Take((int)dataLength).ToArray();
            return DriverErrorCodes.NoError;
        }

        public override DriverErrorCodes WriteJob(CommJob job)
        {
            var iecJob = (IEC61850CommJob)job;
            byte[] reply;
            uint offset;
            DriverErrorCodes code = Request(iecJob, out reply, out offset);
            if (code != DriverErrorCodes.NoError)
                return code;
            uint dataLength;
            DriverErrorCodes error;
            if (protocol.CheckMMSConfirmedResponse(reply, offset, (uint)reply.Length - offset, iecJob, out dataLength, out error) == 0)
                return error != DriverErrorCodes.NoError ? error : ProtocolError;
            return DriverErrorCodes.NoError;
        }

        /// <summary>
        /// Sends the job's request under a new invoke id and checks the reply down to the MMS
        /// confirmed response of that id; offset is where the service's reply starts.
        /// </summary>
        private DriverErrorCodes Request(IEC61850CommJob job, out byte[] reply, out uint offset)
        {
            offset = 0;
            reply = null;
            var station = (IEC61850Station)job.Station;
            InvokeID++;
            byte[] request = protocol.PrepareRequest(job, InvokeID);
            if (request == null)
                return job.ReadRequest() ? DriverErrorCodes.Bad_DriverError : DriverErrorCodes.WriteFailed;
            DriverErrorCodes code = Exchange(request, out reply);
            if (code != DriverErrorCodes.NoError)
                return code;
            uint length = (uint)reply.Length;
            offset = 4;
            byte type = 0;
            bool checks;
            try
            {
                checks = Layer(ref offset, protocol.CheckCOTPHeader(reply, offset, length - offset, out type))
                    && Layer(ref offset, protocol.CheckSessionLayer(reply, offset, length - offset, station, out type))
                    && Layer(ref offset, protocol.CheckPresentationLayer(reply, offset, length - offset, station, out type))
                    && Layer(ref offset, protocol.CheckMMSLayer(reply, offset, length - offset, this, out type));
            }
            catch (IndexOutOfRangeException)
            {
                // The checks read the frame at the offsets its lengths give; a short frame ends here.
                checks = false;
            }
            if (!checks || type != ConfirmedResponse)
                return ProtocolError;
            return DriverErrorCodes.NoError;
        }

        /// <summary>Moves offset past a layer checked; false when the check failed (0 bytes).</summary>
        private static bool Layer(ref uint offset, uint checkedBytes)
        {
            offset += checkedBytes;
            return checkedBytes != 0;
        }

        /// <summary>
        /// Whether an associate reply accepts: COTP data, session accept, presentation accept with
        /// the station's selectors, and an ACSE response whose result (tag A2) is 0, accepted.
        /// </summary>
        private bool IsAssociated(byte[] reply, IEC61850Station station)
        {
            uint length = (uint)reply.Length;
            uint offset = 4;
            byte type;
            if (!(Layer(ref offset, protocol.CheckCOTPHeader(reply, offset, length - offset, out type))
                && Layer(ref offset, protocol.CheckSessionLayer(reply, offset, length - offset, SessionAccept, station))
                && Layer(ref offset, protocol.CheckPresentationLayer(reply, offset, length - offset, PresentationAccept, station))))
                return false;
            if (offset + 2 > length || reply[offset] != 0x61)
                return false;
            uint lengthSize;
            uint end = offset + 1;
            uint contentLength = protocol.BerDecodeLength(reply, end, length - end, out lengthSize);
            end += lengthSize + contentLength;
            for (offset += 1 + lengthSize; offset + 2 <= end && end <= length;)
            {
                byte tag = reply[offset];
                uint itemLength = protocol.BerDecodeLength(reply, offset + 1, length - offset - 1, out lengthSize);
                if (lengthSize == 0)
                    return false;
                uint content = offset + 1 + lengthSize;
                if (tag == 0xA2)
                    return itemLength == 3 && content + 3 <= length && reply[content] == 0x02 && reply[content + 2] == 0;
                offset = content + itemLength;
            }
            return false;
        }

        /// <summary>Sends a TPKT frame and takes the TPKT frame of the reply.</summary>
        private DriverErrorCodes Exchange(byte[] request, out byte[] reply)
        {
            reply = null;
            if (!DeviceWrite(request, (uint)request.Length))
                return DriverErrorCodes.WriteError;
            TcpChannelReply head = DeviceRead(4);
            if (head.ExceptionObject != null)
                return ReadError(head);
            int frameLength = head.ReplyBuffer[2] << 8 | head.ReplyBuffer[3];
            if (head.ReplyBuffer[0] != TpktVersion || frameLength <= 4)
            {
                DeviceClose();
                return ProtocolError;
            }
            TcpChannelReply body = DeviceRead(frameLength - 4);
            if (body.ExceptionObject != null)
                return ReadError(body);
            reply = head.ReplyBuffer.Concat(body.ReplyBuffer).ToArray();
            return DriverErrorCodes.NoError;
        }

        private static DriverErrorCodes ReadError(TcpChannelReply reply)
        {
            return reply.ExceptionObject is IOException ? DriverErrorCodes.CommunicationError : DriverErrorCodes.CommunicationTimeout;
        }
    }
}
