using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    /// <summary>
    /// Тип ASDU: информация о двухэлементной информации(Double-point information)
    /// </summary>
    public class M_DP_NA_1_infObj : infObj
    {
        /*              DIQ
            Вариант 1, где фигурируют байты: 
            DPI:    bit1..bit0    - DPI        Double-point information
            RES:    bit3..bit1    Reserve
            BL:     bit4          - BL         Blocked
            SB:     bit5          - SB         Substituted
            NT:     bit6          - NT         Not Topical
            IV:     bit7          - IV         Invalid
        */
        private byte DIQ;

        #region Конструкторы

        /// <summary> 
        /// Параметр конструктора
        /// </summary> 
        public M_DP_NA_1_infObj()
            : base()
        {
           Init();
        }

        #endregion


        /// <summary> 
        /// Параметры DPI, RES, BL, SB, NT, IV (при получении - установке из преобразовать enum в byte), QU
        /// Параметры для поля DIQ
        /// </summary>
        public byte DPI
        {
            get
            {
                // The double-point state is the low two bits, giving a value in the range 0..3.
                return (byte)(DIQ & 0x03);
            }
            set
            {
                // Only the two state bits change. For example, DIQ = 0x80 with DPI = 2 gives 0x82,
                // and inputs above 3 are cut to their low two bits.
                DIQ = (byte)((byte)(DIQ & 0xFC) | ((byte)value & 0x03));
            }
        }

        public byte RES
        {
            get
            {
                return (byte)(DIQ & 0x0E);
            }
            set
            {
                DIQ = (byte)((byte)(DIQ & 0xF1) | ((byte)value & 0x0E));
            }
        }

        public Boolean BL
        {
            get
            {
                return ((DIQ & 0x10) == 0x10);
            }
            set
            {
                // Bit 4 is cleared first, so adding the shifted flag cannot carry into higher
                // bits.
                DIQ = (byte)((byte)(Convert.ToByte(value) << 4) + (byte)(DIQ & (byte)0xEF));
            }
        }

        public Boolean SB
        {
            get
            {
                return ((DIQ & 0x20) == 0x20);
            }
            set
            {
                DIQ = (byte)((byte)(Convert.ToByte(value) << 5) + (byte)(DIQ & (byte)0xDF));
            }
        }

        public Boolean NT
        {
            get
            {
                return ((DIQ & 0x40) == 0x40);
            }
            set
            {
                DIQ = (byte)((byte)(Convert.ToByte(value) << 6) + (byte)(DIQ & (byte)0xBF));
            }
        }

        public Boolean IV
        {
            get
            {
                return ((DIQ & 0x80) == 0x80);
            }
            set
            {
                DIQ = (byte)((byte)(Convert.ToByte(value) << 7) + (byte)(DIQ & (byte)0x7F));
            }
        }

        public CommandQualifiers QU
        {
            set
            {
                DIQ = (byte)((byte)(DIQ & (byte)0x83) | ((byte)value << 2 & (byte)0x7C));
            }
        }
        
        
        public void Init()
        {
        }

        //Переопределение метода Type у родительского класса infObj, чтоб знали что вызывали из M_DP_NA_1
        /// <summary>
        /// Параметры передаваемого объекта
        /// </summary>
        /// <returns>Тип пакета ASDU</returns>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_DP_NA_1;
        }
        public override ASDUTypes basicType()
        {
            return ASDUTypes.M_DP_NA_1;
        }
        public override byte[] getValue()
        {
            return BufferExpand.toArray((short)this.DPI);
        }
        public override void setValue(byte[] DataArray)
        {
            // Only the first byte is used, and the DPI setter trims it to two bits. An empty array
            // throws.
            this.DPI = DataArray[0];
        }
        public override DateTime getTimestamp()
        {
            DateTime DateSet = new DateTime();
            return DateSet;
        }
        public override byte getQuality()
        {
            // Masks off both state bits, leaving only the flag bits. For example, DIQ = 0x92 gives
            // 0x90.
            return (byte)((byte)DIQ & 0xFC); // 1111.1100b
        }
        /// <summary>
        /// Возвращает упакованный объект заданного типа
        /// </summary>
        /// <returns></returns>
        public override byte[] Pack()
        {
            List<byte> ret = new List<byte> { this.DIQ };
            return ret.ToArray(); ;
        }

        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // Reads one DIQ byte, matching the single byte written by Pack.
            DIQ = BufferExpand.toByte(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            // The state is applied before the command qualifier, and the QU mask keeps bits 0 and
            // 1, so the DPI just set is preserved.
            setValue((byte[])data);
            QU = job.CmdQualifier;
        }

    }
}
