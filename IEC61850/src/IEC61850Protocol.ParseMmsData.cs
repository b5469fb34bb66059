/*
 * Decodes one BER-encoded MMS data element from the start of a reply buffer and stores its value
 * in a communication job. ParseMMSData reads the tag byte and uses BerDecodeLength on the bytes
 * after it. It reports the value's type, the offset of its content and its byte count, without
 * copying anything. ParseJobMMSData calls it, copies those bytes out and turns them into a value
 * through EncodeDataValue. It then hands that value to the job and fills the caller's items list,
 * either from the job's tags or from the tags that changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DriverCodeBase;
using DriverCodeBase.Enumerators;

namespace IEC61850
{
    public partial class IEC61850Protocol
    {
        /// <summary>
        /// Returns true when the tag byte at index 0 is known and its length passes the checks for
        /// that type; the out values are meaningful only then. On failure dataType stays Boolean,
        /// dataBufferLength is 0 and dataOffset may already include the length bytes. The buffer
        /// must hold at least one byte, since index 0 is read without a check.
        /// </summary>
        public bool ParseMMSData(
            byte[] receivebuffer,
            out MMSDataTypes dataType,
            out uint dataBufferLength,
            out uint dataOffset,
            out uint padding)
        { 
            var retValue        = false;
            var MMSDataType     = (byte)0;

            // lengths
            var BoolLength      = (uint)0;
            var BoolOffset       = (uint)0;

            var BitStringLength  = (uint)0;
            var BitStringOffset  = (uint)0;

            var IntegerLength    = (uint)0;
            var IntegerOffset    = (uint)0;

            var UintLength       = (uint)0;
            var UintOffset       = (uint)0;

            var FloatLength      = (uint)0;
            var FloatOffset      = (uint)0;

            var OctetLength      = (uint)0;
            var OctetOffset      = (uint)0;

            var VisibleLength    = (uint)0;
            var VisibleOffset    = (uint)0;

            var BinaryTimeLength        = (uint)0;
            var BinaryTimeOffset        = (uint)0;

            var UTCTimeLength        = (uint)0;
            var UTCTimeOffset        = (uint)0;

            var StructureLength = (uint)0;
            var StructureOffset = (uint)0;

            // dataOffset starts at 1 to step over the tag byte. Each case then adds the count of
            // length bytes that BerDecodeLength reports through its out argument, so the result
            // points at the first content byte.
            dataOffset          = 1;
            dataBufferLength    = 0;
            dataType            = MMSDataTypes.Boolean;
            padding             = 0;

            MMSDataType         = receivebuffer[0];

            switch (MMSDataType)
            {
                case 0x83: // boolean

                    // A tag with no length byte after it is rejected here, as in every other case,
                    // before BerDecodeLength is called.
                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    // Length decoding starts at index 1 with the rest of the buffer as its limit.
                    // For example, with 83 01 FF and a one-byte length field, BoolLength is 1 and
                    // dataOffset becomes 2, and the 3-byte buffer is long enough.
                    BoolLength = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out BoolOffset);

                    // A boolean must have exactly one content byte; any other length fails.
                    if (BoolLength != 1)
                    {
                        break;
                    }

                    dataOffset += BoolOffset;

                    if (receivebuffer.Length >= dataOffset + BoolLength)
                    {
                        dataBufferLength    = 1;
                        dataType            = MMSDataTypes.Boolean;

                        retValue            = true;
                        break;
                    }
                    break;

                // Bit String
                case 0x84:

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    BitStringLength = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out BitStringOffset);

                    if (BitStringLength == 0)
                    {
                        break;
                    }

                    dataOffset      += BitStringOffset;

                    if (receivebuffer.Length < dataOffset + BitStringLength)
                    {
                        break;
                    }

                    // first content byte holds the number of unused bits
                    padding             = receivebuffer[(int)dataOffset];
                    // The unused-bit count is handed back through padding and left out of the
                    // data. For example, 84 03 04 AB C0 gives length 3, padding 4, dataOffset 3
                    // and dataBufferLength 2.
                    dataOffset          += 1;

                    dataBufferLength    = BitStringLength - 1;
                    dataType            = MMSDataTypes.BitString;

                    retValue            = true;
                    break;

                // Integer
                case 0x85:

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    IntegerLength   = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out IntegerOffset);

                    // Only 1 to 4 content bytes are accepted: 1 maps to 8 bits, 2 to 16 bits, and
                    // both 3 and 4 to the 32-bit type.
                    if (IntegerLength < 1 || IntegerLength > 4)
                    {
                        break;
                    }

                    dataOffset      += IntegerOffset;

                    if (receivebuffer.Length < dataOffset + IntegerLength)
                    {
                        break;
                    }

                    dataBufferLength    = IntegerLength;

                    if (IntegerLength == 1)
                    {
                        dataType            = MMSDataTypes.Integer8Bits;
                    }
                    else if (IntegerLength == 2)
                    {
                        dataType            = MMSDataTypes.Integer16Bits;
                    }
                    else
                    {
                        dataType            = MMSDataTypes.Integer32Bits;
                    }

                    retValue            = true;
                    break;

                // Unsigned Integer
                case 0x86:

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    UintLength      = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out UintOffset);

                    // Unlike the signed case there is no upper limit here. Any length above 2,
                    // including lengths over 4, is reported as the 32-bit unsigned type with its
                    // full byte count.
                    if (UintLength < 1)
                    {
                        break;
                    }

                    dataOffset      += UintOffset;

                    if (receivebuffer.Length < dataOffset + UintLength)
                    {
                        break;
                    }

                    dataBufferLength    = UintLength;

                    if (UintLength == 1)
                    {
                        dataType            = MMSDataTypes.UnsignedInteger8Bits;
                    }
                    else if (UintLength == 2)
                    {
                        dataType            = MMSDataTypes.UnsignedInteger16Bits;
                    }
                    else
                    {
                        dataType            = MMSDataTypes.UnsignedInteger32Bits;
                    }

                    retValue            = true;
                    break;

                // Floating Point
                case 0x87:

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    FloatLength     = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out FloatOffset);

                    // Length 5 or 9 is one exponent byte plus a 4-byte or 8-byte value. The bounds
                    // check below covers that byte too, before dataOffset steps past it.
                    if (FloatLength != 5 && FloatLength != 9)
                    {
                        break;
                    }

                    dataOffset      += FloatOffset;

                    if (receivebuffer.Length < dataOffset + FloatLength)
                    {
                        break;
                    }

                    // skip the exponent width byte
                    dataOffset      += 1;

                    // dataBufferLength is the length minus the exponent byte: 5 gives 4 bytes of
                    // single precision and 9 gives 8 bytes of double precision.
                    if (FloatLength == 5)
                    {
                        dataBufferLength = 4;
                        dataType        = MMSDataTypes.FloatingPoint32Bits;
                    }
                    else
                    {
                        dataBufferLength = 8;
                        dataType        = MMSDataTypes.FloatingPoint64Bits;
                    }

                    retValue        = true;
                    break;

                // Octet String
                case 0x89:

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    OctetLength     = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out OctetOffset);

                    // Type and success are set before the length checks. So an empty string, and
                    // also a declared length that runs past the buffer, both return true with
                    // dataBufferLength 0. ParseJobMMSData lets a zero length through for string
                    // types.
                    dataType = MMSDataTypes.OctetString;
                    retValue = true;

                    if (OctetLength == 0)
                    {
                        break;
                    }

                    dataOffset += OctetOffset;

                    if (receivebuffer.Length < dataOffset + OctetLength)
                    {
                        break;
                    }

                    dataBufferLength = OctetLength;
                    break;

                // Visible String
                case 0x8A:
                // Tags 0x8A and 0x90 both decode as a visible string, under the same rules as the
                // octet string case.
                case 0x90:

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    VisibleLength   = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out VisibleOffset);

                    dataType        = MMSDataTypes.VisibleString;
                    retValue        = true;

                    if (VisibleLength == 0)
                    {
                        break;
                    }

                    dataOffset      += VisibleOffset;

                    if (receivebuffer.Length < dataOffset + VisibleLength)
                    {
                        break;
                    }

                    dataBufferLength    = VisibleLength;
                    break;

                // Binary Time
                case 0x8C:

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    BinaryTimeLength    = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out BinaryTimeOffset);

                    // Binary time, UTC time and structure all need a non-zero length that fits in
                    // the buffer. Their content is passed through unchanged for EncodeDataValue to
                    // interpret.
                    if (BinaryTimeLength == 0)
                    {
                        break;
                    }

                    dataOffset          += BinaryTimeOffset;

                    if (receivebuffer.Length < dataOffset + BinaryTimeLength)
                    {
                        break;
                    }

                    dataBufferLength    = BinaryTimeLength;
                    dataType            = MMSDataTypes.BinaryTime;

                    retValue            = true;

                    break;

                // UTCTime
                case 0x91:

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    UTCTimeLength    = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out UTCTimeOffset);

                    if (UTCTimeLength == 0)
                    {
                        break;
                    }

                    dataOffset          += UTCTimeOffset;

                    if (receivebuffer.Length < dataOffset + UTCTimeLength)
                    {
                        break;
                    }

                    dataBufferLength    = UTCTimeLength;
                    dataType            = MMSDataTypes.UTCTime;

                    retValue            = true;

                    break;


                // Structure
                case 0xa2: 

                    if (receivebuffer.Length < 2)
                    {
                        break;
                    }

                    StructureLength = BerDecodeLength(receivebuffer, 1, (uint)(receivebuffer.Length - 1), out StructureOffset);

                    if (StructureLength == 0)
                    {
                        break;
                    }

                    dataOffset      += StructureOffset;

                    if (receivebuffer.Length < dataOffset + StructureLength)
                    {
                        break;
                    }

                    // The content here is the whole nested element list; this method does not
                    // descend into it and leaves that to EncodeDataValue.
                    dataBufferLength = StructureLength;
                    dataType        = MMSDataTypes.Structure;

                    retValue        = true;
                    break;
                // Any other tag leaves retValue false.
                default:

                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Returns Good once the value is stored and items is updated. Returns Bad_DriverError for
        /// a missing reply on a non-write request, a failed parse, or a zero-length value of a
        /// non-string type. areArguments chooses how items is filled.
        /// </summary>
        public DriverErrorCodes ParseJobMMSData(byte[] receivebuffer, bool areArguments, ref IEC61850CommJob job, ref List<object> items, ref List<Tag> changed)
        {
            var errorCode = DriverErrorCodes.Bad_DriverError;

            if (receivebuffer == null || receivebuffer.Length == 0)
            {
                // A null or empty reply counts as success only for a WriteValue request; every
                // other request type needs data to parse.
                if (job.RequestType != RequestTypes.WriteValue)
                {
                    return DriverErrorCodes.Bad_DriverError;
                }

                return DriverErrorCodes.Good;
            }

            var dataOffset          = (uint) 0;
            var dataBufferLength    = (uint) 0;
            var padding             = (uint) 0;

            var resultDataType      = MMSDataTypes.Null;

            var success             = ParseMMSData(receivebuffer, out resultDataType, out dataBufferLength, out dataOffset, out padding);

            if (success == false)
            {
                return DriverErrorCodes.Bad_DriverError;
            }

            // Zero-length content is let through only for the string types, and for them an empty
            // array is passed on to EncodeDataValue.
            if (dataBufferLength == 0 &&
                resultDataType != MMSDataTypes.VisibleString &&
                resultDataType != MMSDataTypes.OctetString &&
                resultDataType != MMSDataTypes.MMSString)
            {
                return errorCode;
            }

            Byte[] data = new byte[dataBufferLength];

            // Copies dataBufferLength bytes starting at dataOffset. Whenever the length is
            // non-zero, ParseMMSData has already checked that this range lies inside the buffer,
            // the bit string and float adjustments included.
            System.Linq.Enumerable.ToList(receivebuffer).CopyTo((int)dataOffset, data, 0, (int)dataBufferLength);

            // padding is 0 for every type except bit strings, where it carries the unused-bit
            // count.
            var value = EncodeDataValue(resultDataType, data, ref job, padding, ref changed);

            // Structures are not stored as a single job value through SetJobData; only the other
            // types are.
            if (resultDataType != MMSDataTypes.Structure)
            {
                job.SetJobData(value, ref changed);
            }

            if (areArguments == true)
            {
                // items must hold one leading entry followed by one slot per job tag. Slot count+1
                // receives the current value of tag count. If the counts do not match, items is
                // left unchanged.
                if (job.TagsList.Count == (items.Count - 1))
                {
                    var count = 0;

                    while (count < job.TagsList.Count)
                    {
                        items[(count + 1)] = job.TagsList[count].Value.Value;
                        count++;
                    }
                }
            }
            else
            {
                // Without arguments, the changed tags themselves are appended after any entries
                // items already holds.
                items.AddRange(changed);
            }

            errorCode = DriverErrorCodes.Good;

            return errorCode;
        }
    }
}
