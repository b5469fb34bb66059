/*
 * Holds the six-byte header of an IEC 60870-5-104 frame: a start byte, a length byte and two
 * 16-bit control fields. The length byte counts the four control bytes plus the ASDU, so
 * AsduLength adds or removes 4. The flag properties read and rewrite single bits in the first
 * control field. The sequence numbers sit one or two bits up, depending on the frame format bits.
 * Pack writes the fields in order and Expand reads them back in the same order, so the two must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using MSZ;

namespace IEC60870_5_104
{
    /// <summary>
    /// Rappresenta l'APCI (Application Protocol Control Information)
    /// </summary>
    public class APCI
    {
        #region Public Fields

        /// <summary>
        /// Rappresenta il dato che segna l'inizio di un'APCI
        /// </summary>
        public const byte START = 104;
        /// <summary>
        /// Rappresenta la dimensione dell'APCI
        /// </summary>
        public const byte Size = 6;

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Init sets this to START, but Expand stores whatever byte it reads from the buffer.
        /// </summary>
        private byte startByte;

        /// <summary>
        /// Counts the four control bytes plus the ASDU, so 4 means no ASDU follows.
        /// </summary>
        private byte apduLength;

        private ushort controlSend;

        private ushort controlReceive;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Inizializza l'istanza dell'APCI
        /// </summary>
        public APCI()
        {
            Init();
        }

        /// <summary>
        /// Inizializza l'istanza dell'APCI partendo dall'array di byte in ingresso
        /// </summary>
        public APCI(ref byte[] DataArray, ref int Offset)
        {
            Expand(ref DataArray, ref Offset);
        }

        #endregion Public Constructors

        #region Public Properties

        public byte start => startByte;

        /// <summary>
        /// La lunghezza dell'ASDU di questa struttura
        /// </summary>
        public byte AsduLength
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Example: a parsed length byte of 14 gives an ASDU length of 10.
                return (byte)(apduLength - 4);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                apduLength = (byte)(value + 4);
            }
        }

        /// <summary>
        /// Rappresenta il numero di sequenza da includere nel frame trasmesso
        /// </summary>
        public ushort SendSequenceNumber
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if ((controlSend & 1) != 0)
                    return (ushort)(controlSend >> 2);

                return (ushort)(controlSend >> 1);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                controlSend = (ushort)(value << 1);
            }
        }

        public ushort ReceiveSequenceNumber
        {
            get
            {
                // Drops bit 0 of the receive field; a field of 10 reads as 5.
                return (ushort)(controlReceive >> 1);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                controlReceive = (ushort)(value << 1);
                return;
            }
        }

        public Control CONTROL
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // Only the low byte of the field is turned into a Control value.
                return (Control)(byte)controlSend;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Replaces the whole field with the code, so earlier flags, format bits and the
                // high byte are all cleared.
                controlSend = (byte)value;
            }
        }

        public CFFormats CFFormat
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if ((controlSend & 1) == 0)
                    return CFFormats.I;

                return (CFFormats)(controlSend & 3);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (((byte)value & 1) == 0)
                {
                    // The 254 mask is an int, so besides clearing bit 0 it also clears bits 8 to
                    // 15.
                    controlSend &= 254;
                    return;
                }

                // Keeps bits 2 to 7, replaces the two format bits and drops the high byte.
                // Example: controlSend 0x44 with a format value of 3 gives 0x47.
                controlSend = (byte)((controlSend & 252) + (byte)value);
            }
        }

        public bool TESTFR_con
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return (controlSend & 128) == 128;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Every flag setter here follows one pattern: the flag is shifted into its bit and
                // added to the field masked without that bit. The mask also clears bits 8 to 15.
                controlSend = (byte)((Convert.ToByte(value) << 7) + (controlSend & 127));
            }
        }

        public bool TESTFR_act
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return (controlSend & 64) == 64;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                controlSend = (byte)((Convert.ToByte(value) << 6) + (controlSend & 191));
            }
        }

        public bool STOPDT_con
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return (controlSend & 32) == 32;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                controlSend = (ushort)((Convert.ToByte(value) << 5) + (controlSend & 223));
                return;
            }
        }

        public bool STOPDT_act
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return (controlSend & 16) == 16;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                controlSend = (ushort)((Convert.ToByte(value) << 4) + (controlSend & 239));
                return;
            }
        }

        public bool STARTDT_con
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return (controlSend & 8) == 8;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                controlSend = (ushort)((Convert.ToByte(value) << 3) + (controlSend & 247));
                return;
            }
        }

        public bool STARTDT_act
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return (controlSend & 4) == 4;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                controlSend = (ushort)((Convert.ToByte(value) << 2) + (controlSend & 251));
                return;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Reinizializza l'istanza della APCI
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Init()
        {
            startByte = START;
            apduLength = 4;
            controlSend = 0;
            controlReceive = 0;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public byte[] Pack()
        {
            List<byte> ret = new List<byte>()
            {
                start,
                apduLength,
            };

            // BitConverter uses the host byte order, so on little-endian hosts the low byte of
            // each control field goes first.
            ret.AddRange(BitConverter.GetBytes(controlSend));
            ret.AddRange(BitConverter.GetBytes(controlReceive));

            return ret.ToArray();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            // Reads the fields in the same order Pack writes them.
            startByte = BufferExpand.toByte(ref DataArray, ref Offset);
            apduLength = BufferExpand.toByte(ref DataArray, ref Offset);

            controlSend = BufferExpand.toUInt16(ref DataArray, ref Offset);
            controlReceive = BufferExpand.toUInt16(ref DataArray, ref Offset);
        }

        #endregion Public Methods
    }
}
