/*
 * Creates ready-to-send PDUs for connecting, session control, and reading or writing a memory
 * segment. The values come from a job and a channel's invoke id and sequence number. Write chooses
 * between putting the data inside the mailbox and attaching it as a trailing payload. It then
 * removes the written bytes from the job and advances the job's write offset, so each call
 * continues where the previous one stopped.
 */
using System;
using System.Linq;
using UFUAModel;

namespace GESRTP2
{
    public abstract class EncapsPDUFactory
    {
        /// <summary>
        /// Returns a PDU without calling Init, so every header field keeps its default value.
        /// </summary>
        public static EncapsPDU Connect()
        {
            return new EncapsPDU();
        }

        public static EncapsPDU Session(SessionEnables SessionEnable, byte Seq, ushort InvokeId)
        {
            var pdu = new EncapsPDU();
            pdu.Init(PduTypes.SessionRequest, InvokeId);
            pdu.Mailbox.Init(Seq, ReqTypes.SESSION_CONTROL, TrafficTypes.InitialRequest, 0);
            // The session-enable value goes in the first mailbox data byte.
            pdu.Mailbox.Data[0] = (byte)SessionEnable;
            return pdu;
        }

        public static EncapsPDU Read(GESRTP2CommJob Job, GESRTP2Channel channel)
        {
            var pdu = new EncapsPDU();
            pdu.Init(PduTypes.DataRequest, channel.mInvokeId);
            pdu.Mailbox.Init(channel.mSeq, ReqTypes.READ_SMEM, TrafficTypes.InitialRequest, 0);
            pdu.Mailbox.SMSelect.SegSelector = Job.AreaType;
            // The segment offset is one less than the job's start address.
            pdu.Mailbox.SMSelect.SegOffset = (ushort)(Job.StartAddress - 1);
            // Gives an item count, not a byte count: a TotalJobSize of 20 with a data byte size of
            // 2 requests 10 items.
            pdu.Mailbox.SMSelect.Length = (ushort)(Job.TotalJobSize / Job.GetProtocolDataByteSize());
            return pdu;
        }

        /// <summary>
        /// Packs one bit per input byte, least significant bit first, starting at bit (offset % 8)
        /// of the first output byte. For example, 10 items at offset 13 give bitOffset 5 and
        /// (10+5+7)/8 = 2 bytes: bits 5-7 of the first byte, then bits 0-6 of the second.
        /// </summary>
        private static byte[] PackBits(byte[] data, ushort offset, ref ushort items)
        {

            int bitOffset = offset % 8;
            int dataLength = data.Length;
            int length = ((dataLength + bitOffset + 7) / 8);
            ushort j = 0;
            byte tempByte = 0;

            byte[] bit_array = new byte[length];

            for (ushort i2 = 0; i2 < length; i2 += 1)
            {
                tempByte = 0;

                for (ushort i = 0; i < 8; i += 1)
                {
                    if (i < bitOffset)
                        continue;

                    // Shifts continue after the data runs out, so the last items end up aligned
                    // down to bit 0.
                    tempByte >>= 1;

                    if (j < dataLength)
                        tempByte |= (byte)(data[j++] << 7);
                }

                bitOffset = 0;
                bit_array[i2] = tempByte;
            }

            // The slot count is at least the input length, so items receives the whole array
            // length.
            items = j;

            return bit_array;
        }

        public static EncapsPDU Write(GESRTP2CommJob Job, GESRTP2Channel channel)
        {
            byte[] data;
            ushort writecount = 0;
            
            var cmd = new EncapsPDU();

            bool isBitType = GESRTP2Protocol.DataType(Job.AreaType) == DataType.IC;

            // Short writes, and bit writes that are small or start off a byte boundary, travel
            // inside the mailbox; all other writes go as a trailing payload.
            if (Job.writeData.Count() <= 8
                || (isBitType && ((Job.StartAddress + Job.writeOffset - 1) % 8 != 0 || Job.writeData.Count() <= 64)))
            {
                cmd.Init(PduTypes.DataRequest, channel.mInvokeId);
                cmd.Mailbox.Init(channel.mSeq, ReqTypes.WRITE_SMEM, TrafficTypes.InitialRequest, 0);
                cmd.Mailbox.SMSelectWrite.SegOffset = (ushort)(Job.StartAddress + Job.writeOffset - 1);

                if (isBitType)
                {
                    cmd.Mailbox.SMSelectWrite.WriteData = PackBits(Job.writeData.ToArray(), cmd.Mailbox.SMSelectWrite.SegOffset, ref writecount);
                }
                else
                {
                    // For example, 8 bytes with an element size of 2 gives a count of 4.
                    writecount = (ushort)(Job.writeData.Count() / (ushort)Job.elementSize);
                    cmd.Mailbox.SMSelectWrite.WriteData = Job.writeData.ToArray();
                }

                cmd.Mailbox.SMSelectWrite.SegSelector = Job.AreaType;
                cmd.Mailbox.SMSelectWrite.Length = writecount;
            }
            else
            {
                if (isBitType)
                {
                    data = PackBits(Job.writeData.ToArray(), cmd.Mailbox.SMSelectWrite.SegOffset, ref writecount);
                }
                else
                {
                    data = Job.writeData.GetRange(0, Job.writeData.Count()).ToArray();
                    writecount = (ushort)(data.Length / (ushort)Job.elementSize);
                }

                // The non-zero length selects the text message type in Init, and the same length
                // is passed to the mailbox.
                cmd.Init(PduTypes.DataRequest, channel.mInvokeId, (uint)data.Length);
                cmd.EncapsData = data;

                cmd.Mailbox.Init(channel.mSeq, ReqTypes.WRITE_SMEM, TrafficTypes.InitialRequestTB, (ushort)cmd.DataLength);

                cmd.Mailbox.SMSelectWrite.SegSelector = Job.AreaType;
                cmd.Mailbox.SMSelectWrite.SegOffset = (ushort)(Job.StartAddress + Job.writeOffset - 1);
                cmd.Mailbox.SMSelectWrite.Length = writecount;
            }

            // Removes writecount * elementSize bytes from the front of the job's data and moves
            // the write offset forward, so the next call starts after this chunk.
            Job.writeOffset += writecount;
            Job.writeData.RemoveRange(0, writecount * (int)Job.elementSize);

            return cmd;
        }
    }
}
