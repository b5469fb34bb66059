using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    /// <summary>
    /// Тип ASDU: информация об одноэлементной информации(Single-point information with time mark)
    /// </summary>
    public class M_SP_TA_1_infObj : infObj
    {
        /*              SIQ
            Вариант 1, где фигурируют байты: 
            SPI:    bit0  - SPI   Information
            RES:    bit3..bit1    Reserve
            BL:     bit4  - BL    Blocked
            SB:     bit5  - SB    Substituted
            NT:     bit6  - NT    Not Topical
            IV:     bit7  - IV    Invalid
        */
        private byte SIQ;

        /// <summary>
        /// A three-byte time tag. Both Pack and Expand dereference it, so every constructor path
        /// must assign it.
        /// </summary>
        private CP24Time2a time;

        #region Конструкторы

        /// <summary> 
        /// Параметр конструктора
        /// </summary> 
        public M_SP_TA_1_infObj()
            : base()
        {
            Init();
        }

        public M_SP_TA_1_infObj(TimeSpan timestamp)
            : base()
        {
            // This overload skips Init(), so the time comes only from the argument.
            time = new CP24Time2a(timestamp);
        }

        public TimeSpan Timestamp
        {
            get
            {
                return time.Value;
            }
            set
            {
                // Changes the existing time object in place; it needs time to be non-null, which
                // both constructors ensure.
                time.Value = value;
            }
        }
        #endregion


        /// <summary> 
        /// Параметры SPI, RES, BL, SB, NT, IV (при получении - установке из преобразовать enum в byte), QU
        /// Параметры для поля SIQ
        /// </summary>
        public Boolean SPI
        {
            get
            {
                return ((SIQ & 0x01) == 0x01);
            }
            set
            {
                // Bit 0 is cleared before the flag is added, so the sum never carries into the
                // reserve bits.
                SIQ = (byte)((byte)Convert.ToByte(value) + (byte)(SIQ & (byte)0xFE));
            }
        }

        public byte RES
        {
            get
            {
                return (byte)(SIQ & 0x0E);
            }
            set
            {
                SIQ = (byte)((byte)(SIQ & 0xF1) | ((byte)value & 0x0E));
            }
        }

        public Boolean BL
        {
            get
            {
                return ((SIQ & 0x10) == 0x10);
            }
            set
            {
                SIQ = (byte)((byte)(Convert.ToByte(value) << 4) + (byte)(SIQ & (byte)0xEF));
            }
        }

        public Boolean SB
        {
            get
            {
                return ((SIQ & 0x20) == 0x20);
            }
            set
            {
                SIQ = (byte)((byte)(Convert.ToByte(value) << 5) + (byte)(SIQ & (byte)0xDF));
            }
        }

        public Boolean NT
        {
            get
            {
                return ((SIQ & 0x40) == 0x40);
            }
            set
            {
                SIQ = (byte)((byte)(Convert.ToByte(value) << 6) + (byte)(SIQ & (byte)0xBF));
            }
        }

        public Boolean IV
        {
            get
            {
                return ((SIQ & 0x80) == 0x80);
            }
            set
            {
                SIQ = (byte)((byte)(Convert.ToByte(value) << 7) + (byte)(SIQ & (byte)0x7F));
            }
        }

        public CommandQualifiers QU
        {
            set
            {
                SIQ = (byte)((byte)(SIQ & (byte)0x83) | ((byte)value << 2 & (byte)0x7C));
            }
        }


        public void Init()
        {
            // Only the time of day is kept, because the short time tag carries no date.
            time = new CP24Time2a(DateTime.Now.TimeOfDay);
        }

        //Переопределение метода Type у родительского класса infObj, чтоб знали что вызывали из M_SP_TA_1
        /// <summary>
        /// Параметры передаваемого объекта
        /// </summary>
        /// <returns>Тип пакета ASDU</returns>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_SP_TA_1;
        }
        public override ASDUTypes basicType()
        {
            // The timed variant reports the untimed single-point type as its basic type, so
            // callers can group both forms by value layout.
            return ASDUTypes.M_SP_NA_1;
        }
        public override byte[] getValue()
        {
            return new byte[] { Convert.ToByte(SPI) };
        }
        public override void setValue(byte[] DataArray)
        {
            this.SPI = DataArray[0] != 0 ? true : false;
        }
        public override DateTime getTimestamp()
        {
            DateTime DateSet = new DateTime();
            return DateSet;
        }
        public override byte getQuality()
        {
            // The value bit is masked off, leaving the reserve and quality flags. For example, SIQ
            // = 0x41 gives 0x40.
            return (byte)((byte)SIQ & 0xFE); // 1111.1110b
        }
        /// <summary>
        /// Возвращает упакованный объект заданного типа
        /// </summary>
        /// <returns></returns>
        public override byte[] Pack()
        {
            // The qualifier byte comes first and the time tag follows; Expand reads them in the
            // same order.
            List<byte> ret = new List<byte> { this.SIQ };
            ret.AddRange(time.Pack());
            return ret.ToArray(); ;
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // The order must match Pack: one SIQ byte, then the time tag, which advances Offset
            // past its own bytes.
            SIQ = BufferExpand.toByte(ref DataArray, ref Offset);
            time.Expand(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            setValue((byte[])data);
            // The time tag is re-stamped with the current time of day each time a job loads,
            // replacing any earlier value.
            time = new CP24Time2a(System.DateTime.Now.TimeOfDay);
            QU = job.CmdQualifier;
        }

    }
}
