/*
 * Defines two time-tagged measured-value information objects that differ only in the value they
 * carry: a 16-bit scaled value and a float. Each keeps the value, one quality byte whose bits back
 * the OV, RES, BL, SB, NT and IV properties, and a CP56Time2a timestamp. Pack emits the value, the
 * quality byte and the timestamp. Expand consumes the same sequence from a buffer and moves a
 * shared offset forward. getValue and setValue exchange only the value's bytes, without quality or
 * time, and initJobData feeds a job's data through setValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    /// <summary>
    /// Scaled-value object. basicType reports M_ME_NB_1, the same measurement without a time tag.
    /// </summary>
    public class M_ME_TE_1_infObj : infObj
    {
        /// <summary>
        /// Timestamp is the current local time, and quality starts at 0, so every flag reads false.
        /// </summary>
        public M_ME_TE_1_infObj()
        {
            Init();
        }

        /// <summary>
        /// Takes the caller's time as the timestamp and skips Init.
        /// </summary>
        public M_ME_TE_1_infObj(DateTime DateTime)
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
                // Bit 0: quality 254 with OV = true gives 1 + 254 = 255. Setting false gives 254
                // again.
                _quality = (byte)(Convert.ToByte(value) + (_quality & 254));
            }
        }

        public byte RES
        {
            get
            {
                // Bits 1 to 3 are read unshifted, for example quality 10 yields RES 10.
                return (byte)(_quality & 14);
            }
            set
            {
                // Mask 241 keeps bits 0 and 4 to 7. Value bits outside 14 are discarded, so RES =
                // 255 stores 14.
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
                // Bit 4: quality 3 with BL = true gives 16 + 3 = 19.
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

        public override ASDUTypes Type()
        {
            return ASDUTypes.M_ME_TE_1;
        }

        public override ASDUTypes basicType()
        {
            return ASDUTypes.M_ME_NB_1;
        }

        public override byte[] getValue()
        {
            return BufferExpand.toArray(Value);
        }

        public override void setValue(byte[] DataArray)
        {
            // The array is decoded as a 16-bit value, matching what getValue produces.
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
            // The reads advance Offset in the same order Pack writes, so a mismatch would misread
            // every later field and object.
            _value = BufferExpand.toInt16(ref DataArray, ref Offset);
            _quality = BufferExpand.toByte(ref DataArray, ref Offset);
            _timestamp.Expand(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            // The cast below throws if the job data is not a byte array.
            object q = null;
            job.GetJobData(ref q);
            setValue((byte[])q);
        }

        private short _value;

        private byte _quality;

        private CP56Time2a _timestamp;
    }

    /// <summary>
    /// Float counterpart of the class above, with the same quality byte layout and packing order.
    /// basicType reports M_ME_NC_1, the untimed float type.
    /// </summary>
    public class M_ME_TF_1_infObj : infObj
    {
        public M_ME_TF_1_infObj()
        {
            Init();
        }

        /// <summary>
        /// The given time becomes the timestamp, and Init is not called.
        /// </summary>
        public M_ME_TF_1_infObj(DateTime DateTime)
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

        public float Value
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
                // Bit 0 of _quality, cleared by mask 254 before the bool is added.
                _quality = (byte)(Convert.ToByte(value) + (_quality & 254));
            }
        }

        public byte RES
        {
            get
            {
                return (byte)(_quality & 14);
            }
            set
            {
                // Quality 0 with RES = 255 stores 14, because only bits 1 to 3 are taken from
                // value.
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
                // Bit 7: quality 15 with IV = true gives 128 + 15 = 143.
                _quality = (byte)((Convert.ToByte(value) << 7) + (_quality & 127));
            }
        }

        public void Init()
        {
            _timestamp = new CP56Time2a(DateTime.Now);
        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.M_ME_TF_1;
        }

        public override ASDUTypes basicType()
        {
            return ASDUTypes.M_ME_NC_1;
        }

        public override byte[] getValue()
        {
            // Reads the field directly. This gives the same result as the Value property, which
            // has no extra logic.
            return BufferExpand.toArray(_value);
        }

        public override void setValue(byte[] DataArray)
        {
            // The bytes are decoded as a float through BufferExpand.toFloat, the inverse of
            // getValue.
            Value = BufferExpand.toFloat(DataArray);
        }

        public override DateTime getTimestamp()
        {
            return _timestamp.Value;
        }

        public override byte getQuality()
        {
            return _quality;
        }

        /// <summary>
        /// Layout is float bytes, then the quality byte, then the packed timestamp. Expand must
        /// read in the same order.
        /// </summary>
        public override byte[] Pack()
        {
            var q = new List<byte>();
            q.AddRange(BufferExpand.toArray(_value));
            q.Add(_quality);
            q.AddRange(_timestamp.Pack());
            return q.ToArray();
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // _timestamp is filled in place, so it must already exist. Both constructors guarantee
            // this.
            _value = BufferExpand.toFloat(ref DataArray, ref Offset);
            _quality = BufferExpand.toByte(ref DataArray, ref Offset);
            _timestamp.Expand(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            // Job data arrives as an object and is cast to a byte array. A different type makes
            // the cast throw.
            object q = null;
            job.GetJobData(ref q);
            setValue((byte[])q);
        }

        private float _value;

        private byte _quality;

        private CP56Time2a _timestamp;
    }
}
