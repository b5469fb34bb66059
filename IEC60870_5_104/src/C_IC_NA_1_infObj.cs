/*
 * An information object whose whole payload is a single qualifier byte. The byte is exposed as a
 * CausesOfTrasmission value, written by Pack as a one-byte array and read back by Expand at the
 * caller's offset. getValue returns an empty array and setValue does nothing, so value-based
 * access never touches the qualifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    public class C_IC_NA_1_infObj : infObj
    {
        private byte Value_QOI;

        public C_IC_NA_1_infObj():base()
        {
            Value_QOI = 20;
        }
        public C_IC_NA_1_infObj(CausesOfTrasmission QOI)
        {
            this.Value_QOI = (byte) QOI;
        }
        public CausesOfTrasmission QOI
        {
            get {
                // The enum cast does no range check, so any byte read by Expand is returned even
                // when no named member matches it.
                return (CausesOfTrasmission)Value_QOI;
            }
            set {
                Value_QOI = (byte)value;
            }
        }
        public override ASDUTypes Type()
        {
            return ASDUTypes.C_IC_NA_1;
        }

        public override ASDUTypes basicType()
        {
            return ASDUTypes.C_IC_NA_1;
        }

        public override byte[] getValue()
        {
            return new byte[0];
        }

        public override void setValue(byte[] DataArray)
        {
        }

        public override DateTime getTimestamp()
        {
            return new DateTime();
        }

        public override byte getQuality()
        {
            return 0;
        }

        // For Sending
        public override byte[] Pack()
        {
            // The packed form is exactly one byte, the qualifier.
            return new List<byte> { Value_QOI }.ToArray();
        }
        // For Receiving
        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            Value_QOI = BufferExpand.toByte(ref DataArray, ref Offset);
        }
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object value = null;
            job.GetJobData(ref value);
            // The job data must be a byte array or null for this cast to succeed. Because setValue
            // has an empty body, the qualifier keeps its current value.
            setValue((byte[])value);
        }

    }
}
