/*
 * Holds one double-point information object with a seven-byte CP56Time2a full date and time. The
 * SIQ byte holds the two-bit DPI state in bits 0-1 and the BL, SB, NT and IV flags in bits 4-7,
 * and each property rewrites its own bits through masks. Pack emits SIQ followed by the time
 * bytes, and Expand consumes them in the same order from a shared offset. Unlike the CP24 variant,
 * getTimestamp returns the stored date and time. initJobData sets the state and qualifier from a
 * job and stamps the current local date and time.
 */
using System;
using System.Collections.Generic;

namespace IEC60870_5_104
{
    public class M_DP_TB_1_infObj : infObj
    {
        /// <summary>
        /// SIQ
        /// </summary>
        private Byte SIQ;

        /// <summary>
        /// CP56时标
        /// </summary>
        private CP56Time2a m_timestamp;

        /// <summary>
        /// 构造函数
        /// </summary>
        public M_DP_TB_1_infObj()
            : base()
        {
            // Calling Init gives a default-built object a time tag, so the Timestamp, Pack and
            // Expand members have a CP56Time2a to work on.
            Init();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public M_DP_TB_1_infObj(DateTime timestamp)
            : base() 
        {
            // Builds the time tag from the caller's DateTime instead of the clock; Init is not
            // called.
            m_timestamp = new CP56Time2a(timestamp);
        }

        /// <summary>
        /// CP56时间标签属性
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp.Value; }
            set 
            {
                // Writes through to the existing CP56Time2a rather than replacing it.
                m_timestamp.Value = value;
            }
        }

        /// <summary>
        /// 双点信息属性
        /// </summary>
        public Byte DPI
        {
            get { return (Byte)(SIQ & 0x03); }
            set
            {
                // Clears the low two bits and ORs in the masked state. For example, SIQ 0x10 with
                // value 3 becomes 0x13.
                SIQ = (Byte)((SIQ & 0xFC) | (value & 0x03));
            }
        }

        /// <summary>
        /// 保留属性
        /// </summary>
        public Byte RES
        {
            get { return (Byte)(SIQ & 0x0E); }
            set
            {
                SIQ = (Byte)((SIQ & 0xF1) | (value & 0x0E));
            }
        }

        /// <summary>
        /// 闭锁属性
        /// </summary>
        public Boolean BL
        {
            get { return (SIQ & 0x10) == 0x10; }
            set
            {
                // The flag becomes 0 or 1 at bit 4 and is added to SIQ with bit 4 cleared, so no
                // carry reaches other bits. For example, SIQ 0x12 set to false gives 0x02.
                SIQ = (Byte)((Convert.ToByte(value) << 4) + (SIQ & 0xEF));
            }
        }

        /// <summary>
        /// 被取代属性
        /// </summary>
        public Boolean SB
        {
            get { return (SIQ & 0x20) == 0x20; }
            set
            {
                // Same pattern as BL, applied to bit 5.
                SIQ = (Byte)((Convert.ToByte(value) << 5) + (SIQ & 0xDF));
            }
        }

        /// <summary>
        /// 非当前值属性
        /// </summary>
        public Boolean NT
        {
            get { return (SIQ & 0x40) == 0x40; }
            set
            {
                SIQ = (Byte)((Convert.ToByte(value) << 6) + (SIQ & 0xBF));
            }
        }

        /// <summary>
        /// 无效属性
        /// </summary>
        public Boolean IV
        {
            get { return (SIQ & 0x80) == 0x80; }
            set
            {
                // Same pattern as BL, applied to bit 7.
                SIQ = (Byte)((Convert.ToByte(value) << 7) + (SIQ & 0x7F));
            }
        }

        /// <summary>
        /// 命令限定词属性
        /// </summary>
        public CommandQualifiers QU
        {
            set
            {
                // Preserves bits 0, 1 and 7 (0x83) and places the qualifier shifted two left
                // inside 0x7C. For example, a qualifier of 3 lands as 0x0C.
                SIQ = (Byte)((SIQ & 0x83) | (((Byte)value << 2) & 0x7C));
            }
        }

        /// <summary>
        /// 初始化时间对象
        /// </summary>
        public void Init()
        {
            // Seeds the time tag with the full local date and time.
            m_timestamp = new CP56Time2a(DateTime.Now);
        }

        /// <summary>
        /// 信息对象类型
        /// </summary>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_DP_TB_1;
        }

        /// <summary>
        /// 信息对象类型
        /// </summary>
        public override ASDUTypes basicType()
        {
            // The untimed counterpart type; Type returns the CP56 timed type.
            return ASDUTypes.M_DP_NA_1;
        }

        /// <summary>
        /// 数组类型的状态
        /// </summary>
        public override Byte[] getValue()
        {
            // Casts the two-bit state to Int16 before passing it to BufferExpand.toArray.
            return BufferExpand.toArray((Int16)DPI);
        }

        /// <summary>
        /// 设置变化遥信数值
        /// </summary>
        /// <param name="DataArray">数据参数</param>
        public override void setValue(Byte[] DataArray)
        {
            // Takes only element zero; the DPI setter keeps its low two bits. A null or empty
            // array throws.
            DPI = DataArray[0];
        }

        /// <summary>
        /// 时标
        /// </summary>
        public override DateTime getTimestamp()
        {
            // Returns the date and time held by the CP56Time2a field.
            return m_timestamp.Value;
        }

        /// <summary>
        /// 质量描述词
        /// </summary>
        /// <returns>质量描述词</returns>
        public override Byte getQuality()
        {
            // Masks off the DPI bits so only quality flags remain. For example, SIQ 0x83 yields
            // 0x80.
            Byte tmpQuality = (Byte)(SIQ & 0xFC);
            return tmpQuality;
        }

        /// <summary>
        /// 生成报文体对象
        /// </summary>
        /// <returns>报文体对象</returns>
        public override Byte[] Pack()
        {
            // One SIQ byte comes first, then the bytes from m_timestamp.Pack(), matching the read
            // order in Expand.
            List<Byte> list = new List<Byte> {  SIQ };
            // 时标
            list.AddRange(m_timestamp.Pack());
            return list.ToArray();
        }

        /// <summary>
        /// 解释报文体数据
        /// </summary>
        /// <param name="DataArray">报文体字节数组</param>
        /// <param name="Offset">对象数组的起始偏移量</param>
        public override void Expand (ref Byte[] DataArray, ref Int32 Offset)
        {
            // Reads SIQ, then the time tag, using the same ref Offset, so the second read
            // continues from where the first stopped.
            SIQ = BufferExpand.toByte(ref DataArray, ref Offset);
            m_timestamp.Expand(ref DataArray, ref Offset);
        }

        /// <summary>
        /// 按照报文初始化对应数据类
        /// </summary>
        /// <param name="job">报文对象</param>
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            Object tmpValue = null;
            job.GetJobData(ref tmpValue);
            // A job value that is not a Byte[] makes this cast throw InvalidCastException.
            setValue((Byte[])tmpValue);
            // Set after the state, so its bits 2-6 are written over the SIQ value produced by
            // setValue.
            QU = job.CmdQualifier;
            // The time tag is replaced with the current local date and time, not a value supplied
            // by the job.
            m_timestamp = new CP56Time2a(DateTime.Now);
        }
    }
}
