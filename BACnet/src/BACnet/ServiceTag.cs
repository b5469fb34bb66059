using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static BACnet.BACnetEnums;

namespace BACnet
{
    /// <summary>
    /// One BACnet tag of a service request: an application tag (ContextTag -1) holding a value of
    /// ApplicationTag's type, or a context tag (ContextTag its number) holding data or opening or
    /// closing a constructed value. The first octet holds the tag number (high nibble), the class
    /// (bit 3) and the length (or 6 opening, 7 closing; a Boolean's value); a length from 5 up
    /// follows it.
    /// </summary>
    public class ServiceTag : Framing.IPackable, Buffers.IBufferExpander
    {
        public ServiceTag(sbyte context)
        {
            ContextTag = context;
            Data = new byte[0];
        }

        public sbyte ContextTag { get; set; }

        public BACnetApplicationTag ApplicationTag { get; set; }

        public bool isOpening { get; set; }

        public bool isClosing { get; set; }

        public byte[] Data { get; set; }

        /// <summary>An application tag holding value as type (the type of the property written).</summary>
        public static ServiceTag FromValue(BACnetApplicationTag type, object value)
        {
            var tag = new ServiceTag(-1) { ApplicationTag = type };
            switch (type)
            {
                case BACnetApplicationTag.BOOLEAN:
                    tag.Data = new[] { Convert.ToBoolean(value) ? (byte)1 : (byte)0 };
                    break;
                case BACnetApplicationTag.SIGNED_INT:
                    // The shortest two's complement form.
                    var bytes = BufferExpand.toArray((uint)Convert.ToInt32(value)).ToList();
                    while (bytes.Count > 1 && (bytes[0] == 0 && bytes[1] < 0x80 || bytes[0] == 0xFF && bytes[1] >= 0x80))
                        bytes.RemoveAt(0);
                    tag.Data = bytes.ToArray();
                    break;
                case BACnetApplicationTag.REAL:
                    tag.Data = Enumerable.Reverse(BitConverter.GetBytes(Convert.ToSingle(value))).ToArray();
                    break;
                case BACnetApplicationTag.DOUBLE:
                    tag.Data = Enumerable.Reverse(BitConverter.GetBytes(Convert.ToDouble(value))).ToArray();
                    break;
                case BACnetApplicationTag.CHARACTER_STRING:
                    tag.Data = new byte[] { 0 }.Concat(Encoding.UTF8.GetBytes(Convert.ToString(value) ?? string.Empty)).ToArray();
                    break;
                default:
                    tag.Data = BufferExpand.getArray(Convert.ToUInt32(value));
                    break;
            }
            return tag;
        }

        /// <summary>A context tag holding an unsigned number (object identifiers as 4 bytes).</summary>
        public static ServiceTag Context(sbyte number, uint value, bool objectIdentifier = false)
        {
            return new ServiceTag(number) { Data = objectIdentifier ? BufferExpand.toArray(value) : BufferExpand.getArray(value) };
        }

        /// <summary>
        /// The value of an application tag: bool, uint (unsigned, enumerated, object identifier,
        /// date, time), int, float, double, string (character string, octet string as text), the
        /// bits of a bit string (BufferExpand.fromBitString), or null.
        /// </summary>
        public object Value
        {
            get
            {
                switch (ApplicationTag)
                {
                    case BACnetApplicationTag.NULL: return null;
                    case BACnetApplicationTag.BOOLEAN: return Data[0] != 0;
                    case BACnetApplicationTag.SIGNED_INT:
                        return Data.Length == 0 ? 0 : (int)(BufferExpand.getUInt32(Data) << (32 - 8 * Data.Length)) >> (32 - 8 * Data.Length);
                    case BACnetApplicationTag.REAL: return BitConverter.ToSingle(Enumerable.Reverse(Data).ToArray(), 0);
                    case BACnetApplicationTag.DOUBLE: return BitConverter.ToDouble(Enumerable.Reverse(Data).ToArray(), 0);
                    case BACnetApplicationTag.CHARACTER_STRING: return Encoding.UTF8.GetString(Data, 1, Data.Length - 1);
                    case BACnetApplicationTag.OCTET_STRING: return Encoding.ASCII.GetString(Data);
                    case BACnetApplicationTag.BIT_STRING: return BufferExpand.fromBitString(Data);
                    default: return BufferExpand.getUInt32(Data);
                }
            }
        }

        public byte[] Pack()
        {
            bool context = ContextTag >= 0;
            byte first = (byte)((context ? ContextTag : (int)ApplicationTag) << 4 | (context ? 0x08 : 0));
            if (isOpening || isClosing)
                return new[] { (byte)(first | (isOpening ? 6 : 7)) };
            if (!context && ApplicationTag == BACnetApplicationTag.BOOLEAN)
                return new[] { (byte)(first | Data[0]) };
            var bytes = new List<byte>();
            if (Data.Length < 5)
                bytes.Add((byte)(first | Data.Length));
            else
            {
                bytes.Add((byte)(first | 5));
                if (Data.Length < 254)
                    bytes.Add((byte)Data.Length);
                else
                {
                    bytes.Add(254);
                    bytes.AddRange(BufferExpand.toArray((ushort)Data.Length));
                }
            }
            bytes.AddRange(Data);
            return bytes.ToArray();
        }

        public void Expand(ref byte[] DataArray, ref int Offset)
        {
            byte first = BufferExpand.toByte(ref DataArray, ref Offset);
            int number = first >> 4;
            if (number == 15)
                number = BufferExpand.toByte(ref DataArray, ref Offset);
            bool context = (first & 0x08) != 0;
            int lvt = first & 7;
            ContextTag = context ? (sbyte)number : (sbyte)-1;
            ApplicationTag = context ? BACnetApplicationTag.NULL : (BACnetApplicationTag)number;
            isOpening = context && lvt == 6;
            isClosing = context && lvt == 7;
            Data = new byte[0];
            if (isOpening || isClosing)
                return;
            if (!context && ApplicationTag == BACnetApplicationTag.BOOLEAN)
            {
                Data = new[] { (byte)lvt };
                return;
            }
            int length = lvt;
            if (lvt == 5)
            {
                length = BufferExpand.toByte(ref DataArray, ref Offset);
                if (length == 254)
                    length = BufferExpand.toUInt16(ref DataArray, ref Offset);
                else if (length == 255)
                    length = (int)BufferExpand.toUInt32(BufferExpand.toArray(ref DataArray, ref Offset, 4));
            }
            Data = BufferExpand.toArray(ref DataArray, ref Offset, length);
        }
    }
}
