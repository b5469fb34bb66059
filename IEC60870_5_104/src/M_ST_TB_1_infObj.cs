using System;
using System.Collections.Generic;

// Class: M_ST_TB_1_infObj <Informationsobjekt> ☻
// 
// Parent class: infObj ☻
//

namespace IEC60870_5_104
{
    /// <summary>
    /// M_ST_TB_1_infObj is the M_ST_TB_1 signal information object class. It derives from the infObj base class.
    /// </summary>
    public class M_ST_TB_1_infObj : infObj
    {
        #region Private class data

        // SIQ - information unit / qualifier
        private byte SIQ;
        /// <summary>
        /// QDS is a separate quality byte packed after SIQ; OV, RES, BL, SB, NT and IV all live
        /// here, while SIQ only carries the value and the T bit.
        /// </summary>
        private byte QDS;
        private CP56Time2a timestamp;
        #endregion

        #region Constructors
        /// <summary>
        /// Default class constructor
        /// </summary>
        public M_ST_TB_1_infObj() : base()
        {
            // The default constructor gives the object a timestamp of the current local time, so
            // Timestamp, getTimestamp and Expand never see a null timestamp on this path.
            this.Init();
        }

        /// <summary>
        /// Class constructor that will initialize the time stamp
        /// </summary>
        /// <param name="timestamp">DateTime, Local</param>
        public M_ST_TB_1_infObj(DateTime timestamp) : base()
        {
            // This constructor does not call Init; only the timestamp is set and SIQ and QDS stay
            // zero.
            this.timestamp = new CP56Time2a(timestamp);
        }
        #endregion

        #region Accessor methods

        /// <summary>
        /// Returns and sets the timestamp
        /// </summary>
        public DateTime Timestamp
        {
            get { return this.timestamp.Value; }
            set { this.timestamp.Value = value; }
        }

        #endregion

        #region Accessor methods for the SIQ class member

        /// <summary>
        /// The waiting value, without quality descriptor 
        /// </summary>
        public byte Value
        {
            // The low seven bits of SIQ hold the value; bit 7 belongs to T and is masked out, so
            // 0xC5 reads back as 0x45.
            get { return (byte)((this.SIQ) & 0b_0111_1111); }
            // Only the low seven bits of the new value are kept and bit 7 (T) is preserved;
            // setting 0xFF with T set gives SIQ 0xFF, with T clear 0x7F.
            set { this.SIQ = (byte)((this.SIQ & (1 << 7) | value & 0b_0111_1111)); }
        }

        /// <summary>
        /// Returns and sets the Sif bit
        /// </summary>
        public bool T
        {
            get { return ((this.SIQ & (1 << 7)) == (1 << 7)); }
            // T is bit 7 of SIQ; the value bits 0 to 6 are kept, so setting T on a value of 5
            // gives 0x85.
            set { this.SIQ = (byte)((System.Convert.ToByte(value) << 7) + (this.SIQ & 0b_0111_1111)); }
        }
        /// <summary>
        /// Returns and sets the OV bit
        /// </summary>
        public bool OV
        {
            get { return ((this.QDS & (1 << 0)) == (1 << 0)); }
            // OV is bit 0 of QDS; adding is safe because the mask first clears bit 0, so no carry
            // reaches bit 1.
            set { this.QDS = (byte)(System.Convert.ToByte(value) + (this.QDS & 0b_1111_1110)); }
        }
        /// <summary>
        /// Returns and sets the reserved bit (RES)
        /// </summary>
        public byte RES
        {
            // RES covers bits 1 to 3 of QDS and is returned in place, not shifted down, so a value
            // of 2 means bit 1 is set.
            get { return (byte)((this.QDS) & 0b_0000_1110); }
            // Only bits 1 to 3 of the given value are stored; the other quality bits of QDS are
            // kept.
            set { this.QDS = (byte)((this.QDS & 0b_1111_0001 | value & 0b_0000_1110)); }
        }


