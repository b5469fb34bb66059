/*
 * Holds a short floating-point measured value and its quality byte. The bits are OV at bit 0, RES
 * at bits 1-3, BL at bit 4, SB at bit 5, NT at bit 6 and IV at bit 7. Each property reads or
 * rewrites only its own bits of _Qua, and getQuality returns the whole byte. Pack emits the float
 * bytes and then the quality byte. Expand reads them back in that order from a shared buffer with
 * a moving offset.
 */
using System;
using System.Collections.Generic;

namespace IEC60870_5_104
{
    public class M_ME_NC_1_infObj : infObj
    {
        private Single _Value;
        private byte _Qua;

        public M_ME_NC_1_infObj()
        {
            Init();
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
                // Bit 0 is cleared before the addition. True turns 0x40 into 0x41, and false turns
                // 0x41 into 0x40.
                _Qua = (byte)(Convert.ToByte(value) + (_Qua & 0xFE));
            }
            get { return (_Qua & 0x01) == 0x01; }
        }
        public byte RES
        {
            set
            {
                // Only bits 1-3 are taken from value. Example: _Qua 0x81 with RES 0xFF gives 0x81
                // | 0x0E = 0x8F. The getter returns these bits unshifted, so a read is 0x00, 0x02
                // and so on up to 0x0E.
                _Qua = (byte)((_Qua & 0xF1) | (value & 0x0E));
            }
            get { return (byte)(_Qua & 0x0E); }
        }

        public bool BL   //ture:屏蔽 false:未屏蔽
        {
            set
            {
                // Example: _Qua 0x81 with BL true gives 0x10 + 0x81 = 0x91.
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
                _Qua = (byte)((Convert.ToByte(value) << 7) + (_Qua & 0x7F));
            }
            get { return (_Qua & 0x80) == 0x80; }
        }

        public void Init()
        {

        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.M_ME_NC_1;
        }
        public override ASDUTypes basicType()
        {
            return ASDUTypes.M_ME_NC_1;
        }

        public override byte[] getValue()
        {
            return BufferExpand.toArray(_Value);
        }
        public override void setValue(byte[] DataArray)
        {
            // Only the measured value changes; the quality byte keeps its earlier bits.
            Value= BufferExpand.toFloat(DataArray);
        }

        public override DateTime getTimestamp()
        {
            return new DateTime();
        }

        /// <summary>
        /// Unlike the integrated-totals objects, returns the real quality byte.
        /// </summary>
        public override byte getQuality()
        {
            return _Qua;
        }

        public override byte[] Pack()
        {
            List<byte> dataList = new List<byte>();
            dataList.AddRange(BufferExpand.toArray(_Value));
            dataList.Add(_Qua);
            return dataList.ToArray();
        }

        /// <summary>
        /// Reads the fields in the same order Pack writes them, advancing Offset past each one.
        /// </summary>
        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            _Value = BufferExpand.toFloat(ref DataArray, ref Offset);
            _Qua = BufferExpand.toByte(ref DataArray, ref Offset);
        }
        /// <summary>
        /// The job data must be a byte array, or the cast throws.
        /// </summary>
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            this.setValue((byte[])data);
        }
    }
}
