/*
 * Holds one command byte for the C_RC_NA_1 ASDU type and exposes its bit fields: RCS in bits 0–1,
 * QU in bits 2–6 and SE in bit 7. Expand reads the byte from a received buffer and Pack writes it
 * back as a single byte. initJobData fills the byte from job data before overlaying the job's
 * qualifier and action.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    public class C_RC_NA_1_infObj : infObj
    {
        private Byte Cmd;
        #region 构造函数
        public C_RC_NA_1_infObj()
        {
            //是否在线
            base.Init();
            Init();
        }
        #endregion

        //参数值
        public CommandActions RCS
        {
            get { return (CommandActions)(Byte)(Cmd & 0x03); }
            set
            {
                // Clears bits 0–1 and inserts the low two bits of the value, keeping QU and SE;
                // e.g. Cmd 0x85 with RCS 2 gives 0x84 | 0x02 = 0x86.
                Cmd = (Byte)((Cmd & 0xFC) | ((Byte)value & 0x03));
            }
        }
        public CommandQualifiers QU
        {
            get { return (CommandQualifiers)(Byte)((Cmd & 0x7C) >> 2); }
            set
            {
                // Mask 0x83 keeps SE and RCS; the value is cut to five bits and shifted into bits
                // 2–6, so QU 1 adds 0x04.
                Cmd = (Byte)(Cmd & 0x83 | (((Byte)value & 0x1F) << 2));
            }
        }
        public bool SE
        {
            get { return (Cmd &0x80) == 0x80; }
            set
            {
                Cmd = (Byte)((Convert.ToByte(value) << 7) + (Cmd & 0x7F));
            }
        }
        public void Init()
        {

        }
        public override Byte[] getValue()
        {
            return BufferExpand.toArray((Int16)this.Cmd);
        }
        public override void setValue(Byte[] DataArray)
        {
            // Only the first byte is used, so one array byte sets all three fields at once; an
            // empty array throws.
            this.Cmd = DataArray[0];
        }
        public override DateTime getTimestamp()
        {
            return new DateTime();
        }
        public override Byte getQuality()
        {
            return 0;
        }
        public override ASDUTypes Type()
        {
            return ASDUTypes.C_RC_NA_1;
        }

        public override ASDUTypes basicType()
        {
            return ASDUTypes.C_RC_NA_1;
        }

	    public override Byte[] Pack()
        {
          List<Byte> List = new List<byte>();
          List.Add(Cmd);
          return List.ToArray();
        }
	    public override void Expand(ref Byte[] DataArray, ref int Offset)
        {
            Cmd = BufferExpand.toByte(ref DataArray, ref Offset);
        }
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object JobData = null;
            job.GetJobData(ref JobData);
            setValue((Byte[])JobData);
            // Runs after setValue so the job's qualifier and action replace those bits, while SE
            // keeps whatever the job data byte carried.
            QU = job.CmdQualifier;
            RCS = job.CmdAction;
        }


    }
}
