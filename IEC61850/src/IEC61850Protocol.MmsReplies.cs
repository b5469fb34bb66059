/*
 * Validates BER-encoded MMS reply bytes in a byte array by checking expected tag bytes and length
 * fields at a given offset. Most methods take the buffer, the offset already consumed and the
 * count still to check, and return how many bytes they stepped over, with 0 meaning the expected
 * structure was not found. The bool methods report success instead and give an error code through
 * an out parameter. Every length field is read with BerDecodeLength, whose out value is added to
 * the running offset, and SumBytes turns a value field into a number. CheckMMSLayer hands 0xa1
 * PDUs on to CheckMMSInvokeId.
 */
using DriverCodeBase.Enumerators;

namespace IEC61850
{
    public partial class IEC61850Protocol
    {
        /// <summary>
        /// Tag 129 means success and tag 128 means failure; any other tag also fails, with
        /// errorCode left at 0. Only the 128 case fills errorCode, as 10000 plus SumBytes of the
        /// value field. Example: with bytesToBeChecked 4, a 1-byte length field and a value length
        /// of 1, the check 4 &gt; 1 + 1 passes and the code reads the single byte two past the tag.
        /// </summary>
        bool CheckMMSAccessResult(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, out DriverErrorCodes errorCode)
        {
            bool success;
            uint lengthLength, valueLength;
            success = true;
            errorCode = 0;
            byte tag = replyMessage[(int)totalCheckedBytes];
            if (tag == 128)
            {
                // A buffer too short to hold a tag and a length still returns false, but with
                // errorCode 0.
                if (bytesToBeChecked > 2u)
                {
                    lengthLength = 0u;
                    valueLength = BerDecodeLength(replyMessage, totalCheckedBytes + 1u, bytesToBeChecked - 1u, out lengthLength);
                    // The error value is read only if it fits completely within the bytes still to
                    // check.
                    if (valueLength > 0u && bytesToBeChecked > lengthLength + valueLength)
                    {
                        errorCode = (DriverErrorCodes)(10000u + SumBytes(replyMessage, totalCheckedBytes + 1u + lengthLength, valueLength));
                    }
                }
                success = false;
            }
            else if (tag == 129)
            {
                success = true;
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Same failure handling as CheckMMSAccessResult for tag 128. The remaining tags are split
        /// into an accepted set (131 to 135, 137, 138, 140, 144, 145, 162) and a rejected set;
        /// unlisted tags are rejected. Only tag 128 sets an error code.
        /// </summary>
        bool CheckMMSDataValue(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, out DriverErrorCodes errorCode)
        {
            bool success;
            uint lengthLength, valueLength;
            success = true;
            errorCode = 0;
            byte tag = replyMessage[(int)totalCheckedBytes];
            switch (tag)
            {
                case 128:
                    if (bytesToBeChecked > 2u)
                    {
                        lengthLength = 0u;
                        valueLength = BerDecodeLength(replyMessage, totalCheckedBytes + 1u, bytesToBeChecked - 1u, out lengthLength);
                        if (valueLength > 0u && bytesToBeChecked > lengthLength + valueLength)
                        {
                            errorCode = (DriverErrorCodes)(10000u + SumBytes(replyMessage, totalCheckedBytes + 1u + lengthLength, valueLength));
                        }
                    }
                    success = false;
                    break;
                case 129:
                case 130:
                case 136:
                case 139:
                case 141:
                case 142:
                case 143:
                    success = false;
                    break;
                case 131:
                case 132:
                case 133:
                case 134:
                case 135:
                case 137:
                case 138:
                case 140:
                case 144:
                case 145:
                case 162:
                    success = true;
                    break;
                default:
                    success = false;
                    break;
            }
            return success;
        }

        /// <summary>
        /// Works like CheckMMSAccessResult but returns the raw SumBytes value as a uint, without
        /// the 10000 offset or the DriverErrorCodes cast.
        /// </summary>
        public bool CheckMMSWriteResult(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, out uint errorCode)
        {
            bool success = true;
            uint valueLength;
            uint lengthLength;
            uint checkedLength = bytesToBeChecked;
            errorCode = 0u;
            byte type = replyMessage[(int)totalCheckedBytes];
            if (type == 128)
            {
                if (checkedLength > 2u)
                {
                    lengthLength = 0u;
                    valueLength = BerDecodeLength(replyMessage, totalCheckedBytes + 1u, bytesToBeChecked - 1u, out lengthLength);
                    if (valueLength > 0u && checkedLength > lengthLength + valueLength)
                    {
                        errorCode = SumBytes(replyMessage, totalCheckedBytes + 1u + lengthLength, valueLength);
                    }
                }
                success = false;
            }
            else if (type == 129)
            {
                success = true;
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns the number of bytes consumed from totalCheckedBytes, or 0 if a tag, length or
        /// bound fails. Example: starting at offset 10 with 0xa0, a 1-byte length, 0x8a, a 1-byte
        /// length of 3 and three ID bytes, the offset ends at 17 and the method returns 7.
        /// </summary>
        public uint ParseInfoReportID(byte[] replyBuffer, uint totalCheckedBytes, uint nReplyLength, out string szReportID)
        {
            szReportID = string.Empty;
            uint bytesToBeParsed = totalCheckedBytes;
            // Both the stated reply length and the real array length bound every read, so a reply
            // length larger than the buffer cannot cause an out-of-range index.
            if (bytesToBeParsed >= nReplyLength || bytesToBeParsed >= (uint)replyBuffer.Length)
            {
                return (0);
            }
            if (replyBuffer[bytesToBeParsed++] != 0xa0)
            {
                return (0);
            }
            uint add = 0;
            // Only the value of this outer length is tested: a zero value rejects the reply. The
            // offset then moves past the length field into the content.
            uint nReportLen = BerDecodeLength(replyBuffer, bytesToBeParsed, nReplyLength - bytesToBeParsed, out add);
            if (nReportLen == 0)
            {
                return (0);
            }
            bytesToBeParsed += add;
            if (bytesToBeParsed >= nReplyLength || bytesToBeParsed >= (uint)replyBuffer.Length)
            {
                return (0);
            }
            if (replyBuffer[bytesToBeParsed++] != 0x8a)
            {
                return (0);
            }
            add = 0;
            nReportLen = BerDecodeLength(replyBuffer, bytesToBeParsed, nReplyLength - bytesToBeParsed, out add);
            if (nReportLen == 0)
            {
                return (0);
            }
            bytesToBeParsed += add;
            if (bytesToBeParsed > nReplyLength || bytesToBeParsed > (uint)replyBuffer.Length)
            {
                return (0);
            }
            // The ID must fit within both limits before the copy loop runs, so the loop never
            // reads past the reply.
            if (nReportLen > nReplyLength - bytesToBeParsed || nReportLen > (uint)replyBuffer.Length - bytesToBeParsed)
            {
                return (0);
            }
            for (uint i = 0x0; i < nReportLen; i++)
            {
                // Each byte is widened directly to a char, one character per byte, with no text
                // decoding.
                szReportID = szReportID + (char)(replyBuffer[bytesToBeParsed++]);
            }
            return bytesToBeParsed - totalCheckedBytes;
        }

        /// <summary>
        /// totalCheckedBytes must point at a length field, not at a tag. The method returns the
        /// bytes from there up to the start of the inner 0xa1 content and puts that content's
        /// length in dataLength. Example: an outer 1-byte length of 10, bytesToBeChecked 11, the
        /// 0xa1 tag and an inner 1-byte length return 3.
        /// </summary>
        public uint CheckMMSReadReply(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, out uint dataLength)
        {
            uint length;
            uint lengthLen = 0;
            uint includedBytes = 0;
            dataLength = 0;
            if (bytesToBeChecked < 2)
            {
                return (0);
            }
            lengthLen = 0;
            length = BerDecodeLength(replyMessage, totalCheckedBytes, bytesToBeChecked, out lengthLen);
            if (length == 0)
            {
                return (0);
            }
            includedBytes += lengthLen;
            // An outer length of 2 or less is rejected before the 0xa1 tag is read.
            if (length <= 2)
            {
                return (0);
            }
            if (bytesToBeChecked < includedBytes + length)
            {
                return (0);
            }
            if (replyMessage[totalCheckedBytes + includedBytes++] != 0xa1)
            {
                return (0);
            }
            if (bytesToBeChecked < includedBytes + 2)
            {
                return (0);
            }
            lengthLen = 0;
            length = BerDecodeLength(replyMessage, totalCheckedBytes + includedBytes, bytesToBeChecked - includedBytes, out lengthLen);
            if (length == 0)
            {
                return (0);
            }
            includedBytes += lengthLen;
            dataLength = length;
            return (includedBytes);
        }

        /// <summary>
        /// Returns the length field size plus the whole content length, so the caller skips the
        /// entire body. A body of 2 bytes or fewer, or one longer than the bytes left to check,
        /// gives 0.
        /// </summary>
        public uint CheckMMSIdentifyReply(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked)
        {
            uint lengthLen = 0;
            uint length;
            uint includedBytes = 0;
            if (bytesToBeChecked < 2)
            {
                return (0);
            }
            length = BerDecodeLength(replyMessage, totalCheckedBytes, bytesToBeChecked, out lengthLen);
            if (length == 0)
            {
                return (0);
            }
            includedBytes += lengthLen;
            if (length <= 2)
            {
                return (0);
            }
            if (bytesToBeChecked < includedBytes + length)
            {
                return (0);
            }
            includedBytes += length;
            return (includedBytes);
        }

        public uint CheckMMSWriteReply(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked)
        {
            // Unlike the other checks, the final bound uses the whole array length rather than
            // bytesToBeChecked.
            uint length = (uint)replyMessage.Length;
            uint lenOffset = 0u;
            uint lengthLength = 0u;
            uint valueLength;

            if (bytesToBeChecked < 2)
            {
                return 0;
            }

            // totalCheckedBytes is advanced past the 0xa5 tag here, so later offsets are relative
            // to the byte after the tag.
            if (replyMessage[totalCheckedBytes++] != 0xa5)
            {
                return 0;
            }

            if (bytesToBeChecked < lenOffset + 2)
            {
                return 0;
            }

            lengthLength = 0u;
            valueLength = BerDecodeLength(replyMessage, totalCheckedBytes + lenOffset, bytesToBeChecked - lenOffset, out lengthLength);

            if (valueLength == 0)
            {
                return 0;
            }

            lenOffset += lengthLength;

            if (length < totalCheckedBytes + valueLength)
            {
                return 0;
            }

            // The returned count covers only the length field, not the tag byte.
            return lenOffset;
        }

        /// <summary>
        /// Parses from index 0 of the whole buffer, so the returned offset is also the number of
        /// bytes consumed. The outer 0xa0 length must cover exactly the rest of the buffer. An 0xa1
        /// element must follow and leave room after its content. Then an 0x80 element of length
        /// exactly 3 must hold three fixed bytes.
        /// </summary>
        public uint CheckInformationReport(byte[] replyBuffer)
        {
            uint nReplyLength = (uint)replyBuffer.Length;
            uint nBytesToBeParsed = 0;
            uint nParsedBytes;
            uint nLength;

            if (replyBuffer[nBytesToBeParsed++] != 0xa0)
                return 0;

            if (nReplyLength <= nBytesToBeParsed)
                return 0;

            nParsedBytes = 0;
            nLength = BerDecodeLength(replyBuffer, nBytesToBeParsed, nReplyLength - nBytesToBeParsed, out nParsedBytes);

            if (nLength == 0)
                return 0;

            nBytesToBeParsed += nParsedBytes;

            if (nReplyLength <= nBytesToBeParsed)
                return 0;

            // A buffer with trailing bytes, or one shorter than the outer length states, is
            // rejected here.
            if (nLength != nReplyLength - nBytesToBeParsed)
                return 0;

            if (replyBuffer[nBytesToBeParsed++] != 0xa1)
            {
                return 0;
            }

            nParsedBytes = 0;
            nLength = BerDecodeLength(replyBuffer, nBytesToBeParsed, nReplyLength - nBytesToBeParsed, out nParsedBytes);

            if (nLength == 0)
                return 0;

            nBytesToBeParsed += nParsedBytes;

            if (nReplyLength <= nBytesToBeParsed + nLength)
                return 0;

            if (replyBuffer[nBytesToBeParsed++] != 0x80)
                return 0;

            nParsedBytes = 0;
            nLength = BerDecodeLength(replyBuffer, nBytesToBeParsed, nReplyLength - nBytesToBeParsed, out nParsedBytes);

            // The length field is read before any bounds test, and only an exact length of 3 is
            // accepted for the fixed bytes that follow.
            if (nLength != 3)
                return 0;

            nBytesToBeParsed += nParsedBytes;

            if (nReplyLength <= nBytesToBeParsed + nLength)
                return 0;

            if (replyBuffer[nBytesToBeParsed++] != 0x52)
                return 0;

            if (replyBuffer[nBytesToBeParsed++] != 0x50)
                return 0;

            if (replyBuffer[nBytesToBeParsed++] != 0x54)
                return 0;

            return nBytesToBeParsed;
        }

        /// <summary>
        /// mpduType is set from the first byte even when the method then returns 0, so callers
        /// should use it only after a nonzero result. The PDU length must equal exactly the bytes
        /// left after the length field. For a 0xa1 PDU the returned count also includes the invoke
        /// ID element.
        /// </summary>
        public uint CheckMMSLayer(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, IEC61850Channel channel, out byte mpduType)
        {
            uint includedBytes = 0;

            uint lenOffset = 0;
            uint valueLength = 0;

            mpduType = replyMessage[totalCheckedBytes + includedBytes++];

            if (bytesToBeChecked <= includedBytes)
            {
                return 0;
            }

            lenOffset = 0;
            valueLength = BerDecodeLength(replyMessage, totalCheckedBytes + includedBytes, bytesToBeChecked - includedBytes, out lenOffset);

            if (valueLength == 0)
            {
                return 0;
            }

            includedBytes += lenOffset;

            if (bytesToBeChecked <= includedBytes)
            {
                return 0;
            }

            // This equality check makes bytesToBeChecked the exact end of the PDU, so a partial or
            // concatenated buffer fails.
            if ((bytesToBeChecked - includedBytes) != valueLength)
            {
                return 0;
            }

            if (mpduType == 0xa1)
            {
                lenOffset = CheckMMSInvokeId(replyMessage, totalCheckedBytes + includedBytes, bytesToBeChecked - includedBytes, channel);

                if (lenOffset == 0)
                {
                    return 0;
                }

                includedBytes += lenOffset;
            }

            return (includedBytes);
        }

        /// <summary>
        /// Expects a BER INTEGER element (tag 0x02) whose value, read by SumBytes, equals
        /// channel.InvokeID. Returns the tag, length field and value bytes together. Example: 02 01
        /// 05 whose value matches InvokeID returns 3, and bytesToBeChecked must be at least 4.
        /// </summary>
        public uint CheckMMSInvokeId(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, IEC61850Channel channel)
        {
            uint includedBytes = 0;
            uint lenOffset = 0;
            uint valueLength = 0;

            if (replyMessage[totalCheckedBytes + includedBytes++] != 0x02)
            {
                return 0;
            }

            if (bytesToBeChecked < includedBytes + 2)
            {
                return 0;
            }

            lenOffset = 0;
            valueLength = BerDecodeLength(replyMessage, totalCheckedBytes + includedBytes, bytesToBeChecked - includedBytes, out lenOffset);

            if (valueLength == 0)
            {
                return 0;
            }

            includedBytes += lenOffset;

            // The comparison is strict, so at least one byte must follow the invoke ID value.
            if (bytesToBeChecked <= includedBytes + valueLength)
            {
                return 0;
            }

            if (SumBytes(replyMessage, totalCheckedBytes + includedBytes, valueLength) != channel.InvokeID)
            {
                return 0;
            }

            includedBytes += valueLength;

            return (includedBytes);
        }
    }
}
