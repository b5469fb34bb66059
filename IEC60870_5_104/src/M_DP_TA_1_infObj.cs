/*
 * Holds one double-point information object with a three-byte time of day. A single SIQ byte
 * carries the two-bit DPI state in its low bits and the BL, SB, NT and IV flags in its top four
 * bits, and a CP24Time2a carries the time. The properties read and rewrite SIQ through bit masks,
 * so setting one field keeps the other bits. Pack writes SIQ and then the time bytes, and Expand
 * reads them back in that same order from a shared offset. initJobData loads the state from a job
 * and stamps the object with the current time of day.
 */
using System;
using System.Collections.Generic;

namespace IEC60870_5_104
{
    public class M_DP_TA_1_infObj : infObj
    {
        /// <summary>
        /// SIQ
        /// </summary>
        private Byte SIQ;

        /// <summary>
        /// CP24时标
        /// </summary>
        private CP24Time2a m_timestamp;

        /// <summary>
        /// 构造函数
        /// </summary>
        public M_DP_TA_1_infObj()
            : base()
        {
            // Init has to run here so that m_timestamp is not null when Timestamp, Pack or Expand
            // is used on an object built with no arguments.
            Init();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public M_DP_TA_1_infObj(TimeSpan timestamp)
            : base() 
        {
            // This constructor skips Init and takes its time tag from the caller instead of the
            // clock.
            m_timestamp = new CP24Time2a(timestamp);
        }

        /// <summary>
        /// CP24时间标签属性
        /// </summary>
        public TimeSpan Timestamp
        {
            get { return m_timestamp.Value; }
            set 
            {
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
                // Keeps bits 2-7 and replaces only the low two bits. For example, SIQ 0x90 with
                // value 2 gives 0x92, and a value of 5 is cut to 1 by the 0x03 mask.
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
                // Convert.ToByte gives 0 or 1, which is shifted to bit 4 and added to SIQ with
                // that bit cleared, so the sum acts as an OR. For example, SIQ 0x01 set to true
                // gives 0x10 + 0x01 = 0x11.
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
                // Uses the same clear-then-add pattern as BL, here on bit 7.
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
                // Keeps bits 0, 1 and 7 (mask 0x83) and writes the qualifier, shifted left by two,
                // into bits 2-6. For example, a qualifier of 1 lands as 0x04.
                SIQ = (Byte)((SIQ & 0x83) | (((Byte)value << 2) & 0x7C));
            }
        }

        /// <summary>
        /// 初始化时间对象
        /// </summary>
        public void Init()
        {
            // The local clock's time of day, as a TimeSpan, seeds the three-byte time tag.
            m_timestamp = new CP24Time2a(DateTime.Now.TimeOfDay);
        }

        /// <summary>
        /// 信息对象类型
        /// </summary>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_DP_TA_1;
        }

        /// <summary>
        /// 信息对象类型
        /// </summary>
        public override ASDUTypes basicType()
        {
            // Returns the untimed counterpart type, while Type reports the timed one.
            return ASDUTypes.M_DP_NA_1;
        }

        /// <summary>
        /// 数组类型的状态
        /// </summary>
        public override Byte[] getValue()
        {
            // Widens the two-bit state to Int16 and passes it to BufferExpand.toArray to get its
            // byte form.
            return BufferExpand.toArray((Int16)DPI);
        }

        /// <summary>
        /// 设置变化遥信数值
        /// </summary>
        /// <param name="DataArray">数据参数</param>
        public override void setValue(Byte[] DataArray)
        {
            // Only the first byte is used, and the DPI setter masks it to two bits. A null or
            // empty array throws.
            DPI = DataArray[0];
        }

        /// <summary>
        /// 时标
        /// </summary>
        public override DateTime getTimestamp()
        {
            // Returns a default DateTime; the CP24 time of day is read through the Timestamp
            // property.
            return new DateTime();
        }

        /// <summary>
        /// 质量描述词
        /// </summary>
        /// <returns>质量描述词</returns>
        public override Byte getQuality()
        {
            // Clears the two DPI bits and leaves the quality flags. For example, SIQ 0x92 yields
            // 0x90.
            Byte tmpQuality = (Byte)(SIQ & 0xFC);
            return tmpQuality;
        }

        /// <summary>
        /// 生成报文体对象
        /// </summary>
        /// <returns>报文体对象</returns>
        public override Byte[] Pack()
        {
            // SIQ goes first and the time tag bytes follow; Expand depends on this order.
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
            // Reads fields in the order Pack writes them. Both reads share the ref Offset, so the
            // time tag is read from where the SIQ read left it.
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
            // The job data must be a Byte[]; any other object makes this cast throw
            // InvalidCastException.
            setValue((Byte[])tmpValue);
            // Runs after the state is set, so the qualifier bits overwrite bits 2-6 of SIQ as they
            // stand at this point.
            QU = job.CmdQualifier;
            // The time tag becomes the current time of day, not a time taken from the job.
            m_timestamp = new CP24Time2a(DateTime.Now.TimeOfDay);
        }
    }
}
