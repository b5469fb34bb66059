/*
 * Validates the leading parts of a received IEC 61850 / MMS reply held in a byte buffer, one layer
 * or service header at a time. Every method takes the buffer, an absolute start offset
 * (totalCheckedBytes) and the number of bytes available from that offset (bytesToBeChecked). Each
 * returns how many header bytes it consumed, or 0 when the bytes are malformed, of an unexpected
 * kind, or not yet complete. The outer service checks read the one-byte context tag, hand the rest
 * to a matching reply check that reports a body length through dataLength, and then make sure that
 * body is fully present. None of the methods change shared state; CheckPresentationLayer passes
 * the station on to the presentation selector parser.
 */
using DriverCodeBase.Enumerators;
using Utilities;

namespace IEC61850
{
    public partial class IEC61850Protocol
    {
        #region Check State Machine States

        /// <summary>
        /// Checks the presentation layer.
        /// </summary>
        /// <returns>The number of checked bytes of the presentation layer, or 0 on failure.</returns>
        /// <param name="replyMessage">Reply message.</param>
        /// <param name="totalCheckedBytes">Total checked bytes.</param>
        /// <param name="bytesToBeChecked">Bytes to be checked.</param>
        /// <param name="expectedPDUType">Expected PDU type.</param>
        /// <param name="station">Station.</param>
        public uint CheckPresentationLayer(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked,
                                           byte expectedPDUType, IEC61850Station station)
        {
            // Offset relative to totalCheckedBytes; every read uses totalCheckedBytes +
            // checkedBytes as the absolute index, and the final value is returned as the number of
            // bytes this layer consumed.
            uint checkedBytes = 0;
            uint length = 0;
            uint lengthBytesCount = 0;
            uint presentationSelectorLength = 0;

            // The post-increment moves past the type byte even when it fails to match, but a
            // mismatch returns 0 at once, so that offset is never used.
            if (replyMessage[totalCheckedBytes + checkedBytes++] != expectedPDUType)
            {
                return 0;
            }

            // Ensures at least one byte is left for the length field before BerDecodeLength reads
            // it.
            if (bytesToBeChecked <= checkedBytes)
            {
                return 0;
            }

            // lengthBytesCount reports how many bytes the length field itself occupied, so the
            // offset can be moved past it.
            length = BerDecodeLength(replyMessage, totalCheckedBytes + checkedBytes, bytesToBeChecked - checkedBytes, out lengthBytesCount);

            // A decoded length of zero is rejected the same way as a malformed or truncated
            // length.
            if (length == 0)
            {
                return 0;
            }

            checkedBytes += lengthBytesCount;

            if (bytesToBeChecked <= checkedBytes)
            {
                return 0;
            }

            // The outer length must cover exactly the rest of the available bytes, so both a short
            // reply and one with trailing bytes fail; bytesToBeChecked must end exactly where this
            // layer ends.
            if (length != bytesToBeChecked - checkedBytes)
            {
                return 0;
            }

            if (expectedPDUType == 49)
            {
                // Needs a tag byte and a one-byte length before the skipped element can be read.
                if (bytesToBeChecked < checkedBytes + 2)
                {
                    return 0;
                }

                // Skips the tag byte; the byte now under the offset is read as a plain one-byte
                // length, not BER-decoded.
                checkedBytes++;

                if (bytesToBeChecked < checkedBytes + replyMessage[totalCheckedBytes + checkedBytes])
                {
                    return 0;
                }

                // Skips the length byte plus its content; for example, with checkedBytes 3 and a
                // length byte of 2, checkedBytes becomes 3 + 2 + 1 = 6.
                checkedBytes += replyMessage[totalCheckedBytes + checkedBytes] + 1u;

                // The presentation selector needs at least two bytes before
                // ParsePresentationSelector is called.
                if (bytesToBeChecked < checkedBytes + 2)
                {
                    return 0;
                }

                // Returns the bytes the selector took; 0 makes the whole layer fail.
                presentationSelectorLength = ParsePresentationSelector(replyMessage, totalCheckedBytes + checkedBytes,
                    bytesToBeChecked - checkedBytes, station);

                if (presentationSelectorLength == 0)
                {
                    return 0;
                }

                checkedBytes += presentationSelectorLength;
            }
            else if (expectedPDUType == 97)
            {
                // Type 97 walks two nested length-prefixed elements, each of which must also end
                // exactly at the end of the available bytes.
                if (bytesToBeChecked < checkedBytes + 2)
                {
                    return 0;
                }

                // Skips the tag byte of the first nested element.
                checkedBytes++;

                lengthBytesCount = 0;
                length = BerDecodeLength(replyMessage, totalCheckedBytes + checkedBytes, bytesToBeChecked - checkedBytes, out lengthBytesCount);

                if (length == 0)
                {
                    return 0;
                }

                checkedBytes += lengthBytesCount;

                if (bytesToBeChecked <= checkedBytes)
                {
                    return 0;
                }

                // Same exact-fit rule as the outer length, applied to the first nested element.
                if (length != bytesToBeChecked - checkedBytes)
                {
                    return 0;
                }

                // Requires bytes beyond offset +3 so that the byte at +2 can be read and a
                // following tag still exists.
                if (bytesToBeChecked <= checkedBytes + 3)
                {
                    return 0;
                }

                // Of the next three bytes, only the third is checked and it must equal 3; the
                // first two are skipped without inspection.
                if (replyMessage[totalCheckedBytes + checkedBytes + 2] != 3)
                {
                    return 0;
                }

                checkedBytes += 3;

                if (bytesToBeChecked < checkedBytes + 2)
                {
                    return 0;
                }

                // Skips the tag byte of the second nested element.
                checkedBytes++;

                lengthBytesCount = 0;
                length = BerDecodeLength(replyMessage, totalCheckedBytes + checkedBytes, bytesToBeChecked - checkedBytes, out lengthBytesCount);

                if (length == 0)
                {
                    return 0;
                }

                checkedBytes += lengthBytesCount;

                if (bytesToBeChecked <= checkedBytes)
                {
                    return 0;
                }

                if (length != bytesToBeChecked - checkedBytes)
                {
                    // The innermost length must also reach exactly to the end of the available
                    // bytes.
                    return 0;
                }
            }

            // Only header bytes are counted. For type 97 with one-byte lengths and 12 available
            // bytes, the offset goes 1, 2, 3, 4, 7, 8, 9, and 9 is returned while the last 3
            // content bytes are left to the caller.
            return checkedBytes;
        }

