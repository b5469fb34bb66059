/*
 * An information object carrying one CP56Time2a timestamp. Pack and getValue both return its seven
 * packed bytes. Expand and setValue parse bytes into the timestamp instance that is already held,
 * and getTimestamp converts it to a DateTime. The quality byte is always 0.
 */
using System;

namespace IEC60870_5_104
{
    public class C_CS_NA_1_infObj : infObj
    {
        private CP56Time2a value;

        public C_CS_NA_1_infObj()
        {
            // The timestamp starts at the local clock time at construction.
            value = new CP56Time2a(DateTime.Now);
        }

        /*
         * set Time for controlling station or continually update
         * field set by controlling station, set by the system's clock
         */
        public CP56Time2a Timestamp
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public override ASDUTypes Type()
        {
            return ASDUTypes.C_CS_NA_1;
        }

        public override ASDUTypes basicType()
        {
            return ASDUTypes.C_CS_NA_1;
        }

        public override byte[] getValue()
        {
            return value.Pack();
        }

        public override void setValue(byte[] DataArray)
        {
            int Offset = 0;
            // Parsing starts at index 0 of the given array and overwrites the fields of the
            // existing instance rather than creating a new one.
            value.Expand(ref DataArray, ref Offset);
        }

        public override DateTime getTimestamp()
        {
            return value.Value;
        }

        public override byte getQuality()
        {
            return 0;
        }

        // For Sending
        public override byte[] Pack()
        {
            return value.Pack();
        }
        // For Receiving
        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            value.Expand(ref DataArray, ref Offset);
        }
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object jobData = null;
            job.GetJobData(ref jobData);
            // Each job initialisation replaces the timestamp with the current local time.
            value = new CP56Time2a(DateTime.Now);
        }

    }
}
