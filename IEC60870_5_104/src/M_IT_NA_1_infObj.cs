/*
 * Holds one integrated-totals information object: a 32-bit signed counter and a qualifier byte.
 * The low five bits of the qualifier hold SQ, and the top three bits hold the CY, CA and IV flags.
 * Pack writes the counter bytes and then the qualifier. Expand reads them back in that order from
 * a shared buffer and advances the caller's offset.
 */
using System;
using System.Collections.Generic;

namespace IEC60870_5_104
{
    public class M_IT_NA_1_infObj : infObj
    {
        private int _Value;
        /// <summary>
        /// Qualifier byte. Each setter clears only its own bit or bits, so the other flags survive
        /// every write.
        /// </summary>
        private byte _Qua;

        public M_IT_NA_1_infObj()
        {
            Init();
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
                // Keeps bits 5-7, replaces bits 0-4 and drops the higher bits of value. Example:
                // _Qua 0xA3 with SQ 0x3F gives 0xA0 | 0x1F = 0xBF.
                _Qua = (byte)((_Qua & 0xE0) | (value & 0x1F));
            }
            get { return (byte)(_Qua & 0x1F); }
        }

        public bool CY
        {
            set
            {
                // The mask clears bit 5 first, so the addition acts as an OR. Example: _Qua 0x85
                // with CY true gives 0x20 + 0x85 = 0xA5.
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
                _Qua = (byte)((Convert.ToByte(value) << 7) + (_Qua & 0x7F));
            }
            get { return (_Qua & 0x80) == 0x80; }
        }

        public void Init()
        {

        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.M_IT_NA_1;
        }
        public override ASDUTypes basicType()
        {
            return ASDUTypes.M_IT_NA_1;
        }

        public override byte[] getValue()
        {
            // Returns only the counter bytes; the qualifier is not included.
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

        /// <summary>
        /// The counter bytes come first and the qualifier last. Expand must consume the same
        /// sequence.
        /// </summary>
        public override byte[] Pack()
        {
            List<byte> dataList = new List<byte>();
            dataList.AddRange(BufferExpand.toArray(_Value));
            dataList.Add(_Qua);

            return dataList.ToArray();
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            _Value = BufferExpand.toInt32(ref DataArray, ref Offset);
            _Qua = BufferExpand.toByte(ref DataArray, ref Offset);
        }
        /// <summary>
        /// The job data must be a byte array, or the cast throws. Only the counter is loaded from
        /// it.
        /// </summary>
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            this.setValue((byte[])data);
        }
    }
}
