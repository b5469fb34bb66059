/*
 * Holds a seven-byte calendar timestamp. It has a ushort of milliseconds in the minute, then a
 * minute byte (reserved bit 6, invalid bit 7), an hour byte (summer-time bit 7), a day byte with
 * the weekday in bits 5–7, a month byte and a year byte (reserved bit 7). Value converts between
 * these fields and a DateTime, with years stored as an offset from 2000. Setters mask their bits
 * so that fields sharing a byte do not disturb each other. Pack and Expand use the same field
 * order, so bytes produced by Pack expand back to the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IEC60870_5_104
{
    public class CP56Time2a:IEC60870_5_104.BaseLayer,IBaseLayer
    {
        private ushort Value_msec;
        private byte Type_min;
        private byte Type_hour;
        private byte Type_mday;
        private byte Type_month;
        private byte Type_year;

        public CP56Time2a()
        {
            Value = DateTime.Now;
        }
        public CP56Time2a(DateTime DateTime)
        {
            Value = DateTime;
        }
        /*
         * .Net Attributes
         */
        public DateTime Value
        {
            get
            {
                // Weekday, summer-time and the flags are not used here. A month or day of 0, or
                // any other out-of-range field such as one read by Expand, makes the DateTime
                // constructor throw ArgumentOutOfRangeException.
                return new DateTime(year + 2000, month, mday, hour, min, (msec / 1000), (msec % 1000));
            }
            set
            {
                Time_setter(value);
            }
        }

        /*
         * milliseconds [0..59999] in little endian format
         */
        public ushort msec
        {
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
        /*
         * hour [0..23]
         */
        public byte hour
        {
            get
            {
                return (byte)(Type_hour & 0x1f);
            }
            set
            {
                // Bits 5 and 6 of the hour byte belong to no property here but are kept as they
                // are; bit 7 is the summer-time flag.
                Type_hour = (byte)((Type_hour & 0xe0) | (value & 0x1f));
            }
        }
        /*
         * summer time bit
         */
        public bool su
        {
            get
            {
                return ((Type_hour & 0x80) == 0x80);
            }
            set
            {
                Type_hour = (byte)((Convert.ToByte(value) << 7) + (Type_hour & 0x7f));
            }
        }
        /*
         * MonthsDay [1..31]
         */
        public byte mday
        {
            get
            {
                return (byte)(Type_mday & 0x1f);
            }
            set
            {
                Type_mday = (byte)((Type_mday & 0xe0) | (value & 0x1f));
            }
        }

        /*
         * Wochentag
         * [1...7]
         */
        public byte wday
        {
            get
            {
                // The weekday sits in the top three bits of the day byte, so day 15 with weekday 3
                // is stored as (3 << 5) | 15 = 0x6F.
                return (byte)(((Type_mday & 0xe0) >> 5));
            }
            set
            {
                // The value is shifted into bits 5–7 and masked, so anything above 7 loses its
                // high bits.
                Type_mday = (byte)((Type_mday & 0x1f) | ((value << 5) & (0xe0)));
            }
        }
        /*
         * Month (1..12dec)
         */
        public byte month
        {
            get
            {
                return (byte)(Type_month & 0x0f);
            }
            set
            {
                // Only the low nibble holds the month; the upper four bits are carried through
                // unchanged.
                Type_month = (byte)((Type_month & 0xf0) | (value & 0x0f));
            }
        }
        /*
         * year [0..119]
         */
        public byte year
        {
            get
            {
                return (byte)(Type_year & 0x7f);
            }
            set
            {
                // Seven bits hold the year, so offsets 0–127 (years 2000–2127) survive a round
                // trip.
                Type_year = (byte)((Type_year & 0x80) | (value & 0x7f));
            }
        }
        /*
         * reserved bit
         * should be 0!
         */
        public bool res4
        {
            get
            {
                return ((Type_year & 0x80) == 0x80);
            }
            set
            {
                Type_year = (byte)((Convert.ToByte(value) << 7) + (Type_year & 0x7f));
            }
        }

        private void Time_setter(DateTime q)
        {
            // DayOfWeek numbers Sunday as 0 through Saturday as 6. Adding 6 mod 7 plus 1 maps
            // Monday to 1 and Sunday to 7: Sunday gives 6%7+1 = 7, and Monday gives 7%7+1 = 1.
            wday = (byte)(((byte)q.DayOfWeek + 6) % 7 + 1);
            month = (byte)q.Month;
            // The summer-time bit is always cleared here and is not derived from the DateTime.
            su = false;
            iv = false;
            res1 = false;
            msec = (ushort)(q.Millisecond + q.Second * 1000);
            min = (byte)q.Minute;
            hour = (byte)q.Hour;
            mday = (byte)q.Day;
            // Example: year 2024 is stored as 24. The int-to-byte cast keeps only the low eight
            // bits, and the year setter keeps seven of them.
            year = (byte)(q.Year - 2000);
        }
        public byte[] Pack()
        {
            List<byte> P_buffer = new List<byte>();
            // The millisecond ushort goes out in host byte order, matching the
            // BufferExpand.toUInt16 read in Expand.
            P_buffer.AddRange(BitConverter.GetBytes(Value_msec));
            P_buffer.Add(Type_min);
            P_buffer.Add(Type_hour);
            P_buffer.Add(Type_mday);
            P_buffer.Add(Type_month);
            P_buffer.Add(Type_year);
            return P_buffer.ToArray();
        }
        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            // Each read checks its own size, so a buffer that ends part-way through the timestamp
            // throws after the earlier fields have already been overwritten.
            Value_msec = BufferExpand.toUInt16(ref DataArray, ref Offset);

            Type_min = BufferExpand.toByte(ref DataArray, ref Offset);

            Type_hour = BufferExpand.toByte(ref DataArray, ref Offset);

            Type_mday = BufferExpand.toByte(ref DataArray, ref Offset);

            Type_month = BufferExpand.toByte(ref DataArray, ref Offset);

            Type_year = BufferExpand.toByte(ref DataArray, ref Offset);
        }
    }

}
