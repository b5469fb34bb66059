/*
 * Holds the data unit identifier header of an IEC 60870-5-104 ASDU and converts it to and from
 * bytes. The type identification is stored as an untimed base type plus a timestamp flag. TypeId
 * rebuilds the time-tagged form from those two values, and ControlDirectionId maps it to a command
 * type, which is what Pack writes first. Expand reads the same field order from a buffer,
 * advancing Offset, and splits the incoming id back into base type and flag through
 * converTypeIdBase. Two bytes are bit-packed, and their properties mask so that setting one
 * sub-field keeps the others.
 */
using System;
using System.Collections.Generic;

using ProtocolCodec;

namespace IEC60870_5_104
{
    public class UnitId : ProtocolBase.ProtocolElement, IPackable
    {
        /// <summary>
        /// Untimed base form of the type identification; the time-tagged form is derived on demand
        /// from this and timestamp rather than stored.
        /// </summary>
        private ASDUTypes typeIdBase;
        /// <summary>
        /// Bit 7 is the SQ flag and bits 0-6 the element count, accessed through SQ and Number.
        /// </summary>
        private Byte variableStructure;
        /// <summary>
        /// Bit 7 is T, bit 6 is PN and bits 0-5 the cause code.
        /// </summary>
        private Byte causeOfTransmission;
        private Byte originatorAddress;
        private UInt16 commonAddress;
        /// <summary>
        /// Selects the time-tagged variant of typeIdBase when TypeId or ControlDirectionId is
        /// computed.
        /// </summary>
        private Boolean timestamp;

        public UnitId()
        {
            Init();
        }

        public ASDUTypes TypeIdBase
        {
            get
            {
                return typeIdBase;
            }

            set
            {
                typeIdBase = value;
            }
        }

        public Boolean Timestamp
        {
            get
            {
                return timestamp;
            }

            set
            {
                timestamp = value;
            }
        }

        /// <summary>
        /// This is the value Pack writes as the first header byte, not TypeId.
        /// </summary>
        public ASDUTypes ControlDirectionId
        {
            get
            {
                return ControlDirection(this.typeIdBase, this.timestamp);
            }
        }

        public ASDUTypes TypeId
        {
            get
            {
                return TypeIdComp(this.typeIdBase, this.timestamp);
            }
        }

        /// <summary>
        /// With timestamp set, base monitoring types map to their time-tagged variant, e.g.
        /// M_ME_NA_1 becomes M_ME_TD_1. Any other type, including TA forms already carrying time,
        /// passes through unchanged, and with timestamp clear the input is returned as is.
        /// </summary>
        public static ASDUTypes TypeIdComp(ASDUTypes Type, Boolean timestamp)
        {
            if (timestamp)
            {
                switch (Type)
                {
                    case ASDUTypes.M_SP_NA_1:
                        return ASDUTypes.M_SP_TB_1;
                    case ASDUTypes.M_DP_NA_1:
                        return ASDUTypes.M_DP_TB_1;
                    case ASDUTypes.M_ST_NA_1:
                        return ASDUTypes.M_ST_TB_1;
                    case ASDUTypes.M_BO_NA_1:
                        return ASDUTypes.M_BO_TB_1;
                    case ASDUTypes.M_ME_NA_1:
                        return ASDUTypes.M_ME_TD_1;
                    case ASDUTypes.M_ME_NB_1:
                        return ASDUTypes.M_ME_TE_1;
                    case ASDUTypes.M_ME_NC_1:
                        return ASDUTypes.M_ME_TF_1;
                    case ASDUTypes.M_IT_NA_1:
                        return ASDUTypes.M_IT_TB_1;
                    case ASDUTypes.M_SP_TA_1:
                    case ASDUTypes.M_DP_TA_1:
                    case ASDUTypes.M_ST_TA_1:
                    case ASDUTypes.M_BO_TA_1:
                    case ASDUTypes.M_ME_TA_1:
                    case ASDUTypes.M_ME_TB_1:
                    case ASDUTypes.M_ME_TC_1:
                    default:
                        return Type;
                }
            }
            return Type;
        }