        /// <summary>
        /// Checks the MMS confirmed read response.
        /// </summary>
        /// <returns>The MMS confirmed read response.</returns>
        /// <param name="replyMessage">Reply message.</param>
        /// <param name="totalCheckedBytes">Total checked bytes.</param>
        /// <param name="bytesToBeChecked">Bytes to be checked.</param>
        /// <param name="dataLength">Data length.</param>
        public uint CheckMMSConfirmedReadResponse(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked,
                                                  out uint dataLength)
        {
            // contextTag starts at 255 so that it only equals the Read tag once a real byte has
            // been read.
            uint checkedBytes = 0;
            byte contextTag = 255;

            dataLength = 0;
            uint readReplyLength = 0;
            DriverErrorCodes errorCode;

            // Check the PDU header
            if (bytesToBeChecked >= checkedBytes + 2)
            {
                // The first byte is the service context tag; only 164 leads to a reply check.
                contextTag = replyMessage[totalCheckedBytes + checkedBytes++];

                if (bytesToBeChecked - checkedBytes == 0)
                {
                    // Wait for more data
                    return 0;
                }

                // The service used is Read
                if (contextTag == 164)
                {
                    // Parses the Read reply header after the tag and reports the length of the
                    // data that follows through dataLength.
                    readReplyLength = CheckMMSReadReply(replyMessage, totalCheckedBytes + checkedBytes, bytesToBeChecked - checkedBytes, out dataLength);
                }

                // Any tag other than 164 leaves readReplyLength at 0, so it fails here just like a
                // malformed Read reply.
                if (readReplyLength == 0)
                {
                    return 0;
                }
                else
                {
                    checkedBytes += readReplyLength;
                }
            }
            else
            {
                // Not enough bytes for the PDU header
                return 0;
            }

            if (bytesToBeChecked - checkedBytes == 0)
            {
                // Wait for more data
                return 0;
            }

            // A zero dataLength is rejected, and the full data body must already be present before
            // its value is checked.
            if (dataLength != 0)
            {
                if (bytesToBeChecked - checkedBytes < dataLength)
                {
                    // Not enough bytes for the MMS data
                    return 0;
                }
            }
            else
            {
                return 0;
            }

            // The error code from the data value check is discarded; only pass or fail affects the
            // result.
            if (!CheckMMSDataValue(replyMessage, totalCheckedBytes + checkedBytes, bytesToBeChecked - checkedBytes, out errorCode))
            {
                return 0;
            }

            // The returned count covers the tag and the Read reply header, not the data value that
            // was just validated.
            return checkedBytes;
        }

