using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    /// <summary>
    /// Тип ASDU: информация об одноэлементной информации(Single-point information)
    /// </summary>
    public class M_SP_NA_1_infObj : infObj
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

        #region Конструкторы

        /// <summary> 
        /// Параметр конструктора
        /// </summary> 
        public M_SP_NA_1_infObj()
            : base()
        {
            Init();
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
                // The status value is bit 0 of the SIQ byte.
                return ((SIQ & 0x01) == 0x01);
            }
            set
            {
                // Adding instead of OR-ing is harmless here because bit 0 is cleared first. For
                // example, with SIQ = 0x90 and true, the result is 0x91.
                SIQ = (byte)((byte)Convert.ToByte(value) + (byte)(SIQ & (byte)0xFE));
            }
        }

        public byte RES
        {
            get
            {
                // Returns the reserve bits in place, not shifted, so the result is always even and
                // at most 0x0E.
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
                // Bit 4 is cleared before the new flag is added, so setting it twice does not
                // carry into bit 5.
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
        }

        //Переопределение метода Type у родительского класса infObj, чтоб знали что вызывали из M_SP_NA_1
        /// <summary>
        /// Параметры передаваемого объекта
        /// </summary>
        /// <returns>Тип пакета ASDU</returns>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_SP_NA_1;
        }
        public override ASDUTypes basicType()
        {
            return ASDUTypes.M_SP_NA_1;
        }
        public override byte[] getValue()
        {
            return new byte[] { Convert.ToByte(SPI) };
        }
        public override void setValue(byte[] DataArray)
        {
            // Any non-zero first byte counts as "on". An empty array throws, because element 0 is
            // read without a length check.
            this.SPI = DataArray[0] != 0 ? true : false;
        }
        public override DateTime getTimestamp()
        {
            DateTime DateSet = new DateTime();
            return DateSet;
        }
        public override byte getQuality()
        {
            // Quality is the SIQ byte with the value bit removed. For example, SIQ = 0x91 gives
            // 0x90.
            return (byte)((byte)SIQ & 0xFE); // 1111.1110b
        }
        /// <summary>
        /// Возвращает упакованный объект заданного типа
        /// </summary>
        /// <returns></returns>
        public override byte[] Pack()
        {
            List<byte> ret = new List<byte> { this.SIQ };
            return ret.ToArray(); ;
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // One byte in, one byte consumed; this must stay in step with Pack.
            SIQ = BufferExpand.toByte(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            // The value is set before the qualifier, and the QU setter keeps bits 0, 1 and 7, so
            // the SPI value written just before survives.
            setValue((byte[])data);
            QU = job.CmdQualifier;
        }

    }
}