        /// <summary>
        /// The timestamp is applied first so that untimed and timed monitoring types reach matching
        /// commands, e.g. M_ST_NA_1 with timestamp true becomes M_ST_TB_1 and then C_RC_TA_1. Types
        /// without a case, such as integrated totals, return the Type argument as passed, not its
        /// time-tagged form.
        /// </summary>
        public static ASDUTypes ControlDirection(ASDUTypes Type, Boolean timestamp)
        {
            switch (TypeIdComp(Type, timestamp))
            {
                case ASDUTypes.M_SP_NA_1:
                    return ASDUTypes.C_SC_NA_1;
                case ASDUTypes.M_SP_TB_1:
                    return ASDUTypes.C_SC_TA_1;
                case ASDUTypes.M_DP_NA_1:
                    return ASDUTypes.C_DC_NA_1;
                case ASDUTypes.M_DP_TB_1:
                    return ASDUTypes.C_DC_TA_1;
                case ASDUTypes.M_ST_NA_1:
                    return ASDUTypes.C_RC_NA_1;
                case ASDUTypes.M_ST_TB_1:
                    return ASDUTypes.C_RC_TA_1;
                case ASDUTypes.M_ME_NA_1:
                    return ASDUTypes.C_SE_NA_1;
                case ASDUTypes.M_ME_TD_1:
                    return ASDUTypes.C_SE_TA_1;
                case ASDUTypes.M_ME_NB_1:
                    return ASDUTypes.C_SE_NB_1;
                case ASDUTypes.M_ME_TE_1:
                    return ASDUTypes.C_SE_TB_1;
                case ASDUTypes.M_ME_NC_1:
                    return ASDUTypes.C_SE_NC_1;
                case ASDUTypes.M_ME_TF_1:
                    return ASDUTypes.C_SE_TC_1;
                case ASDUTypes.M_BO_NA_1:
                    return ASDUTypes.C_BO_NA_1;
                case ASDUTypes.M_BO_TB_1:
                    return ASDUTypes.C_BO_TA_1;
                case ASDUTypes.M_SP_TA_1:
                case ASDUTypes.M_DP_TA_1:
                case ASDUTypes.M_ST_TA_1:
                case ASDUTypes.M_BO_TA_1:
                case ASDUTypes.M_ME_TA_1:
                case ASDUTypes.M_ME_TB_1:
                default:
                    return Type;
            }
        }

        /// <summary>
        /// Used by Expand to collapse every timed variant of a family onto its base type, so
        /// M_ME_TF_1 and M_ME_TC_1 both give M_ME_NC_1. Ids outside these families, command types
        /// included, come back unchanged and are therefore read as untimed.
        /// </summary>
        public static ASDUTypes converTypeIdBase(ASDUTypes type)
        {
            switch (type)
            {
                case ASDUTypes.M_SP_NA_1:
                case ASDUTypes.M_SP_TB_1:
                case ASDUTypes.M_SP_TA_1:
                    return ASDUTypes.M_SP_NA_1;
                case ASDUTypes.M_DP_NA_1:
                case ASDUTypes.M_DP_TB_1:
                case ASDUTypes.M_DP_TA_1:
                    return ASDUTypes.M_DP_NA_1;
                case ASDUTypes.M_ST_NA_1:
                case ASDUTypes.M_ST_TB_1:
                case ASDUTypes.M_ST_TA_1:
                    return ASDUTypes.M_ST_NA_1;
                case ASDUTypes.M_BO_NA_1:
                case ASDUTypes.M_BO_TB_1:
                case ASDUTypes.M_BO_TA_1:
                    return ASDUTypes.M_BO_NA_1;
                case ASDUTypes.M_ME_NA_1:
                case ASDUTypes.M_ME_TD_1:
                case ASDUTypes.M_ME_TA_1:
                    return ASDUTypes.M_ME_NA_1;
                case ASDUTypes.M_ME_NB_1:
                case ASDUTypes.M_ME_TE_1:
                case ASDUTypes.M_ME_TB_1:
                    return ASDUTypes.M_ME_NB_1;
                case ASDUTypes.M_ME_NC_1:
                case ASDUTypes.M_ME_TF_1:
                case ASDUTypes.M_ME_TC_1:
                    return ASDUTypes.M_ME_NC_1;
                case ASDUTypes.M_IT_NA_1:
                case ASDUTypes.M_IT_TB_1:
                case ASDUTypes.M_IT_NC_1:
                    return ASDUTypes.M_IT_NA_1;
                default:
                    break;
            }
            return type;
        }

