using System;
using System.Linq;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using MpiPcAdapter;

namespace MpiPc.Driver
{
    /// <summary>
    /// The telegrams the channel sends to the adapter and its jobs. A telegram goes out as a frame
    /// (connectionTable: 16 doubled, then 16, 3 and the XOR check) once the adapter has answered STX
    /// (2) with DLE (16), and the adapter acknowledges it with DLE. Telegrams of a connection start
    /// with 04, 0x80 + the PLC's MPI address, 0x80, 0x0C and the local and remote handles; a
    /// message to the PLC then holds F1, the message counter and an S7 PDU, which the adapter
    /// acknowledges (B0 01 counter) before the PLC's reply comes, and which we acknowledge in turn.
    /// </summary>
    partial class MpiPcChannel
    {
        /// <summary>Most data bytes one request carries (an S7 PDU of 240 bytes).</summary>
        private const uint MaxPartSize = 200;

        private byte messageCounter;

        public override void Dispose()
        {
            disposing = true;
            base.Dispose();
        }

        /// <summary>Reads the job's data from the PLC, in parts, over the station's connection.</summary>
        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            MpiPcAdapterCommJob s7Job = job as MpiPcAdapterCommJob;
            if (s7Job == null || s7Job.Format == Step7Format.frmInvalid)
                return DriverErrorCodes.NotSupported;
            frameBuffer = new byte[job.TotalJobSize];
            DriverErrorCodes result = Transfer((Connection.ConnectionInfo)job.Station, s7Job, MpiPcAdapter.MpiResponses.MPI_READ_RESP);
            if (result == DriverErrorCodes.NoError)
                data = frameBuffer;
            return result;
        }

        /// <summary>Writes the job's value (CommJob.GetJobData) to the PLC.</summary>
        public override DriverErrorCodes WriteJob(CommJob job)
        {
            MpiPcAdapterCommJob s7Job = job as MpiPcAdapterCommJob;
            if (s7Job == null || s7Job.Format == Step7Format.frmInvalid)
                return DriverErrorCodes.NotSupported;
            object value = null;
            job.GetJobData(ref value);
            frameBuffer = (byte[])value;
            return Transfer((Connection.ConnectionInfo)job.Station, s7Job, MpiPcAdapter.MpiResponses.MPI_WRITE_RESP);
        }

        /// <summary>
        /// Establishes the connection if needed and exchanges each part of frameBuffer: request,
        /// the adapter's acknowledge, the reply (DecodeResponse), our acknowledge. A failed part
        /// closes the connection, to be established again by the next job.
        /// </summary>
        private DriverErrorCodes Transfer(Connection.ConnectionInfo connection, MpiPcAdapterCommJob job, MpiPcAdapter.MpiResponses response)
        {
            if (!EstablishConnection(connection))
                return lastError != DriverErrorCodes.NoError ? lastError : DriverErrorCodes.InvalidConnection;
            uint elementSize = job.Format == Step7Format.frmWord ? 2U : job.Format == Step7Format.frmDWord ? 4U : 1U;
            for (uint start = 0; start < frameBuffer.Length; start += job.PartialSize)
            {
                job.PartialElementStart = start;
                job.PartialSize = Math.Min(MaxPartSize, (uint)frameBuffer.Length - start);
                job.PartialSize -= job.PartialSize % elementSize;
                if (job.PartialSize == 0)
                    return DriverErrorCodes.InvalidDataLength;
                if (!SendJobRequest(connection, job, response == MpiPcAdapter.MpiResponses.MPI_WRITE_RESP)
                    || !ExpectResponse(MpiPcAdapter.MpiResponses.MPI_ACKMSG_RESP, connection, null)
                    || !ExpectResponse(response, connection, job)
                    || !SendConnectionAck(connection))
                {
                    DriverErrorCodes error = lastError;
                    TryReleaseConnection(connection);
                    return error;
                }
            }
            return DriverErrorCodes.NoError;
        }

        /// <summary>
        /// Takes a reply of the adapter: it asks to send (STX), is let (DLE), sends the frame and has
        /// it acknowledged (DLE). True when the reply is the one expected and good (lastError).
        /// </summary>
        private bool ExpectResponse(MpiPcAdapter.MpiResponses response, Connection.ConnectionInfo connection, MpiPcAdapterCommJob job)
        {
            if (!ExpectByte(2) || !SendByte(16) || !DecodeResponse(response, connection, job) || !SendByte(16))
                return false;
            // The adapter's identification (create line) may also name the adapter it is.
            return lastError == DriverErrorCodes.NoError || lastError == DriverErrorCodes.AdapterIdentified;
        }

