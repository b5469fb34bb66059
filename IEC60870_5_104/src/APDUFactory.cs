/*
 * Static helpers that build frames ready to send. The control-code helpers produce header-only
 * frames through the APDU(Control) constructor, and SType sets only the format bits. The command
 * helpers create an activation ASDU with SQ off and add one information object, which also raises
 * the ASDU's object count.
 */
using System.Runtime.CompilerServices;

namespace IEC60870_5_104
{
    public abstract class APDUFactory
    {
        #region Public Methods

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU StartDT()
        {
            return new APDU(Control.STARTDTACT);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU StartDTConf()
        {
            return new APDU(Control.STARTDTCON);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU Test()
        {
            return new APDU(Control.TESTFRACT);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU TestConf()
        {
            return new APDU(Control.TESTFRCON);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU StopDT()
        {
            return new APDU(Control.STOPDTACT);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU StopDTconf()
        {
            return new APDU(Control.STOPDTCON);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU Supervisory()
        {
            return new APDU(Control.SUPERVISORY);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU SType()
        {
            // The nested initializer sets CFFormat through the Apci getter on the APCI that Init
            // created; no new APCI is assigned.
            return new APDU()
            {
                Apci =
                {
                        CFFormat = CFFormats.S,
                }
            };
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU ClockSync()
        {
            // SQ is off and there is no timestamp; the Add below raises the ASDU object count from
            // 0 to 1.
            APDU ret = new APDU(ASDUTypes.C_CS_NA_1, CausesOfTrasmission.activation, false, false);
            iecInfoObj obj = new iecInfoObj(new C_CS_NA_1_infObj());
            ret.Asdu.Add(obj);
            return ret;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU GeneralInterrogation(CausesOfTrasmission QOI)
        {
            APDU ret = new APDU(ASDUTypes.C_IC_NA_1, CausesOfTrasmission.activation, false, false);
            // The QOI value goes to the information object and is not used as the ASDU cause,
            // which stays activation.
            iecInfoObj obj = new iecInfoObj(new C_IC_NA_1_infObj(QOI));
            ret.Asdu.Add(obj);
            return ret;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU CounterInterrogation(QCCRequests Request, QCCFreezes Freeze)
        {
            APDU ret = new APDU(ASDUTypes.C_CI_NA_1, CausesOfTrasmission.activation, false, false);
            iecInfoObj obj = new iecInfoObj(new C_CI_NA_1_infObj(Request, Freeze));
            ret.Asdu.Add(obj);
            return ret;
        }

        /// <summary>
        /// Creates an APDU for a confirmed write job
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static APDU confirmedWriteJob(IEC60870_5_104CommJob job)
        {
            // The job's ASDU type is cast straight to ASDUTypes, and its WriteTimeStamp picks the
            // timestamp flag.
            APDU ret = new APDU((ASDUTypes)job.ASDUType, CausesOfTrasmission.activation, false, job.WriteTimeStamp);
            // With SQ off, ASDU.Pack does not write these address bytes, and the ASDU getter
            // returns the first object's address. The object's own address, set below, is
            // therefore the one the ASDU reports.
            ret.Asdu.informationAddress = job.StartAddCtrl;
            iecInfoObj obj = new iecInfoObj(job);
            obj.informationAddress = job.StartAddCtrl;
            ret.Asdu.Add(obj);
            return ret;
        }

        #endregion Public Methods
    }
}
