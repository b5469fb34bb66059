using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using Opc.Ua;
using SerialDriverCodeBase;

namespace MelsecFX
{
    /// <summary>
    /// A serial port to an FX PLC's programming port. A request is STX, the command code, its
    /// fields as hexadecimal text, ETX and the sum check (the low byte of the sum of the bytes after
    /// STX up to ETX, as two hexadecimal characters). The PLC answers a read with STX, two
    /// characters per byte, ETX and the sum, a write or force with ACK, and a refused request with
    /// NAK. The port counts as open once the PLC answers ENQ with ACK.
    /// </summary>
    public class MelsecFXChannel : SerialChannel
    {
        private const byte STX = 0x02, ETX = 0x03, ENQ = 0x05, ACK = 0x06, NAK = 0x15;

        public MelsecFXChannel(CommunicationDriver driver, MelsecFXChannelSettings settings)
            : base(driver, settings)
        {
        }

        public override bool DeviceOpen()
        {
            if (IsDeviceOpen())
                return true;
            if (!base.DeviceOpen())
                return false;
            byte[] reply = new byte[1];
            if (Exchange(new[] { ENQ }, reply) == 1 && reply[0] == ACK)
                return true;
            DeviceClose();
            return false;
        }

        /// <summary>Reads the bytes of the job's tag (read bytes command).</summary>
        public override DriverErrorCodes ReadJob(CommJob job, out byte[] data)
        {
            data = null;
            MelsecFXTag tag = job.TagsList.FirstOrDefault() as MelsecFXTag;
            if (tag == null || !tag.IsValid)
                return DriverErrorCodes.NotSupported;
            int size = (int)job.TotalJobSize;
            byte[] reply = new byte[1 + 2 * size + 3];
            int received = Exchange(Frame(MelsecFXCommandCode.Command_Read_Bytes, string.Format("{0:X4}{1:X2}", tag.ByteAddress, size)), reply);
            if (received == 0)
                return DriverErrorCodes.CommunicationTimeout;
            if (reply[0] == NAK)
                return (DriverErrorCodes)MelsecFXErrorCodes.ErrorCodeNakReplyToInputRequest;
            if (reply[0] != STX)
                return (DriverErrorCodes)MelsecFXErrorCodes.ErrorCodeStx;
            if (received < reply.Length)
                return (DriverErrorCodes)MelsecFXErrorCodes.ErrorCodeIncompleteFrame;
            if (reply[reply.Length - 3] != ETX)
                return (DriverErrorCodes)MelsecFXErrorCodes.ErrorCodeEtx;
            if (Sum(reply, reply.Length - 3) != Encoding.ASCII.GetString(reply, reply.Length - 2, 2))
                return (DriverErrorCodes)MelsecFXErrorCodes.ErrorCodeFcs;
            byte[] values = new byte[size];
            for (int i = 0; i < size; i++)
            {
                if (!byte.TryParse(Encoding.ASCII.GetString(reply, 1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out values[i]))
                    return DriverErrorCodes.InvalidTelegram;
            }
            data = values;
            return DriverErrorCodes.NoError;
        }

        /// <summary>
        /// Writes the job's value: a Boolean of a bit device by forcing its bit ON or OFF, any
        /// other value with the write bytes command.
        /// </summary>
        public override DriverErrorCodes WriteJob(CommJob job)
        {
            MelsecFXTag tag = job.TagsList.FirstOrDefault() as MelsecFXTag;
            if (tag == null || !tag.IsValid)
                return DriverErrorCodes.NotSupported;
            byte[] request;
            if (tag.IsBitDevice && tag.BuiltInType == DataTypes.Boolean)
            {
                // The force commands take the bit address low byte first.
                request = Frame(Convert.ToBoolean(job.WriteValue) ? MelsecFXCommandCode.Command_Write_BitOn : MelsecFXCommandCode.Command_Write_BitOff,
                    string.Format("{0:X2}{1:X2}", tag.ForceAddress & 0xFF, tag.ForceAddress >> 8));
            }
            else
            {
                object value = null;
                job.GetJobData(ref value);
                byte[] bytes = (byte[])value;
                request = Frame(MelsecFXCommandCode.Command_Write_Bytes,
                    string.Format("{0:X4}{1:X2}{2}", tag.ByteAddress, bytes.Length, BitConverter.ToString(bytes).Replace("-", string.Empty)));
            }
            byte[] reply = new byte[1];
            if (Exchange(request, reply) == 0)
                return DriverErrorCodes.CommunicationTimeout;
            if (reply[0] == NAK)
                return (DriverErrorCodes)MelsecFXErrorCodes.ErrorCodeNakReplyToOutputCommand;
            return reply[0] == ACK ? DriverErrorCodes.NoError : DriverErrorCodes.UnexpectedResponse;
        }

        private static byte[] Frame(MelsecFXCommandCode command, string fields)
        {
            byte[] frame = Encoding.ASCII.GetBytes("\x02" + (char)command + fields + "\x03" + "00");
            Encoding.ASCII.GetBytes(Sum(frame, frame.Length - 3), 0, 2, frame, frame.Length - 2);
            return frame;
        }

        /// <summary>The sum check of the bytes after STX up to the ETX at etx.</summary>
        private static string Sum(byte[] frame, int etx)
        {
            int sum = 0;
            for (int i = 1; i <= etx; i++)
                sum += frame[i];
            return (sum & 0xFF).ToString("X2");
        }

        /// <summary>
        /// Sends a request and takes the reply within Timeout: its first byte and, when that is STX,
        /// the rest of reply's length. Returns the number of bytes received.
        /// </summary>
        private int Exchange(byte[] request, byte[] reply)
        {
            lock (lockList)
                ReceiveBuffer.Clear();
            if (!DeviceWrite(request, (uint)request.Length))
                return 0;
            DateTime end = DateTime.UtcNow.AddMilliseconds(Timeout);
            int received = Receive(reply, 0, 1, end);
            if (received == 1 && reply[0] == STX)
                received += Receive(reply, 1, reply.Length - 1, end);
            return received;
        }

        private int Receive(byte[] buffer, int offset, int count, DateTime end)
        {
            int received = 0;
            while (true)
            {
                lock (lockList)
                {
                    int take = Math.Min(count - received, ReceiveBuffer.Count);
                    ReceiveBuffer.CopyTo(0, buffer, offset + received, take);
                    ReceiveBuffer.RemoveRange(0, take);
                    received += take;
                    if (received == count)
                        return received;
                    NewDataToAnlyze.Reset();
                }
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !NewDataToAnlyze.WaitOne(left))
                    return received;
            }
        }
    }
}
