using System;
using System.Runtime.InteropServices;

// ReSharper disable CheckNamespace
namespace OmronEthernetIP
{ // ReSharper restore CheckNamespace

    /// <summary>
    /// Simple union type for switching between bytes and a UInt16
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ushortUnion
    {

        /// <summary>
        /// A simple 16 bit unsigned type
        /// </summary>
        [FieldOffset(0)]
        public ushort USHORT;
        /// <summary>
        /// The end of the 16 bit value that has the lower value. (little endian)
        /// </summary>
        [FieldOffset(0)]
        public byte LOBYTE;
        /// <summary>
        /// The end of the 16 bit value that has the highest value.
        /// </summary>
        [FieldOffset(1)]
        public byte HIBYTE;
        /// <summary>
        /// Simple constructor
        /// </summary>
        public ushortUnion(ushort USHORT)
        {
            LOBYTE = 0;//all struct constructors must assign all values
            HIBYTE = 0;
            // USHORT overlaps both bytes, so it is assigned after they are zeroed; the reverse
            // order would leave zero.
            this.USHORT = USHORT;
        }//end constructor USHORT

        /// <summary>
        /// Complex constructor
        /// </summary>
        public ushortUnion(byte LOBYTE, byte HIBYTE)
        {
            // Zeroing the shared word must come first or it would erase the bytes. On a
            // little-endian host, LOBYTE 0x34 and HIBYTE 0x12 read back as USHORT 0x1234.
            USHORT = 0;
            this.LOBYTE = LOBYTE;
            this.HIBYTE = HIBYTE;
        }//end constructor byte,byte

        /// <summary>
        /// Constructor using known index of buffer array, low byte first
        /// </summary>
        public ushortUnion(byte[] buffer, ushort index)
        {
            USHORT = 0;//all struct constructors must assign all values
			// index + 1 must lie inside buffer, or indexing throws IndexOutOfRangeException.
			LOBYTE = buffer[index];
            HIBYTE = buffer[index + 1];
        }//end constructor buffer

        /// <summary>
        /// same as above but overloaded for list buffer
        /// </summary>
        public ushortUnion(System.Collections.Generic.List<byte> buffer, ushort index)
        {
            USHORT = 0;
            // A List throws ArgumentOutOfRangeException when index + 1 reaches Count.
            LOBYTE = buffer[index];
            HIBYTE = buffer[index + 1];
        }//end constructor buffer
    }//end struct ushortUnion
}//end namespace
