/*
 * Parses a read-only 6-byte status block: a target number byte, a privilege level byte, then two
 * 16-bit values in BitConverter's host byte order.
 */
using System;

namespace GESRTP2
{
    public class PiggyBackedStatus : Expansion.IExpandable
    {
        private byte targetNum;
        private byte privLev;
        private ushort swpTime;
        private ushort status;

        public byte TargetNum
        {
            get { return targetNum; }
        }

        public byte PrivLev
        {
            get { return privLev; }
        }

        public ushort SwpTime
        {
            get { return swpTime; }
        }

        public ushort Status
        {
            get { return status; }
        }

        public int Expand(byte[] DataArray, int Offset = 0)
        {
            int index = Offset;
            targetNum = DataArray[index];
            index++;
            privLev = DataArray[index];
            index++;
            swpTime = BitConverter.ToUInt16(DataArray, index);
            index += 2;
            status = BitConverter.ToUInt16(DataArray, index);
            index += 2;
            // Returns Offset plus 6; if fewer than 6 bytes remain past Offset, the reads throw
            // before the fields are all set.
            return index;
        }
    }
}
