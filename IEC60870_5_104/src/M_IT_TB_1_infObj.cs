/*
 * Holds one time-tagged integrated-total (counter) information object: a 32-bit count, one flags
 * byte and a CP56Time2a timestamp. Pack writes the value, then the flags byte, then the timestamp.
 * Expand reads them back in that same order from a shared buffer and offset, so the two methods
 * must change together. The SQ, CY, CA and IV properties each rewrite only their own bits of the
 * single _flags byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    public class M_IT_TB_1_infObj : infObj
    {
        /// <summary>
        /// Stamps the object with the current local time so that _timestamp exists before
        /// Timestamp, Pack or Expand use it.
        /// </summary>
        public M_IT_TB_1_infObj()
        {
            Init();
        }

        public M_IT_TB_1_infObj(DateTime DateTime)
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
                _timestamp.Value = value;
            }
        }

        public int Value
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

        /// <summary>
        /// Sequence field in the low five bits (mask 31). The setter keeps the upper three bits
        /// (mask 224) and drops extra bits of value: _flags 160 with SQ = 39 gives 160 | 7 = 167.
        /// </summary>
        public byte SQ
        {
            get
            {
                return (byte)(_flags & 31);
            }
            set
            {
                _flags = (byte)(_flags & 224 | value & 31);
            }
        }

        public bool CY
        {
            get
            {
                return (_flags & 32) == 32;
            }
            set
            {
                // Mask 223 clears bit 5 before the shifted bool is added, so the addition never
                // carries into other bits. The CA and IV setters do the same for bits 6 and 7.
                _flags = (byte)((Convert.ToByte(value) << 5) + (_flags & 223));
            }
        }

        public bool CA
        {
            get
            {
                return (_flags & 64) == 64;
            }
            set
            {
                _flags = (byte)((Convert.ToByte(value) << 6) + (_flags & 191));
            }
        }

        public bool IV
        {
            get
            {
                return (_flags & 128) == 128;
            }
            set
            {
                _flags = (byte)((Convert.ToByte(value) << 7) + (_flags & 127));
            }
        }

        public void Init()
        {
            _timestamp = new CP56Time2a(DateTime.Now);
        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.M_IT_TB_1;
        }

        public override ASDUTypes basicType()
        {
            // The type identifier for the same counter information without a time tag.
            return ASDUTypes.M_IT_NA_1;
        }

        public override byte[] getValue()
        {
            return BufferExpand.toArray(Value);
        }

        public override void setValue(byte[] DataArray)
        {
            Value = BufferExpand.toInt32(DataArray);
        }

        public override DateTime getTimestamp()
        {
            return _timestamp.Value;
        }

        /// <summary>
        /// Always 0. The CY, CA and IV bits stay in _flags and are exposed only through their
        /// properties and Pack.
        /// </summary>
        public override byte getQuality()
        {
            return 0;
        }

        public override byte[] Pack()
        {
            List<byte> q = new List<byte>();
            q.AddRange(BufferExpand.toArray(_value));
            q.Add(_flags);
            q.AddRange(_timestamp.Pack());
            return q.ToArray();
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // Each read advances Offset, so the next object in the buffer starts where the
            // timestamp ends. _timestamp must already exist, and both constructors create it.
            _value = BufferExpand.toInt32(ref DataArray, ref Offset);
            _flags = BufferExpand.toByte(ref DataArray, ref Offset);
            _timestamp.Expand(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object q = null;
            // The cast below throws when the job data is not a byte array.
            job.GetJobData(ref q);
            setValue((byte[])q);
        }

        private int _value;

        private byte _flags;

        private CP56Time2a _timestamp;
    }
}
