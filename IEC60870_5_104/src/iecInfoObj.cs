/*
 * Wraps one IEC 60870-5-104 information-object element together with its 3-byte information
 * address and an SQ flag, and forwards every infObj call to an inner element object. The Init
 * overloads choose the concrete inner class from an ASDUTypes value: untimed, with a TimeSpan time
 * tag, or with a DateTime. Pack writes the address ahead of the inner bytes, and Expand reads it
 * back the same way; both skip the address when SQ is set. When the type has no matching class,
 * the inner object stays null and the read-only members return neutral defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{
    public class iecInfoObj : infObj {

        /// <summary>
        /// Concrete element object chosen by Init, or passed in directly; null means the wrapper
        /// holds no usable type.
        /// </summary>
        private infObj infObject;
        /// <summary>
        /// Information address, always 3 bytes with the low byte first; every constructor allocates
        /// it, so the property setter can write into it straight away.
        /// </summary>
        private byte[] _informationAddress;
        /// <summary>
        /// When true, Pack and Expand leave out the address and handle only the inner element
        /// bytes.
        /// </summary>
        private bool _SQ;

        public iecInfoObj() {
            _informationAddress = new byte[3];
            Init();
        }

        public iecInfoObj(ASDUTypes type) {
            _informationAddress = new byte[3];
            Init(type);
        }

        public iecInfoObj(ASDUTypes type, TimeSpan TimeTag) {
            _informationAddress = new byte[3];
            Init(type, TimeTag);
        }

        public iecInfoObj(ASDUTypes type, DateTime TimeTag) {
            _informationAddress = new byte[3];
            Init(type, TimeTag);
        }

        /// <summary>
        /// Constructor to init infobject from Job
        /// </summary>
        /// <param name="job">Current Job to work on</param>
        public iecInfoObj(IEC60870_5_104CommJob job) {
            // A set WriteTimeStamp picks the DateTime overload with the current local time, so the
            // job's type is mapped to a long-timestamp variant; otherwise the type is used as
            // given.
            _informationAddress = new byte[3];
            if (job.WriteTimeStamp)
                Init((ASDUTypes)job.ASDUType, DateTime.Now);
            else
                Init((ASDUTypes)job.ASDUType);

            // Needs a non-null inner object: types that Init maps to nothing, such as C_SC_NA_1,
            // leave infObject null here.
            infObject.initJobData(job);
        }

        /// <summary>
        /// Constructor from an information object
        /// </summary>
        public iecInfoObj(infObj obj)
        {
            // Wraps an existing element object without going through Init; the address stays zero
            // until it is set or read by Expand.
            _informationAddress = new byte[3];
            infObject = obj;
        }

        /// <summary>
        /// Information Address of object like Plant address
        /// </summary>
        public uint informationAddress {
            // Reads the three stored bytes back through BufferExpand.toUInt32.
            get { return BufferExpand.toUInt32(_informationAddress); }
            // Splits the value low byte first, and bits above 24 are dropped: 0x012345 is stored
            // as [0x45, 0x23, 0x01], and 0x01000005 is stored the same as 5.
            set { _informationAddress[0] = (byte)(value & 0xFF); _informationAddress[1] = (byte)(value >> 8 & 0xFF); _informationAddress[2] = (byte)(value >> 16 & 0xFF); }
        }

        public bool SQ {
            get { return _SQ; }
            set { _SQ = value; }
        }

        /// <summary>
        /// Initalize information object with no type, no object
        /// </summary>
        public void Init() {
            // With no inner object, Type() reports invalid, Pack returns an empty array and Expand
            // reads nothing.
            infObject = null;
        }

        /// <summary>
        /// Initialize Information Object
        /// </summary>
        /// <param name="type">Information object type to use for the new Object</param>
        public void Init(ASDUTypes type) {
            // Each type with a class gets an untimed-constructor instance of exactly that class;
            // any other type falls through to Init() and leaves the wrapper empty.
            switch (type) {
                #region monitor direction
                case ASDUTypes.M_SP_NA_1://Monitoring direction 
                    infObject = new M_SP_NA_1_infObj();
                    break;
                case ASDUTypes.M_SP_TA_1:
                    infObject = new M_SP_TA_1_infObj();
                    break;
                case ASDUTypes.M_SP_TB_1:
                    infObject = new M_SP_TB_1_infObj();
                    break;
                case ASDUTypes.M_DP_NA_1:
                    infObject = new M_DP_NA_1_infObj();
                    break;
                case ASDUTypes.M_DP_TA_1:
                    infObject = new M_DP_TA_1_infObj();
                    break;
                case ASDUTypes.M_DP_TB_1:
                    infObject = new M_DP_TB_1_infObj();
                    break;
                case ASDUTypes.M_ST_NA_1:
                    infObject = new M_ST_NA_1_infObj();
                    break;
                case ASDUTypes.M_ST_TA_1:
                    infObject = new M_ST_TA_1_infObj();
                    break;
                case ASDUTypes.M_ST_TB_1:
                    infObject = new M_ST_TB_1_infObj();
                    break;
                case ASDUTypes.M_BO_NA_1:
                    infObject = new M_BO_NA_1_infObj();
                    break;
                case ASDUTypes.M_BO_TA_1:
                    infObject = new M_BO_TA_1_infObj();
                    break;
                case ASDUTypes.M_BO_TB_1:
                    infObject = new M_BO_TB_1_infObj();
                    break;
                case ASDUTypes.M_ME_NA_1:
                    infObject = new M_ME_NA_1_infObj();
                    break;
                case ASDUTypes.M_ME_TA_1:
                    infObject = new M_ME_TA_1_infObj();
                    break;
                case ASDUTypes.M_ME_TD_1:
                    infObject = new M_ME_TD_1_infObj();
                    break;
                case ASDUTypes.M_ME_NB_1:
                    infObject = new M_ME_NB_1_infObj();
                    break;
                case ASDUTypes.M_ME_TB_1:
                    infObject = new M_ME_TB_1_infObj();
                    break;
                case ASDUTypes.M_ME_TE_1:
                    infObject = new M_ME_TE_1_infObj();
                    break;
                case ASDUTypes.M_ME_NC_1:
                    infObject = new M_ME_NC_1_infObj();
                    break;
                case ASDUTypes.M_ME_TC_1:
                    infObject = new M_ME_TC_1_infObj();
                    break;
                case ASDUTypes.M_ME_TF_1:
                    infObject = new M_ME_TF_1_infObj();
                    break;
                case ASDUTypes.M_IT_NA_1:
                    infObject = new M_IT_NA_1_infObj();
                    break;
                case ASDUTypes.M_IT_NC_1:
                    infObject = new M_IT_NC_1_infObj();
                    break;
                case ASDUTypes.M_IT_TB_1:
                    infObject = new M_IT_TB_1_infObj();
                    break;


                // These three types have no class here, so they clear the inner object like the
                // default case.
                case ASDUTypes.M_EP_TD_1:
                case ASDUTypes.M_EP_TE_1:
                case ASDUTypes.M_EP_TF_1: 
                    Init();
                    break;
                #endregion 
                #region parameter
                case ASDUTypes.P_ME_NC_1:
                    infObject = new P_ME_NC_1_infObj();
                    break;
                case ASDUTypes.P_ME_NA_1:
                    infObject = new P_ME_NA_1_infObj();
                    break;
                case ASDUTypes.P_ME_NB_1:
                    infObject = new P_ME_NB_1_infObj();
                    break; 
                #endregion
                #region command
                // Single and double commands are cleared like unknown types, so a job of these
                // types gets no inner object.
                case ASDUTypes.C_SC_NA_1:
                    //not handled
                    Init();
                    break;
                case ASDUTypes.C_DC_NA_1:
                    //not handled
                    Init();
                    break;
                case ASDUTypes.C_RC_NA_1:
                    infObject = new C_RC_NA_1_infObj();
                    break;
                case ASDUTypes.C_IC_NA_1:
                    infObject = new C_IC_NA_1_infObj();
                    break;
                case ASDUTypes.C_CI_NA_1:
                    infObject = new C_CI_NA_1_infObj();
                    break;
                case ASDUTypes.C_CS_NA_1:
                    infObject = new C_CS_NA_1_infObj();
                    break;
                #endregion
                default:
                    Init();
                    break;
            }
        }

        /// <summary>
        /// Initialize Information Object
        /// </summary>
        /// <param name="type">Type to use for the infromationobject</param>
        /// <param name="TimeTag">Timestamp to set for the information object</param>
        public void Init(ASDUTypes type, TimeSpan TimeTag) {
            // Each monitoring family maps all three of its variants to the class that takes a
            // TimeSpan tag; for example, M_SP_NA_1, M_SP_TA_1 and M_SP_TB_1 all become
            // M_SP_TA_1_infObj(TimeTag).
            switch (type) {
                #region monitor direction
                case ASDUTypes.M_SP_NA_1:
                case ASDUTypes.M_SP_TA_1:
                case ASDUTypes.M_SP_TB_1:
                    infObject = new M_SP_TA_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_DP_NA_1:
                case ASDUTypes.M_DP_TA_1:
                case ASDUTypes.M_DP_TB_1:
                    infObject = new M_DP_TA_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_ST_NA_1:
                case ASDUTypes.M_ST_TA_1:
                case ASDUTypes.M_ST_TB_1:
                    infObject = new M_ST_TA_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_BO_NA_1:
                case ASDUTypes.M_BO_TA_1:
                case ASDUTypes.M_BO_TB_1:
                    infObject = new M_BO_TA_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_ME_NA_1:
                case ASDUTypes.M_ME_TA_1:
                case ASDUTypes.M_ME_TD_1:
                    infObject = new M_ME_TA_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_ME_NB_1:
                case ASDUTypes.M_ME_TB_1:
                case ASDUTypes.M_ME_TE_1:
                    infObject = new M_ME_TB_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_ME_NC_1:
                case ASDUTypes.M_ME_TC_1:
                case ASDUTypes.M_ME_TF_1:
                    // The short-float family is mapped to the TC class, in the same way that the
                    // integrated totals are mapped to the NC class below.
                    infObject = new M_ME_TC_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_IT_NA_1:
                case ASDUTypes.M_IT_NC_1:
                case ASDUTypes.M_IT_TB_1:
                    infObject = new M_IT_NC_1_infObj(TimeTag);
                    break;
                #endregion
                   
                // Types outside these families get no TimeSpan tag and go through the untimed
                // mapping, so a parameter or command type still gets its class.
                default:
                    Init(type);
                    break;
            }
        }
        /// <summary>
        /// Initialize Information Object
        /// </summary>
        /// <param name="type">Type to use for the infromationobject</param>
        /// <param name="TimeTag">Timestamp to set for the information object</param>
        public void Init(ASDUTypes type, DateTime TimeTag) {
            // Every variant of a family maps to its long-timestamp class (TB, TD, TE or TF),
            // whichever variant was asked for.
            switch (type) {
                #region monitor direction
                case ASDUTypes.M_SP_NA_1:
                case ASDUTypes.M_SP_TA_1:
                case ASDUTypes.M_SP_TB_1:
                    // The single-point, double-point, step-position and bitstring classes are
                    // built with their parameterless constructors here, while the measured-value
                    // and totals classes receive TimeTag.
                    infObject = new M_SP_TB_1_infObj();
                    break;
                case ASDUTypes.M_DP_NA_1:
                case ASDUTypes.M_DP_TA_1:
                case ASDUTypes.M_DP_TB_1:
                    infObject = new M_DP_TB_1_infObj();
                    break;
                case ASDUTypes.M_ST_NA_1:
                case ASDUTypes.M_ST_TA_1:
                case ASDUTypes.M_ST_TB_1:
                    infObject = new M_ST_TB_1_infObj();
                    break;
                case ASDUTypes.M_BO_NA_1:
                case ASDUTypes.M_BO_TA_1:
                case ASDUTypes.M_BO_TB_1:
                    infObject = new M_BO_TB_1_infObj();
                    break;
                case ASDUTypes.M_ME_NA_1:
                case ASDUTypes.M_ME_TA_1:
                case ASDUTypes.M_ME_TD_1:
                    infObject = new M_ME_TD_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_ME_NB_1:
                case ASDUTypes.M_ME_TB_1:
                case ASDUTypes.M_ME_TE_1:
                    infObject = new M_ME_TE_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_ME_NC_1:
                case ASDUTypes.M_ME_TC_1:
                case ASDUTypes.M_ME_TF_1:
                    infObject = new M_ME_TF_1_infObj(TimeTag);
                    break;
                case ASDUTypes.M_IT_NA_1:
                case ASDUTypes.M_IT_NC_1:
                case ASDUTypes.M_IT_TB_1:
                    infObject = new M_IT_TB_1_infObj(TimeTag);
                    break;
                #endregion
             
                // Non-monitoring types fall back to Init(type) and ignore TimeTag.
                default:
                    Init(type);
                    break;
            }
        }

        public override ASDUTypes Type() {
            // These getters return a neutral value when there is no inner object: invalid, an
            // empty array, default(DateTime) (DateTime.MinValue) or quality 0.
            return (infObject != null) ? infObject.Type() : ASDUTypes.invalid;
        }

        public override ASDUTypes basicType() {
            return (infObject != null) ? infObject.basicType() : ASDUTypes.invalid;
        }

        public override byte[] getValue() {
            return (infObject != null) ? infObject.getValue() : new byte[0];
        }

        public override void setValue(byte[] DataArray) {
            // Unlike the getters above, this has no null check, so Init must have produced an
            // inner object first.
            infObject.setValue(DataArray);
        }

        public override DateTime getTimestamp() {
            return (infObject != null) ? infObject.getTimestamp() : new DateTime();
        }

        public override byte getQuality() {
            return (infObject != null) ? infObject.getQuality() : (byte)0;
        }

        public override byte[] Pack() {
            // An empty wrapper contributes no bytes at all; it does not write even the address.
            if (infObject == null)
                return new byte[0];

            List<byte> l = new List<byte>();
            // With SQ false and address 0x000102, the output starts [0x02, 0x01, 0x00], followed
            // by the inner element's packed bytes.
            if (!SQ)
                l.AddRange(_informationAddress);

            l.AddRange(infObject.Pack());

            return l.ToArray();
        }

        public override void Expand(ref byte[] DataArray, ref int Offset) {
            // Type() is invalid whenever infObject is null, so this returns only when there is no
            // inner object and leaves Offset unchanged.
            if (infObject == null && Type() == ASDUTypes.invalid)
                return;

            // Replaces the address array with the three bytes read at Offset; the inner Expand
            // then continues from Offset as that read left it, so the byte order matches Pack.
            if(!SQ)
                _informationAddress = BufferExpand.toArray(ref DataArray, ref Offset, 3);

            infObject.Expand(ref DataArray, ref Offset);
        }

        public override void initJobData(IEC60870_5_104CommJob job) {
            // Forwards the job to the inner object, which must exist, as in the job constructor.
            infObject.initJobData(job);
        }

    }
}
