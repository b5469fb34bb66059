using System;
using System.Collections.Generic;

// Class: M_BO_NA_1_infObj <Informationsobjekt> ☻
// 
// Parent class: infObj ☻
//

namespace IEC60870_5_104
{
    /// <summary>
    /// M_BO_NA_1_infObj is the M_BO_NA_1 signal information object class. It derives from the infObj base class.
    /// </summary>
    public class M_BO_NA_1_infObj : infObj
    {
        #region Private class data
        /// <summary>
        /// BSI is the 32-bit string as four bytes; Pack writes whatever length the array has, so
        /// setters must keep it at four bytes to stay on the wire layout.
        /// </summary>
        private byte[] BSI;
        /// <summary>
        /// Quality descriptor with OV in bit 0, RES in bits 1 to 3, and BL, SB, NT, IV in bits 4 to
        /// 7.
        /// </summary>
        private byte QDS;

        #endregion

        #region Accessor methods

        #endregion

        #region Accessor methods for the class members

        /// <summary>
        /// The 32 bit string
        /// </summary>
        public byte[] Value
        {
            get { return this.BSI; }
            // The array is stored by reference and not copied, so later changes by the caller show
            // through here.
            set { this.BSI = value; }
        }

        /// <summary>
        /// Returns and sets the OV bit
        /// </summary>
        public bool OV
        {
            get { return ((this.QDS & (1 << 0)) == (1 << 0)); }
            // OV is bit 0; the mask clears it first, so the addition cannot carry into the RES
            // bits.
            set { this.QDS = (byte)(System.Convert.ToByte(value) + (this.QDS & 0b_1111_1110)); }
        }
        /// <summary>
        /// Returns and sets the reserved bit (RES)
        /// </summary>
        public byte RES
        {
            get { return (byte)((this.QDS) & 0b_0000_1110); }
            // RES stays in bits 1 to 3 without shifting; other bits of the given value are
            // dropped.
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

        #region Constructors

        /// <summary>
        /// Default class constructor
        /// </summary>
        public M_BO_NA_1_infObj() : base()
        {
            // Init gives a zeroed four-byte bit string, so Pack writes four bytes before any value
            // is set.
            this.Init();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialize the object
        /// </summary>
        public void Init()
        {
            BSI = new byte[4];
        }
        #endregion

        #region infObj abstract class overrides
        /// <summary>
        /// Returns the ASDU's type ID.
        /// </summary>
        /// <returns>ASDUTypes</returns>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_BO_NA_1;
        }
        /// <summary>
        /// Returns the basic ASDU's type ID.
        /// </summary>
        /// <returns>ASDUTypes</returns>
        public override ASDUTypes basicType()
        {
            // This is already the basic untimed type, so Type and basicType return the same ID.
            return ASDUTypes.M_BO_NA_1;
        }

        
        // raw data setters and getters

        /// <summary>
        /// Returns the value of the monitoring point.
        /// </summary>
        /// <returns>byte[]</returns>
        public override byte[] getValue()
        {
            // The stored array itself is returned, not a copy.
            return this.BSI;
        }
        /// <summary>
        /// Stores the DataArray value into the monitoring point. 
        /// </summary>
        /// <param name="DataArray">byte[]</param>
        public override void setValue(byte[] DataArray)
        {
            // No length check: an array that is not four bytes changes the packed length, and null
            // makes Pack throw.
            this.BSI = DataArray;
        }
        /// <summary>
        /// Returns the monitoring point's timestamp
        /// </summary>
        /// <returns>DateTime, UTC</returns>
        public override DateTime getTimestamp()
        {
            DateTime timestamp = new DateTime();
            // This type carries no time, so a default DateTime (its minimum value) is returned.
            return timestamp;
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
        /// Packs the M_BO_NA_1 information object
        /// </summary>
        /// <returns>byte[]</returns>
        public override byte[] Pack()
        {
            List<byte> message = new List<byte>();
            // Wire order is the four bit-string bytes, then QDS, matching Expand.
            message.AddRange(BSI);
            message.Add(QDS);

            return message.ToArray();
        }
        /// <summary>
        /// Expands the M_BO_NA_1 information object and stores its data into the class members
        /// </summary>
        /// <param name="DataArray">raw data</param>
        /// <param name="Offset">offset</param>
        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // BSI - bit string
            this.BSI = BufferExpand.toArray(ref DataArray, ref Offset, 4);

            // QDS - quality descriptor
            this.QDS = BufferExpand.toByte(ref DataArray, ref Offset);
        }
        /// <summary>
        /// Initializes the class members using the job commands data.
        /// </summary>
        /// <param name="job">job object reference</param>
        public override void initJobData(IEC60870_5_104.IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            // Unlike the step position type, there is no null check: null data stores a null BSI
            // and the next Pack throws ArgumentNullException.
            setValue((byte[])data);
        }
        #endregion
    }
}