        public Byte Number
        {
            get
            {
                // For example, a raw byte 0x85 gives Number 5 with SQ true.
                return (Byte)(variableStructure & 0x7f);
            }

            set
            {
                // Values above 127 keep only their low seven bits (200 becomes 72), and the
                // current SQ bit is preserved.
                this.variableStructure = (Byte)(((Int32)value & 0x7f) | (this.variableStructure & 0x80));
            }
        }

        public Boolean SQ
        {
            get
            {
                return (variableStructure & 0x80) == 0x80;
            }

            set
            {
                // The shifted flag fills only bit 7 and the kept part only bits 0-6, so the
                // addition cannot carry between them.
                this.variableStructure = (Byte)((Convert.ToByte(value) << 7) + (variableStructure & 0x7F));
            }
        }

        public CausesOfTrasmission Cause
        {
            get
            {
                // T and PN are masked off, so a raw byte 0xC3 yields cause 3.
                return (CausesOfTrasmission)(Byte)(this.causeOfTransmission & (int)63);
            }

            set
            {
                // Only the low six bits of the enum value are stored and the existing T and PN
                // bits are kept, so Cause, PN and T can be set in any order.
                causeOfTransmission = (byte)((byte)value & 0x3f | this.causeOfTransmission & 0xc0);
            }
        }

        public Byte CauseRaw
        {
            get
            {
                // Unlike Cause, this returns the whole byte, PN and T bits included.
                return causeOfTransmission;
            }
        }

        public Boolean PN
        {
            get
            {
                return (causeOfTransmission & 0x40) == 0x40;
            }

            set
            {
                // Masking with 0xBF clears only bit 6, keeping T and the cause code intact.
                causeOfTransmission = (Byte)((Convert.ToByte(value) << 6) + (causeOfTransmission & 0xBF));
            }
        }

        public Boolean T
        {
            get
            {
                return (causeOfTransmission & 0x80) == 0x80;
            }

            set
            {
                // Masking with 0x7F keeps PN and the cause code while bit 7 is replaced.
                this.causeOfTransmission = (Byte)((Convert.ToByte(value) << 7) + (this.causeOfTransmission & 0x7f));
            }
        }

        public Byte OrigAdd
        {
            get
            {
                return this.originatorAddress;
            }

            set
            {
                this.originatorAddress = value;
            }
        }

        public UInt16 CommAdd
        {
            get
            {
                return commonAddress;
            }

            set
            {
                commonAddress = value;
            }
        }

        /// <summary>
        /// Puts the header back to the invalid type with all numeric fields zero and no timestamp;
        /// the constructor relies on this for its initial state.
        /// </summary>
        public void Init()
        {
            this.typeIdBase = ASDUTypes.invalid;
            this.variableStructure = (Byte)0;
            this.causeOfTransmission = (Byte)0;
            this.originatorAddress = (Byte)0;
            this.commonAddress = (UInt16)0;
            this.timestamp = false;
        }

        public Byte[] Pack()
        {
            // Order on the wire: type identification, variable structure byte, cause byte,
            // originator address, then the common address.
            List<Byte> ByteArray = new List<Byte>()
            {
                (Byte)ControlDirectionId,
                variableStructure,
                causeOfTransmission,
                originatorAddress
            };
            // BitConverter uses the host's byte order, so the two address bytes come out low byte
            // first only on little-endian machines.
            ByteArray.AddRange(BitConverter.GetBytes(commonAddress));
            return ByteArray.ToArray();
        }

        public void Expand(ref Byte[] DataArray, ref Int32 Offset)
        {
            // Fields are read in the same order Pack writes them, each BufferExpand call moving
            // Offset past what it consumed.
            var id = (ASDUTypes)BufferExpand.toByte(ref DataArray, ref Offset);
            this.typeIdBase = converTypeIdBase(id);
            // The flag is set exactly when converTypeIdBase changed the id: M_DP_TB_1 gives base
            // M_DP_NA_1 and timestamp true. M_DP_TA_1 also sets the flag, after which TypeId
            // reports M_DP_TB_1.
            this.timestamp = id != this.typeIdBase;
            variableStructure = BufferExpand.toByte(ref DataArray, ref Offset);
            causeOfTransmission = BufferExpand.toByte(ref DataArray, ref Offset);
            originatorAddress = BufferExpand.toByte(ref DataArray, ref Offset);
            commonAddress = BufferExpand.toUInt16(ref DataArray, ref Offset);
        }
    }
}
