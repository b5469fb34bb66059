/*
 * Holds the same counter and qualifier as the untimed integrated-totals object, plus a CP24Time2a
 * time tag. Pack appends the tag after the qualifier, and Expand reads it last. The parameterless
 * constructor stamps the tag with the current time of day through Init. The TimeSpan constructor
 * uses the given value instead. Either way _Time exists before Timestamp, Pack or Expand use it.
 * Type reports M_IT_NC_1, while basicType reports the untimed M_IT_NA_1.
 */
using System;
using System.Collections.Generic;

namespace IEC60870_5_104
{
    public class M_IT_NC_1_infObj : infObj
    {
        private int _Value;
        private byte _Qua;
        /// <summary>
        /// Time tag. The Timestamp getter and setter both delegate to it.
        /// </summary>
        private CP24Time2a _Time;
        public M_IT_NC_1_infObj()
        {
            Init();
        }

        /// <summary>
        /// Skips Init, so the tag holds exactly the supplied time span rather than the current
        /// time.
        /// </summary>
        public M_IT_NC_1_infObj(TimeSpan timestamp)
        {
            _Time = new CP24Time2a(timestamp);
        }
        public TimeSpan Timestamp
        {
            set
            {
                _Time.Value = value;
            }
            get
            {
                return _Time.Value;
            }
        }

        public int Value
        {
            set
            {
                _Value = value;
            }
            get
            {
                return _Value;
            }
        }

        public byte SQ
        {
            set
            {
                _Qua = (byte)((_Qua & 0xE0) | (value & 0x1F));
            }
            get { return (byte)(_Qua & 0x1F); }
        }

        public bool CY
        {
            set
            {
                _Qua = (byte)((Convert.ToByte(value) << 5) + (_Qua & 0xDF));
            }
            get { return (_Qua & 0x20) == 0x20; }
        }
        public bool CA
        {
            set
            {
                _Qua = (byte)((Convert.ToByte(value) << 6) + (_Qua & 0xBF));
            }
            get { return (_Qua & 0x40) == 0x40; }
        }

        public bool IV
        {
            set
            {
                // Bit 7 is cleared before the addition. Example: _Qua 0x05 with IV true gives 0x80
                // + 0x05 = 0x85.
                _Qua = (byte)((Convert.ToByte(value) << 7) + (_Qua & 0x7F));
            }
            get { return (_Qua & 0x80) == 0x80; }
        }

        public void Init()
        {
            // TimeOfDay is local time since midnight, so a call at 14:30:05.250 stores that span.
            _Time = new CP24Time2a(DateTime.Now.TimeOfDay);
        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.M_IT_NC_1;
        }
        public override ASDUTypes basicType()
        {
            // Maps the timed type back to its untimed base, M_IT_NA_1.
            return ASDUTypes.M_IT_NA_1;
        }

        public override byte[] getValue()
        {
            return BufferExpand.toArray(_Value);
        }

        public override void setValue(byte[] DataArray)
        {
            Value = BufferExpand.toInt32(DataArray);
        }

        public override DateTime getTimestamp()
        {
            return new DateTime();
        }
        public override byte getQuality()
        {
            return 0x00;
        }

        public override byte[] Pack()
        {
            List<byte> dataList = new List<byte>();
            dataList.AddRange(BufferExpand.toArray(_Value));
            dataList.Add(_Qua);
            // The tag is appended after the qualifier, so the layout is counter, qualifier, time.
            dataList.AddRange(_Time.Pack());

            return dataList.ToArray();
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            _Value = BufferExpand.toInt32(ref DataArray, ref Offset);
            _Qua = BufferExpand.toByte(ref DataArray, ref Offset);
            // Reads into the existing _Time object built by the constructor rather than creating a
            // new one.
            _Time.Expand(ref DataArray, ref Offset);
        }
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            this.setValue((byte[])data);
        }
    }
}
