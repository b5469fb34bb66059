using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MSZ;

namespace IEC60870_5_104
{
    /// <summary>
    /// L'ASDU (ApplicationServiceDataUnit) del protocollo 104
    /// </summary>
    public class ASDU
    {
        #region Private Fields

        private UnitId unitId;

        private List<iecInfoObj> objList;

        private byte[] addressBytes;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Inizializza l'istanza della classe ASDU
        /// </summary>
        public ASDU()
        {
            addressBytes = new byte[3];
            Init();
        }

        /// <summary>
        /// Inizializza una nuova istanza della classe ASDU con il tipo, la causa di trasmissione, SQ e timestamp indicati
        /// </summary>
        public ASDU(ASDUTypes type, CausesOfTrasmission cause, bool SQ, bool timestamp)
        {
            addressBytes = new byte[3];
            Init();
            // These setters run after Init so they fill the fresh UnitId; the object count starts
            // from Init and is raised by Add.
            unitId.SQ = SQ;
            unitId.Cause = cause;
            unitId.TypeIdBase = type;
            unitId.Timestamp = timestamp;
        }

        /// <summary>
        /// Inizializza l'istanza della classe ASDU in base ai dati contenuti nell'array e ne fa l'espansione
        /// </summary>
        /// <param name="DataArray">Array di dati che contiene l'ASDU</param>
        /// <param name="Offset">Offset per l'espansione</param>
        public ASDU(ref byte[] DataArray, ref int Offset)
        {
            addressBytes = new byte[3];
            Init();
            Expand(ref DataArray, ref Offset);
        }

        #endregion Public Constructors

        #region Public Properties

        public UnitId UnitId
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return unitId;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                unitId = value;
            }
        }

        public uint informationAddress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // With SQ set the address is a single shared value for the whole ASDU; otherwise
                // each object carries its own and the first one is reported, or 0 if there are
                // none.
                if (unitId.SQ)
                {
                    return BufferExpand.toUInt32(addressBytes);
                }
                if (objList.Count() <= 0)
                {
                    return 0u;
                }
                return objList[0].informationAddress;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Only the low three bytes are kept, so addresses above 0xFFFFFF are truncated;
                // e.g. 0x01020304 stores 04 03 02.
                addressBytes[0] = (byte)((int)value & 0xFF);
                addressBytes[1] = (byte)((value >> 8) & 0xFF);
                addressBytes[2] = (byte)((value >> 16) & 0xFF);
                return;
            }
        }

        /// <summary>
        /// Indica se l'ASDU è stata analizzata in modo affermativo o negativo
        /// </summary>
        public bool CauseOfTransmissionPN
        {
            get
            {
                // Bit 0x40 of the raw cause byte is the negative-confirm flag, so true here means
                // the set P/N bit.
                if ((unitId.CauseRaw & 0x40) == 64)
                {
                    return true;
                }
                return false;
            }
        }

        public List<iecInfoObj> ObjList => objList;

        #endregion Public Properties

        #region Public Methods

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Add(iecInfoObj Obj)
        {
            objList.Add(Obj);
            // Keeps the object count in the unit identifier equal to the list size; adding
            // directly to ObjList bypasses this.
            unitId.Number++;
        }

        /// <summary>
        /// Reinizializza l'istanza dell'ASDU
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Init()
        {
            unitId = new UnitId();
            objList = new List<iecInfoObj>();
        }

        /// <summary>
        /// Ritorna l'array di dati contenuto nella struttura ASDU
        /// </summary>
        /// <returns>Rappresentazione sottoforma di array di dati della classe</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public byte[] Pack()
        {
            List<byte> ret = new List<byte>();
            ret.AddRange(unitId.Pack());
            if (unitId.SQ)
            {
                // In SQ mode the three-byte address is written once before the objects, which then
                // omit their own addresses.
                ret.AddRange(addressBytes);
            }
            foreach (iecInfoObj s in objList)
            {
                // Every object is forced to the ASDU's SQ mode before packing so its layout
                // matches the header.
                s.SQ = unitId.SQ;
                ret.AddRange(s.Pack());
            }
            return ret.ToArray();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            unitId.Expand(ref DataArray, ref Offset);
            uint address = 0u;
            if (unitId.SQ)
            {
                addressBytes = BufferExpand.toArray(ref DataArray, ref Offset, 3u);
                address = BufferExpand.toUInt32(addressBytes);
            }
            // Stops early when the buffer runs out, so a truncated frame yields fewer objects than
            // the declared number.
            for (byte i = 0; i < unitId.Number && DataArray != null && Offset < DataArray.Length; i = (byte)(i + 1))
            {
                iecInfoObj obj = new iecInfoObj(unitId.TypeId);
                obj.SQ = unitId.SQ;
                obj.Expand(ref DataArray, ref Offset);
                if (unitId.SQ)
                {
                    // In SQ mode objects get consecutive addresses from the shared start; e.g.
                    // start 100 with three objects gives 100, 101, 102.
                    obj.informationAddress = address++;
                }
                objList.Add(obj);
            }
        }

        #endregion Public Methods
    }
}
