/*
 * Holds a three-byte time within an hour: a ushort of milliseconds inside the minute, then one
 * byte with the minutes in bits 0–5, a reserved flag in bit 6 and an invalid flag in bit 7. Each
 * property setter masks its own bits so that writing one field keeps the others. Pack writes the
 * millisecond value in host byte order and then the minute byte. Expand reads the same three bytes
 * in the same order and advances the caller's offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace IEC60870_5_104
{
    public class CP24Time2a:IEC60870_5_104.BaseLayer,IBaseLayer
    {
        private UInt16 Value_msec;
        private byte Type_min;

        public CP24Time2a()
        {
            // Uses the local clock's time of day; only its minutes, seconds and milliseconds are
            // kept.
            Value = DateTime.Now.TimeOfDay;
        }
        public CP24Time2a(TimeSpan Time)
        {

            Value = Time;
        }
        public TimeSpan Value
        {
            get
            {
                // Example: msec 12345 and min 7 give 7 min 12 s 345 ms. The flag bits are not part
                // of the result.
                return new TimeSpan(0, 0, min, (msec / 1000), (msec % 1000));
            }
            set
            {
                Time_setter(value);
            }
        }

        /*
         * milliseconds [0..59999] in little endian format
         */
        public ushort msec {
            get
            {
                return Value_msec;
            }
            set
            {
                Value_msec = value;
            }
        }
        /*
         * Minutes [0..59]
         */
        public byte min
        {
            get
            {
                return (byte)(Type_min & 0x3f);
            }
            set
            {
                // Only the low six bits of value are kept, so 64 becomes 0 and 61 stays 61. The
                // two flag bits are preserved.
                Type_min = (byte)((Type_min & 0xc0) | (value & 0x3f));
            }
        }
        /*
         * reserved bit
         * should be 0!
         */
        public bool res1
        {
            get
            {
                return ((Type_min & 0x40) == 0x40);
            }
            set
            {
                // The flag is shifted to bit 6 and added to the byte with bit 6 cleared, so the
                // addition works as a bitwise OR.
                Type_min = (byte)((Convert.ToByte(value) << 6) + (Type_min & 0xbf));
            }
        }
        /*
         * Invalidbit
         * valid:0
         * invalid:1
         */
        public bool iv
        {
            get
            {
                return ((Type_min & 0x80) == 0x80);
            }
            set
            {
                Type_min = (byte)((Convert.ToByte(value) << 7) + (Type_min & 0x7f));
            }
        }

        private void Time_setter(TimeSpan q)
        {
            // Hours and days of the TimeSpan are dropped. Example: 1:02:03.004 gives min 2 and
            // msec 3004, and both flags are cleared.
            min = (byte)q.Minutes;
            msec = (ushort)(q.Milliseconds + q.Seconds * 1000);
            iv = false;
            res1 = false;
        }
        public byte[] Pack()
        {
            List<byte> P_buffer = new List<byte>();
            P_buffer.AddRange(BitConverter.GetBytes(Value_msec));
            P_buffer.Add(Type_min);
            return P_buffer.ToArray();
        }
        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            Value_msec = BufferExpand.toUInt16(ref DataArray, ref Offset);
            Type_min = BufferExpand.toByte(ref DataArray, ref Offset);
        }
    }
}
