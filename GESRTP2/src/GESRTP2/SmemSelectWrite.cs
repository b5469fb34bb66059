/*
 * Builds the same 5-byte selector header as a read selection, then appends the data to write.
 * Length is packed exactly as set, and nothing here derives it from WriteData.
 */
using System;
using System.Collections.Generic;

namespace GESRTP2
{
    public class SmemSelectWrite : Packing.IPackable
    {
        private AreaTypes segSelector;
        private ushort segOffset;
        private ushort length;
        private byte[] writeData;

        public AreaTypes SegSelector
        {
            get { return segSelector; }
            set { segSelector = value; }
        }

        public ushort SegOffset
        {
            get { return segOffset; }
            set { segOffset = value; }
        }

        public ushort Length
        {
            get { return length; }
            set { length = value; }
        }

        public byte[] WriteData
        {
            get { return writeData; }
            set { writeData = value; }
        }

        public byte[] Pack()
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)segSelector);
            bytes.AddRange(BitConverter.GetBytes(segOffset));
            bytes.AddRange(BitConverter.GetBytes(length));
            // A null WriteData yields only the 5-byte header. Otherwise its bytes are appended
            // unchanged, so 3 data bytes give an 8-byte result.
            if (writeData != null)
            {
                bytes.AddRange(writeData);
            }
            return bytes.ToArray();
        }
    }
}
