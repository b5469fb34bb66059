/*
 * Classifies received IEC 60870-5-104 frames with stateless static predicates. Some tests read
 * only the APCI control field or frame format, while the rest read the ASDU's type, cause of
 * transmission, negative-confirmation flag or common address. Type-specific confirmation and
 * termination checks first match the type identification and then hand off to isConfirmation or
 * isEnd. ASDUSpontaneousInputTypes filters on cause and then hands off to ASDUInputTypes. Every
 * ASDU-based check returns false instead of throwing when the frame carries no ASDU, as with U-
 * and S-format frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IEC60870_5_104
{

    /// <summary>
    /// Declared abstract and holding only static members, so callers use it through the type name
    /// and never through an instance.
    /// </summary>
    public abstract class APDUValidator
    {
        /// <summary>
        /// Reads only the APCI control field, so it works on U-format frames, which carry no ASDU.
        /// </summary>
        public static bool StartDTConf(ref APDU pdu)
        {
            if (pdu.Apci.CONTROL == Control.STARTDTCON)
                return true;
            else
                return false;
        }

        public static bool StartDTAct(ref APDU pdu)
        {
            if (pdu.Apci.CONTROL == Control.STARTDTACT)
                return true;
            else
                return false;
        }

        public static bool TestConf(ref APDU pdu)
        {
            if (pdu.Apci.CONTROL == Control.TESTFRCON)
                return true;
            else
                return false;
        }

        public static bool TestAct(ref APDU pdu)
        {
            if (pdu.Apci.CONTROL == Control.TESTFRACT)
                return true;
            else
                return false;
        }

        /// <summary>
        /// There is no matching STOPDT confirmation test here; only the activation code is
        /// recognised.
        /// </summary>
        public static bool StopDTAct(ref APDU pdu)
        {
            if (pdu.Apci.CONTROL == Control.STOPDTACT)
                return true;
            else
                return false;
        }

        /// <summary>
        /// S-format frames only acknowledge received I-frames and carry no ASDU, so this checks the
        /// frame format rather than a control code.
        /// </summary>
        public static bool SType(ref APDU pdu)
        {
            if (pdu.Apci.CFFormat == CFFormats.S)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks only the cause, so an activation confirmation of any type identification passes.
        /// </summary>
        public static bool isConfirmation(ref ReceiveItem receiveItem)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                return receiveItem.Apdu.Asdu.UnitId.Cause == CausesOfTrasmission.activation_confirmation;
            }

            return false;
        }

        /// <summary>
        /// Like isConfirmation, but matches activation termination, which marks the end of a
        /// command sequence such as an interrogation.
        /// </summary>
        public static bool isEnd(ref ReceiveItem receiveItem)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                return receiveItem.Apdu.Asdu.UnitId.Cause == CausesOfTrasmission.activation_termination;
            }

            return false;
        }

        /// <summary>
        /// Needs both type C_CS_NA_1 and cause activation confirmation; either mismatch gives
        /// false.
        /// </summary>
        public static bool ClockSyncConf(ref ReceiveItem receiveItem)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                if (receiveItem.Apdu.Asdu.UnitId.TypeIdBase == ASDUTypes.C_CS_NA_1)
                {
                    return isConfirmation(ref receiveItem);
                }
            }

            return false;
        }

        /// <summary>
        /// True for a general interrogation command echoed back with cause activation confirmation.
        /// </summary>
        public static bool GeneralInterrogationConf(ref ReceiveItem receiveItem)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                if (receiveItem.Apdu.Asdu.UnitId.TypeIdBase == ASDUTypes.C_IC_NA_1)
                {
                    return isConfirmation(ref receiveItem);
                }
            }

            return false;
        }

        /// <summary>
        /// Same type test as GeneralInterrogationConf, but it needs activation termination, which
        /// follows the interrogated data.
        /// </summary>
        public static bool GeneralInterrogationEnd(ref ReceiveItem receiveItem)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                if (receiveItem.Apdu.Asdu.UnitId.TypeIdBase == ASDUTypes.C_IC_NA_1)
                {
                    return isEnd(ref receiveItem);
                }
            }

            return false;
        }

        /// <summary>
        /// Counter interrogation counterpart of GeneralInterrogationConf, keyed on type C_CI_NA_1.
        /// </summary>
        public static bool CountelInterrogationConf(ref ReceiveItem receiveItem)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                if (receiveItem.Apdu.Asdu.UnitId.TypeIdBase == ASDUTypes.C_CI_NA_1)
                {
                    return isConfirmation(ref receiveItem);                    
                }
            }

            return false;
        }

        public static bool CountelInterrogationEnd(ref ReceiveItem receiveItem)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                if (receiveItem.Apdu.Asdu.UnitId.TypeIdBase == ASDUTypes.C_CI_NA_1)
                {
                    return isEnd(ref receiveItem);                    
                }
            }

            return false;
        }

        /// <summary>
        /// The out list is always a new list, even when the result is false, so callers need no
        /// null check. For example, an M_ME_NC_1 ASDU holding three objects yields a list of three
        /// and true, while the same type with no objects yields an empty list and false. Any type
        /// not listed, such as a command type, yields false.
        /// </summary>
        public static bool ASDUInputTypes(ref APDU pdu, out List<iecInfoObj> InfoObjList)
        {
            InfoObjList = new List<iecInfoObj>();

            if (null != pdu.Asdu)
            {
                switch (pdu.Asdu.UnitId.TypeIdBase)
                {
                    case ASDUTypes.M_SP_NA_1:
                    case ASDUTypes.M_SP_TA_1:
                    case ASDUTypes.M_DP_NA_1:
                    case ASDUTypes.M_DP_TA_1:
                    case ASDUTypes.M_ST_NA_1:
                    case ASDUTypes.M_ST_TA_1:
                    case ASDUTypes.M_BO_NA_1:
                    case ASDUTypes.M_BO_TA_1:
                    case ASDUTypes.M_ME_NA_1:
                    case ASDUTypes.M_ME_TA_1:
                    case ASDUTypes.M_ME_NB_1:
                    case ASDUTypes.M_ME_TB_1:
                    case ASDUTypes.M_ME_NC_1:
                    case ASDUTypes.M_ME_TC_1:
                    case ASDUTypes.M_IT_NA_1:
                        {
                            // AddRange copies the object references into the new list, so later
                            // changes to the list do not alter ObjList.
                            InfoObjList.AddRange(pdu.Asdu.ObjList);
                            return InfoObjList.Count() != 0;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// The cause is tested before the type. A spontaneous M_SP_NA_1 ASDU returns true with its
        /// objects, while an M_SP_NA_1 ASDU with cause activation confirmation returns false with
        /// an empty list.
        /// </summary>
        public static bool ASDUSpontaneousInputTypes(ref APDU pdu, out List<iecInfoObj> InfoObjList)
        {
            InfoObjList = new List<iecInfoObj>();

            if (null != pdu.Asdu)
            {
                switch (pdu.Asdu.UnitId.Cause)
                {
                    case CausesOfTrasmission.interrogated_by_station_interrogation:
                    case CausesOfTrasmission.spontaneous:
                    case CausesOfTrasmission.requested_by_general_counter_request:
                    case CausesOfTrasmission.periodic_cyclic:
                        {
                            // The nested call reassigns the out list, replacing the empty one
                            // created above.
                            return ASDUInputTypes(ref pdu, out InfoObjList);
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// The expected type comes from UnitId.ControlDirection, applied to the job's ASDUType and
        /// WriteTimeStamp. The reply must match that type and also carry cause activation
        /// confirmation.
        /// </summary>
        public static bool isWriteResponse(ref ReceiveItem receiveItem, IEC60870_5_104CommJob job)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                if (receiveItem.Apdu.Asdu.UnitId.TypeIdBase == UnitId.ControlDirection((ASDUTypes) job.ASDUType, job.WriteTimeStamp))
                {
                    return isConfirmation(ref receiveItem);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false with error left as NO_ERROR when there is no ASDU or no error condition.
        /// </summary>
        public static bool GetError(ref ReceiveItem receiveItem, out IEC60870_5_104ErrorCodes error)
        {
            error = IEC60870_5_104ErrorCodes.NO_ERROR;            

            if (null != receiveItem.Apdu.Asdu)
            {
                // The four unknown causes are checked before the P/N flag, so an ASDU that has
                // both reports the specific cause and not cause_of_transmission_pn.
                switch (receiveItem.Apdu.Asdu.UnitId.Cause)
                {
                    case CausesOfTrasmission.unknown_type_identification:
                        {
                            error = IEC60870_5_104ErrorCodes.unknown_type_identification;
                            return true;
                        }
                    case CausesOfTrasmission.unknown_cause_of_transmission:
                        {
                            error = IEC60870_5_104ErrorCodes.unknown_cause_of_transmission;
                            return true;
                        }
                    case CausesOfTrasmission.unknown_common_address_of_ASDU:
                        {
                            error = IEC60870_5_104ErrorCodes.unknown_common_address_of_ASDU;
                            return true;
                        }
                    case CausesOfTrasmission.unknown_information_object_address:
                        {
                            error = IEC60870_5_104ErrorCodes.unknown_information_object_address;
                            return true;
                        }
                }

                // Catches a negative confirmation that carries any other cause.
                if (receiveItem.Apdu.Asdu.CauseOfTransmissionPN)
                {
                    error = IEC60870_5_104ErrorCodes.cause_of_transmission_pn;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when no ASDU is present, because there is then no address to compare.
        /// </summary>
        public static bool TestCommonAddress(ref ReceiveItem receiveItem, UInt16 CommonAddress)
        {
            if (null != receiveItem.Apdu.Asdu)
            {
                return CommonAddress == receiveItem.Apdu.Asdu.UnitId.CommAdd;
            }

            return false;
        }
    }
}
