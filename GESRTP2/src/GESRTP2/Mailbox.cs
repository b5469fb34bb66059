/*
 * Builds and parses a mailbox frame that travels as a byte array. Callers set fields, usually
 * through Init, then fill Data and the shared SMSelect or SMSelectWrite object, then call Pack.
 * Pack writes a fixed header, an extended header only for InitialRequestTB traffic, the counts, a
 * request code and optional selection bytes, then pads the frame to 32 bytes. Expand reads a frame
 * from an offset into the same fields, but after the counts it reads version and data bytes
 * instead of a request code, then passes the rest to the piggy-backed status object. Multi-byte
 * fields use BitConverter, so they follow the host's byte order.
 */
using Expansion;
using Packing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GESRTP2
{
    /// <summary>
    /// The status and selection objects are created once per Mailbox and handed out by reference,
    /// so edits made through their getters appear in the next Pack.
    /// </summary>
    public class Mailbox : IPackable, IExpandable
    {
        /// <summary>
        /// Kept at exactly five bytes, so Pack always emits a five-byte prefix and Expand copies
        /// exactly five bytes into it.
        /// </summary>
        private byte[] Mailbox_ByteArray = new byte[5];
        private byte _Misc;
        private byte _Seq;
        private TrafficTypes _Typ;
        private uint _Source;
        private uint _Dest;
        /// <summary>
        /// Pack and Expand handle these two bytes only for InitialRequestTB frames, between Dest
        /// and Buflen.
        /// </summary>
        private byte[] MbuIntern1_Array = new byte[2];
        private ushort _Buflen;
        private uint _Bufptr;
        private byte _Pkt;
        private byte _Tot;
        private ReqTypes _Req;
        private byte _Maj;
        private byte _Min;
        /// <summary>
        /// Sized by the TrafficType setter, replaced by Pack with the padding it emits, and
        /// replaced by Expand with six received bytes.
        /// </summary>
        private byte[] _Data;
        private PiggyBackedStatus _PBStatus = new PiggyBackedStatus();
        private SmemSelect _SMSelect = new SmemSelect();
        private SmemSelectWrite _SMSelectWrite = new SmemSelectWrite();
        public byte[] MbuIntern
        {
            get
            {
                // Returns the internal array itself, so writing into it changes what Pack emits.
                return Mailbox_ByteArray;
            }
            set
            {
                // A fresh zeroed array makes shorter input zero-filled: a 3-byte value gives its
                // bytes followed by two zeros, and bytes past the fifth are dropped.
                this.Mailbox_ByteArray = new byte[5];
                if (value.Length >= 5)
                {
                    Array.Copy(value, this.Mailbox_ByteArray, 5);

                }
                else
                {
                    Array.Copy(value, this.Mailbox_ByteArray, value.Length);
                }
            }
        }
        public byte Misc
        {
            get
            {
                return _Misc;
            }
            set
            {
                this._Misc = value;
            }
        }
        public byte Seq
        {
            get
            {
                return _Seq;
            }
            set
            {
                this._Seq = value;
            }
        }
        public TrafficTypes TrafficType
        {
            get
            {
                return _Typ;
            }
            set
            {
                // Setting the type discards the Data contents and allocates exactly the padding a
                // frame without selection bytes needs, so Data must be filled after this setter or
                // Init runs.
                if (value == TrafficTypes.InitialRequestTB)
                {
                    this._Data = new byte[5];
                }
                else
                {
                    this._Data = new byte[13];
                }
                this._Typ = value;
            }
        }
        public uint Source
        {
            get
            {
                return _Source;
            }
            set
            {
                this._Source = value;
            }
        }
        public uint Dest
        {
            get
            {
                return _Dest;
            }
            set
            {
                this._Dest = value;
            }
        }
        public byte[] MbuIntern1
        {
            set
            {
                // Same truncate-or-zero-fill rule as MbuIntern, applied to two bytes.
                this.MbuIntern1_Array = new byte[2];
                if (value.Length >= 2)
                {
                    Array.Copy(value, this.MbuIntern1_Array, 2);
                }
                else
                {
                    Array.Copy(value, this.MbuIntern1_Array, value.Length);
                }
            }
        }
        /// <summary>
        /// Only InitialRequestTB frames pack this value; Init stores the write length here.
        /// </summary>
        public ushort Buflen
        {
            set
            {
                this._Buflen = value;
            }
        }
        public uint Bufptr
        {
            set
            {
                this._Bufptr = value;
            }
        }
        public byte PacketCount
        {
            set
            {
                this._Pkt = value;
            }
        }
        public byte TotalCount
        {
            set
            {
                this._Tot = value;
            }
        }
        public ReqTypes Req
        {
            set
            {
                this._Req = value;
            }
        }
        /// <summary>
        /// Pack never emits this byte; Expand fills the field from a received frame.
        /// </summary>
        public byte MajorVersion
        {
            set
            {
                this._Maj = value;
            }
        }
        public byte Min
        {
            set
            {
                this._Min = value;
            }
        }
        public byte[] Data
        {
            get
            {
                // Returns the live array, so callers write the payload in place; its length is
                // whatever TrafficType, the last Pack or the last Expand left.
                return this._Data;
            }
        }
        public PiggyBackedStatus PBStatus
        {
            get
            {
                return this._PBStatus;
            }
        }
        public SmemSelect SMSelect
        {
            get
            {
                return this._SMSelect;
            }
        }
        public SmemSelectWrite SMSelectWrite
        {
            get
            {
                return this._SMSelectWrite;
            }
        }
        /// <summary>
        /// Resets the header for a single-packet request: one packet of one in total, source 0 and
        /// a fixed destination. It reallocates Data through TrafficType and leaves MbuIntern,
        /// MbuIntern1 and the selection objects unchanged.
        /// </summary>
        public void Init(byte seq, ReqTypes req, TrafficTypes typ, ushort WriteLength = 0)
        {
            this.Misc = 0;
            this.Seq = seq;
            this.TrafficType = typ;
            this.Req = req;
            this.TotalCount = 1;
            this.PacketCount = 1;
            this.Dest = 3600;
            this.Source = 0;
            // WriteLength reaches the frame only when typ is InitialRequestTB.
            this.Buflen = WriteLength;
            this.Bufptr = 0;
        }
        public byte[] Pack()
        {
            List<byte> lstbytes = new List<byte>();
            // Five header bytes, Misc, Seq and the type, then four bytes each of Source and Dest,
            // make 16 bytes in all.
            lstbytes.AddRange(this.Mailbox_ByteArray);
            lstbytes.Add(this.Misc);
            lstbytes.Add(this.Seq);
            lstbytes.Add((byte)this.TrafficType);
            lstbytes.AddRange(BitConverter.GetBytes(this.Source));
            lstbytes.AddRange(BitConverter.GetBytes(this.Dest));
            if (TrafficType == TrafficTypes.InitialRequestTB)
            {
                lstbytes.AddRange(this.MbuIntern1_Array);
                lstbytes.AddRange(BitConverter.GetBytes(this._Buflen));
                lstbytes.AddRange(BitConverter.GetBytes(this._Bufptr));
            }
            lstbytes.Add(this._Pkt);
            lstbytes.Add(this._Tot);
            lstbytes.Add((byte)this._Req);
            // Selection bytes sit between the request code and the padding and shorten that
            // padding; other request codes add nothing here.
            if (this._Req == ReqTypes.READ_SMEM)
            {
                lstbytes.AddRange(this._SMSelect.Pack());
            }
            else if (this._Req == ReqTypes.WRITE_SMEM)
            {
                lstbytes.AddRange(this._SMSelectWrite.Pack());
            }
            // Frames shorter than 32 bytes are padded to 32 with _Data (the session request's
            // enable byte is its first byte), zero-filled to the padding's length, which then
            // replaces _Data. Frames of 32 bytes or more are returned unchanged and _Data keeps
            // its old value. For example, a non-InitialRequestTB frame without SMEM selection packs
            // 19 bytes, so 13 bytes are added. The InitialRequestTB form packs 27 bytes, so 5 are
            // added.
            if (32 > lstbytes.Count())
            {
                byte[] padding = new byte[32 - lstbytes.Count()];
                if (_Data != null)
                    Array.Copy(_Data, padding, Math.Min(_Data.Length, padding.Length));
                _Data = padding;
                lstbytes.AddRange(_Data);
            }

            return lstbytes.ToArray();
        }
        public int Expand(byte[] DataArray, int Offset = 0)
        {
            // Each read advances index, so the result tells the caller where the next reader
            // starts; a too-short array makes BlockCopy or BitConverter throw.
            int index = Offset;
            // Overwrites the existing five-byte array in place instead of replacing it.
            Buffer.BlockCopy(DataArray, index, Mailbox_ByteArray, 0, Mailbox_ByteArray.Length);
            index += Mailbox_ByteArray.Length;
            _Misc = DataArray[index];
            index++;
            _Seq = DataArray[index];
            index++;
            _Typ = (TrafficTypes)DataArray[index];
            index++;
            _Source = BitConverter.ToUInt32(DataArray, index);
            index += 4;
            _Dest = BitConverter.ToUInt32(DataArray, index);
            index += 4;
            if (_Typ == TrafficTypes.InitialRequestTB)
            {
                Buffer.BlockCopy(DataArray, index, MbuIntern1_Array, 0, MbuIntern1_Array.Length);
                index += MbuIntern1_Array.Length;
                _Buflen = BitConverter.ToUInt16(DataArray, index);
                index += 2;
                _Bufptr = BitConverter.ToUInt32(DataArray, index);
                index += 4;
            }
            _Pkt = DataArray[index];
            index++;
            _Tot = DataArray[index];
            index++;
            // Where Pack writes a request code and selection bytes, received non-InitialRequestTB
            // frames hold two version bytes and six data bytes. _Req is not read and keeps its old
            // value, and this path consumes 26 bytes from Offset before the status.
            if (_Typ != TrafficTypes.InitialRequestTB)
            {
                _Maj = DataArray[index];
                index++;
                _Min = DataArray[index];
                index++;
                _Data = new byte[6];
                Buffer.BlockCopy(DataArray, index, this._Data, 0, this._Data.Length);
                index += this._Data.Length;
            }
            // The status object parses from the current position, and the offset it returns
            // becomes this method's result.
            index = _PBStatus.Expand(DataArray, index);
            return index;
        }
    }
}
