using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IpDriverCodeBase;
using Opc.Ua;

namespace OmronEthernetIP
{
    /// <summary>
    /// The EtherNet/IP connection to an Omron NJ/NX PLC. Opening it registers a session
    /// (RegisterSession); each job is one explicit message (SendRRData) to the PLC's message
    /// router: Read Tag (0x4C) or Write Tag (0x4D) of the tag's variable by its symbolic path.
    /// Encapsulation and CIP are little-endian; each request carries a new sender context that the
    /// reply must echo.
    /// </summary>
    public class OmronEthernetIPChannel : TcpChannel
    {
        private const ushort RegisterSession = 0x65;
        private const ushort SendRRData = 0x6F;
        private const byte ReadTagService = 0x4C;
        private const byte WriteTagService = 0x4D;
        private const int HeaderSize = 24;

        /// <summary>CIP data type code of each TagFormats member, in its order.</summary>
        private static readonly ushort[] TypeCodes = { 0xC1, 0xC2, 0xC6, 0xC3, 0xC7, 0xC4, 0xC8, 0xCA, 0xCB, 0xD0, 0xA0, 0xD1, 0xD2, 0xD3, 0xD4, 0xC5, 0xC9 };

        private uint sessionHandle;
        private ulong senderContext;

        public OmronEthernetIPChannel(CommunicationDriver driver, OmronEthernetIPChannelSettings settings) : base(driver, settings)
        {
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            if (!base.DeviceOpen())
                return false;
            sessionHandle = 0;
            byte[] reply;
            if (Encapsulate(RegisterSession, new byte[] { 1, 0, 0, 0 }, out reply) != DriverErrorCodes.NoError)
            {
                DeviceClose();
                return false;
            }
            return true;
        }

        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            var tag = (OmronEthernetIPTag)job.TagsList[0];
            byte[] reply;
            DriverErrorCodes code = Message(ReadTagService, tag.Address, BitConverter.GetBytes((ushort)tag.ElementCount), out reply);
            if (code != DriverErrorCodes.NoError)
                return code;
            if (reply.Length < 2 || BitConverter.ToUInt16(reply, 0) != TypeCodes[(int)tag.Format])
                return (DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepDataType;
            if (tag.Format == TagFormats.STRING)
            {
                // A string is its length (2 bytes) and its characters.
                if (reply.Length < 4 || reply.Length < 4 + BitConverter.ToUInt16(reply, 2))
                    return (DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepTagSize;
                data = new byte[Math.Max(BitConverter.ToUInt16(reply, 2), tag.ElementSize)];
                Array.Copy(reply, 4, data, 0, Math.Min(data.Length, BitConverter.ToUInt16(reply, 2)));
                return DriverErrorCodes.NoError;
            }
            if (reply.Length - 2 != job.TotalJobSize)
                return (DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepTagSize;
            data = reply.Skip(2).ToArray();
            return DriverErrorCodes.NoError;
        }

        public override DriverErrorCodes WriteJob(CommJob job)
        {
            var tag = (OmronEthernetIPTag)job.TagsList[0];
            var request = new List<byte>(BitConverter.GetBytes(TypeCodes[(int)tag.Format]));
            if (tag.Format == TagFormats.STRING)
            {
                byte[] text = Encoding.ASCII.GetBytes(Convert.ToString(job.WriteValue) ?? string.Empty);
                request.AddRange(BitConverter.GetBytes((ushort)1));
                request.AddRange(BitConverter.GetBytes((ushort)text.Length));
                request.AddRange(text);
            }
            else
            {
                object data = null;
                job.GetJobData(ref data);
                request.AddRange(BitConverter.GetBytes((ushort)tag.ElementCount));
                request.AddRange((byte[])data);
            }
            byte[] reply;
            return Message(WriteTagService, tag.Address, request.ToArray(), out reply);
        }

        /// <summary>
        /// Sends a CIP request for the variable at address (one symbolic segment per name between
        /// dots) and returns the reply's data. A general status other than 0 gives
        /// ErrorCipStatus + (status &lt;&lt; 20), plus ErrorCipAddStatus + the first additional status
        /// when there is one.
        /// </summary>
        private DriverErrorCodes Message(byte service, string address, byte[] data, out byte[] reply)
        {
            reply = null;
            var path = new List<byte>();
            foreach (string name in address.Split('.'))
            {
                byte[] text = Encoding.ASCII.GetBytes(name);
                path.Add(0x91);
                path.Add((byte)text.Length);
                path.AddRange(text);
                if (text.Length % 2 == 1)
                    path.Add(0);
            }
            var cip = new List<byte> { service, (byte)(path.Count / 2) };
            cip.AddRange(path);
            cip.AddRange(data);

            // Interface handle, timeout, two items: a null address and the unconnected message.
            var body = new List<byte>(new byte[] { 0, 0, 0, 0, 0, 0, 2, 0, 0, 0, 0, 0, 0xB2, 0 });
            body.AddRange(BitConverter.GetBytes((ushort)cip.Count));
            body.AddRange(cip);
            byte[] received;
            DriverErrorCodes code = Encapsulate(SendRRData, body.ToArray(), out received);
            if (code != DriverErrorCodes.NoError)
                return code;
            if (received.Length < 16 + 4)
                return (DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepTooShort;
            int length = BitConverter.ToUInt16(received, 14);
            if (length > received.Length - 16)
                return (DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepTooShort;
            if (length < received.Length - 16)
                return (DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepTooLong;
            if (received[16] != (service | 0x80))
                return (DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorWrongMRServiceReplyCode;
            int status = received[18], additional = received[19];
            if (length < 4 + 2 * additional)
                return (DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepTooShort;
            if (status != 0)
                return (DriverErrorCodes)((int)OmronEthernetIPErrorCodes.ErrorCipStatus | status << 20
                    | (additional > 0 ? (int)OmronEthernetIPErrorCodes.ErrorCipAddStatus | BitConverter.ToUInt16(received, 20) : 0));
            reply = received.Skip(20 + 2 * additional).ToArray();
            return DriverErrorCodes.NoError;
        }

        /// <summary>
        /// Sends one encapsulation command of the session and returns its reply's data; the reply
        /// must answer the same command and sender context with status 0.
        /// </summary>
        private DriverErrorCodes Encapsulate(ushort command, byte[] data, out byte[] reply)
        {
            reply = null;
            senderContext++;
            var frame = new List<byte>(BitConverter.GetBytes(command));
            frame.AddRange(BitConverter.GetBytes((ushort)data.Length));
            frame.AddRange(BitConverter.GetBytes(sessionHandle));
            frame.AddRange(new byte[4]);
            frame.AddRange(BitConverter.GetBytes(senderContext));
            frame.AddRange(new byte[4]);
            frame.AddRange(data);
            if (!DeviceWrite(frame.ToArray(), (uint)frame.Count))
                return Close(DriverErrorCodes.WriteError);
            TcpChannelReply header = DeviceRead(HeaderSize);
            if (header.ExceptionObject != null)
                return Close((DriverErrorCodes)(header.Size > 0 ? OmronEthernetIPErrorCodes.ErrorRepTooShort : OmronEthernetIPErrorCodes.ErrorNoRep));
            byte[] h = header.ReplyBuffer;
            if (BitConverter.ToUInt16(h, 0) != command || BitConverter.ToUInt64(h, 12) != senderContext)
                return Close((DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorWrongTransaction);
            uint status = BitConverter.ToUInt32(h, 8);
            if (status != 0)
                return Close((DriverErrorCodes)EncapsulationError(status));
            TcpChannelReply text = DeviceRead(BitConverter.ToUInt16(h, 2));
            if (text.ExceptionObject != null)
                return Close((DriverErrorCodes)OmronEthernetIPErrorCodes.ErrorRepTooShort);
            if (command == RegisterSession)
                sessionHandle = BitConverter.ToUInt32(h, 4);
            reply = text.ReplyBuffer;
            return DriverErrorCodes.NoError;
        }

        private static OmronEthernetIPErrorCodes EncapsulationError(uint status)
        {
            switch (status)
            {
                case 0x01: return OmronEthernetIPErrorCodes.ErrorEncapStatus1;
                case 0x02: return OmronEthernetIPErrorCodes.ErrorEncapStatus2;
                case 0x03: return OmronEthernetIPErrorCodes.ErrorEncapStatus3;
                case 0x64: return OmronEthernetIPErrorCodes.ErrorEncapStatus64;
                case 0x65: return OmronEthernetIPErrorCodes.ErrorEncapStatus65;
                case 0x69: return OmronEthernetIPErrorCodes.ErrorEncapStatus69;
                default: return OmronEthernetIPErrorCodes.ErrorUnknEncapStatus;
            }
        }

        /// <summary>A failed exchange leaves the stream out of step: the next job starts on a new connection.</summary>
        private DriverErrorCodes Close(DriverErrorCodes code)
        {
            DeviceClose();
            return code;
        }
    }
}
