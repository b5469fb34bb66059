/*
 * Builds and parses one binary protocol data unit: a fixed header, two Control blocks, a Mailbox,
 * then an optional trailing payload. Init fills the header and both Control blocks with defaults,
 * while the Mailbox is set up separately through the Mailbox property. Pack writes the fields in
 * that order, and Expand reads them back in the same order. Each sub-object's own Expand returns
 * the next offset, which feeds the next read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Packing;
using Expansion;

namespace GESRTP2
{
    public class EncapsPDU : IPackable, IExpandable
    {
        PduTypes mPduType;
        byte mVersion;
        ushort mInvokeId;
        uint mDataLength;
        uint mCapability;
        Control mReq;
        Control mRsp;
        Mailbox mMailbox;

        /// <summary>
        /// Trailing payload after the mailbox; Expand takes every byte left in the buffer.
        /// </summary>
        byte[] mEncapsData;

        /// <summary>
        /// Allocating the sub-objects here lets Init, Pack and Expand use Req, Rsp and Mailbox
        /// without null checks.
        /// </summary>
        public EncapsPDU()
        {
            mReq = new Control();
            mRsp = new Control();
            mMailbox = new Mailbox();
        }

        public PduTypes PduType { get => mPduType; set { mPduType = value; } }
        public byte Version { get => mVersion; set { mVersion = value; } }
        public ushort InvokeId { get => mInvokeId; 
            set 
            { 
                mInvokeId = value; 
            } }
        public uint DataLength { get => mDataLength; 
            set 
            { 
                mDataLength = value; 
            } }
        /// <summary>
        /// There is no setter, so only Expand assigns this value.
        /// </summary>
        public uint Capability => mCapability;
        public Control Req => mReq;
        public Control Rsp => mRsp;
        public Mailbox Mailbox => mMailbox;
        /// <summary>
        /// The setter stores a copy, so later changes to the caller's array do not alter the PDU.
        /// </summary>
        public byte[] EncapsData { get=>mEncapsData; set 
            { 
                mEncapsData = new byte[value.Length];

                Buffer.BlockCopy(value, 0, mEncapsData, 0, value.Length);
            }  }

        /// <summary>
        /// Resets the header and both Control blocks; Capability, Mailbox and EncapsData are left
        /// as they were.
        /// </summary>
        public void Init(PduTypes pduType, ushort invokeId, uint dataLength=0)
        {
            PduType = pduType;
            Version = 0;
            InvokeId = invokeId;
            DataLength = dataLength;
            Req.Command = Commands.SRTP_NO_CMD;

            // A non-zero payload length marks the request as a message with text; for example,
            // Init(..., 0) gives SRTP_MAIL_MESSAGE.
            if (dataLength > 0)
            {
                Req.MessageType = MessageTypes.SRTP_HP_MAIL_MESS_W_TEXT;
            }
            else
            {
                Req.MessageType = MessageTypes.SRTP_MAIL_MESSAGE;
            }

            Req.MbOffset = 0;
            Req.Length = 0;
            Rsp.Command = Commands.SRTP_NO_CMD;
            Rsp.MessageType = MessageTypes.SRTP_MAIL_MESSAGE;
            Rsp.MbOffset = 0;
            Rsp.Length = 0;
        }

        /// <summary>
        /// BitConverter uses the machine's byte order, so multi-byte header fields follow the
        /// host's endianness.
        /// </summary>
        public byte[] Pack()
        {
            var p = new List<byte>();
            p.Add((byte)mPduType);
            p.Add(mVersion);
            p.AddRange(BitConverter.GetBytes(mInvokeId));
            p.AddRange(BitConverter.GetBytes(mDataLength));
            p.AddRange(mReq.Pack());
            p.AddRange(mRsp.Pack());
            p.AddRange(mMailbox.Pack());
            // A null or empty payload adds nothing, so the packed size is just the header plus the
            // three blocks.
            if( mEncapsData!=null )
                if (mEncapsData.Length > 0)
                    p.AddRange(mEncapsData);
            return p.ToArray();
        }

        public int Expand(byte[] DataArray, int Offset = 0)
        {
            var i = 0;

            // A buffer with fewer than 56 bytes from Offset throws before any field is
            // overwritten.
            if (DataArray.Length < (Offset + 56))
                throw new IndexOutOfRangeException($"PDU expand length {DataArray.Length}");

            i = Offset;
            mPduType = (PduTypes)DataArray[i];
            i = i + 1;
            mVersion = DataArray[i];
            i = i + 1;
            mInvokeId = BitConverter.ToUInt16(DataArray, i);
            i = i + 2;
            mDataLength = BitConverter.ToUInt32(DataArray, i);
            i = i + 4;
            mCapability = BitConverter.ToUInt32(DataArray, i);
            // Each block's Expand returns the offset just past itself, which chains the reads.
            i = Req.Expand(DataArray, i);
            i = Rsp.Expand(DataArray, i);
            i = Mailbox.Expand(DataArray, i);

            // If nothing follows the mailbox, mEncapsData keeps its earlier value instead of being
            // cleared.
            if (DataArray.Length > i)
            {
                var l = DataArray.Length - i;
                mEncapsData = new byte[l];
                Buffer.BlockCopy(DataArray, i, mEncapsData, 0, l);
                i = i + l;
            }

            // When a payload is present, the returned offset equals DataArray.Length.
            return i;
        }

    }

}
