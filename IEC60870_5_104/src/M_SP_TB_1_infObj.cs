using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    /// <summary>
    /// Тип ASDU: информация об одноэлементной информации(Single-point information with time mark)
    /// </summary>
    public class M_SP_TB_1_infObj : infObj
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
        /// A full seven-byte date-and-time tag, read by Pack, Expand and getTimestamp, so it must
        /// be assigned before any of them run.
        /// </summary>
        private CP56Time2a time;

        #region Конструкторы

        /// <summary> 
        /// Параметр конструктора
        /// </summary> 
        public M_SP_TB_1_infObj()
            : base()
        {
            Init();
        }

        public M_SP_TB_1_infObj(DateTime timestamp)
            : base()
        {
            // This overload skips Init(), so the given moment is the only time source.
            time = new CP56Time2a(timestamp);
        }

        public DateTime Timestamp
        {
            get
            {
                return time.Value;
            }
            set
            {
                // Changes the existing time object in place, so it depends on a constructor having
                // created it.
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
                // Bit 0 is cleared before the flag is added. For example, SIQ = 0x20 with true
                // gives 0x21.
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
            // Stamps the full current local date and time, unlike the short variant, which keeps
            // only the time of day.
            time = new CP56Time2a(DateTime.Now);
        }

        //Переопределение метода Type у родительского класса infObj, чтоб знали что вызывали из M_SP_TB_1
        /// <summary>
        /// Параметры передаваемого объекта
        /// </summary>
        /// <returns>Тип пакета ASDU</returns>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_SP_TB_1;
        }
        public override ASDUTypes basicType()
        {
            // Reports the untimed single-point type, so the timed and untimed forms share one
            // basic type.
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
            // Only this variant returns a real time; the others return default(DateTime).
            return time.Value;
        }
        public override byte getQuality()
        {
            // The quality byte is SIQ without the value bit. For example, SIQ = 0x81 gives 0x80.
            return (byte)((byte)SIQ & 0xFE); // 1111.1110b
        }
        /// <summary>
        /// Возвращает упакованный объект заданного типа
        /// </summary>
        /// <returns></returns>
        public override byte[] Pack()
        {
            // Layout: the SIQ byte, then the seven time bytes. Expand reads them back in this
            // order.
            List<byte> ret = new List<byte> { this.SIQ };
            ret.AddRange(time.Pack());
            return ret.ToArray(); ;
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // The SIQ byte must be read before the time tag so that Offset lands on the first time
            // byte.
            SIQ = BufferExpand.toByte(ref DataArray, ref Offset);
            time.Expand(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            setValue((byte[])data);
            // The time tag is replaced with the current date and time whenever a job loads data.
            time = new CP56Time2a(DateTime.Now);
            QU = job.CmdQualifier;
        }

    }
}
