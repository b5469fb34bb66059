/*
 * Holds one untimed step-position information object made of two bytes, VTI and QDS. VTI keeps a
 * seven-bit value in bits 0-6 and the T flag in bit 7. QDS keeps OV in bit 0 and BL, SB, NT and IV
 * in bits 4-7. Each property rewrites only its own bits through masks. Pack emits VTI then QDS,
 * and Expand reads them back in that order. initJobData sets only the value and leaves QDS
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace IEC60870_5_104
{
    public class M_ST_NA_1_infObj : infObj
    {
        /// <summary>
        /// VTI
        /// </summary>
        private Byte VTI;

        /// <summary>
        /// QDS
        /// </summary>
        private Byte QDS;

        /// <summary>
        /// 构造函数
        /// </summary>
        public M_ST_NA_1_infObj()
            : base()
        {
            // Init has an empty body, so VTI and QDS both start at zero.
            Init();
        }

        /// <summary>
        /// 变压器状态属性
        /// </summary>
        public Byte Value
        {
            get { return (Byte)(VTI & 0x7F); }
            set
            {
                // Keeps the T bit and replaces the low seven bits. For example, VTI 0x80 with
                // value 0x85 gives 0x80 | 0x05 = 0x85, because the 0x7F mask drops the value's top
                // bit.
                VTI = (Byte)((VTI & 0x80) | (value & 0x7F));
            }
        }
        /// <summary>
        /// 变压器传瞬变状态
        /// true：瞬变状态
        /// false：非瞬变状态
        /// </summary>
        public Boolean T
        {
            get { return (VTI & 0x80) == 0x80; }
            set
            {
                // Convert.ToByte gives 0 or 1, shifted into bit 7 and added to VTI with bit 7
                // cleared. For example, VTI 0x05 set to true gives 0x85.
                VTI = (Byte)((Convert.ToByte(value) << 7) + (VTI & 0x7F));
            }
        }
        /// <summary>
        /// 溢出属性
        /// true：值溢出
        /// false：值未溢出
        /// </summary>
        public Boolean OV
        {
            get { return (QDS & 0x01) == 0x01; }
            set
            {
                // No shift is needed because OV sits at bit 0. For example, QDS 0x80 set to true
                // gives 0x81.
                QDS = (Byte)(Convert.ToByte(value) + (QDS & 0xFE)); 
            }
        }
        /// <summary>
        /// 保留属性
        /// </summary>
        public Byte RES
        {
            get { return (Byte)(QDS & 0x0E); }
            set
            {
                QDS = (Byte)((QDS & 0xF1) | (value & 0x0E));
            }
        }
        /// <summary>
        /// 闭锁属性
        /// true：被闭锁
        /// false：未闭锁
        /// </summary>
        public Boolean BL
        {
            get { return (QDS & 0x10) == 0x10; }
            set
            {
                // Same clear-then-add pattern as OV, at bit 4. For example, QDS 0x01 set to true
                // gives 0x11.
                QDS = (Byte)((Convert.ToByte(value) << 4) + (QDS & 0xEF));
            }
        }
        /// <summary>
        /// 被取代属性
        /// true：是人工设置
        /// false：非人工设置
        /// </summary>
        public Boolean SB
        {
            get { return (QDS & 0x20) == 0x20; }
            set
            {
                // Same pattern as BL, at bit 5.
                QDS = (Byte)((Convert.ToByte(value) << 5) + (QDS & 0xDF));
            }
        }
        /// <summary>
        /// 非当前值属性
        /// true：非当前值
        /// false：当前值
        /// </summary>
        public Boolean NT
        {
            get { return (QDS & 0x40) == 0x40; }
            set
            {
                QDS = (Byte)((Convert.ToByte(value) << 6) + (QDS & 0xBF));
            }
        }
        /// <summary>
        /// 无效属性
        /// true：无效
        /// false：有效
        /// </summary>
        public Boolean IV
        {
            get { return (QDS & 0x80) == 0x80; }
            set
            {
                // Same pattern as BL, at bit 7.
                QDS = (Byte)((Convert.ToByte(value) << 7) + (QDS & 0x7F)); 
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            
        }

        /// <summary>
        /// 信息对象类型
        /// </summary>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_ST_NA_1;
        }

        /// <summary>
        /// 信息对象类型
        /// </summary>
        public override ASDUTypes basicType()
        {
            // Type and basicType give the same type, since this object has no timed form of its
            // own.
            return ASDUTypes.M_ST_NA_1;
        }

        /// <summary>
        /// 数组类型的状态
        /// </summary>
        public override Byte[] getValue()
        {
            // Widens the seven-bit value to Int16 and passes it to BufferExpand.toArray.
            return BufferExpand.toArray((Int16)Value);
        }

        /// <summary>
        /// 设置变化值
        /// </summary>
        /// <param name="DataArray">数据参数</param>
        public override void setValue(Byte[] DataArray)
        {
            // Only the first byte is used, and the Value setter keeps its low seven bits. A null
            // or empty array throws.
            Value = DataArray[0];
        }

        /// <summary>
        /// 时标，本类型不支持
        /// </summary>
        public override DateTime getTimestamp()
        {
            // Returns a default DateTime because this object carries no time tag.
            return new DateTime();
        }

        /// <summary>
        /// 质量描述词
        /// </summary>
        /// <returns>质量描述词</returns>
        public override Byte getQuality()
        {
            // Returns all eight QDS bits, including OV and the reserved bits.
            Byte tmpQuality = QDS;
            return tmpQuality;
        }

        /// <summary>
        /// 生成报文体对象
        /// </summary>
        /// <returns>报文体对象</returns>
        public override Byte[] Pack()
        {
            // Exactly two bytes with no time tag: VTI, then QDS.
            List<Byte> list = new List<Byte> { VTI, QDS };
            return list.ToArray();
        }

        /// <summary>
        /// 解释报文体数据
        /// </summary>
        /// <param name="DataArray">报文体字节数组</param>
        /// <param name="Offset">对象数组的起始偏移量</param>
        public override void Expand (ref Byte[] DataArray, ref Int32 Offset)
        {
            VTI = BufferExpand.toByte(ref DataArray, ref Offset);
            // QDS is read second, matching Pack; the shared ref Offset makes this read start after
            // VTI.
            QDS = BufferExpand.toByte(ref DataArray, ref Offset);
        }

        /// <summary>
        /// 按照报文初始化对应数据类
        /// </summary>
        /// <param name="job">报文对象</param>
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            Object tmpValue = null;
            job.GetJobData(ref tmpValue);
            // Only the value is loaded from the job. QDS and the T bit stay as they were, and a
            // non-Byte[] job value makes the cast throw.
            setValue((Byte[])tmpValue);
        }
    }
}
