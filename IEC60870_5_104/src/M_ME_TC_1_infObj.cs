/*
 * Holds the time-tagged form of the short floating-point measured value: the same float and
 * quality byte, followed by a CP24Time2a time tag. Quality bits follow the untimed layout: OV at
 * bit 0, RES at bits 1-3, and BL, SB, NT and IV at bits 4-7. Each setter clears only its own field
 * before writing. The parameterless constructor stamps the tag with the current time of day
 * through Init. The TimeSpan constructor takes the caller's span. Pack writes value, quality and
 * time in that order, and Expand reads them back in the same order. Type reports M_ME_TC_1, while
 * basicType reports the untimed M_ME_NC_1.
 */
using System;
using System.Collections.Generic;

namespace IEC60870_5_104
{
    public class M_ME_TC_1_infObj : infObj
    {
        private Single _Value;

        private byte _Qua;

        /// <summary>
        /// Created by both constructors, so Timestamp, Pack and Expand can use it without a null
        /// check.
        /// </summary>
        private CP24Time2a _Time;

        public M_ME_TC_1_infObj()
        {
            Init();
        }

        /// <summary>
        /// Does not call Init, so the tag is the given span and not the current time.
        /// </summary>
        public M_ME_TC_1_infObj(TimeSpan timestamp)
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
        public Single Value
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

        public bool OV     //Overflow
        {
            set
            {
                _Qua = (byte)(Convert.ToByte(value) + (_Qua & 0xFE));
            }
            get { return (_Qua & 0x01) == 0x01; }
        }
        public byte RES
        {
            set
            {
                // Example: _Qua 0x80 with RES 0x03 keeps only bit 1 and gives 0x82.
                _Qua = (byte)((_Qua & 0xF1) | (value & 0x0E));
            }
            get { return (byte)(_Qua & 0x0E); }
        }

        public bool BL   //ture:屏蔽 false:未屏蔽
        {
            set
            {
                _Qua = (byte)((Convert.ToByte(value) << 4) + (_Qua & 0xEF));
            }
            get { return (_Qua & 0x10) == 0x10; }
        }
        public bool SB   //true:取代 false未被取代
        {
            set
            {
                _Qua = (byte)((Convert.ToByte(value) << 5) + (_Qua & 0xDF));
            }
            get { return (_Qua & 0x20) == 0x20; }
        }


        public bool NT      //true:上次值未更新 false:上次值已更新
        {
            set
            {
                _Qua = (byte)((Convert.ToByte(value) << 6) + (_Qua & 0xBF));
            }
            get { return (_Qua & 0x40) == 0x40; }
        }


        public bool IV   //true:无效 false:有效
        {
            set
            {
                // Bit 7 is cleared first. Example: _Qua 0x10 with IV true gives 0x90.
                _Qua = (byte)((Convert.ToByte(value) << 7) + (_Qua & 0x7F));
            }
            get { return (_Qua & 0x80) == 0x80; }
        }

        public void Init()
        {
            // Local time since midnight, such as 08:15:00 for a morning call.
            _Time = new CP24Time2a(DateTime.Now.TimeOfDay);
        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.M_ME_TC_1;
        }
        public override ASDUTypes basicType()
        {
            // Maps the timed type back to its untimed base.
            return ASDUTypes.M_ME_NC_1;
        }

        public override byte[] getValue()
        {
            return BufferExpand.toArray(_Value);
        }
        public override void setValue(byte[] DataArray)
        {
            Value = BufferExpand.toFloat(DataArray);
        }

        public override DateTime getTimestamp()
        {
            return new DateTime();
        }

        public override byte getQuality()
        {
            return _Qua;
        }

        public override byte[] Pack()
        {
            List<byte> dataList = new List<byte>();
            dataList.AddRange(BufferExpand.toArray(_Value));
            dataList.Add(_Qua);
            // The time tag goes last, after the quality byte.
            dataList.AddRange(_Time.Pack());

            return dataList.ToArray();
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            _Value = BufferExpand.toFloat(ref DataArray, ref Offset);
            _Qua = BufferExpand.toByte(ref DataArray, ref Offset);
            // Fills the existing _Time object in place, advancing Offset past the tag.
            _Time.Expand(ref DataArray, ref Offset);
        }
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            // setValue changes only the float; the quality and time tag are left as they were.
            this.setValue((byte[])data);
        }
    }
}