        /// <summary>
        /// Checks the MMS confirmed response.
        /// </summary>
        /// <returns>The MMS confirmed response.</returns>
        /// <param name="replyMessage">Reply message.</param>
        /// <param name="totalCheckedBytes">Total checked bytes.</param>
        /// <param name="bytesToBeChecked">Bytes to be checked.</param>
        /// <param name="job">Job.</param>
        /// <param name="dataLength">Data length.</param>
        /// <param name="errorCode">Error code.</param>
        public uint CheckMMSConfirmedResponse(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, IEC61850CommJob job,
            out uint dataLength, out DriverErrorCodes errorCode)
        {
            // Same layout as CheckMMSConfirmedReadResponse, but the job's request type decides
            // which reply kind is accepted and whether a data value or an access result follows.
            uint checkedBytes = 0;
            byte contextTag = 255;
            uint replyLength = 0;

            dataLength = 0;
            // errorCode stays at its default unless the header is too short or one of the value
            // checks sets it.
            errorCode = default(DriverErrorCodes);

            // Check the PDU header
            if (bytesToBeChecked >= checkedBytes + 2)
            {
                // Reads the context tag; 164 is accepted only for ReadFloatValue jobs and 165 only
                // for WriteValue jobs.
                contextTag = replyMessage[totalCheckedBytes + checkedBytes++];

                if (bytesToBeChecked - checkedBytes == 0)
                {
                    // Wait for more data
                    return 0;
                }

                // The service used is Read
                if (contextTag == 164)
                {
                    if (job.RequestType == RequestTypes.ReadFloatValue)
                    {
                        replyLength = CheckMMSReadReply(replyMessage, totalCheckedBytes + checkedBytes, bytesToBeChecked - checkedBytes,
                                                        out dataLength);
                    }
                }
                // The service used is Write
                else if (contextTag == 165)
                {
                    if (job.RequestType == RequestTypes.WriteValue)
                    {
                        replyLength = CheckMMSWriteReply(replyMessage, totalCheckedBytes, bytesToBeChecked - checkedBytes);
                    }
                }

                // A tag that does not fit the job's request type, or any other request type,
                // leaves replyLength at 0. Only ReadFloatValue and WriteValue jobs can get past
                // this point.
                if (replyLength == 0)
                {
                    return 0;
                }

                checkedBytes += replyLength;
            }
            else
            {
                // Fewer than two bytes is the only case in which this method sets its own error
                // code.
                errorCode = DriverErrorCodes.MissingPDUType;
                return 0;
            }

            if (job.RequestType == RequestTypes.ReadFloatValue)
            {
                // Data is missing
                if (bytesToBeChecked - checkedBytes == 0)
                {
                    // Wait for more data
                    return 0;
                }

                // A Read reply must announce a non-zero data length, and all of that data must
                // already be buffered.
                if (dataLength == 0)
                {
                    return 0;
                }

                if (bytesToBeChecked - checkedBytes < dataLength)
                {
                    // Not enough bytes for the MMS data
                    return 0;
                }

                // errorCode here comes from CheckMMSDataValue and is passed back to the caller.
                if (!CheckMMSDataValue(replyMessage, totalCheckedBytes + checkedBytes, bytesToBeChecked - checkedBytes, out errorCode))
                {
                    return 0;
                }
            }
            else if (job.RequestType == RequestTypes.WriteValue)
            {
                if (bytesToBeChecked - checkedBytes == 0)
                {
                    // Wait for more data
                    return 0;
                }

                // For writes, the bytes after the reply header must hold a valid access result;
                // CheckMMSAccessResult fills errorCode.
                if (!CheckMMSAccessResult(replyMessage, totalCheckedBytes + checkedBytes, bytesToBeChecked - checkedBytes, out errorCode))
                {
                    return 0;
                }
            }

            // As in the read-only variant, the count covers the tag and the reply header but not
            // the value or access result checked after them.
            return checkedBytes;
        }