        /// <summary>
        /// Returns and sets the blocked bit
        /// </summary>
        public bool BL
        {
            get { return ((this.QDS & (1 << 4)) == (1 << 4)); }
            set { this.QDS = (byte)((System.Convert.ToByte(value) << 4) + (this.QDS & 0b_11101111)); }
        }
        /// <summary>
        /// Returns and sets the substituted bit
        /// </summary>
        public bool SB
        {
            get { return ((this.QDS & (1 << 5)) == (1 << 5)); }
            set { this.QDS = (byte)((System.Convert.ToByte(value) << 5) + (this.QDS & 0b_1101_1111)); }
        }
        /// <summary>
        /// Returns and sets the non-topical bit
        /// </summary>
        public bool NT
        {
            get { return ((this.QDS & (1 << 6)) == (1 << 6)); }
            set { this.QDS = (byte)((System.Convert.ToByte(value) << 6) + (this.QDS & 0b_1011_1111)); }
        }
        /// <summary>
        /// Returns and sets the invalid bit
        /// </summary>
        public bool IV
        {
            get { return ((this.QDS & (1 << 7)) == (1 << 7)); }
            set { this.QDS = (byte)((System.Convert.ToByte(value) << 7) + (this.QDS & 0b_0111_1111)); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialize the object
        /// </summary>
        public void Init()
        {
            // Init only resets the timestamp to the current local time and leaves SIQ and QDS as
            // they are.
            this.timestamp = new CP56Time2a(DateTime.Now);
        }
        #endregion

        #region infObj abstract class overrides
        /// <summary>
        /// Returns the ASDU's type ID.
        /// </summary>
        /// <returns>ASDUTypes</returns>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_ST_TB_1;
        }
        /// <summary>
        /// Returns the basic ASDU's type ID.
        /// </summary>
        /// <returns>ASDUTypes</returns>
        public override ASDUTypes basicType()
        {
            // The timed type reports the untimed step position type as its basic type, so both map
            // to the same kind of point.
            return ASDUTypes.M_ST_NA_1;
        }


        // raw data setters and getters

        /// <summary>
        /// Returns the value of the monitoring point.
        /// </summary>
        /// <returns>byte[]</returns>
        public override byte[] getValue()
        {
            // Only the seven value bits are returned; the T bit and all of QDS are left out.
            return new byte[] { this.Value };
        }
        /// <summary>
        /// Stores the DataArray value into the monitoring point. 
        /// </summary>
        /// <param name="DataArray">byte[]</param>
        public override void setValue(byte[] DataArray)
        {
            // Only the first byte is used, and only its low seven bits; an empty array throws
            // IndexOutOfRangeException and a null array throws NullReferenceException.
            this.Value = DataArray[0];
        }
        /// <summary>
        /// Returns the monitoring point's timestamp
        /// </summary>
        /// <returns>DateTime, UTC</returns>
        public override DateTime getTimestamp()
        {
            return this.timestamp.Value;
        }
        /// <summary>
        /// Returns the monitoring point's quality.
        /// </summary>
        /// <returns>byte</returns>
        public override byte getQuality()
        {
            return this.QDS;
        }

        /// <summary>
        /// Packs the M_ST_TB_1 information object
        /// </summary>
        /// <returns>byte[]</returns>
        public override byte[] Pack()
        {
            List<byte> message = new List<byte>();
            message.Add(SIQ);
            message.Add(QDS);
            // Wire order is SIQ, QDS, then the seven-octet time, and Expand must read in the same
            // order.
            message.AddRange(timestamp.Pack());

            return message.ToArray();
        }
        /// <summary>
        /// Expands the M_ST_TB_1 information object and stores its data into the class members
        /// </summary>
        /// <param name="DataArray">raw data</param>
        /// <param name="Offset">offset</param>
        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // SIQ - information unit / qualifier
            this.SIQ = BufferExpand.toByte(ref DataArray, ref Offset);
            // QDS follows SIQ directly; each read moves Offset forward by one byte.
            this.QDS = BufferExpand.toByte(ref DataArray, ref Offset);

            // The time is decoded into the existing timestamp object, so it must not be null; it
            // always exists after the default constructor.
            timestamp.Expand(ref DataArray, ref Offset);
        }

        /// <summary>
        /// Initializes the class members using the job commands data.
        /// </summary>
        /// <param name="job">job object reference</param>
        public override void initJobData(IEC60870_5_104.IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            // When the job gives no data, value and timestamp are left as they were.
            if (data != null)
            {
                // The timestamp is renewed to the current local time before the value is stored,
                // so each job update carries the time of the update.
                this.timestamp = new CP56Time2a(DateTime.Now);
                setValue((byte[])data);
            }
        }
        #endregion
    }
}
