using System;
using System.IO;
using System.Linq;

namespace BACnet
{
    /// <summary>
    /// Big-endian (network order) reading and writing of BACnet fields. The readers take the
    /// buffer and an offset they move past what they read; a buffer too short for a field throws
    /// InvalidDataException.
    /// </summary>
    public static class BufferExpand
    {
        public static byte toByte(ref byte[] DataArray, ref int Offset)
        {
            checkSize(DataArray, Offset, 1);
            return DataArray[Offset++];
        }

        public static ushort toUInt16(ref byte[] DataArray, ref int Offset)
        {
            checkSize(DataArray, Offset, 2);
            ushort value = (ushort)(DataArray[Offset] << 8 | DataArray[Offset + 1]);
            Offset += 2;
            return value;
        }

        public static byte[] toArray(ref byte[] DataArray, ref int Offset, int Length)
        {
            checkSize(DataArray, Offset, Length);
            byte[] value = new byte[Length];
            Array.Copy(DataArray, Offset, value, 0, Length);
            Offset += Length;
            return value;
        }

        public static byte[] toArray(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] toArray(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>The first four bytes as a number.</summary>
        public static uint toUInt32(byte[] DataArray)
        {
            checkSize(DataArray, 0, 4);
            return getUInt32(DataArray.Take(4).ToArray());
        }

        /// <summary>All the bytes (up to four) as a number, as in an unsigned or enumerated value.</summary>
        public static uint getUInt32(byte[] DataArray)
        {
            uint value = 0;
            foreach (byte b in DataArray)
                value = value << 8 | b;
            return value;
        }

        /// <summary>The fewest bytes (at least one) that hold value.</summary>
        public static byte[] getArray(uint value)
        {
            byte[] bytes = toArray(value);
            int skip = 0;
            while (skip < 3 && bytes[skip] == 0)
                skip++;
            return bytes.Skip(skip).ToArray();
        }

        public static void checkSize(byte[] DataArray, int Offset, int Size)
        {
            if (DataArray == null || Offset < 0 || Size < 0 || DataArray.Length - Offset < Size)
                throw new InvalidDataException("BACnet data is shorter than " + Size + " bytes at " + Offset);
        }

        /// <summary>
        /// The bits of a bit string (its unused-bit count, then the bits from the most significant
        /// one on) with the first bit as bit 0 of the first byte.
        /// </summary>
        public static byte[] fromBitString(byte[] DataArray)
        {
            return DataArray.Skip(1).Select(b =>
            {
                int reversed = 0;
                for (int i = 0; i < 8; i++)
                    reversed |= ((b >> i) & 1) << (7 - i);
                return (byte)reversed;
            }).ToArray();
        }
    }
}
