using System.IO;
using System.Linq;
using static BACnet.BACnetEnums;

namespace BACnet
{
    /// <summary>A BACnet/IP datagram: the BVLC header and the NPDU (with its APDU) it carries.</summary>
    public class BACnetIPFrame : Framing.IPackable, Buffers.IBufferExpander
    {
        public BACnetIPFrame() : this(new NPDU())
        {
        }

        public BACnetIPFrame(NPDU npdu)
        {
            Header = new BACnetIPFrameHeader();
            Npdu = npdu;
        }

        public BACnetIPFrameHeader Header { get; private set; }

        public NPDU Npdu { get; private set; }

        /// <summary>The header (its length counting the NPDU) and the NPDU.</summary>
        public byte[] Pack()
        {
            byte[] npdu = Npdu.Pack();
            Header.FrameSize = (ushort)npdu.Length;
            return Header.Pack().Concat(npdu).ToArray();
        }

        /// <summary>
        /// Reads a datagram; one that is no BACnet/IP frame (type 0x81) or whose length does not
        /// match throws InvalidDataException. Only the NPDU functions carry an NPDU.
        /// </summary>
        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            int start = Offset;
            Header.Expand(ref DataArray, ref Offset);
            if (Header.BVLCtype != 0x81 || DataArray.Length - start != Header.FrameSize + BACnetIPFrameHeader.Size)
                throw new InvalidDataException("No BACnet/IP frame");
            Npdu = new NPDU();
            if (Header.BVLCfunction == BVLC_Functions.UnicastNPDU || Header.BVLCfunction == BVLC_Functions.OriginalBroadcastNPDU || Header.BVLCfunction == BVLC_Functions.ForwardedNPDU)
                Npdu.Expand(ref DataArray, ref Offset);
        }
    }
}
