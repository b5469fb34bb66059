using System;
using System.Collections.Generic;

// Class: M_BO_TA_1_infObj <Informationsobjekt> ☻
// 
// Parent class: infObj ☻
//

namespace IEC60870_5_104
{
    /// <summary>
    /// M_BO_TA_1_infObj is the M_BO_TA_1 signal information object class. It derives from the infObj base class.
    /// </summary>
    public class M_BO_TA_1_infObj : infObj
    {
        #region Private class data

        /// <summary>
        /// Four-byte 32-bit string; the array is held by reference.
        /// </summary>
        private byte[] bsi;
        /// <summary>
        /// Quality descriptor with the same bit layout as the other types: OV bit 0, RES bits 1 to
        /// 3, BL, SB, NT, IV bits 4 to 7.
        /// </summary>
        private byte quality;
        /// <summary>
        /// Short time tag made from a time of day, not a full date.
        /// </summary>
        private CP24Time2a timestamp;
        #endregion

        #region Accessor methods

        #endregion

        #region Accessor methods for the class members

        /// <summary>
        /// Returns and sets the timestamp
        /// </summary>
        public TimeSpan Timestamp
        {
            get { return this.timestamp.Value; }
            // The setter writes into the existing CP24Time2a object; it is not replaced.
            set { this.timestamp.Value = value; }
        }

        /// <summary>
        /// Sets and gets the signal value
        /// </summary>
        public byte[] Value
        {
            get { return this.bsi; }
            set { this.bsi = value; }
        }

        /// <summary>
        /// Returns and sets the ovf bit
        /// </summary>
        public bool OV
        {
            get { return ((this.quality & (1 << 0)) == (1 << 0)); }
            // OV is bit 0; the mask clears it before the addition, so nothing carries into RES.
            set { this.quality = (byte)(Convert.ToByte(value) + (this.quality & 0b_11111110)); }
        }
        /// <summary>
        /// Returns and sets the reserved bit (RES)
        /// </summary>
        public byte RES
        {
            get { return (byte)((this.quality) & 0b_00001110); }
            // RES keeps bits 1 to 3 in place; all other quality bits are kept.
            set { this.quality = (byte)((this.quality & 0b_11110001 | value & 0b_00001110)); }
        }


        /// <summary>
        /// Returns and sets the blocked bit
        /// </summary>
        public bool BL
        {
            get { return ((this.quality & (1 << 4)) == (1 << 4)); }
            set { this.quality = (byte)((Convert.ToByte(value) << 4) + (this.quality & 0b_11101111)); }
        }
        /// <summary>
        /// Returns and sets the substituted bit
        /// </summary>
        public bool SB
        {
            get { return ((this.quality & (1 << 5)) == (1 << 5)); }
            set { this.quality = (byte)((Convert.ToByte(value) << 5) + (this.quality & 0b_11011111)); }
        }
        /// <summary>
        /// Returns and sets the non-topical bit
        /// </summary>
        public bool NT
        {
            get { return ((this.quality & (1 << 6)) == (1 << 6)); }
            set { this.quality = (byte)((Convert.ToByte(value) << 6) + (this.quality & 0b_10111111)); }
        }
        /// <summary>
        /// Returns and sets the invalid bit
        /// </summary>
        public bool IV
        {
            get { return ((this.quality & (1 << 7)) == (1 << 7)); }
            set { this.quality = (byte)((Convert.ToByte(value) << 7) + (this.quality & 0b_01111111)); }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Default class constructor
        /// </summary>
        public M_BO_TA_1_infObj() : base()
        {
            // The default constructor sets a zeroed bit string and the current local time of day.
            this.Init();
        }

        /// <summary>
        /// Class constructor that will initialize the time stamp
        /// </summary>
        /// <param name="timestamp">DateTime, Local</param>
        public M_BO_TA_1_infObj(TimeSpan timestamp) : base()
        {
            // Init is not called here, so bsi stays null and Pack throws until a value is set.
            this.timestamp = new CP24Time2a(timestamp);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialize the object
        /// </summary>
        public void Init()
        {
            this.bsi = new byte[4];
            // Only the time of day is used here; the date part of the current time is dropped.
            this.timestamp = new CP24Time2a(DateTime.Now.TimeOfDay);
        }
        #endregion

        #region infObj abstract class overrides

        /// <summary>
        /// Returns the ASDU's type ID.
        /// </summary>
        /// <returns>ASDUTypes</returns>
        public override ASDUTypes Type()
        {
            return ASDUTypes.M_BO_TA_1;
        }
        /// <summary>
        /// Returns the basic ASDU's type ID.
        /// </summary>
        /// <returns>ASDUTypes</returns>
        public override ASDUTypes basicType()
        {
            // Reports the untimed bit string type so timed and untimed objects map to one kind of
            // point.
            return ASDUTypes.M_BO_NA_1;
        }

        // raw data setters and getters

        /// <summary>
        /// Returns the value of the monitoring point.
        /// </summary>
        /// <returns>byte[]</returns>
        public override byte[] getValue()
        {
            return this.bsi;
        }
        /// <summary>
        /// Stores the DataArray value into the monitoring point. 
        /// </summary>
        /// <param name="DataArray">byte[]</param>
        public override void setValue(byte[] DataArray)
        {
            this.bsi = DataArray;
        }
        /// <summary>
        /// Returns the monitoring point's timestamp
        /// </summary>
        /// <returns>DateTime, UTC</returns>
        public override DateTime getTimestamp()
        {
            DateTime timestamp = new DateTime();
            // The TimeSpan time tag has no date, so it is not turned into a DateTime; a default
            // DateTime is returned.
            return timestamp;
        }
        /// <summary>
        /// Returns the monitoring point's quality.
        /// </summary>
        /// <returns>byte</returns>
        public override byte getQuality()
        {
            return this.quality;
        }

        /// <summary>
        /// Packs the M_BO_TA_1 information object
        /// </summary>
        /// <returns>byte[]</returns>
        public override byte[] Pack()
        {
            List<byte> message = new List<byte>();
            message.AddRange(bsi);
            message.Add(quality);
            // Wire order is bit string, quality byte, then the short time, which Expand reads back
            // in that order.
            message.AddRange(timestamp.Pack());
            return message.ToArray();
        }
        /// <summary>
        /// Expands the M_BO_TA_1 information object and stores its data into the class members
        /// </summary>
        /// <param name="DataArray">raw data</param>
        /// <param name="Offset">offset</param>
        public override void Expand(ref byte[] DataArray, ref int Offset)
        {
            // BSI - bit string
            this.bsi = BufferExpand.toArray(ref DataArray, ref Offset, 4);

            // Quality byte comes right after the four bit-string bytes.
            this.quality = BufferExpand.toByte(ref DataArray, ref Offset);

            // Decodes into the existing timestamp object; it is null only after Expand, not after
            // either constructor.
            timestamp.Expand(ref DataArray, ref Offset);
        }
        /// <summary>
        /// Initializes the class members using the job commands data.
        /// </summary>
        /// <param name="job">job object reference</param>
        public override void initJobData(IEC60870_5_104CommJob job)
        {
            object data = null;
            job.GetJobData(ref data);
            // Value and time of day are updated together; null data is stored as a null bit
            // string.
            setValue((byte[])data);
            // The time tag is renewed after the value is stored, so it shows when the job data
            // arrived.
            this.timestamp = new CP24Time2a(DateTime.Now.TimeOfDay);
        }
        #endregion
    }
}
