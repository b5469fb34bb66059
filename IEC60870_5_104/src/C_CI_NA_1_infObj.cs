using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    /// <summary>
    /// Тип ASDU: Передача кумулятивных показаний счетчиков импульсов
    /// </summary>
    public class C_CI_NA_1_infObj : infObj
    {
        /*    Вариант 1, где фигурируют байты:
         *  LdFIWENL:   bit5..bit0 - RQT
         *              bit7..bit6 - FRZ
         */
        private byte LdFIWENL; // байт команды


        /// <summary> 
        /// Параметр конструктора
        /// </summary> 
        public C_CI_NA_1_infObj() : base()
        {
            LdFIWENL = 0;
        }


        /// <summary> 
        ///  Конструктор
        /// </summary>  
        /// <param name="Request">Параметр RQT</param>
        /// <param name="Freeze">Параметр FRZ</param>
        public C_CI_NA_1_infObj(QCCRequests Request, QCCFreezes Freeze) :
                    base()
        {
            RQT = Request;
            FRZ = Freeze;
        }


        /// <summary> 
        /// Параметры RQT, FRZ (Пополучеинии установке из преобразовать enum в byte)
        /// Параметры для поля LdFIWENL
        /// </summary>
        public QCCRequests RQT
        {
            get
            {
                // The request qualifier is the low six bits; masking with 63 drops the freeze bits
                // so they never leak into RQT.
                return (QCCRequests)((byte)(LdFIWENL & 63));
            }
            set
            {
                // Keeps the two freeze bits and replaces only the low six. For example, with 0xC5
                // stored and RQT = 7, the result is 0xC0 | 0x07 = 0xC7.
                LdFIWENL = (byte)((byte)((LdFIWENL & (byte)192) | ((byte)value & (byte)63)));
            }
        }

        public QCCFreezes FRZ
        {
            get
            {
                // The freeze qualifier is the top two bits, shifted down so the enum value falls
                // in the range 0..3.
                return (QCCFreezes)((byte)((LdFIWENL & 192) >> 6));
            }
            set
            {
                // Shifts the value into bits 7..6 and keeps the low six request bits. For example,
                // with 0x05 stored and FRZ = 1, the result is 0x05 | 0x40 = 0x45. Values above 3
                // lose their high bits to the 192 mask.
                LdFIWENL = (byte)((byte)((LdFIWENL & (byte)63) | ((byte)value << 6 & (byte)192)));
            }
        }


        //Переопределение метода Type у родительского класса infObj, чтоб знали что вызывали из C_CI_NA_1
        /// <summary>
        /// Параметры передаваемого объекта
        /// </summary>
        /// <returns>Тип пакета ASDU</returns>
        public override ASDUTypes Type()
        {
            return ASDUTypes.C_CI_NA_1;
        }
        /// <summary>
        /// The command has no timed variant, so the basic type is the same as Type().
        /// </summary>
        public override ASDUTypes basicType()
        {
            return ASDUTypes.C_CI_NA_1;
        }
        public override byte[] getValue()
        {
            return new byte[] { };
        }
        public override void setValue(byte[] DataArray)
        {
        }
        public override DateTime getTimestamp()
        {
            DateTime DateSet = new DateTime();
            return DateSet;
        }
        public override byte getQuality()
        {
            return 0;
        }

        /// <summary>
        /// The whole information element is the single qualifier byte, with no separate quality or
        /// time field.
        /// </summary>
        public override byte[] Pack()
        {
            List<byte> ret = new List<byte> { this.LdFIWENL };
            return ret.ToArray(); ;
        }

        /// <summary>
        /// Reads exactly one byte and advances Offset by one, matching the single byte written by
        /// Pack.
        /// </summary>
        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            LdFIWENL = BufferExpand.toByte(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            setValue((byte[])data);
        }
    }
}
