/*
 * Reads typed values out of byte arrays and turns numbers back into bytes. Each reader that takes
 * a ref Offset first calls checkSize, so a buffer that is too short throws
 * ArgumentOutOfRangeException before anything is read. It then moves Offset past the bytes it
 * used, which lets a caller walk one buffer field by field with the same offset variable. The
 * BitConverter-based readers and writers use the host machine's byte order, while toUInt32 builds
 * its value low byte first whatever the host is.
 */
using System;
using System.Linq;
using System.Text;

namespace IEC60870_5_104
{
    /*
     * helper class for convert byte array
     * to other format
     * e.g. short
     */
    public abstract class BufferExpand
    {
        /*
         * to byte
         * Convert 1Byte Array to one Byte
         */
        public static byte toByte(ref byte[] DataArray, ref int Offset)
        {
            checkSize(DataArray, Offset, 1);
            byte result = DataArray[Offset];
            // Offset only advances after the size check has passed, so a throwing call leaves the
            // caller's offset where it was.
            Offset += 1;
            return result;
        }
        /*
         * Convert 2Byte Array to Int16
         */
        public static short toInt16(byte[] DataArray)
        {
            // Reads from the start of the array through the ref overload; the advanced offset is
            // discarded.
            int offset = 0;
            return toInt16(ref DataArray, ref offset);
        }
        public static short toInt16(ref byte[] DataArray, ref int Offset)
        {
            checkSize(DataArray, Offset, 2);
            // BitConverter reads in host byte order, which gives low-byte-first decoding only on a
            // little-endian machine.
            short result = BitConverter.ToInt16(DataArray, Offset);
            Offset += 2;
            return result;
        }

        /*
         * Convert 2Byte Array to UnInt16
         */
        public static ushort toUInt16(ref byte[] DataArray, ref int Offset)
        {
            checkSize(DataArray, Offset, 2);
            ushort result = BitConverter.ToUInt16(DataArray, Offset);
            Offset += 2;
            return result;
        }

        /*
         * Convert 4Byte Array to Int32
         */
        public static int toInt32(byte[] DataArray)
        {
            int offset = 0;
            return toInt32(ref DataArray, ref offset);
        }
        public static int toInt32(ref byte[] DataArray, ref int Offset)
        {
            checkSize(DataArray, Offset, 4);
            int result = BitConverter.ToInt32(DataArray, Offset);
            Offset += 4;
            return result;
        }

        /*
         * Little endian
         * Convert up to 4Byte Array to UInt32
         */
        public static uint toUInt32(byte[] DataArray)
        {
            uint result = 0;
            // Byte i is shifted by 8*i bits, so {0x01, 0x02} gives 0x0201 = 513. Bytes past the
            // fourth are ignored, an empty array yields 0, and no size check is made.
            for (int index = 0; index < DataArray.Length && index < 4; index++)
                result += (uint)DataArray[index] << (8 * index);
            return result;
        }

        /*
         * Convert 4 Byte Array to float
         * starting at Offset (ref parameter)
         */
        public static float toFloat(ref byte[] DataArray, ref int Offset)
        {
            checkSize(DataArray, Offset, 4);
            float result = BitConverter.ToSingle(DataArray, Offset);
            Offset += 4;
            return result;
        }
        public static float toFloat(byte[] DataArray)
        {
            checkSize(DataArray, 0, 4);
            return BitConverter.ToSingle(DataArray, 0);
        }
        /*
         * Convert 8 Byte Array to double
         */
        public static double toDouble(byte[] DataArray)
        {
            checkSize(DataArray, 0, 8);
            return BitConverter.ToDouble(DataArray, 0);
        }

        /*
         * Convert 1 to 1e+X byte Array to string
         */
        public static string toString(byte[] DataArray)
        {
            // The first byte is skipped and the rest is decoded as UTF-8, so a one-byte array
            // gives an empty string.
            return Encoding.UTF8.GetString(DataArray, 1, DataArray.Length - 1);
        }

        /*
         * Convert 1 to 1e+X byte Array to Array
         */
        public static byte[] toArray(ref byte[] DataArray, ref int Offset, uint lenght)
        {
            checkSize(DataArray, Offset, lenght);
            byte[] Temp = new byte[lenght];
            // Offset is incremented once per copied byte, so it ends just past the copied block.
            for (ushort i = 0; i < lenght; i++)
                Temp[i] = DataArray[Offset++];

            return Temp;
        }
        public static byte[] toArray(short inValue)
        {
            return BitConverter.GetBytes(inValue);
        }
        public static byte[] toArray(ushort inValue)
        {
            return BitConverter.GetBytes(inValue);
        }
        public static byte[] toArray(int inValue)
        {
            return BitConverter.GetBytes(inValue);
        }
        public static byte[] toArray(uint inValue)
        {
            return BitConverter.GetBytes(inValue);
        }
        public static byte[] toArray(float value)
        {
            return BitConverter.GetBytes(value);
        }
        public static byte[] swapArray(byte[] inBuffer)
        {
            byte[] rByte = new byte[inBuffer.Length];
            if (inBuffer.Length != 0)
                for (ushort i = 0; i < inBuffer.Length; i++)
                {
                    rByte[i] = (byte)inBuffer[inBuffer.Length - 1 - i];
                }
            return rByte;
        }
        /*
         *  check if byte Array has the right lenght for conversion
         */
        public static void checkSize(byte[] DataArray, int Offset, uint lenght)

        {
            // In C#, int plus uint is computed as long, so the sum cannot wrap. Example: a 5-byte
            // array with Offset 3 and lenght 4 gives 7 > 5, which throws; Offset 5 with lenght 0
            // passes.
            if (Offset + lenght > DataArray.Count())
                throw new ArgumentOutOfRangeException(nameof(lenght));
            else
                return;
        }

    }

}
