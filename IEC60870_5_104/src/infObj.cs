using System;

namespace IEC60870_5_104
{
    /// <summary>
    /// Base for one information object. Pack and Expand must agree on byte count and order, since
    /// Expand advances a shared offset that the next object reads from.
    /// </summary>
    public abstract class infObj:IEC60870_5_104.BaseLayer,IBaseLayer
    {
        /*
         * configure the asdu and his fields
         * 
         */
        public abstract void initJobData(IEC60870_5_104CommJob job);

        /*
         * methods for sending the asdu
         */
        public abstract byte[] Pack();
        /*
         * methods for received asdu
         * 
         */
        public abstract void Expand(ref byte[] DataArray, ref int Offset);

        public abstract ASDUTypes Type();
        public abstract ASDUTypes basicType();
        public abstract byte[] getValue();
        public abstract void setValue(byte[] Value);
        public abstract DateTime getTimestamp();
        public abstract byte getQuality();
    }
}
