/*
 * Wraps one frame: an APCI header and, when the format allows one, an ASDU. Pack builds the ASDU
 * first so it can fill in the header length, then writes the header and the ASDU bytes. Expand
 * parses the header and reads an ASDU only for the zero-valued format.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MSZ;

namespace IEC60870_5_104
{
    public class APDU
    {
        #region Private Fields

        private APCI apci;

        private ASDU asdu;

        #endregion Private Fields

        #region Public Constructors

        public APDU()
        {
            Init();
        }

        public APDU(Control cause)
        {
            Init();
            // Sets the control field as a whole, which gives a header-only frame carrying that
            // control code.
            apci.CONTROL = cause;
        }

        public APDU(ASDUTypes type, CausesOfTrasmission cause, bool SQ, bool timestamp = false)
        {
            Init();
            asdu = new ASDU(type, cause, SQ, timestamp);
        }

        public APDU(ref byte[] DataArray, ref int Offset)
        {
            Expand(ref DataArray, ref Offset);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// APCI presente nell'APDU
        /// </summary>
        public APCI Apci
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return apci;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                apci = value;
            }
        }

        public ASDU Asdu
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return asdu;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                asdu = value;
            }
        }

        #endregion Public Properties

        #region Public Methods

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Init()
        {
            apci = new APCI();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public byte[] Pack()
        {
            List<byte> ret = new List<byte>();
            if (asdu != null)
            {
                byte[] asduBytes = asdu.Pack();
                // This must come before apci.Pack so the length byte matches the ASDU. Example: a
                // 10-byte ASDU sets the length byte to 14 and yields 16 bytes in all.
                apci.AsduLength = (byte)asduBytes.Length;
                ret.AddRange(apci.Pack());
                ret.AddRange(asduBytes);
                return ret.ToArray();
            }
            ret.AddRange(apci.Pack());
            return ret.ToArray();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            // Replaces the APCI with a fresh one before reading into it.
            Init();
            apci.Expand(ref DataArray, ref Offset);
            // An ASDU is read only when CFFormat has the enum's zero value. Any other format ends
            // the frame after the six header bytes.
            if (apci.CFFormat != 0)
            {
                return;
            }
            asdu = new ASDU();
            asdu.Expand(ref DataArray, ref Offset);
        }

        #endregion Public Methods
    }
}
