/*
 * Builds a 5-byte selector: one byte for the area type, then the 16-bit segment offset and the
 * 16-bit length in BitConverter's host byte order. The class only packs and has no Expand.
 */
using System;
using System.Collections.Generic;

namespace GESRTP2
{
    public class SmemSelect : Packing.IPackable
    {
        private AreaTypes segSelector;
        private ushort segOffset;
        private ushort length;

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

        public byte[] Pack()
        {
            List<byte> bytes = new List<byte>() { (byte)segSelector };
            bytes.AddRange(BitConverter.GetBytes(segOffset));
            bytes.AddRange(BitConverter.GetBytes(length));
            // For example, an area value of 8, segOffset 0x0102 and length 4 pack on a
            // little-endian host to 08 02 01 04 00.
            return bytes.ToArray();
        }
    }
}
