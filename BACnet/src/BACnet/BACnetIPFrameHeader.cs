/*
 * Models the four-byte BVLC header that comes before each BACnet/IP message and converts it to and
 * from bytes. Pack writes the type, the function code and a total length of FrameSize plus the
 * header size. Expand reverses this and also reads the extra fields that a BVLC-Result or
 * Forwarded-NPDU carries, leaving Offset just past them. Decoding and construction both start from
 * an Init overload, so no earlier message's values carry over.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using Framing;
using Buffers;

namespace BACnet
{
    public class BACnetIPFrameHeader : IPackable, IBufferExpander
    {
        /// <summary>
        /// Fixed BVLC header length: Expand subtracts it from the wire length and Pack adds it
        /// back.
        /// </summary>
        public static ushort Size = 4;
        private byte m_type;
        private BACnetEnums.BVLC_Functions m_func;
        private BACnetEnums.BVLC_Result m_result;
        private ushort m_framesize;

        private IPEndPoint m_OriginalEndPoint;
        private bool m_bIsBBMDMessage;

        public BACnetIPFrameHeader() : base()
        {
            Init();
        }

        public BACnetIPFrameHeader(bool bBMD) : base()
        {
            Init(bBMD);
        }

        public byte BVLCtype
        {
            get
            {
                return m_type;
            }
            set
            {
                this.m_type = value;
            }
        }

        public BACnetEnums.BVLC_Functions BVLCfunction
        {
            get
            {
                return m_func;
            }
            set
            {
                m_func = value;
            }
        }

        public BACnetEnums.BVLC_Result BVLCresult
        {
            get
            {
                return m_result;
            }
            set
            {
                this.m_result = value;
            }
        }

        public ushort FrameSize
        {
            get
            {
                return m_framesize;
            }
            set
            {
                this.m_framesize = value;
            }
        }

        public IPEndPoint OriginalEndPoint
        {
            get
            {
                return m_OriginalEndPoint;
            }
            set
            {
                m_OriginalEndPoint = value;
            }
        }

        public bool IsBBMDMessage
        {
            get
            {
                return m_bIsBBMDMessage;
            }
            set
            {
                m_bIsBBMDMessage = value;
            }
        }

        /// <summary>
        /// Resets to a unicast header with a Successful result, zero payload length and no original
        /// sender.
        /// </summary>
        public void Init()
        {
            this.m_type = 0x81; /*BS/BACnet/IP*/
            this.m_func = BACnetEnums.BVLC_Functions.UnicastNPDU;
            this.m_result = BACnetEnums.BVLC_Result.Successful;
            this.m_framesize = 0;

            this.m_OriginalEndPoint = null;
            this.m_bIsBBMDMessage = false;
        }

        /// <summary>
        /// Same defaults as Init(), except that passing true sets the function code to
        /// DistBcastToNet.
        /// </summary>
        public void Init(bool bBMD)
        {
            m_type = 0x81; /*BS/BACnet/IP*/
            m_result = BACnetEnums.BVLC_Result.Successful;
            m_framesize = 0;

            m_func = BACnetEnums.BVLC_Functions.UnicastNPDU;

            if (bBMD)
            {
                m_func = BACnetEnums.BVLC_Functions.DistBcastToNet; //Default is Forward Broadcast Requests
            }

            m_OriginalEndPoint = null;
            m_bIsBBMDMessage = false;
        }

        /// <summary>
        /// Example: a FrameSize of 20 packs as type, function, then length 24. A FrameSize above
        /// 65531 wraps when the sum is cast back to ushort.
        /// </summary>
        public byte[] Pack()
        {
            List<byte> Data = new List<byte> { m_type, (byte)m_func};
                                                
            Data.AddRange(BufferExpand.toArray((ushort)(m_framesize + Size)));
            return Data.ToArray();
        }

        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            // Resetting first stops a result code or original endpoint from an earlier frame
            // surviving into a frame that lacks them.
            Init();
            if (DataArray == null || Offset < 0 || DataArray.Length - Offset < Size)
            {
                throw new InvalidDataException("BVLC header is shorter than " + Size + " bytes");
            }
            m_type = BufferExpand.toByte(ref DataArray, ref Offset);
            m_func = (BACnetEnums.BVLC_Functions)BufferExpand.toByte(ref DataArray, ref Offset);
            // The wire length includes the header itself, so 24 becomes a FrameSize of 20. A value
            // under 4 cannot describe a frame and is rejected.
            ushort length = BufferExpand.toUInt16(ref DataArray, ref Offset);
            if (length < Size)
            {
                throw new InvalidDataException("BVLC length " + length + " is smaller than the header size");
            }
            m_framesize = (ushort)(length - Size);

            long IP;
            int port;

            switch (m_func)
            {
                case BACnetEnums.BVLC_Functions.BVLC_Result:
                    // A BVLC-Result carries a two-byte result code right after the header.
                    m_result = (BACnetEnums.BVLC_Result)BufferExpand.toUInt16(ref DataArray, ref Offset);
                   break;

                case BACnetEnums.BVLC_Functions.ForwardedNPDU:
                    if (Offset < 0 || DataArray.Length - Offset < 6)
                    {
                        throw new InvalidDataException("Forwarded-NPDU header is missing the original sender address");
                    }
                    // The six bytes are the original sender's IPv4 address, then its port. The
                    // first address byte goes in the lowest bits because IPEndPoint's long
                    // constructor takes that byte as the first octet, so bytes 192 168 1 10 give
                    // 192.168.1.10.
                    IP = ((long)DataArray[Offset + 3] << 24) + ((long)DataArray[Offset + 2] << 16) + ((long)DataArray[Offset + 1] << 8) + (long)DataArray[Offset];
                    // The port is big-endian: bytes 0x12 0x34 give 4660.
                    port = (DataArray[Offset + 4] << 8) + DataArray[Offset + 5];
                    m_OriginalEndPoint = new IPEndPoint(IP, port);
                    // Moving past the address leaves the caller's Offset at the NPDU that follows.
                    Offset += 6;
                    break;

                // Other functions have no fields beyond the four header bytes.
                default:
                    break;
            }
        }
    }
}
