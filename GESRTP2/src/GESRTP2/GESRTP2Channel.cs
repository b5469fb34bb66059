using System;
using System.Linq;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using IpDriverCodeBase;

namespace GESRTP2
{
    /// <summary>
    /// The TCP connection to a GE PLC. Opening it connects, sends the 56-byte connect request and
    /// then the session request; each job is one SRTP request answered by a 56-byte reply (and, for
    /// a long read, the data after it). mInvokeId and mSeq number the requests; a failed request
    /// closes the connection, so the next job starts on a new session.
    /// </summary>
    public class GESRTP2Channel : TcpChannel
    {
        private const int PduSize = 56;

        public ushort mInvokeId;
        public byte mSeq;

        public GESRTP2Channel(CommunicationDriver driver, GESRTP2ChannelSettings settings) : base(driver, settings)
        {
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            if (!base.DeviceOpen())
                return false;
            EncapsPDU reply;
            if (Exchange(EncapsPDUFactory.Connect(), PduTypes.ConnectResponse, out reply) != DriverErrorCodes.NoError
                || Transact(EncapsPDUFactory.Session(SessionEnables.ESTABLISH, mSeq, mInvokeId), out reply) != DriverErrorCodes.NoError)
            {
                DeviceClose();
                return false;
            }
            return true;
        }

        /// <summary>The reply's data goes to the job's readData; ProcessJobValues parses it, so no data is returned.</summary>
        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            var srtpJob = (GESRTP2CommJob)job;
            EncapsPDU reply;
            DriverErrorCodes code = Transact(EncapsPDUFactory.Read(srtpJob, this), out reply);
            if (code != DriverErrorCodes.NoError)
                return code;
            if (reply.Mailbox.TrafficType == TrafficTypes.CompletionAck)
                srtpJob.readData.AddRange(reply.Mailbox.Data);
            else if (reply.Mailbox.TrafficType == TrafficTypes.CompletionAckTB && reply.EncapsData != null)
                srtpJob.readData.AddRange(reply.EncapsData);
            else
                return (DriverErrorCodes)GESRTP2ErrorCodes.ErrorUnexpectedReadReply;
            return DriverErrorCodes.NoError;
        }

        /// <summary>Sends the job's data in as many requests as EncapsPDUFactory.Write takes.</summary>
        public override DriverErrorCodes WriteJob(CommJob job)
        {
            var srtpJob = (GESRTP2CommJob)job;
            object value = null;
            srtpJob.GetJobData(ref value);
            srtpJob.writeData.Clear();
            srtpJob.writeData.AddRange((byte[])value);
            srtpJob.writeOffset = 0;
            while (srtpJob.writeData.Count > 0)
            {
                EncapsPDU reply;
                DriverErrorCodes code = Transact(EncapsPDUFactory.Write(srtpJob, this), out reply);
                if (code != DriverErrorCodes.NoError)
                    return code;
                if (reply.Mailbox.TrafficType != TrafficTypes.CompletionAck)
                    return (DriverErrorCodes)GESRTP2ErrorCodes.ErrorUnexpectedWriteReply;
            }
            return DriverErrorCodes.NoError;
        }

        /// <summary>
        /// Sends a request of the session and checks its reply: a data response to the same invoke
        /// id and sequence that is no NACK.
        /// </summary>
        private DriverErrorCodes Transact(EncapsPDU request, out EncapsPDU reply)
        {
            DriverErrorCodes code = Exchange(request, PduTypes.DataResponse, out reply);
            if (code == DriverErrorCodes.NoError)
            {
                if (reply.InvokeId != request.InvokeId)
                    code = (DriverErrorCodes)GESRTP2ErrorCodes.ErrorUnexpectedInvokeId;
                else if (reply.Mailbox.Seq != request.Mailbox.Seq)
                    code = (DriverErrorCodes)GESRTP2ErrorCodes.ErrorUnexpectedMailSeq;
                else if (reply.Mailbox.TrafficType == TrafficTypes.InvalidRequestNack)
                    code = (DriverErrorCodes)GESRTP2ErrorCodes.ErrorReceiveNack;
            }
            mInvokeId++;
            mSeq++;
            if (code != DriverErrorCodes.NoError)
                DeviceClose();
            return code;
        }

        private DriverErrorCodes Exchange(EncapsPDU request, PduTypes expected, out EncapsPDU reply)
        {
            reply = null;
            byte[] frame = request.Pack();
            if (!DeviceWrite(frame, (uint)frame.Length))
                return (DriverErrorCodes)GESRTP2ErrorCodes.ErrorTxWrite;
            TcpChannelReply header = DeviceRead(PduSize);
            if (header.ExceptionObject != null)
                return Failed(header);
            reply = new EncapsPDU();
            reply.Expand(header.ReplyBuffer);
            if (reply.PduType != expected)
                return (DriverErrorCodes)(expected == PduTypes.ConnectResponse ? GESRTP2ErrorCodes.ErrorUnexpectedConnectionReply : GESRTP2ErrorCodes.ErrorUnexpectedPduType);
            if (reply.DataLength > 0)
            {
                TcpChannelReply text = DeviceRead((int)reply.DataLength);
                if (text.ExceptionObject != null)
                    return Failed(text);
                reply.Expand(header.ReplyBuffer.Concat(text.ReplyBuffer).ToArray());
            }
            return DriverErrorCodes.NoError;
        }

        /// <summary>Nothing came: no reply (or a broken connection); part of a reply: too little data.</summary>
        private static DriverErrorCodes Failed(TcpChannelReply reply)
        {
            if (reply.Size > 0)
                return (DriverErrorCodes)GESRTP2ErrorCodes.ErrorReceiveFewData;
            return (DriverErrorCodes)(reply.ExceptionObject is TimeoutException ? GESRTP2ErrorCodes.ErrorNoRep : GESRTP2ErrorCodes.ErrorRxRead);
        }
    }
}