        private bool SendFrame(params byte[] telegram)
        {
            connectionTable.ResetFrame();
            connectionTable.WriteBytes(telegram);
            connectionTable.WriteHeader();
            if (DeviceWrite(connectionTable.buffer, connectionTable.Position.USHORT))
                return true;
            lastError = DriverErrorCodes.WriteError;
            return false;
        }

        /// <summary>Joins the adapter to the MPI network with the channel's settings.</summary>
        private bool SendCreateLine()
        {
            return SendFrame(0x01, 0x03, 0x02, pcMpiId, (byte)networkBitRate, highestAddressValue, (byte)(onlyMasterValue ? 1 : 0));
        }

        private bool SendCloseLine()
        {
            return SendFrame(0x01, 0x04, 0x02);
        }

        private byte[] Header(Connection.ConnectionInfo j, byte kind)
        {
            return new byte[] { 0x04, (byte)(0x80 | j.DeviceID), 0x80, kind, j.LocalHandle, j.RemoteHandle };
        }

        /// <summary>
        /// A step of EstablishConnection, sent after the STX handshake and acknowledged with DLE:
        /// 1 asks the PLC for a connection (E0, with the TSAPs of a PG and of the CPU in rack 0, slot
        /// 2) and learns its handle, 2 confirms the handles, 3 sets the S7 communication up (PDU of
        /// 240 bytes).
        /// </summary>
        private bool SendConnectRequest(Connection.ConnectionInfo j, uint step)
        {
            if (!WaitForResponse())
                return false;
            bool sent;
            if (step == 1U)
                sent = SendFrame(Header(j, 0x0D).Concat(new byte[] { 0xE0, 0x01, 0x00, 0x01, 0x02 }).ToArray());
            else if (step == 2U)
                sent = SendFrame(Header(j, 0x0C).Concat(new byte[] { 0x05, 0x01 }).ToArray());
            else
                sent = SendMessage(j, new byte[] { 0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0xF0 }, new byte[0]);
            return sent && ExpectByte(16);
        }

        /// <summary>Sends an S7 job request (header, parameters, data) as the connection's next message.</summary>
        private bool SendMessage(Connection.ConnectionInfo j, byte[] parameters, byte[] data)
        {
            messageCounter++;
            j.SeqNumber = (j.SeqNumber + 1) & 0xFFFF;
            byte[] pdu = { 0x32, 0x01, 0x00, 0x00, (byte)(j.SeqNumber >> 8), (byte)j.SeqNumber,
                (byte)(parameters.Length >> 8), (byte)parameters.Length, (byte)(data.Length >> 8), (byte)data.Length };
            return SendFrame(Header(j, 0x0C).Concat(new byte[] { 0xF1, messageCounter }).Concat(pdu).Concat(parameters).Concat(data).ToArray());
        }

        /// <summary>
        /// Read or write of the job's current part: one item of bytes (or one bit) of the tag's area
        /// from its start byte on.
        /// </summary>
        private bool SendJobRequest(Connection.ConnectionInfo j, MpiPcAdapterCommJob job, bool write)
        {
            if (!WaitForResponse())
                return false;
            MpiPcAdapterTag tag = job.Tag;
            bool bit = job.Format == Step7Format.frmBit;
            int address = bit ? tag.StartByte * 8 + tag.BitNumber : (tag.StartByte + (int)job.PartialElementStart) * 8;
            int count = (int)job.PartialSize;
            byte[] parameters = { (byte)(write ? 0x05 : 0x04), 0x01, 0x12, 0x0A, 0x10, (byte)(bit ? 0x01 : 0x02), (byte)(count >> 8), (byte)count,
                (byte)(tag.DBNumber >> 8), (byte)tag.DBNumber, tag.AreaCode, (byte)(address >> 16), (byte)(address >> 8), (byte)address };
            byte[] data = new byte[0];
            if (write)
            {
                int bits = bit ? 1 : count * 8;
                data = new byte[] { 0x00, (byte)(bit ? 0x03 : 0x04), (byte)(bits >> 8), (byte)bits }
                    .Concat(frameBuffer.Skip((int)job.PartialElementStart).Take(count)).ToArray();
            }
            return SendMessage(j, parameters, data) && ExpectByte(16);
        }

        /// <summary>Acknowledges the PLC's reply to the last message.</summary>
        private bool SendConnectionAck(Connection.ConnectionInfo j)
        {
            return WaitForResponse() && SendFrame(Header(j, 0x0C).Concat(new byte[] { 0xB0, 0x01, messageCounter }).ToArray()) && ExpectByte(16);
        }

        private bool SendCloseConnection(Connection.ConnectionInfo j)
        {
            return SendFrame(Header(j, 0x0C).Concat(new byte[] { 0x80 }).ToArray());
        }
    }
}