        /// <summary>
        /// Checks the MMS identify response.
        /// </summary>
        /// <returns>The MMS identify response.</returns>
        /// <param name="replyMessage">Reply message.</param>
        /// <param name="totalCheckedBytes">Total checked bytes.</param>
        /// <param name="bytesToBeChecked">Bytes to be checked.</param>
        public uint CheckMMSIdentifyResponse(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked)
        {
            uint checkedBytes = 0;
            byte contextTag = 255;
            uint readIDPayloadLength = 0;

            // Needs the tag byte plus at least one payload byte.
            if (bytesToBeChecked >= 2)
            {
                // Check the PDU header
                contextTag = replyMessage[totalCheckedBytes + checkedBytes++];

                if ((bytesToBeChecked - checkedBytes) == 0)
                {
                    // Wait for more data
                    return 0;
                }

                // The service used is Identify
                if (contextTag == 162)
                {
                    readIDPayloadLength = CheckMMSIdentifyReply(replyMessage, totalCheckedBytes + checkedBytes,
                                                                bytesToBeChecked - checkedBytes);
                    if (readIDPayloadLength == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        checkedBytes += readIDPayloadLength;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                // Not enough bytes for the PDU header
                return 0;
            }

            return checkedBytes;
        }

        #endregion

        #region Check Functions

        /// <summary>
        /// Parses the header of a GetVariableAccessAttributes reply that starts at a length field
        /// with no tag before it, and reports the inner element's length through dataLength.
        /// Example with one-byte lengths: length 20 gives offset 1; 20 is above 4 and 21 bytes are
        /// available; three bytes are skipped to offset 4; byte 4 is 162, giving offset 5; an inner
        /// length of 15 gives offset 6. The method returns 6 with dataLength 15.
        /// </summary>
        public uint CheckMMSVarAccessReply(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, out uint dataLength)
        {
            dataLength = 0;

            if (bytesToBeChecked < 2)
            {
                return 0;
            }

            uint checkedBytes = 0;
            uint lengthBytesCount = 0;
            uint conditionTagListOfAccessResultLength = 0;

            // LV of the reply
            conditionTagListOfAccessResultLength = BerDecodeLength(replyMessage, totalCheckedBytes, bytesToBeChecked, out lengthBytesCount);

            if (conditionTagListOfAccessResultLength == 0)
            {
                return 0;
            }

            checkedBytes += lengthBytesCount;

            // A body of 4 bytes or fewer cannot hold the three skipped bytes, the tag and a
            // length.
            if (conditionTagListOfAccessResultLength <= 4)
            {
                return 0;
            }

            // The whole outer body must already be buffered, not just its header.
            if (bytesToBeChecked < checkedBytes + conditionTagListOfAccessResultLength)
            {
                return 0;
            }

            // These three bytes are skipped without being checked.
            checkedBytes += 3;

            if (replyMessage[totalCheckedBytes + checkedBytes++] != 162)
            {
                return 0;
            }

            if (bytesToBeChecked < checkedBytes + 2)
            {
                return 0;
            }

            lengthBytesCount = 0;
            conditionTagListOfAccessResultLength = BerDecodeLength(replyMessage, totalCheckedBytes + checkedBytes,
                                                                   bytesToBeChecked - checkedBytes, out lengthBytesCount);

            if (conditionTagListOfAccessResultLength == 0)
            {
                return 0;
            }

            checkedBytes += lengthBytesCount;
            // dataLength is the inner element's length, which the caller compares against the
            // bytes that remain.
            dataLength = conditionTagListOfAccessResultLength;

            return checkedBytes;
        }

        /// <summary>
        /// Checks the MMS named variable list reply.
        /// </summary>
        /// <returns>The MMS named variable list reply.</returns>
        public uint CheckMMSNamedVarListReply(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked, out uint dataLength)
        {
            dataLength = 0;
            uint checkedBytes = 0, lengthBytesCount = 0;
            uint totalVariableAccessSpecifificationLength = 0;

            if (bytesToBeChecked < 2)
            {
                return 0;
            }

            // LV of the reply
            totalVariableAccessSpecifificationLength = BerDecodeLength(replyMessage, totalCheckedBytes, bytesToBeChecked, out lengthBytesCount);

            if (totalVariableAccessSpecifificationLength == 0)
            {
                return 0;
            }

            checkedBytes += lengthBytesCount;

            // Rejects bodies too short to hold the three skipped bytes, the tag and a length.
            if (totalVariableAccessSpecifificationLength <= 4)
            {
                return 0;
            }

            if (bytesToBeChecked < checkedBytes + totalVariableAccessSpecifificationLength)
            {
                return 0;
            }

            // These three bytes are skipped without being checked.
            checkedBytes += 3;

            // Check the list of Variables
            if (replyMessage[totalCheckedBytes + checkedBytes++] != 161)
            {
                return 0;
            }

            if (bytesToBeChecked < checkedBytes + 2)
            {
                return 0;
            }

            lengthBytesCount = 0;
            totalVariableAccessSpecifificationLength = BerDecodeLength(replyMessage, totalCheckedBytes + checkedBytes,
                                                                       bytesToBeChecked - checkedBytes, out lengthBytesCount);

            if (totalVariableAccessSpecifificationLength == 0)
            {
                return 0;
            }

            checkedBytes += lengthBytesCount;
            // dataLength is the length of the variable list element, for the caller to check
            // against the bytes that remain.
            dataLength = totalVariableAccessSpecifificationLength;

            return checkedBytes;
        }

        /// <summary>
        /// Checks the MMS get GetVarAccessAttributes reply.
        /// </summary>
        /// <returns>The MMS get GetVarAccessAttributes reply.</returns>
        /// <param name="replyMessage">Reply message.</param>
        /// <param name="totalCheckedBytes">Total checked bytes.</param>
        /// <param name="bytesToBeChecked">Bytes to be checked.</param>
        /// <param name="dataLength">Data length.</param>
        public uint CheckMMSGetGetVarAccessAttribReply(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked,
                                                       out uint dataLength)
        {
            dataLength = 0;
            uint checkedBytes = 0;
            byte contextTag = 255;
            uint varAccPayloadLength = 0;

            if (bytesToBeChecked >= 2)
            {
                // Check the PDU header
                contextTag = replyMessage[totalCheckedBytes + checkedBytes++];

                if (bytesToBeChecked - checkedBytes == 0)
                {
                    // Wait for more data
                    return 0;
                }

                // The service used is GetVariableAccessAttributes
                if (contextTag == 166)
                {
                    // Only tag 166 reaches the reply check; any other tag leaves
                    // varAccPayloadLength at 0 and the method returns 0.
                    varAccPayloadLength = CheckMMSVarAccessReply(replyMessage, totalCheckedBytes + checkedBytes,
                                                                 bytesToBeChecked - checkedBytes, out dataLength);
                }

                if (varAccPayloadLength == 0)
                {
                    return 0;
                }
                else
                {
                    checkedBytes += varAccPayloadLength;
                }

                // At least one byte of the reported data must follow the header.
                if (bytesToBeChecked - checkedBytes == 0)
                {
                    // Wait for more data
                    return 0;
                }
            }
            else
            {
                // Not enough bytes for the PDU header
                return 0;
            }

            // dataLength must be non-zero and fully present; the data itself is not parsed here,
            // and the return value counts only the tag and the header.
            if (dataLength != 0)
            {
                if (bytesToBeChecked - checkedBytes < dataLength)
                {
                    // Not enough bytes for the MMS data
                    return 0;
                }
            }
            else
            {
                return 0;
            }

            return checkedBytes;
        }

        /// <summary>
        /// Checks the MMS get named variable list attrib reply.
        /// </summary>
        /// <returns>The MMS get named variable list attrib reply.</returns>
        /// <param name="replyMessage">Reply message.</param>
        /// <param name="totalCheckedBytes">Total checked bytes.</param>
        /// <param name="bytesToBeChecked">Bytes to be checked.</param>
        /// <param name="dataLength">Data length.</param>
        public uint CheckMMSGetNamedVarListAttribReply(byte[] replyMessage, uint totalCheckedBytes, uint bytesToBeChecked,
                                                       out uint dataLength)
        {
            dataLength = 0;

            uint checkedBytes = 0;
            byte contextTag = 255;

            uint namedVarListPayloadLength = 0;

            if (bytesToBeChecked < 2)
            {
                return 0;
            }

            // Check the PDU header
            contextTag = replyMessage[totalCheckedBytes + checkedBytes++];

            if (bytesToBeChecked - checkedBytes == 0)
            {
                // Wait for more data
                return 0;
            }

            // The service used is GetNamedVariableListAttributes
            if (contextTag == 172)
            {
                namedVarListPayloadLength = CheckMMSNamedVarListReply(replyMessage, totalCheckedBytes + checkedBytes,
                                                                      bytesToBeChecked - checkedBytes, out dataLength);
            }

            if (namedVarListPayloadLength == 0)
            {
                return 0;
            }
            else
            {
                checkedBytes += namedVarListPayloadLength;
            }

            // As in CheckMMSGetGetVarAccessAttribReply, the data after the header must be
            // non-empty, non-zero in announced length and fully buffered; the data is not parsed,
            // and the return value counts only the tag and the header.
            if (bytesToBeChecked - checkedBytes == 0)
            {
                return 0;
            }

            if (dataLength == 0)
            {
                return 0;
            }

            if (bytesToBeChecked - checkedBytes < dataLength)
            {
                // Not enough bytes for the MMS data
                return 0;
            }

            return checkedBytes;
        }
        #endregion
    }
}
