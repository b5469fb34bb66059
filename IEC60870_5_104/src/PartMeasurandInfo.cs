/*
 * Three information objects for parameter ASDUs that differ only in how the value is held: a
 * 16-bit normalized integer, a 16-bit scaled integer or a single-precision float. Each keeps a KPQ
 * byte beside the value, split into a 6-bit KPA qualifier and the LPC and POP flags in bits 6 and
 * 7. Expand reads the value and then the KPQ byte, advancing the shared offset. Pack emits them in
 * the same order, so an object round-trips as value bytes followed by one qualifier byte.
 * initJobData loads only the value from the job data and sets KPA from the job.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    //遥调 归一化
    public class P_ME_NA_1_infObj : infObj
    {
        private Int16 NormalizedValue;
        private Byte KPQ;

        #region 构造函数
        public P_ME_NA_1_infObj()
        {
            //是否在线
            base.Init();
            Init();
        }
        #endregion

        //参数值
        public Int16 Value
        {
            get { return NormalizedValue; }
            set
            {
                NormalizedValue = value;
            }
        }
        public ParamQualifiers KPA
        {
            // KPA uses bits 0–5, so it ranges 0–63; the setter keeps bits 6–7, e.g. KPQ 0xC0 with
            // KPA 1 becomes 0xC1.
            get { return (ParamQualifiers)(Byte)(KPQ & 0x3F); }
            set { KPQ = (Byte)((KPQ & 0xC0) | ((Byte)value & 0x3F)); }
        }
        public bool LPC
        {
            get { return (KPQ & 0x40) == 0x40; }
            // Shifts the flag into bit 6 and adds the rest of KPQ with bit 6 cleared by mask 0xBF;
            // adding acts as OR because the two parts share no bits.
            set { KPQ = (Byte)((Convert.ToByte(value) << 6) + (KPQ & 0xBF)); }
        }
        public bool POP
        {
            get { return (KPQ & 0x80) == 0x80; }
            // Same scheme for bit 7: true with KPQ 0x05 gives 0x80 + 0x05 = 0x85.
            set { KPQ = (Byte)((Convert.ToByte(value) << 7) + (KPQ & 0x7F)); }
        }
        public void Init()
        {

        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.P_ME_NA_1;
        }
        public override ASDUTypes basicType()
        {
            return ASDUTypes.P_ME_NA_1;
        }
        public override Byte[] getValue()
        {
            return BufferExpand.toArray(this.NormalizedValue);
        }
        public override void setValue(Byte[] DataArray)
        {
            // Decodes the array through BufferExpand.toInt16 and leaves KPQ untouched, so only the
            // value changes.
            this.NormalizedValue = BufferExpand.toInt16(DataArray);        
        }
        public override DateTime getTimestamp()
        {
            return new DateTime();
        }
        public override Byte getQuality()
        {
            return  0;
        }

        public override Byte[] Pack()
        {
            List<Byte> List = new List<byte>();
            //寄存器状态16位
            List.AddRange(BufferExpand.toArray((Int16)this.NormalizedValue));
            // KPQ goes after the value bytes, matching the order Expand reads them in.
            List.Add(KPQ);
            return List.ToArray();
        }
        public override void Expand(ref Byte[] DataArray, ref int Offset)
        {
            // The value must be read first; reading advances Offset, so the KPQ byte is taken from
            // the position right after it.
            NormalizedValue = BufferExpand.toInt16(ref DataArray, ref Offset);
            KPQ = BufferExpand.toByte(ref DataArray, ref Offset);
        }
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object JobData = null;
            job.GetJobData(ref JobData);
            setValue((Byte[])JobData);
            // Only KPA comes from the job; LPC and POP keep their earlier bits in KPQ.
            KPA = job.ParamQualifier;
        }

    }
    //遥调 标度化
    public class P_ME_NB_1_infObj : infObj
    {
        /// <summary>
        /// Held as a plain 16-bit integer; no scale factor is applied anywhere in this class.
        /// </summary>
        private Int16 ScaledValue;
        private Byte KPQ;

        #region 构造函数
        public P_ME_NB_1_infObj()
        {
            //是否在线
            base.Init();
            Init();
        }
        #endregion

        //参数值
        public Int16 Value
        {
            get { return ScaledValue; }
            set
            {
                ScaledValue = value;
            }
        }
        public ParamQualifiers KPA
        {
            get { return (ParamQualifiers)(Byte)(KPQ & 0x3F); }
            set { KPQ = (Byte)((KPQ & 0xC0) | ((Byte)value & 0x3F)); }
        }
        public bool LPC
        {
            get { return (KPQ & 0x40) == 0x40; }
            set { KPQ = (Byte)((Convert.ToByte(value) << 6) + (KPQ & 0xBF)); }
        }
        public bool POP
        {
            get { return (KPQ & 0x80) == 0x80; }
            set { KPQ = (Byte)((Convert.ToByte(value) << 7) + (KPQ & 0x7F)); }
        }
        public void Init()
        {

        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.P_ME_NB_1;
        }
        public override ASDUTypes basicType()
        {
            return ASDUTypes.P_ME_NB_1;
        }
        public override Byte[] getValue()
        {
            return BufferExpand.toArray(this.ScaledValue);
        }
        public override void setValue(Byte[] DataArray)
        {
            // Same decoding as the normalized class; the two share one layout and differ only in
            // the ASDU type they report.
            this.ScaledValue = BufferExpand.toInt16(DataArray);

        }
        public override DateTime getTimestamp()
        {
            return new DateTime();
        }
        public override Byte getQuality()
        {
            return 0;
        }

        public override Byte[] Pack()
        {
            List<Byte> List = new List<byte>();
            //寄存器状态16位
            List.AddRange(BufferExpand.toArray((Int16)this.ScaledValue));
            List.Add(KPQ);
            return List.ToArray();
        }
        public override void Expand(ref Byte[] DataArray, ref int Offset)
        {
            // Value first, then the qualifier byte, each read advancing Offset for the next object
            // in the buffer.
            ScaledValue = BufferExpand.toInt16(ref DataArray, ref Offset);
            KPQ = BufferExpand.toByte(ref DataArray, ref Offset);
        }
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object JobData = null;
            job.GetJobData(ref JobData);
            setValue((Byte[])JobData);
            // As with the normalized class, LPC and POP are not set from the job.
            KPA = job.ParamQualifier;
        }
        
    }
    //遥调 浮点数
    public class P_ME_NC_1_infObj : infObj
    {
        /// <summary>
        /// The float's byte form comes from BufferExpand's float conversions, so its byte order
        /// follows that helper.
        /// </summary>
        private float ShortFloatValue;
        private Byte KPQ;

        #region 构造函数
        public P_ME_NC_1_infObj()
        {
            //是否在线
            base.Init();
            Init();
        }
        #endregion

        //参数值
        public float Value
        {
             get { return ShortFloatValue; }
             set
             {
                 ShortFloatValue = value;
             }
        }
         public ParamQualifiers KPA
        {
             get { return (ParamQualifiers)(Byte)(KPQ & 0x3F); }
             set { KPQ = (Byte)((KPQ & 0xC0) | ((Byte)value & 0x3F)); }
        }
        public bool LPC
        {
            get { return (KPQ & 0x40) == 0x40; }
            set { KPQ = (Byte)((Convert.ToByte(value) << 6) + (KPQ & 0xBF)); }
        }
        public bool POP
        {
            get { return (KPQ & 0x80) == 0x80; }
            set { KPQ = (Byte)((Convert.ToByte(value) << 7) + (KPQ & 0x7F)); }
        }
        public void Init()
        {

        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.P_ME_NC_1;
        }
        public override ASDUTypes basicType()
        {
            return ASDUTypes.P_ME_NC_1;
        }
        public override Byte[] getValue()
        {
            return BufferExpand.toArray(this.ShortFloatValue);
        }

        public override void setValue(Byte[] DataArray)
        {
            // Reads the float through BufferExpand.toFloat; KPQ is unchanged.
            this.ShortFloatValue = BufferExpand.toFloat(DataArray);
        }
        public override DateTime getTimestamp()
        {
            return new DateTime();
        }
        public override Byte getQuality()
        {
            return 0;
        }

        public override Byte[] Pack()
        {
            List<Byte> List = new List<byte>();
            // The float overload of toArray produces the value bytes, and KPQ is appended after
            // them.
            List.AddRange(BufferExpand.toArray((float)this.ShortFloatValue));
            List.Add(KPQ);
            return List.ToArray();
        }
        public override void Expand(ref Byte[] DataArray, ref int Offset)
        {
            // Reads the float and then the qualifier byte, both advancing Offset so the caller can
            // continue with the next object.
            ShortFloatValue = BufferExpand.toFloat(ref DataArray,ref Offset);
            KPQ = BufferExpand.toByte(ref DataArray, ref Offset);
        }
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object JobData = null;
            job.GetJobData(ref JobData);
            setValue((Byte[])JobData);
            // KPA is set after setValue; since setValue never touches KPQ, the order of these two
            // steps does not affect the result.
            KPA = job.ParamQualifier;
        }

    }
}
