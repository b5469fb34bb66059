/*
 * Holds one time-tagged measured normalized value: a 16-bit value, one quality byte and a
 * CP56Time2a timestamp. The OV, RES, BL, SB, NT and IV properties are views onto bits of that
 * single _quality byte. getQuality returns the whole byte, and Pack writes it between the value
 * and the timestamp. Expand reads the same three fields in the same order and advances a shared
 * offset, so the caller can go on to the next object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    public class M_ME_TD_1_infObj : infObj
    {
        public M_ME_TD_1_infObj()
        {
            Init();
        }

        /// <summary>
        /// Uses the given time directly instead of calling Init, so DateTime.Now is not read.
        /// Quality starts at 0, so every flag reads false.
        /// </summary>
        public M_ME_TD_1_infObj(DateTime DateTime)
        {
            _timestamp = new CP56Time2a(DateTime);
        }

        public DateTime Timestamp
        {
            get
            {
                return _timestamp.Value;
            }
            set
            {
                // Changes the existing CP56Time2a in place rather than replacing it.
                _timestamp.Value = value;
            }
        }

        public short Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public bool OV
        {
            get
            {
                return (_quality & 1) == 1;
            }
            set
            {
                // Bit 0. Mask 254 clears it first, so setting true on quality 16 gives 1 + 16 =
                // 17.
                _quality = (byte)(Convert.ToByte(value) + (_quality & 254));
            }
        }

        public byte RES
        {
            get
            {
                // Bits 1 to 3 are returned unshifted, so quality 6 reads as 6, not 3. The setter
                // ignores bits outside mask 14, so RES = 1 clears those bits.
                return (byte)(_quality & 14);
            }
            set
            {
                _quality = (byte)(_quality & 241 | value & 14);
            }
        }

        public bool BL
        {
            get
            {
                return (_quality & 16) == 16;
            }
            set
            {
                // Bit 4, written the same way as the higher flags: clear the bit with the mask,
                // then add the shifted bool.
                _quality = (byte)((Convert.ToByte(value) << 4) + (_quality & 239));
            }
        }

        public bool SB
        {
            get
            {
                return (_quality & 32) == 32;
            }
            set
            {
                _quality = (byte)((Convert.ToByte(value) << 5) + (_quality & 223));
            }
        }

        public bool NT
        {
            get
            {
                return (_quality & 64) == 64;
            }
            set
            {
                _quality = (byte)((Convert.ToByte(value) << 6) + (_quality & 191));
            }
        }

        public bool IV
        {
            get
            {
                return (_quality & 128) == 128;
            }
            set
            {
                _quality = (byte)((Convert.ToByte(value) << 7) + (_quality & 127));
            }
        }

        public void Init()
        {
            _timestamp = new CP56Time2a(DateTime.Now);
        }

        public override byte[] getValue()
        {
            return BufferExpand.toArray(Value);
        }

        public override void setValue(byte[] DataArray)
        {
            Value = BufferExpand.toInt16(DataArray);
        }

        public override DateTime getTimestamp()
        {
            return _timestamp.Value;
        }

        public override byte getQuality()
        {
            return _quality;
        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.M_ME_TD_1;
        }

        public override ASDUTypes basicType()
        {
            // The same measurement without a time tag.
            return ASDUTypes.M_ME_NA_1;
        }

        public override byte[] Pack()
        {
            List<byte> q = new List<byte>();
            q.AddRange(BufferExpand.toArray(_value));
            q.Add(_quality);
            q.AddRange(_timestamp.Pack());
            return q.ToArray();
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // The order must mirror Pack: value, quality, timestamp.
            _value = BufferExpand.toInt16(ref DataArray, ref Offset);
            _quality = BufferExpand.toByte(ref DataArray, ref Offset);
            _timestamp.Expand(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object q = null;
            job.GetJobData(ref q);
            // setValue decodes the bytes as a 16-bit value through BufferExpand.toInt16.
            setValue((byte[])q);
        }

        private short _value;

        private byte _quality;

        private CP56Time2a _timestamp;
    }
}
