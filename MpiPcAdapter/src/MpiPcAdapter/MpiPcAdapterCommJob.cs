using System;
using System.Collections.Generic;
using DriverCodeBase;
using Opc.Ua;

namespace MpiPcAdapter
{
    /// <summary>
    /// A read or write of one tag. The channel runs it in parts that fit one S7 PDU: each part is
    /// PartialSize bytes from PartialElementStart of the job's data. S7 data is big-endian, so each
    /// value's bytes are turned round between the PLC's data and the base's (little-endian) data.
    /// </summary>
    public class MpiPcAdapterCommJob : CommJob
    {
        public MpiPcAdapterCommJob(Station station, MpiPcAdapterTag tag)
            : base(station, tag)
        {
            Tag = tag;
        }

        public MpiPcAdapterTag Tag { get; private set; }

        public Step7Format Format
        {
            get { return Tag.Format; }
        }

        /// <summary>Byte of the job's data where the current part starts.</summary>
        public uint PartialElementStart { get; set; }

        /// <summary>Bytes of the current part.</summary>
        public uint PartialSize { get; set; }

        /// <summary>Elements of elementSize bytes in the current part.</summary>
        public int GetNumOfElements(int elementSize)
        {
            return (int)(PartialSize / elementSize);
        }

        public override void SetJobData(byte[] data, ref List<Tag> tags)
        {
            byte[] copy = (byte[])data.Clone();
            TurnValues(copy);
            base.SetJobData(copy, ref tags);
        }

        public override void GetJobData(ref object data)
        {
            base.GetJobData(ref data);
            TurnValues((byte[])data);
        }

        private void TurnValues(byte[] data)
        {
            int size = (int)Tag.ElementSize;
            if (Tag.BuiltInType == DataTypes.String || size < 2)
                return;
            for (int offset = (int)Tag.ByteOffset; offset + size <= Math.Min(data.Length, Tag.ByteOffset + Tag.Size); offset += size)
                Array.Reverse(data, offset, size);
        }
    }
}
