/*
 * Converts the raw bytes of one received MMS value, whose type is dType, into the byte layout of
 * the type the job is configured for. An outer switch picks the job's target type, and an inner
 * test or switch picks the source type; any pair that is not handled leaves the result null.
 * Multi-byte sources are either passed through ReverseBytes before BitConverter reads them, or
 * packed by hand with the first byte most significant. Most widened or narrowed numbers are then
 * written with BitConverter.GetBytes in the machine's byte order. Bit strings are right-shifted by
 * shift, time, octet and bit string values can become text through helper methods, and structures
 * are handed to DecodeTypedValue.
 */
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using IpDriverCodeBase;
using Opc.Ua;
using System;
using System.Collections.Generic;

namespace IEC61850
{
    public partial class IEC61850Protocol
    {
        /// <summary>
        /// dType names the type of dataBytes and job.MMSDataType names the wanted type. shift only
        /// matters for bit string sources, and job_tags is used only when forwarded to
        /// DecodeTypedValue for structures.
        /// </summary>
        private byte[] EncodeDataValue(MMSDataTypes dType, byte[] dataBytes, ref IEC61850CommJob job, uint shift, ref List<Tag> job_tags)
        {

            // Stays null when no branch assigns it, so callers get null for unsupported pairs of
            // target and source type and for several too-short inputs.
            byte[] processedValue = null;

            // The target comes from the job, while dType describes the bytes in hand.
            MMSDataTypes jobDataType = job.MMSDataType;


            switch (jobDataType)
            {
                case MMSDataTypes.VisibleString:
                case MMSDataTypes.MMSString:
                    {
                        // Either string kind is accepted as the source for either string target.
                        // The bytes are copied one for one, so an empty input yields an empty
                        // array rather than null.
                        if ((dType == MMSDataTypes.VisibleString) || (dType == MMSDataTypes.MMSString))
                        {
                            processedValue = new byte[dataBytes.Length];
                            if (dataBytes.Length != 0)
                            {
                                Array.Copy(dataBytes, 0, processedValue, 0, dataBytes.Length);
                            }
                        }

                        break;
                    }

                case MMSDataTypes.BinaryTime:
                    {
                        // Text is produced only when the source is also BinaryTime and the first
                        // tag's node DataType compares equal to the boxed BuiltInType.String
                        // value; otherwise the result is null. TagsList needs at least one entry
                        // here.
                        if ((dType == MMSDataTypes.BinaryTime) && (job.TagsList[0].TagNode.DataType == (object)(uint)BuiltInType.String))
                        {
                            processedValue = BinaryTimeToAsciiBytes((uint)dataBytes.Length, dataBytes);
                        }

                        break;
                    }

                case MMSDataTypes.UTCTime:
                    {
                        // Same rule as BinaryTime: the source must match, and the first tag's
                        // DataType comparison against the boxed String value must hold.
                        if ((dType == MMSDataTypes.UTCTime) && (job.TagsList[0].TagNode.DataType == (object)(uint)BuiltInType.String))
                        {
                            processedValue = UtcTimeToAsciiBytes((uint)dataBytes.Length, dataBytes);
                        }

                        break;
                    }

                // Narrowing to one byte: every source handled here yields a one-byte array holding
                // the low eight bits of the value, left zero when the input is too short.
                case MMSDataTypes.UnsignedInteger8Bits:
                    {
                        switch (dType)
                        {
                            case MMSDataTypes.Integer8Bits:
                            case MMSDataTypes.UnsignedInteger8Bits:
                                {
                                    processedValue = new byte[1];
                                    if (dataBytes.Length != 0)
                                    {
                                        processedValue[0] = dataBytes[0];
                                    }
                                    break;
                                }

                            case MMSDataTypes.UnsignedInteger16Bits:
                                {
                                    processedValue = new byte[1];
                                    if (dataBytes.Length >= 2)
                                    {
                                        // Needs two bytes. The value read by BitConverter is cut
                                        // to its low byte, so a decoded 300 (0x012C) yields 44
                                        // (0x2C).
                                        processedValue[0] = (byte)BitConverter.ToUInt16(ReverseBytes(dataBytes), 0);
                                    }
                                    break;
                                }

                            case MMSDataTypes.UnsignedInteger32Bits:
                                {
                                    processedValue = new byte[1];
                                    // With more than four bytes only the trailing four are kept,
                                    // so 00 FF FF FF FF is read as FF FF FF FF.
                                    if (dataBytes.Length > 4)
                                    {
                                        byte[] dataBytesLocal = new byte[4];

                                        Array.Copy(dataBytes, dataBytes.Length - 4, dataBytesLocal, 0, 4);

                                        processedValue[0] = (byte)BitConverter.ToUInt32(ReverseBytes(dataBytesLocal), 0);
                                    }
                                    else if (dataBytes.Length == 4)
                                    {
                                        processedValue[0] = (byte)BitConverter.ToUInt32(ReverseBytes(dataBytes), 0);
                                    }
                                    else if (dataBytes.Length == 3)
                                    {
                                        // Three bytes are assembled by hand with the first byte
                                        // most significant: 01 02 03 gives 0x010203 = 66051, whose
                                        // low byte 0x03 is stored. Lengths below three leave the
                                        // zero byte.
                                        uint returnValueUInt32 = 0;
                                        for (uint i = 0; (i < dataBytes.Length); i++)
                                        {
                                            returnValueUInt32 = (returnValueUInt32 << 8) | dataBytes[i];
                                        }

                                        processedValue[0] = (byte)returnValueUInt32;
                                    }
                                    break;
                                }

                            case MMSDataTypes.BitString:
                                {
                                    processedValue = new byte[1];
                                    if (dataBytes.Length != 0)
                                    {
                                        // Only the first byte is used, shifted right by shift, so
                                        // 0xB0 with shift 4 gives 0x0B. Shifts from 8 to 31 give
                                        // zero because the byte is promoted to int first.
                                        processedValue[0] = (byte)(dataBytes[0] >> ((byte)shift));
                                    }
                                    break;
                                }

                            default:
                                break;
                        }

                        break;
                    }

                // Signed narrowing to one byte. Only 8-, 16- and 32-bit integer sources are
                // handled, and a 32-bit source that is not three or four bytes long leaves a zero
                // byte.
                case MMSDataTypes.Integer8Bits:
                    {
                        switch (dType)
                        {
                            case MMSDataTypes.Integer8Bits:
                                {
                                    processedValue = new byte[1];
                                    if (dataBytes.Length != 0)
                                    {
                                        processedValue[0] = dataBytes[0];
                                    }
                                    break;
                                }

                            case MMSDataTypes.Integer16Bits:
                                {
                                    processedValue = new byte[1];
                                    if (dataBytes.Length >= 2)
                                    {
                                        // The sbyte cast keeps the low eight bits, so -200 becomes
                                        // 56 and -1 stays 0xFF.
                                        processedValue[0] = (byte)(sbyte)BitConverter.ToInt16(ReverseBytes(dataBytes), 0);
                                    }
                                    break;
                                }

                            case MMSDataTypes.Integer32Bits:
                                {
                                    processedValue = new byte[1];
                                    if (dataBytes.Length == 4)
                                    {
                                        processedValue[0] = (byte)(sbyte)BitConverter.ToInt32(ReverseBytes(dataBytes), 0);
                                    }
                                    else if (dataBytes.Length == 3)
                                    {
                                        Int32 returnValueInt32 = 0;
                                        // A set top bit seeds the accumulator with -1 so that the
                                        // shifts sign-extend: FF FF FE gives -2, while 7F FF FE
                                        // gives 8388606.
                                        if ((dataBytes[0] & 0x80) != 0x00) returnValueInt32 = -1;
                                        for (uint i = 0; (i < dataBytes.Length); i++)
                                        {
                                            returnValueInt32 = (returnValueInt32 << 8) | dataBytes[i];
                                        }

                                        processedValue[0] = (byte)(sbyte)returnValueInt32;
                                    }
                                    break;
                                }

                            default:
                                break;
                        }

                        break;
                    }

                // Results here come from BitConverter.GetBytes on a ushort, giving two bytes in
                // machine order. The one exception is the UInt16 source, whose result is whatever
                // ReverseBytes returns for the raw input.
                case MMSDataTypes.UnsignedInteger16Bits:
                    {
                        switch (dType)
                        {
                            case MMSDataTypes.UnsignedInteger8Bits:
                                {
                                    if (dataBytes.Length != 0)
                                    {
                                        // An empty input leaves the result null rather than zero.
                                        processedValue = System.BitConverter.GetBytes((ushort)dataBytes[0]);
                                    }
                                    break;
                                }

                            case MMSDataTypes.UnsignedInteger16Bits:
                                {
                                    processedValue = ReverseBytes(dataBytes);
                                    break;
                                }

                            case MMSDataTypes.UnsignedInteger32Bits:
                                {
                                    // Same length rules as the one-byte target, but the low 16
                                    // bits are kept, so 0x00012345 becomes 0x2345. Inputs shorter
                                    // than three bytes give null here.
                                    if (dataBytes.Length > 4)
                                    {
                                        byte[] dataBytesLocal = new byte[4];

                                        Array.Copy(dataBytes, dataBytes.Length - 4, dataBytesLocal, 0, 4);

                                        processedValue = BitConverter.GetBytes((ushort)BitConverter.ToUInt32(ReverseBytes(dataBytesLocal), 0));
                                    }
                                    else if (dataBytes.Length == 4)
                                    {
                                        processedValue = BitConverter.GetBytes((ushort)BitConverter.ToUInt32(ReverseBytes(dataBytes), 0));
                                    }
                                    else if (dataBytes.Length == 3)
                                    {
                                        uint returnValueUInt32 = 0;
                                        for (uint i = 0; (i < dataBytes.Length); i++)
                                        {
                                            returnValueUInt32 = (returnValueUInt32 << 8) | dataBytes[i];
                                        }

                                        processedValue = System.BitConverter.GetBytes((ushort)returnValueUInt32);
                                    }
                                    break;
                                }

                            case MMSDataTypes.BitString:
                                {
                                    if (dataBytes.Length >= 2)
                                    {
                                        // The first two bytes form a big-endian value before the
                                        // shift, so 12 34 with shift 4 gives 0x0123. Any further
                                        // bytes are ignored, and fewer than two give null.
                                        processedValue = BitConverter.GetBytes((ushort)((ushort)((ushort)(dataBytes[0] << 8) + dataBytes[1]) >> ((byte)shift)));
                                    }
                                    break;
                                }

                            default:
                                break;
                        }

                        break;
                    }

                // Mirrors the unsigned 16-bit target: the sign is kept when widening from 8 bits,
                // and the low 16 bits are kept when narrowing from 32.
                case MMSDataTypes.Integer16Bits:
                    {
                        switch (dType)
                        {
                            case MMSDataTypes.Integer8Bits:
                                {
                                    if (dataBytes.Length != 0)
                                    {
                                        // The sbyte cast sign-extends, so 0xFF becomes -1 and is
                                        // stored as FF FF.
                                        processedValue = System.BitConverter.GetBytes((short)(sbyte)dataBytes[0]);
                                    }
                                    break;
                                }

                            case MMSDataTypes.Integer16Bits:
                                {
                                    processedValue = ReverseBytes(dataBytes);
                                    break;
                                }

                            case MMSDataTypes.Integer32Bits:
                                {
                                    if (dataBytes.Length == 4)
                                    {
                                        processedValue = BitConverter.GetBytes((short)BitConverter.ToInt32(ReverseBytes(dataBytes), 0));
                                    }
                                    else if (dataBytes.Length == 3)
                                    {
                                        Int32 returnValueInt32 = 0;
                                        if ((dataBytes[0] & 0x80) != 0x00) returnValueInt32 = -1;
                                        for (uint i = 0; (i < dataBytes.Length); i++)
                                        {
                                            returnValueInt32 = (returnValueInt32 << 8) | dataBytes[i];
                                        }

                                        // Casting to short keeps the low 16 bits, so the -2 built
                                        // from FF FF FE stays -2.
                                        processedValue = System.BitConverter.GetBytes((short)returnValueInt32);
                                    }
                                    break;
                                }

                            case MMSDataTypes.BitString:
                                {
                                    if (dataBytes.Length >= 2)
                                    {
                                        // The bits are combined as unsigned, yet the two stored
                                        // bytes match a short with the same bit pattern. A result
                                        // of 0x8000 therefore reads back as -32768.
                                        processedValue = BitConverter.GetBytes((ushort)((ushort)((ushort)(dataBytes[0] << 8) + dataBytes[1]) >> ((byte)shift)));
                                    }
                                    break;
                                }

                            default:
                                break;
                        }

                        break;
                    }

                // Widening to four bytes in machine order; the 8- and 16-bit sources are
                // zero-extended.
                case MMSDataTypes.UnsignedInteger32Bits:
                    {
                        switch (dType)
                        {
                            case MMSDataTypes.UnsignedInteger8Bits:
                                {
                                    if (dataBytes.Length != 0)
                                    {
                                        processedValue = System.BitConverter.GetBytes((uint)dataBytes[0]);
                                    }
                                    break;
                                }

                            case MMSDataTypes.UnsignedInteger16Bits:
                                {
                                    if (dataBytes.Length >= 2)
                                    {
                                        // Needs at least two bytes; fewer give null.
                                        processedValue = System.BitConverter.GetBytes((uint)BitConverter.ToUInt16(ReverseBytes(dataBytes), 0));
                                    }
                                    break;
                                }

                            case MMSDataTypes.UnsignedInteger32Bits:
                                {
                                    // With more than four bytes only the trailing four go to
                                    // ReverseBytes. Three bytes are assembled with the first as
                                    // most significant, and one or two bytes give null.
                                    if (dataBytes.Length > 4)
                                    {
                                        byte[] dataBytesLocal = new byte[4];

                                        Array.Copy(dataBytes, dataBytes.Length - 4, dataBytesLocal, 0, 4);

                                        processedValue = ReverseBytes(dataBytesLocal);
                                    }
                                    else if (dataBytes.Length == 4)
                                    {
                                        processedValue = ReverseBytes(dataBytes);
                                    }
                                    else if (dataBytes.Length == 3)
                                    {
                                        uint returnValueUInt32 = 0;
                                        for (uint i = 0; (i < dataBytes.Length); i++)
                                        {
                                            returnValueUInt32 = (returnValueUInt32 << 8) | dataBytes[i];
                                        }

                                        processedValue = System.BitConverter.GetBytes(returnValueUInt32);
                                    }
                                    break;
                                }

                            case MMSDataTypes.BitString:
                                {
                                    uint bits = 0;
                                    // At most the first four bytes are packed, first byte most
                                    // significant, and the rest are ignored: 12 34 56 gives
                                    // 0x123456, and shift 8 then gives 0x1234. An empty input
                                    // yields four zero bytes, not null.
                                    for (uint i = 0; (i < dataBytes.Length) && (i < 4); i++)
                                    {
                                        bits = (bits << 8) | dataBytes[i];
                                    }
                                    // For a uint, C# uses only the low five bits of the shift
                                    // count, so a shift of 32 leaves the value unchanged.
                                    bits = (bits >> ((byte)shift));

                                    processedValue = System.BitConverter.GetBytes(bits);
                                    break;
                                }

                            default:
                                break;
                        }

                        break;
                    }

                // Signed widening: 8- and 16-bit sources are sign-extended. A 32-bit source must
                // be three or four bytes long; otherwise the result is null.
                case MMSDataTypes.Integer32Bits:
                    {
                        switch (dType)
                        {
                            case MMSDataTypes.Integer8Bits:
                                {
                                    if (dataBytes.Length != 0)
                                    {
                                        // 0x80 becomes -128, stored as 80 FF FF FF on a
                                        // little-endian machine.
                                        processedValue = System.BitConverter.GetBytes((Int32)(sbyte)dataBytes[0]);
                                    }
                                    break;
                                }

                            case MMSDataTypes.Integer16Bits:
                                {
                                    if (dataBytes.Length >= 2)
                                    {
                                        processedValue = System.BitConverter.GetBytes((Int32)BitConverter.ToInt16(ReverseBytes(dataBytes), 0));
                                    }
                                    break;
                                }

                            case MMSDataTypes.Integer32Bits:
                                {
                                    if (dataBytes.Length == 4)
                                    {
                                        processedValue = ReverseBytes(dataBytes);
                                    }
                                    else if (dataBytes.Length == 3)
                                    {
                                        // Three bytes are sign-extended as for the narrower
                                        // targets, so 80 00 00 gives -8388608.
                                        Int32 returnValueInt32 = 0;
                                        if ((dataBytes[0] & 0x80) != 0x00) returnValueInt32 = -1;
                                        for (uint i = 0; (i < dataBytes.Length); i++)
                                        {
                                            returnValueInt32 = (returnValueInt32 << 8) | dataBytes[i];
                                        }

                                        processedValue = System.BitConverter.GetBytes(returnValueInt32);
                                    }
                                    break;
                                }

                            case MMSDataTypes.BitString:
                                {
                                    // Packed the same way as for the unsigned target. The uint
                                    // bits are stored unchanged, so F0 00 00 00 with shift 0 reads
                                    // back as a negative Int32.
                                    uint bits = 0;
                                    for (uint i = 0; (i < dataBytes.Length) && (i < 4); i++)
                                    {
                                        bits = (bits << 8) | dataBytes[i];
                                    }
                                    bits = (bits >> ((byte)shift));

                                    processedValue = System.BitConverter.GetBytes(bits);
                                    break;
                                }

                            default:
                                break;
                        }

                        break;
                    }

                case MMSDataTypes.FloatingPoint32Bits:
                    {
                        // Bytes of the same float size go straight to ReverseBytes without a
                        // length check.
                        if (dType == MMSDataTypes.FloatingPoint32Bits)
                        {
                            processedValue = ReverseBytes(dataBytes);
                        }
                        else if ((dType == MMSDataTypes.FloatingPoint64Bits) && (dataBytes.Length >= 8))
                        {
                            // Narrowing a double beyond the float range gives infinity, and other
                            // values are rounded to float precision. Fewer than eight bytes give
                            // null.
                            processedValue = BitConverter.GetBytes((float)BitConverter.ToDouble(ReverseBytes(dataBytes), 0));
                        }

                        break;
                    }

                case MMSDataTypes.FloatingPoint64Bits:
                    {
                        if (dType == MMSDataTypes.FloatingPoint32Bits)
                        {
                            if (dataBytes.Length >= 4)
                            {
                                // Widening from float is exact; fewer than four bytes give null,
                                // as does any other source type.
                                processedValue = BitConverter.GetBytes((double)BitConverter.ToSingle(ReverseBytes(dataBytes), 0));
                            }
                        }
                        else if (dType == MMSDataTypes.FloatingPoint64Bits)
                        {
                            processedValue = ReverseBytes(dataBytes);
                        }

                        break;
                    }

                case MMSDataTypes.BitString:
                    {
                        // Only a BitString source is accepted. The branches below are tried in
                        // order: empty input first, then the String tag test, then an array tag,
                        // then the byte count.
                        if (dType != MMSDataTypes.BitString)
                        {
                            break;
                        }

                        if (dataBytes.Length == 0)
                        {
                            // An empty input yields an empty array rather than null.
                            processedValue = new byte[dataBytes.Length];
                        }
                        else if (job.TagsList[0].TagNode.DataType == (object)(uint)BuiltInType.String)
                        {
                            // Converted to text by ConvertBitStringToAscii with the shift, under
                            // the same boxed String comparison used for the time types.
                            processedValue = ConvertBitStringToAscii((uint)dataBytes.Length, dataBytes, shift);
                        }
                        else if (job.TagsList[0].TagNode.ArrayDimension > 0)
                        {
                            processedValue = new byte[dataBytes.Length];
                            Array.Copy(dataBytes, 0, processedValue, 0, dataBytes.Length);

                            // For array tags all bytes are kept and only the last one is shifted
                            // right, so FF C0 with shift 6 gives FF 03.
                            processedValue[dataBytes.Length - 1] = (byte)(dataBytes[dataBytes.Length - 1] >> ((byte)shift));
                        }
                        else if (dataBytes.Length == 1)
                        {
                            processedValue = new byte[dataBytes.Length];
                            processedValue[0] = (byte)(dataBytes[0] >> ((byte)shift));
                        }
                        else if (dataBytes.Length == 2)
                        {
                            // Two bytes are combined big-endian, shifted, and stored as a two-byte
                            // ushort in machine order.
                            processedValue = BitConverter.GetBytes((ushort)((ushort)((ushort)(dataBytes[0] << 8) + dataBytes[1]) >> ((byte)shift)));
                        }
                        else
                        {
                            // With three or more bytes, at most the first four are packed and
                            // shifted. A five-byte input therefore loses its last byte, and the
                            // output is four bytes long.
                            uint bits = 0;
                            for (uint i = 0; (i < dataBytes.Length) && (i < 4); i++)
                            {
                                bits = (bits << 8) | dataBytes[i];
                            }
                            bits = (bits >> ((byte)shift));

                            processedValue = System.BitConverter.GetBytes(bits);
                        }

                        break;
                    }

                case MMSDataTypes.Structure:
                    {
                        if (dType == MMSDataTypes.Structure)
                        {
                            uint offset = 0;
                            // The structure goes to DecodeTypedValue from offset zero with the
                            // full input length, and the job and tag list are passed by reference.
                            // Its result is returned as it stands.
                            processedValue = DecodeTypedValue(dType, (uint)dataBytes.Length, dataBytes, ref job, ref offset, ref job_tags);
                        }

                        break;
                    }

                case MMSDataTypes.OctetString:
                    {
                        if (dType == MMSDataTypes.OctetString)
                        {
                            if (job.TagsList[0].TagNode.DataType == (object)(uint)BuiltInType.String)
                            {
                                // When the String comparison holds, the bytes become hex text
                                // through BytesToHexAscii. Otherwise they are copied one for one,
                                // and an empty input gives an empty array.
                                processedValue = BytesToHexAscii((uint)dataBytes.Length, dataBytes);
                            }
                            else
                            {
                                processedValue = new byte[dataBytes.Length];
                                if (dataBytes.Length != 0)
                                {
                                    Array.Copy(dataBytes, 0, processedValue, 0, dataBytes.Length);
                                }
                            }
                        }

                        break;
                    }

                case MMSDataTypes.Boolean:
                    {
                        // Set only when dType compares equal to zero. The first byte is copied
                        // unchanged, and an empty input leaves it zero.
                        if (dType == 0)
                        {
                            processedValue = new byte[1];
                            if (dataBytes.Length != 0)
                            {
                                processedValue[0] = dataBytes[0];
                            }
                        }

                        break;
                    }

                // Any other target type leaves the result null.
                default:
                    {
                        break;
                    }
            }

            // A null here means the pairing or input length was not converted, so callers need to
            // handle null.
            return processedValue;
        }
    }
}
